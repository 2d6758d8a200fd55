// Stand-in for the sign-in service (an OAuth bearer-token server) that the API relied on; it is
// not rebuilt. A request whose "Authorization: Bearer <token>" equals the ApiToken setting of
// Web.config counts as signed in; any other request stays anonymous, so [Authorize] answers 401.
using System.Configuration;
using System.Net.Http;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace API.Stubs.SignIn
{
    public class BearerTokenHandler : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var authorization = request.Headers.Authorization;
            string token = ConfigurationManager.AppSettings["ApiToken"];
            if (authorization != null && authorization.Scheme == "Bearer" && !string.IsNullOrEmpty(token) && authorization.Parameter == token)
            {
                var principal = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, "api") }, "Bearer"));
                Thread.CurrentPrincipal = principal;
                if (HttpContext.Current != null)
                {
                    HttpContext.Current.User = principal;
                }
                request.GetRequestContext().Principal = principal;
            }
            return base.SendAsync(request, cancellationToken);
        }
    }
}
