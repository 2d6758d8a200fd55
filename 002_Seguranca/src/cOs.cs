using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Service orders (os).
    /// </summary>
    public class cOs : cGeradorSql
    {
        public cOs(SqlTransaction ttransacao) : base("os")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
    }
}
