using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Movements (history) of the service orders (osmovimentacoes).
    /// </summary>
    public class cOsMovimentacoes : cGeradorSql
    {
        public cOsMovimentacoes(SqlTransaction ttransacao) : base("osmovimentacoes")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
    }
}
