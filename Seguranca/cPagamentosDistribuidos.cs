using System.Collections.Generic;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Payments of a schedule distributed over its items (pagamentosdistribuidos).
    /// </summary>
    public class cPagamentosDistribuidos : cGeradorSql
    {
        public cPagamentosDistribuidos(SqlTransaction ttransacao) : base("pagamentosdistribuidos")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// The total of the payments distributed to one item (column Valor); no row when none is.
        /// </summary>
        public List<Dictionary<string, object>> BuscarPagamentosDistribuidoDoItem(int idItem, bool fechaConexao)
        {
            addParametro("idItem", idItem.ToString());
            return executaQuerySqlListObj("SELECT Item, SUM(valor) AS Valor FROM pagamentosdistribuidos WHERE Item = @idItem GROUP BY Item", fechaConexao);
        }
    }
}
