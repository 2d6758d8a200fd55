/*
 * Builds SQL text for sale queries by string formatting and runs it through the executaQuerySql,
 * executaEscalar, executaNaoQuery and executaQuerySqlListDynamic helpers. Text values go through
 * EscaparLiteral before they are placed inside quoted SQL literals, and integer ids are formatted
 * in directly. The sales list uses two steps. FiltarListagemDeVendas turns a typed search into
 * sale ids as comma-separated text, which is the form ListaLiteral splits for the vendas parameter
 * of listavendasbyvendedor and listavendasbyvendedorcount. Those two methods then filter or page
 * over the joined rows. The other methods read one sale's header, profit totals, passenger costs
 * or chart data, and registraIntegracao links imported integration rows to a sale.
 */
using RestSharp;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using static System.Security.Policy.EvidenceBase;

namespace Seguranca
{
    public partial class cVendasEmissivo : cGeradorSql
    {
        /// <summary>
        /// Returns one row of money totals for a sale, built from its VendaItens rows. Per-unit
        /// amounts (repasse, emissor commission, card fees, promoter commission) are multiplied by
        /// NQUANTIDADE before summing. Example: venda 1000, repasse 100, fornecedor 600, pagodireto
        /// 0, despesa 50 and emissor 50 give resultado 250, resultadoliquido 200 and
        /// perrentabilidade 20.0000.
        /// </summary>
        public DataTable CalcularRentabilidadeVenda_Reserva(object IDVENDA, bool fechatransacao = true)
        {
            // The inner SELECT has aggregates and no GROUP BY, so it yields exactly one row even
            // for a sale with no items. The ISNULL wrappers turn those empty sums into 0. The CASE
            // then keeps the percentage at 0 instead of dividing by a zero totalvenda.
            // totalpagodireto only counts items whose payment form has flpgtofornecedor = 1.
            string query = @"SELECT
                totalvenda,
                totalpagodireto,
                totalrepasse,
                totalfornecedor, 
                totaldespesa,
                totalemissor,
                totalvenda - totalrepasse AS totalcliente,
                totalvenda - totalrepasse - totalfornecedor - totalpagodireto - totaldespesa AS resultado,
                totalvenda - totalrepasse - totalfornecedor - totalpagodireto - totaldespesa - totalemissor AS resultadoliquido,
                NPAGODIRETOMO,
                CASE
                    WHEN totalvenda = 0 THEN 0 
                    ELSE CAST(((totalvenda - totalrepasse - totalfornecedor - totalpagodireto - totaldespesa - totalemissor) * 100) / totalvenda AS NUMERIC(10,4))
                END AS perrentabilidade
            FROM
                (SELECT
                    ISNULL(SUM(ISNULL(NTOTALITEM, 0)), 0) AS totalvenda,		
                    ISNULL(SUM(ISNULL(NCOMISSAOREPASSE, 0) * ISNULL(NQUANTIDADE, 0)), 0) AS totalrepasse,
                    ISNULL(SUM(ISNULL(NTOTALNET, 0)), 0) AS totalfornecedor,
                    ISNULL(SUM(ISNULL(NVALORIRRF, 0)) 
                        + SUM((ISNULL(NADICBONUS, 0) + ISNULL(NADICBRINDES, 0)) 
                            + (ISNULL(NTAXACCEMPRESA, 0) + ISNULL(NTAXAANTECCCEMPRESA, 0) + ISNULL(NCOMISSAOPROMOTOR, 0)) * ISNULL(NQUANTIDADE, 0)), 0) AS totaldespesa,
                    ISNULL(SUM(ISNULL(NCOMISSAOEMISSOR, 0) * ISNULL(NQUANTIDADE, 0)), 0) AS totalemissor,
                    ISNULL(SUM(ISNULL(NPAGODIRETOMO, 0)), 0) AS  NPAGODIRETOMO,        
                    (SELECT ISNULL(SUM(ISNULL(NPAGODIRETO, 0)), 0) 
                     FROM  vendaitens vii JOIN FORMAPAGAMENTO fp on fp.idformapagamento = vii.NFORMAPAGAMENTO
                     WHERE vii.idvenda = '{0}' AND fp.flpgtofornecedor = 1) AS totalpagodireto
                FROM
                    VendaItens
                WHERE
                    (IDVENDA = '{0}')) AS calculaRentabilidade";

            // Both {0} placeholders, in the outer WHERE and in the totalpagodireto subquery,
            // receive the same quoted sale id.
            query = string.Format(query, EscaparLiteral(IDVENDA));
            return executaQuerySql(query, fechatransacao);

        }

