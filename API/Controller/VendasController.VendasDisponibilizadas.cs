/*
 * Serves web API endpoints for sales. It lists released sales for a guide on one day and turns one
 * released sale's rows into a main passenger plus a list of services. It also records sales sent
 * by the app item by item, fetches a public key from PagSeguro and logs Bitrix webhook messages.
 * The read endpoints hand their input straight to cVendaItensReceptivo queries. The write
 * endpoints catch exceptions and report the outcome through a status code and message inside the
 * returned object, so the HTTP call itself still succeeds. Each request creates its own
 * data-access objects.
 */
using Newtonsoft.Json.Linq;
using API.Model;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using API.Model.PagSeguro;
using static API.Model.ImportacaoAPP;
using Newtonsoft.Json;
using RestSharp;

namespace API.Controller
{
    public partial class VendasController : ApiController
    {
        [Authorize]
        [HttpPost]
        [Route("BuscarVendasDisponibilizadas")]
        public List<Dictionary<string, dynamic>> BuscarVendasDisponibilizadas([FromBody] JObject data)
        {
            cVendaItensReceptivo venda = new cVendaItensReceptivo();
            // Formatting as yyyy-MM-dd drops any time of day, so the query matches on the calendar
            // day only. A missing key yields a null token, which Convert.ToDateTime turns into
            // DateTime.MinValue.
            string dtApresentacao = Convert.ToDateTime(data["dataApresentacao"]).ToString("yyyy-MM-dd");

            int idGuia = Convert.ToInt32(data["idGuia"]);

            List<Dictionary<string, dynamic>> vendas = new List<Dictionary<string, dynamic>>();

            vendas = venda.BuscarVendasDisponibilizadas(idGuia, dtApresentacao, true);

            return vendas;
        }

        [Authorize]
        [HttpGet]
        [Route("BuscarDadosVendaDisponibilizada/{idVenda}")]
        public VendaDisponibilizada BuscarDadosVendaDisponibilizada(int idVenda)
        {
            cVendaItensReceptivo _venda = new cVendaItensReceptivo();
            VendaDisponibilizada dadosVendaDisponibilizada = new VendaDisponibilizada();

            List<Dictionary<string, dynamic>> dados = new List<Dictionary<string, dynamic>>();
            List<ServicoVendaDisponibilizada> listaServicos = new List<ServicoVendaDisponibilizada>();

            dados = _venda.BuscaDadosVendaDisponibilizadas(idVenda, true);

            // The main passenger is read from the first row only, so an empty result makes this
            // index throw. Each row then becomes one service entry with its own passenger count.
            dadosVendaDisponibilizada.PaxPrincipal = dados[0]["PaxPrincipal"];

            foreach (var dado in dados)
            {
                ServicoVendaDisponibilizada servico = new ServicoVendaDisponibilizada()
                {
                    Servico = dado["Servico"],
                    totalPax = dado["TotalPax"]

                };
                listaServicos.Add(servico);
            }

            dadosVendaDisponibilizada.Servicos = listaServicos;

            return dadosVendaDisponibilizada;
        }

        [Authorize]
        [HttpPost]
        [Route("CadastraVenda/")]
        public retornoVenda CadastraVendaAPP([FromBody] List<ParametrosVendaAPP> data)
        {

            retornoVenda ret = new retornoVenda();

            List<int> idVendas = new List<int>();

            int sequencia = 1;
            try
            {
                foreach (ParametrosVendaAPP venda in data)
                {

                    cVendaItensEmissivo itensVenda = new cVendaItensEmissivo();

                    try
                    {
                        // Numbering continues after the items already stored for this sale: if the
                        // last stored sequence is 3, new items start at 4. If the lookup throws,
                        // the transaction is cancelled and sequencia keeps its earlier value,
                        // which is 1 for the first sale or the value carried over from the
                        // previous sale.
                        sequencia = itensVenda.BuscarSequenciaDeItens(venda.idVenda) + 1;
                    }
                    catch
                    {
                        itensVenda.cancelaTransacao();
                    }


                    foreach (Itens item in venda.itens)
                    {

                        // Items with a nonzero idCombo are not saved here. SalvarServicoAPP
                        // receives sequencia by reference, so it can move the counter.
                        if (item.idCombo == 0)
                        {
                            ImportacaoAPP.SalvarServicoAPP(ret, venda, item, venda.idEmissor, venda.idVenda, ref sequencia);
                        }

                        // The counter advances for every item, including skipped combo items. With
                        // three items starting at 4 and the second one a combo, the saved items
                        // get 4 and 6, and 5 is left unused.
                        sequencia++;
                    }

                    // A sale's id is listed even when none of its items were saved.
                    idVendas.Add(venda.idVenda);

                }

                ret.StatusCode = System.Net.HttpStatusCode.OK;
                ret.idVenda = idVendas;

            }
            catch (Exception ex)
            {
                // Any exception stops the remaining sales. The id list is assigned only after the
                // loop finishes, so a failed call returns just the message and BadRequest.
                ret.msg = ex.Message;
                ret.StatusCode = System.Net.HttpStatusCode.BadRequest;
            }

            return ret;

        }

