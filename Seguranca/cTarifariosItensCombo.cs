/*
 * Reads package tariff items from TarifarioPacoteItem and turns them into prices for each
 * passenger type. listaTarifasCombo returns a plain listing of one service's items.
 * BuscarTarifarioCombo builds a UNION query that keeps only items matching the requested service,
 * currency, sale window, service date and passenger-count band. MontarTarifa then folds the rows
 * from that search into a single cTarifarios.TarifaItem, so callers run the search first and pass
 * its result in. Database access goes through the cGeradorSql base, and the transaction
 * constructor lets these queries run on a caller's open connection and transaction.
 */
namespace Seguranca
{
    using Newtonsoft.Json;
    using RestSharp;
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Web.Configuration;

    /// <summary>
    /// The class keeps no state of its own beyond the trasacao and conexao fields set by the
    /// transaction constructor. Both query methods only build SQL text and hand it to a cGeradorSql
    /// execution method, and MontarTarifa works purely on rows it is given. Both constructors pass
    /// the base the name TarifarioPacoteItem, the same table the queries read.
    /// </summary>
    public class cTarifariosItensCombo : cGeradorSql
    {
        /// <summary>
        /// The parameterless constructor never assigns trasacao or conexao, and it passes null and
        /// an empty string as the base's extra arguments.
        /// </summary>
        [Atributo(IsPk = true)]
        public cTarifariosItensCombo() : base("TarifarioPacoteItem", null, "")
        {
        }
        /// <summary>
        /// With a transaction, commands share its connection and transaction, so they join the
        /// caller's unit of work. With null the fields are left unset.
        /// </summary>
        public cTarifariosItensCombo(SqlTransaction ttransacao) : base("TarifarioPacoteItem")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                // The connection is read from the transaction so both fields point at the same
                // session. An SqlTransaction that has already been committed or rolled back
                // reports a null Connection, so conexao would then be null.
                this.conexao = ttransacao.Connection;
            }
        }


        /// <summary>
        /// Lists every item of one package service with its transfer-type and currency names. Both
        /// joins are outer, so items with no transfer type or no currency still appear with null
        /// names, and a missing ValorNetBase reads as 0.
        /// </summary>
        public List<Dictionary<string, object>> listaTarifasCombo(int idPacoteServico)
        {
            // idPacoteServico is an int, so concatenation writes a bare number: 15 gives "where
            // idTarifarioPacoteServico = 15". There is no ORDER BY, so rows come back in whatever
            // order the server produces.
            string sSQL = @"
select idTarifarioPacoteItem, idTarifarioPacoteServico, t.idTipoTransfer, TipoPax, 
QuantidadeMinima, QuantidadeMax, isnull(ValorNetBase,0) ValorNetBase , ValorNet, IdadeMinima, tp.dsNome TipoTransfer,
IdadeMaxima, t.idMoeda, ValorVenda, m.dsNome Moeda, observacaoTarifaItem
from TarifarioPacoteItem t
left outer join TipoTransfer tp on tp.idTipoTransfer = t.idtipotransfer
LEFT OUTER JOIN MOEDAS M on m.IdMoeda = t.idmoeda
where idTarifarioPacoteServico = " + idPacoteServico;

            // The rows are returned to the caller unchanged, one dictionary per item, with the
            // column aliases from the select list such as ValorNetBase, TipoTransfer and Moeda.
            return executaQuerySqlListObj(sSQL, false);
        }
        // Busca tarifario tipo Transfer
        public List<Dictionary<string, object>> BuscarTarifarioCombo(int ADT, int CHD, int INF, int SNR, int RED, int FREE, string dataServico, int tipoTarifa, int tipoTransfer, int moeda, int servico, string categoria, bool fechaConexao = true)
        {
            // Doubling single quotes keeps dataServico inside its SQL string literal. A null date
            // becomes an empty string, which then sits in the BETWEEN test against the validity
            // dates.
            string dataServicoSql = (dataServico ?? "").Replace("'", "''");
            // The same three-element array drives two decisions below: the per-type transfer
            // filter and the prepended branch. A category switches both on or both off together.
            // For example, categoria "TO" with tipoTransfer 4 appends " AND t.idTipoTransfer  = 4
            // " to every per-type SELECT, while "HOTEL" adds neither. dataServico is compared as
            // text that SQL Server converts to the column's type, so it must be in a format the
            // server can parse.
            string[] compWhere = { "TI", "TO", "R" };
            // The extra transfer-type filter applies only when categoria is exactly "TI", "TO" or
            // "R"; the match is case-sensitive, so "ti" gets no filter.
            string compwhere = Array.IndexOf(compWhere, categoria) > -1 ? " AND t.idTipoTransfer  = " + tipoTransfer + "  " : "";
            // This stays empty for any other category. That includes a null categoria, because
            // Array.IndexOf finds no null in the array and returns -1. The interpolated query then
            // begins directly with the ADT SELECT.
            string fornecedorPublico = "";

            // The prepended branch does not get compwhere. It uses inner joins on TipoTransfer and
            // MOEDAS, so items without a transfer type are dropped here, although the per-type
            // SELECTs below keep them through a LEFT join. Its thirteen columns must stay in the
            // same order as the per-type SELECTs for the UNION to line up. Because its TipoPax and
            // transfer are empty strings, MontarTarifa's filters never pick these rows, and they
            // can only affect the result through tarifas[0]. UNION rather than UNION ALL drops any
            // row that is identical across branches.
            if (Array.IndexOf(compWhere, categoria) > -1)
            {
                // For transfer categories a first branch is prepended that returns the service's
                // items with TipoPax, Net, NetBase, Tarifa and transfer blanked or zeroed. It
                // ignores the requested currency and takes only currency 1, and it sees every
                // passenger type, not just ADT.
                fornecedorPublico = @"
					SELECT  *
	                FROM    (
                    
                                SELECT  
                                        idTarifarioPacoteItem idTarifario,
                                        t.idTarifarioPacoteServico, 
                                        '' TipoPax,
	                                    0 Net,
	                                    0 NetBase,
	                                    0 Tarifa,
                                        IdadeMinima, 
                                        '' transfer,
                                        IdadeMaxima, 
                                        t.idMoeda, 
                                        ValorVenda, 
                                        m.dsNome Moeda, 
                                        observacaoTarifaItem
                                from TarifarioPacoteItem t            
                                 join TarifarioPacoteServico ts on ts.idTarifarioPacoteServico = t.idTarifarioPacoteServico
                                 join tarifario tr on tr.idTarifario = ts.idTarifario
                                 join TipoTransfer tp on tp.idTipoTransfer = t.idtipotransfer
                                 JOIN MOEDAS M on m.IdMoeda = t.idmoeda
                                WHERE	 t.idTarifarioPacoteServico 		= " + servico + @" 
                                AND '" + DateTime.Now.ToString("yyyy-MM-dd") + @"'  BETWEEN tr.dtVendaInicial AND tr.dtVendaFinal	
                                AND '" + dataServicoSql + @"'  BETWEEN tr.dtDataInicial	AND tr.dtDataFinal 
                                and t.idMoeda =1
							         --   ORDER BY idTarifarioPacoteItem desc
			                ) forn	
                    UNION
                ";
            }

            // One SELECT per passenger type, joined by UNION; each type except UNICO keeps only
            // rows whose QuantidadeMinima..QuantidadeMax band holds that type's own count, so 3
            // adults match an ADT row with band 1..4 but not one with 5..10. UNICO rows have no
            // count filter. A count of 0 only matches rows whose band starts at 0.
            string sSQL = $@"
                
                {fornecedorPublico}

                 SELECT  
                    idTarifarioPacoteItem idTarifario,
                    t.idTarifarioPacoteServico, 
                    TipoPax,
	                ValorNet  Net,
	                isNull(ValorNetBase,0) NetBase,
	                ValorVenda Tarifa,
                    IdadeMinima, 
                    tp.dsNome transfer,
                    IdadeMaxima, 
                    t.idMoeda, 
                    ValorVenda, 
                    m.dsNome Moeda, 
                    observacaoTarifaItem
            from TarifarioPacoteItem t            
            join TarifarioPacoteServico ts on ts.idTarifarioPacoteServico = t.idTarifarioPacoteServico
            join tarifario tr on tr.idTarifario = ts.idTarifario
            LEFT OUTER join TipoTransfer tp on tp.idTipoTransfer = t.idtipotransfer
            JOIN MOEDAS M on m.IdMoeda = t.idmoeda
            WHERE	 t.idTarifarioPacoteServico 		= {servico} AND
	                t.idMoeda			= {moeda}   AND
	                t.TipoPax		    = 'ADT'	    
	                {compwhere}

                    AND '{System.DateTime.Now.ToString("yyyy-MM-dd")}'  BETWEEN tr.dtVendaInicial AND tr.dtVendaFinal	
                    AND '{dataServicoSql}'  BETWEEN tr.dtDataInicial	AND tr.dtDataFinal 
	                AND {ADT}           BETWEEN	QuantidadeMinima  AND	QuantidadeMax
	                
            UNION

            SELECT  
                    idTarifarioPacoteItem idTarifario,
                    t.idTarifarioPacoteServico, 
                    TipoPax,
	                  ValorNet  Net,
	                 isNull(ValorNetBase,0)  NetBase,
	                ValorVenda Tarifa,
                    IdadeMinima, 
                    tp.dsNome transfer,
                    IdadeMaxima, 
                    t.idMoeda, 
                    ValorVenda, 
                    m.dsNome Moeda, 
                    observacaoTarifaItem
         from TarifarioPacoteItem t            
         join TarifarioPacoteServico ts on ts.idTarifarioPacoteServico = t.idTarifarioPacoteServico
         join tarifario tr on tr.idTarifario = ts.idTarifario
          LEFT OUTER join TipoTransfer tp on tp.idTipoTransfer = t.idtipotransfer
         JOIN MOEDAS M on m.IdMoeda = t.idmoeda
            WHERE	 t.idTarifarioPacoteServico 		=  {servico} AND
	                t.idmoeda			= {moeda}   AND
	                t.TipoPax		    = 'CHD'
	                {compwhere}				        
                    AND '{System.DateTime.Now.ToString("yyyy-MM-dd")}' BETWEEN tr.dtVendaInicial AND tr.dtVendaFinal		
                    AND '{dataServicoSql}'  BETWEEN tr.dtDataInicial	AND tr.dtDataFinal  
	                AND {CHD}        BETWEEN	QuantidadeMinima  AND	QuantidadeMax
	                
            UNION

            SELECT  
                    idTarifarioPacoteItem idTarifario,
                    t.idTarifarioPacoteServico, 
                    TipoPax,
	                 ValorNet  Net,
	                 isNull(ValorNetBase,0)  NetBase,
	                ValorVenda Tarifa,
                    IdadeMinima, 
                    tp.dsNome transfer,
                    IdadeMaxima, 
                    t.idMoeda, 
                    ValorVenda, 
                    m.dsNome Moeda, 
                    observacaoTarifaItem
            from TarifarioPacoteItem t            
             join TarifarioPacoteServico ts on ts.idTarifarioPacoteServico = t.idTarifarioPacoteServico
             join tarifario tr on tr.idTarifario = ts.idTarifario
              LEFT OUTER join TipoTransfer tp on tp.idTipoTransfer = t.idtipotransfer
             JOIN MOEDAS M on m.IdMoeda = t.idmoeda
            WHERE	 t.idTarifarioPacoteServico 		=  {servico} AND
	                t.idmoeda			= {moeda}   AND
	                t.TipoPax		    = 'INF'
	                {compwhere}
                    AND '{System.DateTime.Now.ToString("yyyy-MM-dd")}'  BETWEEN tr.dtVendaInicial AND tr.dtVendaFinal	
                    AND '{dataServicoSql}' BETWEEN tr.dtDataInicial	AND tr.dtDataFinal 
                    AND {INF}       BETWEEN	QuantidadeMinima  AND	QuantidadeMax
	                
            UNION

   
            SELECT  
                    idTarifarioPacoteItem idTarifario,
                    t.idTarifarioPacoteServico, 
                    TipoPax,
	                   ValorNet  Net,
	                 isNull(ValorNetBase,0)  NetBase,
	                ValorVenda Tarifa,
                    IdadeMinima, 
                    tp.dsNome transfer,
                    IdadeMaxima, 
                    t.idMoeda, 
                    ValorVenda, 
                    m.dsNome Moeda, 
                    observacaoTarifaItem
            from TarifarioPacoteItem t            
             join TarifarioPacoteServico ts on ts.idTarifarioPacoteServico = t.idTarifarioPacoteServico
             join tarifario tr on tr.idTarifario = ts.idTarifario
              LEFT OUTER join TipoTransfer tp on tp.idTipoTransfer = t.idtipotransfer
             JOIN MOEDAS M on m.IdMoeda = t.idmoeda
            WHERE	 t.idTarifarioPacoteServico 		= {servico} AND
	                t.idmoeda			= {moeda}   AND
	                t.TipoPax		    = 'SNR'
	                {compwhere}
                    AND '{System.DateTime.Now.ToString("yyyy-MM-dd")}'     BETWEEN tr.dtVendaInicial AND tr.dtVendaFinal	
                    AND '{dataServicoSql}'     BETWEEN tr.dtDataInicial	AND tr.dtDataFinal 
                    AND {SNR}       BETWEEN	QuantidadeMinima  AND	QuantidadeMax
	                
            UNION


            SELECT  
                    idTarifarioPacoteItem idTarifario,
                    t.idTarifarioPacoteServico, 
                    TipoPax,
	                  ValorNet  Net,
	                 isNull(ValorNetBase,0)  NetBase,
	                ValorVenda Tarifa,
                    IdadeMinima, 
                    tp.dsNome transfer,
                    IdadeMaxima, 
                    t.idMoeda, 
                    ValorVenda, 
                    m.dsNome Moeda, 
                    observacaoTarifaItem
            from TarifarioPacoteItem t            
             join TarifarioPacoteServico ts on ts.idTarifarioPacoteServico = t.idTarifarioPacoteServico
             join tarifario tr on tr.idTarifario = ts.idTarifario
              LEFT OUTER join TipoTransfer tp on tp.idTipoTransfer = t.idtipotransfer
             JOIN MOEDAS M on m.IdMoeda = t.idmoeda
            WHERE	 t.idTarifarioPacoteServico 		= {servico} AND
	                t.idmoeda			= {moeda}   AND
	                t.TipoPax		    = 'RED'
	                {compwhere}
                    AND '{System.DateTime.Now.ToString("yyyy-MM-dd")}'  BETWEEN tr.dtVendaInicial AND tr.dtVendaFinal	
                    AND '{dataServicoSql}'  BETWEEN tr.dtDataInicial	AND tr.dtDataFinal 
                    AND {RED}        BETWEEN	QuantidadeMinima  AND	QuantidadeMax
	                
            UNION

            SELECT  
                    idTarifarioPacoteItem idTarifario,
                    t.idTarifarioPacoteServico, 
                    TipoPax,
	                  ValorNet  Net,
	                 isNull(ValorNetBase,0)  NetBase,
	                ValorVenda Tarifa,
                    IdadeMinima, 
                    tp.dsNome transfer,
                    IdadeMaxima, 
                    t.idMoeda, 
                    ValorVenda, 
                    m.dsNome Moeda, 
                    observacaoTarifaItem
            from TarifarioPacoteItem t            
             join TarifarioPacoteServico ts on ts.idTarifarioPacoteServico = t.idTarifarioPacoteServico
             join tarifario tr on tr.idTarifario = ts.idTarifario
              LEFT OUTER join TipoTransfer tp on tp.idTipoTransfer = t.idtipotransfer
             JOIN MOEDAS M on m.IdMoeda = t.idmoeda
            WHERE	 t.idTarifarioPacoteServico 		= {servico} AND
	                t.idmoeda			= {moeda}   AND
                    t.TipoPax		    = 'FREE'
                    {compwhere}
                    AND '{System.DateTime.Now.ToString("yyyy-MM-dd")}'     BETWEEN tr.dtVendaInicial AND tr.dtVendaFinal		
                    AND '{dataServicoSql}'     BETWEEN tr.dtDataInicial	AND tr.dtDataFinal 
                    AND {FREE}       BETWEEN	QuantidadeMinima  AND	QuantidadeMax

            UNION

            SELECT  
                    idTarifarioPacoteItem idTarifario,
                    t.idTarifarioPacoteServico, 
                    TipoPax,
	                  ValorNet  Net,
	                 isNull(ValorNetBase,0)  NetBase,
	                ValorVenda Tarifa,
                    IdadeMinima, 
                    tp.dsNome transfer,
                    IdadeMaxima, 
                    t.idMoeda, 
                    ValorVenda, 
                    m.dsNome Moeda, 
                    observacaoTarifaItem
            from TarifarioPacoteItem t            
             join TarifarioPacoteServico ts on ts.idTarifarioPacoteServico = t.idTarifarioPacoteServico
             join tarifario tr on tr.idTarifario = ts.idTarifario
              LEFT OUTER join TipoTransfer tp on tp.idTipoTransfer = t.idtipotransfer
             JOIN MOEDAS M on m.IdMoeda = t.idmoeda
            WHERE	 t.idTarifarioPacoteServico 		= {servico} AND
	                t.idmoeda			= {moeda}   AND
                    t.TipoPax		    = 'UNICO'
                    {compwhere}
                    AND '{System.DateTime.Now.ToString("yyyy-MM-dd")}'  BETWEEN tr.dtVendaInicial AND tr.dtVendaFinal	
                    AND '{dataServicoSql}'  BETWEEN tr.dtDataInicial	AND tr.dtDataFinal  
            ";

            // The rows come back as dynamic dictionaries keyed by the column aliases above, which
            // is the shape MontarTarifa reads. fechaConexao is passed through so the caller can
            // keep the connection open.
            return this.executaQuerySqlListDynamic(sSQL, fechaConexao, true);
        }

        /// <summary>
        /// Folds the rows returned by BuscarTarifarioCombo into one TarifaItem with one price set
        /// per passenger type.
        /// </summary>
        public cTarifarios.TarifaItem MontarTarifa(List<Dictionary<string, dynamic>> tarifas)
        {

            // LinkServidor is read from the "Servidor" parameter, falling back to an empty string
            // when there is no record.
            String LinkServidor;
            // The parameter row is loaded inside a using block, so cParametros is disposed at the
            // end of the block, after vlparametro has already been copied into LinkServidor.
            using (cParametros param = new cParametros())
            {
                // The nmparametro filter has to be added before CarregarObj runs, since loading is
                // what applies the collected where conditions.
                param.addWhere("nmparametro", "Servidor");
                // Loading fills temregistro and vlparametro, which the next line reads. Reading
                // vlparametro before this call would give nothing loaded.
                param.CarregarObj();
                LinkServidor = param.temregistro ? param.vlparametro : "";
            }
            // Rows are matched by the TipoPax text the query returns. When a type has several
            // rows, FirstOrDefault takes the first one in result order, and a type with no row
            // gets an empty Tarifas rather than null. Id comes from the first row, so an empty
            // list throws here.
            cTarifarios.TarifaItem item = new cTarifarios.TarifaItem
            {
                Id = tarifas[0]["idTarifario"],
                UNICO = tarifas.Where(x => x["TipoPax"] == "UNICO" || x["transfer"] == "PRIVATIVO").Select(x => new cTarifarios.Tarifas
                {
                    Net = x["Net"],
                    NetBase = x["NetBase"],
                    Tarifa = x["Tarifa"]
                }).FirstOrDefault() ?? new cTarifarios.Tarifas(),
                ADT = tarifas.Where(x => x["TipoPax"] == "ADT").Select(x => new cTarifarios.Tarifas
                {
                    Net = Convert.ToDecimal(x["Net"]),
                    NetBase = Convert.ToDecimal(x["NetBase"]),
                    Tarifa = Convert.ToDecimal(x["Tarifa"])
                }).FirstOrDefault() ?? new cTarifarios.Tarifas(),
                CHD = tarifas.Where(x => x["TipoPax"] == "CHD").Select(x => new cTarifarios.Tarifas
                {
                    Net = Convert.ToDecimal(x["Net"]),
                    NetBase = Convert.ToDecimal(x["NetBase"]),
                    Tarifa = Convert.ToDecimal(x["Tarifa"])
                }).FirstOrDefault() ?? new cTarifarios.Tarifas(),
                INF = tarifas.Where(x => x["TipoPax"] == "INF").Select(x => new cTarifarios.Tarifas
                {
                    Net = Convert.ToDecimal(x["Net"]),
                    NetBase = Convert.ToDecimal(x["NetBase"]),
                    Tarifa = Convert.ToDecimal(x["Tarifa"])
                }).FirstOrDefault() ?? new cTarifarios.Tarifas(),
                SNR = tarifas.Where(x => x["TipoPax"] == "SNR").Select(x => new cTarifarios.Tarifas
                {
                    Net = Convert.ToDecimal(x["Net"]),
                    NetBase = Convert.ToDecimal(x["NetBase"]),
                    Tarifa = Convert.ToDecimal(x["Tarifa"])
                }).FirstOrDefault() ?? new cTarifarios.Tarifas(),
                RED = tarifas.Where(x => x["TipoPax"] == "RED").Select(x => new cTarifarios.Tarifas
                {
                    Net = Convert.ToDecimal(x["Net"]),
                    NetBase = Convert.ToDecimal(x["NetBase"]),
                    Tarifa = Convert.ToDecimal(x["Tarifa"])
                }).FirstOrDefault() ?? new cTarifarios.Tarifas(),
                FREE = tarifas.Where(x => x["TipoPax"] == "FREE").Select(x => new cTarifarios.Tarifas
                {
                    Net = Convert.ToDecimal(x["Net"]),
                    NetBase = Convert.ToDecimal(x["NetBase"]),
                    Tarifa = Convert.ToDecimal(x["Tarifa"])
                }).FirstOrDefault() ?? new cTarifarios.Tarifas()

            };
            // Every price slot on the result is non-null. With rows only for ADT and CHD, the INF,
            // SNR, RED, FREE and UNICO slots each hold a fresh Tarifas. A row whose transfer name
            // is "PRIVATIVO" counts as UNICO even when its TipoPax is ADT, so the same row can
            // fill both UNICO and ADT. UNICO takes Net, NetBase and Tarifa as they come through
            // dynamic assignment, while the other types pass each value through Convert.ToDecimal
            // first.
            return item;
        }

    }
}
