/*
 * Builds the sales export for a period. It asks cVendasMes.BuscarVendasOnasys for the list of
 * sales, then takes each sale's id and loads four things: the header, the items, the passengers
 * and the card payments. The objects that load items, passengers and cards are each built with the
 * trasacao of a cVendasMes created for that sale. The rows come back as dynamic dictionaries, or a
 * DataTable for cards, and are copied into VendasEmissivo objects that carry the item, passenger
 * and payment lists. A sale whose lookup throws is logged and skipped, but an error while mapping
 * any sale logs and aborts the whole request.
 */
using API.Classes;
using API.Model;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Http;

namespace API.Controller
{
    public partial class VendasController : ApiController
    {

        /// <summary>
        /// POST endpoint behind Authorize. Localizador, DataEmissao and Cliente from the body
        /// select the sales, and Integrador chooses how item commissions are mapped. Returns one
        /// VendasEmissivo per header row of each sale that loaded.
        /// </summary>
        [Authorize]
        [HttpPost]
        [Route("VendasFRTporPeriodo/")]
        public List<VendasEmissivo> APIVendasFRT(Parametros parametro)
        {
            Seguranca.cVendasMes vendas = new Seguranca.cVendasMes();

            // Despite its name this holds parametro.Cliente. It is only used as the third argument
            // of the period search below.
            int idVenda = parametro.Cliente;

            // Updated at the start of each sale so the outer catch can say which sale was being
            // processed. It stays 0 when the failure happens before the first sale is reached.
            int IDVenda = 0;

            // ESSE METODO BUSCA AS VENDAS NO ONASYS NO PERIODO DETERMINADO
            List<Dictionary<string, dynamic>> VendasFRT = vendas.BuscarVendasOnasys(parametro.Localizador,
                parametro.DataEmissao, idVenda,true);
            // Accumulates the result across all sales. The period search above sits outside the
            // try, so its exceptions reach the caller without the error log below.
            List<VendasEmissivo> ListVenda = new List<VendasEmissivo>();

            try
            {
                // These four buffers are declared once and overwritten for each sale. When a
                // lookup fails the loop continues before reading them, so data left from the
                // previous sale is never mapped.
                List<Dictionary<string, dynamic>> objVendasFRT = new List<Dictionary<string, dynamic>>();
                List<Dictionary<string, dynamic>> objVendasItensFRT = new List<Dictionary<string, dynamic>>();
                List<Dictionary<string, dynamic>> objVendasPaxFRT = new List<Dictionary<string, dynamic>>();
                DataTable DVendasCartoesFRT = new DataTable();

                foreach (Dictionary<string, dynamic> item in VendasFRT)
                {
                    // item["idVenda"] is dynamic and is converted to int at runtime. A value that
                    // cannot convert throws and ends the request through the outer catch.
                    IDVenda = item["idVenda"];
                    // A fresh cVendasMes for each sale. The three loaders below are built with its
                    // trasacao, so each sale's queries share that object and one sale's failure
                    // can be cancelled on its own.
                    vendas = new Seguranca.cVendasMes();

                    Seguranca.cCartoesDaVenda Cartoes = new Seguranca.cCartoesDaVenda(vendas.trasacao);
                    Seguranca.cVendaItensEmissivo itens = new Seguranca.cVendaItensEmissivo(vendas.trasacao);
                    Seguranca.cVendaPax vendaPax = new Seguranca.cVendaPax(vendas.trasacao);
                    // Only the four lookups are guarded here. Exceptions from the mapping code
                    // further down go to the outer catch instead.
                    try
                    {
                        objVendasFRT = vendas.buscaCabecaVenda(item["idVenda"], false);

                        objVendasItensFRT = itens.getVendaItensAPI(item["idVenda"], false);

                        objVendasPaxFRT = vendaPax.listaPaxAPI(item["idVenda"], false);

                        // Cards come back as a DataTable rather than a list of dictionaries, so
                        // they are read by DataRow and column name below.
                        DVendasCartoesFRT = Cartoes.getDadosCartoesVenda(item["idVenda"],true);


                    }
                    catch (Exception erro)
                    {
                        // The sale is dropped from the result. cancelaTransacao is called on this
                        // sale's cVendasMes, and processing moves on to the next sale.
                        Seguranca.funcoes.GravarErro("Erro ao buscar os dados do item: " + erro.Message);
                        vendas.cancelaTransacao();
                        continue;
                    }


                    // These instances are only placeholders. Each one is replaced by a new object
                    // for every row in the loops below.
                    VendasEmissivo cabecavenda = new VendasEmissivo();
                    VendaItensEmissivo itensvenda = new VendaItensEmissivo();
                    VendaPax pax = new VendaPax();

                    CartoesDaVenda Cartoesdto = new CartoesDaVenda();

                    // Fresh lists for each sale. Every header row of this sale receives these same
                    // list references.
                    List<VendaItensEmissivo> ListVendaItens = new List<VendaItensEmissivo>();
                    List<VendaPax> ListPax = new List<VendaPax>();
                    List<CartoesDaVenda> ListCartoes = new List<CartoesDaVenda>();

                    if (objVendasPaxFRT.Count > 0)
                    {
                        foreach (Dictionary<string, dynamic> itenspax in objVendasPaxFRT)
                        {
                            // Keys are read exactly as written, mostly lowercase, with
                            // dsBilheteLocInicial in mixed case. A missing key or a value that
                            // won't convert to the property type throws at runtime and aborts the
                            // whole request.
                            pax = new VendaPax();

                            pax.idSeqItens = itenspax["idseqitens"];
                            pax.idSeqPax = itenspax["idseqpax"];
                            pax.dsNome = itenspax["dsnome"];
                            pax.dsSobrenome = itenspax["dssobrenome"];
                            pax.dsBilheteLocInicial = itenspax["dsBilheteLocInicial"];
                            ListPax.Add(pax);
                        }
                    }

                    if (DVendasCartoesFRT.Rows.Count > 0)
                    {
                        foreach (DataRow dr in DVendasCartoesFRT.Rows)
                        {
                            Cartoesdto = new CartoesDaVenda();
                            // Convert.ToInt32 and Convert.ToDecimal throw on DBNull, so columns
                            // read without the empty-string check must always hold a value.
                            Cartoesdto.idAgrupamentoPagamento = Convert.ToInt32(dr["idAgrupamentoPagamento"]);
                            // DBNull.ToString() is an empty string, so a null operator id becomes
                            // 0. For example, an empty IdOperadora gives 0 and "7" gives 7.
                            Cartoesdto.IdOperadora = !string.IsNullOrEmpty(dr["IdOperadora"].ToString()) ? Convert.ToInt32(dr["IdOperadora"]) : 0;
                            Cartoesdto.tpCategoria = dr["tpCategoria"].ToString();
                            Cartoesdto.nNumParcelas = Convert.ToInt32(dr["nNumParcelas"]);
                            Cartoesdto.nTaxaCC = Convert.ToDecimal(dr["nTaxaCC"]);
                            Cartoesdto.nTaxaAntecip = Convert.ToDecimal(dr["nTaxaAntecip"]);
                            Cartoesdto.nValorCartao = Convert.ToDecimal(dr["nValorCartao"]);
                            // The MO amounts are copies of the base card amounts. No exchange rate
                            // is applied here, even though nCambio is read below.
                            Cartoesdto.nValorCartaoMO = Cartoesdto.nValorCartao;
                            Cartoesdto.nValorLiquido = Convert.ToDecimal(dr["nValorLiquido"]);
                            Cartoesdto.nValorLiquidoMO = Cartoesdto.nValorLiquido;
                            Cartoesdto.dsTipo = dr["dsTipo"].ToString();
                            // A null or empty date becomes 0001-01-01, the same as
                            // DateTime.MinValue, instead of throwing.
                            Cartoesdto.dDataEmissao = !string.IsNullOrEmpty(dr["dDataEmissao"].ToString()) ? Convert.ToDateTime(dr["dDataEmissao"]) : Convert.ToDateTime("0001-01-01");
                            Cartoesdto.dPrimeiroVcto = !string.IsNullOrEmpty(dr["dPrimeiroVcto"].ToString()) ? Convert.ToDateTime(dr["dPrimeiroVcto"]) : Convert.ToDateTime("0001-01-01");
                            Cartoesdto.nNumeroCartao = dr["nNumeroCartao"].ToString();
                            Cartoesdto.dsAutorizacao = dr["dsAutorizacao"].ToString();
                            Cartoesdto.idMoeda = Convert.ToInt32(dr["idMoeda"]);
                            Cartoesdto.nCambio = Convert.ToDecimal(dr["nCambio"]);
                            Cartoesdto.tpConta = Convert.ToInt32(dr["tpConta"]);
                            Cartoesdto.dsnome = dr["dsnome"].ToString();
                            Cartoesdto.nDiaVencimentoCC = Convert.ToInt32(dr["nDiaVencimentoCC"]);
                            Cartoesdto.localizador = dr["localizador"].ToString();
                            // juros is read as an integer with 0 as the default. A fractional
                            // value in the column is rounded by Convert.ToInt32.
                            Cartoesdto.juros = !string.IsNullOrEmpty(dr["juros"].ToString()) ? Convert.ToInt32(dr["juros"]) : 0;

                            ListCartoes.Add(Cartoesdto);
                        }
                    }


                    if (objVendasItensFRT.Count > 0)
                    {

                        foreach (Dictionary<string, dynamic> item2 in objVendasItensFRT)
                        {

                            // Item keys are uppercase. Every assignment from item2 is resolved at
                            // runtime, so a column missing from getVendaItensAPI's rows throws
                            // KeyNotFoundException.
                            itensvenda = new VendaItensEmissivo();
                            itensvenda.IDITEM = item2["IDITEM"];
                            itensvenda.IDVENDA = item2["IDVENDA"];
                            itensvenda.IDSEQITENS = item2["IDSEQITENS"];
                            itensvenda.DSLOCALIZADORHOTEL = item2["DSLOCALIZADORHOTEL"];
                            itensvenda.DDATAEMISSAOITEM = item2["DDATAEMISSAOITEM"];
                            itensvenda.DVENCIMENTOFORNECEDOR = item2["DVENCIMENTOFORNECEDOR"];
                            itensvenda.IDSERVICO = item2["IDSERVICO"];
                            itensvenda.IDFORNECEDOR = item2["IDFORNECEDOR"];
                            itensvenda.IDPRESTADOR = item2["IDPRESTADOR"];
                            itensvenda.DSNOMEPRESTADOR = item2["DSNOMEPRESTADOR"];
                            itensvenda.DSDESTINOHOTEL = item2["DSDESTINOHOTEL"];
                            itensvenda.DSCIDADEPRESTADOR = item2["DSCIDADEPRESTADOR"];
                            itensvenda.DDATAIN = item2["DDATAIN"];
                            itensvenda.DDATAOUT = item2["DDATAOUT"];
                            itensvenda.DSTIPOAPARTAMENTO = item2["DSTIPOAPARTAMENTO"];
                            itensvenda.DSDESCRICAO1 = item2["DSDESCRICAO1"];
                            itensvenda.DSDESTINOS = item2["DSDESTINOS"];
                            itensvenda.DSORIGEM = item2["DSORIGEM"];
                            itensvenda.NNOITES = item2["NNOITES"];
                            itensvenda.DSREGIME = item2["DSREGIME"];
                            itensvenda.NADT = item2["NADT"];
                            itensvenda.NCHD = item2["NCHD"];
                            itensvenda.NPAX = item2["NPAX"];
                            itensvenda.NQUANTIDADE = item2["NQUANTIDADE"];

                            itensvenda.DSTAXABRL = item2["DSTAXABRL"];
                            itensvenda.IDMOEDA = item2["IDMOEDA"];
                            itensvenda.NADICLUCRO = item2["NADICLUCRO"];
                            itensvenda.NADICLUCROMO = item2["NADICLUCROMO"];
                            // Math.Round picks its overload at runtime from the stored type and
                            // uses midpoint-to-even rounding. For example, 123.456 becomes 123.46.
                            // NPEROVER below divides by this rounded value.
                            itensvenda.NTARIFA = Math.Round(item2["NTARIFA"], 2);
                            itensvenda.NTARIFAMO = item2["NTARIFAMO"];                       
                            itensvenda.NTARIFANET = item2["NTARIFANET"];
                            itensvenda.NTARIFANETMO = item2["NTARIFANETMO"];
                            itensvenda.NTAXAEMBARQUE = item2["NTAXAEMBARQUE"];
                            itensvenda.NTAXAEMBARQUEMO = item2["NTAXAEMBARQUEMO"];
                            // Ordinal, case-sensitive substring test. An Integrador of
                            // "Onasys-XYZ" takes this branch and "onasys" does not. A null
                            // Integrador throws, and that is caught by the outer catch.
                            if (parametro.Integrador.Contains("Onasys"))
                            {
                                // In the Onasys branch the repasse columns fill the over, normal
                                // and company commission fields. The repasse fields themselves are
                                // then set to zero.
                                itensvenda.NCOMISSAOOVER = item2["NCOMISSAOOVERREPASSE"];
                                itensvenda.NCOMISSAOOVERMO = item2["NCOMISSAOOVERREPASSEMO"];
                                itensvenda.NPERCOMISSAO = item2["NPERCOMISSAOREPASSE"];
                                itensvenda.NCOMISSAONORMAL = item2["NCOMISSAONORMALREPASSE"];
                                itensvenda.NCOMISSAONORMALMO = item2["NCOMISSAONORMALREPASSEMO"];
                                itensvenda.NCOMISSAOEMPRESA = item2["NCOMISSAOREPASSE"];
                                itensvenda.NCOMISSAOEMPRESAMO = item2["NCOMISSAOREPASSEMO"];
                                itensvenda.NPERCOMISSAOREPASSE = 0;
                                itensvenda.NCOMISSAONORMALREPASSE = 0;
                                itensvenda.NCOMISSAONORMALREPASSEMO = 0;
                                itensvenda.NCOMISSAOREPASSE = 0;
                                itensvenda.NCOMISSAOREPASSEMO = 0;
                                // These replace the over values set at the top of this branch. For
                                // Onasys the over commission sent is the discount amount, and
                                // NVALORDESCONTO and NVALORDESCONTOMO are not filled.
                                itensvenda.NCOMISSAOOVERMO = item2["NVALORDESCONTOMO"];
                                itensvenda.NCOMISSAOOVER = item2["NVALORDESCONTO"];
                                // Over percentage of the rounded tariff, kept to 4 decimals. For
                                // example, a discount of 15 on a tariff of 200 gives 15 * 100 /
                                // 200 = 7.5. A zero tariff yields 0 instead of dividing by zero.
                                itensvenda.NPEROVER = itensvenda.NTARIFA != 0 ? Math.Round(itensvenda.NCOMISSAOOVER * 100 / itensvenda.NTARIFA,4) : 0;
                            }
                            else
                            {
                                // Non-Onasys integrators get every commission, repasse and
                                // discount column copied as stored. NPEROVER is left at its
                                // default in this branch.
                                itensvenda.NCOMISSAOOVER = item2["NCOMISSAOOVER"];
                                itensvenda.NCOMISSAOOVERMO = item2["NCOMISSAOOVERMO"];
                                itensvenda.NPERCOMISSAO = item2["NPERCOMISSAO"];
                                itensvenda.NCOMISSAONORMAL = item2["NCOMISSAONORMAL"];
                                itensvenda.NCOMISSAONORMALMO = item2["NCOMISSAONORMALMO"];
                                itensvenda.NPERCOMISSAOREPASSE = item2["NPERCOMISSAOREPASSE"];
                                itensvenda.NCOMISSAONORMALREPASSE = item2["NCOMISSAONORMALREPASSE"];
                                itensvenda.NCOMISSAONORMALREPASSEMO = item2["NCOMISSAONORMALREPASSEMO"];
                                itensvenda.NCOMISSAOREPASSE = item2["NCOMISSAOREPASSE"];
                                itensvenda.NCOMISSAOREPASSEMO = item2["NCOMISSAOREPASSEMO"];
                                itensvenda.NCOMISSAOEMPRESA = item2["NCOMISSAOEMPRESA"];
                                itensvenda.NCOMISSAOEMPRESAMO = item2["NCOMISSAOEMPRESAMO"];
                                itensvenda.NVALORDESCONTOMO = item2["NVALORDESCONTOMO"];
                                itensvenda.NVALORDESCONTO = item2["NVALORDESCONTO"];
                            }
                            // From here on, fields are copied the same way for both integrator
                            // branches.
                            itensvenda.NBASECOMISSAO = item2["NBASECOMISSAO"];
                            itensvenda.NBASECOMISSAOMO = item2["NBASECOMISSAOMO"];
                            itensvenda.NBASEREPASSE = item2["NBASEREPASSE"];
                            itensvenda.NBASEREPASSEMO = item2["NBASEREPASSEMO"];
                            itensvenda.NTOTALNET = item2["NTOTALNET"];
                            itensvenda.NTOTALNETMO = item2["NTOTALNETMO"];
                            itensvenda.NCOMISSAOREMARCREPASSE = item2["NCOMISSAOREMARCREPASSE"];
                            itensvenda.NCOMISSAOREMARCREPASSEMO = item2["NCOMISSAOREMARCREPASSEMO"];
                            itensvenda.NADICBONUS = item2["NADICBONUS"];
                            itensvenda.NADICBONUSMO = item2["NADICBONUSMO"];
                            itensvenda.NRAV = item2["NRAV"];
                            itensvenda.NRAVMO = item2["NRAVMO"];
                            itensvenda.NLUCROVENDA = item2["NLUCROVENDA"];
                            itensvenda.NLUCROVENDAMO = item2["NLUCROVENDAMO"];
                            itensvenda.NFORMAPAGAMENTO = item2["NFORMAPAGAMENTO"];
                            itensvenda.NFORMALANCAMENTO = item2["NFORMALANCAMENTO"];
                            itensvenda.NTOTALITEM = item2["NTOTALITEM"];
                            itensvenda.NTOTALITEMMO = item2["NTOTALITEMMO"];
                            itensvenda.NCAMBIOCLIENTE = item2["NCAMBIOCLIENTE"];
                            itensvenda.NCAMBIOFORNECEDOR = item2["NCAMBIOFORNECEDOR"];
                            itensvenda.NPERIRRF = item2["NPERIRRF"];
                            itensvenda.NVALORIRRF = item2["NVALORIRRF"];
                            itensvenda.NVALORIRRFMO = item2["NVALORIRRFMO"];
                            itensvenda.NADICEXTRASMO = item2["NADICEXTRASMO"];
                            itensvenda.NADICEXTRAS = item2["NADICEXTRAS"];
                            itensvenda.NADICEXTRASLUCROMO = item2["NADICEXTRASLUCROMO"];
                            itensvenda.NADICEXTRASLUCRO = item2["NADICEXTRASLUCRO"];
                            itensvenda.NOUTRASTAXAS = item2["NOUTRASTAXAS"];
                            itensvenda.NOUTRASTAXASCOB = item2["NOUTRASTAXASCOB"];
                            itensvenda.NOUTRASTAXASMO = item2["NOUTRASTAXASMO"];
                            itensvenda.NSEGUROS = item2["NSEGUROS"];
                            itensvenda.NSEGUROSMO = item2["NSEGUROSMO"];
                            itensvenda.NPAGOOUTROSMO = item2["NPAGOOUTROSMO"];
                            itensvenda.NPAGOOUTROS = item2["NPAGOOUTROS"];
                            itensvenda.NETCLIENTEMO = item2["NETCLIENTEMO"];
                            itensvenda.NETCLIENTE = item2["NETCLIENTE"];
                            itensvenda.IDMOEDACOB = item2["IDMOEDACOB"];
                            itensvenda.NTARIFACOB = item2["NTARIFACOB"];
                            itensvenda.NTARIFANETCOB = item2["NTARIFANETCOB"];
                            itensvenda.NTAXADUCOB = item2["NTAXADUCOB"];
                            itensvenda.NTAXAEMBARQUECOB = item2["NTAXAEMBARQUECOB"];
                            itensvenda.NSEGUROSCOB = item2["NSEGUROSCOB"];
                            itensvenda.NOUTRASTAXASCOB = item2["NOUTRASTAXASCOB"];
                            itensvenda.NCOMISSAOOVERCOB = item2["NCOMISSAOOVERCOB"];
                            itensvenda.NCOMISSAONORMALCOB = item2["NCOMISSAONORMALCOB"];
                            itensvenda.NTAXACCCFCOB = item2["NTAXACCCFCOB"];
                            // Assigned again after the branch. For Onasys this replaces the
                            // repasse value set above, so NCOMISSAOEMPRESA always ends as this
                            // column, while NCOMISSAOEMPRESAMO keeps the branch's value.
                            itensvenda.NCOMISSAOEMPRESA = item2["NCOMISSAOEMPRESA"];
                            itensvenda.NTOTALNETCOB = item2["NTOTALNETCOB"];

                            // The importer id falls back to "ONA" followed by the sale id. For
                            // example, an empty value with IDVENDA 4512 gives "ONA4512".
                            // string.IsNullOrEmpty on a dynamic value needs a string or null, so
                            // any other type throws.
                            itensvenda.NIMPORTADORVENDA = string.IsNullOrEmpty(item2["NIMPORTADORVENDA"]) ? $"ONA{item2["IDVENDA"]}" : item2["NIMPORTADORVENDA"];
                            // The purchase order is either the same "ONA" fallback or the importer
                            // id and sale id joined by " / ". For example, importer "ABC" with
                            // sale 4512 gives "ABC / 4512".
                            itensvenda.DSORDEMCOMPRA = string.IsNullOrEmpty(item2["NIMPORTADORVENDA"]) ? $"ONA{item2["IDVENDA"]}" : $"{item2["NIMPORTADORVENDA"]} / {item2["IDVENDA"]}";

                            ListVendaItens.Add(itensvenda);
                        }
                    }

                    // One VendasEmissivo is produced for each header row. If buscaCabecaVenda
                    // returns none, the sale's items, passengers and cards are not returned at
                    // all.
                    foreach (Dictionary<string, dynamic> VendaEmissivo in objVendasFRT)
                    {
                        cabecavenda = new VendasEmissivo();

                        cabecavenda.idVenda = VendaEmissivo["idVenda"];
                        // The date must arrive as a string or null for IsNullOrEmpty to bind. An
                        // empty value becomes DateTime.MinValue, and a non-empty value is parsed
                        // by Convert.ToDateTime.
                        cabecavenda.dDataEmissao = !string.IsNullOrEmpty(VendaEmissivo["dDataEmissao"]) ? Convert.ToDateTime(VendaEmissivo["dDataEmissao"]) : Convert.ToDateTime("0001-01-01");
                        cabecavenda.dDataContabil = !string.IsNullOrEmpty(VendaEmissivo["dDataContabil"]) ? Convert.ToDateTime(VendaEmissivo["dDataContabil"]) : Convert.ToDateTime("0001-01-01");
                        cabecavenda.dsObservacoes1 = VendaEmissivo["dsObservacoes1"];
                        cabecavenda.dsObservacoes2 = VendaEmissivo["dsObservacoes2"];
                        cabecavenda.dsObservacoes3 = VendaEmissivo["dsObservacoes3"];
                        cabecavenda.nSituacao = VendaEmissivo["nSituacao"];
                        cabecavenda.nTotaldaVenda = VendaEmissivo["nTotaldaVenda"];
                        cabecavenda.nPagoDinheiro = VendaEmissivo["nPagoDinheiro"];
                        cabecavenda.nPagoCreditoLoja = VendaEmissivo["nPagoCreditoLoja"];
                        cabecavenda.nPagoCartaoLoja = VendaEmissivo["nPagoCartaoLoja"];
                        cabecavenda.nparcelasCredLoja = VendaEmissivo["nparcelasCredLoja"];
                        cabecavenda.nPerAntecVenda = VendaEmissivo["nPerAntecVenda"];
                        cabecavenda.idEmissor = VendaEmissivo["idEmissor"];
                        cabecavenda.idCliente = VendaEmissivo["idCliente"];
                        cabecavenda.idAgente = VendaEmissivo["idAgente"];
                        cabecavenda.dsEmailSolicitante = VendaEmissivo["dsEmailSolicitante"];
                        cabecavenda.dsSolicitante = VendaEmissivo["dsSolicitante"];
                        cabecavenda.idPromotor = VendaEmissivo["idPromotor"];
                        cabecavenda.idEmpresa = VendaEmissivo["idEmpresa"];
                        cabecavenda.idfinanceira = VendaEmissivo["idfinanceira"];
                        cabecavenda.dsObsCredito = VendaEmissivo["dsObsCredito"];
                        cabecavenda.idCentroCusto = VendaEmissivo["idCentroCusto"];
                        cabecavenda.dsAutorizouPrejuizo = VendaEmissivo["dsAutorizouPrejuizo"];
                        cabecavenda.dsIncluiu = VendaEmissivo["dsIncluiu"];
                        cabecavenda.dsAlterou = VendaEmissivo["dsAlterou"];
                        cabecavenda.dsLiberouCredito = VendaEmissivo["dsLiberouCredito"];
                        cabecavenda.dVencimentoRepasse = VendaEmissivo["dVencimentoRepasse"];
                        cabecavenda.dVencimentoUnico = VendaEmissivo["dVencimentoUnico"];
                        cabecavenda.nDiaVencimento = VendaEmissivo["nDiaVencimento"];
                        cabecavenda.idbanco = VendaEmissivo["idbanco"];
                        cabecavenda.nCambio = VendaEmissivo["nCambio"];
                        cabecavenda.idMoeda = VendaEmissivo["idMoeda"];
                        cabecavenda.dDataConferenciaFP = VendaEmissivo["dDataConferenciaFP"];
                        cabecavenda.dsUsuarioConferioFP = VendaEmissivo["dsUsuarioConferioFP"];
                        cabecavenda.idComercial = VendaEmissivo["idComercial"];
                        // The source key here is lowercase, unlike the property name.
                        cabecavenda.nSituacaoProcessada = VendaEmissivo["nsituacaoprocessada"];
                        cabecavenda.IdPacote = VendaEmissivo["IdPacote"];
                        cabecavenda.nPerDesconto = VendaEmissivo["nPerDesconto"];
                        cabecavenda.vlValorPacote = VendaEmissivo["vlValorPacote"];
                        cabecavenda.dsOpcaoPacote = VendaEmissivo["dsOpcaoPacote"];
                        cabecavenda.idOcupacaoPacote = VendaEmissivo["idOcupacaoPacote"];
                        cabecavenda.idTipoQuartoPacote = VendaEmissivo["idTipoQuartoPacote"];
                        cabecavenda.idTipoQuartoPacote = VendaEmissivo["idTipoQuartoPacote"];
                        cabecavenda.idMoedaPacote = VendaEmissivo["idMoedapacote"];
                        // The header takes the importer id of the first item, which already holds
                        // the "ONA" fallback when empty. With no items it builds "ONA" plus the
                        // header's idVenda, so the format matches either way.
                        cabecavenda.nImportadorVenda = ListVendaItens.Any() ? ListVendaItens[0].NIMPORTADORVENDA : $"ONA{cabecavenda.idVenda}";

                        // The lists are assigned by reference, not copied. All headers of a sale
                        // share them, and changing one header's list changes the others'.
                        cabecavenda.ItensVenda = ListVendaItens;
                        cabecavenda.Pax = ListPax;
                        cabecavenda.Pagamentos = ListCartoes;
                        ListVenda.Add(cabecavenda);
                    }
                }

                // Holds only sales whose lookups succeeded. It is empty when the period search
                // returns no sales or every sale was skipped.
                return ListVenda;
            }
            catch (Exception erro)
            {
                // Any mapping error discards every sale built so far. The log and the new
                // exception carry the sale id reached and the original message, but the original
                // exception is not attached as inner.
                Seguranca.funcoes.GravarErro($"Erro ao adicionar venda: {IDVenda} - Erro: {erro.Message}");
                throw new Exception($"Erro ao adicionar venda: {IDVenda} - Erro: {erro.Message}");
            }
        }

    }
}
