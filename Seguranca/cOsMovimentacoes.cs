using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Movements (history) of the service orders (osmovimentacoes).
    /// </summary>
    public class cOsMovimentacoes : cOsRegistro
    {
        public cOsMovimentacoes(SqlTransaction ttransacao) : base("osmovimentacoes", ttransacao)
        {
        }
    }
}
