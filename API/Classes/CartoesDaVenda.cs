/*
 * A plain data holder with settable properties and no checks, so any field left unset keeps its
 * type's default (0, null or DateTime.MinValue).
 */
using System;

namespace API.Classes
{
    /// <summary>
    /// A payment of a sale as the API sends it out.
    /// </summary>
    public class CartoesDaVenda
    {
        public int idAgrupamentoPagamento { get; set; }
        public int IdOperadora { get; set; }
        public string tpCategoria { get; set; }
        public int nNumParcelas { get; set; }
        public decimal nTaxaCC { get; set; }
        public decimal nTaxaAntecip { get; set; }
        public decimal nValorCartao { get; set; }
        public decimal nValorCartaoMO { get; set; }
        public decimal nValorLiquido { get; set; }
        public decimal nValorLiquidoMO { get; set; }
        public string dsTipo { get; set; }
        public DateTime dDataEmissao { get; set; }
        public DateTime dPrimeiroVcto { get; set; }
        /// <summary>
        /// Kept as a string, unlike the other n fields, so the digits stay exactly as given,
        /// leading zeros included.
        /// </summary>
        public string nNumeroCartao { get; set; }
        public string dsAutorizacao { get; set; }
        public int idMoeda { get; set; }
        public decimal nCambio { get; set; }
        public int tpConta { get; set; }
        public string dsnome { get; set; }
        public int nDiaVencimentoCC { get; set; }
        public string localizador { get; set; }
        /// <summary>
        /// An int, unlike the decimal rates nTaxaCC and nTaxaAntecip, so it holds no fractions.
        /// </summary>
        public int juros { get; set; }
    }
}
