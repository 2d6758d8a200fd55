/*
 * Returns, for one sale, the sum of all discounts, the gross fare of the given item, and the id of
 * the most recently sequenced item with a positive total. Two SQL queries run in order, and only
 * the second receives the caller's fechaConexao flag.
 */
using System.Linq;

namespace Seguranca
{
    public partial class cVendaItensReceptivo : cGeradorSql
    {
        public (int,decimal,decimal) BuscarTotalDescontoItem(int venda, int item, bool fechaConexao = true)
        {
            // The inner select filters only by iditem. Each passenger count times its fare is
            // multiplied by nights, with zero nights counted as one: 2 adults at 100 with 0 nights
            // give 200, and with 3 nights give 600.
            string sql = $@"
                
			    SELECT SUM(NTOTALDESCONTO) totalDesconto,
                (
                    SELECT
                    (
					    SUM((NADT       * NTARIFAADT)       * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END) + 
					    SUM((NCHD       * NTARIFACHD)       * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END) + 
					    SUM((NCOLO      * NTARIFACOLO)      * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END) + 
					    SUM((NMIDADE    * NTARIFAMIDADE)    * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END) + 
					    SUM((RED        * NTARIFARED)       * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END)
				    ) 
                    FROM vendaitens 
                    WHERE   iditem = {item}
                ) TotalItem
                FROM    VendaItens 
                WHERE   idvenda = {venda}
            ";

            var valorQuery = executaQuerySqlListDynamic(sql, false, false);

            // Both values stay zero when the query returns no row.
            decimal tarifa  = 0.00M;
            decimal desconto= 0.00M;
            if (valorQuery.Any()) 
            {
                tarifa          = valorQuery[0]["TotalItem"];
                desconto        = valorQuery[0]["totalDesconto"];
            }

            // This takes the row with the highest idseqitens among items whose NTOTALITEM is above
            // zero.
            sql = $@"
                    SELECT	TOP(1) IDITEM Item,  NTOTALITEM, NTOTALITEMMO
                    FROM    VendaItens
                    WHERE	idvenda = {venda} AND
                            NTOTALITEM > 0
                    order by idseqitens desc
            ";            
            var valorItemNTOTALITEM = executaQuerySqlListDynamic(sql, fechaConexao, false);

            // The result is 0 when no item qualifies.
            int item_ = 0;
            if (valorItemNTOTALITEM.Any())
                item_ = valorItemNTOTALITEM[0]["Item"];

            return (item_, tarifa, desconto);
        }
    }
}
