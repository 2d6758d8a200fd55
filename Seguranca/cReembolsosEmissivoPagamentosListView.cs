/*
 * View model for one refund payment line: the person paying, the card operator and card or advance
 * fees, the bank account for a transfer, the amount to return, the payment form and a
 * settle-open-accounts flag.
 */
using System.Web;

namespace Seguranca
{
    public class cReembolsosEmissivoPagamentosListView
    {
        /// <summary>
        /// Every member is a string, including ids, fees and amounts, so callers have to parse them
        /// before doing any arithmetic.
        /// </summary>
        public string idReembPaggto{ get; set; }
        public string idReembolsoEmissivo{ get; set; }
        public string idPessoa{ get; set; }
        public string pessoa{ get; set; }
        public string operadora{ get; set; }
        public string idCartoesVenda{ get; set; }
        public string tipo{ get; set; }
        public string idContaCliente{ get; set; }
        public string ntaxaAdm{ get; set; }
        public string vlrTaxaCC{ get; set; }
        public string nTaxaAntecip{ get; set; }
        public string vlrTaxaAntecip{ get; set; }
        public string valorDevolver{ get; set; }
        public string titular{ get; set; }
        public string documento{ get; set; }
        public string banco{ get; set; }
        public string bancodig{ get; set; }
        public string agencia{ get; set; }
        public string contaCorrente{ get; set; }
        public string valorCartao{ get; set; }
        public string nFormaPagamento{ get; set; }
        public string flBaixaContasAberto{ get; set; }
    }
}
