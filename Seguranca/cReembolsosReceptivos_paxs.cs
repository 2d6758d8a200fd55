/*
 * Maps reembolsosreceptivos_paxs rows, each linking a passenger of a sale (idvenda, idvendapax)
 * and its item sequence to a parent idreembolsosreceptivos record.
 */
using System.Data.SqlClient;
using System.Web;

namespace Seguranca
{
    public class cReembolsosReceptivos_paxs : cGeradorSql
    {
        public cReembolsosReceptivos_paxs() : base("reembolsosreceptivos_paxs", (SqlTransaction)null, "")
        {
        }

        public cReembolsosReceptivos_paxs(SqlTransaction ttransacao) : base("reembolsosreceptivos_paxs")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
        /// <summary>
        /// Atributo IsPk marks this column as the key used by cGeradorSql.
        /// </summary>
        [Atributo(IsPk = true)]
        public int idreembolsosreceptivos_paxs { get; set; }
        public int idreembolsosreceptivos { get; set; }
        public int idvenda { get; set; }
        public int idvendapax { get; set; }
        public int iditem { get; set; }
        public int idseqitem { get; set; }
    }
}
