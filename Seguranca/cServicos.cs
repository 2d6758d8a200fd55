/*
 * Maps the servicos table with IdServico as its key, and can be made standalone or on an existing
 * transaction.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Services sold (servicos).
    /// </summary>
    public class cServicos : cGeradorSql
    {
        public cServicos() : base("servicos", null, "")
        {
        }

        public cServicos(SqlTransaction ttransacao) : base("servicos")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// IsPk = true flags IdServico as the key; no other property here carries it.
        /// </summary>
        [Atributo(IsPk = true)]
        public int IdServico { get; set; }
        public string dsNome { get; set; }
        public string dsCateg { get; set; }
    }
}
