/*
 * Binds the unidades table and exposes nmunidade; a non-null transaction passed in is reused along
 * with its connection.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Units (branches) of the company (unidades).
    /// </summary>
    public class cUnidade : cGeradorSql
    {
        public cUnidade(SqlTransaction ttransacao) : base("unidades")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        public string nmunidade { get; set; }
    }
}
