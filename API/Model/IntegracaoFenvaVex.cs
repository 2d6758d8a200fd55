using API.util;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using static API.Model.IntegracaoFenvaVex;

namespace API.Model
{
    public static partial class IntegracaoFenvaVex
    {      
        /// <summary>
        /// Saves one imported booking as a sale with its hotel, flight and service items,
        /// travellers and payments, all on the single transaction owned by vendasMes. Every step is
        /// wrapped in its own try block; on failure it cancels that transaction and reports through
        /// Utils.OnException with a message prefix naming the step. idVendas is set to the sale
        /// number before any step runs, so the caller receives it even when a later step fails. The
        /// transaction is closed only at the end of the method.
        /// </summary>
        private static void salvarVendaReceptivo(ReservaFenvaVex reserva, VendasEmissivo venda,              
            List<Pagamentos> Pagamentos,
            List<VendaItensEmissivo> listaDeHoteis, List<VendaPax> ListaDePaxsHoteis,
            List<VendaItensEmissivo> ListaDeAereos, List<VendaPax> ListaDePaxsAereo,
            List<VendaItensEmissivo> ListaDeServicos, List<VendaPax> ListaDePaxsServicos,
            ParametrosManuais param, ref string idVendas, int operadora)
        {
            // vendasMes opens the transaction; every other helper below is built from
            // vendasMes.trasacao so that all inserts and updates commit or cancel together.
            cVendasEmissivo vendasMes = new cVendasEmissivo();
            // This one instance writes hotel and service rows through addCampo and Insert, and
            // flight rows through its typed properties and InsertObj. The flight step swaps it for
            // a new instance after each flight, so the service step and the traveller lookups
            // after it work on whichever instance the flight step left, or the original one when
            // there are no flights.
            cVendaItensReceptivo vendaItensMes = new cVendaItensReceptivo(vendasMes.trasacao);
            // Needed only for the duplicate-booking check that runs before a new header is
            // inserted; no item row is written through it.
            cVendaItensEmissivo vendaItensMesEmissivo = new cVendaItensEmissivo(vendasMes.trasacao);
            // Shared by the hotel, flight and service traveller links. The hotel and service loops
            // clear it with AllClean after each insert, while the flight loop replaces it with a
            // new instance per traveller.
            cVendaPax vendaPax = new cVendaPax(vendasMes.trasacao);
            // Receives one payment row per entry of Pagamentos. It is replaced after each insert,
            // so a grouping or operator field added for one payment is not inserted with the next.
            cCartoesDaVenda cc = new cCartoesDaVenda(vendasMes.trasacao);
            cPessoas pessoa = new cPessoas(vendasMes.trasacao);
            // A positive param.Venda means the booking is added to an existing sale; otherwise a
            // new sale number is drawn from the sequence inside this same transaction.
            int idVenda = param.Venda > 0 ? param.Venda : cSequenciaControle.gerarSeqVenda(vendasMes.trasacao, vendasMes.idUsuario);
            // Starting unit value; both branches below overwrite it with venda.idEmpresa before
            // any item is written.
            int idUnidade = 7;

            // Header step: when it succeeds, idVenda names a sale row that every later item,
            // traveller and receivable refers to. When it fails, the catch below cancels the
            // shared transaction and reports under the "#Inserir Venda" prefix.
            try
            {
                // Assigned inside the try, before any step that can fail, so the ref output is
                // already set when a later step reports an error.
                idVendas = idVenda.ToString();                
                vendasMes.camposClean();

                // Zero means a new sale: every header field is copied from the prepared venda.
                // Otherwise only status, company, issuer and store credit are refreshed on the
                // existing sale.
                if (param.Venda == 0)
                {               
                        // The drawn or given sale number becomes the row's key; nSistema takes the
                        // fixed value 1 on every sale this branch creates.
                        vendasMes.idVenda = idVenda;
                        vendasMes.nSistema = 1;
                        // MontarVenda sets nSituacao to 1, so a new imported sale starts with that
                        // situation; the existing-sale branch writes the same value over the
                        // stored one.
                        vendasMes.nSituacao = venda.nSituacao;
                        // The header keeps the booking's numeric Id, while NovoItem stores the
                        // same Id as text on each item. VerificarSeReservaFoiImportada looks for
                        // that text on items of sales that are not cancelled.
                        vendasMes.NIMPORTADORVENDA = venda.NIMPORTADORVENDA;
                        // MontarVenda sets both the emission and the accounting date to the
                        // machine's current date without time. NovoItem copies the emission date
                        // onto every item as DDATAEMISSAOITEM, and the hotel, flight and service
                        // rows also use it as the reservation date.
                        vendasMes.dDataEmissao = venda.dDataEmissao;
                        vendasMes.dDataContabil = venda.dDataContabil;
                        vendasMes.nPerAntecVenda = venda.nPerAntecVenda;
                        // MontarVenda fixes the user at 1 for every import, whoever made the
                        // request.
                        vendasMes.idUsuario = venda.idUsuario;
                        // The client is the agency's CodigoERP, or 0 when the booking has no
                        // agency. ImportarReserva passes the same value as operadora.
                        vendasMes.idCliente = venda.idCliente;
                        vendasMes.idEmissor = venda.idEmissor;
                        // The requester is the agent's name and surname joined by a space, or
                        // empty text when the booking carries no agent.
                        vendasMes.dsSolicitante = venda.dsSolicitante;
                        vendasMes.dsObservacoes1 = venda.dsObservacoes1;
                        // The commercial id is the agency's ComercialId, and 0 when either the
                        // agency or that value is missing.
                        vendasMes.idComercial = venda.idComercial;
                        // The chained assignment also sets idUnidade, which every item row below
                        // uses as its unit.
                        vendasMes.idEmpresa = idUnidade = venda.idEmpresa;
                        // dsIncluiu holds the import's local date and time in dd/MM/yy HH:mm:ss
                        // form, followed by the text " IMP. PORTAL", the same suffix on every sale
                        // imported here.
                        vendasMes.dsIncluiu = venda.dsIncluiu;
                        vendasMes.dsSolicitante = venda.dsSolicitante;
                        // Store credit is the amount GerarPagamento returned through its ref
                        // argument in ImportarReserva, which ImportarReserva copied onto venda
                        // before this call.
                        vendasMes.nPagoCreditoLoja = venda.nPagoCreditoLoja;
                        // GetValueOrDefault turns a missing due date into DateTime's default value
                        // instead of an empty nullable; MontarVenda itself sets neither of these
                        // two dates.
                        vendasMes.dVencimentoUnico = venda.dVencimentoUnico.GetValueOrDefault();
                        vendasMes.dVencimentoRepasse = venda.dVencimentoRepasse.GetValueOrDefault();
                        // This runs after line 51, so the stored dsObservacoes1 ends up holding
                        // the requester, not venda.dsObservacoes1.
                        vendasMes.dsObservacoes1 = venda.dsSolicitante;
                        // IniciarImportacao resets contratoVenda, _pagamentoId and statusContrato
                        // to 0, 0 and empty text at the start of each import, so no contract value
                        // from an earlier import run by this static class carries into this
                        // header.
                        vendasMes.contrato = contratoVenda;//Implementação Contrato
                        vendasMes.pagamentoId = _pagamentoId;
                        vendasMes.statusContrato = statusContrato;
                        // The language id is the fixed value 3 on every sale this branch creates.
                        vendasMes.idIdioma = 3;
                        // These extra header fields are filled only when Servidor equals "MMC"; on
                        // every other server they keep whatever camposClean left.
                        if(Servidor == "MMC")//campos Novos
                        {
                            // nomePaxPrincipal is the name and surname of the booking person with
                            // the lowest Sequencia, or empty text when the booking lists nobody.
                            vendasMes.dsNomePax = nomePaxPrincipal;
                            // EmailConsultor is the consultant's e-mail, or empty text when the
                            // booking has no consultant.
                            vendasMes.dsemail = EmailConsultor;
                            // The tourism type takes the fixed value 6 on this server's new sales.
                            vendasMes.idTipoTurismo = 6;
                        }
                    // This tests the text of IdPacote, not its value, so the else-if branch runs
                    // only when that text is empty.
                    if (!string.IsNullOrEmpty(venda.IdPacote.ToString()))
                        {
                            vendasMes.IdPacote = venda.IdPacote;
                        }
                        else if (reserva.PacoteReservas.Count > 0)
                        {
                            // dsObservacoes2 records the internal reference of the first package
                            // only, even when the booking holds several packages.
                            vendasMes.dsObservacoes2 = reserva.PacoteReservas[0].Pacote.ReferenciaInterna;
                        }
                        // dsObservacoes3 is the first hotel's name, or empty text for a booking
                        // without hotels. NovoServico puts the same name into DSDESTINOHOTEL of
                        // every service item.
                        vendasMes.dsObservacoes3 = NomeHotelTransfer;
                        // When VerificarSeReservaFoiImportada returns false, the booking is
                        // reported as already imported, with PaymentRequired as the status code.
                        if (!VerificarSeReservaFoiImportada(vendasMes, vendaItensMesEmissivo, reserva.Id))
                        {
                            // The check runs after the header fields are set but before InsertObj.
                            // A booking already held by a sale that is not cancelled therefore
                            // reaches this report before any header row is written for it.
                            Utils.OnException(reserva, "#Reserva Importada.", HttpStatusCode.PaymentRequired, true);
                        }
                        // The header is inserted first because each item, traveller and receivable
                        // below refers to this idVenda and reloads the row by it.
                        vendasMes.InsertObj();
                        vendasMes.camposClean();
                        // After the insert, nsituacaoprocessada is written in a separate update
                        // filtered by the sale number.
                        vendasMes.addWhere("idvenda", idVendas);
                        // Only the column name is given here, with no value. The existing-sale
                        // branch ends with the same filtered update, so both paths finish the
                        // header the same way.
                        vendasMes.addCampo("nsituacaoprocessada");
                        vendasMes.Update();        
                }
                else
                {
                    // An existing sale is loaded by its number before anything is changed, so its
                    // stored situation can be checked and its other header fields kept.
                    vendasMes.addWhere("idvenda", idVenda);
                    vendasMes.CarregarObj();     
                    // A sale with nSituacao 3 is rejected with "Venda cancelada", so nothing is
                    // added to it; the catch block then cancels the transaction.
                    if (vendasMes.nSituacao == 3)
                    {
                        throw new Exception("Venda cancelada! OS:" + vendasMes.idVenda);
                    }               
                    // Once the sale is known not to be cancelled, only four fields take the
                    // import's values. The client, dates, requester and notes of the existing sale
                    // stay as stored.
                    vendasMes.nSituacao = venda.nSituacao;
                    // The chained assignment makes items added to an existing sale carry the unit
                    // passed in param.Unidade, through venda.idEmpresa, rather than the unit
                    // stored on that sale.
                    vendasMes.idEmpresa = idUnidade = venda.idEmpresa;
                    vendasMes.idEmissor = venda.idEmissor;
                    vendasMes.nPagoCreditoLoja = venda.nPagoCreditoLoja;
                    // UpdateObj writes the loaded object back with the four new values before the
                    // separate nsituacaoprocessada update runs.
                    vendasMes.UpdateObj();

                    // AllClean is used here, rather than camposClean, so the where filter from the
                    // load at line 91 does not carry over into this update.
                    vendasMes.AllClean();
                    vendasMes.addWhere("idvenda", idVendas);
                    vendasMes.addCampo("nsituacaoprocessada");
                    vendasMes.Update();
                }

            }
            catch (Exception erroVendasMes)
            {
                // The whole shared transaction is cancelled, not only the header work, because
                // every helper object above was built on it.
                vendasMes.cancelaTransacao();
                // The exception's own text follows the step prefix. A cancelled sale, for example,
                // is reported as "#Inserir Venda - Venda cancelada! OS:" followed by the sale
                // number.
                Utils.OnException(reserva, "#Inserir Venda - " + erroVendasMes.Message, HttpStatusCode.BadRequest, true);
            }

            // Hoteis
            try
            {
                // Hotel rows are built field by field with addCampo and written with Insert;
                // AllClean after the insert keeps one hotel's fields from carrying into the next.
                foreach (VendaItensEmissivo itensHotel in listaDeHoteis)
                {

                    // Each hotel row is keyed by sale number and item sequence. The row must exist
                    // before its travellers, because the traveller links look it up by that same
                    // pair.
                    vendaItensMes.addCampo("IDVENDA", idVenda);
                    // idEmissorItem is the issuer from param.Emissor, stored by IniciarImportacao,
                    // and it is written on every item row of the sale.
                    vendaItensMes.addCampo("idEmissorItem", idEmissorItem);
                    // idUnidade here is param.Unidade carried through venda.idEmpresa, already
                    // assigned by whichever header branch ran.
                    vendaItensMes.addCampo("idUnidade", idUnidade);
                    // Sequences run hotels first, then flights, insurance, offline products and
                    // services, counting on from the existing sale's sequence when one was given.
                    // For a new sale with two hotels, one flight and one service they are 1, 2, 3
                    // and 4.
                    vendaItensMes.addCampo("IDSEQITENS", itensHotel.IDSEQITENS);
                    // A hotel's locator is its rooms' own locators joined by spaces, and a room
                    // without one takes the hotel's CodigoFornecedor. Rooms "A1" and none, with
                    // supplier code "H9", give "A1 H9".
                    vendaItensMes.addCampo("DSLOCALIZADORHOTEL", itensHotel.DSLOCALIZADORHOTEL);
                    vendaItensMes.addCampo("DDATAEMISSAOITEM", itensHotel.DDATAEMISSAOITEM);
                    vendaItensMes.addCampo("DDATARESERVA", itensHotel.DDATAEMISSAOITEM);
                    // A hotel's supplier falls due on its check-in date, unlike flights and
                    // insurance, which fall due on the emission date.
                    vendaItensMes.addCampo("DVENCIMENTOFORNECEDOR", itensHotel.DVENCIMENTOFORNECEDOR);
                    vendaItensMes.addCampo("IDSERVICO", itensHotel.IDSERVICO);
                    // Supplier and provider both hold the hotel's ERPId, or 0 when the Portal
                    // sends none.
                    vendaItensMes.addCampo("IDFORNECEDOR", itensHotel.IDFORNECEDOR);
                    vendaItensMes.addCampo("IDPRESTADOR", itensHotel.IDPRESTADOR);
                    vendaItensMes.addCampo("DSNOMEPRESTADOR", itensHotel.DSNOMEPRESTADOR);
                    // The destination and the city both hold the name of the hotel's city, or
                    // empty text when the hotel has no city.
                    vendaItensMes.addCampo("DSDESTINOHOTEL", itensHotel.DSDESTINOHOTEL);
                    vendaItensMes.addCampo("DSCIDADEPRESTADOR", itensHotel.DSCIDADEPRESTADOR);
                    vendaItensMes.addCampo("DDATAIN", itensHotel.DDATAIN);
                    vendaItensMes.addCampo("DDATAOUT", itensHotel.DDATAOUT);
                    // The presentation date repeats the check-in date.
                    vendaItensMes.addCampo("DATAAPRESENTACAO", itensHotel.DDATAIN);
                    // Room descriptions are joined with " / " in room order, so two rooms give
                    // "Standard / Luxo".
                    vendaItensMes.addCampo("DSTIPOAPARTAMENTO", itensHotel.DSTIPOAPARTAMENTO);
                    // NNOITES is added twice; the second call carries the item's own night count.
                    vendaItensMes.addCampo("NNOITES", 1);
                    // The night count is the number of whole calendar days between the check-in
                    // and check-out dates, ignoring their times. A check-in on the 10th and a
                    // check-out on the 13th give 3.
                    vendaItensMes.addCampo("NNOITES", itensHotel.NNOITES);
                    // Meal plans are de-duplicated before they are joined, so two rooms on the
                    // same plan show it only once.
                    vendaItensMes.addCampo("DSREGIME", itensHotel.DSREGIME);
                    vendaItensMes.addCampo("NADT", itensHotel.NADT);
                    vendaItensMes.addCampo("NCHD", itensHotel.NCHD);
                    // Counts are summed over the rooms. A room of 2 adults and a room of 1 adult
                    // with 2 children give NADT 3, NCHD 2 and NPAX 5.
                    vendaItensMes.addCampo("NPAX", itensHotel.NPAX);
                    // NovoItem sets quantity 1 on every item, whatever the number of rooms or
                    // travellers.
                    vendaItensMes.addCampo("NQUANTIDADE", itensHotel.NQUANTIDADE);
                    vendaItensMes.addCampo("DSTAXABRL", itensHotel.DSTAXABRL);
                    // NovoItem fixes the sale, net and billing currencies at 1 and both exchange
                    // rates at 1. Each MO column therefore repeats its local twin.
                    vendaItensMes.addCampo("IDMOEDA", itensHotel.IDMOEDA);
                    vendaItensMes.addCampo("IDMOEDANET", itensHotel.IDMOEDA);
                    vendaItensMes.addCampo("NADICLUCRO", Convert.ToDouble(itensHotel.NADICLUCRO));
                    vendaItensMes.addCampo("NADICLUCROMO", Convert.ToDouble(itensHotel.NADICLUCROMO));
                    // NovoItem takes the over commission from CalcularValorTermometro, given the
                    // item's total.
                    vendaItensMes.addCampo("NCOMISSAOOVER", Convert.ToDouble(itensHotel.NCOMISSAOOVER));
                    vendaItensMes.addCampo("NCOMISSAOOVERMO", Convert.ToDouble(itensHotel.NCOMISSAOOVERMO));
                    vendaItensMes.addCampo("NCOMISSAONORMAL", Convert.ToDouble(itensHotel.NCOMISSAONORMAL));
                    vendaItensMes.addCampo("NCOMISSAONORMALMO", Convert.ToDouble(itensHotel.NCOMISSAONORMALMO));
                    vendaItensMes.addCampo("NCOMISSAOEMPRESA", Convert.ToDouble(itensHotel.NCOMISSAOEMPRESA));
                    vendaItensMes.addCampo("NCOMISSAOEMPRESAMO", Convert.ToDouble(itensHotel.NCOMISSAOEMPRESAMO));
                    // NovoItem does not set NPERCOMISSAO; among the builders in this class, only
                    // the transfer path assigns it.
                    vendaItensMes.addCampo("NPERCOMISSAO", Convert.ToDouble(itensHotel.NPERCOMISSAO));
                    // Every item row this method writes, whether hotel, flight or service, is
                    // typed FATURADO.
                    vendaItensMes.addCampo("TIPOVENDA", "FATURADO");
                    // NTARIFA is NovoItem's total divided by its unit count and rounded to cents.
                    // Hotels pass 1 unit, so rooms of 300 and 200 give both NTARIFA and NTOTALITEM
                    // 500.
                    vendaItensMes.addCampo("NTARIFA", Convert.ToDouble(itensHotel.NTARIFA));
                    vendaItensMes.addCampo("NTARIFAMO", Convert.ToDouble(itensHotel.NTARIFAMO));
                    // All age-band sale fares and base sale values are copied from NTARIFAMO, the
                    // item's foreign-currency sale fare. For example, NTARIFAMO 150 stores 150 in
                    // each of the adult, child, lap, senior and reduced columns.
                    vendaItensMes.addCampo("NTARIFAADT", Convert.ToDouble(itensHotel.NTARIFAMO));
                    vendaItensMes.addCampo("NTARIFAADTMO", Convert.ToDouble(itensHotel.NTARIFAMO));
                    vendaItensMes.addCampo("NTARIFACHD", Convert.ToDouble(itensHotel.NTARIFAMO));
                    vendaItensMes.addCampo("NTARIFACHDMO", Convert.ToDouble(itensHotel.NTARIFAMO));
                    vendaItensMes.addCampo("NTARIFACOLO", Convert.ToDouble(itensHotel.NTARIFAMO));
                    vendaItensMes.addCampo("NTARIFACOLOMO", Convert.ToDouble(itensHotel.NTARIFAMO));
                    vendaItensMes.addCampo("NTARIFAMIDADE", Convert.ToDouble(itensHotel.NTARIFAMO));
                    vendaItensMes.addCampo("NTARIFAMIDADEMO", Convert.ToDouble(itensHotel.NTARIFAMO));
                    vendaItensMes.addCampo("NTARIFARED", Convert.ToDouble(itensHotel.NTARIFAMO));
                    vendaItensMes.addCampo("NTARIFAREDMO", Convert.ToDouble(itensHotel.NTARIFAMO));
                    vendaItensMes.addCampo("VLADULTOVENDABASEMO", Convert.ToDouble(itensHotel.NTARIFAMO));
                    vendaItensMes.addCampo("VLCHDVENDABASEMO", Convert.ToDouble(itensHotel.NTARIFAMO));
                    vendaItensMes.addCampo("VLINFVENDABASEMO", Convert.ToDouble(itensHotel.NTARIFAMO));
                    vendaItensMes.addCampo("VLSENIORVENDABASEMO", Convert.ToDouble(itensHotel.NTARIFAMO));
                    vendaItensMes.addCampo("VLREDVENDABASEMO", Convert.ToDouble(itensHotel.NTARIFAMO));
                    // The hotel net fare is likewise the sum of the rooms' ValorNet and is not
                    // split per traveller.
                    vendaItensMes.addCampo("NTARIFANET", Convert.ToDouble(itensHotel.NTARIFANET));
                    vendaItensMes.addCampo("NTARIFANETMO", Convert.ToDouble(itensHotel.NTARIFANETMO));
                    // Net fares for every age band are copied from NTARIFANET, except
                    // NTARIFANETADTBASE, which takes NTARIFANETMO.
                    vendaItensMes.addCampo("NTARIFANETADT", Convert.ToDouble(itensHotel.NTARIFANET));
                    vendaItensMes.addCampo("NTARIFANETADTMO", Convert.ToDouble(itensHotel.NTARIFANET));
                    vendaItensMes.addCampo("NTARIFANETCHD", Convert.ToDouble(itensHotel.NTARIFANET));
                    vendaItensMes.addCampo("NTARIFANETCHDMO", Convert.ToDouble(itensHotel.NTARIFANET));
                    vendaItensMes.addCampo("NTARIFANETCOLO", Convert.ToDouble(itensHotel.NTARIFANET));
                    vendaItensMes.addCampo("NTARIFANETCOLOMO", Convert.ToDouble(itensHotel.NTARIFANET));
                    vendaItensMes.addCampo("NTARIFANETMIDADE", Convert.ToDouble(itensHotel.NTARIFANET));
                    vendaItensMes.addCampo("NTARIFANETMIDADEMO", Convert.ToDouble(itensHotel.NTARIFANET));
                    vendaItensMes.addCampo("NTARIFANETRED", Convert.ToDouble(itensHotel.NTARIFANET));
                    vendaItensMes.addCampo("NTARIFANETREDMO", Convert.ToDouble(itensHotel.NTARIFANET));
                    vendaItensMes.addCampo("NTARIFANETADTBASEMO", Convert.ToDouble(itensHotel.NTARIFANET));
                    vendaItensMes.addCampo("NTARIFANETADTBASE", Convert.ToDouble(itensHotel.NTARIFANETMO));
                    vendaItensMes.addCampo("NTARIFANETCHDBASEMO", Convert.ToDouble(itensHotel.NTARIFANET));
                    vendaItensMes.addCampo("NTARIFANETCHDBASE", Convert.ToDouble(itensHotel.NTARIFANET));
                    vendaItensMes.addCampo("NTARIFANETCHD", Convert.ToDouble(itensHotel.NTARIFANET));
                    vendaItensMes.addCampo("NTARIFANETCOLOBASEMO", Convert.ToDouble(itensHotel.NTARIFANET));
                    vendaItensMes.addCampo("NTARIFANETCOLOBASE", Convert.ToDouble(itensHotel.NTARIFANET));
                    vendaItensMes.addCampo("NTARIFANETCOLOMO", Convert.ToDouble(itensHotel.NTARIFANET));
                    vendaItensMes.addCampo("NTARIFANETMIBASEMO", Convert.ToDouble(itensHotel.NTARIFANET));
                    vendaItensMes.addCampo("NTARIFANETMIBASE", Convert.ToDouble(itensHotel.NTARIFANET));
                    vendaItensMes.addCampo("NTARIFANETREDBASEMO", Convert.ToDouble(itensHotel.NTARIFANET));
                    vendaItensMes.addCampo("NTARIFANETREDBASE", Convert.ToDouble(itensHotel.NTARIFANET));
                    vendaItensMes.addCampo("NPERPROMOTOR", Convert.ToDouble(itensHotel.NPERPROMOTOR));
                    vendaItensMes.addCampo("NCOMISSAOPROMOTORMO", Convert.ToDouble(itensHotel.NCOMISSAOPROMOTORMO));
                    vendaItensMes.addCampo("NCOMISSAOPROMOTOR", Convert.ToDouble(itensHotel.NCOMISSAOPROMOTOR));
                    vendaItensMes.addCampo("NBASECOMISSAO", Convert.ToDouble(itensHotel.NBASECOMISSAO));
                    vendaItensMes.addCampo("NBASECOMISSAOMO", Convert.ToDouble(itensHotel.NBASECOMISSAOMO));
                    vendaItensMes.addCampo("NBASEREPASSE", Convert.ToDouble(itensHotel.NBASEREPASSE));
                    vendaItensMes.addCampo("NBASEREPASSEMO", Convert.ToDouble(itensHotel.NBASEREPASSEMO));
                    vendaItensMes.addCampo("NPERCOMISSAOREPASSE", Convert.ToDouble(itensHotel.NPERCOMISSAOREPASSE));
                    vendaItensMes.addCampo("NTOTALNET", Convert.ToDouble(itensHotel.NTOTALNET));
                    vendaItensMes.addCampo("NTOTALNETMO", Convert.ToDouble(itensHotel.NTOTALNETMO));
                    vendaItensMes.addCampo("NCOMISSAOREPASSE", Convert.ToDouble(itensHotel.NCOMISSAOREPASSE));
                    vendaItensMes.addCampo("NCOMISSAOREPASSEMO", Convert.ToDouble(itensHotel.NCOMISSAOREPASSEMO));
                    vendaItensMes.addCampo("NCOMISSAONORMALREPASSE", Convert.ToDouble(itensHotel.NCOMISSAONORMALREPASSE));
                    vendaItensMes.addCampo("NCOMISSAONORMALREPASSEMO", Convert.ToDouble(itensHotel.NCOMISSAONORMALREPASSEMO));
                    vendaItensMes.addCampo("NCOMISSAOREMARCREPASSE", Convert.ToDouble(itensHotel.NCOMISSAOREMARCREPASSE));
                    vendaItensMes.addCampo("NCOMISSAOREMARCREPASSEMO", Convert.ToDouble(itensHotel.NCOMISSAOREMARCREPASSEMO));
                    vendaItensMes.addCampo("NRAV", Convert.ToDouble(itensHotel.NRAV));
                    vendaItensMes.addCampo("NRAVMO", Convert.ToDouble(itensHotel.NRAVMO));
                    // Profit is NovoItem's total less the net, so 500 sold against 380 net gives
                    // 120.
                    vendaItensMes.addCampo("NLUCROVENDA", Convert.ToDouble(itensHotel.NLUCROVENDA));
                    vendaItensMes.addCampo("NLUCROVENDAMO", Convert.ToDouble(itensHotel.NLUCROVENDAMO));
                    vendaItensMes.addCampo("NFORMAPAGAMENTO", itensHotel.NFORMAPAGAMENTO);
                    vendaItensMes.addCampo("NFORMALANCAMENTO", itensHotel.NFORMALANCAMENTO);
                    vendaItensMes.addCampo("NTOTALITEM", Convert.ToDouble(itensHotel.NTOTALITEM));
                    vendaItensMes.addCampo("NTOTALITEMMO", Convert.ToDouble(itensHotel.NTOTALITEMMO));
                    vendaItensMes.addCampo("NCAMBIOCLIENTE", Convert.ToDouble(itensHotel.NCAMBIOCLIENTE));
                    vendaItensMes.addCampo("NCAMBIOFORNECEDOR", Convert.ToDouble(itensHotel.NCAMBIOFORNECEDOR));
                    vendaItensMes.addCampo("NPERIRRF", Convert.ToDouble(itensHotel.NPERIRRF));
                    vendaItensMes.addCampo("NVALORIRRF", Convert.ToDouble(itensHotel.NVALORIRRF));
                    vendaItensMes.addCampo("NVALORIRRFMO", Convert.ToDouble(itensHotel.NVALORIRRFMO));
                    // The discount is CalcularDescontoPagamento plus CalcularDescontoPorItem for
                    // the item's total, summed in NovoItem. NPERDESCONTO is what
                    // CalcularPercentualDesconto returns for that discount over the same total.
                    vendaItensMes.addCampo("NVALORDESCONTOMO", Convert.ToDouble(itensHotel.NVALORDESCONTOMO));
                    vendaItensMes.addCampo("NVALORDESCONTO", Convert.ToDouble(itensHotel.NVALORDESCONTO));
                    vendaItensMes.addCampo("NPERDESCONTO", Convert.ToDouble(itensHotel.NPERDESCONTO));
                    vendaItensMes.addCampo("NADICEXTRASMO", Convert.ToDouble(itensHotel.NADICEXTRASMO));
                    vendaItensMes.addCampo("NADICEXTRAS", Convert.ToDouble(itensHotel.NADICEXTRAS));
                    vendaItensMes.addCampo("NADICEXTRASLUCROMO", Convert.ToDouble(itensHotel.NADICEXTRASLUCROMO));
                    vendaItensMes.addCampo("NADICEXTRASLUCRO", Convert.ToDouble(itensHotel.NADICEXTRASLUCRO));
                    vendaItensMes.addCampo("NTOTALITEM", Convert.ToDouble(itensHotel.NTOTALITEM));
                    vendaItensMes.addCampo("NTOTALITEMMO", Convert.ToDouble(itensHotel.NTOTALITEMMO));
                    vendaItensMes.addCampo("NPAGOOUTROSMO", Convert.ToDouble(itensHotel.NPAGOOUTROSMO));
                    vendaItensMes.addCampo("NPAGOOUTROS", Convert.ToDouble(itensHotel.NPAGOOUTROS));
                    vendaItensMes.addCampo("NETCLIENTEMO", Convert.ToDouble(itensHotel.NETCLIENTEMO));
                    vendaItensMes.addCampo("NETCLIENTE", Convert.ToDouble(itensHotel.NETCLIENTE));
                    vendaItensMes.addCampo("IDMOEDACOB", itensHotel.IDMOEDACOB);
                    vendaItensMes.addCampo("NTARIFACOB", Convert.ToDouble(itensHotel.NTARIFACOB));
                    vendaItensMes.addCampo("NTARIFANETCOB", Convert.ToDouble(itensHotel.NTARIFANETCOB));
                    vendaItensMes.addCampo("NTAXADUCOB", Convert.ToDouble(itensHotel.NTAXADUCOB));
                    vendaItensMes.addCampo("NTAXAEMBARQUECOB", Convert.ToDouble(itensHotel.NTAXAEMBARQUECOB));
                    vendaItensMes.addCampo("NSEGUROSCOB", Convert.ToDouble(itensHotel.NSEGUROSCOB));
                    vendaItensMes.addCampo("NOUTRASTAXASCOB", Convert.ToDouble(itensHotel.NOUTRASTAXASCOB));
                    vendaItensMes.addCampo("NCOMISSAOOVERCOB", Convert.ToDouble(itensHotel.NCOMISSAOOVERCOB));
                    vendaItensMes.addCampo("NCOMISSAONORMALCOB", Convert.ToDouble(itensHotel.NCOMISSAONORMALCOB));
                    vendaItensMes.addCampo("NTAXACCCFCOB", Convert.ToDouble(itensHotel.NTAXACCCFCOB));
                    vendaItensMes.addCampo("NCOMISSAOEMPRESA", Convert.ToDouble(itensHotel.NCOMISSAOEMPRESA));
                    vendaItensMes.addCampo("NTOTALNETCOB", Convert.ToDouble(itensHotel.NTOTALNETCOB));
                    // This is the booking Id as text. VerificarSeReservaFoiImportada finds earlier
                    // imports by this column, so a later import of the same booking is reported as
                    // already imported while this sale is not cancelled.
                    vendaItensMes.addCampo("nimportadorvenda", itensHotel.NIMPORTADORVENDA);
                    // IDLEADSPDV, ORIGEM and IDCATEGORIACOMISSAO carry the same fixed values on
                    // hotel, flight and service rows.
                    vendaItensMes.addCampo("IDLEADSPDV", 1);
                    vendaItensMes.addCampo("ORIGEM", "ITENS");
                    vendaItensMes.addCampo("IDCATEGORIACOMISSAO", 3);
                    // The row is inserted inside the shared transaction, so BuscarIdItem can find
                    // it by sale and sequence in the traveller step, before anything is committed.
                    vendaItensMes.Insert();
                    vendaItensMes.AllClean();

                    // After each item the sale header is reloaded and overwritten with that item's
                    // adult and child counts and the receptive flag. The last item processed
                    // decides the header's final counts.
                    vendasMes.camposClean();
                    vendasMes.addWhere("idvenda", idVenda);
                    vendasMes.CarregarObj();// ADT e CHD
                    vendasMes.nAdt = itensHotel.NADT;
                    vendasMes.nChd = itensHotel.NCHD;
                    // Only the hotel step sets idHotel and dDataChegada, so with several hotels
                    // the header points at the last one. Later flight and service updates change
                    // the counts but leave these two fields alone.
                    vendasMes.idHotel = itensHotel.IDFORNECEDOR;
                    vendasMes.dDataChegada = itensHotel.DDATAIN;
                    vendasMes.FLRECEPTIVO = 1;
                    vendasMes.UpdateObj();

                    // Receivables for this item are generated from the freshly updated header. The
                    // last argument limits them to this item's sequence number.
                    new cContas(vendaItensMes.trasacao).gerarContasVenda(vendasMes, 1, true, itensHotel.IDSEQITENS);

                }
            }
            catch (Exception erroItensHotel)
            {
                // A failure on any hotel cancels the transaction, including the header written
                // above, and the report names the hotel step.
                vendasMes.cancelaTransacao();
                Utils.OnException(reserva, "#Inserir Hoteis - " + erroItensHotel.Message, HttpStatusCode.BadRequest, true); 
            }

            try
            {
                // First every hotel traveller is stored as a receptive passenger. The stored rows
                // are then read back by type and linked to the hotel item.
                var vendaPaxReceptivo = new cPaxReceptivo(vendasMes.trasacao);
                List<Dictionary<string, dynamic>> listaPax = new List<Dictionary<string, dynamic>>();
                // Holds the sequence of the hotel item that each linked traveller belongs to; it
                // is looked up again for every row.
                var idSeqItens2 = 0;
                // The travellers come from AdicionarPax in MontarHoteis, called once per room, and
                // each one carries the sequence of its hotel item.
                foreach (VendaPax itensPax in ListaDePaxsHoteis)
                {                 
                    vendaPaxReceptivo.idVenda = idVenda;
                    vendaPaxReceptivo.nmPax = itensPax.dsNome + " " + itensPax.dsSobrenome;
                    vendaPaxReceptivo.tpPax = itensPax.dsTipoPax;
                    // Hotel travellers are stored as not principal. The lead flag is set later by
                    // name, after every group has been written.
                    vendaPaxReceptivo.flPrincipal = "NAO";
                    vendaPaxReceptivo.InsertObj();

                    // A new instance per insert makes sure no field from the previous traveller
                    // remains on the next insert.
                    vendaPaxReceptivo = new cPaxReceptivo(vendasMes.trasacao);
                }

                Dictionary<string, ImportacaoReceptivo.Paxs> quantidadeDePaxsPorTipo = new Dictionary<string, ImportacaoReceptivo.Paxs>();
                // Fills quantidadeDePaxsPorTipo with a count and fare type for each traveller
                // type. Types with a count of zero are skipped below.
                MontarDadosDosPaxsDoItem(ListaDePaxsHoteis, quantidadeDePaxsPorTipo);

                foreach (string chave in quantidadeDePaxsPorTipo.Keys)
                {
                    if (quantidadeDePaxsPorTipo[chave].quantidade > 0)
                    {
                        // The query is limited to the number of hotel travellers, and the false
                        // flag is passed unchanged to BuscarPaxReceptivoPorQuantidadeETipo.
                        listaPax = vendaPaxReceptivo.BuscarPaxReceptivoPorQuantidadeETipo(idVenda, chave, ListaDePaxsHoteis.Count, false);
                        var idSeq = 0;
                        // Rows and list entries of one type are paired by position, so the
                        // read-back must return them in insertion order for each name to reach its
                        // own hotel item.
                        for (int i = 0; i < listaPax.Count; i++)
                        {
                            // The i-th row of this type is the i-th traveller of this type in the
                            // list, and is linked to that traveller's own hotel item.
                            idSeqItens2 = ListaDePaxsHoteis.Where(p => p.dsTipoPax == chave).ElementAt(i).idSeqItens;
                            // BuscarIdItem finds the inserted hotel row by sale and sequence, and
                            // its id becomes the traveller's IDITEM.
                            var IdItem2 = vendaItensMes.BuscarIdItem(idVenda, idSeqItens2);
                            vendaPax.idVenda = idVenda;
                            vendaPax.IDITEM = IdItem2;
                            vendaPax.idSeqItens = idSeqItens2;
                            // idSeqPax restarts at 1 for each traveller type, so two types linked
                            // to the same item both begin numbering at 1.
                            vendaPax.idSeqPax = idSeq += 1;
                            // Name, type and receptive id come from the stored row, so the link
                            // points at the passenger record inserted above rather than at the
                            // imported data.
                            vendaPax.dsNome = listaPax[i]["nmPax"];
                            vendaPax.dsTipoPax = listaPax[i]["tpPax"];
                            vendaPax.idPaxReceptivo = listaPax[i]["idPaxReceptivo"];
                            // The fare entry follows the type: CHD and INF travellers enter at
                            // MEIA, and adults and any other type at INTEIRA.
                            vendaPax.EntradaEvento = quantidadeDePaxsPorTipo[chave].tipoTarifa;
                            vendaPax.tipoPaxAnterior = quantidadeDePaxsPorTipo[chave].tipoTarifa;
                            vendaPax.InsertObj();
                            // Clearing the reused cVendaPax after each insert keeps this
                            // traveller's fields from being inserted with the next one.
                            vendaPax.AllClean();
                        }
                    }                   
                }

            }
            catch (Exception erroPaxHoteis)
            {
                // A failure here cancels the transaction, which already holds the header and the
                // hotel items.
                vendasMes.cancelaTransacao();
                Utils.OnException(reserva, "#Inserir Pax Hoteis Receptivo - " + erroPaxHoteis.Message, HttpStatusCode.BadRequest, true);   
            }

            // Aereos

            try
            {
                // Flight rows are filled through typed properties and InsertObj rather than
                // addCampo. A fresh cVendaItensReceptivo is created at the end of each pass, so no
                // value from one flight leaks into the next.
                foreach (VendaItensEmissivo itensAereo in ListaDeAereos)
                {

                    // The flight list also holds the insurance items from MontarSeguros and the
                    // offline products from MontarOffline, so all three kinds are written through
                    // this typed-property path.
                    vendaItensMes.IDVENDA = idVenda;
                    vendaItensMes.IDUNIDADE = idUnidade;
                    vendaItensMes.IDSEQITENS = itensAereo.IDSEQITENS;
                    vendaItensMes.DSLOCALIZADORHOTEL = itensAereo.DSLOCALIZADORHOTEL;
                    // GetValueOrDefault turns a missing date into DateTime's default value, since
                    // these two properties are given a plain date.
                    vendaItensMes.DDATAEMISSAOITEM = itensAereo.DDATAEMISSAOITEM.GetValueOrDefault();
                    // Flights and insurance fall due on the emission date, and offline products on
                    // their dtIn.
                    vendaItensMes.DVENCIMENTOFORNECEDOR = itensAereo.DVENCIMENTOFORNECEDOR.GetValueOrDefault();
                    vendaItensMes.idEmissorItem = idEmissorItem;
                    vendaItensMes.IDSERVICO = itensAereo.IDSERVICO;
                    vendaItensMes.IDFORNECEDOR = itensAereo.IDFORNECEDOR;
                    vendaItensMes.IDPRESTADOR = itensAereo.IDPRESTADOR;
                    // The provider name is the validating carrier for a flight, the Fornecedor
                    // text for insurance and the Fornecedor text for an offline product.
                    vendaItensMes.DSNOMEPRESTADOR = itensAereo.DSNOMEPRESTADOR;
                    vendaItensMes.DSDESTINOHOTEL = itensAereo.DSDESTINOHOTEL;
                    vendaItensMes.DSCIDADEPRESTADOR = itensAereo.DSCIDADEPRESTADOR;
                    vendaItensMes.DDATAIN = itensAereo.DDATAIN;
                    vendaItensMes.DDATAOUT = itensAereo.DDATAOUT;
                    vendaItensMes.DSTIPOAPARTAMENTO = itensAereo.DSTIPOAPARTAMENTO;
                    // DSDESCRICAO1 holds a flight's route, with each segment written as departure
                    // / arrival and the segments joined by " / ", so segments A-B and B-C give "A
                    // / B / B / C". For insurance it holds the insurance name, and for an offline
                    // product its title.
                    vendaItensMes.DSDESCRICAO1 = itensAereo.DSDESCRICAO1;
                    // DSDESTINOS receives the same text as DSDESCRICAO1.
                    vendaItensMes.DSDESTINOS = itensAereo.DSDESCRICAO1;
                    // Only flights set the origin, which is the first segment's departure airport.
                    vendaItensMes.DSORIGEM = itensAereo.DSORIGEM;
                    // For a flight, the nights are the calendar days between the first segment's
                    // departure and the last segment's arrival.
                    vendaItensMes.NNOITES = itensAereo.NNOITES;
                    vendaItensMes.DSREGIME = itensAereo.DSREGIME;
                    vendaItensMes.NADT = itensAereo.NADT;
                    // Flights and offline products fold infants into NCHD, while insurance counts
                    // seniors as adults.
                    vendaItensMes.NCHD = itensAereo.NCHD;
                    vendaItensMes.NPAX = itensAereo.NPAX;
                    vendaItensMes.NQUANTIDADE = itensAereo.NQUANTIDADE;
                    vendaItensMes.DSTAXABRL = itensAereo.DSTAXABRL;
                    vendaItensMes.IDMOEDA = itensAereo.IDMOEDA;
                    vendaItensMes.IDMOEDANET = itensAereo.IDMOEDA;
                    vendaItensMes.TIPOVENDA = "FATURADO";
                    // A flight's NTARIFA splits its total over adults, children and infants,
                    // rounded to cents. A total of 1000 for three travellers gives 333.33, while
                    // NTOTALITEM keeps 1000.
                    vendaItensMes.NTARIFA = itensAereo.NTARIFA;
                    vendaItensMes.NTARIFAMO = itensAereo.NTARIFAMO;
                    vendaItensMes.NTARIFAADT = itensAereo.NTARIFAMO;
                    vendaItensMes.NTARIFAADTMO = itensAereo.NTARIFAMO;
                    vendaItensMes.NTARIFACHD = itensAereo.NTARIFAMO;
                    vendaItensMes.NTARIFACHDMO = itensAereo.NTARIFAMO;
                    vendaItensMes.NTARIFACOLO = itensAereo.NTARIFAMO;
                    vendaItensMes.NTARIFACOLOMO = itensAereo.NTARIFAMO;
                    vendaItensMes.NTARIFAMIDADE = itensAereo.NTARIFAMO;
                    vendaItensMes.NTARIFAMIDADEMO = itensAereo.NTARIFAMO;
                    vendaItensMes.NTARIFARED = itensAereo.NTARIFAMO;
                    vendaItensMes.NTARIFAREDMO = itensAereo.NTARIFAMO;
                    vendaItensMes.VLADULTOVENDABASEMO = itensAereo.NTARIFAMO;
                    vendaItensMes.VLCHDVENDABASEMO = itensAereo.NTARIFAMO;
                    vendaItensMes.VLINFVENDABASEMO = itensAereo.NTARIFAMO;
                    vendaItensMes.VLSENIORVENDABASEMO = itensAereo.NTARIFAMO;
                    vendaItensMes.VLREDVENDABASEMO = itensAereo.NTARIFAMO;
                    // The net fare splits ValorNet in the same way. Because the rate is 1, every
                    // per-type net column below equals NTARIFANETMO.
                    vendaItensMes.NTARIFANET = itensAereo.NTARIFANET;
                    vendaItensMes.NTARIFANETMO = itensAereo.NTARIFANETMO;
                    vendaItensMes.NTARIFANETADTMO = itensAereo.NTARIFANETMO;
                    // Each local-currency net column is taken from its foreign-currency twin just
                    // assigned, so both columns hold NTARIFANETMO.
                    vendaItensMes.NTARIFANETADT = vendaItensMes.NTARIFANETADTMO;
                    vendaItensMes.NTARIFANETCHDMO = itensAereo.NTARIFANETMO;
                    vendaItensMes.NTARIFANETCHD = vendaItensMes.NTARIFANETCHDMO;
                    vendaItensMes.NTARIFANETCOLOMO = itensAereo.NTARIFANETMO;
                    vendaItensMes.NTARIFANETCOLO = vendaItensMes.NTARIFANETCOLOMO;
                    vendaItensMes.NTARIFANETMIDADEMO = itensAereo.NTARIFANETMO;
                    vendaItensMes.NTARIFANETMIDADE = vendaItensMes.NTARIFANETMIDADEMO;
                    vendaItensMes.NTARIFANETREDMO = itensAereo.NTARIFANETMO;
                    vendaItensMes.NTARIFANETRED = vendaItensMes.NTARIFANETREDMO;
                    vendaItensMes.NTARIFANETADTBASEMO = itensAereo.NTARIFANETMO;
                    vendaItensMes.NTARIFANETADTBASE = vendaItensMes.NTARIFANETADTBASEMO;
                    vendaItensMes.NTARIFANETCHDBASEMO = itensAereo.NTARIFANETMO;
                    vendaItensMes.NTARIFANETCHDBASE = vendaItensMes.NTARIFANETCHDBASEMO;
                    vendaItensMes.NTARIFANETCOLOBASEMO = itensAereo.NTARIFANETMO;
                    vendaItensMes.NTARIFANETCOLOBASE = vendaItensMes.NTARIFANETCOLOBASEMO;
                    vendaItensMes.NTARIFANETMIBASEMO = itensAereo.NTARIFANETMO;
                    vendaItensMes.NTARIFANETMIBASE = vendaItensMes.NTARIFANETMIBASEMO;
                    vendaItensMes.NTARIFANETREDBASEMO = itensAereo.NTARIFANETMO;
                    vendaItensMes.NTARIFANETREDBASE = vendaItensMes.NTARIFANETREDBASEMO;
                    // The additional profit is CalcularMarkupTaxaEmbarque's result for the
                    // flight's ValorMarkupTaxa, while the taxes themselves go to NTAXAEMBARQUE.
                    vendaItensMes.NADICLUCRO = itensAereo.NADICLUCRO;
                    vendaItensMes.NADICLUCROMO = itensAereo.NADICLUCROMO;
                    vendaItensMes.NCOMISSAOOVER = itensAereo.NCOMISSAOOVER;
                    vendaItensMes.NCOMISSAOOVERMO = itensAereo.NCOMISSAOOVERMO;
                    vendaItensMes.NCOMISSAONORMAL = itensAereo.NCOMISSAONORMAL;
                    vendaItensMes.NCOMISSAONORMALMO = itensAereo.NCOMISSAONORMALMO;
                    vendaItensMes.NCOMISSAOEMPRESA = itensAereo.NCOMISSAOEMPRESA;
                    vendaItensMes.NCOMISSAOEMPRESAMO = itensAereo.NCOMISSAOEMPRESAMO;
                    vendaItensMes.NPERCOMISSAO = itensAereo.NPERCOMISSAO;
                    vendaItensMes.NTARIFA = itensAereo.NTARIFA;
                    vendaItensMes.NTARIFAMO = itensAereo.NTARIFAMO;
                    vendaItensMes.NTARIFANET = itensAereo.NTARIFANET;
                    vendaItensMes.NTARIFANETMO = itensAereo.NTARIFANETMO;
                    // Boarding taxes are the flight's TaxasTotal, held in their own columns apart
                    // from NTARIFA.
                    vendaItensMes.NTAXAEMBARQUE = itensAereo.NTAXAEMBARQUE;
                    vendaItensMes.NTAXAEMBARQUEMO = itensAereo.NTAXAEMBARQUEMO;
                    vendaItensMes.NBASECOMISSAO = itensAereo.NBASECOMISSAO;
                    vendaItensMes.NBASECOMISSAOMO = itensAereo.NBASECOMISSAOMO;
                    vendaItensMes.NBASEREPASSE = itensAereo.NBASEREPASSE;
                    vendaItensMes.NBASEREPASSEMO = itensAereo.NBASEREPASSEMO;
                    vendaItensMes.NPERCOMISSAOREPASSE = itensAereo.NPERCOMISSAOREPASSE;
                    vendaItensMes.NTOTALNET = itensAereo.NTOTALNET;
                    vendaItensMes.NTOTALNETMO = itensAereo.NTOTALNETMO;
                    vendaItensMes.NCOMISSAOREPASSE = itensAereo.NCOMISSAOREPASSE;
                    vendaItensMes.NCOMISSAOREPASSEMO = itensAereo.NCOMISSAOREPASSEMO;
                    vendaItensMes.NCOMISSAONORMALREPASSE = itensAereo.NCOMISSAONORMALREPASSE;
                    vendaItensMes.NCOMISSAONORMALREPASSEMO = itensAereo.NCOMISSAONORMALREPASSEMO;
                    vendaItensMes.NCOMISSAOREMARCREPASSE = itensAereo.NCOMISSAOREMARCREPASSE;
                    vendaItensMes.NCOMISSAOREMARCREPASSEMO = itensAereo.NCOMISSAOREMARCREPASSEMO;
                    vendaItensMes.NADICBONUSMO = itensAereo.NADICBONUSMO;
                    // The local-currency bonus is set equal to the foreign-currency bonus, with no
                    // exchange rate applied.
                    vendaItensMes.NADICBONUS = vendaItensMes.NADICBONUSMO;
                    vendaItensMes.NRAV = itensAereo.NRAV;
                    vendaItensMes.NRAVMO = itensAereo.NRAVMO;
                    vendaItensMes.NLUCROVENDA = itensAereo.NLUCROVENDA;
                    vendaItensMes.NLUCROVENDAMO = itensAereo.NLUCROVENDAMO;
                    vendaItensMes.NFORMAPAGAMENTO = itensAereo.NFORMAPAGAMENTO;
                    vendaItensMes.NFORMALANCAMENTO = itensAereo.NFORMALANCAMENTO;
                    vendaItensMes.NTOTALITEM = itensAereo.NTOTALITEM;
                    vendaItensMes.NTOTALITEMMO = itensAereo.NTOTALITEMMO;
                    vendaItensMes.NCAMBIOCLIENTE = itensAereo.NCAMBIOCLIENTE;
                    vendaItensMes.NCAMBIOFORNECEDOR = itensAereo.NCAMBIOFORNECEDOR;
                    vendaItensMes.NPERIRRF = itensAereo.NPERIRRF;
                    vendaItensMes.NVALORIRRF = itensAereo.NVALORIRRF;
                    vendaItensMes.NVALORIRRFMO = itensAereo.NVALORIRRFMO;
                    vendaItensMes.NVALORDESCONTOMO = itensAereo.NVALORDESCONTOMO;
                    vendaItensMes.NVALORDESCONTO = itensAereo.NVALORDESCONTO;
                    vendaItensMes.NPERDESCONTO = itensAereo.NPERDESCONTO;
                    vendaItensMes.NADICEXTRASMO = itensAereo.NADICEXTRASMO;
                    vendaItensMes.NADICEXTRAS = itensAereo.NADICEXTRAS;
                    vendaItensMes.NADICEXTRASLUCROMO = itensAereo.NADICEXTRASLUCROMO;
                    vendaItensMes.NADICEXTRASLUCRO = itensAereo.NADICEXTRASLUCRO;
                    vendaItensMes.NTOTALITEM = itensAereo.NTOTALITEM;
                    vendaItensMes.NTOTALITEMMO = itensAereo.NTOTALITEMMO;
                    vendaItensMes.NPAGOOUTROSMO = itensAereo.NPAGOOUTROSMO;
                    vendaItensMes.NPAGOOUTROS = itensAereo.NPAGOOUTROS;
                    vendaItensMes.NETCLIENTEMO = itensAereo.NETCLIENTEMO;
                    vendaItensMes.NETCLIENTE = itensAereo.NETCLIENTE;
                    vendaItensMes.IDMOEDACOB = itensAereo.IDMOEDACOB;
                    vendaItensMes.NTARIFACOB = itensAereo.NTARIFACOB;
                    vendaItensMes.NTARIFANETCOB = itensAereo.NTARIFANETCOB;
                    vendaItensMes.NTAXADUCOB = itensAereo.NTAXADUCOB;
                    vendaItensMes.NTAXAEMBARQUECOB = itensAereo.NTAXAEMBARQUECOB;
                    vendaItensMes.NSEGUROSCOB = itensAereo.NSEGUROSCOB;
                    vendaItensMes.NOUTRASTAXASCOB = itensAereo.NOUTRASTAXASCOB;
                    vendaItensMes.NCOMISSAOOVERCOB = itensAereo.NCOMISSAOOVERCOB;
                    vendaItensMes.NCOMISSAONORMALCOB = itensAereo.NCOMISSAONORMALCOB;
                    vendaItensMes.NTAXACCCFCOB = itensAereo.NTAXACCCFCOB;
                    vendaItensMes.NCOMISSAOEMPRESA = itensAereo.NCOMISSAOEMPRESA;
                    vendaItensMes.NTOTALNETCOB = itensAereo.NTOTALNETCOB;
                    // This is the same booking-Id text as on the hotel rows, so flight, insurance
                    // and offline rows count for the duplicate check too.
                    vendaItensMes.NIMPORTADORVENDA = itensAereo.NIMPORTADORVENDA;
                    vendaItensMes.IDLEADSPDV = 1;
                    vendaItensMes.ORIGEM = "ITENS";
                    vendaItensMes.IDCATEGORIACOMISSAO = 3;
                    // InsertObj writes every property set above as one row, so the item exists
                    // before its travellers are linked.
                    vendaItensMes.InsertObj();

                    vendasMes.camposClean();
                    vendasMes.addWhere("idvenda", idVenda);
                    vendasMes.CarregarObj();// ADT e CHD
                    // The header counts take this item's adults and its children plus infants,
                    // replacing the values left by the hotel step.
                    vendasMes.nAdt = itensAereo.NADT;
                    vendasMes.nChd = itensAereo.NCHD;
                    vendasMes.FLRECEPTIVO = 1;
                    vendasMes.UpdateObj();

                    // The item sequence is read from vendaItensMes before the object is replaced
                    // on the next line.
                    new cContas(vendaItensMes.trasacao).gerarContasVenda(vendasMes, 1, true, vendaItensMes.IDSEQITENS);

                    // Since vendaItensMes is replaced here, the instance that reaches the steps
                    // after this loop is always a fresh one.
                    vendaItensMes = new cVendaItensReceptivo(vendasMes.trasacao);
                }
            }
            catch (Exception erroAereos)
            {
                // A failure on a flight cancels the transaction, which also holds the header and
                // the hotel rows.
                vendasMes.cancelaTransacao();
                Utils.OnException(reserva, "#Inserir Aereo - " + erroAereos.Message, HttpStatusCode.BadRequest, true);    
            }

            try
            {
                var vendaPaxOutros = new cPaxReceptivo(vendasMes.trasacao);
                List<Dictionary<string, dynamic>> dadosPax = new List<Dictionary<string, dynamic>>();
                // contadorDePax moves forward once per flight traveller, in list order; the
                // travellers of its type before it give its place in dadosPax.
                var qtdPaxTotais = 0;
                var contadorDePax = 0;
                // All flight travellers are stored first, so the per-type reads in the second loop
                // can see every one of them.
                foreach (VendaPax itensPax in ListaDePaxsAereo)
                {
                    vendaPaxOutros.idVenda = idVenda;
                    vendaPaxOutros.nmPax = itensPax.dsNome + " " + itensPax.dsSobrenome;
                    vendaPaxOutros.tpPax = itensPax.dsTipoPax;
                    // Flight travellers are stored without a principal flag, unlike hotel and
                    // service travellers, which are stored as NAO.
                    vendaPaxOutros.InsertObj();

                    vendaPaxOutros = new cPaxReceptivo(vendasMes.trasacao);
                }

                // The second pass walks the list in the same order as the first, and the position
                // lookup below relies on that order.
                foreach (VendaPax itensPax in ListaDePaxsAereo)
                {
                    // The rows of this traveller's type just stored for the flight travellers
                    // are read back.
                    qtdPaxTotais = ListaDePaxsAereo.Count;
                    // The read is capped at the full flight traveller count, so a type's read can
                    // hold every traveller of that type in the list.
                    dadosPax = vendaPaxOutros.BuscarPaxReceptivoPorQuantidadeETipo(idVenda, itensPax.dsTipoPax, qtdPaxTotais, false);
                    vendaPax.idVenda = idVenda;
                    // Each traveller keeps the item sequence and traveller sequence that
                    // AdicionarPax gave it, instead of being numbered per type as in the hotel
                    // links.
                    vendaPax.idSeqItens = itensPax.idSeqItens;
                    vendaPax.idSeqPax = itensPax.idSeqPax;
                    // A result of 0 is treated as no item row found for that sale and sequence,
                    // and the check below reports it.
                    var IdItem2 = vendaItensMes.BuscarIdItem(vendaPax.idVenda, vendaPax.idSeqItens);

                    // A traveller whose flight item cannot be found is reported with the sale and
                    // item numbers; Utils.OnException receives true as its last argument.
                    if (IdItem2 == 0)
                    {
                        Utils.OnException(reserva, $"#IdItem não foi localizado, Venda {vendaPax.idVenda} - Sequencia Item: {vendaPax.idSeqItens}", HttpStatusCode.BadRequest, true);    
                    }

                    vendaPax.IDITEM = IdItem2;
                    vendaPax.dsNome = itensPax.dsNome;
                    vendaPax.dsSobrenome = itensPax.dsSobrenome;
                    vendaPax.nimportadorvenda = itensPax.nimportadorvenda.ToString();
                    // dsBilheteLocInicial is the ticket that AdicionarPax attached, so each
                    // traveller keeps their own ticket.
                    vendaPax.dsBilheteLocInicial = itensPax.dsBilheteLocInicial;
                    // The index is the number of earlier travellers of the same type. For the
                    // types ADT, ADT, CHD, ADT, rows 0 and 1 of the ADT read, row 0 of the CHD
                    // read and row 2 of the ADT read are used.
                    var linhaDoPax = dadosPax[ListaDePaxsAereo.Take(contadorDePax).Count(p => p.dsTipoPax == itensPax.dsTipoPax)];
                    vendaPax.dsTipoPax = linhaDoPax["tpPax"];
                    vendaPax.idPaxReceptivo = linhaDoPax["idPaxReceptivo"];
                    // Every flight traveller enters at INTEIRA whatever their type, unlike the
                    // MEIA given to children and infants in the hotel and service links.
                    vendaPax.EntradaEvento = "INTEIRA";
                    vendaPax.tipoPaxAnterior = "INTEIRA";
                    vendaPax.InsertObj();

                    // The traveller with sequence 1 writes their full name onto the sale header.
                    // Line 956 later overwrites it with nomePaxPrincipal.
                    if (itensPax.idSeqPax == 1)
                    {
                        // The header is reloaded before the name change, so the update keeps the
                        // header's other fields as last stored.
                        vendasMes.camposClean();
                        vendasMes.addWhere("idvenda", vendaPax.idVenda);
                        vendasMes.CarregarObj();
                        vendasMes.dsNomePax = itensPax.dsNome + " " + itensPax.dsSobrenome;
                        vendasMes.UpdateObj();
                    }

                    contadorDePax += 1;
                    // A new cVendaPax is created for each traveller, so fields such as dsSobrenome
                    // and dsBilheteLocInicial do not carry over to the next one.
                    vendaPax = new cVendaPax(vendasMes.trasacao);
                }
            }
            catch (Exception erroPaxAereo)
            {
                // A failure on a traveller cancels the transaction, including every item written
                // so far.
                vendasMes.cancelaTransacao();
                Utils.OnException(reserva, "#Erro ao salvar Pax Aereo: " + erroPaxAereo.Message,HttpStatusCode.BadRequest, true); 
            }

            try
            {
                // Each payment becomes one card or payment row for the sale. A new cCartoesDaVenda
                // is created after every insert so that optional fields do not repeat.
                foreach (Pagamentos pagamento in Pagamentos)
                {

                    // The grouping and operator fields are written only when they are positive;
                    // otherwise the columns are left out of the insert.
                    if (pagamento.idAgrupamentoPagamento > 0)
                    {
                        cc.addCampo("idAgrupamentoPagamento", pagamento.idAgrupamentoPagamento);
                    }

                    if (pagamento.IdOperadora > 0)
                    {
                        cc.addCampo("IdOperadora", pagamento.IdOperadora);
                    }

                    // All payment values come from the entries that GerarPagamento built in
                    // ImportarReserva; only the sale number is taken from this method.
                    cc.addCampo("idContaContabil", pagamento.idContaContabil);
                    cc.addCampo("idMoeda", pagamento.idMoeda);
                    cc.addCampo("IdVenda", idVenda);
                    cc.addCampo("dDataEmissao", pagamento.dDataEmissao);
                    cc.addCampo("dPrimeiroVcto", pagamento.dPrimeiroVcto);
                    cc.addCampo("dsAutorizacao", pagamento.dsAutorizacao);
                    cc.addCampo("dscpfcnpj", pagamento.dscpfcnpj);
                    cc.addCampo("dsemail", pagamento.dsemail);
                    cc.addCampo("dsnome", pagamento.dsnome);
                    cc.addCampo("dstelefone", pagamento.dstelefone);
                    cc.addCampo("dsTipo", pagamento.dsTipo);
                    cc.addCampo("dtHora", pagamento.dtHora);
                    // The exchange rate is sent as text with a comma as the decimal separator. For
                    // example, 5.25 becomes "5,25", and empty text becomes "0,00".
                    cc.addCampo("nCambio", string.IsNullOrEmpty(pagamento.nCambio.ToString()) ? "0,00" : pagamento.nCambio.ToString().Replace(".", ","));
                    cc.addCampo("nDiaVencimentoCC", pagamento.nDiaVencimentoCC);
                    cc.addCampo("nNumeroCartao", pagamento.nNumeroCartao);
                    cc.addCampo("nNumParcelas", pagamento.nNumParcelas);
                    cc.addCampo("nragencia", pagamento.nragencia);
                    cc.addCampo("nrbanco", pagamento.nrbanco);
                    // Decimal amounts are converted to double before they are given to addCampo,
                    // as on the item rows.
                    cc.addCampo("nTaxaAntecip", Convert.ToDouble(pagamento.nTaxaAntecip));
                    cc.addCampo("nTaxaCC", Convert.ToDouble(pagamento.nTaxaCC));
                    cc.addCampo("nValorCartao", Convert.ToDouble(pagamento.nValorCartao));
                    cc.addCampo("nValorCartaoMO", Convert.ToDouble(pagamento.nValorCartaoMO));
                    cc.addCampo("nValorLiquido", Convert.ToDouble(pagamento.nValorLiquido));
                    cc.addCampo("nValorLiquidoMO", Convert.ToDouble(pagamento.nValorLiquidoMO));
                    cc.addCampo("juros", Convert.ToDouble(pagamento.juros));
                    cc.addCampo("valorEntrada", Convert.ToDouble(pagamento.ValorEntrada));
                    cc.addCampo("Operacao", pagamento.Operacao);
                    cc.addCampo("tpConta", pagamento.tpConta);
                    cc.addCampo("localizador", pagamento.localizador);
                    // The contract fields are written on each payment as well as on the header,
                    // taken from the payment entry rather than from the static fields.
                    cc.addCampo("contrato", pagamento.contrato);//Implementação Contrato
                    cc.addCampo("pagamentoId",pagamento.pagamentoId);
                    cc.addCampo("statusContrato", pagamento.statusContrato);
                    // Insert writes the queued fields. Payment rows generate no receivables in
                    // this method; only the item rows do.
                    cc.Insert();
                    cc = new cCartoesDaVenda(vendasMes.trasacao);

                }

            }
            catch (Exception erroPagamento)
            {
                // A failure on a payment cancels the transaction along with the header, items and
                // travellers already on it.
                vendasMes.cancelaTransacao();
                Utils.OnException(reserva, "#Inserir Pagamentos - " + erroPagamento.Message, HttpStatusCode.BadRequest, true);
            }

            // Servicos 

            cTarifarios.TarifaItem tarifaServico = new cTarifarios.TarifaItem();
            try
            {
                // Service, transfer and tour rows use the addCampo path, like the hotel rows, and
                // include the arrival and departure airports and times.
                foreach (VendaItensEmissivo itensServico in ListaDeServicos)
                {

                    // Service rows reuse the instance left by the flight step, or the hotel step's
                    // cleared one when there are no flights, so no fields are pending when the
                    // first service starts.
                    vendaItensMes.addCampo("IDVENDA", idVenda);
                    vendaItensMes.addCampo("idEmissorItem", idEmissorItem);
                    vendaItensMes.addCampo("idUnidade", idUnidade);
                    vendaItensMes.addCampo("IDSEQITENS", itensServico.IDSEQITENS);
                    vendaItensMes.addCampo("DSLOCALIZADORHOTEL", itensServico.DSLOCALIZADORHOTEL);
                    vendaItensMes.addCampo("DDATAEMISSAOITEM", itensServico.DDATAEMISSAOITEM);
                    vendaItensMes.addCampo("DDATARESERVA", itensServico.DDATAEMISSAOITEM);
                    // Services fall due to the supplier on their start date, De.
                    vendaItensMes.addCampo("DVENCIMENTOFORNECEDOR", itensServico.DVENCIMENTOFORNECEDOR);
                    // IDSERVICO is the service's ERPId, or for a transfer the IdERPServico of its
                    // ExtraIntegracao. It also drives the tariff lookup below.
                    vendaItensMes.addCampo("IDSERVICO", itensServico.IDSERVICO);
                    vendaItensMes.addCampo("DDATAIN", itensServico.DDATAIN);
                    vendaItensMes.addCampo("DDATAOUT", itensServico.DDATAOUT);
                    vendaItensMes.addCampo("dsTransporteChegada", itensServico.DSCIAIN);
                    vendaItensMes.addCampo("dsTransporteSaida", itensServico.DSCIAOUT);
                    // Times are taken from De and Ate in HH:mm form, so a start at 14:30 gives
                    // "14:30". The presentation time repeats the start time.
                    vendaItensMes.addCampo("DSHORAIN", itensServico.DSHORAIN);
                    vendaItensMes.addCampo("HORAAPRESENTACAO", itensServico.DSHORAIN);
                    vendaItensMes.addCampo("DSHORAOUT", itensServico.DSHORAOUT);
                    // Every service row gets the same airports: the first segment's arrival and
                    // the last segment's departure among the booking's own flights, leaving out
                    // package flights. Both are empty text when the booking has no such flights.
                    vendaItensMes.addCampo("AEROPORTOCHEGADA", AeroportoChegadaReceptivo);
                    vendaItensMes.addCampo("AEROPORTOSAIDA", AeroportoSaidaReceptivo);
                    vendaItensMes.addCampo("TIPOVENDA", "FATURADO");
                    // When idComboReceptivo is 0 the package-item column is written as null; any
                    // other value links the service to that combo.
                    if (idComboReceptivo == 0)
                    {
                        // idComboReceptivo is the first package's CodigoTarifa, so in a combo
                        // booking every service row, standalone or not, points at that one combo.
                        vendaItensMes.addCampo("idPacoteItem", null);
                    }
                    else
                    {
                        vendaItensMes.addCampo("idPacoteItem", idComboReceptivo);
                    }
                    // The supplier is the fornecedor of the first tariff row for the service on
                    // its date, or 0 when there is none. Combo services carry the combo item's
                    // idFornecedor instead.
                    vendaItensMes.addCampo("IDFORNECEDOR", itensServico.IDFORNECEDOR);
                    vendaItensMes.addCampo("IDPRESTADOR", itensServico.IDPRESTADOR);
                    vendaItensMes.addCampo("DSNOMEPRESTADOR", itensServico.DSNOMEPRESTADOR);
                    // Every service row names the booking's first hotel as its destination.
                    vendaItensMes.addCampo("DSDESTINOHOTEL", itensServico.DSDESTINOHOTEL);
                    vendaItensMes.addCampo("DSCIDADEPRESTADOR", itensServico.DSCIDADEPRESTADOR);
                    vendaItensMes.addCampo("DATAAPRESENTACAO", itensServico.DDATAIN);
                    vendaItensMes.addCampo("DSTIPOAPARTAMENTO", itensServico.DSTIPOAPARTAMENTO);
                    vendaItensMes.addCampo("NNOITES", itensServico.NNOITES);
                    vendaItensMes.addCampo("DSREGIME", itensServico.DSREGIME);
                    vendaItensMes.addCampo("NADT", itensServico.NADT);
                    vendaItensMes.addCampo("NCHD", itensServico.NCHD);
                    // Senior, lap and free counts are written as 0, so only adults and children
                    // reach the service rows.
                    vendaItensMes.addCampo("NMIDADE", 0);
                    vendaItensMes.addCampo("NCOLO", 0);
                    vendaItensMes.addCampo("FREE", 0);
                    // NPAX is adults plus children. In a combo, this count also limits how many
                    // travellers of each type are linked to the item.
                    vendaItensMes.addCampo("NPAX", itensServico.NPAX);
                    vendaItensMes.addCampo("NQUANTIDADE", itensServico.NQUANTIDADE);
                    vendaItensMes.addCampo("DSTAXABRL", itensServico.DSTAXABRL);
                    vendaItensMes.addCampo("IDMOEDA", itensServico.IDMOEDA);
                    vendaItensMes.addCampo("IDMOEDANET", itensServico.IDMOEDA);
                    vendaItensMes.addCampo("NADICLUCRO", Convert.ToDouble(itensServico.NADICLUCRO));
                    vendaItensMes.addCampo("NADICLUCROMO", Convert.ToDouble(itensServico.NADICLUCROMO));
                    vendaItensMes.addCampo("NCOMISSAOOVER", Convert.ToDouble(itensServico.NCOMISSAOOVER));
                    vendaItensMes.addCampo("NCOMISSAOOVERMO", Convert.ToDouble(itensServico.NCOMISSAOOVERMO));
                    vendaItensMes.addCampo("NCOMISSAONORMAL", Convert.ToDouble(itensServico.NCOMISSAONORMAL));
                    vendaItensMes.addCampo("NCOMISSAONORMALMO", Convert.ToDouble(itensServico.NCOMISSAONORMALMO));
                    vendaItensMes.addCampo("NCOMISSAOEMPRESA", Convert.ToDouble(itensServico.NCOMISSAOEMPRESA));
                    vendaItensMes.addCampo("NCOMISSAOEMPRESAMO", Convert.ToDouble(itensServico.NCOMISSAOEMPRESAMO));
                    vendaItensMes.addCampo("NPERCOMISSAO", Convert.ToDouble(itensServico.NPERCOMISSAO));
                    vendaItensMes.addCampo("DSDESCRICAO2", itensServico.DSDESCRICAO2);
                    // NTARIFA divides ValorVenda over adults and children, with at least one unit,
                    // so 300 for 2 adults and 1 child gives 100.
                    vendaItensMes.addCampo("NTARIFA", Convert.ToDouble(itensServico.NTARIFA));
                    vendaItensMes.addCampo("NTARIFAMO", Convert.ToDouble(itensServico.NTARIFAMO));
                    vendaItensMes.addCampo("NTARIFAADT", Convert.ToDouble(itensServico.NTARIFAMO));
                    vendaItensMes.addCampo("NTARIFAADTMO", Convert.ToDouble(itensServico.NTARIFAMO));
                    vendaItensMes.addCampo("NTARIFACHD", Convert.ToDouble(itensServico.NTARIFAMO));
                    vendaItensMes.addCampo("NTARIFACHDMO", Convert.ToDouble(itensServico.NTARIFAMO));
                    vendaItensMes.addCampo("NTARIFACOLO", Convert.ToDouble(itensServico.NTARIFAMO));
                    vendaItensMes.addCampo("NTARIFACOLOMO", Convert.ToDouble(itensServico.NTARIFAMO));
                    vendaItensMes.addCampo("NTARIFAMIDADE", Convert.ToDouble(itensServico.NTARIFAMO));
                    vendaItensMes.addCampo("NTARIFAMIDADEMO", Convert.ToDouble(itensServico.NTARIFAMO));
                    vendaItensMes.addCampo("NTARIFARED", Convert.ToDouble(itensServico.NTARIFAMO));
                    vendaItensMes.addCampo("NTARIFAREDMO", Convert.ToDouble(itensServico.NTARIFAMO));
                    vendaItensMes.addCampo("VLADULTOVENDABASEMO", Convert.ToDouble(itensServico.NTARIFAMO));
                    vendaItensMes.addCampo("VLCHDVENDABASEMO", Convert.ToDouble(itensServico.NTARIFAMO));
                    vendaItensMes.addCampo("VLINFVENDABASEMO", Convert.ToDouble(itensServico.NTARIFAMO));
                    vendaItensMes.addCampo("VLSENIORVENDABASEMO", Convert.ToDouble(itensServico.NTARIFAMO));
                    vendaItensMes.addCampo("VLREDVENDABASEMO", Convert.ToDouble(itensServico.NTARIFAMO));
                    // Outside a combo, net fares come from the tariff table for the service's
                    // adults, children and date in yyyy-MM-dd form. Inside a combo, they are
                    // copied from the imported item.
                    if (!isComboReceptivo)
                    {
                        // BuscarTarifaPorServico fills this through ref with the type of the
                        // tariff it found.
                        string TipoDeTarifa = "";
                        // The date is DDATAIN in yyyy-MM-dd form, or null when the item has no
                        // start date. The two 1 arguments are passed as they stand.
                        tarifaServico = BuscarTarifaPorServico(itensServico.NADT, itensServico.NCHD, 1, itensServico.IDSERVICO, 1, itensServico.DDATAIN?.ToString("yyyy-MM-dd"), ref TipoDeTarifa);
                        // When BuscarTarifaPorServico returns type "I", the item is saved with the
                        // status whose description is "NAO EMITIDO".
                        if(TipoDeTarifa == "I")
                        {
                            // The using block releases the status lookup object once its id is
                            // read. This object is built without the sale's transaction.
                            using (cStatusServicos status = new cStatusServicos())
                            {
                                status.addWhere("dsstatusservico", "NAO EMITIDO");
                                status.Carregar();
                                // The row then carries that status id, instead of leaving
                                // IDSTATUSSERVICO out of the insert.
                                vendaItensMes.addCampo("IDSTATUSSERVICO", status.getValorAsInt("idstatusservico"));
                            }
                        }
                        // The net total is each type's base net times its travellers. For example,
                        // adult NetBase 80 and child 40 with 2 adults and 1 child give 200.
                        vendaItensMes.addCampo("NTOTALNET", tarifaServico.ADT.NetBase * itensServico.NADT + tarifaServico.CHD.NetBase * itensServico.NCHD);
                        vendaItensMes.addCampo("NTOTALNETMO", tarifaServico.ADT.NetBase * itensServico.NADT + tarifaServico.CHD.NetBase * itensServico.NCHD);
                        // The tariff's types map onto the columns as INF to COLO, SNR to MIDADE
                        // and RED to RED, and each column is written with an equal MO twin.
                        vendaItensMes.addCampo("NTARIFANET", tarifaServico.ADT.NetBase);
                        vendaItensMes.addCampo("NTARIFANETMO", tarifaServico.ADT.NetBase);
                        vendaItensMes.addCampo("NTARIFANETADT", tarifaServico.ADT.NetBase);
                        vendaItensMes.addCampo("NTARIFANETADTMO", tarifaServico.ADT.NetBase);
                        vendaItensMes.addCampo("NTARIFANETCHD", tarifaServico.CHD.NetBase);
                        vendaItensMes.addCampo("NTARIFANETCHDMO", tarifaServico.CHD.NetBase);
                        vendaItensMes.addCampo("NTARIFANETCOLO", tarifaServico.INF.NetBase);
                        vendaItensMes.addCampo("NTARIFANETCOLOMO", tarifaServico.INF.NetBase);
                        vendaItensMes.addCampo("NTARIFANETMIDADE", tarifaServico.SNR.NetBase);
                        vendaItensMes.addCampo("NTARIFANETMIDADEMO", tarifaServico.SNR.NetBase);
                        vendaItensMes.addCampo("NTARIFANETRED", tarifaServico.RED.NetBase);
                        vendaItensMes.addCampo("NTARIFANETREDMO", tarifaServico.RED.NetBase);
                        vendaItensMes.addCampo("NTARIFANETADTBASEMO", tarifaServico.ADT.NetBase);
                        vendaItensMes.addCampo("NTARIFANETADTBASE", tarifaServico.ADT.NetBase);
                        vendaItensMes.addCampo("NTARIFANETCHDBASEMO", tarifaServico.CHD.NetBase);
                        vendaItensMes.addCampo("NTARIFANETCHDBASE", tarifaServico.CHD.NetBase);
                        vendaItensMes.addCampo("NTARIFANETCOLOBASEMO", tarifaServico.INF.NetBase);
                        vendaItensMes.addCampo("NTARIFANETCOLOBASE", tarifaServico.INF.NetBase);
                        vendaItensMes.addCampo("NTARIFANETMIBASEMO", tarifaServico.SNR.NetBase);
                        vendaItensMes.addCampo("NTARIFANETMIBASE", tarifaServico.SNR.NetBase);
                        vendaItensMes.addCampo("NTARIFANETREDBASEMO", tarifaServico.RED.NetBase);
                        vendaItensMes.addCampo("NTARIFANETREDBASE", tarifaServico.RED.NetBase);
                    }
                    else
                    {
                        // Any booking with a package takes this branch, standalone services and
                        // transfers included. Each row keeps the net that NovoItem stored:
                        // ValorNet for a standalone service, the value less the company commission
                        // for a transfer, and the combo tariff's Net for a package service.
                        vendaItensMes.addCampo("NTARIFANET", Convert.ToDouble(itensServico.NTARIFANET));
                        vendaItensMes.addCampo("NTARIFANETMO", Convert.ToDouble(itensServico.NTARIFANETMO));
                        vendaItensMes.addCampo("NTARIFANETADT", Convert.ToDouble(itensServico.NTARIFANET));
                        vendaItensMes.addCampo("NTARIFANETADTMO", Convert.ToDouble(itensServico.NTARIFANET));
                        vendaItensMes.addCampo("NTARIFANETCHD", Convert.ToDouble(itensServico.NTARIFANET));
                        vendaItensMes.addCampo("NTARIFANETCHDMO", Convert.ToDouble(itensServico.NTARIFANET));
                        vendaItensMes.addCampo("NTARIFANETCOLO", Convert.ToDouble(itensServico.NTARIFANET));
                        vendaItensMes.addCampo("NTARIFANETCOLOMO", Convert.ToDouble(itensServico.NTARIFANET));
                        vendaItensMes.addCampo("NTARIFANETMIDADE", Convert.ToDouble(itensServico.NTARIFANET));
                        vendaItensMes.addCampo("NTARIFANETMIDADEMO", Convert.ToDouble(itensServico.NTARIFANET));
                        vendaItensMes.addCampo("NTARIFANETRED", Convert.ToDouble(itensServico.NTARIFANET));
                        vendaItensMes.addCampo("NTARIFANETREDMO", Convert.ToDouble(itensServico.NTARIFANET));
                        vendaItensMes.addCampo("NTARIFANETADTBASEMO", Convert.ToDouble(itensServico.NTARIFANET));
                        vendaItensMes.addCampo("NTARIFANETADTBASE", Convert.ToDouble(itensServico.NTARIFANETMO));
                        vendaItensMes.addCampo("NTARIFANETCHDBASEMO", Convert.ToDouble(itensServico.NTARIFANET));
                        vendaItensMes.addCampo("NTARIFANETCHDBASE", Convert.ToDouble(itensServico.NTARIFANET));
                        vendaItensMes.addCampo("NTARIFANETCHD", Convert.ToDouble(itensServico.NTARIFANET));
                        vendaItensMes.addCampo("NTARIFANETCOLOBASEMO", Convert.ToDouble(itensServico.NTARIFANET));
                        vendaItensMes.addCampo("NTARIFANETCOLOBASE", Convert.ToDouble(itensServico.NTARIFANET));
                        vendaItensMes.addCampo("NTARIFANETCOLOMO", Convert.ToDouble(itensServico.NTARIFANET));
                        vendaItensMes.addCampo("NTARIFANETMIBASEMO", Convert.ToDouble(itensServico.NTARIFANET));
                        vendaItensMes.addCampo("NTARIFANETMIBASE", Convert.ToDouble(itensServico.NTARIFANET));
                        vendaItensMes.addCampo("NTARIFANETREDBASEMO", Convert.ToDouble(itensServico.NTARIFANET));
                        vendaItensMes.addCampo("NTARIFANETREDBASE", Convert.ToDouble(itensServico.NTARIFANET));
                        // For a package service, the total net is the combo tariff's Net times
                        // each type count: 90 per adult and 45 per child, with 2 adults and 1
                        // child, give 225.
                        vendaItensMes.addCampo("NTOTALNET", Convert.ToDouble(itensServico.NTOTALNET));
                        vendaItensMes.addCampo("NTOTALNETMO", Convert.ToDouble(itensServico.NTOTALNETMO));
                    }
                    // Card credit paid always starts at zero for imported services.
                    vendaItensMes.addCampo("NPAGOCCCREDITOMO", 0);
                    vendaItensMes.addCampo("NPAGOCCCREDITO", 0);
                    vendaItensMes.addCampo("NBASECOMISSAO", Convert.ToDouble(itensServico.NBASECOMISSAO));
                    vendaItensMes.addCampo("NBASECOMISSAOMO", Convert.ToDouble(itensServico.NBASECOMISSAOMO));
                    vendaItensMes.addCampo("NBASEREPASSE", Convert.ToDouble(itensServico.NBASEREPASSE));
                    vendaItensMes.addCampo("NBASEREPASSEMO", Convert.ToDouble(itensServico.NBASEREPASSEMO));
                    vendaItensMes.addCampo("NPERCOMISSAOREPASSE", Convert.ToDouble(itensServico.NPERCOMISSAOREPASSE));
                    vendaItensMes.addCampo("NCOMISSAOREPASSE", Convert.ToDouble(itensServico.NCOMISSAOREPASSE));
                    vendaItensMes.addCampo("NCOMISSAOREPASSEMO", Convert.ToDouble(itensServico.NCOMISSAOREPASSEMO));
                    vendaItensMes.addCampo("NCOMISSAONORMALREPASSE", Convert.ToDouble(itensServico.NCOMISSAONORMALREPASSE));
                    vendaItensMes.addCampo("NCOMISSAONORMALREPASSEMO", Convert.ToDouble(itensServico.NCOMISSAONORMALREPASSEMO));
                    vendaItensMes.addCampo("NCOMISSAOREMARCREPASSE", Convert.ToDouble(itensServico.NCOMISSAOREMARCREPASSE));
                    vendaItensMes.addCampo("NCOMISSAOREMARCREPASSEMO", Convert.ToDouble(itensServico.NCOMISSAOREMARCREPASSEMO));
                    vendaItensMes.addCampo("NRAV", Convert.ToDouble(itensServico.NRAV));
                    vendaItensMes.addCampo("NRAVMO", Convert.ToDouble(itensServico.NRAVMO));
                    vendaItensMes.addCampo("NLUCROVENDA", Convert.ToDouble(itensServico.NLUCROVENDA));
                    vendaItensMes.addCampo("NLUCROVENDAMO", Convert.ToDouble(itensServico.NLUCROVENDAMO));
                    vendaItensMes.addCampo("NFORMAPAGAMENTO", itensServico.NFORMAPAGAMENTO);
                    vendaItensMes.addCampo("NFORMALANCAMENTO", itensServico.NFORMALANCAMENTO);
                    vendaItensMes.addCampo("NTOTALITEM", Convert.ToDouble(itensServico.NTOTALITEM));
                    vendaItensMes.addCampo("NTOTALITEMMO", Convert.ToDouble(itensServico.NTOTALITEMMO));
                    vendaItensMes.addCampo("NCAMBIOCLIENTE", Convert.ToDouble(itensServico.NCAMBIOCLIENTE));
                    vendaItensMes.addCampo("NCAMBIOFORNECEDOR", Convert.ToDouble(itensServico.NCAMBIOFORNECEDOR));
                    vendaItensMes.addCampo("NPERIRRF", Convert.ToDouble(itensServico.NPERIRRF));
                    vendaItensMes.addCampo("NVALORIRRF", Convert.ToDouble(itensServico.NVALORIRRF));
                    vendaItensMes.addCampo("NVALORIRRFMO", Convert.ToDouble(itensServico.NVALORIRRFMO));
                    vendaItensMes.addCampo("NVALORDESCONTOMO", Convert.ToDouble(itensServico.NVALORDESCONTOMO));
                    vendaItensMes.addCampo("NVALORDESCONTO", Convert.ToDouble(itensServico.NVALORDESCONTO));
                    vendaItensMes.addCampo("NPERDESCONTO", Convert.ToDouble(itensServico.NPERDESCONTO));
                    vendaItensMes.addCampo("NADICEXTRASMO", Convert.ToDouble(itensServico.NADICEXTRASMO));
                    vendaItensMes.addCampo("NADICEXTRAS", Convert.ToDouble(itensServico.NADICEXTRAS));
                    vendaItensMes.addCampo("NADICEXTRASLUCROMO", Convert.ToDouble(itensServico.NADICEXTRASLUCROMO));
                    vendaItensMes.addCampo("NADICEXTRASLUCRO", Convert.ToDouble(itensServico.NADICEXTRASLUCRO));
                    vendaItensMes.addCampo("NTOTALITEM", Convert.ToDouble(itensServico.NTOTALITEM));
                    vendaItensMes.addCampo("NTOTALITEMMO", Convert.ToDouble(itensServico.NTOTALITEMMO));
                    vendaItensMes.addCampo("NPAGOOUTROSMO", Convert.ToDouble(itensServico.NPAGOOUTROSMO));
                    vendaItensMes.addCampo("NPAGOOUTROS", Convert.ToDouble(itensServico.NPAGOOUTROS));
                    vendaItensMes.addCampo("NETCLIENTEMO", Convert.ToDouble(itensServico.NETCLIENTEMO));
                    vendaItensMes.addCampo("NETCLIENTE", Convert.ToDouble(itensServico.NETCLIENTE));
                    vendaItensMes.addCampo("IDMOEDACOB", itensServico.IDMOEDACOB);
                    vendaItensMes.addCampo("NTARIFACOB", Convert.ToDouble(itensServico.NTARIFACOB));
                    vendaItensMes.addCampo("NTARIFANETCOB", Convert.ToDouble(itensServico.NTARIFANETCOB));
                    vendaItensMes.addCampo("NTAXADUCOB", Convert.ToDouble(itensServico.NTAXADUCOB));
                    vendaItensMes.addCampo("NTAXAEMBARQUECOB", Convert.ToDouble(itensServico.NTAXAEMBARQUECOB));
                    vendaItensMes.addCampo("NSEGUROSCOB", Convert.ToDouble(itensServico.NSEGUROSCOB));
                    vendaItensMes.addCampo("NOUTRASTAXASCOB", Convert.ToDouble(itensServico.NOUTRASTAXASCOB));
                    vendaItensMes.addCampo("NCOMISSAOOVERCOB", Convert.ToDouble(itensServico.NCOMISSAOOVERCOB));
                    vendaItensMes.addCampo("NCOMISSAONORMALCOB", Convert.ToDouble(itensServico.NCOMISSAONORMALCOB));
                    vendaItensMes.addCampo("NTAXACCCFCOB", Convert.ToDouble(itensServico.NTAXACCCFCOB));
                    vendaItensMes.addCampo("NCOMISSAOEMPRESA", Convert.ToDouble(itensServico.NCOMISSAOEMPRESA));
                    vendaItensMes.addCampo("NTOTALNETCOB", Convert.ToDouble(itensServico.NTOTALNETCOB));
                    vendaItensMes.addCampo("nimportadorvenda", itensServico.NIMPORTADORVENDA);
                    // idTipoTransfer is 1 on every service row, whether it came from a transfer or
                    // not.
                    vendaItensMes.addCampo("idTipoTransfer", 1);
                    vendaItensMes.addCampo("IDLEADSPDV", 1);
                    vendaItensMes.addCampo("ORIGEM", "ITENS");
                    vendaItensMes.addCampo("IDCATEGORIACOMISSAO", 3);
                    // Insert writes this service, and the AllClean that follows empties the field
                    // list before the header is reloaded.
                    vendaItensMes.Insert();
                    vendaItensMes.AllClean();

                    vendasMes.camposClean();
                    vendasMes.addWhere("idvenda", idVenda);
                    vendasMes.CarregarObj();// ADT e CHD
                    // The header counts now take this service's adults and children, so when the
                    // booking has services the last one written decides them.
                    vendasMes.nAdt = itensServico.NADT;
                    vendasMes.nChd = itensServico.NCHD;
                    vendasMes.FLRECEPTIVO = 1;
                    vendasMes.UpdateObj();

                    // gerarContasVenda runs for this service's sequence, using the header just
                    // updated.
                    new cContas(vendaItensMes.trasacao).gerarContasVenda(vendasMes, 1, true, itensServico.IDSEQITENS);

                    // The fields are cleared again after generating receivables, so the next
                    // service starts from an empty field list.
                    vendaItensMes.AllClean();
                }
            }
            catch (Exception erroServicos)
            {
                // A failure on a service cancels everything written on the transaction so far.
                vendasMes.cancelaTransacao();
                Utils.OnException(reserva, "#Inserir Serviços - " + erroServicos.Message, HttpStatusCode.BadRequest, true);   
            }

            // The linking of service travellers depends on the booking type. Outside a combo they
            // are linked to the last service's sequence number. In a combo, every traveller type
            // is linked to every service item.
            if (!isComboReceptivo)
            {
                try
                {
                    var vendaPaxOutros = new cPaxReceptivo(vendasMes.trasacao);
                    List<Dictionary<string, dynamic>> listaPax = new List<Dictionary<string, dynamic>>();
                    var idSeqItens2 = 0;
                    // Outside a combo, these travellers come from MontarServicos, one AdicionarPax
                    // call per standalone service or transfer.
                    foreach (VendaPax itensPax in ListaDePaxsServicos)
                    {
                        // After this loop, idSeqItens2 holds the item sequence of the last
                        // traveller in the list, and the links below use it for every type.
                        // Travellers on items 5 and 6 are all linked to item 6.
                        idSeqItens2 = itensPax.idSeqItens;
                        vendaPaxOutros.idVenda = idVenda;
                        vendaPaxOutros.nmPax = itensPax.dsNome + " " + itensPax.dsSobrenome;
                        vendaPaxOutros.tpPax = itensPax.dsTipoPax;
                        vendaPaxOutros.flPrincipal = "NAO";
                        vendaPaxOutros.InsertObj();

                        vendaPaxOutros = new cPaxReceptivo(vendasMes.trasacao);
                    }

                    Dictionary<string, ImportacaoReceptivo.Paxs> quantidadeDePaxsPorTipo = new Dictionary<string, ImportacaoReceptivo.Paxs>();
                    MontarDadosDosPaxsDoItem(ListaDePaxsServicos, quantidadeDePaxsPorTipo);
                    foreach (string chave in quantidadeDePaxsPorTipo.Keys)
                    {
                        if (quantidadeDePaxsPorTipo[chave].quantidade > 0)
                        {
                            // The read is capped at the length of the whole service traveller
                            // list, so each type can return as many rows as the list holds.
                            listaPax = vendaPaxOutros.BuscarPaxReceptivoPorQuantidadeETipo(idVenda, chave, ListaDePaxsServicos.Count, false);
                            var idSeq = 0;
                            // Because vendaItensMes is a fresh instance here, BuscarIdItem is
                            // called on an object with no pending fields.
                            var IdItem2 = vendaItensMes.BuscarIdItem(idVenda, idSeqItens2);
                            for (int i = 0; i < listaPax.Count; i++)
                            {
                                vendaPax.idVenda = idVenda;
                                vendaPax.IDITEM = IdItem2;
                                vendaPax.idSeqItens = idSeqItens2;
                                // idSeqPax restarts at 1 for each type, as in the hotel links.
                                vendaPax.idSeqPax = idSeq += 1;
                                vendaPax.dsNome = listaPax[i]["nmPax"];
                                vendaPax.dsTipoPax = listaPax[i]["tpPax"];
                                vendaPax.idPaxReceptivo = listaPax[i]["idPaxReceptivo"];
                                // CHD and INF enter at MEIA and the others at INTEIRA, as
                                // MontarDadosDosPaxsDoItem decided.
                                vendaPax.EntradaEvento = quantidadeDePaxsPorTipo[chave].tipoTarifa;
                                vendaPax.tipoPaxAnterior = quantidadeDePaxsPorTipo[chave].tipoTarifa;
                                vendaPax.InsertObj();
                                vendaPax.AllClean();
                            }
                        }     
                    }
                }
                catch (Exception erroPaxServico)
                {
                    // The failure is reported under the same prefix as in the combo branch below.
                    vendasMes.cancelaTransacao();
                    Utils.OnException(reserva, "#Inserir Pax Serviços - " + erroPaxServico.Message, HttpStatusCode.BadRequest, true);  
                }
            }
            else
            {
                // Pax combo
                try
                {
                    // Each combo traveller is stored once here and is then linked to every service
                    // item below.
                    var vendaPaxOutros = new cPaxReceptivo(vendasMes.trasacao);
                    List<Dictionary<string, dynamic>> listaPax = new List<Dictionary<string, dynamic>>();
                    var idSeqItens2 = 0;
                    foreach (VendaPax itensPax in ListaDePaxsServicos)
                    {
                        idSeqItens2 = itensPax.idSeqItens;
                        vendaPaxOutros.idVenda = idVenda;
                        vendaPaxOutros.nmPax = itensPax.dsNome + " " + itensPax.dsSobrenome;
                        vendaPaxOutros.tpPax = itensPax.dsTipoPax;
                        vendaPaxOutros.flPrincipal = "NAO";
                        vendaPaxOutros.InsertObj();
                        vendaPaxOutros = new cPaxReceptivo(vendasMes.trasacao);
                    }
                    Dictionary<string, ImportacaoReceptivo.Paxs> quantidadeDePaxsPorTipo = new Dictionary<string, ImportacaoReceptivo.Paxs>();
                    // The counts decide which types are read and at which fare each type enters.
                    MontarDadosDosPaxsDoItem(ListaDePaxsServicos, quantidadeDePaxsPorTipo);
                    // For a combo, each service reads its own NPAX travellers of each type, so
                    // every item in the package gets its own passenger links.
                    foreach (VendaItensEmissivo itensServico in ListaDeServicos)
                    {
                        foreach (string chave in quantidadeDePaxsPorTipo.Keys)
                        {
                            if (quantidadeDePaxsPorTipo[chave].quantidade > 0)
                            {
                                // The query is limited by the service's NPAX, not by the length of
                                // the whole traveller list.
                                listaPax = vendaPaxOutros.BuscarPaxReceptivoPorQuantidadeETipo(idVenda, chave, itensServico.NPAX, false);
                                // idSeq restarts for each service and each type, so every item
                                // numbers its travellers of a type from 1.
                                var idSeq = 0;
                                // Each service's own row is found by its own sequence, unlike the
                                // non-combo branch, which uses a single sequence for all links.
                                var IdItem2 = vendaItensMes.BuscarIdItem(idVenda, itensServico.IDSEQITENS);
                                for (int i = 0; i < listaPax.Count; i++)
                                {
                                    vendaPax.idVenda = idVenda;
                                    vendaPax.IDITEM = IdItem2;
                                    vendaPax.idSeqItens = itensServico.IDSEQITENS;
                                    vendaPax.idSeqPax = idSeq += 1;
                                    vendaPax.dsNome = listaPax[i]["nmPax"];
                                    vendaPax.dsTipoPax = listaPax[i]["tpPax"];
                                    vendaPax.idPaxReceptivo = listaPax[i]["idPaxReceptivo"];
                                    vendaPax.EntradaEvento = quantidadeDePaxsPorTipo[chave].tipoTarifa;
                                    vendaPax.tipoPaxAnterior = quantidadeDePaxsPorTipo[chave].tipoTarifa;
                                    vendaPax.InsertObj();
                                    vendaPax.AllClean();
                                }
                            }
                        }
                    }
                }
                catch (Exception erroPaxServico)
                {
                    // A failure on a combo traveller cancels the transaction with every item and
                    // payment already written.
                    vendasMes.cancelaTransacao();
                    Utils.OnException(reserva, "#Inserir Pax Serviços - " + erroPaxServico.Message, HttpStatusCode.BadRequest, true);
                }
            }
            try
            {
                // The header is reloaded once more, so the final name change is written over the
                // values left by every item step.
                vendasMes.camposClean();
                vendasMes.addWhere("idvenda", idVenda);
                vendasMes.CarregarObj();

                // The header's passenger name is set last, overwriting the values written at line
                // 66 and line 547.
                vendasMes.dsNomePax = nomePaxPrincipal;
                vendasMes.UpdateObj();
            }catch(Exception erroNomePax)
            {
                // A failure on the name update cancels the transaction, as in every other step.
                vendasMes.cancelaTransacao();
                Utils.OnException(reserva, "#Inserir Nome Pax VendaMes - " + erroNomePax.Message, HttpStatusCode.BadRequest, true);
            }

            // When temPaxPrincipal is false, the traveller matching nomePaxPrincipal is marked as
            // the lead passenger and given a phone number.
            if (!temPaxPrincipal) //para combo esse item não executa, porém no processo de geração do pacote o nome da pessoa já é atualizado.
            {           
                // IniciarImportacao resets temPaxPrincipal to false at the start of each import,
                // so this block runs unless something during this import has set it.
                var paxPricipal = new cPaxReceptivo(vendasMes.trasacao);

                // The lookup takes the sale and the lead's name and surname joined by a space, the
                // same joined form in which each receptive traveller was stored above.
                List<Dictionary<string, dynamic>> paxPricipalListForeach = paxPricipal.buscaIdPaxReceptivoPaxPrincipalPortal(idVenda, nomePaxPrincipal);


                //Atualiza o pax principal, forçando o numero do telefone para o campo Telefone.

                try
                {
                    // Falls back to the first non-null phone among the booking's people when
                    // telefonePax is empty.
                    var telefonePaxPrincipal = reserva.Pessoas.Where(x => x.Telefone != null).Select(x => x.Telefone).FirstOrDefault(); //Usado quando o telefone do pax principal não vem preenchido
                    // This checks only for the empty string. A null telefonePax is kept as null
                    // rather than replaced by the fallback.
                    telefonePax = (telefonePax != "") ? telefonePax : telefonePaxPrincipal;
                    for (int i = 0; i < paxPricipalListForeach.Count; i++)
                    {
                        // Only the first matching row is updated, even when several travellers
                        // share the lead name.
                        if (i == 0) // apenas o principal
                        {
                            // The first row's idPaxReceptivo is loaded, so the update keeps the
                            // stored passenger's other fields.
                            paxPricipal.addWhere("idPaxReceptivo", Convert.ToInt32(paxPricipalListForeach[0]["idPaxReceptivo"]));
                            paxPricipal.CarregarObj();
                            // SIM marks the lead traveller. Hotel and service travellers were
                            // stored as NAO, and flight travellers without the flag.
                            paxPricipal.flPrincipal = "SIM";
                            paxPricipal.dsTelefone = telefonePax;
                            paxPricipal.UpdateObj();
                        }
                    }

                }
                catch (Exception erroPaxPrincipalServicos)
                {
                    // A failure here cancels the whole import's transaction, after all items,
                    // travellers and payments have been written.
                    vendasMes.cancelaTransacao();
                    Utils.OnException(reserva, "#Inserir Pax Principal Serviços - " + erroPaxPrincipalServicos.Message, HttpStatusCode.BadRequest, true); 
                }
            }

        
            // Commits only if no step cancelled the transaction earlier; everything written above
            // becomes visible together.
            vendasMes.fechaTransacao();
        }
    }
}
