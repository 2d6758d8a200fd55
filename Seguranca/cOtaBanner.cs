/*
 * Picks one active banner from OtaBanners whose dtperidode..dtperiodoate window contains the
 * current server time, chosen at random on each call.
 */
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cOtaBanner : cGeradorSql
    {
        public cOtaBanner() : base("OtaBanners") { }
 
        /// <summary>
        /// Joins a caller's transaction and connection when one is given; a null transaction keeps
        /// the base defaults.
        /// </summary>
        public cOtaBanner(SqlTransaction ttransacao) : base("OtaBanners")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        public DataTable listaBanner()
        {
            DataTable _dt = new DataTable();

            // TOP 1 with ORDER BY NEWID() returns a different random eligible banner on each call,
            // or an empty table when none is active and in period.
            string _sql = @"SELECT TOP 1 idbanner, imgbanner, dsbanner, dtperidode, dtperiodoate, flativo,dslink
                        FROM OtaBanners
                        WHERE dtperidode <= GETDATE() AND dtperiodoate >= GETDATE()
                        AND flativo = 1
                        ORDER BY NEWID()
            ";

            _dt = this.executaQuerySql(_sql);
            return _dt;
        }
    }
}
