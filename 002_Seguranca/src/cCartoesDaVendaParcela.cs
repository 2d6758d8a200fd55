using System.Data;
using System;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Instalments (due dates) of the card payments of a sale (cartoesdavendavencimento).
    /// </summary>
    public class cCartoesDaVendaParcela : cGeradorSql
    {
        public cCartoesDaVendaParcela(SqlTransaction ttransacao) : base("cartoesdavendavencimento")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        public DataTable getParcelasdoCartao(string idLancamento)
        {
            throw new NotImplementedException();
        }

        public void GerarParcelasCartao(int idLancamento, int idUsuarioSession, SqlTransaction transacao, int nDiaVencimentoCC, string tpCategoria, bool fechaConexao)
        {
            throw new NotImplementedException();
        }
    }
}