        /// <summary>
        /// Reads the header of one sale with sistema 0, with its client, cash-receipt ledger
        /// account and package. The LEFT OUTER JOINs keep the sale row when any of these is absent,
        /// leaving those columns null.
        /// </summary>
        public DataTable getVendaMes(int idvenda, bool fechaConexao = true)
        {
            DataTable retorno = new DataTable();
            // CONVERT style 103 returns the emission and accounting dates as dd/mm/yyyy text, not
            // as date values.
            string query = @"SELECT Vendames.DiferencaVenda,
    VendaMes.idVenda,
    CONVERT(VARCHAR(10), VendaMes.dDataEmissao, 103) AS dDataEmissao,
    CONVERT(VARCHAR(10), VendaMes.dDataContabil, 103) AS dDataContabil,
    VendaMes.dsObservacoes1,
    VendaMes.dsObservacoes2,
    VendaMes.dsObservacoes3,
    VendaMes.nSituacao,
    VendaMes.nTotaldaVenda,
    VendaMes.nPagoDinheiro,
    VendaMes.nPagoChequesPre,
    VendaMes.nPagoCreditoLoja,
    VendaMes.nPagoFinanceira,
    VendaMes.nPagoCartaoLoja,
    VendaMes.nCambioCartao,
    VendaMes.nPagoCartaoCccf,
    VendaMes.nparcelasCredLoja,
    VendaMes.nContaRecDinheiro,
    VendaMes.nCambioDinheiro,
    VendaMes.nPagoDinheiroMoeda,
    VendaMes.nPagoCartaoLojaMo,
    VendaMes.nPerAntecVenda,
    VendaMes.idEmissor,
    VendaMes.idCliente,
    VendaMes.idAgente,
    VendaMes.dsSolicitante,
    VendaMes.idPromotor,
    VendaMes.idEmpresa,
    VendaMes.idfinanceira,
    VendaMes.nPerImposto,
    VendaMes.nValorImposto,
    VendaMes.nNotaFiscal,
    VendaMes.nTotalTaxasCCEmpresa,
    VendaMes.dsCobrarTaxaCliente,
    VendaMes.nImportadorVenda,
    VendaMes.vPortalImportador,
    VendaMes.dsObsCredito,
    VendaMes.idCentroCusto,
    VendaMes.dsIncluiu,
    VendaMes.dsAlterou,
    VendaMes.dsLiberouCredito,
    VendaMes.dVencimentoRepasse,
    VendaMes.dVencimentoUnico,
    VendaMes.idbanco,
    VendaMes.nCambio,
    VendaMes.idMoeda,
    --dbo.fncDadosMoeda(VendaMes.idMoeda) AS DSMOEDA,    
    VendaMes.idCartaoTerceiro,
    VendaMes.nParcelasCartaoTerceiro,
    VendaMes.dsliberadaalteracao,
    VendaMes.dDataConferenciaFP,
    VendaMes.dPrimeiroProcessamento,
    VendaMes.dsUsuarioConferioFP,
    VendaMes.idComercial,
    VendaMes.nsituacaoprocessada,
    pessoas.dsRazao dscliente,
    pessoas.dsRazao+' | '+isnull(nmfantasia,'') dsclientefantasia,
    pessoas.nLimiteCredito,
    pessoas.flDesconsiderarRepasseAdicionais,
    pessoas.flcobraimposto,
    contaRecDinheiro.idmoeda AS idContaRecDinheiroMoeda,
    contaRecDinheiro.flexterno AS idContaRecDinheiroUsaExterno,
    contaRecDinheiro.idcontacontabil AS idContaRecDinheiroReduzido,
    contaRecDinheiro.dscodcontabil AS idContaRecDinheiroCodContabil,
    contaRecDinheiro.nmcontacontabil AS nContaRecDinheiro,
    Pacotes.IdPacote,
    Pacotes.DsNome nmPacote,
    pacotes.dtinicio as nmpacoteinicio,
    pacotes.dtfim as nmpacotefim,
    vendames.dsOpcaoPacote,
    vendames.idOcupacaoPacote,
    vendames.idTipoQuartoPacote,
    vendames.idMoedaPacote,
    vendames.vlValorPacote,
    vendames.dDataPagamentoEmissor,
    dsliberadaalteracao,
    vendames.FLREPASSERETICO  ,
    vendames.flTipoVendaPacote,
    vendames.pessoascomissionadas
FROM
    VendaMes LEFT OUTER JOIN
    pessoas ON VendaMes.idCliente = pessoas.idPessoa LEFT OUTER JOIN
    contascontabeis AS contaRecDinheiro ON VendaMes.nContaRecDinheiro = contaRecDinheiro.idcontacontabil LEFT OUTER JOIN
    Pacotes on VendaMes.IdPacote = Pacotes.IdPacote
WHERE
    VendaMes.idVenda = {0} and (vendames.nSistema =0) ";


            // idvenda is an int, so it is formatted unquoted into the WHERE clause.
            query = string.Format(query, idvenda);
            return executaQuerySql(query, fechaConexao);
        }

