using System;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Pix payments and payment links of the sales made through PagSeguro (pagamentospixpagseguro).
    /// </summary>
    public class cPagamentosPixPagSeguro : cGeradorSql
    {
        public cPagamentosPixPagSeguro(SqlTransaction transacao) : base("pagamentospixpagseguro")
        {
            if (transacao != null)
            {
                this.trasacao = transacao;
                this.conexao = transacao.Connection;
            }
        }

        /// <summary>
        /// The discount given by the payment links of the sale.
        /// </summary>
        public decimal BuscarDescontoLinkPagamentos(int idVenda, bool fechaConexao)
        {
            addParametro("idVenda", idVenda);
            return Convert.ToDecimal(executaEscalar("SELECT ISNULL(SUM(vldesconto), 0) FROM pagamentospixpagseguro WHERE idvenda = @idVenda", fechaConexao));
        }
    }
}
