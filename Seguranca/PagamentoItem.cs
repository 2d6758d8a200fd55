/*
 * Records, for one sale item, which kinds of account have a payment and how much each holds, and
 * answers whether any payment exists at all.
 */
namespace Seguranca
{
    /// <summary>
    /// What has been paid of one sale item, account kind by account kind (cContas.verificaPagamentosItem).
    /// </summary>
    public class PagamentoItem
    {
        /// <summary>
        /// Each flag has a vl amount beside it, except pagamentoClienteGeral, geraContaDinheiro and
        /// fornecedorConferido.
        /// </summary>
        public bool pagamentoCliente { get; set; }
        public bool pagamentoClienteGeral { get; set; }
        public bool pagamentoFornecedor { get; set; }
        public bool pagamentoComissaoEmissor { get; set; }
        public bool pagamentoImposto { get; set; }
        public bool pagamentoIOF { get; set; }
        public bool pagamentoPromotor { get; set; }
        public bool pagamentoPrePagamento { get; set; }
        public bool pagamentoRepasse { get; set; }
        public bool pagamentoVendedor { get; set; }
        public bool pagamentoReembolso { get; set; }
        public bool geraContaDinheiro { get; set; }
        public bool fornecedorConferido { get; set; }
        public decimal vlPagamentoCliente { get; set; }
        public decimal vlPagamentoFornecedor { get; set; }
        public decimal vlPagamentoComissaoEmissor { get; set; }
        public decimal vlPagamentoImposto { get; set; }
        public decimal vlPagamentoIOF { get; set; }
        public decimal vlPagamentoPromotor { get; set; }
        public decimal vlPagamentoPrePagamento { get; set; }
        public decimal vlPagamentoRepasse { get; set; }
        public decimal vlPagamentoVendedor { get; set; }
        public decimal vlPagamentoReembolso { get; set; }

        /// <summary>
        /// True when any of the eleven pagamento flags is set. It reads no amounts and ignores
        /// geraContaDinheiro and fornecedorConferido, so a vlPagamentoCliente of 50 with
        /// pagamentoCliente false counts as no payment.
        /// </summary>
        public bool temAlgumPagamento()
        {
            return pagamentoCliente || pagamentoClienteGeral || pagamentoFornecedor || pagamentoComissaoEmissor || pagamentoImposto || pagamentoIOF
                || pagamentoPromotor || pagamentoPrePagamento || pagamentoRepasse || pagamentoVendedor || pagamentoReembolso;
        }
    }
}