        /// <summary>
        /// Finds one row of emissor, client, company and supplier data for a sale. A positive
        /// idvenda selects by sale id; otherwise the lookup uses the hotel locator on the sale's
        /// items.
        /// </summary>
        public DataTable getVendaMesLocalizador(int idvenda, string Localizador)
        {
            DataTable retorno = new DataTable();
            // The inner JOIN to vendaitens means a sale with no items returns no row. top(1) has
            // no ORDER BY, so when several items match, any one of them supplies the supplier
            // columns.
            string query = @"SELECT top(1)
                VendaMes.idEmissor,
                VendaMes.idCliente,
VendaMes.idEmpresa,
vi.IDFORNECEDOR, vi.DDATAPREPAGTO, FORN.DSRAZAO
FROM
    VendaMes LEFT OUTER JOIN
    pessoas ON VendaMes.idCliente = pessoas.idPessoa LEFT OUTER JOIN
    contascontabeis AS contaRecDinheiro ON VendaMes.nContaRecDinheiro = contaRecDinheiro.idcontacontabil 
    LEFT OUTER JOIN pacotes on VendaMes.IdPacote = Pacotes.IdPacote	
   JOIN vendaitens VI on VI.idvenda = vendames.idvenda
   left outer join pessoas forn on forn.idpessoa = Vi.idfornecedor
left outer join servicos s on s.idservico = vi.idservico and s.dsCateg = 'H'
WHERE VendaMes.nSistema = 0 and ";

            // Only one placeholder is appended to the query. string.Format still receives both
            // values and ignores the one the text does not use.
            if (idvenda > 0)
            {
                query += " vi.idvenda = '{0}' ";
            }
            else
            {
                query += " vi.dslocalizadorhotel = '{1}' ";
            }

            query = string.Format(query, idvenda, EscaparLiteral(Localizador));

            return executaQuerySql(query, true);
        }

        /// <summary>
        /// Returns every column of VendaMes for the id, with no nSistema filter, unlike
        /// getVendaMes.
        /// </summary>
        public DataTable getAllById(int idVenda)
        {
            DataTable retorno = new DataTable();
            string query = "SELECT * FROM VendaMes WHERE VendaMes.idVenda = {0}";


            query = string.Format(query, idVenda);
            return executaQuerySql(query, false);
        }

        /// <summary>
        /// Runs SP_VendasRentabilidade for a whole calendar year. A year value Y becomes the bounds
        /// 'Y-01-01' and 'Y-12-31'. idempresa is passed as the third argument and codigo as the
        /// fifteenth, and the other arguments are fixed.
        /// </summary>
        public DataTable graficoVendasRentabilidade(string ano, string codigo, string idempresa = "0")
        {
            DataTable retorno = new DataTable();
            string query = "exec SP_VendasRentabilidade '{0}-01-01', '{0}-12-31','{2}',0,0,0,0,0,'',0,0,0,0,'','{1}',0,0,'5','6','2'";
            query = string.Format(query, EscaparLiteral(ano), EscaparLiteral(codigo), EscaparLiteral(idempresa));
            return executaQuerySql(query, false);
        }

        /// <summary>
        /// Calls SP_RENTABILIDADELIQUIDA with the same year-to-bounds expansion as
        /// graficoVendasRentabilidade, plus the company id.
        /// </summary>
        public DataTable graficoRentabilidadeLiquida(string ano, string idempresa = "0")
        {
            DataTable retorno = new DataTable();
            string query = "exec dbo.SP_RENTABILIDADELIQUIDA '{0}-01-01','{0}-12-31','{1}'";
            query = string.Format(query, EscaparLiteral(ano), EscaparLiteral(idempresa));
            return executaQuerySql(query, false);
        }

