/*
 * Binds the generic SQL builder to table pacotes_valorvenda; when a caller's transaction is given,
 * the instance takes that transaction and its connection as its own.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Sale values of the packages (pacotes_valorvenda).
    /// </summary>
    public class cPacotes_ValorVenda : cGeradorSql
    {
        public cPacotes_ValorVenda(SqlTransaction ttransacao) : base("pacotes_valorvenda")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
    }
}
