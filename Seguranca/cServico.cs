/*
 * Binds the servicos table to cGeradorSql; when a non-null transaction is given, the object adopts
 * it along with its connection.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Services sold (servicos).
    /// </summary>
    public class cServico : cGeradorSql
    {
        public cServico(SqlTransaction ttransacao) : base("servicos")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
    }
}