        /// <summary>
        /// Passes the two date strings and the company id to SP_FLUXOSEMANA as quoted literals,
        /// unchanged apart from quote doubling.
        /// </summary>
        public DataTable graficoFluxoSemana(string dataini, string datafim, string idempresa = "0")
        {
            DataTable retorno = new DataTable();
            string query = "EXEC SP_FLUXOSEMANA '{0}','{1}','{2}'";
            query = string.Format(query, EscaparLiteral(dataini), EscaparLiteral(datafim), EscaparLiteral(idempresa));
            return executaQuerySql(query, false);
        }


        #region VENDAS
        /// <summary>
        /// Counts rows for the paging in listavendasbyvendedor. COUNT(1) runs after the item,
        /// passenger and other joins, so a sale with several items or passengers adds several rows.
        /// </summary>
        public int listavendasbyvendedorcount(string textoPesquisa, int iDisplayStart = 0, int iDisplayLength = 0, int ordenacao = 0, string vendas = "", string dataInicial = "", string dataFinal = "", int idEmissor = 0, int idEmpresa = 0, string pacote = "", string situacao = "")
        {
            string query = "";
            string emissor = "";
            string empresa = "";
            string pacote1 = "";

            string where = "";
            if (textoPesquisa != "")
            {
                // A search restricts to the given ids, and the other filters are ignored. For
                // example, "5, 8" becomes IN ('5','8'). An empty list becomes IN (-1) so the SQL
                // still parses.
                string novasvendas = vendas == "" ? "-1" : ListaLiteral(vendas);
                where = " WHERE   vm.idvenda IN (" + novasvendas + ") ";
            }
            else
            {
                // Without a search, the emissor, company and package clauses come from
                // FiltrosVendas, and each stays empty when its filter is unset. The emission-date
                // range applies only when situacao is "0".
                FiltrosVendas(idEmissor, idEmpresa, pacote, ref emissor, ref empresa, ref pacote1);

                where = @" WHERE   0=0 " + (situacao == "0" ? @" AND vm.dDataEmissao BETWEEN '" + EscaparLiteral(dataInicial) + @"' AND '" + EscaparLiteral(dataFinal) + @"' " : "") + @"  
                                    " + emissor + @"
                                    " + empresa + @"
                                    " + pacote1 + @"
                                    " + SituacaoVenda(situacao) + @"
                        ";
            }

            query = @"
                        SELECT
                            COUNT(1) AS n
                        FROM  
                                VendaMes    vm 
                                LEFT OUTER JOIN   usuarios    usu     ON usu.idPessoa     = vm.idEmissor
                                LEFT OUTER JOIN   VendaItens  vi      ON vm.idVenda       = vi.IDVENDA
                                LEFT OUTER JOIN   VendaPax    vp      ON vi.IDVENDA       = vp.idVenda        AND vp.idSeqItens   = vi.IDSEQITENS 
                                LEFT OUTER JOIN   pessoas     clien   ON vm.idCliente     = clien.idPessoa 
                                LEFT OUTER JOIN   unidades    uni     ON vm.idEmpresa     = uni.idunidade  
                                LEFT OUTER JOIN   pessoas     forne   ON vi.IDFORNECEDOR  = forne.idPessoa
                                LEFT OUTER JOIN   Servicos    serv    ON vi.IDSERVICO     = serv.IdServico 
                                LEFT OUTER JOIN   pacotes     pac     ON pac.idpacote     = vm.idpacote 
                        " + where + @" AND vm.nsistema = 0 
            ";
            // The cast unboxes the COUNT result returned by executaEscalar.
            return (int)executaEscalar(query, true);
        }

