/*
 * Binds the generic SQL builder to table contascontabeis; when a caller's transaction is given,
 * the instance takes it and its connection as its own.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Chart of accounts (contascontabeis).
    /// </summary>
    public class cPlanoContabil : cGeradorSql
    {
        public cPlanoContabil(SqlTransaction ttransacao) : base("contascontabeis")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
    }
}
