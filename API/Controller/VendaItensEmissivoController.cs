/*
 * An MVC controller class that declares no actions of its own.
 */
using Seguranca;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;

namespace API.Controller
{
    public class VendaItensEmissivoController : System.Web.Mvc.Controller
    {
    }
}
