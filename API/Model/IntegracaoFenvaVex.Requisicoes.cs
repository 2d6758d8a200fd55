/*
 * Fetches a reservation's JSON from an external portal. BuscarJsonPortalGenius loads the active
 * integrator record matching the given name, builds the reservation URL from that record's second
 * URL plus the locator, validates a token and hands off to GetRequest. GetRequest sends an
 * authenticated GET and throws unless the reply is 200 OK with no "message:" in its body.
 * BuscaFornecedorPorIdServico separately looks up the supplier of a service for a validity date.
 */
using API.util;
using Newtonsoft.Json;
using RestSharp;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;

namespace API.Model
{
    public static partial class IntegracaoFenvaVex
    {
        public static HttpStatusCode StatusCode { get; set; }

        private static int BuscaFornecedorPorIdServico(int idServico, string dtValidade)
        {
            int fornecedor = 0;


            List<Dictionary<string, object>> dados = new cTarifaServicos().buscaFornecedorPorIDServico(idServico, dtValidade);
            // With no matching row the supplier is reported as 0 rather than failing.
            if (dados.Count == 0)
            {
                fornecedor = 0;
            }
            else
            {
                // When several rows match, only the first one's supplier is used.
                fornecedor = (dynamic)dados[0]["fornecedor"];
            }

            return fornecedor;
        }

        public static string BuscarJsonPortalGenius(Controller.Parametros parametros)
        {
            string results = "";
            string url = "";

            using (cWS objIntegrador = new cWS())
            {

                objIntegrador.addWhere("dsws", parametros.Integrador);
                objIntegrador.addWhere("flativo", 1);
                objIntegrador.CarregarObj();

                // An integrator that is missing or has flativo other than 1 stops the lookup
                // before any request is made.
                if (!objIntegrador.temregistro)
                    throw new Exception("#Integrador " + parametros.Integrador + " não foi localizado.");


                url = objIntegrador.dsurl2 + "Reserva/" + parametros.Localizador;

                Token tokens = new Token(objIntegrador.trasacao);

                // The token is passed by ref, so validation may replace the instance that
                // GetRequest then uses.
                tokens.ValidarToken(parametros.Integrador, ref tokens);


                IRestResponse retorno = GetRequest(parametros.Integrador, "", url, tokens);
                if (retorno.StatusCode != HttpStatusCode.OK)
                {
                    Utils.GravarErro("Retorno info travel " + retorno.Content);
                    throw new Exception("#Portal retornou com erro.");
                }

                results = retorno.Content;

            }


            return results;
        }

        public static IRestResponse GetRequest(string integrador, string parametros, string url, Token tokens)
        {
            ServicePointManager.Expect100Continue = true;
            // ServicePointManager settings are process-wide, so this forces TLS 1.2 for every
            // later connection in the application.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

         
            var client = new RestClient(url);
            client.Timeout = -1;
            var request = new RestRequest(Method.GET);

         
            // The caller in this class passes an empty string, so its requests carry no body.
            if (!string.IsNullOrEmpty(parametros))
            {
                request.AddParameter("application/json", parametros, ParameterType.RequestBody);
            }

            request.AddHeader("Accept", "*/*");
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Access-Control-Allow-Methods", "get");
           
            // The header is the token type and token joined by a space, e.g. "Bearer abc".
            request.AddHeader("Authorization", tokens.token_type + " " + tokens.token);


            IRestResponse retorno = client.Execute(request);
            // A 200 reply whose content contains "message:" is still treated as a failure and
            // throws.
            if (retorno.StatusCode == System.Net.HttpStatusCode.OK && retorno.Content.IndexOf("message:") == -1)
            {
                return retorno;
            }
            else
            {
                throw new Exception("#Erro ao buscar Token do Portal: " + retorno.Content);
            }
        }
    }
}
