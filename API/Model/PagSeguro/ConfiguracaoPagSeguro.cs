using System.Configuration;

namespace API.Model.PagSeguro
{
    /// <summary>
    /// Address and bearer token of PagSeguro's public-key service, from the PagSeguroUrl and
    /// PagSeguroToken settings of Web.config.
    /// </summary>
    public static class ConfiguracaoPagSeguro
    {
        public static string Url
        {
            get { return ConfigurationManager.AppSettings["PagSeguroUrl"]; }
        }

        public static string Token
        {
            get { return ConfigurationManager.AppSettings["PagSeguroToken"]; }
        }
    }
}
