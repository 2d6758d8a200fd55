/*
 * Binds the integracao table to cGeradorSql's generated SQL and adds no members of its own.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Bookings received from the integrations (integracao).
    /// </summary>
    public class cIntegracao : cGeradorSql
    {
        public cIntegracao(SqlTransaction ttransacao) : base("integracao")
        {
            // Setting both lets commands join the caller's transaction; otherwise the base opens
            // its own at first use.
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
    }
}
