/*
 * Gives tests an in-process client for the Web API. A single HttpServer, configured by the
 * program's own route registration, answers every request, Enviar builds and sends a request with
 * an optional JSON body and bearer token, and Json parses a reply.
 */
using System;
using System.Configuration;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Tests
{
    /// <summary>
    /// Calls the API in memory, through the same WebApiConfig.Register as the program's start.
    /// </summary>
    public static class Api
    {
        /// <summary>
        /// Created once, when Api is first used, and shared by every call.
        /// </summary>
        private static readonly HttpServer servidor = Criar();

        private static HttpServer Criar()
        {
            var config = new HttpConfiguration();
            API.WebApiConfig.Register(config);
            // Full error details are included in responses, so a server exception shows up in the
            // test output.
            config.IncludeErrorDetailPolicy = IncludeErrorDetailPolicy.Always;
            return new HttpServer(config);
        }

        public static HttpResponseMessage Enviar(HttpMethod metodo, string rota, object corpo = null, bool autenticado = true)
        {
            var pedido = new HttpRequestMessage(metodo, "http://localhost/" + rota);
            if (corpo != null)
            {
                pedido.Content = new StringContent(JsonConvert.SerializeObject(corpo), Encoding.UTF8, "application/json");
            }
            if (autenticado)
            {
                pedido.Headers.Authorization = new AuthenticationHeaderValue("Bearer", ConfigurationManager.AppSettings["ApiToken"]);
            }
            // Passing false keeps the shared server alive when each client is disposed.
            using (var cliente = new HttpClient(servidor, false))
            {
                return cliente.SendAsync(pedido).Result;
            }
        }

        public static JToken Json(HttpResponseMessage resposta)
        {
            return JToken.Parse(resposta.Content.ReadAsStringAsync().Result);
        }
    }
}
