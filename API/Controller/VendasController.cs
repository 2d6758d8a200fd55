/*
 * Exposes an authorized POST endpoint that fetches a client's sales by issue date, returning each
 * row as a name-to-value dictionary. Any failure cancels the transaction on the sales object and
 * is rethrown as a generic exception without the original one.
 */
using System;
using System.Collections.Generic;


using System.Web.Http;
using Seguranca;

namespace API.Controller
{
    [RoutePrefix("Vendas")]
    public partial class VendasController : ApiController
    {
        [Authorize]
        [HttpPost]
        [Route("ConsultarVendasBriverix/")]
        public List<Dictionary<string, object>> ConsultarVendasBriverix(Parametros parametro)
        {
            cVendasMes venda = new cVendasMes();
            string dadosfiscais = parametro.PeriodoInicial;
            int cliente = parametro.Cliente;
            List<Dictionary<string, object>> dicEntidades = new List<Dictionary<string, object>>();

            try
            {
                // The filter uses DataEmissao; PeriodoInicial is not passed on.
                dicEntidades = venda.BuscarVendasPorPeriodo(parametro.DataEmissao, cliente, true);
            }
            catch (Exception)
            {
                // Runs before the rethrow, so the transaction is cancelled while the request is
                // still failing.
                venda.cancelaTransacao();
                throw new Exception("Erro ao consultar vendas Briverix");
            }

            return dicEntidades;
        }
    }
}
