/*
 * On application start, hands the Web API configuration to WebApiConfig.Register once.
 */
using System.Web;
using System.Web.Http;

namespace API
{
    public class WebApiApplication : HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(WebApiConfig.Register);
        }
    }
}
