/*
 * Maps one TarifarioItem row, a price band of a tariff by transfer type, passenger type, quantity
 * range, age range and currency, and runs reads on that table. idTarifarioItem is marked as the
 * key through Atributo. The read methods return each row as a dictionary of column name to value.
 * ValidarTarifarioItens uses the current property values to look for stored items whose quantity
 * range overlaps, and throws if it finds one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Seguranca
{
    public class cTarifarioItens : cGeradorSql
    {
        /// <summary>
        /// Key of the row; 0 means a new item, and ValidarTarifarioItens then checks against every
        /// stored item.
        /// </summary>
        [Atributo(IsPk = true)]
        public int idTarifarioItem
        {
            get; set;
        }
        public int idTarifario
        {
            get; set;
        }
        public int idTipoTransfer
        {
            get; set;
        }
        public string   TipoPax
        {
            get; set;
        }
        /// <summary>
        /// QuantideMinima and QuantidadeMax form the inclusive range that ValidarTarifarioItens
        /// checks for overlap.
        /// </summary>
        public int   QuantideMinima
        {
            get; set;
        }
        public int   QuantidadeMax
        {
            get; set;
        }
        public int   idMoedaNet
        {
            get; set;
        }
        public decimal   ValorNet
        {
            get; set;
        }
        public decimal   ValorNetBase
        {
            get; set;
        }
        public int   IdadeMinima
        {
            get; set;
        }
        public int   IdadeMaxima
        {
            get; set;
        }
        public int   idMoeda
        {
            get; set;
        }
        public decimal   valorVenda
        {
            get; set;
        }
        public string   observacaoTarifaItem
        {
            get; set;
        }
        public cTarifarioItens()
            : base("TarifarioItem")
        {
        }

        public cTarifarioItens( System.Data.SqlClient.SqlTransaction ttransacao ) 
            : base("TarifarioItem")
        {
            // Without a transaction the inherited connection fields are left as the base
            // constructor set them.
            if ( ttransacao != null )
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;                
            }
        }

        public List<Dictionary<string, object>> getQtdeTipoPaxPorServico(int idservico)
        {
            // The subquery keeps one tariff of the service, the one with the latest dtDataFinal
            // (ties are not ordered further); the outer query counts that tariff's items per
            // TipoPax, and a service with no tariff gives an empty list.
            var sSql = string.Format(@"select 
	                        ti.TipoPax, 
	                        count(ti.TipoPax) as qtTipoPax
                        from TarifarioItem ti 
                        join (select 
			                        top(1) max(t.dtDataFinal) as dataMaisRecente, 
			                        t.idTarifario  
	                          from Tarifario t 
	                          where  t.idServico = {0}
	                          GROUP by t.idTarifario, dtDataFinal 
	                          order by dtDataFinal desc ) as tr on tr.idTarifario = ti.idTarifario
                         group by ti.TipoPax;", idservico);

            return executaQuerySqlListObj(sSql, false);
        }


        public List<Dictionary<string,object>> buscarPorIDTarifario(int idTarifario,bool fechaConexao = true)
        {
            // The LEFT join keeps items with no transfer type (TipoTransfer comes back null),
            // while the inner currency joins drop items whose currency is missing; COALESCE turns
            // null amounts into 0. idMoeda and idMoedaNet come back as "id|symbol|factor|culture"
            // text, not numbers.
            var sSql = string.Format(@"select
	                        ti.idTarifarioItem,
	                        ti.idTarifario,
	                        ti.idTipoTransfer,
	                        tt.dsNome as TipoTransfer,
	                        ti.TipoPax,
	                        ti.QuantideMinima,
	                        ti.QuantidadeMax,
	                        COALESCE(ti.ValorNet,0) as ValorNet ,
	                        COALESCE(ti.ValorNetBase,0) as ValorNetBase ,
	                        ti.IdadeMinima,
	                        ti.IdadeMaxima,
	                        CAST(ti.idMoeda  AS VARCHAR)	+ '|' + m.dsSimbolo 	+ '|' + m.dsFatorConversao      + '|' + m.cultureinfo idMoeda,
	                        CAST(ti.idMoedaNet AS VARCHAR) 	+ '|' + mnet.dsSimbolo	+ '|' + mnet.dsFatorConversao   + '|' + mnet.cultureinfo idMoedaNet,
	                        ti.observacaoTarifaItem,
	                        m.dsNome as Moeda,
                            mnet.dsNome as MoedaNet,

	                        COALESCE(ti.valorVenda ,0) as valorVenda
                        from    TarifarioItem       ti
                                LEFT join TipoTransfer   tt  on tt.idTipoTransfer = ti.idTipoTransfer
                                join Moedas m           on m.IdMoeda = ti.idMoeda                                
                                join Moedas mnet        on mnet.IdMoeda = ti.idMoedaNet


                        where
	                        ti.idTarifario = {0} ", idTarifario);

            // fechaConexao is passed straight through to the base helper.
            return  executaQuerySqlListObj(sSql, fechaConexao);
        }


        public List<Dictionary<string, object>> BuscarMoedasItens( int idTarifario, bool fechaConexao = true ) 
        {
            // One row per distinct sale currency used by the tariff's items.
            string sSql = $@"
                    SELECT  DISTINCT ti.idMoeda Id,  
                            mo.dsNome Nome
                    FROM    TarifarioItem ti
				            JOIN	Moedas mo ON	mo.IdMoeda = ti.idMoeda
                    WHERE	ti.idTarifario = {idTarifario} ";

            return executaQuerySqlListObj(sSql, fechaConexao);
        }

        public List<Dictionary<string, object>> buscarQtdeMaxEIdadeMax(int idTarifario)
        {
            // Grouping by the one tariff gives a single row with the largest quantity and age, or
            // an empty list when the tariff has no items.
            var sSql = string.Format(@"select idTarifario,
		                        max(QuantidadeMax) as QtdeMax,
		                        max(IdadeMaxima) as IdadeMaxima 
                        from TarifarioItem ti
                        where idTarifario = {0}
                        group by idTarifario ",idTarifario);

            return executaQuerySqlListObj(sSql, false);
        }

        public List<Dictionary<string, object>> CarregarTarifarioItem(int IdTarifario, string moedasMarkup, bool fechaConexao = true)
        {
            // Null or empty moedasMarkup adds no currency filter; otherwise only digits, commas
            // and whitespace are kept, e.g. "1,2" becomes " AND idMoeda IN (1,2)".
            string WhereMoedas = string.IsNullOrEmpty(moedasMarkup) ? "" : $" AND idMoeda IN ({new string(moedasMarkup.Where(c => char.IsDigit(c) || c == ',' || char.IsWhiteSpace(c)).ToArray())})" ;

            // Plain columns with no joins, so ValorNet and valorvenda keep their nulls here,
            // unlike buscarPorIDTarifario.
            string sSql = $@"
                SELECT	idTarifarioItem,
				        idtarifario,
				        idTipoTransfer,
                        TipoPax,
				        QuantideMinima,
                        QuantidadeMax,
                        IdadeMinima,
                        IdadeMaxima,
                        idMoedaNet,
                        ValorNetBase,
                        ValorNet,
                        idMoeda,
                        valorvenda,
                        observacaoTarifaItem
                FROM	TarifarioItem
                WHERE	idTarifario = {IdTarifario}
                        {WhereMoedas}
				        
            ";

            return executaQuerySqlListDynamic(sSql, fechaConexao);

        }

        /// <summary>
        /// Throws if another item of the same tariff, transfer type, passenger type and currency
        /// has a quantity range that overlaps this item's range. update is not used here.
        /// </summary>
        public void ValidarTarifarioItens(bool update, bool fechaConexao = false)
        {
            // A stored item (id above 0) is left out so it does not clash with its own stored
            // range; a new item with id 0 is checked against all of them.
            var sWhereIdIgual = idTarifarioItem > 0 ? $"tri.idTarifarioItem != {idTarifarioItem} AND " : ""; 

            // Bounds are inclusive: a stored 1–5 clashes with a new 3–8 (3 is inside) or 5–8 (5 is
            // inside), and with 0–10 through the third clause (1 lies in 0–10), while 6–10 passes.
            // Age columns are selected but not compared, and the inner joins skip stored items
            // without a matching transfer type or currency.
            var sSql = $@"
                SELECT 	tri.idTarifarioItem,
				        tri.idTarifario,
				        tri.idTipoTransfer,
				        tri.TipoPax,
				        tri.QuantideMinima,
				        tri.QuantidadeMax,
				        tri.ValorNet,
				        tri.IdadeMinima,
				        tri.IdadeMaxima,
				        tri.idMoeda,
				        tri.valorvenda,
				        tt.dsNome TripoTransfer,
				        mo.dsNome moeda
                FROM 	TarifarioItem tri
				        JOIN    TipoTransfer	tt 	ON 	tt.idTipoTransfer   = tri.idTipoTransfer
				        JOIN    Moedas			mo	ON	mo.IdMoeda 		    = tri.idMoeda 	
                WHERE	{sWhereIdIgual}
                        tri.idTarifario		= {idTarifario}	    AND
				        tri.idTipoTransfer	= {idTipoTransfer}	AND
				        tri.TipoPax			= '{TipoPax?.Replace("'", "''")}'       AND
				        tri.idMoeda			= {idMoeda}	        AND
                        ( 
                            {QuantideMinima} BETWEEN tri.QuantideMinima AND tri.QuantidadeMax 
                            OR
                            {QuantidadeMax} BETWEEN tri.QuantideMinima AND tri.QuantidadeMax 
                            OR
                            tri.QuantideMinima BETWEEN {QuantideMinima} AND {QuantidadeMax}
                        )
				        
            ";

            List<Dictionary<string, object>> dt = executaQuerySqlListDynamic(sSql, fechaConexao);
        
            // Any overlapping row is enough to stop; the message names the first row's transfer
            // type and this item's passenger type and range.
            if (dt.Count > 0)
            {
                // The message is HTML text, with </br> breaks and bold values.
                throw new Exception($@"Erro ao cadastrar tarifa. </br>
                                              Exite uma tarifa cadastrada com os mesmo parametros.</br>
                                              Tipo Tarifa: <b>{dt[0]["TripoTransfer"]}</b>     -          
                                                Tipo Pax: <b>{TipoPax}</b>     -   Qtd Min.: <b>{QuantideMinima}</b>      -    Qtd Max.: <b>{QuantidadeMax}</b>

                ");
            }


        }

    }
}
