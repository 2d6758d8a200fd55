/*
 * Reads GruposDeGrupoServico groups as lists or as a DataTable of suggestions, and runs a
 * statement that the caller builds, all through the inherited query helpers.
 */
using System.Collections.Generic;

namespace Seguranca
{
    public class cGruposDeGrupoServico : cGeradorSql
    {
        /// <summary>
        /// idGrupo is the only property flagged IsPk.
        /// </summary>
        [Atributo(IsPk = true)]
        public int idGrupo { get; set; }
        public string nomeGrupo { get; set; }
        public int qtdeLinhas { get; set; }

        public cGruposDeGrupoServico() : base("GruposDeGrupoServico") { }
        public cGruposDeGrupoServico(System.Data.SqlClient.SqlTransaction ttransacao) : base("GruposDeGrupoServico")
        {
            if (ttransacao != null)
            {
                base.trasacao = ttransacao;
                base.conexao = ttransacao.Connection;
            }
        }

        public List<Dictionary<string, object>> consultarGrupos()
        {
            string sql = @"select 
	                        idGrupo,
	                        nomeGrupo,
                            qtdeLinhas
                         from GruposDeGrupoServico ";

            return base.executaQuerySqlListObj(sql, false);
        }

        public System.Data.DataTable sugestGrupos(string term)
        {
            // Quotes in the term are doubled, and a null term becomes empty, so '%%' returns every
            // group.
            string sql = "SELECT nomeGrupo as label, idGrupo as idgrupo FROM GruposDeGrupoServico where nomeGrupo like '%" + (term ?? "").Replace("'", "''") + "%'";

            return base.executaQuerySql(sql, true);
        }


        public List<Dictionary<string, object>> SelectGrupos()
        {
            // The interpolated string has no holes; the aliases rename nomeGrupo to grupo and keep
            // idGrupo.
            var sql = $@"
                SELECT  nomeGrupo grupo, 
                        idGrupo idGrupo
                FROM    GruposDeGrupoServico
            ";
            return base.executaQuerySqlListDynamic(sql, true, false);
        }

        /// <summary>
        /// The statement is passed on unchanged, and fechaConexao, true by default, goes straight
        /// to executaNaoQuery.
        /// </summary>
        public void AtualizarOrdenacao(string query, bool fechaConexao = true)
        {
            base.executaNaoQuery(query, fechaConexao);
        }
    }
}
