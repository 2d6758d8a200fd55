/*
 * Registers the bearer token handler and the routes: attribute routes first, then
 * api/{controller}/{id}.
 */
using System.Web.Http;

namespace API
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            config.MessageHandlers.Add(new Stubs.SignIn.BearerTokenHandler());
            config.MapHttpAttributeRoutes();
            // With id optional, api/{controller} also matches.
            config.Routes.MapHttpRoute("DefaultApi", "api/{controller}/{id}", new { id = RouteParameter.Optional });
        }
    }
}
