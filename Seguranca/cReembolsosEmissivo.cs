/*
 * Binds the reembolsosemissivo table to cGeradorSql, optionally on a caller's transaction.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Refunds of outbound sales (reembolsosemissivo).
    /// </summary>
    public class cReembolsosEmissivo : cGeradorSql
    {
        public cReembolsosEmissivo(SqlTransaction ttransacao) : base("reembolsosemissivo")
        {
            // A null transaction keeps whatever connection the base constructor set.
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
    }
}
