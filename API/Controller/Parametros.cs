/*
 * Parametros is a plain property bag for request filters: integrator, locator, issue date, a
 * period range, and integer client and sale ids.
 */
using Seguranca;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web.UI;
using System.Web.Http.Results;

namespace API.Controller
{
    public class Parametros
    {      
        public string Integrador { get; set; }
        public string Localizador { get; set; }

        /// <summary>
        /// Dates are kept as strings, and no format is checked here.
        /// </summary>
        public string DataEmissao { get; set; }
        public string PeriodoInicial { get; set; }
        public string PeriodoFinal { get; set; }
        public int Cliente { get; set; }
        public int Venda { get; set; }
    }
}
