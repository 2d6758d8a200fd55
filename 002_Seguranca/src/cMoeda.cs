using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Currencies (moedas).
    /// </summary>
    public class cMoeda : cGeradorSql
    {
        public cMoeda() : base("moedas", null, "")
        {
        }

        public cMoeda(SqlTransaction ttransacao) : base("moedas")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
    }
}
