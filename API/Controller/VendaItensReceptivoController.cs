/*
 * Exposes an authorized POST endpoint that validates a voucher from a dotted QR code string. The
 * handler splits the code into sale id, item id, item sequence, scale and key, and passes them to
 * cVendaItensReceptivo.ValidarVoucher. On success it closes the transaction. On any exception, the
 * catch block reports the message through funcoes.OnException with a status chosen from that
 * message, and calls cancelaTransacao.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;
using System.Web.Http;
using System.Web.Http.Results;
using System.Web.UI;

namespace API.Controller
{
    [RoutePrefix("VendaItensReceptivo")]
    public class VendaItensReceptivoController : ApiController
    {
        [System.Web.Http.Authorize]
        [HttpPost]
        [Route("ValidarVoucher/")]
        public List<Dictionary<String, string>> ValidarVoucher(QrCode qrCode)
        {
            cVendaItensReceptivo voucher = new cVendaItensReceptivo();

            List<Dictionary<string, string>> retornoFinal = new List<Dictionary<String, string>>();

            try
            {
                // "29.2.3.1.7"
                Codigo codigo = new Codigo();
                // For "29.2.3.1.7" this gives idVenda 29, idItem 2, idSeqItens 3, escala 1 and
                // chave "7". Parts after the fifth are ignored. Fewer parts or a non-numeric field
                // throws, and the catch below handles it.
                var quebraCodigo = qrCode.qrCode.Split('.');


                codigo.idVenda = Convert.ToInt32(quebraCodigo[0]);
                codigo.idItem = Convert.ToInt32(quebraCodigo[1]);
                codigo.idSeqItens = Convert.ToInt32(quebraCodigo[2]);
                codigo.escala = Convert.ToInt32(quebraCodigo[3]);
                codigo.chave = quebraCodigo[4];

                retornoFinal = voucher.ValidarVoucher(codigo.idVenda, codigo.idItem, codigo.idSeqItens, codigo.escala, codigo.chave);

                voucher.fechaTransacao();

            }
            catch (Exception e)
            {
                // Matching uses the exact message text: already used gives 406, not found gives
                // 404, and anything else gives 500.
                if (e.Message == "Voucher já foi utilizado")
                {
                    funcoes.OnException(e.Message, HttpStatusCode.NotAcceptable);
                }
                else if (e.Message == "Voucher Não foi localizado")
                {
                    funcoes.OnException(e.Message, HttpStatusCode.NotFound);
                }
                else
                {
                    funcoes.OnException(e.Message, HttpStatusCode.InternalServerError);
                }

                voucher.cancelaTransacao();
            }

            // After a failure, this is still the empty list created before the try.
            return retornoFinal;
        }
    }
}
