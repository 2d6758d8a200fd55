/*
 * Holds one reconciliation entry for display; every value is a string except conciliado, an int.
 */
namespace Seguranca
{
    public class cFluxoCaixaConciliacaoLancamentoView
    {
        public string dscomplemento { get; set; }
        public string dsoperacao { get; set; }
        public string dtmovimento { get; set; }
        public string idlancamento { get; set; }
        public string vlvalorCreditoDebito { get; set; }
        public int conciliado { get; set; }
    }
}
