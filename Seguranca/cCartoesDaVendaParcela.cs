using System.Data;
using System;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Instalments (due dates) of the card payments of a sale (cartoesdavendavencimento).
    /// </summary>
    public class cCartoesDaVendaParcela : cGeradorSql
    {
        public cCartoesDaVendaParcela(SqlTransaction ttransacao) : base("cartoesdavendavencimento")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// The stored instalments of one card payment, in due-date order.
        /// </summary>
        public DataTable getParcelasdoCartao(string idLancamento)
        {
            addParametro("idLancamento", idLancamento);
            return executaQuerySql("SELECT * FROM cartoesdavendavencimento WHERE idLancamento = @idLancamento ORDER BY dVencimento, idVencimentoCartao", false);
        }

        /// <summary>
        /// Stores the instalments of one card payment: its gross value (nValorCartao) split into
        /// nNumParcelas equal parts, the last taking the cents left over (100.00 in 3 gives 33.33,
        /// 33.33 and 33.34). The first falls due on dPrimeiroVcto; without it, a month after the
        /// issue date. A client's own payment (grouping category CLI or none) then falls due month
        /// after month on day nDiaVencimentoCC (when given); an operator pays every 30 days.
        /// </summary>
        public void GerarParcelasCartao(int idLancamento, int idUsuarioSession, SqlTransaction transacao, int nDiaVencimentoCC, string tpCategoria, bool fechaConexao)
        {
            cCartoesDaVenda cartao = new cCartoesDaVenda(transacao);
            cartao.addWhere("IdLancamento", idLancamento);
            cartao.Carregar();
            int parcelas = cartao.getValorAsInt("nNumParcelas");
            decimal valor = cartao.getValorAsDecimal("nValorCartao");
            decimal valorParcela = parcelas > 0 ? Math.Round(valor / parcelas, 2) : 0;
            bool cliente = string.IsNullOrEmpty(tpCategoria) || tpCategoria == "CLI";
            DateTime primeiro = cartao.getValor("dPrimeiroVcto") is DateTime ? (DateTime)cartao.getValor("dPrimeiroVcto")
                : Convert.ToDateTime(cartao.getValor("dDataEmissao")).AddMonths(1);

            cCartoesDaVendaParcela parcela = new cCartoesDaVendaParcela(transacao);
            for (int i = 0; i < parcelas; i++)
            {
                DateTime vencimento = cliente ? primeiro.AddMonths(i) : primeiro.AddDays(30 * i);
                if (cliente && nDiaVencimentoCC > 0 && i > 0)
                {
                    vencimento = new DateTime(vencimento.Year, vencimento.Month, Math.Min(nDiaVencimentoCC, DateTime.DaysInMonth(vencimento.Year, vencimento.Month)));
                }
                parcela.AllClean();
                parcela.addCampo("idLancamento", idLancamento);
                parcela.addCampo("dVencimento", vencimento.ToString("yyyy-MM-dd"));
                parcela.addCampo("nValorParcela", i < parcelas - 1 ? valorParcela : valor - valorParcela * (parcelas - 1));
                parcela.Insert(idUsuarioSession);
            }
        }
    }
}
