using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Attachments of the service orders (osanexos).
    /// </summary>
    public class cOsAnexos : cOsRegistro
    {
        public cOsAnexos(SqlTransaction ttransacao) : base("osanexos", ttransacao)
        {
        }
    }
}
