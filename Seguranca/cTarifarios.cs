/*
 * Builds and runs SQL for the Tarifario table: it lists tariffs for screens, suggests them by
 * service name, finds the price rows that fit a booking, and checks that periods do not overlap
 * before a save. Each price lookup is one UNION with a SELECT per passenger type (ADT, CHD, INF,
 * SNR, RED, FREE, and in some lookups UNICO), so a type appears only when one of its TarifarioItem
 * rows has a quantity range that holds that type's passenger count. Every query is plain text with
 * values written in by string.Format and is run through base-class helpers that return each row as
 * a string-keyed dictionary. MontarTarifa turns such rows into one TarifaItem with a price slot
 * per passenger type, and SumAndGroupByTipoPax totals Net by type. ValidarTarifa reads idServico,
 * TipoTarifario and both service dates from the instance, so those properties must be set before
 * it is called.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Seguranca
{
    /// <summary>
    /// The base constructor gets the table name Tarifario, and the public properties below use the
    /// same names as the columns the queries read, including the spelling idForncedor.
    /// </summary>
    public class cTarifarios : cGeradorSql
    {
        /// <summary>
        /// Carries the Atributo marker with IsPk set, as the key of the Tarifario row.
        /// </summary>
        [Atributo(IsPk = true)]
        public int idTarifario { get; set; }
        /// <summary>
        /// Joined to Tipotarifario.id when listing; a value with no matching row is shown as
        /// NORMAL, and the price lookups use it to pick one kind of tariff.
        /// </summary>
        public int TipoTarifario { get; set; }
        /// <summary>
        /// ValidarTarifa compares tariffs with the same idServico and TipoTarifario for overlapping
        /// periods.
        /// </summary>
        public int idServico { get; set; }
        /// <summary>
        /// Joined to pessoas.idPessoa to get the supplier name (dsRazao or dsrazao).
        /// </summary>
        public int idForncedor { get; set; }
        /// <summary>
        /// Start of the service period; the lookups keep a tariff only when the service date falls
        /// between this and dtDataFinal, ends included.
        /// </summary>
        public DateTime dtDatainicial { get; set; }
        /// <summary>
        /// End of the service period; ValidarTarifa writes it as a yyyy-MM-dd literal, and
        /// sugestTarifarioServico only shows tariffs whose end is later than the current time.
        /// </summary>
        public DateTime dtDataFinal { get; set; }
        /// <summary>
        /// Start of the sale window; BuscarTarifario and the item lookups need today's date to fall
        /// between this and dtVendaFinal.
        /// </summary>
        public DateTime dtVendaInicial { get; set; }
        /// <summary>
        /// End of the sale window, the upper bound of that today's-date check.
        /// </summary>
        public DateTime dtVendaFinal { get; set; }
        public string observacao { get; set; }
        /// <summary>
        /// Stored as an int; ListarTarifario shows 1 as SIM and every other value as NÃO, while the
        /// other queries return it unchanged.
        /// </summary>
        public int capacidadeTotal { get; set; }

        /// <summary>
        /// Gives no transaction, so the instance keeps whatever connection state the base
        /// constructor sets up.
        /// </summary>
        public cTarifarios() : base("Tarifario") { }
        /// <summary>
        /// Lets the tariff queries join a transaction the caller has already opened.
        /// </summary>
        public cTarifarios(System.Data.SqlClient.SqlTransaction ttransacao)
        : base("Tarifario")
        {
            // On a null transaction the constructor acts like the one with no parameters.
            if (ttransacao != null)
            {
                // The transaction and its own connection are stored together so that both point to
                // the same session.
                trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Result of MontarTarifa: the header of the first row plus one Tarifas per passenger type.
        /// After MontarTarifa, no slot is null, because a type with no row gets a Tarifas with all
        /// zeros.
        /// </summary>
        public class TarifaItem
        {
            public int Id { get; set; }
            public int CapacidadeTotal { get; set; }
            public int Fornecedor { get; set; }
            public int IdServico { get; set; }
            public string Servico { get; set; }
            /// <summary>
            /// ADT, CHD, INF, SNR, RED and FREE are filled from rows whose TipoPax equals that
            /// text; UNICO is filled only from a UNICO row whose transfer name is PRIVATIVO.
            /// </summary>
            public Tarifas ADT { get; set; }
            public Tarifas CHD { get; set; }
            public Tarifas INF { get; set; }
            public Tarifas SNR { get; set; }
            public Tarifas RED { get; set; }
            public Tarifas FREE { get; set; }
            public Tarifas UNICO { get; set; }
        }

        /// <summary>
        /// Three amounts for one passenger type; a new instance holds 0 in each, which is also what
        /// MontarTarifa returns for a type with no row.
        /// </summary>
        public class Tarifas
        {
            /// <summary>
            /// Comes from TarifarioItem.ValorNet in the queries.
            /// </summary>
            public decimal Net { get; set; }
            /// <summary>
            /// Comes from TarifarioItem.ValorNetBase; BuscarTarifa replaces a null in the database
            /// with 0.
            /// </summary>
            public decimal NetBase { get; set; }
            /// <summary>
            /// Comes from TarifarioItem.ValorVenda, which the queries name Tarifa.
            /// </summary>
            public decimal Tarifa { get; set; }
        }

        /// <summary>
        /// Holds the search keys of one input item inside BuscarTarifarioItensServico, read from
        /// that item's dictionary before its query is built.
        /// </summary>
        private class TarifasItem
        {
            public int Servico { get; set; }
            public int TipoTransfer { get; set; }
            public int TipoTarifario { get; set; }
            /// <summary>
            /// Kept as yyyy-MM-dd text, so it can go straight into the SQL between quotes.
            /// </summary>
            public string Apresentacao { get; set; }
            public int Moeda { get; set; }
            /// <summary>
            /// Compared with TarifarioItem.idmoedanet, while Moeda is compared with idmoeda.
            /// </summary>
            public int MoedaNet { get; set; }
            public int ADT { get; set; }
            public int CHD { get; set; }
            public int INF { get; set; }
            public int SNR { get; set; }
            public int RED { get; set; }
            public int FREE { get; set; }
        }

        /// <summary>
        /// Returns tariff rows for a list screen, with the WHERE clause built from tipoTarifa, an
        /// optional ID and an optional comma-separated list of city ids. tipoTarifa 1 keeps tariffs
        /// whose service period holds today, 2 keeps tariffs that start after today, 0 keeps those
        /// whose period does not hold today, and any other value adds no period filter.
        /// </summary>
        public List<Dictionary<string, dynamic>> ListarTarifario(int tipoTarifa, int ID = 0, string idcidades = "")
        {
            string SqlSelect;
            // tipovalidade is a copy of tipoTarifa, so the switch and the later ID check read the
            // same value.
            int tipovalidade = tipoTarifa;

            switch (tipovalidade)
            {
                // The database server's GETDATE() is cast to DATE, so the time of day does not
                // affect the BETWEEN.
                case 1:
                    SqlSelect = " WHERE CAST(GETDATE() AS DATE) BETWEEN t.dtDatainicial and t.dtDataFinal ";
                    break;
                case 2:
                    // Starts strictly after today: a tariff that begins today belongs to case 1,
                    // not here.
                    SqlSelect = " WHERE t.dtDatainicial > CAST(GETDATE() AS DATE) ";
                    break;
                case 0:
                    // The opposite of case 1, so it returns tariffs that have ended as well as
                    // those not yet started.
                    SqlSelect = " WHERE NOT CAST(GETDATE() AS DATE) BETWEEN t.dtDatainicial and t.dtDataFinal ";
                    break;
                default:
                    // Any other value, such as 3, starts with no WHERE, and the ID or city filter
                    // below then opens the clause.
                    SqlSelect = "";
                    break;
            }

            // With tipoTarifa 3 and ID 12 the text becomes "WHERE t.idTarifario = 12"; with
            // tipoTarifa 1 and ID 12 it becomes the period filter followed by "AND t.idTarifario =
            // 12"; with ID 0 nothing is added. The single & evaluates both operands.
            SqlSelect = SqlSelect + ((ID > 0) & (tipoTarifa == 3) ?
                                    string.Format("WHERE  t.idTarifario = {0} ", ID) : ID > 0 ?
                                    string.Format("AND t.idTarifario = {0}", ID) :
                                    "");

            // The city filter runs only when idcidades has text, and it opens the clause with
            // WHERE if nothing before it did, or adds AND if something did.
            if (!string.IsNullOrEmpty(idcidades))
            {
                // Only pieces that parse as int are kept, after trimming. For example "3, x, 7 "
                // becomes "3,7", and " , abc" becomes an empty string.
                var cidades = string.Join(",", idcidades.Split(',').Select(c => c.Trim()).Where(c => { int n; return int.TryParse(c, out n); }));
                // An empty list becomes IN (NULL), which no row matches, so input with no valid
                // city returns no tariffs instead of all of them.
                SqlSelect += (SqlSelect == "" ? " WHERE " : " AND ") + " s.idcidade IN (" + (cidades == "" ? "NULL" : cidades) + ")";
            }

            // Each date column comes out as a hidden span with the yyyyMMdd form (style 112)
            // followed by the visible dd/MM/yyyy form (style 103). Text sorted on this column is
            // therefore sorted by date. Servicos is an inner join, so a tariff whose service row
            // is missing is left out, while a missing supplier or type still gives a row.
            var query = @"
                    SELECT  t.idTarifario, 
                            t.idServico, 
                            s.dsNome as Servico, 
                            t.idForncedor, 
                            p.dsRazao as Fornecedor, 
                            CASE 
                                WHEN TT.Id IS NULL  THEN 'NORMAL' ELSE tt.TipoTarifario 
                            END TipoTarifario,
                            concat('<span class=''hideData''>',convert(varchar(8), t.dtDatainicial, 112), '</span>', convert(varchar(10), t.dtDatainicial, 103)) DataInicial,
                            concat('<span class=''hideData''>',convert(varchar(8), t.dtDataFinal, 112), '</span>', convert(varchar(10), t.dtDataFinal, 103)) DataFinal,
                            concat('<span class=''hideData''>',convert(varchar(8), t.dtVendaInicial, 112), '</span>', convert(varchar(10), t.dtVendaInicial, 103)) DataVendaInicial,
                            concat('<span class=''hideData''>',convert(varchar(8), t.dtVendaFinal, 112), '</span>', convert(varchar(10), t.dtVendaFinal, 103)) DataVendaFinal,                            
                            CASE 
                                WHEN CapacidadeTotal = 1  THEN 'SIM' ELSE 'NÃO'
                            END CapacidadeTotal, 
                            t.observacao
                    FROM    Tarifario               t
                            join      Servicos      s   on s.idServico = t.idServico 
                            LEFT join pessoas       p   on p.idPessoa = t.idForncedor
                            LEFT join Tipotarifario tt  on tt.id= t.tipotarifario
                    " + SqlSelect;

            // The filter text is appended after the joins, so it must begin with WHERE or be empty
            // when it reaches here.
            return executaQuerySqlListDynamic(query, false);
        }


        /// <summary>
        /// Suggests unexpired tariffs whose service name contains the given text, each with a label
        /// made of the name and the period in dd/MM/yyyy form.
        /// </summary>
        public List<Dictionary<string, dynamic>> sugestTarifarioServico(string servico)
        {
            // A null servico is treated as empty, so LIKE '%%' matches every name. Single quotes
            // are doubled, so a name such as "D'Ajuda" stays inside the literal. Both joins are
            // inner, so tariffs with no supplier row are left out.
            string query = @"SELECT t.idTarifario tarifa, t.idServico, CONCAT(s.DsNome, ' - De ', convert(varchar(10),t.dtDatainicial,103), ' Até ', convert(varchar(10),t.dtDataFinal,103)) label,
                        p.dsRazao Fornecedor, p.idPessoa idFornecedor
                        FROM Tarifario t
                        join Servicos s on s.idServico = t.idServico 
                        join pessoas p on p.idPessoa = t.idForncedor
				    WHERE	s.DsNome	like '%" + (servico ?? "").Replace("'", "''") + "%' AND t.dtDataFinal > GETDATE() " +
                    "";
            // This method uses executaQuerySqlListObj, while the other queries here use
            // executaQuerySqlListDynamic.
            return executaQuerySqlListObj(query, false);
        }

        /// <summary>
        /// Looks up the price row for each passenger type of one service, by currency and by a date
        /// the caller gives as text. Each of ADT to FREE is matched against its item's
        /// QuantideMinima to QuantidadeMax range. The UNICO branch has no count condition, so its
        /// row is returned whenever the service, currency and date match.
        /// </summary>
        public List<Dictionary<string, dynamic>> BuscarTarifa(int ADT, int CHD, int INF, int SNR, int RED, int FREE, string data, int tipoTransfer, int moeda, int servico, string categoria, bool fechaConexao = true)
        {
            // A null date becomes an empty string, and quotes are doubled because the value goes
            // inside the '{4}', '{9}' and later literals.
            data = (data ?? "").Replace("'", "''");
            // Categories R, TO and TI turn on both the transfer-type filter and the placeholder
            // row below.
            var transfers = new List<string> { "R", "TO", "TI" };
            // The filter ends with AND because in the template it sits right before the date
            // condition. For other categories it is empty, and the date condition then follows the
            // TipoPax condition directly.
            var _filtroFornecedor = (transfers.IndexOf(categoria) > -1) ? string.Format("tri.idTipoTransfer  = {0}    AND", tipoTransfer) : "";
            var fornecedoresComum = "";
            // For transfer categories, a row with zero prices and an empty TipoPax is put in
            // front, taken from the service's highest idTarifario. It carries the supplier, the
            // capacity flag and the notes even when no price row matches.
            if (transfers.IndexOf(categoria) > -1)
            {
                // The placeholder lists the same 11 columns, in the same order, as the SELECTs it
                // is joined to, which UNION needs. It has no date condition, so TOP(1) with ORDER
                // BY idTarifario DESC picks the service's newest tariff whatever its period, and
                // the trailing UNION links it to the query that follows.
                fornecedoresComum = string.Format(@"
					SELECT  *
				    FROM    (
							    SELECT  TOP(1) 
                                        tr.idTarifario, 
								 		'' TipoPax,
										0 Net,
										0 Tarifa,
										tr.IdForncedor IdFornecedor,
										pe.dsrazao Fornecedor,
										'' transfer,
	                                    tr.CapacidadeTotal, 
                                        0 NetBase ,
						                tr.observacao ObservacaoTarifario, 
						                 ' ' observacaoTarifaItem	
						                    
							    FROM	Tarifario           tr        
										JOIN	pessoas     pe	ON	pe.idpessoa         = tr.idForncedor        
							    WHERE	IDSERVICO   = {0} 
									--	AND data  BETWEEN tr.dtDatainicial 	AND	dtDataFinal	
										ORDER BY tr.idTarifario desc
						    ) forn	
                    UNION
                ", servico);
            }
            // Argument order: {0} is the placeholder, then five values per passenger type
            // (service, currency, transfer filter, date, count) for ADT {1}-{5}, CHD {6}-{10}, INF
            // {11}-{15}, SNR {16}-{20}, RED {21}-{25} and FREE {26}-{30}, and UNICO takes
            // {31}-{34} without a count. Adding a branch means moving every index after it. UNION
            // removes rows that are exactly the same.
            var _query = string.Format(@"
                
                {0}

                SELECT 
                        tr.idTarifario, 
                        tri.TipoPax,
				        CAST(tri.ValorNet as varchar) Net,
				        CAST(tri.ValorVenda as varchar) Tarifa,
						tr.IdForncedor IdFornecedor,
						pe.dsrazao Fornecedor,
                        tt.dsnome transfer,
						ISNULL(tr.CapacidadeTotal,0) CapacidadeTotal,
						ISNULL(tri.ValorNetBase,0) NetBase		,
						tr.observacao ObservacaoTarifario, 
						tri.observacaoTarifaItem	
                FROM	Tarifario               tr
				        JOIN	TarifarioItem	tri	ON	tri.idTarifario     = tr.idTarifario
						JOIN	pessoas			pe	ON	pe.idpessoa         = tr.idForncedor
                        LEFT OUTER JOIN    tipotransfer    tt  ON  tt.idtipotransfer   = tri.idtipotransfer
                WHERE	IDSERVICO 			= {1} AND
				        tri.idmoeda			= {2}   AND
				        tri.TipoPax		    = 'ADT'	    AND
				        {3}
				        '{4}'  BETWEEN tr.dtDatainicial 	AND	dtDataFinal	    AND
				        {5}   BETWEEN	tri.QuantideMinima  AND	tri.QuantidadeMax
				                
                UNION

                SELECT 
                        tr.idTarifario, 
                        tri.TipoPax,
				        tri.ValorNet Net,
				        tri.ValorVenda Tarifa,
						tr.IdForncedor IdFornecedor,
						pe.dsrazao Fornecedor,
                        tt.dsnome transfer,
						ISNULL(tr.CapacidadeTotal,0) CapacidadeTotal,
						ISNULL(tri.ValorNetBase,0) NetBase		,
						tr.observacao ObservacaoTarifario, 
						tri.observacaoTarifaItem	
                FROM	Tarifario               tr
				        JOIN	TarifarioItem	tri	ON	tri.idTarifario     = tr.idTarifario
						JOIN	pessoas			pe	ON	pe.idpessoa         = tr.idForncedor
                        LEFT OUTER JOIN    tipotransfer    tt  ON  tt.idtipotransfer   = tri.idtipotransfer
                WHERE	IDSERVICO 			= {6} AND
				        tri.idmoeda			= {7}   AND
				        tri.TipoPax		    = 'CHD'	    AND
				        {8}
				        '{9}'    BETWEEN tr.dtDatainicial 	AND	dtDataFinal	AND
				        {10}       BETWEEN	tri.QuantideMinima  AND	tri.QuantidadeMax
				                
                UNION

                SELECT 
                        tr.idTarifario, 
                        tri.TipoPax,
				        tri.ValorNet Net,
				        tri.ValorVenda Tarifa,
						tr.IdForncedor IdFornecedor,
						pe.dsrazao Fornecedor,
                        tt.dsnome transfer,
						ISNULL(tr.CapacidadeTotal,0) CapacidadeTotal,
						ISNULL(tri.ValorNetBase,0) NetBase		,
						tr.observacao ObservacaoTarifario, 
						tri.observacaoTarifaItem	
                FROM	Tarifario               tr
				        JOIN	TarifarioItem	tri	ON	tri.idTarifario     = tr.idTarifario
						JOIN	pessoas			pe	ON	pe.idpessoa         = tr.idForncedor
                        LEFT OUTER JOIN    tipotransfer    tt  ON  tt.idtipotransfer   = tri.idtipotransfer
                WHERE	IDSERVICO 			= {11} AND
				        tri.idmoeda			= {12}   AND
				        tri.TipoPax		    = 'INF'	    AND
				        {13}
				        '{14}'    BETWEEN tr.dtDatainicial 	AND	dtDataFinal	AND
				        {15}       BETWEEN	tri.QuantideMinima  AND	tri.QuantidadeMax
				                
                UNION

                SELECT 
                        tr.idTarifario, 
                        tri.TipoPax,
				        tri.ValorNet Net,
				        tri.ValorVenda Tarifa,
						tr.IdForncedor IdFornecedor,
						pe.dsrazao Fornecedor,
                        tt.dsnome transfer,
						ISNULL(tr.CapacidadeTotal,0) CapacidadeTotal,
						ISNULL(tri.ValorNetBase,0) NetBase		,
						tr.observacao ObservacaoTarifario, 
						tri.observacaoTarifaItem	
                FROM	Tarifario               tr
				        JOIN	TarifarioItem	tri	ON	tri.idTarifario     = tr.idTarifario
						JOIN	pessoas			pe	ON	pe.idpessoa         = tr.idForncedor
                        LEFT OUTER JOIN    tipotransfer    tt  ON  tt.idtipotransfer   = tri.idtipotransfer
                WHERE	IDSERVICO 			= {16} AND
				        tri.idmoeda			= {17}   AND
				        tri.TipoPax		    = 'SNR'	    AND
				        {18}
				        '{19}'    BETWEEN tr.dtDatainicial 	AND	dtDataFinal	AND
				        {20}       BETWEEN	tri.QuantideMinima  AND	tri.QuantidadeMax
				                
                UNION

                SELECT 
                        tr.idTarifario, 
                        tri.TipoPax,
				        tri.ValorNet Net,
				        tri.ValorVenda Tarifa,
						tr.IdForncedor IdFornecedor,
						pe.dsrazao Fornecedor,
                        tt.dsnome transfer,
						ISNULL(tr.CapacidadeTotal,0) CapacidadeTotal,
						ISNULL(tri.ValorNetBase,0) NetBase		,
						tr.observacao ObservacaoTarifario, 
						tri.observacaoTarifaItem	
                FROM	Tarifario               tr
				        JOIN	TarifarioItem	tri	ON	tri.idTarifario     = tr.idTarifario
						JOIN	pessoas			pe	ON	pe.idpessoa         = tr.idForncedor
                        LEFT OUTER JOIN    tipotransfer    tt  ON  tt.idtipotransfer   = tri.idtipotransfer
                WHERE	IDSERVICO 			= {21} AND
				        tri.idmoeda			= {22}   AND
				        tri.TipoPax		    = 'RED'	    AND
				        {23}
				        '{24}'  BETWEEN tr.dtDatainicial 	AND	dtDataFinal	AND
				        {25}       BETWEEN	tri.QuantideMinima  AND	tri.QuantidadeMax
				                
                UNION

                SELECT 
                        tr.idTarifario, 
                        tri.TipoPax,
				        tri.ValorNet Net,
				        tri.ValorVenda Tarifa,
						tr.IdForncedor IdFornecedor,
						pe.dsrazao Fornecedor,
                        tt.dsnome transfer,
						ISNULL(tr.CapacidadeTotal,0) CapacidadeTotal,
						ISNULL(tri.ValorNetBase,0) NetBase		,
						tr.observacao ObservacaoTarifario, 
						tri.observacaoTarifaItem	
                FROM	Tarifario               tr
				        JOIN	TarifarioItem	tri	ON	tri.idTarifario     = tr.idTarifario
						JOIN	pessoas			pe	ON	pe.idpessoa         = tr.idForncedor
                        LEFT OUTER JOIN    tipotransfer    tt  ON  tt.idtipotransfer   = tri.idtipotransfer
                WHERE	IDSERVICO 			= {26} AND
				        tri.idmoeda			= {27}   AND
                        tri.TipoPax		    = 'FREE'	AND
                        {28}
				        '{29}'    BETWEEN tr.dtDatainicial 	AND	dtDataFinal	AND
				        {30}      BETWEEN	tri.QuantideMinima  AND	tri.QuantidadeMax

                UNION

                SELECT 
                        tr.idTarifario,
                        tri.TipoPax,
                        tri.ValorNet Net,
                        tri.ValorVenda Tarifa,
				        tr.IdForncedor IdFornecedor,
				        pe.dsrazao Fornecedor,
                        tt.dsnome transfer,
						ISNULL(tr.CapacidadeTotal,0) CapacidadeTotal,
						ISNULL(tri.ValorNetBase,0) NetBase		,
						tr.observacao ObservacaoTarifario, 
						tri.observacaoTarifaItem	
                FROM	Tarifario               tr
				        JOIN	TarifarioItem	tri	ON	tri.idTarifario     = tr.idTarifario
						JOIN	pessoas			pe	ON	pe.idpessoa         = tr.idForncedor
                        LEFT OUTER JOIN    tipotransfer    tt  ON  tt.idtipotransfer   = tri.idtipotransfer
                WHERE	IDSERVICO 			= {31} AND
				        tri.idmoeda			= {32}   AND
                        tri.TipoPax		    = 'UNICO'	AND
                        {33}
				        '{34}'    BETWEEN tr.dtDatainicial 	AND	dtDataFinal	

            ", fornecedoresComum, servico, moeda, _filtroFornecedor, data, ADT, servico, moeda, _filtroFornecedor, data, CHD,
            servico, moeda, _filtroFornecedor, data, INF,
            servico, moeda, _filtroFornecedor, data, SNR,
            servico, moeda, _filtroFornecedor, data, RED,
            servico, moeda, _filtroFornecedor, data, FREE,
            servico, moeda, _filtroFornecedor, data);

            return executaQuerySqlListDynamic(_query, fechaConexao, true);
        }

        /// <summary>
        /// Like BuscarTarifa, but it also needs the tariff to be of type tipoTarifa, today's date
        /// to fall within the sale window, and dataServico to fall within the service period. Its
        /// rows also carry the service name, so their columns fit what MontarTarifa reads.
        /// </summary>
        public List<Dictionary<string, dynamic>> BuscarTarifario(int ADT, int CHD, int INF, int SNR, int RED, int FREE
            , string dataServico, int tipoTarifa, int tipoTransfer, int moeda, int servico, string categoria, bool fechaConexao = true)
        {
            // Null becomes empty and quotes are doubled, since dataServico goes inside quoted
            // literals in the placeholder and in every branch.
            dataServico = (dataServico ?? "").Replace("'", "''");
            var transfers = new List<string> { "TI", "TO", "R" };
            // Here the filter starts with AND because it comes after the tipoTarifario condition,
            // unlike in BuscarTarifa where it comes before the date.
            var _filtroFornecedor = (transfers.IndexOf(categoria) > -1) ? string.Format(" AND tri.idTipoTransfer  = {0}  ", tipoTransfer) : "";
            var fornecedoresComum = "";
            // For TI, TO and R, a row with zero prices is put in front, from the newest tariff of
            // this service and type that is on sale today and covers dataServico.
            if (transfers.IndexOf(categoria) > -1)
            {
                // The placeholder columns follow the main SELECTs' order (idTarifario, TipoPax,
                // Net, NetBase, Tarifa, IdFornecedor, Fornecedor, transfer, CapacidadeTotal,
                // ObservacaoTarifario, Servico) so that the UNION lines them up. {1} is today as
                // yyyy-MM-dd and {2} is the service date.
                fornecedoresComum = string.Format(@"
					SELECT  *
				    FROM    (
							    SELECT  TOP(1) 
                                        idTarifario,
								 		'' TipoPax,
										0 Net,
										0 NetBase,
										0 Tarifa,
										tr.IdForncedor IdFornecedor,
										pe.dsrazao Fornecedor,
										'' transfer,
                                        tr.CapacidadeTotal,
                                        tr.observacao ObservacaoTarifario,
                                        se.dsnome Servico
							    FROM	Tarifario           tr        
										JOIN	pessoas     pe	ON	pe.idpessoa         = tr.idForncedor
                                        JOIN    Servicos    se  ON  se.idservico        = tr.idservico                                        
							    WHERE	tr.IDSERVICO   = {0} 
										AND '{1}'  BETWEEN tr.dtVendaInicial AND tr.dtVendaFinal
										AND '{2}'  BETWEEN tr.dtDataInicial	AND tr.dtDataFinal
                                        AND tr.tipoTarifario    = {3} 
										ORDER BY tr.idTarifario desc
						    ) forn	
                    UNION
                ", servico, DateTime.Now.ToString("yyyy-MM-dd"), dataServico, tipoTarifa);
            }



            // Each passenger branch takes seven arguments (service, currency, tariff type,
            // transfer filter, today, service date, count). The first six branches end with their
            // count at {7}, {14}, {21}, {28}, {35} and {42}, and the last branch, UNICO at
            // {43}-{48}, takes the six without a count and is checked against no quantity range.
            // Because of the shared argument list, a change to one branch's placeholders means
            // renumbering every branch after it.
            var _query = string.Format(@"
                
                {0}

                SELECT  tr.idTarifario,
                        tri.TipoPax,
				        CAST(tri.ValorNet as varchar) Net,
				        CAST(tri.ValorNetBase as varchar) NetBase,
				        CAST(tri.ValorVenda as varchar) Tarifa,
						tr.IdForncedor IdFornecedor,
						pe.dsrazao Fornecedor,
                        tt.dsnome transfer,
                        tr.CapacidadeTotal,
                        tr.observacao ObservacaoTarifario,
                        se.dsnome Servico
                FROM	Tarifario                   tr
				        JOIN	    TarifarioItem	tri	ON	tri.idTarifario     = tr.idTarifario
                        JOIN        Servicos        se  ON  se.idservico        = tr.idservico
						JOIN	    pessoas			pe	ON	pe.idpessoa         = tr.idForncedor
                        LEFT JOIN   tipotransfer    tt  ON  tt.idtipotransfer   = tri.idtipotransfer
                WHERE	tr.IDSERVICO 		= {1} AND
				        tri.idmoeda			= {2}   AND
				        tri.TipoPax		    = 'ADT'	    AND
                        tr.tipoTarifario    = {3} 
				        {4}
                        AND '{5}'  BETWEEN tr.dtVendaInicial AND tr.dtVendaFinal	
                        AND '{6}'  BETWEEN tr.dtDataInicial	AND tr.dtDataFinal 
				        AND {7}           BETWEEN	tri.QuantideMinima  AND	tri.QuantidadeMax
				                
                UNION

                SELECT  tr.idTarifario,
                        tri.TipoPax,
				        tri.ValorNet Net,
				        tri.ValorNetBase NetBase,
				        tri.ValorVenda Tarifa,
						tr.IdForncedor IdFornecedor,
						pe.dsrazao Fornecedor,
                        tt.dsnome transfer,
                        tr.CapacidadeTotal,
                        tr.observacao ObservacaoTarifario,
                        se.dsnome Servico
                FROM	Tarifario                   tr
				        JOIN	    TarifarioItem	tri	ON	tri.idTarifario     = tr.idTarifario
                        JOIN        Servicos        se  ON  se.idservico        = tr.idservico
						JOIN	    pessoas			pe	ON	pe.idpessoa         = tr.idForncedor
                        LEFT JOIN   tipotransfer    tt  ON  tt.idtipotransfer   = tri.idtipotransfer
                WHERE	tr.IDSERVICO 		= {8} AND
				        tri.idmoeda			= {9}   AND
				        tri.TipoPax		    = 'CHD'	    AND
                        tr.tipoTarifario    = {10} 
				        {11}				        
                         AND '{12}'  BETWEEN tr.dtVendaInicial AND tr.dtVendaFinal
                        AND '{13}'  BETWEEN tr.dtDataInicial	AND tr.dtDataFinal
				        AND {14}       BETWEEN	tri.QuantideMinima  AND	tri.QuantidadeMax
				                
                UNION

                SELECT  tr.idTarifario,
                        tri.TipoPax,
				        tri.ValorNet Net,
				        tri.ValorNetBase NetBase,
				        tri.ValorVenda Tarifa,
						tr.IdForncedor IdFornecedor,
						pe.dsrazao Fornecedor,
                        tt.dsnome transfer,
                        tr.CapacidadeTotal,
                        tr.observacao ObservacaoTarifario,
                        se.dsnome Servico
                FROM	Tarifario                   tr
				        JOIN	    TarifarioItem	tri	ON	tri.idTarifario     = tr.idTarifario
                        JOIN        Servicos        se  ON  se.idservico        = tr.idservico
						JOIN	    pessoas			pe	ON	pe.idpessoa         = tr.idForncedor
                        LEFT JOIN   tipotransfer    tt  ON  tt.idtipotransfer   = tri.idtipotransfer
                WHERE	tr.IDSERVICO		= {15} AND
				        tri.idmoeda			= {16}   AND
				        tri.TipoPax		    = 'INF'	    AND
                        tr.tipoTarifario    = {17} 
				        {18}
                         AND '{19}'  BETWEEN tr.dtVendaInicial AND tr.dtVendaFinal
                        AND '{20}'  BETWEEN tr.dtDataInicial	AND tr.dtDataFinal
                        AND {21}       BETWEEN	tri.QuantideMinima  AND	tri.QuantidadeMax
				                
                UNION

                SELECT  tr.idTarifario,
                        tri.TipoPax,
				        tri.ValorNet Net,
				        tri.ValorNetBase NetBase,
				        tri.ValorVenda Tarifa,
						tr.IdForncedor IdFornecedor,
						pe.dsrazao Fornecedor,
                        tt.dsnome transfer,
                        tr.CapacidadeTotal,
                        tr.observacao ObservacaoTarifario,
                        se.dsnome Servico
                FROM	Tarifario                   tr
				        JOIN	    TarifarioItem	tri	ON	tri.idTarifario     = tr.idTarifario
                        JOIN        Servicos        se  ON  se.idservico        = tr.idservico
						JOIN	    pessoas			pe	ON	pe.idpessoa         = tr.idForncedor
                        LEFT JOIN   tipotransfer    tt  ON  tt.idtipotransfer   = tri.idtipotransfer
                WHERE	tr.IDSERVICO		= {22} AND
				        tri.idmoeda			= {23}   AND
				        tri.TipoPax		    = 'SNR'	    AND
                        tr.tipoTarifario    = {24} 
				        {25}
                         AND '{26}'  BETWEEN tr.dtVendaInicial AND tr.dtVendaFinal
                        AND '{27}'  BETWEEN tr.dtDataInicial	AND tr.dtDataFinal
                        AND {28}       BETWEEN	tri.QuantideMinima  AND	tri.QuantidadeMax
				                
                UNION

                SELECT  tr.idTarifario,
                        tri.TipoPax,
				        tri.ValorNet Net,
				        tri.ValorNetBase NetBase,
				        tri.ValorVenda Tarifa,
						tr.IdForncedor IdFornecedor,
						pe.dsrazao Fornecedor,
                        tt.dsnome transfer,
                        tr.CapacidadeTotal,
                        tr.observacao ObservacaoTarifario,
                        se.dsnome Servico
                FROM	Tarifario                   tr
				        JOIN	    TarifarioItem	tri	ON	tri.idTarifario     = tr.idTarifario
                        JOIN        Servicos        se  ON  se.idservico        = tr.idservico
						JOIN	    pessoas			pe	ON	pe.idpessoa         = tr.idForncedor
                        LEFT JOIN   tipotransfer    tt  ON  tt.idtipotransfer   = tri.idtipotransfer
                WHERE	tr.IDSERVICO		= {29} AND
				        tri.idmoeda			= {30}   AND
				        tri.TipoPax		    = 'RED'	    AND
                        tr.tipoTarifario    = {31} 
				        {32}
                         AND '{33}'  BETWEEN tr.dtVendaInicial AND tr.dtVendaFinal
                        AND '{34}'  BETWEEN tr.dtDataInicial	AND tr.dtDataFinal
                        AND {35}       BETWEEN	tri.QuantideMinima  AND	tri.QuantidadeMax
				                
                UNION

                SELECT  tr.idTarifario,
                        tri.TipoPax,
				        tri.ValorNet Net,
				        tri.ValorNetBase NetBase,
				        tri.ValorVenda Tarifa,
						tr.IdForncedor IdFornecedor,
						pe.dsrazao Fornecedor,
                        tt.dsnome transfer,
                        tr.CapacidadeTotal,
                        tr.observacao ObservacaoTarifario,
                        se.dsnome Servico
                FROM	Tarifario                   tr
				        JOIN	    TarifarioItem	tri	ON	tri.idTarifario     = tr.idTarifario
                        JOIN        Servicos        se  ON  se.idservico        = tr.idservico
						JOIN	    pessoas			pe	ON	pe.idpessoa         = tr.idForncedor
                        LEFT JOIN   tipotransfer    tt  ON  tt.idtipotransfer   = tri.idtipotransfer
                WHERE	tr.IDSERVICO		= {36} AND
				        tri.idmoeda			= {37}   AND
                        tri.TipoPax		    = 'FREE'	AND
                        tr.tipoTarifario    = {38} 
                        {39}
                         AND '{40}'  BETWEEN tr.dtVendaInicial AND tr.dtVendaFinal
                        AND '{41}'  BETWEEN tr.dtDataInicial	AND tr.dtDataFinal
                        AND {42}      BETWEEN	tri.QuantideMinima  AND	tri.QuantidadeMax

                UNION

                SELECT  tr.idTarifario,
                        tri.TipoPax,
                        tri.ValorNet Net,
				        tri.ValorNetBase NetBase,
                        tri.ValorVenda Tarifa,
				        tr.IdForncedor IdFornecedor,
				        pe.dsrazao Fornecedor,
                        tt.dsnome transfer,
                        tr.CapacidadeTotal,
                        tr.observacao ObservacaoTarifario,
                        se.dsnome Servico
                FROM	Tarifario                   tr
				        JOIN	    TarifarioItem	tri	ON	tri.idTarifario     = tr.idTarifario
                        JOIN        Servicos        se  ON  se.idservico        = tr.idservico
						JOIN	    pessoas			pe	ON	pe.idpessoa         = tr.idForncedor
                        LEFT JOIN   tipotransfer    tt  ON  tt.idtipotransfer   = tri.idtipotransfer
                WHERE	tr.IDSERVICO		= {43} AND
				        tri.idmoeda			= {44}   AND
                        tri.TipoPax		    = 'UNICO'	AND
                        tr.tipoTarifario    = {45} 
                        {46}
                         AND '{47}'  BETWEEN tr.dtVendaInicial AND tr.dtVendaFinal
                        AND '{48}'  BETWEEN tr.dtDataInicial	AND tr.dtDataFinal
            ", fornecedoresComum, servico, moeda, tipoTarifa, _filtroFornecedor, DateTime.Now.ToString("yyyy-MM-dd"), dataServico, ADT, servico, moeda, tipoTarifa, _filtroFornecedor, DateTime.Now.ToString("yyyy-MM-dd"), dataServico,
            CHD, servico, moeda, tipoTarifa, _filtroFornecedor, DateTime.Now.ToString("yyyy-MM-dd"), dataServico,
            INF, servico, moeda, tipoTarifa, _filtroFornecedor, DateTime.Now.ToString("yyyy-MM-dd"), dataServico,
            SNR, servico, moeda, tipoTarifa, _filtroFornecedor, DateTime.Now.ToString("yyyy-MM-dd"), dataServico,
            RED, servico, moeda, tipoTarifa, _filtroFornecedor, DateTime.Now.ToString("yyyy-MM-dd"), dataServico,
            FREE, servico, moeda, tipoTarifa, _filtroFornecedor, DateTime.Now.ToString("yyyy-MM-dd"), dataServico);

            // The result is the input MontarTarifa expects: at most one row per passenger type,
            // unless several items or tariffs match, plus the placeholder row for transfer
            // categories.
            return executaQuerySqlListDynamic(_query, fechaConexao, true);
        }

        /// <summary>
        /// Folds lookup rows into one TarifaItem. The list must have at least one row, because the
        /// header fields are read from index 0. The rows need the keys idTarifario,
        /// CapacidadeTotal, IdFornecedor, Servico, TipoPax, transfer, Net, NetBase and Tarifa, as
        /// BuscarTarifario returns them.
        /// </summary>
        public TarifaItem MontarTarifa(List<Dictionary<string, dynamic>> tarifas)
        {
            TarifaItem tarifaItem = new TarifaItem();

            #region Parametro URL
            // Reads the parameter named Servidor into a local; the rest of this method does not
            // use the value it gets.
            var Servidor = "";
            // The using block disposes the parameter object once the read is done.
            using (cParametros parametros = new cParametros())
            {
                parametros.addWhere("nmparametro", "Servidor");
                parametros.CarregarObj();

                // If no parameter row exists, Servidor stays an empty string.
                if (parametros.temregistro)
                {
                    Servidor = parametros.vlparametro;
                }
            }
            #endregion Parametro URL


            // The header comes from the first row only, so when the transfer placeholder is first,
            // these values are the newest tariff's supplier and capacity.
            tarifaItem.Id = tarifas[0]["idTarifario"];
            tarifaItem.CapacidadeTotal = tarifas[0]["CapacidadeTotal"];
            tarifaItem.Fornecedor = tarifas[0]["IdFornecedor"];
            tarifaItem.Servico = tarifas[0]["Servico"];

            // The UNICO price counts only when the row's transfer name is exactly PRIVATIVO; a
            // UNICO row for any other transfer type leaves the slot with zeros. Unlike the other
            // types, its values are assigned without Convert.ToDecimal.
            var UNICO = tarifas.Where(x => x["TipoPax"] == "UNICO" && x["transfer"] == "PRIVATIVO")

                .Select(x => new Tarifas()
                {
                    Net = x["Net"],
                    NetBase = x["NetBase"],
                    Tarifa = x["Tarifa"]
                }).FirstOrDefault();

            // A missing UNICO row gives a zeroed Tarifas instead of null, so callers can read .Net
            // without a null check.
            tarifaItem.UNICO = UNICO == null ? new Tarifas() : UNICO;

            // Of several ADT rows, FirstOrDefault keeps the first in list order; with none it
            // returns null, which the next step replaces.
            var ADT = tarifas.Where(x => x["TipoPax"] == "ADT")
                .Select(x => new Tarifas()
                {
                    Net = Convert.ToDecimal(x["Net"]),
                    NetBase = Convert.ToDecimal(x["NetBase"]),
                    Tarifa = Convert.ToDecimal(x["Tarifa"])
                }).FirstOrDefault();

            // A missing ADT row gives zeros here, which a caller cannot tell apart from a real
            // price of 0.
            tarifaItem.ADT = ADT == null ? new Tarifas() : ADT;

            // The CHD slot follows the same rule: the first matching row, or null when there is
            // none.
            var CHD = tarifas.Where(x => x["TipoPax"] == "CHD")
                .Select(x => new Tarifas()
                {
                    Net = Convert.ToDecimal(x["Net"]),
                    NetBase = Convert.ToDecimal(x["NetBase"]),
                    Tarifa = Convert.ToDecimal(x["Tarifa"])
                }).FirstOrDefault();

            // A missing CHD row gives a zeroed Tarifas.
            tarifaItem.CHD = CHD == null ? new Tarifas() : CHD;

            // INF rows are read the same way as ADT and CHD.
            var INF = tarifas.Where(x => x["TipoPax"] == "INF")
                .Select(x => new Tarifas()
                {
                    Net = Convert.ToDecimal(x["Net"]),
                    NetBase = Convert.ToDecimal(x["NetBase"]),
                    Tarifa = Convert.ToDecimal(x["Tarifa"])
                }).FirstOrDefault();

            // A missing INF row gives a zeroed Tarifas.
            tarifaItem.INF = INF == null ? new Tarifas() : INF;

            // SNR rows are read the same way.
            var SNR = tarifas.Where(x => x["TipoPax"] == "SNR")
                .Select(x => new Tarifas()
                {
                    Net = Convert.ToDecimal(x["Net"]),
                    NetBase = Convert.ToDecimal(x["NetBase"]),
                    Tarifa = Convert.ToDecimal(x["Tarifa"])
                }).FirstOrDefault();

            // A missing SNR row gives a zeroed Tarifas.
            tarifaItem.SNR = SNR == null ? new Tarifas() : SNR;


            // RED rows are read the same way.
            var RED = tarifas.Where(x => x["TipoPax"] == "RED")
                .Select(x => new Tarifas()
                {
                    Net = Convert.ToDecimal(x["Net"]),
                    NetBase = Convert.ToDecimal(x["NetBase"]),
                    Tarifa = Convert.ToDecimal(x["Tarifa"])
                }).FirstOrDefault();

            // A missing RED row gives a zeroed Tarifas.
            tarifaItem.RED = RED == null ? new Tarifas() : RED;

            // FREE rows are read the same way.
            var FREE = tarifas.Where(x => x["TipoPax"] == "FREE")
                .Select(x => new Tarifas()
                {
                    Net = Convert.ToDecimal(x["Net"]),
                    NetBase = Convert.ToDecimal(x["NetBase"]),
                    Tarifa = Convert.ToDecimal(x["Tarifa"])
                }).FirstOrDefault();

            // A missing FREE row gives a zeroed Tarifas, so after this line every slot of the
            // result is non-null.
            tarifaItem.FREE = FREE == null ? new Tarifas() : FREE;

            // Placeholder rows, whose TipoPax is empty, match no slot and affect only the header
            // read from index 0.
            return tarifaItem;
        }

        /// <summary>
        /// Lists the tariffs whose tipotarifario equals Id as one HTML text. An empty string means
        /// no tariff uses that type.
        /// </summary>
        public string VerfiicarTipoTarifario(int Id, bool fechaConexao = true)
        {
            // Servicos is an inner join, so a tariff whose service row is missing does not appear
            // in the text.
            var query = string.Format(@"
                SELECT  ta.IdTarifario,
                        se.dsnome Servico
                FROM    tarifario ta
                        JOIN servicos se ON se.idservico = ta.idservico
                        
                WHERE   tipotarifario   = {0}
            ", Id);

            // Aggregate adds one "<br />ID: x - Tarifa: name" piece per row, starting from "". For
            // example, rows (4, Passeio) and (9, Transfer) give "<br />ID: 4 - Tarifa: Passeio<br
            // />ID: 9 - Tarifa: Transfer".
            string jsonError = executaQuerySqlListDynamic(query, fechaConexao).Aggregate("", (current, tarifa) => current + string.Format("<br />ID: {0} - Tarifa: {1}", tarifa["IdTarifario"], tarifa["Servico"]));
            return jsonError;
        }

        /// <summary>
        /// Throws when another tariff of the same service and tariff type has this tariff's start
        /// date or end date inside its own period, or starts inside this tariff's period. Example: an
        /// existing period of 01/10 to 31/10 blocks a new one of 15/10 to 15/11, because 15/10 falls
        /// inside it, and so does a new one of 01/09 to 30/11. idServico,
        /// TipoTarifario and both dates must be set on this instance before the call.
        /// </summary>
        public void ValidarTarifa(int idTarifario, bool fechaConexao = true)
        {
            // An empty prefix leaves the WHERE starting at the idservico condition.
            var whereCurrentTarifario = "";
            // A positive id leaves out the tariff's own row, so saving an existing tariff does not
            // clash with its stored period; 0 or less checks against every tariff.
            if (idTarifario > 0)
            {
                whereCurrentTarifario = string.Format(" tr.idtarifario != {0} AND ", idTarifario);
            }

            // The three ORed conditions cover a stored period that contains the new start, one
            // that contains the new end, and one that starts inside the new period; together they
            // catch a stored period lying wholly inside the new one. Every bound is inclusive, so
            // periods that share only one day still clash.
            var query = string.Format(@"

                SELECT  tr.*, se.dsnome servico
                FROM    tarifario tr
                        JOIN servicos se ON se.idservico = tr.idservico
                WHERE   {0}
                        tr.idservico   	    = {1}       AND
						tr.TipoTarifario    = {2}   AND
                        (
							        '{3}'    BETWEEN tr.dtDatainicial   AND tr.dtDataFinal     OR
							        '{4}'      BETWEEN tr.dtDatainicial   AND tr.dtDataFinal     OR
							        tr.dtDatainicial    BETWEEN '{3}'   AND '{4}'
				        )           
            ", whereCurrentTarifario, this.idServico, this.TipoTarifario, dtDatainicial.ToString("yyyy-MM-dd"), this.dtDataFinal.ToString("yyyy-MM-dd"));

            // The instance's own properties are used here, not values fetched by idTarifario, so
            // the caller fills them before calling.
            var tarifarios = executaQuerySqlListDynamic(query, fechaConexao);
            // Only the first clashing row goes into the message, even when several clash.
            if (tarifarios.Count > 0)
            {
                // The message shows this instance's dates with DateTime's default formatting for
                // the current culture, not the dd/MM/yyyy used in the queries.
                throw new Exception(string.Format(@"Erro ao cadastrar Tarifa. </br>
                                              Serviço {0} (ID Tarifario: {1}) já está cadastrado para os períodos {2} - {3}.
                                            ", tarifarios[0]["servico"], tarifarios[0]["idTarifario"], this.dtDatainicial, this.dtDataFinal));
            }
        }

        /// <summary>
        /// Returns the single tariff with the given id as zero or one rows, with plain dd/MM/yyyy
        /// dates, the raw CapacidadeTotal and tipotarifario values, and the service category added.
        /// Unlike ListarTarifario, it has no hidden sort span.
        /// </summary>
        public List<Dictionary<string, dynamic>> MostrarTarifario(int Id, bool fechaConexao = true )
        {
            // The supplier and type are LEFT JOINs, so the row comes back even without them, but a
            // missing service row hides the tariff, since Servicos is an inner join.
            var query = string.Format(@"
                    SELECT  t.idTarifario, 
                            t.idServico, 
                            s.dsNome as Servico, 
                            t.idForncedor, 
                            p.dsRazao as Fornecedor, 
                            CASE 
                                WHEN TT.Id IS NULL  THEN 'NORMAL' ELSE tt.TipoTarifario 
                            END TipoTarifario,    
                            CONVERT(VARCHAR(10),t.dtDatainicial,103) as DataInicial, 
                            CONVERT(VARCHAR(10),t.dtDataFinal,103) as DataFinal, 
                            CONVERT(VARCHAR(10),t.dtVendaInicial,103) as DataVendaInicial,
                            CONVERT(VARCHAR(10),t.dtVendaFinal,103) as DataVendaFinal,
                            t.CapacidadeTotal,
                            t.observacao,
                            s.dscateg CategoriaServico,
                            t.tipotarifario
                    FROM    Tarifario t
                            join        Servicos        s   on s.idServico = t.idServico 
                            LEFT JOIN   pessoas         p   on p.idPessoa = t.idForncedor
                            LEFT join   Tipotarifario   tt  on tt.id= t.tipotarifario
                    WHERE   t.idtarifario = {0}
            ", Id);
            return executaQuerySqlListDynamic(query, fechaConexao, false);
        }

        /// <summary>
        /// For each input item, runs one price lookup and appends its rows to a single list. It
        /// throws with the service name when any item finds no price. Each item dictionary needs
        /// Servico, TipoTransfer, TipoTarifario, Moeda, MoedaNet, a DateTime in Apresentacao,
        /// Categoria, and int counts ADT to FREE.
        /// </summary>
        public List<Dictionary<string, dynamic>> BuscarTarifarioItensServico(List<Dictionary<string, dynamic>> _itens, bool fechaConexao = true)
        {
            var transfers = new List<string> { "R", "TO", "TI" };
            // If any item has category R, TO or TI, the passenger counts are pooled for the whole
            // request, not only for that item. Categoria must not be null, because ToString is
            // called on it.
            var algumaCategoriaTServico = _itens.Select(x => x["Categoria"].ToString()).ToList().Any(categoria => transfers.Contains(categoria));
            var Itens = new List<Dictionary<string, dynamic>>();

            // Only the first Servico group (FirstOrDefault) gives the counts, and they are used
            // for every item. In transfer mode all types add up into ADT; for example, ADT 2, CHD
            // 1, INF 1 gives ADT 4 with the rest 0, so the CHD to FREE branches then need a range
            // that includes 0. Otherwise each type is summed on its own, so items with ADT 2 and
            // with ADT 1 plus CHD 2 give ADT 3, CHD 2. An empty list gives null, but the loop
            // below then does not run.
            var totalPaxs = _itens.Any() & algumaCategoriaTServico ? _itens.GroupBy(item => (int)item["Servico"])
            .Select(g => new
            {
                ADT = g.Sum(t => (int)t["ADT"]) + g.Sum(t => (int)t["CHD"]) + g.Sum(t => (int)t["INF"])
                    + g.Sum(t => (int)t["SNR"]) + g.Sum(t => (int)t["RED"]) + g.Sum(t => (int)t["FREE"]),
                CHD = 0,
                INF = 0,
                SNR = 0,
                RED = 0,
                FREE = 0
            }).FirstOrDefault() : _itens.GroupBy(item => (int)item["Servico"])
             .Select(g => new
             {
                 ADT = g.Sum(t => (int)t["ADT"]),
                 CHD = g.Sum(t => (int)t["CHD"]),
                 INF = g.Sum(t => (int)t["INF"]),
                 SNR = g.Sum(t => (int)t["SNR"]),
                 RED = g.Sum(t => (int)t["RED"]),
                 FREE = g.Sum(t => (int)t["FREE"]),
             }).FirstOrDefault();

            // Each item is looked up on its own, with the shared totals, so items of the same
            // service still run separate queries.
            foreach (var item in _itens)
            {
                // The dynamic values are converted implicitly to the int properties, and
                // Apresentacao must be a DateTime, since ToString("yyyy-MM-dd") is called on it.
                var tarifaItem = new TarifasItem()
                {
                    Servico = item["Servico"],
                    TipoTransfer = item["TipoTransfer"],
                    TipoTarifario = item["TipoTarifario"],
                    Moeda = item["Moeda"],
                    MoedaNet = item["MoedaNet"],
                    Apresentacao = item["Apresentacao"].ToString("yyyy-MM-dd"),
                };

                // Compared with BuscarTarifario, each branch also requires idmoedanet and returns
                // the item id (TarifarioItem), and it has no UNICO branch. Tipotransfer is an
                // inner join, so an item with no transfer type never matches. Each branch takes
                // eight arguments (service, currency, net currency, transfer type, tariff type,
                // today, service date, count), ending at {7}, {15}, {23}, {31}, {39} and {47}.
                string query = string.Format(@"
                    SELECT  
                            tr.idTarifario,
                            tri.idTarifarioItem TarifarioItem,
                            tri.TipoPax,
				            CAST(tri.ValorNet as varchar) Net,
				            CAST(tri.ValorNetBase as varchar) NetBase,
				            CAST(tri.ValorVenda as varchar) Tarifa,
						    tr.IdForncedor IdFornecedor,
						    pe.dsrazao Fornecedor,
                            tt.dsnome transfer,
                            tr.CapacidadeTotal,
                            se.dsnome Servico
                    FROM	Tarifario               tr
				            JOIN	TarifarioItem   tri	ON	tri.idTarifario     = tr.idTarifario
                            JOIN    Servicos        se  ON  se.idservico        = tr.idservico
						    JOIN	pessoas			pe	ON	pe.idpessoa         = tr.idForncedor
                            JOIN    tipotransfer    tt  ON  tt.idtipotransfer   = tri.idtipotransfer
                    WHERE	tr.IDSERVICO 		= {0}         AND
				            tri.idmoeda			= {1}           AND
				            tri.idmoedanet	    = {2}        AND
				            tri.TipoPax		    = 'ADT'	                  AND
				            tri.idTipoTransfer  = {3}    AND
				            tr.TipoTarifario    = {4}   AND
                            '{5}'  BETWEEN tr.dtVendaInicial AND tr.dtVendaFinal	AND
                            '{6}'  BETWEEN tr.dtDataInicial	AND tr.dtDataFinal      AND
				            {7}           BETWEEN	tri.QuantideMinima  AND	tri.QuantidadeMax
				                    
                    UNION

                    SELECT  
                            tr.idTarifario,
                            tri.idTarifarioItem TarifarioItem,
                            tri.TipoPax,
				            tri.ValorNet Net,
				            tri.ValorNetBase NetBase,
				            tri.ValorVenda Tarifa,
						    tr.IdForncedor IdFornecedor,
						    pe.dsrazao Fornecedor,
                            tt.dsnome transfer,
                            tr.CapacidadeTotal,
                            se.dsnome Servico
                    FROM	Tarifario               tr
				            JOIN	TarifarioItem	tri	ON	tri.idTarifario     = tr.idTarifario
                            JOIN    Servicos        se  ON  se.idservico        = tr.idservico
						    JOIN	pessoas			pe	ON	pe.idpessoa         = tr.idForncedor
                            JOIN    tipotransfer    tt  ON  tt.idtipotransfer   = tri.idtipotransfer
                    WHERE	tr.IDSERVICO 		= {8}         AND
				            tri.idmoeda			= {9}           AND
                            tri.idmoedanet	    = {10}        AND
				            tri.TipoPax		    = 'CHD'	                  AND
				            tri.idTipoTransfer  = {11}    AND
                            tr.TipoTarifario    = {12}   AND
                            '{13}'  BETWEEN tr.dtVendaInicial AND tr.dtVendaFinal	AND
                            '{14}'  BETWEEN tr.dtDataInicial	AND tr.dtDataFinal      AND
				            {15}           BETWEEN	tri.QuantideMinima  AND	tri.QuantidadeMax
				                    
                    UNION

                    SELECT  
                            tr.idTarifario,
                            tri.idTarifarioItem TarifarioItem,
                            tri.TipoPax,
				            tri.ValorNet Net,
				            tri.ValorNetBase NetBase,
				            tri.ValorVenda Tarifa,
						    tr.IdForncedor IdFornecedor,
						    pe.dsrazao Fornecedor,
                            tt.dsnome transfer,
                            tr.CapacidadeTotal,
                            se.dsnome Servico
                    FROM	Tarifario               tr
				            JOIN	TarifarioItem	tri	ON	tri.idTarifario     = tr.idTarifario
                            JOIN    Servicos        se  ON  se.idservico        = tr.idservico
						    JOIN	pessoas			pe	ON	pe.idpessoa         = tr.idForncedor
                            JOIN    tipotransfer    tt  ON  tt.idtipotransfer   = tri.idtipotransfer
                    WHERE	tr.IDSERVICO 		= {16}         AND
				            tri.idmoeda			= {17}           AND
                            tri.idmoedanet	    = {18}        AND
				            tri.TipoPax		    = 'INF'	                  AND
				            tri.idTipoTransfer  = {19}    AND
                            tr.TipoTarifario    = {20}   AND
                            '{21}'  BETWEEN tr.dtVendaInicial AND tr.dtVendaFinal	AND
                            '{22}'  BETWEEN tr.dtDataInicial	AND tr.dtDataFinal      AND
				            {23}           BETWEEN	tri.QuantideMinima  AND	tri.QuantidadeMax
				                    
                    UNION

                    SELECT  
                            tr.idTarifario,
                            tri.idTarifarioItem TarifarioItem,
                            tri.TipoPax,
				            tri.ValorNet Net,
				            tri.ValorNetBase NetBase,
				            tri.ValorVenda Tarifa,
						    tr.IdForncedor IdFornecedor,
						    pe.dsrazao Fornecedor,
                            tt.dsnome transfer,
                            tr.CapacidadeTotal,
                            se.dsnome Servico
                    FROM	Tarifario               tr
				            JOIN	TarifarioItem	tri	ON	tri.idTarifario     = tr.idTarifario
                            JOIN    Servicos        se  ON  se.idservico        = tr.idservico
						    JOIN	pessoas			pe	ON	pe.idpessoa         = tr.idForncedor
                            JOIN    tipotransfer    tt  ON  tt.idtipotransfer   = tri.idtipotransfer
                    WHERE	tr.IDSERVICO 		= {24}         AND
				            tri.idmoeda			= {25}           AND
                            tri.idmoedanet	    = {26}        AND
				            tri.TipoPax		    = 'SNR'	                  AND
				            tri.idTipoTransfer  = {27}    AND
                            tr.TipoTarifario    = {28}   AND
                            '{29}'  BETWEEN tr.dtVendaInicial AND tr.dtVendaFinal	AND
                            '{30}'  BETWEEN tr.dtDataInicial	AND tr.dtDataFinal      AND
				            {31}           BETWEEN	tri.QuantideMinima  AND	tri.QuantidadeMax
				                    
                    UNION

                    SELECT  
                            tr.idTarifario,
                            tri.idTarifarioItem TarifarioItem,
                            tri.TipoPax,
				            tri.ValorNet Net,
				            tri.ValorNetBase NetBase,
				            tri.ValorVenda Tarifa,
						    tr.IdForncedor IdFornecedor,
						    pe.dsrazao Fornecedor,
                            tt.dsnome transfer,
                            tr.CapacidadeTotal,
                            se.dsnome Servico
                    FROM	Tarifario               tr
				            JOIN	TarifarioItem	tri	ON	tri.idTarifario     = tr.idTarifario
                            JOIN    Servicos        se  ON  se.idservico        = tr.idservico
						    JOIN	pessoas			pe	ON	pe.idpessoa         = tr.idForncedor
                            JOIN    tipotransfer    tt  ON  tt.idtipotransfer   = tri.idtipotransfer
                    WHERE	tr.IDSERVICO 		= {32}         AND
				            tri.idmoeda			= {33}           AND
                            tri.idmoedanet	    = {34}        AND
				            tri.TipoPax		    = 'RED'	                  AND
				            tri.idTipoTransfer  = {35}    AND
                            tr.TipoTarifario    = {36}   AND
                            '{37}'  BETWEEN tr.dtVendaInicial AND tr.dtVendaFinal	AND
                            '{38}'  BETWEEN tr.dtDataInicial	AND tr.dtDataFinal      AND
				            {39}           BETWEEN	tri.QuantideMinima  AND	tri.QuantidadeMax
				                    
                    UNION

                    SELECT  
                            tr.idTarifario,
                            tri.idTarifarioItem TarifarioItem,
                            tri.TipoPax,
				            tri.ValorNet Net,
				            tri.ValorNetBase NetBase,
				            tri.ValorVenda Tarifa,
						    tr.IdForncedor IdFornecedor,
						    pe.dsrazao Fornecedor,
                            tt.dsnome transfer,
                            tr.CapacidadeTotal,
                            se.dsnome Servico
                    FROM	Tarifario               tr
				            JOIN	TarifarioItem	tri	ON	tri.idTarifario     = tr.idTarifario
                            JOIN    Servicos        se  ON  se.idservico        = tr.idservico
						    JOIN	pessoas			pe	ON	pe.idpessoa         = tr.idForncedor
                            JOIN    tipotransfer    tt  ON  tt.idtipotransfer   = tri.idtipotransfer
                    WHERE	tr.IDSERVICO 		= {40}         AND
				            tri.idmoeda			= {41}           AND
                            tri.idmoedanet	    = {42}        AND
				            tri.TipoPax		    = 'FREE'	                  AND
				            tri.idTipoTransfer  = {43}    AND
                            tr.TipoTarifario    = {44}   AND
                            '{45}'  BETWEEN tr.dtVendaInicial AND tr.dtVendaFinal	AND
                            '{46}'  BETWEEN tr.dtDataInicial	AND tr.dtDataFinal      AND
				            {47}           BETWEEN	tri.QuantideMinima  AND	tri.QuantidadeMax
				                    
            ",
             tarifaItem.Servico, tarifaItem.Moeda, tarifaItem.MoedaNet, tarifaItem.TipoTransfer, tarifaItem.TipoTarifario, DateTime.Now.ToString("yyyy-MM-dd"), tarifaItem.Apresentacao,
             totalPaxs.ADT,
             tarifaItem.Servico, tarifaItem.Moeda, tarifaItem.MoedaNet, tarifaItem.TipoTransfer, tarifaItem.TipoTarifario, DateTime.Now.ToString("yyyy-MM-dd"), tarifaItem.Apresentacao, totalPaxs.CHD,
             tarifaItem.Servico, tarifaItem.Moeda, tarifaItem.MoedaNet, tarifaItem.TipoTransfer, tarifaItem.TipoTarifario, DateTime.Now.ToString("yyyy-MM-dd"), tarifaItem.Apresentacao, totalPaxs.INF,
             tarifaItem.Servico, tarifaItem.Moeda, tarifaItem.MoedaNet, tarifaItem.TipoTransfer, tarifaItem.TipoTarifario, DateTime.Now.ToString("yyyy-MM-dd"), tarifaItem.Apresentacao, totalPaxs.SNR,
             tarifaItem.Servico, tarifaItem.Moeda, tarifaItem.MoedaNet, tarifaItem.TipoTransfer, tarifaItem.TipoTarifario, DateTime.Now.ToString("yyyy-MM-dd"), tarifaItem.Apresentacao, totalPaxs.RED,
             tarifaItem.Servico, tarifaItem.Moeda, tarifaItem.MoedaNet, tarifaItem.TipoTransfer, tarifaItem.TipoTarifario, DateTime.Now.ToString("yyyy-MM-dd"), tarifaItem.Apresentacao, totalPaxs.FREE);

                // The rows found for one item; with the transfer pooling above, usually only the
                // ADT branch finds a range unless an item's range starts at 0.
                var items = executaQuerySqlListDynamic(query, fechaConexao);

                // No row for an item stops the whole call, and rows gathered for earlier items are
                // dropped with the exception.
                if (!items.Any())
                {
                    // A second query gets only the service name, for the error message.
                    var buscarServico = string.Format(@"
                        SELECT 	dsnome Servico
						FROM    Servicos
						WHERE	idservico = {0}
                ", tarifaItem.Servico);
                    // This runs with the same fechaConexao as the price query before it.
                    var servicoTarifa = executaQuerySqlListDynamic(buscarServico, fechaConexao);

                    // When the service row is missing too, the message shows the numeric service
                    // id.
                    var servico = servicoTarifa.Any() ? servicoTarifa[0]["Servico"] : tarifaItem.Servico;

                    // The message starts with "#<br />" before the text.
                    throw new Exception("#<br />Não foi encontrado o tarifario para o serviço " + servico);
                }

                // Rows are appended in item order, so the list keeps the order of the input items.
                Itens.AddRange(items);

            }

            // An empty input list returns an empty list without touching the database.
            return Itens;
        }


        /// <summary>
        /// Price lookup for one item without a tariff-type filter: each passenger type is matched
        /// against its own count, and the item id is written into every row as the literal column
        /// Item, so callers can match rows back to the item. Unlike the other lookups, it has no
        /// transfer placeholder and no UNICO branch.
        /// </summary>
        public List<Dictionary<string, dynamic>> BuscarTarifarioItem(Dictionary<string, dynamic> item, bool fechaConexao = true)
        {
            // Each numeric field goes through ValorNumerico, which throws for text that is not
            // numeric, so only digits, a sign and a dot reach the SQL.
            string itemId = ValorNumerico(item["Item"]);
            string itemServico = ValorNumerico(item["Servico"]);
            string itemMoeda = ValorNumerico(item["Moeda"]);
            string itemTipoTransfer = ValorNumerico(item["TipoTransfer"]);
            // Convert.ToString writes a DateTime in the current culture's format, and quotes are
            // doubled because the value sits inside '{5}' and the matching literals.
            string itemApresentacao = Convert.ToString((object)item["Apresentacao"]).Replace("'", "''");
            // Counts go in unquoted in the BETWEEN, and a null count becomes "0".
            string itemADT = ValorNumerico(item["ADT"]);
            string itemCHD = ValorNumerico(item["CHD"]);
            string itemINF = ValorNumerico(item["INF"]);
            string itemSNR = ValorNumerico(item["SNR"]);
            string itemRED = ValorNumerico(item["RED"]);
            string itemFREE = ValorNumerico(item["FREE"]);

            // Seven arguments per branch (item, service, currency, transfer type, today, service
            // date, count), with the counts at {6}, {13}, {20}, {27}, {34} and {41}. Each branch's
            // first column is the item id.
            string query = string.Format(@"
                    SELECT  {0} Item,
                            tr.idTarifario,
                            tri.TipoPax,
				            CAST(tri.ValorNet as varchar) Net,
				            CAST(tri.ValorNetBase as varchar) NetBase,
				            CAST(tri.ValorVenda as varchar) Tarifa,
						    tr.IdForncedor IdFornecedor,
						    pe.dsrazao Fornecedor,
                            tt.dsnome transfer,
                            tr.CapacidadeTotal,
                            se.dsnome Servico
                    FROM	Tarifario               tr
				            JOIN	TarifarioItem	tri	ON	tri.idTarifario     = tr.idTarifario
                            JOIN    Servicos        se  ON  se.idservico        = tr.idservico
						    JOIN	pessoas			pe	ON	pe.idpessoa         = tr.idForncedor
                            JOIN    tipotransfer    tt  ON  tt.idtipotransfer   = tri.idtipotransfer
                    WHERE	tr.IDSERVICO 		= {1}         AND
				            tri.idmoeda			= {2}           AND
				            tri.TipoPax		    = 'ADT'	                    AND
				            tri.idTipoTransfer  = {3}    AND
                            '{4}'  BETWEEN tr.dtVendaInicial AND tr.dtVendaFinal	AND
                            '{5}'  BETWEEN tr.dtDataInicial	AND tr.dtDataFinal      AND
				            {6}           BETWEEN	tri.QuantideMinima  AND	tri.QuantidadeMax
				                    
                    UNION

                    SELECT  {7} Item,
                            tr.idTarifario,
                            tri.TipoPax,
				            tri.ValorNet Net,
				            tri.ValorNetBase NetBase,
				            tri.ValorVenda Tarifa,
						    tr.IdForncedor IdFornecedor,
						    pe.dsrazao Fornecedor,
                            tt.dsnome transfer,
                            tr.CapacidadeTotal,
                            se.dsnome Servico
                    FROM	Tarifario               tr
				            JOIN	TarifarioItem	tri	ON	tri.idTarifario     = tr.idTarifario
                            JOIN    Servicos        se  ON  se.idservico        = tr.idservico
						    JOIN	pessoas			pe	ON	pe.idpessoa         = tr.idForncedor
                            JOIN    tipotransfer    tt  ON  tt.idtipotransfer   = tri.idtipotransfer
                    WHERE	tr.IDSERVICO 		= {8}         AND
				            tri.idmoeda			= {9}           AND
				            tri.TipoPax		    = 'CHD'	                    AND
				            tri.idTipoTransfer  = {10}    AND
                            '{11}'  BETWEEN tr.dtVendaInicial AND tr.dtVendaFinal	AND
                            '{12}'  BETWEEN tr.dtDataInicial	AND tr.dtDataFinal      AND
				            {13}           BETWEEN	tri.QuantideMinima  AND	tri.QuantidadeMax
				                    
                    UNION

                    SELECT  {14} Item,
                            tr.idTarifario,
                            tri.TipoPax,
				            tri.ValorNet Net,
				            tri.ValorNetBase NetBase,
				            tri.ValorVenda Tarifa,
						    tr.IdForncedor IdFornecedor,
						    pe.dsrazao Fornecedor,
                            tt.dsnome transfer,
                            tr.CapacidadeTotal,
                            se.dsnome Servico
                    FROM	Tarifario               tr
				            JOIN	TarifarioItem	tri	ON	tri.idTarifario     = tr.idTarifario
                            JOIN    Servicos        se  ON  se.idservico        = tr.idservico
						    JOIN	pessoas			pe	ON	pe.idpessoa         = tr.idForncedor
                            JOIN    tipotransfer    tt  ON  tt.idtipotransfer   = tri.idtipotransfer
                    WHERE	tr.IDSERVICO 		= {15}         AND
				            tri.idmoeda			= {16}           AND
				            tri.TipoPax		    = 'INF'	                    AND
				            tri.idTipoTransfer  = {17}    AND
                            '{18}'  BETWEEN tr.dtVendaInicial AND tr.dtVendaFinal	AND
                            '{19}'  BETWEEN tr.dtDataInicial	AND tr.dtDataFinal      AND
				            {20}           BETWEEN	tri.QuantideMinima  AND	tri.QuantidadeMax
				                    
                    UNION

                    SELECT  {21} Item,
                            tr.idTarifario,
                            tri.TipoPax,
				            tri.ValorNet Net,
				            tri.ValorNetBase NetBase,
				            tri.ValorVenda Tarifa,
						    tr.IdForncedor IdFornecedor,
						    pe.dsrazao Fornecedor,
                            tt.dsnome transfer,
                            tr.CapacidadeTotal,
                            se.dsnome Servico
                    FROM	Tarifario               tr
				            JOIN	TarifarioItem	tri	ON	tri.idTarifario     = tr.idTarifario
                            JOIN    Servicos        se  ON  se.idservico        = tr.idservico
						    JOIN	pessoas			pe	ON	pe.idpessoa         = tr.idForncedor
                            JOIN    tipotransfer    tt  ON  tt.idtipotransfer   = tri.idtipotransfer
                    WHERE	tr.IDSERVICO 		= {22}         AND
				            tri.idmoeda			= {23}           AND
				            tri.TipoPax		    = 'SNR'	                    AND
				            tri.idTipoTransfer  = {24}    AND
                            '{25}'  BETWEEN tr.dtVendaInicial AND tr.dtVendaFinal	AND
                            '{26}'  BETWEEN tr.dtDataInicial	AND tr.dtDataFinal      AND
				            {27}           BETWEEN	tri.QuantideMinima  AND	tri.QuantidadeMax
				                    
                    UNION

                    SELECT  {28} Item,
                            tr.idTarifario,
                            tri.TipoPax,
				            tri.ValorNet Net,
				            tri.ValorNetBase NetBase,
				            tri.ValorVenda Tarifa,
						    tr.IdForncedor IdFornecedor,
						    pe.dsrazao Fornecedor,
                            tt.dsnome transfer,
                            tr.CapacidadeTotal,
                            se.dsnome Servico
                    FROM	Tarifario               tr
				            JOIN	TarifarioItem	tri	ON	tri.idTarifario     = tr.idTarifario
                            JOIN    Servicos        se  ON  se.idservico        = tr.idservico
						    JOIN	pessoas			pe	ON	pe.idpessoa         = tr.idForncedor
                            JOIN    tipotransfer    tt  ON  tt.idtipotransfer   = tri.idtipotransfer
                    WHERE	tr.IDSERVICO 		= {29}         AND
				            tri.idmoeda			= {30}           AND
				            tri.TipoPax		    = 'RED'	                    AND
				            tri.idTipoTransfer  = {31}    AND
                            '{32}'  BETWEEN tr.dtVendaInicial AND tr.dtVendaFinal	AND
                            '{33}'  BETWEEN tr.dtDataInicial	AND tr.dtDataFinal      AND
				            {34}           BETWEEN	tri.QuantideMinima  AND	tri.QuantidadeMax
				                    
                    UNION

                    SELECT  {35} Item,
                            tr.idTarifario,
                            tri.TipoPax,
				            tri.ValorNet Net,
				            tri.ValorNetBase NetBase,
				            tri.ValorVenda Tarifa,
						    tr.IdForncedor IdFornecedor,
						    pe.dsrazao Fornecedor,
                            tt.dsnome transfer,
                            tr.CapacidadeTotal,
                            se.dsnome Servico
                    FROM	Tarifario               tr
				            JOIN	TarifarioItem	tri	ON	tri.idTarifario     = tr.idTarifario
                            JOIN    Servicos        se  ON  se.idservico        = tr.idservico
						    JOIN	pessoas			pe	ON	pe.idpessoa         = tr.idForncedor
                            JOIN    tipotransfer    tt  ON  tt.idtipotransfer   = tri.idtipotransfer
                    WHERE	tr.IDSERVICO 		= {36}         AND
				            tri.idmoeda			= {37}           AND
				            tri.TipoPax		    = 'FREE'	                    AND
				            tri.idTipoTransfer  = {38}    AND
                            '{39}'  BETWEEN tr.dtVendaInicial AND tr.dtVendaFinal	AND
                            '{40}'  BETWEEN tr.dtDataInicial	AND tr.dtDataFinal      AND
				            {41}           BETWEEN	tri.QuantideMinima  AND	tri.QuantidadeMax
            ",
             itemId, itemServico, itemMoeda, itemTipoTransfer, DateTime.Now.ToString("yyyy-MM-dd"), itemApresentacao, itemADT,
             itemId, itemServico, itemMoeda, itemTipoTransfer, DateTime.Now.ToString("yyyy-MM-dd"), itemApresentacao, itemCHD,
             itemId, itemServico, itemMoeda, itemTipoTransfer, DateTime.Now.ToString("yyyy-MM-dd"), itemApresentacao, itemINF,
             itemId, itemServico, itemMoeda, itemTipoTransfer, DateTime.Now.ToString("yyyy-MM-dd"), itemApresentacao, itemSNR,
             itemId, itemServico, itemMoeda, itemTipoTransfer, DateTime.Now.ToString("yyyy-MM-dd"), itemApresentacao, itemRED,
             itemId, itemServico, itemMoeda, itemTipoTransfer, DateTime.Now.ToString("yyyy-MM-dd"), itemApresentacao, itemFREE);

            // All six branches share one UNION, so two branches that gave the same row would show
            // it only once.
            return executaQuerySqlListDynamic(query, fechaConexao);
        }

        /// <summary>
        /// Turns a numeric value into invariant text for writing into SQL. For example, int 7 gives
        /// "7", decimal 2.50m gives "2.50", string "3.5" gives "3.5", and null gives "0"; text that
        /// does not parse throws FormatException.
        /// </summary>
        private static string ValorNumerico(object valor)
        {
            // InvariantCulture on both the parse and the format keeps a dot as the decimal
            // separator, whatever the thread's culture, so "3.5" never becomes "3,5" inside the
            // query.
            return Convert.ToDecimal(valor, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Groups price rows by TipoPax and returns one dictionary per type with TotalNet, the sum
        /// of Net, and Count, the number of rows. For example, two ADT rows with Net 100 and 50
        /// give TotalNet 150 and Count 2.
        /// </summary>
        public List<Dictionary<string, dynamic>> SumAndGroupByTipoPax(List<Dictionary<string, dynamic>> tarifas)
        {
            // The dynamic TipoPax values are grouped by default equality, so "ADT" and "adt" form
            // separate groups, and placeholder rows with an empty TipoPax form a group of their
            // own.
            return tarifas.GroupBy(t => t["TipoPax"]).Select(g =>
             {
                 var dict = new Dictionary<string, dynamic>();
                 dict.Add("TipoPax", g.Key);
                 // The explicit (decimal) cast needs Net to hold a decimal already; the text form
                 // produced by the CAST(... as varchar) columns would fail here.
                 dict.Add("TotalNet", g.Sum(t => (decimal)(t["Net"])));
                 // Count is the number of rows in the group, not the number of passengers.
                 dict.Add("Count", g.Count());
                 return dict;
             }).ToList();
        }
    }
}