        [HttpGet]
        [Route("chavePublica")]

        public ChavePagSeguro chavePublica()
        {

            var client = new RestClient(ConfiguracaoPagSeguro.Url);
            var request = new RestRequest(Method.GET);
            request.AddHeader("accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + ConfiguracaoPagSeguro.Token);

            // The response body is deserialized without checking the HTTP status, so fields
            // missing from the body stay at their defaults.
            ChavePagSeguro b = JsonConvert.DeserializeObject<ChavePagSeguro>(client.Execute(request).Content);
            return b;

        }

        [HttpPost]
        [Route("NotificacaoBitrix")]

        public ResponseWebHook notificacaoBitrix([FromBody] MensagemBitrix data)
        {

            ResponseWebHook response = new ResponseWebHook();

            // The whole payload is kept as JSON next to the two ids that are extracted into their
            // own columns.
            string mennsagemBitrix = JsonConvert.SerializeObject(data);


            try
            {
                using (cBitrixLog LOGBitrix = new cBitrixLog())
                {
                    LOGBitrix.addCampo("idDeal", data.idDealBitrix, true);
                    response.idDealBitrix = data.idDealBitrix;


                    LOGBitrix.addCampo("idContato", data.idContatoBitrix, true);
                    response.idContatoBitrix = data.idContatoBitrix;


                    LOGBitrix.addCampo("DataInclusão", DateTime.Now, true);
                    LOGBitrix.addCampo("Json", mennsagemBitrix, true);


                    LOGBitrix.Insert(1);
                    // The row is written and then committed on the log object's own transaction
                    // before the using block disposes it.
                    LOGBitrix.trasacao.Commit();
                }
                // On success MensagemErro carries "OK", so callers read this field in both
                // outcomes.
                response.MensagemErro = "OK";
                response.statusCode = System.Net.HttpStatusCode.OK;
            }
            catch (Exception ex)
            {
                response.statusCode = System.Net.HttpStatusCode.BadRequest;
                response.MensagemErro = ex.Message;
            }


            return response;
        }


        /// <summary>
        /// Echoes the received ids back to the webhook caller. statusCode is a public field, so
        /// Json.NET serializes it along with the properties.
        /// </summary>
        public class ResponseWebHook
        {
            public HttpStatusCode statusCode;

            public int idDealBitrix { get; set; }

            public int idContatoBitrix { get; set; }

            public string MensagemErro { get; set; }


        }

        /// <summary>
        /// The incoming webhook body. Its MensagemErro is stored only inside the serialized JSON
        /// copy.
        /// </summary>
        public class MensagemBitrix
        {

            public int idDealBitrix { get; set; }

            public int idContatoBitrix { get; set; }

            public string MensagemErro { get; set; }


        }

        /// <summary>
        /// Property names match the JSON fields of the key response, so the deserializer can bind
        /// them by name.
        /// </summary>
        public class ChavePagSeguro
        {

            public string public_key { get; set; }
            public string message { get; set; }
            public long created_at { get; set; }
        }

        /// <summary>
        /// Due dates and item, installment and payment lists are all held as plain strings.
        /// </summary>
        public class vendas
        {

            public int idVenda { get; set; }
            public string dsIncluiu { get; set; }
            public string dsAlterou { get; set; }
            public string dVencimentoUnico { get; set; }
            public string dVencimentoRepasse { get; set; }

            public string listaItensAgregados { get; set; }

            public string listaParcelas { get; set; }

            public string listaPgtos { get; set; }

            public int nDiaVencimento { get; set; }
        }


    }

}
