/*
 * Binds the bancos table to cGeradorSql.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Bank accounts (bancos).
    /// </summary>
    public class cBancos : cGeradorSql
    {
        public cBancos(SqlTransaction ttransacao) : base("bancos")
        {
            // The given transaction and its connection are shared, so its commit or rollback also
            // covers these commands.
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
    }
}
