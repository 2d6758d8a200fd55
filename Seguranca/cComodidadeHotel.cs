/*
 * Reads the hotel amenity catalogue in hof_comodidadehotel, either as a plain list or flagged
 * against one hotel.
 */
using System.Data;

namespace Seguranca
{
    public class cComodidadeHotel : cGeradorSql
    {
        public int idhotelcomo { get; set; }
        public string dshotelcomo { get; set; }

        public cComodidadeHotel()
            : base("hof_comodidadehotel")
        {
        }

        /// <summary>
        /// A non-null transaction supplies the inherited trasacao and conexao, tying this instance
        /// to that transaction's connection.
        /// </summary>
        public cComodidadeHotel(System.Data.SqlClient.SqlTransaction ttransacao)
            : base("hof_comodidadehotel")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
        public DataTable listaComodidadeHotel()
        {
            string query = @"
                SELECT idhotelcomo, dshotelcomo
                FROM hof_comodidadehotel
                ";

            return this.executaQuerySql(query);
        }
        /// <summary>
        /// Returns every amenity, with temDisponivel set to 1 when a hof_hotel row for idhotel has
        /// that amenity in aba_comodidade, and to 0 otherwise through ISNULL.
        /// </summary>
        public DataTable listaComodidadeHotel(int idhotel)
        {
            string query = @"
                        SELECT d.idhotelcomo, d.dshotelcomo,ISNULL((SELECT 1 FROM hof_hotel ht WHERE ht.idhotel = {0} AND ht.aba_comodidade = d.idhotelcomo),0) as temDisponivel
                        FROM hof_comodidadehotel AS d                  
                        ";
            query = string.Format(query, idhotel);

            return this.executaQuerySql(query);
        }
    }
}
