/*
 * Gives access to hof_regimes, exposing its id and description both as properties and through an
 * unfiltered listing, optionally inside a caller's transaction.
 */
using System.Data.SqlClient;
using System.Data;
namespace Seguranca
{
    public class cRegimes : cGeradorSql
    {
        public int idregime { get; set; }
        public string dsregime { get; set; }

        public cRegimes() : base("hof_regimes", null, "")
        {
        }

        public cRegimes(SqlTransaction ttransacao) : base("hof_regimes")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Returns every hof_regimes row (idregime, dsregime) in the order the server chooses,
        /// since there is no ORDER BY.
        /// </summary>
        public DataTable listaRegimes()
        {
            var csql = @"
                SELECT idregime, dsregime
                FROM hof_regimes
                ";
            return executaQuerySql(csql, true);
        }
    }
}
