/*
 * Reads the RegioesBrasil table, either in full or by one id, optionally inside a caller's
 * transaction and connection.
 */
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cRegioesBrasil : cGeradorSql
    {
        public cRegioesBrasil() : base("RegioesBrasil", null, "")
        {
        }

        public cRegioesBrasil(SqlTransaction ttransacao) : base("RegioesBrasil")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Returns all columns and rows. Format without arguments leaves the text unchanged because
        /// it has no braces.
        /// </summary>
        public DataTable carregaRegiaoBrasil()
        {
            string csql = @"SELECT * FROM RegioesBrasil";
            csql = string.Format(csql);
            return executaQuerySql(csql, true);
        }

        /// <summary>
        /// The int id goes straight into the text, so 2 gives WHERE IdRegiaoBrasil = 2, and an
        /// unknown id gives an empty table.
        /// </summary>
        public DataTable getRegiaoPorId(int idregiaopais)
        {
            string csql = string.Format("SELECT * FROM RegioesBrasil WHERE IdRegiaoBrasil = {0}", idregiaopais);
            return executaQuerySql(csql, false);
        }
    }
}
