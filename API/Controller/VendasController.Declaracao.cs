using System.Data.SqlClient;
using System.Web.Http;
using API.Model;
using System.Web.UI;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;

namespace API.Controller
{
    public partial class VendasController : ApiController
    {
    }
}
