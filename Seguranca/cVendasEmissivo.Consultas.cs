/*
 * Builds SQL text for sales queries and runs it through the executa* helpers of cGeradorSql,
 * returning DataTables, lists of dictionaries or single scalar values. The queries read the sales
 * header (VendaMes), its items (VendaItens), passengers, services, currencies and postings. Ids
 * that arrive as strings or objects pass through ValorNumerico or ListaNumerica before they are
 * spliced into the SQL, and int ids are formatted straight in. Three parameters (reservas,
 * localizadores, sqlInsert) are ready-made SQL fragments that are inserted verbatim. The only
 * cross-call ordering is inside ConsultarVendasImportadasOnasys, whose temporary table must be
 * created, filled and read on the same database session.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;

namespace Seguranca
{
    public partial class cVendasEmissivo : cGeradorSql
    {
        /// <summary>
        /// The hard-coded nSituacao literals in the queries below follow these values: 0 selects
        /// processed sales, 1 counts drafts and 3 marks cancelled ones. PROCESSADA and EMISSIVO are
        /// both 0 because they belong to separate scales.
        /// </summary>
        public static int PROCESSADA = 0; //venda faturada
        public static int RASCUNHO = 1; //venda gravada
        public static int AGUARDANDO_APROVACAO = 2; //venda encaminhada para aprovação
        public static int CANCELADA = 3; //venda cancelada
        public static int EMISSIVO = 0; //venda emissivo ou nacional realizado por empresa brasileira
        public static int RECEPTIVO = 1; //venda para venda entre empresas filiais
        /// <summary>
        /// Static, so a single value is shared by every instance in the process. No method in this
        /// file reads or writes it.
        /// </summary>
        public static decimal nPagoCartaoCccfLoja = 0.00m;

        /// <summary>
        /// Turns any value into SQL-ready digits. Whatever long.TryParse rejects becomes "0",
        /// including null, blank text, decimals and out-of-range numbers. Examples: "123" gives
        /// "123", " 45 " gives "45", "12a" gives "0" and "-7" gives "-7".
        /// </summary>
        private static string ValorNumerico(object valor)
        {
            long numero;
            return long.TryParse(Convert.ToString(valor), out numero) ? numero.ToString() : "0";
        }

        /// <summary>
        /// Normalises a comma-separated id list for an IN clause. Each piece is trimmed of spaces,
        /// then of single quotes, then of spaces again, and is then passed through ValorNumerico.
        /// Example: " '3', 5 ,x" becomes "3,5,0". Null or empty input still yields "0", so the IN
        /// list is never empty.
        /// </summary>
        private static string ListaNumerica(string valores)
        {
            List<string> numeros = new List<string>();
            foreach (string parte in (valores ?? "").Split(','))
            {
                numeros.Add(ValorNumerico(parte.Trim().Trim('\'').Trim()));
            }
            return string.Join(",", numeros);
        }

        public List<Dictionary<string, string>> CarregarTabelasVendas(string idVendaFatura)
        {
            // A separate instance is used for the lookup so that the where clause added here does
            // not touch this object's own query state.
            cVendasEmissivo dVenda = new cVendasEmissivo();
            string sql = "";
            string idNumerico = ValorNumerico(idVendaFatura);

            // Receives the raw idVendaFatura, while the SQL below uses the sanitised idNumerico.
            dVenda.addWhere("idvenda", idVendaFatura);
            dVenda.Carregar();

            // temregistro decides the layout. When the id matches a sale id, the result has one
            // row per item. Otherwise the id is taken as an invoice number and the rows are
            // grouped per service.
            if (dVenda.temregistro)
            {
                // Each row's net is NPAGOOUTROS + NPAGODIRETO minus NQUANTIDADE times the sum of
                // the five fee columns. When s.nNacInt = 0, isentas is 0, iva10 is the net and
                // per10 is net/11. Otherwise isentas is net*0.75, iva10 is net*0.25 and per10 is
                // net*0.25/11. Example: paid 1200, quantity 2, fees 50 give net 1100. With nNacInt
                // = 0 that is iva10 1100 and per10 100; otherwise isentas 825, iva10 275 and per10
                // 25. The MO columns repeat the same expressions. isentas is the only one without
                // the decimal(18,2) cast.
                sql = @"
                    SELECT  '' idDocumentoLegal,
                            0 idDocumentoLegalFatura,
                            vi.IDVENDA,
                            CONVERT(varchar(10),vm.idvenda) + ' / ' + CONVERT(varchar(10), ISNULL(vm.nrfatura, 0)) vendaFatura,
                            vi.IDITEM,
                            vi.IDSEQITENS,
                            ISNULL(sum(vi.NQUANTIDADE), 0) pax,
                            CASE  WHEN vm.nrfatura = " + idNumerico + @" 
                                                THEN	s.dsDescricaoNF
                                                ELSE	ISNULL(s.dsDescricaoNF, '') + ' - ' + vi.DSNOMEPRESTADOR + ' - ' + CONVERT(VARCHAR(10), vi.DDATAIN, 103) + ' - ' + 
                                                            (SELECT dsSobreNome from vendapax where IDITEM = vi.IDITEM AND IdSeqPax = 1) + ' - ' + 
                                                            CONVERT(varchar(3), (SELECT	COUNT(idVendaPax) FROM VendaPax WHERE IDITEM = vi.IDITEM)) + ' PAX(S)'
                            END descricao,
                            vi.IDMOEDA,
                            m.dsSimbolo simbolo,
                            m.dssigla sigla,  
                            NPAGOOUTROS  + NPAGODIRETO unitario,     
                            SUM (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE)) taxa,
                                        
                            SUM(CASE	WHEN s.nNacInt = 0 	 
                                             THEN   0
                                             ELSE	(((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) * 0.75))   			
                                    end  
                            ) AS	isentas,
                            SUM(CASE	WHEN  s.nNacInt = 0 
                                            THEN	CAST((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) AS decimal(18,2))
                                            ELSE    CAST(((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) * 0.25 )  AS decimal(18,2)) 
                                    end
                            ) AS	iva10,
                            
                            SUM(CASE	WHEN  s.nNacInt = 0 
                                            THEN	CAST((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) / 11 AS decimal(18,2))
                                            ELSE    CAST(((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) * 0.25 ) / 11 AS decimal(18,2)) 
                                    end
                            ) AS	per10,
                            
                            NPAGOOUTROS  + NPAGODIRETO unitarioMO,
                            SUM (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE)) taxaMO,      
                            
                            SUM(CASE	WHEN s.nNacInt = 0 	 
                                            THEN    0
                                            ELSE	CAST((((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) * 0.75)) AS decimal(18,2))   									       
                                    end  
                            ) AS isentasMO,
                                        
                            SUM(CASE    WHEN  s.nNacInt = 0 
                                            THEN    CAST((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) AS decimal(18,2))
                                            ELSE    CAST(((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) * 0.25 ) AS decimal(18,2)) 
                                    end  
                            ) AS iva10MO,

                            SUM(CASE	WHEN  s.nNacInt = 0 
                                            THEN	CAST((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) / 11 AS decimal(18,2))
                                            ELSE    CAST(((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) * 0.25 ) / 11 AS decimal(18,2)) 
                                    end
                            ) AS	per10MO,

                            0 idTimbrado
                    FROM	VendaMes  vm
                            LEFT JOIN	VendaItens	vi  ON vi.IDVENDA	= vm.IDVENDA
                            LEFT JOIN Servicos		s   ON	s.idservico = vi.idservico
                            LEFT JOIN Moedas		m	ON	m.IdMoeda	= vi.IDMOEDA
                    WHERE	vm.nSituacao = 0	AND	
                            (vm.idvenda =  " + idNumerico + " or vm.nrfatura = " + idNumerico + @")
                    GROUP BY    vi.IDVENDA, vi.IDITEM, vi.idservico, vi.idservico, vi.IDSEQITENS, s.dsDescricaoNF, vi.IDMOEDA, m.dsSimbolo, m.dssigla, vi.DSNOMEPRESTADOR, vm.nrfatura, vm.idVenda, vi.ddatain, vi.ddataout,
                                NPAGOOUTROS  + NPAGODIRETO,	
                                VI.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE) 
                    ORDER BY    vi.IDVENDA, vi.IDITEM, vi.IDSEQITENS
                ";
            }
            else
            {
                // This branch zeroes the item ids and groups by service, invoice number and
                // currency, so all items of one service collapse into one row with summed amounts.
                // vendaFatura reads "0 / <nrfatura>". If nrfatura is NULL, that text becomes NULL
                // under SQL Server's default null concatenation.
                sql = @"
                    SELECT  '' idDocumentoLegal,
                            0 idDocumentoLegalFatura,
                            0 IDVENDA,
                            CONVERT(varchar(1), 0) + ' / ' + CONVERT(varchar(10), vm.nrfatura) vendaFatura,
                            0 IDITEM,
                            0 IDSEQITENS,
                            s.dsDescricaoNF descricao,
                            ISNULL(sum(vi.NQUANTIDADE), 0) pax,
                            vi.IDMOEDA,
                            m.dsSimbolo simbolo,
                            m.dssigla sigla,				
                            sum(NPAGOOUTROS  + NPAGODIRETO) unitario, 
                            sum(vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE)) taxa,

                            SUM(CASE    WHEN s.nNacInt = 0 	 
                                             THEN 	CAST(0  AS decimal(18,2))
                                             ELSE	CAST((((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) * 0.75)) AS decimal(18,2))   			
                                    end  
                            ) AS	isentas,

                            SUM(CASE	WHEN  s.nNacInt = 0 
                                            THEN	CAST((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE)))  AS decimal(18,2))
                                            ELSE    CAST(((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) * 0.25 )  AS decimal(18,2)) 
                                end) AS	iva10,
                            
                            SUM(CASE    WHEN  s.nNacInt = 0 
                                            THEN	CAST((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) / 11 AS decimal(18,2))
                                            ELSE    CAST(((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) * 0.25 ) / 11 AS decimal(18,2)) 
                                end) AS	per10,
                                                                                                        
                            sum(NPAGOOUTROS  + NPAGODIRETO) unitarioMO,    
                            sum(vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE)) taxaMO,

                            SUM(CASE	WHEN s.nNacInt = 0 	 
                                             THEN 	CAST(0 AS decimal(18,2))
                                             ELSE	CAST((((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) * 0.75)) AS decimal(18,2))   			
                                    end  
                            ) AS	isentasMO,
                                        
                            SUM(CASE	WHEN  s.nNacInt = 0 
                                            THEN	CAST((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE)))  AS decimal(18,2))
                                            ELSE    CAST(((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) * 0.25 ) AS decimal(18,2)) 
                                    end  
                            ) AS iva10MO,
                                        
                            SUM(CASE	WHEN  s.nNacInt = 0 
                                            THEN	CAST((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) / 11 AS decimal(18,2))
                                            ELSE    CAST(((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) * 0.25 ) / 11 AS decimal(18,2)) 
                                    end  
                            ) AS per10MO,

                            0 idTimbrado
                    FROM	VendaMes  vm
                            LEFT JOIN	VendaItens	vi  ON vi.IDVENDA	= vm.IDVENDA
                            LEFT JOIN Servicos		s   ON	s.idservico = vi.idservico
                            LEFT JOIN Moedas		m	ON	m.IdMoeda	= vi.IDMOEDA
                    WHERE	vm.nSituacao = 0	AND	
                            (vm.idvenda =  " + idNumerico + " or vm.nrfatura = " + idNumerico + @")
                    GROUP BY	vi.idservico, s.dsDescricaoNF, vm.nrfatura, vi.IDMOEDA, m.dsSimbolo, m.dssigla
                    ORDER BY	vi.idservico
                ";
            }
            // Both branches keep only rows whose VendaMes has nSituacao 0, matched by either
            // idvenda or nrfatura. Because the joins start from VendaMes as LEFT JOINs, a sale
            // with no items still returns a row, with pax 0 and NULL item fields.
            return this.executaQuerySqlList(sql, false);
        }
        /// <summary>
        /// Unlike CarregarTabelasVendas, this query has no nSituacao filter, so cancelled and draft
        /// sales also match. The id is compared against both idvenda and nrfatura.
        /// </summary>
        public List<Dictionary<string, string>> CarregarDadosVendas(string idVenda)
        {
            // The GROUP BY covers every selected column, so it acts as a DISTINCT. Several sales
            // sharing one invoice number give one row per distinct client/emission-date
            // combination. endereco is NULL when either the street or the city name is NULL.
            string sql = @"
                select	vm.idCliente idPessoa, 
                        p.dsRazao, 
                        dDataEmissao, 
                        dsCnpjCpf ruc,
                        p.dsEndereco + ', ' + c.dsnome endereco,
                        p.dstelefones telefone,
                        p.idCidade,
                        c.dsNome cidade
                from    vendames vm
                        LEFT JOIN	pessoas	p on	p.idPessoa = vm.idCliente
                        LEFT JOIN Cidades	c ON	c.IdCidade	= p.IdCidade
                WHERE	vm.idvenda = " + ValorNumerico(idVenda) + " or vm.nrfatura = " + ValorNumerico(idVenda) + @"
                GROUP BY vm.idCliente, p.dsrazao, dDataEmissao, dsCnpjCpf, p.dsEndereco + ', ' + c.dsnome, p.dstelefones, p.idCidade, c.dsNome
            ";
            return this.executaQuerySqlList(sql, false);
        }

        /// <summary>
        /// Lists the items of one sale, skipping sales with nsituacao 3 and keeping only nSistema =
        /// 1. Voucher is the item id as text and VoucherItem is the same id as a number.
        /// </summary>
        public DataTable listaVoucherItens(object idvenda)
        {
            // HospedePrincipal takes top(1) with no ORDER BY, so if several principal passengers
            // exist, which one appears is not fixed. CONCAT turns a missing package description
            // into empty text, giving "Service - ".
            string query = string.Format(@"
SELECT 
	m.idvenda,
	i.iditem VoucherItem,
	cast(i.iditem as varchar(10)) Voucher, 
    (select top(1) nmPax from paxreceptivo where paxreceptivo.idvenda = m.idvenda and flPrincipal = 'SIM') as HospedePrincipal,
	CONCAT(ser.dsnome, ' - ' ,ISNULL(tsp.dsDescricao, '')) as Servico, 
	i.idPacoteItem, 
	u.dsRazao NomedaEmpresa, 
	'' DescritivoVoucher, 
	DSRESERVA
	from VendaItens i
	left outer join vendames m on m.idvenda = i.idvenda 
	left outer join servicos as ser on ser.idservico = i.idservico
	left outer join unidades u on u.idunidade = i.IDUNIDADE
	LEFT OUTER JOIN	TarifaServicosPacotes	tsp	ON	tsp.idtarifapacotes 	= i.idPacoteItem	
	where m.nsituacao <> 3 and m.nSistema = 1 
    and i.idvenda = cast({0} as varchar(10)) ", ValorNumerico(idvenda));


            return this.executaQuerySql(query, false);
        }

        /// <summary>
        /// Voucher listing with no status or nSistema filter. HospedePrincipal is any first
        /// vendapax row of the sale, joined as name/surname with '+', which yields NULL if either
        /// part is NULL. NomedaEmpresa is always empty here.
        /// </summary>
        public DataTable listaVoucherItensEmissivo(object idvenda)
        {
            string query = string.Format(@"select i.iditem as Voucher, s.dsNome as Servico, 
                                        (select top(1) dsnome+'/'+dssobrenome from vendapax where vendapax.idvenda = {0}) as HospedePrincipal,
                                        '' as NomedaEmpresa,
                                        i.DescritivoVoucher
                                        from vendaitens i
                                        left outer join servicos s on s.idservico = i.idservico
                                        WHERE i.idvenda = {1}", ValorNumerico(idvenda), ValorNumerico(idvenda));

            // Passes true where the other voucher listing passes false.
            return this.executaQuerySql(query, true);
        }


        /// <summary>
        /// Reads nPagoCreditoLoja of one sale. If the helper returns null (for example, no row),
        /// Convert.ToDecimal yields 0. A DBNull value would instead throw InvalidCastException.
        /// </summary>
        public decimal BuscarValorFaturadoDaVenda(int venda)
        {
            string sql = string.Format(@"
                SELECT	nPagoCreditoLoja
                FROM    VendaMes
                WHERE	IDVENDA = {0}
            ", venda);

            return Convert.ToDecimal(this.executaEscalar(sql, false));

        }


        /// <summary>
        /// reservas is appended right after VALUES, so the caller must pass one or more "(reserva,
        /// nome, email)" tuples separated by commas, with the text already quoted. An empty string
        /// leaves an invalid statement.
        /// </summary>
        public void ReservasNaoImportadas(string reservas)
        {
            this.executaNaoQuery(@"
                    insert into ReservaNaoImportada (reserva, nome, email) values " + reservas + @";
                ", false);
        }

        /// <summary>
        /// Returns the sale's passenger counts under the short keys adt, chd, inf and snr, taken
        /// from nadt, nchd, ncolo and nmidade. fechaConexao is forwarded to the helper unchanged.
        /// </summary>
        public List<Dictionary<string, Object>> CarregarQuantidadePaxBase(int venda, bool fechaConexao = false)
        {
            string sql = string.Format(@"
                SELECT	nadt adt, 
                        nchd chd, 
                        ncolo inf, 
                        nmidade snr 
                FROM    vendames 
                WHERE   idvenda = {0}", venda);

            return this.executaQuerySqlListDynamic(sql, fechaConexao, false);

        }

        /// <summary>
        /// Amounts stored per night are multiplied by NNOITES, and 0 nights counts as 1. Example:
        /// NRAV 20 gives RavPorPax 20 with NNOITES 0 and 60 with NNOITES 3. BonusPorPax and
        /// nTotalNetMOporPax divide by NPAX.
        /// </summary>
        public DataTable buscaValoresVendaReembolso(object idvenda, string idseqitens)
        {
            // The filter on vi.IDSEQITENS drops sales without matching items, despite the outer
            // join. The IN list comes from ListaNumerica, so unparseable sequence numbers match
            // sequence 0.
            string query = string.Format(@" select
                    vm.idvenda,
                     vi.IDSEQITENS,
                     NADICBONUS,
                    (NADICBONUS / NPAX) as BonusPorPax,               
                    isnull((NRAV * (case NNOITES when 0 then 1 else NNOITES end)),0) as RavPorPax,
                    ((NCOMISSAONORMALREPASSEMO+NCOMISSAOOVERREPASSE) * (case NNOITES when 0 then 1 else NNOITES end)) as repasse,
                    isnull((NCOMISSAOPROMOTOR * (case NNOITES when 0 then 1 else NNOITES end)),0) as promotor,
                    isnull((NTAXACCEMPRESA * (case NNOITES when 0 then 1 else NNOITES end)),0)  taxasCC,
                    isnull( (NTAXAANTECCCEMPRESA * (case NNOITES when 0 then 1 else NNOITES end)),0)  taxasCCAntec,
                    isnull((NLUCROVENDA * (case NNOITES when 0 then 1 else NNOITES end)),0) resultado,
                    vi.NTOTALITEM,
                    vi.NTOTALNETMO,
                    vi.NTOTALNETMO / vi.NPAX as nTotalNetMOporPax,
                    vm.nPagoCreditoLoja,
                    vm.nPagoCartaoCccf,                            
                    vi.NADICEXTRASLUCROMO as extrasretido,
                    NQUANTIDADE
                 from vendames vm
                 left outer join vendaitens vi on vi.idvenda = vm.idvenda
                 where vm.idvenda = {0} and vi.IDSEQITENS in({1})", ValorNumerico(idvenda), ListaNumerica(idseqitens));

            return this.executaQuerySql(query, false);
        }
        /// <summary>
        /// Returns the full pricing fields of a sale's items. It excludes items whose flValido is
        /// 1, and items that have any passenger with nstatusfornecedor 1 or 2.
        /// </summary>
        public List<Dictionary<string, Object>> getitensNovosdaVenda(int idvenda)
        {
            // Defaults keep the returned values usable in arithmetic. A NULL NNOITES returns 0, a
            // NULL IDPRESTADOR or TAXAMARKUP returns 0, and a supplier rate of 0 returns 1.
            string query = string.Format(@"
                     SELECT vi.IDVENDA, vi.IDITEM, vi.IDSEQITENS, VI.DDATAEMISSAOITEM, vi.DDATAIN, vi.DDATAOUT,
	                        vi.NTARIFA, vi.NTARIFAMO,
		                    -- repasse   
	                          
	                        vi.NPERCOMISSAOREPASSE,  vi.NPEROVERREPASSE, 
                            vi.NCOMISSAONORMALREPASSE, vi.NCOMISSAONORMALREPASSEMO, vi.NCOMISSAOOVERREPASSE, vi.NCOMISSAOOVERREPASSEMO, vi.NRAV,vi.NRAVMO,
                            vi.NCOMISSAOREPASSE, vi.NCOMISSAOREPASSEMO,

		                    -- net fornecedor
		                   
		                    vi.NPERTAXACCCF, vi.NPEROVER, vi.NPERCOMISSAO, 
		                    vi.NCOMISSAOOVER, vi.NCOMISSAOOVERMO,
		                    vi.NCOMISSAONORMAL, vi.NCOMISSAONORMALMO,
                            vi.NCOMISSAOEMPRESA, vi.NCOMISSAOEMPRESAMO, 

                            -- totalizadores
                            vi.NQUANTIDADE,vi.NPAX, 
                            COALESCE(vi.NNOITES, 0) NNOITES,

                            vi.NTAXADU, vi.NTAXADUMO, 
                            vi.NTAXAEMBARQUE,vi.NTAXAEMBARQUEMO, vi.NSEGUROS,vi.NSEGUROSMO, vi.NOUTRASTAXAS, vi.NOUTRASTAXASMO,
		                    vi.NVALORDESCONTO,NVALORDESCONTOMO, 
                            vi.NADICLUCRO,vi.NADICLUCROMO, 
                            vi.NADICDESPESA,vi.NADICDESPESAMO, 
                            vi.NDIFERENCACAMBIO, vi.NDIFERENCACAMBIOMO,
		                    vi.NADICBONUS, NADICBONUSMO,
                            vi.NADICBRINDES, NADICBRINDESMO,
		                    VI.NADICEXTRASLUCRO, vi.NADICEXTRASLUCROMO,
                            vi.NADICEXTRAS, vi.NADICEXTRASMO,
                            VI.NVALORIRRF, VI.NVALORIRRFMO,
		                    vi.NPAGODIRETO, vi.NPAGODIRETOMO,
	                        vi.NTOTALITEM, vi.NTOTALITEMMO,
                            
                            vi.NFORMALANCAMENTO,vi.NFORMAPAGAMENTO,
	                        CASE WHEN vi.NCAMBIOFORNECEDOR = 0 THEN 1 ELSE vi.NCAMBIOFORNECEDOR END as NCAMBIOFORNECEDOR,
                            vi.IDSERVICO, vi.IDFORNECEDOR, isnull(vi.IDPRESTADOR,0) as IDPRESTADOR, isnull(vi.TAXAMARKUP,0) as TAXAMARKUP, moe.DSFATORCONVERSAO, moe.DSFATORCONVERSAOINVERSO,
NVALORIOFMO,NVALORIOF, NPERIOF, VI.DSNOMEPRESTADOR 
                    from VendaItens vi
                    left outer join moedas moe on moe.idmoeda = vi.idmoeda
                    where (flValido <> 1 or flvalido is null)  and idVenda = {0}
AND vi.iditem not in (select iditem from vendapax where iditem = vi.iditem and (vendapax.nstatusfornecedor = 2 or nstatusfornecedor = 1)) ", idvenda);
            return this.executaQuerySqlListObj(query, false);
        }
        /// <summary>
        /// Counts drafts (nsituacao 1, the RASCUNHO value) issued by one user, labelled with the
        /// issuer's name. A user with no drafts gets an empty list rather than a row with 0.
        /// </summary>
        public List<Dictionary<string, Object>> getVendasEmRascunhoPorEmissor(int idUsuario)
        {
            var query = string.Format(@" select Count(idvenda) Qtd, p.dsRazao Nome 
                                    from  vendames vm
                                    left outer join pessoas p on p.idpessoa = vm.idemissor
                                    where vm.idemissor = {0}
                                    and nsituacao = 1
                                    group by p.dsRazao", idUsuario);

            return this.executaQuerySqlListObj(query, false);
        }

        /// <summary>
        /// Gathers one sale's dates, principal guest contact and a destination city. The same
        /// idvenda fills all five placeholders.
        /// </summary>
        public List<Dictionary<string, Object>> getDataINeDataOUTBitrix(int idvenda)
        {
            // A NULL dDataChegada falls back to the earliest item DATAAPRESENTACAO, and a NULL
            // dDataSaida to the latest. AF is the smallest nimportadorvenda of the items.
            // CidadeDestino is the city of any one item's service that has a city, or '' if none
            // has. More than one principal paxReceptivo row repeats the sale row.
            var query = string.Format(@"
                         select 
                            vm.idVenda,
                                vm.dDataEmissao,
                                vm.idCliente,
                                vm.idEmpresa,
                                vm.dsNomePax,           
                                 (select MIN(nimportadorvenda) from vendaitens where idvenda = {0}) AF,       
                                CASE 
                                WHEN dDataChegada IS NULL
                                THEN
                                (select MIN(DATAAPRESENTACAO) from vendaitens where idvenda = {1}) 
                                ELSE dDataChegada
                                END dDataChegada, 
                                CASE 
                                WHEN dDataSaida IS NULL
                                THEN
                                (select MAX(DATAAPRESENTACAO) from vendaitens where idvenda = {2}) 
                                ELSE dDataSaida
                                 END dDataSaida,
                                  idIdioma,
		                          pr.nmPax,      
                                  isNUll(pr.dsTelefone, '') dsTelefone,                                  
                                  isnull(pr.email,'') email,
                                  ISNULL( (
                                   select TOP(1) dscidade from vendaitens vi 
                                   left outer join  servicos s on vi.idservico = s.idservico
                                   left outer join cepcidades cep on cep.idcepcidade = s.idcidade                        
                                   where (vi.idvenda =  {3}) and   (s.IdServico = vi.IDSERVICO) and (s.idcidade is not null)
                                ),'') AS
                                CidadeDestino ----------GAMBIARRA PARA PEGAR CIDADE PARA O BITRIX, NAO SEI COMO MELHORAR SE ALGUEM SOUBER....      
                                from vendames vm
                                left outer join paxReceptivo pr on pr.idVenda = vm.idvenda and pr.flPrincipal = 'SIM'
                                where 
                                vm.idvenda = {4}", idvenda, idvenda, idvenda, idvenda, idvenda);
            return this.executaQuerySqlListObj(query, false);
        }

        /// <summary>
        /// Nets the postings per idlancamentodavenda within a competence date range. Operation 'D'
        /// counts positive and anything else negative. Only nets of at least 0.10 in absolute value
        /// are kept. Example: D 100 and C 99.95 net to 0.05 and are dropped.
        /// </summary>
        public DataTable buscarVendasAnalise(string dtInicial, string dtFinal)
        {
            // Convert.ToDateTime parses with the current culture and throws FormatException on
            // unparseable text. The dates go into the SQL as yyyy-MM-dd.
            string sql = "select\r\n" +
                        "	idlancamentodavenda, \r\n" +
                        "	vlvalor\r\n" +
                        "from\r\n" +
                        "	(\r\n" +
                        "	select\r\n" +
                        "		idlancamentodavenda,\r\n" +
                        "		SUM(case when dsoperacao = 'D' then vlvalor else vlvalor *-1 end) vlvalor\r\n" +
                        "	from lancamentos\r\n" +
                        "	where\r\n" +
                        "		idlancamentodavenda is not null\r\n" +
                        "		and dtCompetencia >= '" + Convert.ToDateTime(dtInicial).ToString("yyyy-MM-dd") + "'  \r\n" +
                        "        and dtCompetencia <= '" + Convert.ToDateTime(dtFinal).ToString("yyyy-MM-dd") + "' \r\n" +
                        "    group by\r\n" +
                        "		idlancamentodavenda\r\n" +
                        "    ) as lancamento\r\n" +
                        "\r\n" +
                        "    where\r\n" +
                        "	vlvalor <> 0 and (vlvalor >= 0.10 or vlvalor <= -0.10)  ";

            return this.executaQuerySql(sql, false);
        }
        /// <summary>
        /// Counts distinct first-name/surname pairs among the sale's passengers, so two passengers
        /// with the same full name count once. Example: Ana Silva, Ana Silva and Rui Costa give 2.
        /// The raw scalar object is returned without conversion.
        /// </summary>
        public object ContaPaxDaVendaPeloNome(string idvenda)
        {
            var query = " select count(pax) from (select count(idvenda) pax from vendapax where idvenda = " + ValorNumerico(idvenda) + " group by dsnome,dssobrenome) as t ";

            return this.executaEscalar(query, false);
        }

        /// <summary>
        /// Checks a batch of imported reservation locators against the sales. localizadores must be
        /// a ready SQL list of quoted values, and sqlInsert must fill #temp_reservas with every
        /// locator to check.
        /// </summary>
        public List<Dictionary<string, Object>> ConsultarVendasImportadasOnasys(string localizadores, string sqlInsert)
        {

            // A # table lives only in the database session that created it, and CREATE fails if
            // that session already has one. The collation makes locator matching case- and
            // accent-insensitive.
            string sql = @" CREATE TABLE #temp_reservas (reserva varchar(50)  collate Latin1_General_CI_AI not null);
                              CREATE INDEX reser on #temp_reservas (reserva);";

            this.executaNaoQuery(sql, false);

            // Must run after the CREATE above and before the query below, on the same session.
            this.executaNaoQuery(sqlInsert, false);

            // The first part lists every matched item with passenger, service and supplier. Inner
            // joins drop items that lack any of these. Status is 'Cancelada' for nSituacao 3, and
            // a NULL nSituacaoProcessada becomes 99. The second part adds one blank row for each
            // locator in #temp_reservas that matched no item.
            string query = @"
                    SELECT	vi.idvenda Venda,
                            vi.nimportadorvenda Localizador,
                            CASE vm.nSituacao
                                WHEN 3 THEN 'Cancelada'
                                ELSE 'Ativa'
                            END Status,
                            vm.nsituacao Processado,
                            ISNULL(vm.nSituacaoProcessada, 99) SituacaoProcessada,
                            Convert(varchar(10), vm.dDataEmissao, 103) Emissao,
                            vp.dsNome Pax,
                            fr.dsrazao Fornecedor,
                            se.dsnome Servico,
                            vp.dsBilheteLocInicial Bilhete,
                            vi.DSLOCALIZADORHOTEL
                            FROM    VendaItens          vi
                            JOIN	VendaPax	vp	ON	vp.idVenda		= vi.idvenda        AND vp.idSeqItens   = vi.IDSEQITENS
                            JOIN	servicos	se	ON	se.idservico	= vi.IDSERVICO
                            JOIN    pessoas		fr	ON	fr.idPessoa		= vi.IDFORNECEDOR
                            JOIN	VendaMes	vm	ON	vm.idvenda 		= vi.idvenda
                    WHERE	vi.nimportadorvenda in (" + localizadores + @")

                    UNION

                    SELECT  DISTINCT
                            '' Venda,
				            rs.reserva Localizador,
                            '' Status,
                            1 Processado,
                            1 SituacaoProcessada,
				            Convert(varchar(10), null, 103) Emissao,
				            '' Pax,
				            '' Fornecedor,
				            '' Servico,
				            '' Bilhete,
				            '' DSLOCALIZADORHOTEL
                    FROM    (
                              SELECT    vi.nimportadorvenda, vi.idvenda, vm.dDataEmissao
                              FROM	    VendaItens          vi
                                        JOIN	VendaMes    vm  ON  vm.idvenda    = vi.IDVENDA
                              WHERE	    vi.nimportadorvenda in (" + localizadores + @")
                            ) venda
				            RIGHT JOIN	#temp_reservas rs ON rs.reserva = venda.nimportadorvenda
                    WHERE   venda.nimportadorvenda is NULL
                    ORDER BY 1 DESC
            ";

            // Only this last call passes true in the position that CarregarQuantidadePaxBase names
            // fechaConexao, after the create and insert have run with false. In the UNION, Venda
            // is an int, so the '' of unmatched rows converts to 0, and ORDER BY 1 DESC places
            // those rows last.
            return this.executaQuerySqlListDynamic(query, true, false);

        }

        /// <summary>
        /// Finds sales lacking a deal or contact id (0) that are not cancelled (3). The emission
        /// window runs from midnight seven days ago up to the end of today by the database server's
        /// clock, covering eight calendar days.
        /// </summary>
        public List<Dictionary<string, object>> ConsultaVendasSemBitrix()
        {
            // string.Format receives no arguments, so the text passes through unchanged, but any
            // braces added to it later would be parsed as placeholders.
            var sql = string.Format(@"
                              
                            SELECT idDealBitrix, idContatoBitrix, idVenda
                            FROM vendames
                                 WHERE (ddataemissao >= DATEADD(DAY, -7, CAST(GETDATE() AS DATE))
                              AND ddataemissao < DATEADD(DAY, 1, CAST(GETDATE() AS DATE)))
                                AND (idDealBitrix = 0 or idContatoBitrix = 0)
                                AND (nSituacao <> 3)
                ");

            return this.executaQuerySqlListDynamic(sql, true, false);

        }

    }
}
