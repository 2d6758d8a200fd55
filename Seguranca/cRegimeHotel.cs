/*
 * Reads the hotel regime table (RegimeHotel) as id and name, optionally inside a caller's
 * transaction and connection.
 */
using System.Data.SqlClient;
using System.Data;

namespace Seguranca
{
    public class cRegimeHotel : cGeradorSql
    {
        public cRegimeHotel() : base("RegimeHotel", null, "")
        {
        }

        public cRegimeHotel(SqlTransaction ttransacao) : base("RegimeHotel")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Returns every regime row's IdRegimeHotel and dsNome, with no filter or ordering.
        /// </summary>
        public DataTable listaCadastroRegimeHotel()
        {
            string csql = @"
                         SELECT     IdRegimeHotel, dsNome
                         FROM       RegimeHotel
                         ";

            return executaQuerySql(csql, true);
        }

    }
}
