/*
 * Carries one payment of an imported booking in the shape of a cartoesdavenda row, and builds one
 * for a PIX payment. Pix reads the payment type's ids through funcoes and takes the first Pix
 * entry when there is one. Where that entry lacks data, it falls back to the paying traveller. It
 * returns a new object and leaves the one it is called on unchanged.
 */
using System;
using System.Linq;
using Seguranca;

namespace API.Model
{
    /// <summary>
    /// One payment of an imported booking as it goes into cartoesdavenda.
    /// </summary>
    public class Pagamentos
    {
        public int idAgrupamentoPagamento { get; set; }
        public int IdOperadora { get; set; }
        public int idContaContabil { get; set; }
        public int idMoeda { get; set; }
        public DateTime dDataEmissao { get; set; }
        public DateTime dPrimeiroVcto { get; set; }
        public string dsAutorizacao { get; set; }
        public string dscpfcnpj { get; set; }
        public string dsemail { get; set; }
        public string dsnome { get; set; }
        public string dstelefone { get; set; }
        public string dsTipo { get; set; }
        public DateTime? dtHora { get; set; }
        /// <summary>
        /// Exchange rate; Pix never sets it, so it stays 0.
        /// </summary>
        public double nCambio { get; set; }
        public int nDiaVencimentoCC { get; set; }
        public string nNumeroCartao { get; set; }
        public int nNumParcelas { get; set; }
        public int? nragencia { get; set; }
        public int? nrbanco { get; set; }
        public double nTaxaAntecip { get; set; }
        public double nTaxaCC { get; set; }
        /// <summary>
        /// Gross and net values in local currency and in the payment's currency (MO). Pix sets all
        /// four to Valor with no fee, so a 150 payment has 150 in each; recalcularValores of
        /// cCartoesDaVenda would instead take 3% off 100 and give a net of 97.
        /// </summary>
        public double nValorCartao { get; set; }
        public double nValorCartaoMO { get; set; }
        public double nValorLiquido { get; set; }
        public double nValorLiquidoMO { get; set; }
        public double juros { get; set; }
        public double ValorEntrada { get; set; }
        public string Operacao { get; set; }
        /// <summary>
        /// Account kind as the cartoesdavenda totals read it: 1 is received from the client, 2 is
        /// paid to suppliers and 3 is paid back; Pix uses 1.
        /// </summary>
        public int tpConta { get; set; }
        public string localizador { get; set; }
        public int contrato { get; set; }
        public int pagamentoId { get; set; }
        public string statusContrato { get; set; }

        /// <summary>
        /// A new payment for a booking payment of type PIX: the grouping and ledger account of the
        /// "PIX" payment type, the Txid and key of its first Pix entry, its whole Valor with no
        /// fee, issued and due on the booking's payment date (today when it has none).
        /// </summary>
        public Pagamentos Pix(IntegracaoFenvaVex.Pagamento pagamento, DateTime? dataPagamento, int idReserva)
        {
            // The "agrupamento" and "onasys" entries of this lookup are run through
            // Convert.ToInt32 below.
            var tipoPagamento = funcoes.BuscarTipoPagamento("PIX");
            // A null or empty PagamentoPixs leaves pix null. Txid and key then become empty
            // strings, and the name and CPF come from PaxPagante.
            var pix = pagamento.PagamentoPixs == null ? null : pagamento.PagamentoPixs.FirstOrDefault();
            // The issue date, the first due date and the due day all come from this one date.
            DateTime data = dataPagamento ?? DateTime.Today;
            // Instalments default to 1 when there is no CondicaoPagamento. PaxPagante must be set,
            // since its Email and Telefone are read on every path. For example, idReserva 4521
            // gives localizador "4521".
            return new Pagamentos
            {
                idAgrupamentoPagamento = Convert.ToInt32(tipoPagamento["agrupamento"]),
                idContaContabil = Convert.ToInt32(tipoPagamento["onasys"]),
                nNumeroCartao = pix == null ? "" : pix.Txid,
                dsAutorizacao = pix == null ? "" : pix.Chave,
                nNumParcelas = pagamento.CondicaoPagamento == null ? 1 : pagamento.CondicaoPagamento.Parcelas,
                nValorCartao = pagamento.Valor,
                nValorCartaoMO = pagamento.Valor,
                nValorLiquido = pagamento.Valor,
                nValorLiquidoMO = pagamento.Valor,
                dsTipo = "C",
                dDataEmissao = data,
                dPrimeiroVcto = data,
                nDiaVencimentoCC = data.Day,
                idMoeda = 1,
                tpConta = 1,
                localizador = idReserva.ToString(),
                dscpfcnpj = funcoes.RemoveCaracterEspeciais(pix != null && !string.IsNullOrEmpty(pix.DevedorCpf) ? pix.DevedorCpf : pagamento.PaxPagante.CPF),
                dsnome = pix != null && !string.IsNullOrEmpty(pix.DevedorNome) ? pix.DevedorNome : pagamento.PaxPagante.Nome + " " + pagamento.PaxPagante.Sobrenome,
                dsemail = pagamento.PaxPagante.Email,
                dstelefone = pagamento.PaxPagante.Telefone
            };
        }
    }
}
