/*
 * Lists FluxoCaixaLayout records and suggests up to ten of them for a typed term, building each
 * query as SQL text for the inherited helpers.
 */
using Seguranca;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cFluxoCaixaLayout : cGeradorSql
    {
        public cFluxoCaixaLayout() : base("FluxoCaixaLayout") { }
        public cFluxoCaixaLayout(System.Data.SqlClient.SqlTransaction ttransacao) : base("FluxoCaixaLayout")
        {
            if (ttransacao != null)
            {
                base.trasacao = ttransacao;
                base.conexao = ttransacao.Connection;
            }
        }

        public List<Dictionary<string, object>> getLayouts()
        {
            // Tipo 1 reads BANCO and 2 reads CARTÃO; any other value gives null, because the case
            // has no else.
            string sql = " select idFluxoCaixaLayout, nome, case when tipo = 1 then 'BANCO' when tipo = 2 then 'CARTÃO' end as tipo from FluxoCaixaLayout; ";

            return base.executaQuerySqlListObj(sql, false);
        }

        public System.Data.DataTable sugestLayout(string nome)
        {
            // Both {0} slots get the same term, and LIKE on the int id compares its text, so the
            // term "3" also matches id 13. The label reads, for example, "Conta A -  ID:3".
            string sql = @"SELECT  top(10)  nome + ' - ' + ' ID:' +CAST(idFluxoCaixaLayout AS varchar(20)) AS label, idFluxoCaixaLayout AS idexterno
						  FROM      FluxoCaixaLayout
						  WHERE     nome LIKE '%{0}%' OR idFluxoCaixaLayout LIKE '%{0}%'
					  order by nome   ";
            // Doubling quotes keeps a term such as d'agua inside the literal, and a null term
            // matches any row.
            sql = string.Format(sql, (nome ?? "").Replace("'", "''"));
            return base.executaQuerySql(sql, true);
        }
    }
}
