using System;
using System.Configuration;
using System.IO;
using System.Net.Mail;
using Seguranca;

namespace API.Model
{
    /// <summary>
    /// Warnings the integrations send by e-mail. The messages go through System.Net.Mail to the
    /// pickup folder of the "EmailPasta" setting, from and by default to the "EmailAvisoErros"
    /// address.
    /// </summary>
    public class Email
    {
        /// <summary>
        /// Sends the error message to para (to the "EmailAvisoErros" address when empty). A failure
        /// to send is only logged, so the warning never hides the error it reports.
        /// </summary>
        public void EnviarAvisoDeErro(string para, string mensagem)
        {
            try
            {
                string endereco = ConfigurationManager.AppSettings["EmailAvisoErros"];
                string pasta = ConfigurationManager.AppSettings["EmailPasta"];
                Directory.CreateDirectory(pasta);
                using (var smtp = new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = pasta })
                using (var email = new MailMessage(endereco, string.IsNullOrEmpty(para) ? endereco : para, "Aviso de erro da integração", mensagem))
                {
                    smtp.Send(email);
                }
            }
            catch (Exception e)
            {
                funcoes.GravarErro("#Aviso de erro não enviado: " + e.Message);
            }
        }
    }
}
