/*
 * Holds one rateio row for display; all six values, amounts and ids included, are strings.
 */
namespace Seguranca
{
    public class cFluxoCaixaConciliacaoRateioView
    {
        public string Data { get; set; }
        public string IdUnidade { get; set; }
        public string Unidade { get; set; }
        public string ValorPercentual { get; set; }
        public string Valor { get; set; }
        public string IdFluxoCaixaConciliacaoDetalhes { get; set; }
    }
}
