/*
 * Converts the payments of an external reservation into the list of payment records for a sale,
 * one record per accepted payment, card, financing, boleto or Pix entry. Each reservation payment
 * is routed by its upper-cased TipoDesc. Most routes load an operator fee row through
 * cTaxasJurosOperCC and work out gross and net amounts from it, using the agrupamento and onasys
 * entries that BuscarTipoPagamento returns. Static class state is written along the way:
 * JurosTaxas and descontoPagamento are replaced on every call, while pagamentoDiretoFornecedor is
 * only added to and never reset here. Store-credit payments produce no record; they go to
 * ContratoPagamentos and set the caller's pgtoCreditoLoja through the ref parameter.
 */
using API.Model;
using API.util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Web.Http;

namespace API.Model
{
    public static partial class IntegracaoFenvaVex
    {
        private static List<Pagamentos> GerarPagamento(ReservaFenvaVex reserva, VendasEmissivo venda, ref decimal pgtoCreditoLoja, ParametrosManuais param, int operadora)
        {
            // vendaE is used only for database work before the loop: the due-date calculation on
            // its transaction and, when a sale is being edited, the lookup of the amount already
            // billed.
            cVendasEmissivo vendaE = new cVendasEmissivo();
            // One working record is filled per accepted entry. After it is added to the list, it
            // is replaced by a fresh instance so the next entry cannot overwrite a record already
            // stored.
            Pagamentos pgtoVenda = new Pagamentos();
            List<Pagamentos> pgtoVendas = new List<Pagamentos>();

            // Reset at the start of each call so nothing from the previous reservation leaks into
            // this one; it is replaced again by the grouping below.
            JurosTaxas = new Juros();
            // Passes vendaE's transaction, so it has to run before fechaConexao closes that
            // object's connection further down.
            cVendasEmissivo.calculaDataVencimento(vendaE.trasacao, venda.idEmpresa, venda.dDataEmissao, 0, venda.idCliente, "", "", 0, 0, 0, 0, 0, 0, 0, 0, 0, "");

            // Stays 0 for a new sale. It is read only in the store-credit branch, where it seeds
            // the running credit total.
            decimal pagamentoEditarPGTO = 0;
            // A positive param.Venda means an existing sale is being edited, so the amount already
            // billed on it is fetched.
            if (param.Venda > 0)
                pagamentoEditarPGTO = vendaE.BuscarValorFaturadoDaVenda(param.Venda);

            // The connection is closed here; every later query opens and closes its own
            // cTaxasJurosOperCC object.
            vendaE.fechaConexao();

            // Holds the Id of the reservation payment currently being handled, for the
            // ContratoPagamentos calls.
            int idPgto = 0;
            decimal pgtoAnteriorCreditoLoja = 0;
            // Replaced by each BuscarTipoPagamento call. Every branch reads its "onasys" and
            // "agrupamento" keys, and a missing key throws KeyNotFoundException.
            Dictionary<string, string> tipoPagamento = new Dictionary<string, string>();

            // Negative Juros values are discounts. They are summed, except for payments whose form
            // is "Pagamento Agencia", and the sign is flipped to give a positive discount. For
            // example, Juros of -10 and -5 give descontoPagamento = 15.
            descontoPagamento = Convert.ToDecimal(reserva.Pagamentos.Where(x => x.Juros < 0 && x.CondicaoPagamento.FormaPagamento.Descricao != "Pagamento Agencia").Sum(x => x.Juros)) * -1;
            // Only payments with positive Juros are grouped by TipoDesc, and FirstOrDefault keeps
            // just the first group, so interest and fees from any other payment type are not
            // counted. For example, two card payments with Juros 3 and 2 and Taxas 1 and 1 give
            // juros 5 and taxas 2.
            JurosTaxas = reserva.Pagamentos.Where(x => x.Juros > 0).GroupBy(x => x.TipoDesc).Select(z => new Juros
            {
                juros = z.Sum(x => x.Juros),
                taxas = z.Sum(x => x.Taxas)
            }).FirstOrDefault();

            // FirstOrDefault returns null when no payment has positive Juros. Zero values are put
            // in its place so anything reading JurosTaxas later finds an object.
            if (JurosTaxas == null)
                JurosTaxas = new Juros
                {
                    juros = 0,
                    taxas = 0
                };

            // Inside the switch, continue moves on to the next reservation payment. The default
            // branch ends with break, which leaves the switch and has the same effect.
            for (int p = 0; p < reserva.Pagamentos.Count; p++)
            {
                // The match is on TipoDesc in upper case, so the labels below must be written in
                // upper case, accents included, to match.
                switch (reserva.Pagamentos[p].TipoDesc.ToUpper())
                {
                    case "CONTA CORRENTE":
                    case "CUENTA CORRIENTE":
                    case "FATURADO":
                    case "PAGAMENTO AGENCIA":
                    case "COMISSAO":
                        // Within the billed and agency group, only a condition of "FATURADO |
                        // BOLETO" produces a payment record. Every other condition in this group
                        // is handled as store credit in the else branch.
                        if (reserva.Pagamentos[p].CondicaoPagamento.Descricao.ToUpper() == "FATURADO | BOLETO")
                        {
                            // Billed boletos count only once confirmed; anything else is skipped
                            // without a record.
                            if (reserva.Pagamentos[p].StatusDesc != "CONFIRMADO")
                                continue;

                            // In this branch the lookup key is the condition description, not
                            // TipoDesc.
                            tipoPagamento = BuscarTipoPagamento(reserva.Pagamentos[p].CondicaoPagamento.Descricao.ToUpper());

                            cTaxasJurosOperCC ObjTaxas = new cTaxasJurosOperCC();
                            decimal valorTaxas = 0;
                            decimal valorPagamento = Convert.ToDecimal(reserva.Pagamentos[p].Valor);
                            // An onasys value of 0 means no operator is configured, so the sale's
                            // client id is used as the operator in its place. That id then drives
                            // both the fee lookup and IdOperadora.
                            int operedor = Convert.ToInt32(tipoPagamento["onasys"]) == 0 ? venda.idCliente : Convert.ToInt32(tipoPagamento["onasys"]);
                            ObjTaxas.addWhere("idparcela", reserva.Pagamentos[p].CondicaoPagamento.Parcelas);
                            ObjTaxas.addWhere("idoperadora", operedor);
                            // temregistro below tells whether a fee row exists for this number of
                            // installments and this operator.
                            ObjTaxas.CarregarObj();
                            ObjTaxas.fechaConexao();
                            if (ObjTaxas.temregistro)
                            {
                                // The fee is a percentage of the gross amount. For example, 1000
                                // at an ntaxaoperacao of 2.5 gives a fee of 25 and a net amount of
                                // 975.
                                valorTaxas = valorPagamento * (ObjTaxas.ntaxaoperacao / 100);
                            }

                            idPgto = reserva.Pagamentos[p].Id;
                            // No interest is applied on this path, so the record's juros is always
                            // 0.
                            int juros = 0;
                            var soma = valorPagamento - valorTaxas;

                            var DataPagamento = Convert.ToDateTime(reserva.DataPagamento);
                            pgtoVenda.idAgrupamentoPagamento = Convert.ToInt32(tipoPagamento["agrupamento"]);
                            pgtoVenda.IdOperadora = operedor;
                            pgtoVenda.nNumParcelas = reserva.Pagamentos[p].CondicaoPagamento.Parcelas;
                            // If no fee row was found, these rates are copied from the unloaded
                            // object as they are.
                            pgtoVenda.nTaxaCC = Convert.ToDouble(ObjTaxas.ntaxaoperacao);
                            pgtoVenda.nTaxaAntecip = Convert.ToDouble(ObjTaxas.ntaxaantecipacao);
                            pgtoVenda.nValorCartao = Convert.ToDouble(valorPagamento);
                            pgtoVenda.nValorCartaoMO = pgtoVenda.nValorCartao;
                            // Every record added, except the Pix routes, also adds its gross
                            // amount to the shared pagamentoDiretoFornecedor total.
                            pagamentoDiretoFornecedor += Convert.ToDecimal(pgtoVenda.nValorCartao);
                            pgtoVenda.nValorLiquido = Convert.ToDouble(soma);
                            pgtoVenda.nValorLiquidoMO = pgtoVenda.nValorLiquido;
                            pgtoVenda.dsTipo = "";
                            // The emission date and the first due date both come from the
                            // reservation's payment date.
                            pgtoVenda.dDataEmissao = DataPagamento.Equals(Convert.ToDateTime("0001-01-01")) ? reserva.DataPagamento.Value : DataPagamento;
                            pgtoVenda.dPrimeiroVcto = Convert.ToDateTime(reserva.DataPagamento);
                            pgtoVenda.idMoeda = 1;
                            pgtoVenda.nCambio = 0;
                            pgtoVenda.tpConta = 1;
                            pgtoVenda.dsnome = reserva.Pagamentos[p].PaxPagante.Nome + " " + reserva.Pagamentos[p].PaxPagante.Sobrenome;
                            pgtoVenda.dsemail = reserva.Pagamentos[p].PaxPagante.Email;
                            pgtoVenda.dstelefone = reserva.Pagamentos[p].PaxPagante.Celular;
                            // The due day is the day of the month of the payment date, so a
                            // payment on the 15th gives 15.
                            pgtoVenda.nDiaVencimentoCC = Convert.ToDateTime(reserva.DataPagamento).Day;
                            pgtoVenda.localizador = reserva.Id.ToString();
                            pgtoVenda.juros = Convert.ToDouble(juros);

                            // The instance is added to the list and then replaced, so the list
                            // keeps its own object for each payment.
                            pgtoVendas.Add(pgtoVenda);
                            pgtoVenda = new Pagamentos();
                        }
                        else
                        {
                            // When editing, the running credit total starts from the amount
                            // already billed. That value is read again for each store-credit
                            // payment, so earlier additions in the same call are dropped.
                            if (param.Venda > 0)
                            {
                                pgtoAnteriorCreditoLoja = pagamentoEditarPGTO;
                            }

                            // The caller's pgtoCreditoLoja is overwritten, not added to, so after
                            // the loop it holds the value of the last store-credit payment only.
                            pgtoCreditoLoja = Convert.ToDecimal(reserva.Pagamentos[p].Valor);
                            pgtoAnteriorCreditoLoja += pgtoCreditoLoja;

                            idPgto = reserva.Pagamentos[p].Id;
                            // Agency payments are flagged on the sale by storing the upper-cased
                            // form description in dsObservacoes2.
                            if (reserva.Pagamentos[p].CondicaoPagamento.FormaPagamento.Descricao.ToUpper() == "PAGAMENTO AGENCIA")
                                venda.dsObservacoes2 = reserva.Pagamentos[p].CondicaoPagamento.FormaPagamento.Descricao.ToUpper();

                            // The store-credit route adds no entry to the returned list. The
                            // payment is only passed to ContratoPagamentos with the flag true;
                            // every other call in this method passes false.
                            ContratoPagamentos(reserva, idPgto, pgtoVenda, true);
                        }
                        continue;
                    // Bank transfers must be "APROVADO", unlike the "CONFIRMADO" check on billed
                    // boletos, cash and PayPal.
                    case "DEPÓSITO/TRANSFERÊNCIA BANCÁRIA":
                        if (reserva.Pagamentos[p].StatusDesc != "APROVADO")
                            continue;

                        // Here the lookup key is the payment type, not the condition description.
                        tipoPagamento = BuscarTipoPagamento(reserva.Pagamentos[p].TipoDesc.ToUpper());
                        cTaxasJurosOperCC Oper = new cTaxasJurosOperCC();
                        Oper.addWhere("idparcela", reserva.Pagamentos[p].CondicaoPagamento.Parcelas);
                        Oper.addWhere("idoperadora", tipoPagamento["onasys"]);
                        Oper.CarregarObj();
                        Oper.fechaConexao();
                        idPgto = reserva.Pagamentos[p].Id;
                        int jurosDep = 0;
                        // ContratoPagamentos gets the working record before its fields are filled
                        // below.
                        ContratoPagamentos(reserva, idPgto, pgtoVenda, false);
                        decimal valorTaxasPGTO;
                        valorTaxasPGTO = 0;
                        decimal valorCartaoPGTO = Convert.ToDecimal(reserva.Pagamentos[p].Valor);
                        if (Oper.temregistro)
                        {
                            valorTaxasPGTO = valorCartaoPGTO * (Oper.ntaxaoperacao / 100);
                        }
                        decimal somaTaxaPGTO = valorCartaoPGTO - valorTaxasPGTO;

                        var DataPGTO = Convert.ToDateTime(reserva.DataPagamento);
                        pgtoVenda.idAgrupamentoPagamento = Convert.ToInt32(tipoPagamento["agrupamento"]);
                        // The accounting account is set to a fixed id on this path. The invoice
                        // path instead takes it from onasys, and IdOperadora is not set here.
                        pgtoVenda.idContaContabil = 136;
                        pgtoVenda.nNumParcelas = reserva.Pagamentos[p].CondicaoPagamento.Parcelas;
                        pgtoVenda.nTaxaCC = Convert.ToDouble(Oper.ntaxaoperacao);
                        pgtoVenda.nTaxaAntecip = Convert.ToDouble(Oper.ntaxaantecipacao);
                        pgtoVenda.nValorCartao = Convert.ToDouble(valorCartaoPGTO);
                        pgtoVenda.nValorCartaoMO = pgtoVenda.nValorCartao;
                        pagamentoDiretoFornecedor += Convert.ToDecimal(pgtoVenda.nValorCartao);
                        pgtoVenda.nValorLiquido = Convert.ToDouble(somaTaxaPGTO);
                        pgtoVenda.nValorLiquidoMO = pgtoVenda.nValorLiquido;
                        pgtoVenda.dsTipo = "";
                        pgtoVenda.dDataEmissao = DataPGTO.Equals(Convert.ToDateTime("0001-01-01")) ? reserva.DataPagamento.Value : DataPGTO;
                        pgtoVenda.dPrimeiroVcto = Convert.ToDateTime(reserva.DataPagamento);
                        pgtoVenda.idMoeda = 1;
                        pgtoVenda.nCambio = 0;
                        pgtoVenda.tpConta = 1;
                        pgtoVenda.nDiaVencimentoCC = Convert.ToDateTime(reserva.DataPagamento).Day;
                        pgtoVenda.localizador = reserva.Id.ToString();
                        pgtoVenda.juros = Convert.ToDouble(jurosDep);

                        pgtoVendas.Add(pgtoVenda);
                        pgtoVenda = new Pagamentos();
                        continue;
                    // Cash payments follow the same fee calculation as transfers, but they need
                    // "CONFIRMADO" and they record the payer's contact details.
                    case "A VISTA":
                        if (reserva.Pagamentos[p].StatusDesc != "CONFIRMADO") continue;

                        tipoPagamento = BuscarTipoPagamento(reserva.Pagamentos[p].TipoDesc.ToUpper());
                        cTaxasJurosOperCC OperAVista = new cTaxasJurosOperCC();
                        decimal valorTaxasAVista;
                        valorTaxasAVista = 0;
                        decimal valorCartaoAVista = Convert.ToDecimal(reserva.Pagamentos[p].Valor);
                        OperAVista.addWhere("idparcela", reserva.Pagamentos[p].CondicaoPagamento.Parcelas);
                        OperAVista.addWhere("idoperadora", tipoPagamento["onasys"]);
                        OperAVista.CarregarObj();
                        OperAVista.fechaConexao();

                        if (OperAVista.temregistro)
                        {
                            valorTaxasAVista = valorCartaoAVista * (OperAVista.ntaxaoperacao / 100);
                        }

                        idPgto = reserva.Pagamentos[p].Id;
                        int jurosAVista = 0;
                        decimal somaTaxaAVista = valorCartaoAVista - valorTaxasAVista;

                        var DataAVista = Convert.ToDateTime(reserva.DataPagamento);
                        pgtoVenda.idAgrupamentoPagamento = Convert.ToInt32(tipoPagamento["agrupamento"]);
                        pgtoVenda.nNumParcelas = reserva.Pagamentos[p].CondicaoPagamento.Parcelas;
                        pgtoVenda.nTaxaCC = Convert.ToDouble(OperAVista.ntaxaoperacao);
                        pgtoVenda.nTaxaAntecip = Convert.ToDouble(OperAVista.ntaxaantecipacao);
                        pgtoVenda.nValorCartao = Convert.ToDouble(valorCartaoAVista);
                        pgtoVenda.nValorCartaoMO = pgtoVenda.nValorCartao;
                        pagamentoDiretoFornecedor += Convert.ToDecimal(pgtoVenda.nValorCartao);
                        pgtoVenda.nValorLiquido = Convert.ToDouble(somaTaxaAVista);
                        pgtoVenda.nValorLiquidoMO = pgtoVenda.nValorLiquido;
                        pgtoVenda.dsTipo = "";
                        pgtoVenda.dDataEmissao = DataAVista.Equals(Convert.ToDateTime("0001-01-01")) ? reserva.DataPagamento.Value : DataAVista;
                        pgtoVenda.dPrimeiroVcto = Convert.ToDateTime(reserva.DataPagamento);
                        pgtoVenda.idMoeda = 1;
                        pgtoVenda.nCambio = 0;
                        pgtoVenda.tpConta = 1;
                        pgtoVenda.dsnome = reserva.Pagamentos[p].PaxPagante.Nome + " " + reserva.Pagamentos[p].PaxPagante.Sobrenome;
                        pgtoVenda.dsemail = reserva.Pagamentos[p].PaxPagante.Email;
                        pgtoVenda.dstelefone = reserva.Pagamentos[p].PaxPagante.Celular;
                        pgtoVenda.nDiaVencimentoCC = Convert.ToDateTime(reserva.DataPagamento).Day;
                        pgtoVenda.localizador = reserva.Id.ToString();
                        pgtoVenda.juros = Convert.ToDouble(jurosAVista);

                        pgtoVendas.Add(pgtoVenda);
                        pgtoVenda = new Pagamentos();
                        continue;
                    // PayPal records carry no operator fee. The gross and net amounts are equal
                    // and both rates are 0.
                    case "PAYPAL":
                        if (reserva.Pagamentos[p].StatusDesc != "CONFIRMADO")
                            continue;

                        tipoPagamento = BuscarTipoPagamento(reserva.Pagamentos[p].CondicaoPagamento.Descricao.ToUpper());
                        new cTaxasJurosOperCC();
                        decimal valorTaxasPaypal;
                        // With the fee fixed at 0, somaTaxa equals the payment value. For example,
                        // 500 gives a gross and net of 500.
                        valorTaxasPaypal = 0;
                        decimal valorCartaoPaypal = Convert.ToDecimal(reserva.Pagamentos[p].Valor);

                        idPgto = reserva.Pagamentos[p].Id;
                        int juroSys = 0;
                        decimal somaTaxa = valorCartaoPaypal - valorTaxasPaypal;

                        var DataPay = Convert.ToDateTime(reserva.DataPagamento);
                        pgtoVenda.idAgrupamentoPagamento = Convert.ToInt32(tipoPagamento["agrupamento"]);
                        pgtoVenda.IdOperadora = Convert.ToInt32(tipoPagamento["onasys"]);
                        pgtoVenda.nNumParcelas = reserva.Pagamentos[p].CondicaoPagamento.Parcelas;
                        pgtoVenda.nTaxaCC = 0;
                        pgtoVenda.nTaxaAntecip = 0;
                        pgtoVenda.nValorCartao = Convert.ToDouble(valorCartaoPaypal);
                        pgtoVenda.nValorCartaoMO = pgtoVenda.nValorCartao;
                        pagamentoDiretoFornecedor += Convert.ToDecimal(pgtoVenda.nValorCartao);
                        pgtoVenda.nValorLiquido = Convert.ToDouble(somaTaxa);
                        pgtoVenda.nValorLiquidoMO = pgtoVenda.nValorLiquido;
                        pgtoVenda.dsTipo = "";
                        pgtoVenda.dDataEmissao = DataPay.Equals(Convert.ToDateTime("0001-01-01")) ? reserva.DataPagamento.Value : DataPay;
                        pgtoVenda.dPrimeiroVcto = Convert.ToDateTime(reserva.DataPagamento);
                        pgtoVenda.idMoeda = 1;
                        pgtoVenda.nCambio = 0;
                        pgtoVenda.tpConta = 1;
                        // The card number field is filled with "0", since there is no card behind
                        // this payment.
                        pgtoVenda.nNumeroCartao = "0";
                        pgtoVenda.dsnome = reserva.Pagamentos[p].PaxPagante.Nome + " " + reserva.Pagamentos[p].PaxPagante.Sobrenome;
                        pgtoVenda.dsemail = reserva.Pagamentos[p].PaxPagante.Email;
                        pgtoVenda.dstelefone = reserva.Pagamentos[p].PaxPagante.Celular;
                        pgtoVenda.nDiaVencimentoCC = Convert.ToDateTime(reserva.DataPagamento).Day;
                        pgtoVenda.localizador = reserva.Id.ToString();
                        pgtoVenda.juros = Convert.ToDouble(juroSys);

                        pgtoVendas.Add(pgtoVenda);
                        pgtoVenda = new Pagamentos();
                        continue;
                    // Pix at the top level is built entirely by Pagamentos.Pix from the payment,
                    // the payment date and the reservation id. There is no status filter on this
                    // path and no addition to pagamentoDiretoFornecedor.
                    case "PIX":
                        pgtoVendas.Add(pgtoVenda.Pix(reserva.Pagamentos[p], reserva.DataPagamento, reserva.Id));
                        continue;
                    case "INVOICE UNITED STATES - PAYMENT WIRE":
                    case "INVOICE CANADA - PAYMENT WIRE":
                        //confirmação de terceiros
                    case "CONFIRMACAO_TERCEIROS":
                        // Wire invoices and third-party confirmations share this path and need
                        // "APROVADO".
                        if (reserva.Pagamentos[p].StatusDesc != "APROVADO") continue;

                        //Vem como invoice mas na nossa base é faturado
                        tipoPagamento = BuscarTipoPagamento(reserva.Pagamentos[p].CondicaoPagamento.Descricao.ToUpper());
                        // The fee row is looked up with the operator from onasys, and the same
                        // onasys value is also stored as the accounting account below.
                        cTaxasJurosOperCC OperTransferencia = new cTaxasJurosOperCC();
                        OperTransferencia.addWhere("idparcela", reserva.Pagamentos[p].CondicaoPagamento.Parcelas);
                        OperTransferencia.addWhere("idoperadora", tipoPagamento["onasys"]);
                        OperTransferencia.CarregarObj();
                        OperTransferencia.fechaConexao();
                        idPgto = reserva.Pagamentos[p].Id;
                        int jurosTransf = 0;
                        ContratoPagamentos(reserva, idPgto, pgtoVenda, false);
                        decimal valorTaxasTransf;
                        valorTaxasTransf = 0;
                        // jurosTransf is 0, so the gross amount equals the payment value. For
                        // example, 800 at a rate of 1 gives a fee of 8 and a net amount of 792.
                        decimal valorCartaoTransf = Convert.ToDecimal(reserva.Pagamentos[p].Valor) + Convert.ToDecimal(jurosTransf);
                        if (OperTransferencia.temregistro)
                        {
                            valorTaxasTransf = valorCartaoTransf * (OperTransferencia.ntaxaoperacao / 100);
                        }
                        decimal somaTransf = valorCartaoTransf - valorTaxasTransf;

                        var DataTransferencia = Convert.ToDateTime(reserva.DataPagamento);
                        pgtoVenda.idAgrupamentoPagamento = Convert.ToInt32(tipoPagamento["agrupamento"]);
                        pgtoVenda.idContaContabil = Convert.ToInt32(tipoPagamento["onasys"]);
                        pgtoVenda.nNumParcelas = reserva.Pagamentos[p].CondicaoPagamento.Parcelas;
                        pgtoVenda.nTaxaCC = Convert.ToDouble(OperTransferencia.ntaxaoperacao);
                        pgtoVenda.nTaxaAntecip = Convert.ToDouble(OperTransferencia.ntaxaantecipacao);
                        pgtoVenda.nValorCartao = Convert.ToDouble(valorCartaoTransf);
                        pgtoVenda.nValorCartaoMO = pgtoVenda.nValorCartao;
                        pagamentoDiretoFornecedor += Convert.ToDecimal(pgtoVenda.nValorCartao);
                        pgtoVenda.nValorLiquido = Convert.ToDouble(somaTransf);
                        pgtoVenda.nValorLiquidoMO = pgtoVenda.nValorLiquido;
                        pgtoVenda.dsTipo = "";
                        pgtoVenda.dDataEmissao = DataTransferencia.Equals(Convert.ToDateTime("0001-01-01")) ? reserva.DataPagamento.Value : DataTransferencia;
                        pgtoVenda.dPrimeiroVcto = Convert.ToDateTime(reserva.DataPagamento);
                        pgtoVenda.idMoeda = 1;
                        pgtoVenda.nCambio = 0;
                        pgtoVenda.tpConta = 1;
                        pgtoVenda.nDiaVencimentoCC = Convert.ToDateTime(reserva.DataPagamento).Day;
                        pgtoVenda.localizador = reserva.Id.ToString();
                        pgtoVenda.juros = Convert.ToDouble(jurosTransf);

                        pgtoVendas.Add(pgtoVenda);
                        pgtoVenda = new Pagamentos();
                        continue;
                    // Any type not listed above lands here and is decided by which detail
                    // collection is non-empty, checked in order: cards, financings, boletos, Pix.
                    default:
                        // This runs for every unlisted payment before any status check, so the
                        // credit total also includes payments that later produce no record.
                        pgtoAnteriorCreditoLoja += Convert.ToDecimal(reserva.Pagamentos[p].Valor);

                        //Cartões
                        if (reserva.Pagamentos[p].Cartoes.Any())
                        {
                            // Each card of the payment produces its own record, and every one of
                            // those records takes the payment-level Valor, Juros and Taxas.
                            for (int c = 0; c < reserva.Pagamentos[p].Cartoes.Count; c++)
                            {
                                // The approval status belongs to the payment, not the card, so
                                // either all of its cards are recorded or none are.
                                if (reserva.Pagamentos[p].StatusDesc == "APROVADO")
                                {
                                    var web = reserva.Pagamentos[p].Cartoes[c].WebServiceDesc;
                                    // Payments processed by Mercado Pago, PagSeguro or Barte are
                                    // looked up by gateway name; any other card is looked up by
                                    // its brand.
                                    tipoPagamento = BuscarTipoPagamento(web == "Mercado Pago" ? web : web == "PagSeguro" ? web : web == "Barte" ? web : reserva.Pagamentos[p].Cartoes[c].Bandeira);
                                    cTaxasJurosOperCC ObjTaxas = new cTaxasJurosOperCC();
                                    ObjTaxas.addWhere("idparcela", reserva.Pagamentos[p].CondicaoPagamento.Parcelas);
                                    ObjTaxas.addWhere("idoperadora", tipoPagamento["onasys"]);
                                    ObjTaxas.CarregarObj();
                                    ObjTaxas.fechaConexao();
                                    idPgto = reserva.Pagamentos[p].Id;

                                    // A Juros of -1 or less is passed to Utils.OnException with
                                    // BadRequest. Values between -1 and 0 are allowed through.
                                    if (reserva.Pagamentos[p].Juros <= -1)
                                    {
                                        Utils.OnException(reserva, $"#Pagamento Cartões Inválido - Juros Negativo: {reserva.Pagamentos[p].Juros}", HttpStatusCode.BadRequest, true);
                                    }

                                    double juros = reserva.Pagamentos[p].Juros;
                                    double taxas = reserva.Pagamentos[p].Taxas;
                                    ContratoPagamentos(reserva, idPgto, pgtoVenda, false);
                                    double valorTaxas;
                                    valorTaxas = 0;
                                    // The gross card amount adds the fees and interest to the
                                    // value. For example, Valor 1000, Taxas 20 and Juros 30 give
                                    // 1050. At a rate of 3 the fee is 31.5, so the net amount is
                                    // 1018.5. This branch computes in double, while the others use
                                    // decimal.
                                    double valorCartao = reserva.Pagamentos[p].Valor + taxas + juros;
                                    if (ObjTaxas.temregistro)
                                    {
                                        valorTaxas = valorCartao * Convert.ToDouble(ObjTaxas.ntaxaoperacao / 100);
                                    }
                                    double soma = valorCartao - valorTaxas;

                                    // The card's own transaction date is used when it is set. The
                                    // 0001-01-01 default falls back to the reservation's payment
                                    // date.
                                    var DataCartoes = reserva.Pagamentos[p].Cartoes[c].DateTransacao;
                                    pgtoVenda.idAgrupamentoPagamento = Convert.ToInt32(tipoPagamento["agrupamento"]);
                                    pgtoVenda.IdOperadora = Convert.ToInt32(tipoPagamento["onasys"]);
                                    pgtoVenda.nNumParcelas = reserva.Pagamentos[p].CondicaoPagamento.Parcelas;
                                    pgtoVenda.nTaxaCC = Convert.ToDouble(ObjTaxas.ntaxaoperacao);
                                    pgtoVenda.nTaxaAntecip = Convert.ToDouble(ObjTaxas.ntaxaantecipacao);
                                    pgtoVenda.nValorCartao = valorCartao;
                                    pgtoVenda.nValorCartaoMO = pgtoVenda.nValorCartao; 
                                    pagamentoDiretoFornecedor += Convert.ToDecimal(pgtoVenda.nValorCartao);
                                    pgtoVenda.nValorLiquido = Convert.ToDouble(soma);
                                    pgtoVenda.nValorLiquidoMO = pgtoVenda.nValorLiquido; 
                                    pgtoVenda.dsTipo = "C";
                                    pgtoVenda.dDataEmissao = DataCartoes.Equals(Convert.ToDateTime("0001-01-01")) ? reserva.DataPagamento.Value : DataCartoes;
                                    pgtoVenda.dPrimeiroVcto = Convert.ToDateTime(reserva.DataPagamento);
                                    pgtoVenda.nNumeroCartao = reserva.Pagamentos[p].Cartoes[c].Numero;
                                    var extrasIntegrador = !string.IsNullOrEmpty(reserva.Pagamentos[p].Cartoes[c].ExtrasIntegrador) ? reserva.Pagamentos[p].Cartoes[c].ExtrasIntegrador : "";
                                    // The authorization code is the text before the first '/' of
                                    // ExtrasIntegrador. For example, "ABC123/xyz" gives "ABC123",
                                    // and empty extras give "".
                                    pgtoVenda.dsAutorizacao = extrasIntegrador.Length > 0 ? extrasIntegrador.Split('/')[0] : "";
                                    pgtoVenda.idMoeda = 1;
                                    pgtoVenda.nCambio = 0;
                                    pgtoVenda.tpConta = 1;
                                    // For cards the name comes from the card record, not from the
                                    // paying passenger.
                                    pgtoVenda.dsnome = reserva.Pagamentos[p].Cartoes[c].Nome;
                                    pgtoVenda.nDiaVencimentoCC = Convert.ToDateTime(reserva.DataPagamento).Day;
                                    pgtoVenda.localizador = reserva.Id.ToString();
                                    pgtoVenda.juros = Convert.ToDouble(juros);

                                    pgtoVendas.Add(pgtoVenda);
                                    pgtoVenda = new Pagamentos();
                                }
                            }
                        }
                        // Financiamentos
                        else if (reserva.Pagamentos[p].Financiamentos.Any())
                        {
                            // Each financing produces a record. The fee row is looked up by the
                            // financing's own Parcelas, while nNumParcelas is taken from the
                            // payment condition.
                            for (int f = 0; f < reserva.Pagamentos[p].Financiamentos.Count; f++)
                            {
                                tipoPagamento = BuscarTipoPagamento("Financiamento");
                                cTaxasJurosOperCC ObjTaxas = new cTaxasJurosOperCC();
                                idPgto = reserva.Pagamentos[p].Id;
                                ContratoPagamentos(reserva, idPgto, pgtoVenda, false);
                                ObjTaxas.addWhere("idparcela", reserva.Pagamentos[p].Financiamentos[f].Parcelas);
                                ObjTaxas.addWhere("idoperadora", tipoPagamento["onasys"]);
                                ObjTaxas.CarregarObj();
                                ObjTaxas.fechaConexao();
                                decimal valorTaxasFinanc;
                                valorTaxasFinanc = 0;
                                // For financings the gross amount starts from ValorComJuros, and
                                // the payment's Taxas are treated as financing interest.
                                decimal valorCartaoFinanc = Convert.ToDecimal(reserva.Pagamentos[p].ValorComJuros);
                                decimal valorEntrada = Convert.ToDecimal(reserva.Pagamentos[p].Financiamentos[f].ValorEntrada);
                                decimal jurosFinanc = Convert.ToDecimal(reserva.Pagamentos[p].Taxas);
                                if (ObjTaxas.temregistro)
                                {
                                    // The fee is charged on ValorComJuros only. For example,
                                    // ValorComJuros 1200, Taxas 50 and a rate of 2 give a fee of
                                    // 24. The record then shows nValorCartao 1250 and
                                    // nValorLiquido 1176.
                                    valorTaxasFinanc = valorCartaoFinanc * (ObjTaxas.ntaxaoperacao / 100);
                                }
                                decimal somaFinanc = valorCartaoFinanc - valorTaxasFinanc;

                                if (reserva.Pagamentos[p].Juros <= -1)
                                {
                                    Utils.OnException(reserva, $"#Pagamento Financiamento Inválido - Juros Negativo: {reserva.Pagamentos[p].Juros}", HttpStatusCode.BadRequest, true);
                                }
                                // Both branches end up with the absolute value of Juros. For
                                // example, -0.5 gives 0.5 and 3 gives 3. This value is stored as
                                // the record's juros.
                                double descontoFinanc = reserva.Pagamentos[p].Juros < 0 ? reserva.Pagamentos[p].Juros * -1: (reserva.Pagamentos[p].Juros >= 0 ? reserva.Pagamentos[p].Juros : 0);
                                pgtoVenda.idAgrupamentoPagamento = Convert.ToInt32(tipoPagamento["agrupamento"]);
                                pgtoVenda.IdOperadora = Convert.ToInt32(tipoPagamento["onasys"]);
                                pgtoVenda.nNumParcelas = reserva.Pagamentos[p].CondicaoPagamento.Parcelas;
                                pgtoVenda.nTaxaCC = Convert.ToDouble(ObjTaxas.ntaxaoperacao);
                                pgtoVenda.nTaxaAntecip = Convert.ToDouble(ObjTaxas.ntaxaantecipacao);
                                pgtoVenda.nValorCartao = Convert.ToDouble(valorCartaoFinanc + jurosFinanc);
                                pgtoVenda.nValorCartaoMO = pgtoVenda.nValorCartao;
                                pagamentoDiretoFornecedor += Convert.ToDecimal(pgtoVenda.nValorCartao);
                                pgtoVenda.nValorLiquido = Convert.ToDouble(somaFinanc);
                                pgtoVenda.nValorLiquidoMO = pgtoVenda.nValorLiquido; 
                                pgtoVenda.dsTipo = "C";
                                // Financing records are dated one month before the first
                                // installment, and the due day is that installment's day of the
                                // month.
                                pgtoVenda.dDataEmissao = reserva.Pagamentos[p].Financiamentos[f].DataPrimeiroVencimento.AddMonths(-1);
                                pgtoVenda.dPrimeiroVcto = reserva.Pagamentos[p].Financiamentos[f].DataPrimeiroVencimento;
                                pgtoVenda.idMoeda = 1;
                                pgtoVenda.nCambio = 0;
                                pgtoVenda.tpConta = 1;
                                // The CPF is stored after RemoveCaracterEspeciais, so punctuation
                                // is stripped before it is saved.
                                pgtoVenda.dscpfcnpj = Seguranca.funcoes.RemoveCaracterEspeciais(reserva.Pagamentos[p].Financiamentos[f].CPF);
                                pgtoVenda.dsnome = reserva.Pagamentos[p].Financiamentos[f].Nome + " " + reserva.Pagamentos[p].Financiamentos[f].Sobrenome;
                                pgtoVenda.dsemail = reserva.Pagamentos[p].Financiamentos[f].Email;
                                pgtoVenda.dstelefone = reserva.Pagamentos[p].Financiamentos[f].Celular;
                                pgtoVenda.nDiaVencimentoCC = reserva.Pagamentos[p].Financiamentos[f].DataPrimeiroVencimento.Day;
                                pgtoVenda.localizador = reserva.Id.ToString();
                                pgtoVenda.juros = Convert.ToDouble(descontoFinanc);
                                pgtoVenda.ValorEntrada = Convert.ToDouble(valorEntrada);

                                pgtoVendas.Add(pgtoVenda);
                                pgtoVenda = new Pagamentos();
                            }
                        }
                        //Boleto
                        else if (reserva.Pagamentos[p].Boletos.Any())
                        {
                            // Each boleto produces a record. Every record repeats the
                            // payment-level Valor, with no fee, so the gross and net amounts are
                            // equal.
                            foreach (Boleto boleto in reserva.Pagamentos[p].Boletos)
                            {
                                tipoPagamento = BuscarTipoPagamento("Boletos");

                                idPgto = reserva.Pagamentos[p].Id;
                                ContratoPagamentos(reserva, idPgto, pgtoVenda, false);
                                decimal valorBoletos = Convert.ToDecimal(reserva.Pagamentos[p].Valor);
                                decimal SomaBoletos = valorBoletos;

                                var cpfBoleto = reserva.Pagamentos[p].PaxPagante.CPF;
                                // A missing CPF becomes an empty string before it is stripped.
                                cpfBoleto = string.IsNullOrEmpty(cpfBoleto) ? "" : cpfBoleto;
                                pgtoVenda.idAgrupamentoPagamento = Convert.ToInt32(tipoPagamento["agrupamento"]);
                                pgtoVenda.idContaContabil = Convert.ToInt32(tipoPagamento["onasys"]);
                                // The boleto's linha digitável is stored in the card-number field.
                                pgtoVenda.nNumeroCartao = boleto.LinhaDigitavel;
                                pgtoVenda.nNumParcelas = reserva.Pagamentos[p].CondicaoPagamento.Parcelas;
                                pgtoVenda.nTaxaCC = 0;
                                pgtoVenda.nTaxaAntecip = 0;
                                pgtoVenda.nValorCartao = Convert.ToDouble(valorBoletos);
                                pgtoVenda.nValorCartaoMO = pgtoVenda.nValorCartao;
                                pagamentoDiretoFornecedor += Convert.ToDecimal(pgtoVenda.nValorCartao);
                                pgtoVenda.nValorLiquido = Convert.ToDouble(SomaBoletos);
                                pgtoVenda.nValorLiquidoMO = pgtoVenda.nValorLiquido; 
                                pgtoVenda.dsTipo = "C";
                                pgtoVenda.dDataEmissao = Convert.ToDateTime(reserva.DataPagamento);
                                // The first due date and the due day come from this boleto's own
                                // Vencimento; only the emission date comes from the reservation.
                                pgtoVenda.dPrimeiroVcto = Convert.ToDateTime(boleto.Vencimento);
                                pgtoVenda.idMoeda = 1;
                                pgtoVenda.nCambio = 0;
                                pgtoVenda.tpConta = 1;
                                pgtoVenda.localizador = reserva.Id.ToString();
                                pgtoVenda.dscpfcnpj = Seguranca.funcoes.RemoveCaracterEspeciais(cpfBoleto);
                                pgtoVenda.dsnome = reserva.Pagamentos[p].PaxPagante.Nome + " " + reserva.Pagamentos[p].PaxPagante.Sobrenome;
                                pgtoVenda.dsemail = reserva.Pagamentos[p].PaxPagante.Email;
                                pgtoVenda.dstelefone = reserva.Pagamentos[p].PaxPagante.Telefone;
                                pgtoVenda.nDiaVencimentoCC = Convert.ToDateTime(boleto.Vencimento).Day;

                                pgtoVendas.Add(pgtoVenda);
                                pgtoVenda = new Pagamentos();
                            }
                        }
                        //Pix
                        else if (reserva.Pagamentos[p].PagamentoPixs.Any())
                        {
                            // Each Pix record produces an entry. Unlike the other routes, these
                            // entries do not add to pagamentoDiretoFornecedor.
                            foreach (PagamentoPix pix in reserva.Pagamentos[p].PagamentoPixs)
                            {
                                string TipoPagamento = reserva.Pagamentos[p].CondicaoPagamento.Descricao.ToUpper();
                                tipoPagamento = BuscarTipoPagamento("PIX");

                                double valorBoletos = !string.IsNullOrEmpty(pix.ValorOriginal) ? Convert.ToDouble(pix.ValorOriginal.Replace(".", ",")) : reserva.Pagamentos[p].Valor;
                                double SomaBoletos = valorBoletos;

                                // The debtor CPF from the Pix record wins; the paying passenger's
                                // CPF is the fallback.
                                var cpfBoleto = !string.IsNullOrEmpty(pix.DevedorCpf) ? pix.DevedorCpf : reserva.Pagamentos[p].PaxPagante.CPF;
                                pgtoVenda.idAgrupamentoPagamento = Convert.ToInt32(tipoPagamento["agrupamento"]);
                                pgtoVenda.idContaContabil = Convert.ToInt32(tipoPagamento["onasys"]);
                                // The transaction id is stored in the card-number field and the
                                // Pix key in dsAutorizacao.
                                pgtoVenda.nNumeroCartao = pix.Txid;
                                pgtoVenda.dsAutorizacao = pix.Chave;
                                pgtoVenda.nNumParcelas = reserva.Pagamentos[p].CondicaoPagamento.Parcelas;
                                pgtoVenda.nTaxaCC = 0;
                                pgtoVenda.nTaxaAntecip = 0;
                                pgtoVenda.nValorCartao = valorBoletos;
                                pgtoVenda.nValorCartaoMO = pgtoVenda.nValorCartao;
                                pgtoVenda.nValorLiquido = SomaBoletos;
                                pgtoVenda.nValorLiquidoMO = pgtoVenda.nValorLiquido;
                                pgtoVenda.dsTipo = "C";
                                pgtoVenda.dDataEmissao = Convert.ToDateTime(reserva.DataPagamento);
                                // The due date is the time the payment was created, not a real due
                                // date, and nDiaVencimentoCC is derived from it below.
                                pgtoVenda.dPrimeiroVcto = Convert.ToDateTime(reserva.Pagamentos[p].Alteracoes.CriadoEm);
                                pgtoVenda.idMoeda = 1;
                                pgtoVenda.nCambio = 0;
                                pgtoVenda.tpConta = 1;
                                pgtoVenda.localizador = reserva.Id.ToString();
                                pgtoVenda.dscpfcnpj = Seguranca.funcoes.RemoveCaracterEspeciais(cpfBoleto);
                                pgtoVenda.dsemail = reserva.Pagamentos[p].PaxPagante.Email;
                                pgtoVenda.dstelefone = reserva.Pagamentos[p].PaxPagante.Telefone;
                                if (reserva.Pagamentos[p].PagamentoPixs.Count > 0)
                                {
                                    // The name comes from the first Pix record's debtor name,
                                    // whichever record is being processed. If it is empty, the
                                    // passenger's full name is used.
                                    pgtoVenda.dsnome = (!string.IsNullOrEmpty(reserva.Pagamentos[p].PagamentoPixs[0].DevedorNome)) ? reserva.Pagamentos[p].PagamentoPixs[0].DevedorNome : reserva.Pagamentos[p].PaxPagante.Nome + " " + reserva.Pagamentos[p].PaxPagante.Sobrenome;
                                }
                                else
                                {
                                    pgtoVenda.dsnome = reserva.Pagamentos[p].PaxPagante.Nome + " " + reserva.Pagamentos[p].PaxPagante.Sobrenome;
                                }
                                pgtoVenda.nDiaVencimentoCC = pgtoVenda.dPrimeiroVcto.Day;

                                pgtoVendas.Add(pgtoVenda);
                                pgtoVenda = new Pagamentos();
                            }
                        }
                        else
                        {
                            // A payment with an unlisted type and no cards, financings, boletos or
                            // Pix records is passed to Utils.OnException with PaymentRequired.
                            Utils.OnException(reserva, $"#Não foi encontrado o tipo do pagamento", HttpStatusCode.PaymentRequired, true);
                        }
                        
                        break;
                }
            }
            // Records come back in the order of the reservation payments, and within a payment in
            // the order of its cards, financings, boletos or Pix records.
            return pgtoVendas;
        }
    }
}
