/*
 * Binds the generic SQL builder to table pagamentos; when a caller's transaction is given, the
 * instance takes that transaction and its connection as its own.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Payments (settlements) of the accounts (pagamentos).
    /// </summary>
    public class cPagamentos : cGeradorSql
    {
        public cPagamentos(SqlTransaction ttransacao) : base("pagamentos")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
    }
}
