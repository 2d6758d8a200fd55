/*
 * Gives cGeradorSql access to the ostemplatesanexos table, either standalone or bound to a
 * caller's transaction and its connection.
 */
using System.Data.SqlClient;
using System.Web;

namespace Seguranca
{
    public class cOsTemplateAnexos : cGeradorSql
    {
        public cOsTemplateAnexos() : base("ostemplatesanexos", (SqlTransaction)null, "")
        {
        }

        public cOsTemplateAnexos(SqlTransaction ttransacao) : base("ostemplatesanexos")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
    }
}
