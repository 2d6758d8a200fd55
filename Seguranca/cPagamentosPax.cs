using System;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Payments to suppliers per traveller of a sale (pagamentospax).
    /// </summary>
    public class cPagamentosPax : cGeradorSql
    {
        public cPagamentosPax(SqlTransaction ttransacao) : base("pagamentospax")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// What has been paid to the suppliers for the travellers of a sale; idSeqItens 0 takes
        /// every item.
        /// </summary>
        public decimal getPagamentosAoFornecedor(int idVenda, int idSeqItens)
        {
            addParametro("idVenda", idVenda);
            addParametro("idSeqItens", idSeqItens);
            return Convert.ToDecimal(executaEscalar("SELECT ISNULL(SUM(nvalor), 0) FROM pagamentospax WHERE idvenda = @idVenda AND (idseqitens = @idSeqItens OR @idSeqItens = 0)", false));
        }
    }
}
