/*
 * Exposes two authorized Web API endpoints under the VendaPax prefix that return rows as lists of
 * key-value dictionaries. Each handler creates a new query object per request, reads the period
 * bounds from the request and passes them on unchanged. The POST route takes a typed body, while
 * the GET route builds a JSON object from its body or query string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.Remoting.Messaging;
using System.Web;
using System.Web.Configuration;
using System.Web.Http;
using System.Web.UI;

namespace API.Controller
{
    [RoutePrefix("VendaPax")]
    public class VendaPaxController : ApiController
    {
        /// <summary>
        /// Authorize rejects unauthenticated callers before the body is read.
        /// </summary>
        [System.Web.Http.Authorize]
        [HttpPost]
        [Route("NomePaxPrincipal/")]
        public List<Dictionary<string, object>> NomePaxPrincipal([FromBody] cPaxReceptivo.ParametrosManuaisAPI parametros)
        {
            cPaxReceptivo obj = new cPaxReceptivo();

            // Dates are passed on as strings without parsing or range checks.
            string primeiroDia = (parametros.periodoInicial);
            string ultimoDia = (parametros.periodoFinal);

            // Rows are returned as they come, so each dictionary serializes as one JSON object.
            return obj.consultaPaxPrincipalPeriodo(primeiroDia, ultimoDia);
        }

        [System.Web.Http.Authorize]
        [HttpGet]
        [Route("apiViajantes")]
        public List<Dictionary<string, object>> apiViajantes([FromBody] JObject data)
        {
            // periodoInicial and periodoFinal must be present, and a qualPeriodo of "2" becomes 2.
            cVendaPax obj = new cVendaPax();
            // A GET without a body gives its values in the query string.
            data = data ?? new JObject(Request.GetQueryNameValuePairs().Select(p => new JProperty(p.Key, p.Value)));

            // An empty qualPeriodo falls back to 0.
            return obj.apiViajantes (data["periodoInicial"].ToString(),data["periodoFinal"].ToString(),!String.IsNullOrEmpty(data["qualPeriodo"]?.ToString()) ? Convert.ToInt32(data["qualPeriodo"]) : 0);
        }
    }

}
