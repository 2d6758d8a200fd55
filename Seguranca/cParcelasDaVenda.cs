using System.Data;
using System;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Instalments of a sale (parcelasdavenda).
    /// </summary>
    public class cParcelasDaVenda : cGeradorSql
    {
        public cParcelasDaVenda(SqlTransaction ttransacao) : base("parcelasdavenda")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// The instalments of a sale that fall due before the given date.
        /// </summary>
        public DataTable getListaParcelasVencimento(int idVenda, DateTime data)
        {
            addParametro("idVenda", idVenda);
            addParametro("data", data.Date);
            return executaQuerySql("SELECT * FROM parcelasdavenda WHERE idVenda = @idVenda AND dvencimento < @data ORDER BY dvencimento", false);
        }
    }
}
