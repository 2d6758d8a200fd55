using System.Web;
using System.Data.Sql;
using System.Data.SqlClient;


namespace Seguranca
{
    /// <summary>
    /// Declares no members of its own, so every behaviour comes from cGeradorSql.
    /// </summary>
    public partial class cVendaItensReceptivo : cGeradorSql
    {
    }
}
