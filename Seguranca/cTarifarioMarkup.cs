/*
 * Maps one TarifarioMarkup row, a markup value per transfer type within a tariff, with
 * idTarifarioMarckup marked as the key. It has two reads that return rows as dictionaries of
 * column name to value.
 */
using System.Collections.Generic;

namespace Seguranca
{
    public class cTarifarioMarkup : cGeradorSql
    {
        [Atributo(IsPk = true)]
        public int idTarifarioMarckup
        {
            get; set;
        }
        public int   idTipoTransfer
        {
            get; set;
        }
        public decimal   Markup
        {
            get; set;
        }
        public int idTarifario
        {
            get; set;
        }
        public cTarifarioMarkup() : base("TarifarioMarkup")
        {
        }

        public cTarifarioMarkup( System.Data.SqlClient.SqlTransaction ttransacao )
            : base("TarifarioMarkup")
        {
            if ( ttransacao != null )
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;                
            }
        }

        public List<Dictionary<string, object>> buscarPorIDTarifario(int idTarifario)
        {
            // The inner join leaves out markups whose transfer type row is missing, and adds the
            // transfer type name.
            var sSql = string.Format(@"select tm.idTarifarioMarckup, tm.idTipoTransfer, tt.dsNome as TipoTransfer, tm.Markup, tm.idTarifario 
                        from TarifarioMarkup tm
                        join TipoTransfer tt on tt.idTipoTransfer = tm.idTipoTransfer 
                        where tm.idTarifario = {0} ",idTarifario);

            return executaQuerySqlListObj(sSql, false);
        }


        /// <summary>
        /// The argument named markup is compared with idTarifario, so callers pass a tariff id;
        /// fechaConexao goes straight to the base helper.
        /// </summary>
        public List<Dictionary<string, object>> CarregarMarkup(int markup, bool fechaConexao = true)
        {
            string sSql = $@"
                SELECT  idTarifarioMarckup,
				        idTarifario,
				        idTipoTransfer,
				        Markup
                FROM 	[dbo].[TarifarioMarkup]
                WHERE	idTarifario	= {markup}
            ";

            return executaQuerySqlListDynamic(sSql, fechaConexao);

        }
    }
}
