using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using API.Model;
using Newtonsoft.Json;
using Seguranca;

namespace API.util
{
    /// <summary>
    /// Error reporting of the Portal/FenvaVex booking import.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Appends the message to the API's error log (funcoes.GravarErro).
        /// </summary>
        public static void GravarErro(string mensagem)
        {
            funcoes.GravarErro(mensagem);
        }

        /// <summary>
        /// Logs the failure with the booking's Id and stops the import: with throwHttp the request
        /// ends with the status and a Retorno body (StatusCode, Menssagem), otherwise a plain
        /// Exception carries the message. Either exception's Message is the message, so a step that
        /// catches it and reports it again keeps its text.
        /// </summary>
        public static void OnException(IntegracaoFenvaVex.ReservaFenvaVex reserva, string mensagem, HttpStatusCode status, bool throwHttp)
        {
            GravarErro("Reserva " + (reserva == null ? "" : reserva.Id.ToString()) + " - " + mensagem);
            if (!throwHttp)
            {
                throw new Exception(mensagem);
            }
            var retorno = new IntegracaoFenvaVex.Retorno { StatusCode = (int)status, Menssagem = mensagem };
            throw new ErroImportacao(new HttpResponseMessage(status)
            {
                Content = new StringContent(JsonConvert.SerializeObject(retorno), Encoding.UTF8, "application/json")
            }, mensagem);
        }

        private class ErroImportacao : HttpResponseException
        {
            private readonly string mensagem;

            public ErroImportacao(HttpResponseMessage resposta, string mensagem) : base(resposta)
            {
                this.mensagem = mensagem;
            }

            public override string Message
            {
                get { return mensagem; }
            }
        }
    }
}