        /// <summary>
        /// Returns one page of the sales list, with the same where-clause rules as
        /// listavendasbyvendedorcount. Here VendaPax is joined on IDITEM.
        /// </summary>
        public DataTable listavendasbyvendedor(string textoPesquisa, int iDisplayStart = 0, int iDisplayLength = 0, int ordenacao = 0, string vendas = "", string dataInicial = "", string dataFinal = "", int idEmissor = 0, int idEmpresa = 0, string pacote = "", string situacao = "")
        {
            string emissor = "";
            string empresa = "";
            string pacote1 = "";
            string where = "";
            if (textoPesquisa != "")
            {
                // An empty id list still yields valid SQL through IN (-1).
                string novasvendas = vendas == "" ? "-1" : ListaLiteral(vendas);
                where = " WHERE   vm.idvenda IN (" + novasvendas + ") ";
            }
            else
            {
                FiltrosVendas(idEmissor, idEmpresa, pacote, ref emissor, ref empresa, ref pacote1);

                where = " WHERE 0=0 ";
                // The emission-date range is added only for situacao "0"; SituacaoVenda adds the
                // status clause for every case.
                if (situacao == "0")
                {
                    where += " and vm.dDataEmissao BETWEEN '" + EscaparLiteral(dataInicial) + @"' AND '" + EscaparLiteral(dataFinal) + @"' ";
                }

                where += @" " + emissor + @"
                             " + empresa + @"
                             " + pacote1 + @"
                             " + SituacaoVenda(situacao);
            }



            // Rows are numbered after every join, so one sale with several items or passengers
            // takes several row numbers. iDisplayStart rows are skipped and iDisplayLength rows
            // are taken, so 10 and 10 return rows 11 to 20. Rows with a null
            // nsituacaoprocessada sort as 1, then by emission date.
            string query = String.Format(@"

                    SELECT	*
                    FROM
				            (SELECT		
									    vm.nSituacao,
									    REPLACE(REPLACE(ISNULL(vp.dsSobrenome, '') + ISNULL('/ ' + vp.dsNome, ''), ' MR', ''), ' MRS', '') AS dsnomepax,
									    vm.idVenda,
									    uni.nmunidade,                        
									    forne.dsRazao AS FORNECEDOR,
									    clien.dsRazao AS cliente,
									    serv.dsNome AS nmservico,
									    vp.dsBilheteLocInicial,
									    vi.nImportadorVenda,
									    CONVERT(varchar, vm.dDataEmissao, 103) AS dDataEmissao,
									    pac.dsnome,
									    vi.NTARIFAMO,
									    vi.NCAMBIOFORNECEDOR,
									    vi.NTARIFA,
									    vi.NTAXADUMO,
									    vi.NSEGUROSMO + vi.NOUTRASTAXASMO + vi.NTAXAEMBARQUEMO AS outrastaxas, 
									    vi.NCOMISSAOEMPRESAMO,
									    vi.NTOTALNETMO, vm.nsituacaoprocessada,
									    vi.ddatain, 
                                        vp.dsAcompanhante,
									    vi.dsnomeprestador,
	                                    case when vm.nSituacao = 1 and vm.nSituacaoProcessada = null then 1
										when vm.nSituacao = 1 and vm.nSituacaoProcessada = 0 then 10
										when dssolicitoureembolso = 'S' THEN 11 
										ELSE vm.nSituacao END STATUSREEMBOLSO,
                                     
									   -- dbo.fncStatusVenda(vp.idVendaPax) as STATUSREEMBOLSO,
                                        ROW_NUMBER() OVER (  order by  ISNULL(vm.nsituacaoprocessada, 1),vm.dDataEmissao asc ) as RowNumber								
				             FROM       VendaMes  vm 
									    LEFT OUTER JOIN        usuarios    usu     ON usu.idPessoa     = vm.idEmissor
									    LEFT OUTER JOIN        VendaItens  vi      ON vm.idVenda       = vi.IDVENDA
									    LEFT OUTER JOIN        VendaPax    vp      ON vp.IDITEM        = vi.iditem
									    LEFT OUTER JOIN  pessoas     clien   ON vm.idCliente     = clien.idPessoa 
									    LEFT OUTER JOIN        unidades    uni     ON vm.idEmpresa     = uni.idunidade  
									    LEFT OUTER JOIN        pessoas     forne   ON vi.IDFORNECEDOR  = forne.idPessoa
									    LEFT OUTER JOIN        Servicos    serv    ON vi.IDSERVICO     = serv.IdServico 
									    LEFT OUTER JOIN   pacotes     pac     ON pac.idpacote     = vm.idpacote 
					         {0} AND vm.nsistema = 0 
				            ) Derived where RowNumber between {1} + 1 and {1} + {2}  
                    
            ", where, iDisplayStart, iDisplayLength);



            return executaQuerySql(query, false);
        }

        /// <summary>
        /// Maps the situacao code to a clause appended to a where clause. "" adds nothing. "-1"
        /// keeps emissions whose dd/mm/yyyy text equals today's on the database server. "1" accepts
        /// situation 1 or 2. Any other value is compared to vm.nSituacao as a quoted literal.
        /// </summary>
        private string SituacaoVenda(string situacao)
        {
            String situacaoVenda;
            switch (situacao)
            {
                case "":
                    situacaoVenda = "";
                    break;
                case "-1":
                    situacaoVenda = " AND (CONVERT(varchar, dDataEmissao, 103) = CONVERT(varchar, GETDATE(), 103))";
                    break;
                case "1":
                    situacaoVenda = " AND (vm.nsituacao = 1 or vm.nsituacao = 2) ";
                    break;
                default:
                    situacaoVenda = " AND vm.nSituacao = '" + EscaparLiteral(situacao) + "' ";
                    break;
            }

            return situacaoVenda;
        }

        /// <summary>
        /// Converts any value to text and doubles each single quote, so O'Neil becomes O''Neil and
        /// stays inside the '...' it is placed in. Convert.ToString turns null into an empty
        /// string.
        /// </summary>
        private static string EscaparLiteral(object valor)
        {
            return Convert.ToString(valor).Replace("'", "''");
        }

        private static string ListaLiteral(string valores)
        {
            // Splits on commas, trims each piece, then escapes and quotes it. "5, 8" becomes
            // '5','8', and an empty piece, as in "5,,8", becomes ''.
            return string.Join(",", valores.Split(',').Select(v => "'" + EscaparLiteral(v.Trim()) + "'"));
        }

        /// <summary>
        /// Fills each ref string with an AND clause only when its filter is set. A positive emissor
        /// or company id is formatted unquoted; a non-empty package becomes, for example, AND
        /// vm.idpacote = '12'. Unset filters leave the ref string as the caller passed it.
        /// </summary>
        private void FiltrosVendas(int idEmissor, int idEmpresa, string pacote, ref string emissor, ref string empresa, ref string pacote1)
        {
            if (idEmissor > 0)
            {
                emissor = String.Format(" AND vm.idemissor = {0} ", idEmissor);
            }

            if (idEmpresa > 0)
            {
                empresa = String.Format(" AND vm.idempresa = {0} ", idEmpresa);
            }

            if (pacote != "")
            {
                pacote1 = " AND vm.idpacote = '" + EscaparLiteral(pacote) + "' ";
            }
        }
        /// <summary>
        /// Turns a typed search into comma-separated sale ids. filtroSQL decides which clause the
        /// search fills, and one id query is built from it with the date range, company, emissor,
        /// package and situation filters. When no id query is built, or it finds nothing,
        /// retornoPadrao is returned instead.
        /// </summary>
        public String FiltarListagemDeVendas(string textoPesquisa, string dataInicial, string dataFinal, int idEmissor, int idEmpresa, string tipoFiltro, string situacao, int localizadorPortais, string pacote)
        {
            string emissor = "";
            string empresa = "";
            string Cliente = "";
            string passageiro = "";
            string retornoPadrao = "";
            string fornecedor = "";
            string paxTrecho = "";
            string datasTrecho = "";
            string parceiroPortal = "";
            string idVENDA = "";
            string localizadorSabre = "";
            string dtContabil = "";

            // textoPesquisa is passed by ref and comes back as filtroSQL trimmed it.
            filtroSQL(ref passageiro, ref paxTrecho, ref datasTrecho, ref localizadorSabre, ref fornecedor, ref Cliente
                     , ref dtContabil, ref retornoPadrao, tipoFiltro, ref textoPesquisa, localizadorPortais);

            // The dates are escaped once here because they are concatenated into several of the
            // queries below.
            dataInicial = EscaparLiteral(dataInicial);
            dataFinal = EscaparLiteral(dataFinal);

            // pacote is given for both the input and the output, so after this call it holds the
            // AND clause, or "" when no package was chosen. The queries below append that clause.
            FiltrosVendas(idEmissor, idEmpresa, pacote, ref emissor, ref empresa, ref pacote);

            //Passageiros
            if (passageiro != "" || paxTrecho != "" || localizadorSabre != "")
            {
                // Passenger name, e-ticket and ticket searches find sales through VendaPax. GROUP
                // BY returns each sale once.
                idVENDA = @"
                        SELECT	vm.idvenda
                        FROM    VendaPax vp
				                JOIN	vendames vm ON	vm.idvenda = vp.idvenda
                        WHERE	vm.nsistema = 0 AND
                                vm.dDataEmissao BETWEEN '" + dataInicial + @"' AND '" + dataFinal + @"'
                                " + passageiro + @"
                                " + paxTrecho + @"
                                " + localizadorSabre + @"
                                " + empresa + @"
                                " + emissor + @"
                                " + pacote + @"
                                " + SituacaoVenda(situacao) + @"
                        GROUP BY vm.idvenda
                        
                ";
            }

            //Datas
            if (datasTrecho != "" || dtContabil != "")
            {
                // Each later block assigns idVENDA again. If several clauses were filled, the
                // client query wins over the supplier query, the supplier over the locator and
                // date query, and that one over the passenger query.
                idVENDA = @"
                        SELECT	vm.idvenda
                        FROM    VendaItens		 vi
                                JOIN	vendames vm ON	vm.idvenda = vi.idvenda
                        WHERE	vm.nsistema = 0 AND
                                vm.dDataEmissao BETWEEN '" + dataInicial + @"' AND '" + dataFinal + @"'
                                " + datasTrecho + @"
                                " + dtContabil + @"
                                " + empresa + @"
                                " + emissor + @"
                                " + pacote + @"
                                " + SituacaoVenda(situacao) + @"

                ";
            }

            //Fornecedor
            if (fornecedor != "")
            {
                // Supplier searches match the item's supplier row in pessoas. DISTINCT collapses
                // sales that have several matching items.
                idVENDA = @" SELECT	DISTINCT vm.idvenda
                            FROM  VendaItens vi 
                        	JOIN	pessoas		pe	ON	pe.idPessoa	=  vi.idfornecedor	
							join VendaMes vm on vm.idVenda = vi.idvenda
                            WHERE	vm.nsistema = 0 and
                                    vm.dDataEmissao BETWEEN '" + dataInicial + @"' AND '" + dataFinal + @"'
                                    " + fornecedor + @"
                                    " + empresa + @"
                                    " + emissor + @"
                                    " + pacote + @"
                                    " + SituacaoVenda(situacao) + @"
                ";
            }

            //Cliente
            if (Cliente != "")
            {
                // Client searches match the sale's client row in pessoas.
                idVENDA = @"
                    SELECT	DISTINCT vm.idvenda
                            FROM    pessoas pe   
                            join vendames vm on vm.idcliente  = pe.idpessoa 
                            WHERE	vm.nsistema = 0 AND
                                    vm.dDataEmissao BETWEEN '" + dataInicial + @"' AND '" + dataFinal + @"'
                                    " + Cliente + @"
                                    " + empresa + @"
                                    " + emissor + @"
                                    " + pacote + @"    
                                    " + SituacaoVenda(situacao) + @"
                ";
            }
            if (idVENDA != "")
            {
                // The fold appends each id with a trailing comma, giving for example "5,8,".
                var dados = executaQuerySqlListDynamic(idVENDA, false, false);
                parceiroPortal = dados.Aggregate("", (atual, venda) =>
                atual + $"{venda["idvenda"]},"
                 );

            }
            // Non-empty text goes through funcoes.RemoverUltimosCaracteres with a count of 1;
            // empty text falls back to retornoPadrao, which is the sale number for a numvenda
            // search.
            parceiroPortal = parceiroPortal != "" ? funcoes.RemoverUltimosCaracteres(parceiroPortal, 1) : retornoPadrao;
            return parceiroPortal;
        }

        /// <summary>
        /// Reads the database server's current time with GETDATE and formats it with ToString, so
        /// the text follows the web process's culture.
        /// </summary>
        public string datadobanco() {
            return executaEscalar("select getdate() as dtatual", true).ToString();
        }
        #endregion VENDAS

        /// <summary>
        /// Sets idVenda on integracao rows that have a trecho whose loc equals the locator and that
        /// were emitted on the given date. A row is updated only when it has no sale or its sale
        /// has nSituacao 3, and only when DSIGNORAR is 'N' or null. The value written is this
        /// object's idVenda, formatted unquoted.
        /// </summary>
        public void registraIntegracao(string localizador, string origemIntegracao
            , string ddataemissao)
        {

            string query = string.Format(@"UPDATE integracao
                SET idVenda = {0}
                WHERE   (idintegracao IN (  SELECT  DISTINCT t.idintegracao 
                                            FROM    integracao_trechos t 
                                                    join integracao i on i.idintegracao = t.idintegracao
                                            WHERE   (i.idvenda is null or (SELECT nSituacao from vendames where idvenda = i.idvenda) = 3 ) and 
                                                    i.dataemissao = '{1}' and t.loc = '{2}'
                                         ) 
                       
                        AND (DSIGNORAR = 'N' or DSIGNORAR IS NULL)) ", idVenda,EscaparLiteral(ddataemissao), EscaparLiteral(localizador));

            // Executar essa query
            executaNaoQuery(query, false);
        }

        /// <summary>
        /// Lists the id and accounting date of sales with nSituacao 0 emitted between the two
        /// bounds, each passed as a quoted literal.
        /// </summary>
        public DataTable selecionaVendaPorPeriodo(object dtinicial, object dtfinal, bool fechaconexao = true)
        {
            string query = @"
                    SELECT  idvenda, dDataContabil
                    FROM    VendaMes
                    WHERE   nSituacao = 0 AND dDataEmissao BETWEEN '{0}' and '{1}' 
                    ";

            query = string.Format(query, EscaparLiteral(dtinicial), EscaparLiteral(dtfinal));
            return executaQuerySql(query, fechaconexao);
        }

        /// <summary>
        /// Lists each passenger of non-cancelled-situation sales (nsituacao other than 3) with its
        /// item's supplier and its per-unit net. For example, ntotalnet 300 with NQUANTIDADE 3
        /// gives 100, and a quantity of 0 gives 0. Passing 0 for idvenda or idmoeda turns that
        /// filter off through the OR 0 = '{0}' test.
        /// </summary>
        public DataTable carregaVendaItemPax(object idvenda, object idmoeda)
        {
            string query = @"
                    SELECT	vp.idvendapax, vi.idseqitens, vp.idseqpax, vp.dsnome+' / '+vp.dssobrenome pax, p.dsrazao,
                            vp.nCambioComprado, vp.dDataCompraMoeda,
                            CASE when vi.NQUANTIDADE = 0 THEN 0 ELSE vi.ntotalnet / vi.nquantidade END ntotalnet
                    FROM	VendaMes vm 
                            JOIN vendapax vp ON vp.idvenda = vm.idvenda
                            JOIN VendaItens vi on vi.idvenda = vm.idvenda AND vi.idseqitens = vp.idseqitens
                            JOIN pessoas p on p.idpessoa = vi.idfornecedor
                    WHERE	vm.nsituacao <> 3 and (vm.idvenda = '{0}' OR 0 = '{0}') AND (vi.idMoeda = '{1}' OR 0 = '{1}')
                    ";
            query = string.Format(query, EscaparLiteral(idvenda), EscaparLiteral(idmoeda));
            return executaQuerySql(query, true);
        }
       

        /// <summary>
        /// Turns the search of the sales list into the clauses of FiltarListagemDeVendas' queries,
        /// through ObterPesquisasPorTipo: the passenger's name (passageiro), e-ticket (paxTrecho)
        /// and ticket (localizadorSabre) on VendaPax, the supplier's and the portal's locators on
        /// VendaItens (datasTrecho), the supplier's or the client's name on pessoas; a search by
        /// sale number ("numvenda") becomes retornoPadrao, the number itself ("0" when it is not
        /// one). dtContabil is left as given, and textoPesquisa comes back as the search trimmed it.
        /// </summary>
        private void filtroSQL(ref string passageiro, ref string paxTrecho, ref string datasTrecho, ref string localizadorSabre, ref string fornecedor, ref string cliente, ref string dtContabil, ref string retornoPadrao, string tipoFiltro, ref string textoPesquisa, int localizadorPortais)
        {
            ParametrosPesquisa pesquisa = new ParametrosPesquisa { tipoFiltro = tipoFiltro, textoPesquisa = textoPesquisa, localizadorPortais = localizadorPortais };
            string localizador = "";
            string localizadorPortal = "";
            // localizador and localizadorPortal exist only here. The caller sees them only through
            // their concatenation in datasTrecho.
            ObterPesquisasPorTipo(ref passageiro, ref paxTrecho, ref localizador, ref localizadorSabre, ref fornecedor, ref cliente, ref localizadorPortal, ref retornoPadrao, ref pesquisa);
            datasTrecho = localizador + localizadorPortal;
            // Copies the search text back out of pesquisa, because ObterPesquisasPorTipo may have
            // changed it there.
            textoPesquisa = pesquisa.textoPesquisa;
        }
    }
}
