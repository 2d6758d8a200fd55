/*
 * Maps the reembolsosreceptivos_itens table through cGeradorSql, where each row ties an item
 * (iditem, plus idItemOriginal) to one parent idreembolsosreceptivos record under its own key.
 */
using System.Data.SqlClient;
using System.Web;

namespace Seguranca
{
    public class ReembolsosReceptivos_itens : cGeradorSql
    {
        public ReembolsosReceptivos_itens() : base("reembolsosreceptivos_itens", (SqlTransaction)null, "")
        {
        }

        /// <summary>
        /// When a transaction is given, it and its connection are copied into the inherited
        /// trasacao and conexao fields, so this object shares the caller's unit of work. With null,
        /// those fields keep whatever the base constructor set.
        /// </summary>
        public ReembolsosReceptivos_itens(SqlTransaction ttransacao) : base("ReembolsosReceptivos_itens")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
        [Atributo(IsPk = true)]
        public int idreembolsosreceptivositem { get; set; }
        public int iditem { get; set; }
        public int idreembolsosreceptivos { get; set; }
        public int idItemOriginal { get; set; }
    }
}
