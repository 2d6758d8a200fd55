using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Currencies (moedas).
    /// </summary>
    public class cMoeda : cGeradorSql
    {
        public cMoeda(SqlTransaction ttransacao) : base("moedas")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        public string dsFatorConversao { get; set; }

        /// <summary>
        /// A value in the currency turned into local currency at the rate.
        /// </summary>
        public decimal calcularCambio(decimal valor, decimal cambio)
        {
            return funcoes.calculacambio(dsFatorConversao ?? "*", valor, cambio);
        }

        /// <summary>
        /// A value in local currency turned into the currency at the rate (the inverse operation).
        /// </summary>
        public decimal calcularCambioInverso(decimal valor, decimal cambio, int casasDecimais = 2)
        {
            return funcoes.calculacambio(dsFatorConversao == "/" ? "*" : "/", valor, cambio, casasDecimais);
        }
    }
}
