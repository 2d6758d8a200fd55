/*
 * Describes an AfiliadosLog row with an inclusion date, an Operacao string and a Json string, and
 * its transaction constructor reuses a given SqlTransaction and that transaction's connection.
 */
using System;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cAfiliadosLog : cGeradorSql
    {
        public cAfiliadosLog() : base("AfiliadosLog") { }
        public cAfiliadosLog(System.Data.SqlClient.SqlTransaction ttransacao) : base("AfiliadosLog")
        {
            if (ttransacao != null)
            {
                base.trasacao = ttransacao;
                base.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// id is flagged IsFk, not IsPk.
        /// </summary>
        [Atributo(IsFk = true)]
        public int id { get; set; }
        public DateTime DataInclusão { get; set; }
        public string Operacao { get; set; }
        public string Json { get; set; }

    }
}
