/*
 * Reads state regions from regioesestado as id and name, through two methods that run the same
 * query, optionally inside a caller's transaction and connection.
 */
using System.Data.SqlClient;
using System.Data;

namespace Seguranca
{
    public class cRegioesEstados : cGeradorSql
    {
        public cRegioesEstados() : base("regioesestado", null, "")
        {
        }

        public cRegioesEstados(SqlTransaction ttransacao) : base("regioesestado")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Lists every state region's idregiaoestado and dsnome, with no filter and no ordering.
        /// </summary>
        public DataTable listaRegioesEstado()
        {
            string csql = @"
                         SELECT     RE.idregiaoestado, RE.dsnome
                         FROM       regioesestado AS RE
                         ";

            return executaQuerySql(csql, true);
        }

        /// <summary>
        /// Runs the same unordered query as listaRegioesEstado, so both return identical columns
        /// and rows.
        /// </summary>
        public DataTable carregaRegiaoEstado()
        {
            string csql = @"
                         SELECT     RE.idregiaoestado, RE.dsnome
                         FROM       regioesestado AS RE
                           ";

            return executaQuerySql(csql, true);
        }
    }
}
