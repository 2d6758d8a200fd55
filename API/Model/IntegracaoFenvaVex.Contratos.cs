/*
 * Records a payment's contract signature data and looks up integrator data for a payment type.
 * ContratoPagamentos finds the contract linked to a payment id, takes the first signature whose
 * TipoPessoaAssinatrua is 0, and writes its contract id and status text either into the partial
 * class's own fields (when faturado is true) or into the given Pagamentos object.
 * BuscarTipoPagamento queries cIntegrador for a payment type, falls back to a fixed key when
 * nothing is found, and returns the first row.
 */
using API.util;
using Newtonsoft.Json;
using RestSharp;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;

namespace API.Model
{
    public static partial class IntegracaoFenvaVex
    {
        private static void ContratoPagamentos(ReservaFenvaVex reserva, int pagamentoId, Pagamentos pagamentos, bool faturado = false)
        {
            try
            {
                if (reserva.Contratos.Count > 0)
                {
                    // The gate checks the first contract's signatures or the matched
                    // contract's, and when it fails nothing is written, so earlier values stay.
                    if (reserva.Contratos[0].Assinaturas.Count > 0
                        || reserva.Contratos.Any(cont => cont.ReservaPagamentoId == pagamentoId && cont.Assinaturas.Count > 0))
                    {
                        var asList = new List<Assinatura>();

                        // If the gate passed only through the first contract and no contract
                        // matches pagamentoId, asList stays empty, so contract id 0 and an empty
                        // status are written.
                        var contratos = reserva.Contratos
                                             .Where(cont => cont.ReservaPagamentoId == pagamentoId)
                                             .ToList();

                        if (contratos.Count > 0)
                        {
                            // Only the first matching contract is read, and only its signatures
                            // with TipoPessoaAssinatrua 0 count.
                            asList = contratos[0].Assinaturas
                                                 .Where(ass => ass.TipoPessoaAssinatrua == 0)
                                                 .ToList();
                        }

                        if (faturado)
                        {
                            contratoVenda = asList.Count > 0 ? asList[0].ContratoId : 0;
                            _pagamentoId = pagamentoId;
                            // Status 0 maps to "Pendente", 1 to "Confirmado", and any other value,
                            // such as 2, to "Cancelado".
                            statusContrato = asList.Count > 0
                                             ? asList[0].Status == 0
                                                                 ? "Pendente"
                                                                 : asList[0].Status == 1 ? "Confirmado" : "Cancelado"
                                             : "";
                        }
                        else
                        {
                            pagamentos.contrato = asList.Count > 0 ? asList[0].ContratoId : 0;
                            pagamentos.pagamentoId = pagamentoId;
                            pagamentos.statusContrato = asList.Count > 0
                                             ? asList[0].Status == 0
                                                                 ? "Pendente"
                                                                 : asList[0].Status == 1 ? "Confirmado" : "Cancelado"
                                             : "";
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure is passed to Utils.OnException with PaymentRequired and throwHttp
                // set, rather than being swallowed.
                Utils.OnException(reserva, "#Erro ao salvar dados do contrato", HttpStatusCode.PaymentRequired, throwHttp: true);
            }
        }
        private static Dictionary<string, string> BuscarTipoPagamento(string tipoPagamento)
        {

            var geradorCliente = new cIntegrador();
            var dadosCliente = new List<Dictionary<string, string>>();
            dadosCliente = geradorCliente.BuscarDadosIntegrador(tipoPagamento, emGeral: false);
            if (dadosCliente.Count == 0)
            {
                // A second lookup with a fixed key runs only when the first returns no rows.
                dadosCliente = geradorCliente.BuscarDadosIntegrador("fornecedordecartaonaolocalizado", emGeral: false);
            }
            // The transaction is closed after both lookups and before the result is returned.
            geradorCliente.fechaTransacao();
            // Only the first row is used; if neither lookup finds rows, the caller gets an empty
            // dictionary rather than null.
            return dadosCliente.Count > 0 ? dadosCliente[0] : new Dictionary<string, string>();
        }
    }
}
