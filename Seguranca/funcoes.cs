using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using Newtonsoft.Json;

namespace Seguranca
{
    /// <summary>
    /// Helpers shared by the library and the API.
    /// </summary>
    public static class funcoes
    {
        /// <summary>
        /// Appends the message, with the time, to the error log named by the "ArquivoErros"
        /// setting (erros.log in the application's folder by default). A failure to write is
        /// ignored so that logging never hides the error being logged.
        /// </summary>
        public static void GravarErro(string mensagem)
        {
            try
            {
                string arquivo = System.Configuration.ConfigurationManager.AppSettings["ArquivoErros"] ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "erros.log");
                File.AppendAllText(arquivo, DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " " + mensagem + Environment.NewLine);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Ends the request with the given status and the message in the API's error body
        /// ({"error_messages":[{"error", "description", "parameter_name"}]}).
        /// </summary>
        public static void OnException(string message, HttpStatusCode status)
        {
            var corpo = new { error_messages = new[] { new { error = ((int)status).ToString(), description = message, parameter_name = "" } } };
            throw new HttpResponseException(new HttpResponseMessage(status)
            {
                Content = new StringContent(JsonConvert.SerializeObject(corpo), Encoding.UTF8, "application/json")
            });
        }

        /// <summary>
        /// The integration codes of a payment type (card brand or gateway): its operator in
        /// "onasys" and its payment grouping in "agrupamento". A type with no row takes the row of
        /// "fornecedordecartaonaolocalizado"; with neither the dictionary is empty.
        /// </summary>
        public static Dictionary<string, string> BuscarTipoPagamento(string tipoPagamento)
        {
            var integrador = new cIntegrador();
            var dados = integrador.BuscarDadosIntegrador(tipoPagamento, emGeral: false);
            if (dados.Count == 0)
            {
                dados = integrador.BuscarDadosIntegrador("fornecedordecartaonaolocalizado", emGeral: false);
            }
            integrador.fechaTransacao();
            return dados.Count > 0 ? dados[0] : new Dictionary<string, string>();
        }

        public static string RemoverUltimosCaracteres(string texto, int quantidade)
        {
            return texto.Length > quantidade ? texto.Substring(0, texto.Length - quantidade) : "";
        }

        /// <summary>
        /// Keeps only the kinds of character asked for: digits, letters, spaces, dots, hyphens and
        /// slashes. By default only digits and letters stay (e.g. a CPF "123.456.789-09" gives
        /// "12345678909").
        /// </summary>
        public static string RemoveCaracterEspeciais(string texto, bool numeros = true, bool letras = true, bool espacos = false, bool pontos = false, bool hifens = false, bool barras = false)
        {
            if (texto == null)
            {
                return "";
            }
            return new string(texto.Where(c => (numeros && char.IsDigit(c)) || (letras && char.IsLetter(c)) || (espacos && c == ' ')
                || (pontos && c == '.') || (hifens && c == '-') || (barras && c == '/')).ToArray());
        }

        /// <summary>
        /// Converts a value by an exchange rate: the factor "/" divides by it, any other
        /// multiplies. The result is rounded to the given decimal places.
        /// </summary>
        public static decimal calculacambio(string fatorConversao, decimal valor, decimal cambio, int casasDecimais = 2)
        {
            decimal convertido = fatorConversao.Trim() == "/" ? valor / cambio : valor * cambio;
            return Math.Round(convertido, casasDecimais);
        }

        /// <summary>
        /// True when the text is a date (dd/MM/yyyy or yyyy-MM-dd, with or without the time).
        /// </summary>
        public static bool ValidarData(string data)
        {
            DateTime resultado;
            return DateTime.TryParse(data, new CultureInfo("pt-BR"), DateTimeStyles.None, out resultado);
        }

        /// <summary>
        /// True when the departure is not before the arrival.
        /// </summary>
        public static bool ValidacaoEntreDatas(DateTime dataChegada, DateTime dataSaida)
        {
            return dataSaida >= dataChegada;
        }
    }
}
