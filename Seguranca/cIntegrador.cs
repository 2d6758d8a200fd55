using System.Collections.Generic;

namespace Seguranca
{
    /// <summary>
    /// Codes that link a name used by a partner (a card brand, a payment type, a supplier) to the
    /// program's own records (integrador): the operator (onasys), the payment grouping
    /// (agrupamento), the supplier (CodigoBriverixInter) and its IATA code (CodigonoIata).
    /// </summary>
    public class cIntegrador : cGeradorSql
    {
        public cIntegrador() : base("integrador", null, "")
        {
        }

        /// <summary>
        /// The rows registered under that name; emGeral also takes the names that contain it.
        /// </summary>
        public List<Dictionary<string, string>> BuscarDadosIntegrador(string dsIntegrador, bool emGeral = true)
        {
            addParametro("nome", dsIntegrador);
            addParametro("parte", "%" + dsIntegrador + "%");
            addParametro("emGeral", emGeral ? 1 : 0);
            return executaQuerySqlList("SELECT * FROM integrador WHERE dsintegrador = @nome OR (@emGeral = 1 AND dsintegrador LIKE @parte)", false);
        }
    }
}
