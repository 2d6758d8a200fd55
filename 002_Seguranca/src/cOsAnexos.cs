using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Attachments of the service orders (osanexos).
    /// </summary>
    public class cOsAnexos : cGeradorSql
    {
        public cOsAnexos(SqlTransaction ttransacao) : base("osanexos")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
    }
}
