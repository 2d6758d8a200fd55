using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Service orders (os).
    /// </summary>
    public class cOs : cOsRegistro
    {
        public cOs(SqlTransaction ttransacao) : base("os", ttransacao)
        {
        }
    }
}
