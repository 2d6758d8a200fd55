/*
 * Wraps the tipotitulo table; when handed a transaction, it runs on that transaction and its
 * connection, otherwise the base defaults stand.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Title types of the accounts (tipotitulo).
    /// </summary>
    public class cTipoTitulo : cGeradorSql
    {
        public cTipoTitulo(SqlTransaction ttransacao) : base("tipotitulo")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
    }
}
