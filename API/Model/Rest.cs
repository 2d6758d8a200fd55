/*
 * Sends authenticated GET requests to partner web services and keeps one stored access token per
 * integrator in the Token table. ValidarToken loads the row for an integrator name and, if there
 * is none or its validade has passed, calls NovoToken. NovoToken reads that service's URL and
 * credentials from an active cWS record and builds the login POST in the shape that integrator
 * expects. PegarToken sends it, parses the reply and inserts or updates the row. The token and
 * token_type are then passed to Rest.GetRequest, which picks the header form by integrator name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System.Net;
using System.Net.Http;
using System;
using Seguranca;
using System.Data.SqlClient;

namespace API.Model
{
    public class Rest
    {
        public static IRestResponse GetRequest(string integrador, string parametros, string url, Token tokens)
        {
            // These ServicePointManager settings are static, so they apply to every later HTTP
            // connection in the process, not only this request.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            var Client = new RestClient(url);
            // A timeout of -1 removes the client-side time limit, so a stalled service blocks the
            // caller.
            Client.Timeout = -1;
            var Request = new RestRequest(Method.GET);
            // A JSON body is attached to the GET only when parametros is non-empty.
            if (!string.IsNullOrEmpty(parametros))
            {
                Request.AddParameter("application/json", parametros, ParameterType.RequestBody);
            }
            Request.AddHeader("Accept", "*/*");
            Request.AddHeader("Content-Type", "application/json");
            Request.AddHeader("Access-Control-Allow-Methods", "get");
            // Travel Compositor takes the raw token in an auth-token header, because its stored
            // token_type is empty. Other integrators get "token_type token", for example "bearer
            // abc123" for the Portal services.
            if (integrador == "Travel Compositor")
            {
                Request.AddHeader("auth-token", tokens.token);
            }
            else
            {
                Request.AddHeader("Authorization", $"{tokens.token_type} {tokens.token}");
            }

            return Client.Execute(Request);
        }

        /// <summary>
        /// Same request setup as GetRequest, but with no body and no credentials, for endpoints
        /// that need no token.
        /// </summary>
        public static IRestResponse GetRequestAfiliados(string url)
        {
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            var Client = new RestClient(url);
            Client.Timeout = -1;
            var Request = new RestRequest(Method.GET);
            Request.AddHeader("Accept", "*/*");
            Request.AddHeader("Content-Type", "application/json");
            Request.AddHeader("Access-Control-Allow-Methods", "get");

            return Client.Execute(Request);
        }
    }

    public class Token : cGeradorSql
    {
        /// <summary>
        /// The base class is bound to the table named "Token".
        /// </summary>
        public Token() : base("Token", null, "")
        {

        }

        /// <summary>
        /// With a transaction given, this object uses that transaction's connection, so its loads
        /// and writes join the caller's unit of work.
        /// </summary>
        public Token(SqlTransaction ttransacao) : base("Token")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// idToken is flagged as the primary key through the attribute.
        /// </summary>
        [Atributo(IsPk = true)]
        public int idToken { get; set; }
        public DateTime criado { get; set; }
        /// <summary>
        /// expira_em holds seconds, and validade is criado plus that many seconds.
        /// </summary>
        public int expira_em { get; set; }
        public string integrador { get; set; }
        public string token { get; set; }
        public string token_type { get; set; }
        public DateTime validade { get; set; }

        /// <summary>
        /// StatusCode and Erro are filled only by ValidarToken's failure path.
        /// </summary>
        public string StatusCode { get; set; }
        public string Erro { get; set; }



        /// <summary>
        /// Método para verificar validade do token
        /// </summary>
        /// <param name="tokens"></param>
        public void ValidarToken(string integrador, ref Token tokens)
        {
            try
            {
                // Filtering by integrator keeps a separate token row for each partner service.
                tokens.addWhere("integrador", integrador);
                tokens.CarregarObj();
                // For example, a row created at 10:00 with expira_em 3600 has validade 11:00, so a
                // call at 11:00:01 fetches a new token.
                if (!tokens.temregistro || tokens.validade < DateTime.Now)
                {
                    NovoToken(integrador, ref tokens);
                }
                // The transaction is closed both when the stored token was still valid and when it
                // was refreshed.
                tokens.fechaTransacao();
            }
            catch (Exception e)
            {

                // The failure is recorded on the instance this method was called on, not on
                // tokens. The exception is then rethrown so the caller still sees it.
                this.StatusCode = HttpStatusCode.BadRequest.ToString();
                this.Erro = e.Message;
                tokens.cancelaTransacao();
                throw;
            }
        }

        /// <summary>
        /// Método para puxar novo token
        /// </summary>
        /// <param name="tokens"></param>
        public void NovoToken(string integrador, ref Token tokens)
        {
            cWS ws;
            string body = "";
            using (ws = new cWS())
            {
                // Only the active service record whose dsws equals the integrator name supplies
                // the URL and credentials.
                ws.addWhere("dsws", integrador);
                ws.addWhere("flativo", "1");
                ws.CarregarObj();
            }

            var Client = new RestClient(ws.dsurl);
            var Request = new RestRequest(Method.POST);

            // An integrator name not listed here throws before any network call is made.
            switch (integrador)
            {
                case "Portal PY":
                case "Portal BR":
                case "Portal":
                case "Portal Genius":
                case "FRT Onasys":
                    // Form fields for a password grant: username, password, grant_type "password"
                    // and client_id.
                    Request.AddParameter("username", ws.dsuser);
                    Request.AddParameter("password", ws.dssenha);
                    Request.AddParameter("grant_type", "password");
                    Request.AddParameter("client_id", ws.client_id);
                    Request.AddHeader("ContentType", "application/x-www-form-urlencoded");
                    break;
                case "InfoTravel":
                    Request.AddHeader("Content-type", "application/json");
                    // InfoTravel takes a JSON login in which codintegrador is sent as the agency.
                    body = $@"
{{
    ""username"": ""{ws.dsuser}"",
    ""password"": ""{ws.dssenha}"",
    ""client"": ""{ws.client_id}"",
    ""agency"": ""{ws.codintegrador}""
}}";
                    Request.AddParameter("application/json", body, ParameterType.RequestBody);
                    break;
                case "Travel Compositor":
                    Request.AddHeader("Content-type", "application/json");
                    // Travel Compositor receives codintegrador as micrositeId.
                    body = $@"{{""username"":    ""{ws.dsuser}"",
	                             ""password"":    ""{ws.dssenha}"",
	                             ""micrositeId"": ""{ws.codintegrador}""
	                           }}";
                    Request.AddParameter("application/json", body, ParameterType.RequestBody);
                    break;
                default:
                    throw new Exception("Integrador " + integrador + " não encontrado.");
            }

            PegarToken(tokens, integrador, Request, ws, Client);
        }

        //Criando Classes internas para Apoio do ValidarToken e NovoToken
        public class TokenInfoTravel
        {
            /// <summary>
            /// Reply shape for InfoTravel; Json.NET maps the JSON fields by property name.
            /// </summary>
            public string accessToken { get; set; }
            public string type { get; set; }
            public int expire_seconds { get; set; }
        }

        public class NewToken
        {
            /// <summary>
            /// Reply shape used for all integrators other than InfoTravel and Travel Compositor.
            /// </summary>
            public string access_token { get; set; }
            public string token_type { get; set; }
            public int expires_in { get; set; }
        }

        public class TokenTravelCompositor
        {
            /// <summary>
            /// Reply shape for Travel Compositor, which returns no token type.
            /// </summary>
            public string token { get; set; }
            public int expirationInSeconds { get; set; }
        }


        //Método para pegar novo token
        private static void PegarToken(Token tokens, string integrador, RestRequest Request, cWS ws, RestClient Client)
        {
            Request.AddHeader("Accept", "application/json");
            var request = Client.Execute(Request);
            // IsSuccessful needs both a completed transport and a 2xx status.
            if (request.IsSuccessful)
            {
                if (integrador == "InfoTravel")
                {
                    var info = JsonConvert.DeserializeObject<TokenInfoTravel>(request.Content);

                    tokens.AllClean();
                    tokens.integrador = integrador;
                    tokens.criado = DateTime.Now;
                    tokens.expira_em = info.expire_seconds;
                    // Validity is counted from the local clock at the moment the reply is handled.
                    tokens.validade = tokens.criado.AddSeconds(tokens.expira_em);
                    tokens.token_type = info.type;
                    tokens.token = info.accessToken;

                }
                else if (integrador == "Travel Compositor")
                {
                    var info = JsonConvert.DeserializeObject<TokenTravelCompositor>(request.Content);

                    tokens.AllClean();
                    tokens.integrador = integrador;
                    tokens.criado = DateTime.Now;
                    tokens.expira_em = info.expirationInSeconds;
                    tokens.validade = tokens.criado.AddSeconds(info.expirationInSeconds);
                    // An empty type makes GetRequest send this token through the auth-token
                    // header.
                    tokens.token_type = "";
                    tokens.token = info.token;
                }
                else
                {
                    var content = JsonConvert.DeserializeObject<NewToken>(request.Content);

                    tokens.AllClean();
                    tokens.criado = DateTime.Now;
                    tokens.integrador = integrador;
                    // The type is set to "bearer" whatever the reply says, and GetRequest puts it
                    // in front of the token in the Authorization header.
                    tokens.token_type = "bearer";
                    tokens.expira_em = content.expires_in;
                    tokens.validade = tokens.criado.AddSeconds(tokens.expira_em);
                    tokens.token = content.access_token;
                }

                // temregistro from the earlier load decides the write. An existing row for this
                // integrator is updated, and otherwise the first row is inserted.
                if (tokens.temregistro)
                {
                    tokens.addWhere("integrador", integrador);
                    tokens.UpdateObj(1, false);
                }
                else
                {
                    tokens.InsertObj(1, false);
                }
            }
            else
            {
                // On failure nothing is stored. The response body goes into the message, and the
                // transport error becomes the inner exception.
                throw new Exception("Erro ao buscar o token - Integrador: " + integrador + "  - " + request.Content , new Exception(request.ErrorMessage));
            }
        }
    }
}
