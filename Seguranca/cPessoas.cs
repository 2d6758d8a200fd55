using System;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// People: clients, suppliers, guides and the other counterparts (pessoas).
    /// </summary>
    public class cPessoas : cGeradorSql
    {
        public cPessoas() : base("pessoas", null, "")
        {
        }

        public cPessoas(SqlTransaction ttransacao) : base("pessoas")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// 1 when the person exists and is not marked inactive (flativo "0"), else 0.
        /// </summary>
        public int IsAtivo(int idPessoa)
        {
            addParametro("idPessoa", idPessoa);
            return Convert.ToInt32(executaEscalar("SELECT COUNT(*) FROM pessoas WHERE idpessoa = @idPessoa AND ISNULL(flativo, '1') <> '0'", false));
        }

        /// <summary>
        /// False when the supplier is accredited to a network (flcredenciadorede 1), whose
        /// services are not sold directly.
        /// </summary>
        public bool getPermiteVenderCredenciadoFornecedor(string idFornecedor)
        {
            addParametro("idFornecedor", idFornecedor);
            return Convert.ToInt32(executaEscalar("SELECT COUNT(*) FROM pessoas WHERE idpessoa = @idFornecedor AND flcredenciadorede = 1", false)) == 0;
        }

        /// <summary>
        /// The last exchange rate registered for the currency up to the date; 0 when none is.
        /// </summary>
        public decimal getUltimoCambioPorMoeda(string idMoeda, DateTime data)
        {
            addParametro("idMoeda", idMoeda);
            addParametro("data", data.Date);
            object cambio = executaEscalar("SELECT TOP 1 vlcambio FROM cambios WHERE idmoeda = @idMoeda AND dtcambio <= @data ORDER BY dtcambio DESC", false);
            return cambio is DBNull ? 0 : Convert.ToDecimal(cambio);
        }

        /// <summary>
        /// The client's advance-payment credit left in the unit (procedure saldo_antecipado_cliente).
        /// </summary>
        public decimal getValorSaldo(int idCliente, int idEmpresa)
        {
            addParametro("idCliente", idCliente);
            addParametro("idEmpresa", idEmpresa);
            object saldo = executaEscalar("EXEC dbo.saldo_antecipado_cliente @cliente = @idCliente, @filial = @idEmpresa", false);
            return saldo == null ? 0 : Convert.ToDecimal(saldo);
        }
    }
}
