/*
 * Reads and filters credit records for a client, package or issuer, and spreads an invoice's card
 * fee across that invoice's sale items. Every query method builds SQL text with its integer
 * arguments formatted in and returns rows as dictionaries from executaQuerySqlListObj.
 * calculoTaxasCreditosVenda runs three of these queries for one invoice number: the fee total, the
 * item base and the item rows. It then works out each item's fee and profit through
 * cVendaItensEmissivo and cMoeda and returns UPDATE text for the caller to run. The transaction
 * constructor lets these queries share a caller's open transaction and connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Data access for the Creditos table, plus the card-fee split across an invoice's sale items.
    /// </summary>
    public class cCreditos : cGeradorSql
    {
        /// <summary>
        /// Flagged with IsPk as the key column of the Creditos table named in the constructors.
        /// </summary>
        [Atributo(IsPk = true)]
        public int idCreditos { get; set; }

        public int idCliente { get; set; }
        public int idAgente { get; set; }
        public int idOperadora { get; set; }
        public int idEmissor { get; set; }
        public int idPacote { get; set; }
        /// <summary>
        /// Amount, installment count and fee rate are held as text on the object, while the fee
        /// query multiplies the vlvalor and nTaxaCC columns directly in SQL.
        /// </summary>
        public string vlvalor { get; set; }
        public string nParcelas { get; set; }
        /// <summary>
        /// Nullable, so a credit with no issue or due date set holds null rather than
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? dtEmissao { get; set; }
        public DateTime? dtVencimento { get; set; }
        /// <summary>
        /// Returned by buscarTodosCreditos under the alias diaVencimento, not under this property
        /// name.
        /// </summary>
        public int nDiaVencimentoCC { get; set; }
        /// <summary>
        /// Every invoice and payment query in this class reaches a credit through this title id, by
        /// joining contas on idtitulo.
        /// </summary>
        public int idTitulo { get; set; }
        public string nNumeroCartao { get; set; }
        public string dsAutorizacao { get; set; }
        public string nTaxaCC { get; set; }
        

        /// <summary>
        /// Passes no transaction, so trasacao and conexao keep whatever the base constructor sets.
        /// </summary>
        public cCreditos()
            : base("Creditos")
        {

        }

        /// <summary>
        /// A null transaction gives the same object as the parameterless constructor.
        /// </summary>
        public cCreditos(SqlTransaction ttransacao) : base("Creditos")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                // The connection is taken from the transaction, so queries run on the connection
                // that owns it and see its uncommitted changes.
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// The inner joins to pessoas and Pacotes drop credits whose client or package row is
        /// missing. The left joins keep credits with no agent, operator, issuer or unit and return
        /// those names as null.
        /// </summary>
        public List<Dictionary<string, object>> buscarTodosCreditos(int idCliente, int idPacote, int idEmissor)
        {
            // Lists credits with client, agent, operator, issuer, package and unit names. Dates
            // come back as dd/mm/yyyy text (style 103), not DateTime.
            String sql = " select * from (\r\n" +
                        "\r\n" +
                        "                        SELECT \r\n" +
	                    "\t                    c.idCreditos, \r\n" +
	                    "\t                    c.idCliente, \r\n" +
	                    "\t                    p.dsRazao as Cliente,\r\n" +
	                    "\t                    c.idAgente, \r\n" +
	                    "\t                    age.dsnome as Agente,\r\n" +
	                    "\t                    c.idOperadora, \r\n" +
	                    "\t                    ope.dsRazao as Operadora,\r\n" +
	                    "\t                    c.idEmissor, \r\n" +
	                    "\t                    emi.dsRazao as Emissor,\r\n" +
	                    "\t                    c.idPacote, \r\n" + 
	                    "\t                    pac.DsNome as Pacote,\r\n";
	               // vlbaixado adds up pagamentos on contas that match both the credit's title and
	               // its client. A payment on the same title booked to another idcreddev does not
	               // count.
	               sql +="\t                    c.nParcelas, \r\n" +
	                        "\t                    c.vlvalor, \t\r\n"+
	                        "\t                    CONVERT(VARCHAR(10),c.dtEmissao,103) as dtEmissao, \r\n" +
	                        "\t                    CONVERT(VARCHAR(10),c.dtVencimento,103) as dtVencimento,\r\n" +
                        "                        nDiaVencimentoCC as diaVencimento, \r\n" +
                        "                        idTitulo,\r\n" +
                        "                        c.dsAutorizacao, c.nNumeroCartao, p.idunidade, uni.nmunidade,\r\n" +
                        "                        isnull((select sum(pg.nvalor) from pagamentos pg \r\n" +
	                        "                                join contas ct on ct.idconta=pg.idconta \r\n" +
	                        "                                where ct.idtitulo=c.idTitulo and ct.idcreddev=c.idCliente),0) as vlbaixado,\r\n" +
                        "                        c.nTaxaCC\r\n" +
                        "                        FROM Creditos c\r\n" +
                        "                    join pessoas p on p.idPessoa = c.idCliente \r\n" +
                        "                    join Pacotes pac on pac.IdPacote = c.idPacote \r\n" +
                        "                    left join dependentespessoa age on age.iddependente = c.idAgente \r\n" +
                        "                    left join pessoas ope on ope.idPessoa = c.idOperadora \r\n" +
                        "                    left join pessoas emi on emi.idPessoa = c.idEmissor \r\n" +
                        "                    left join unidades uni on uni.idunidade = p.idunidade\r\n" +
                        "                    where 0=0 ";

            // A filter value of zero or less means "no filter" for that column. The "where 0=0"
            // above lets every filter start with " and".
            if (idCliente > 0) { sql += String.Format(" and c.idCliente = {0}", idCliente); }
            if (idPacote > 0) { sql += String.Format(" and c.idPacote = {0}", idPacote); }
            if (idEmissor > 0) { sql += String.Format(" and c.idEmissor = {0}", idEmissor); }

            // Only credits with nothing paid yet are returned. The outer select is needed because
            // the vlbaixado alias can't be used in the inner WHERE.
            sql += ") as t  where t.vlbaixado = 0 ";

            // Each row is a dictionary keyed by the aliases above, such as Cliente, Pacote and
            // vlbaixado.
            return executaQuerySqlListObj(sql, false);
        }

        /// <summary>
        /// The distinct (idtitulo, nrfatura) subquery keeps each credit from being counted once per
        /// contas row. For example, a title split into three contas rows on invoice 10 would
        /// otherwise triple the fee.
        /// </summary>
        public List<Dictionary<string, object>> buscarTotalTaxasPorFatura(int nrFatura)
        {
            // Total card fee for the invoice: the sum of each credit's vlvalor times its nTaxaCC
            // percent. For example, 1000 at 3.5 gives 35. It returns 0 when nothing matches.
            String sql = String.Format(" SELECT isnull(sum(cc.vlvalor*cc.nTaxaCC/100),0) as ValorTotal\r\n" +
                          "                          FROM (select distinct idtitulo, nrfatura from contas) c\r\n" +
                          "                          JOIN Creditos cc on cc.idTitulo = c.idtitulo\r\n" +
                          "                          WHERE c.nrfatura = {0} ", nrFatura);

            // The aggregate always yields one row, and calculoTaxasCreditosVenda reads its
            // ValorTotal as the fee to spread.
            return executaQuerySqlListObj(sql, false);
        }

        /// <summary>
        /// The distinct subquery keeps items from being summed again for each contas row of their
        /// title. This total becomes the denominator of the fee share, so an invoice with no items
        /// gives 0 here.
        /// </summary>
        public List<Dictionary<string, object>> buscarValorTotalItemPorFatura(int nrFatura)
        {
            // Item base for the invoice: tariff times quantity where the tariff is non-zero,
            // otherwise the item total. For example, tariff 200 with quantity 3 gives 600.
            String sql = String.Format(" select isnull(SUM(case when isnull(vi.NTARIFA, 0) <> 0 \r\n" +
		                                "\t\t\t                            then (vi.NTARIFA*vi.NQUANTIDADE) \r\n" +
		                                "\t\t\t                            else (vi.NTOTALITEM) \r\n" +
	                                    "\t                               end),0) as TotalItem\r\n" +
                                        "                            from (select distinct idtitulo, nrfatura from contas) c\r\n" +
                                        "                            join VendaItens vi on vi.IDVENDA = c.idtitulo\r\n" +
                                        "                            where c.nrfatura = {0} ", nrFatura);

            // Read as the TotalItem key of the first row.
            return executaQuerySqlListObj(sql, false);
        }

        /// <summary>
        /// Returns the rows that calculoTaxasCreditosVenda maps onto cVendaItensEmissivo. IDMOEDA,
        /// NFORMALANCAMENTO and NCAMBIOFORNECEDOR drive its currency test. The lines starting with
        /// -- are SQL comments, each ended by its own \r\n, so those columns are not selected.
        /// </summary>
        public List<Dictionary<string, object>> buscarItensVendaPorFatura(int nrFatura)
        {
            // Every selected column is repeated in GROUP BY, so rows duplicated by several contas
            // for one title collapse to one per item. A column added to the select must also be
            // added to the grouping.
            String sql = String.Format(" select \r\n" +
                        "                                vi.IDITEM, \r\n" +
                        "                                vi.IDVENDA,\r\n" +
                        "                                vi.NTOTALITEM, \r\n" +
                        "                                vi.NQUANTIDADE, \r\n" +
                        "                                vi.NTARIFA,\r\n" +
	                    "\t                            vi.NCOMISSAOEMPRESA,\r\n" +
                        "                                vi.NCOMISSAOREPASSE,\r\n" +
                        "                                vi.NCOMISSAONORMALREPASSE, \r\n" +
                        "                                vi.NCOMISSAOOVERREPASSE, \r\n" +
                        "                                vi.NCOMISSAOPROMOTOR, \r\n" +
                        "                                vi.NVALORDESCONTO,  \r\n" +
                        "                                vi.NTAXACCEMPRESA,  \r\n" +
                        "                                vi.NTAXAANTECCCEMPRESA,  \r\n" +
                        "                                vi.NTAXACREDITOS,\r\n" +
                        "                                vi.NQUANTIDADE,  \r\n" +
                        "                                vi.NADICLUCRO,  \r\n" +
                        "                                vi.NDIFERENCACAMBIO,  \r\n" +
                        "                                vi.VLGUIA,  \r\n" +
                        "                                vi.VLESTACIONAMENTO, \r\n" +
                        "                                vi.NADICEXTRASLUCRO, \r\n" +
                        "                                vi.NTAXAPROVISAO,\r\n" +
	                    "\t                            vi.IDMOEDA, \r\n" +
	                    "\t                            vi.NFORMALANCAMENTO,\r\n" +
	                    "\t                            vi.NCAMBIOFORNECEDOR,\r\n" +
                        "                                vi.NTAXACCCF\r\n" +
                        "                                --vi.NCOMISSAOEMPRESAMO,\r\n" +
                        "                                --vi.NCOMISSAONORMALREPASSEMO, \r\n" +
                        "                                --vi.NCOMISSAOOVERREPASSEMO, \r\n" +
                        "                                --vi.NCOMISSAOPROMOTORMO, \r\n" +
                        "                                --vi.NVALORDESCONTOMO,  \r\n" +
                        "                                --vi.NTAXACCEMPRESAMO,  \r\n" +
                        "                                --vi.NTAXAANTECCCEMPRESAMO,  \r\n" +
                        "                                --vi.NTAXACREDITOSMO,\r\n" +
                        "                                --vi.NQUANTIDADE,  \r\n" +
                        "                                --vi.NADICLUCROMO,  \r\n" +
                        "                                --vi.NDIFERENCACAMBIOMO,  \r\n" +
                        "                                --vi.VLGUIAMO,  \r\n" +
                        "                                --vi.VLESTACIONAMENTOMO, \r\n" +
                        "                                --vi.NADICEXTRASLUCROMO, \r\n" +
                        "                                --vi.NTAXAPROVISAOMO\r\n" +
                        "                          from contas c\r\n" +
                        "                          join VendaItens vi on vi.IDVENDA = c.idtitulo \r\n" +
                        "                          where c.nrfatura = {0} GROUP BY  vi.IDITEM, \r\n" +
                        "                                vi.IDVENDA,\r\n" +
                        "                                vi.NTOTALITEM, \r\n" +
                        "                                vi.NQUANTIDADE, \r\n" +
                        "                                vi.NTARIFA,\r\n" +
	                    "\t                            vi.NCOMISSAOEMPRESA,\r\n" +
                        "                                vi.NCOMISSAOREPASSE,\r\n" +
                        "                                vi.NCOMISSAONORMALREPASSE, \r\n" +
                        "                                vi.NCOMISSAOOVERREPASSE, \r\n" +
                        "                                vi.NCOMISSAOPROMOTOR, \r\n" +
                        "                                vi.NVALORDESCONTO,  \r\n" +
                        "                                vi.NTAXACCEMPRESA,  \r\n" +
                        "                                vi.NTAXAANTECCCEMPRESA,  \r\n" +
                        "                                vi.NTAXACREDITOS,\r\n" +
                        "                                vi.NQUANTIDADE,  \r\n" +
                        "                                vi.NADICLUCRO,  \r\n" +
                        "                                vi.NDIFERENCACAMBIO,  \r\n" +
                        "                                vi.VLGUIA,  \r\n" +
                        "                                vi.VLESTACIONAMENTO, \r\n" +
                        "                                vi.NADICEXTRASLUCRO, \r\n" +
                        "                                vi.NTAXAPROVISAO,\r\n" +
	                    "\t                            vi.IDMOEDA, \r\n" +
	                    "\t                            vi.NFORMALANCAMENTO,\r\n" +
	                    "\t                            vi.NCAMBIOFORNECEDOR,\r\n" +
                        "                                vi.NTAXACCCF", nrFatura);

            // An invoice with no matching contas or items gives an empty list, and the per-item
            // loops then append nothing.
            return executaQuerySqlListObj(sql, false);
        }

        /// <summary>
        /// Builds UPDATE statements for the invoice's items; it doesn't run them. conferido 1
        /// zeroes the credit fee and recomputes profit. conferido 0 spreads the fee over the items.
        /// Any other value returns an empty builder, as does a fee total of zero.
        /// </summary>
        public StringBuilder calculoTaxasCreditosVenda(SqlTransaction sqlTransaction, int nrFatura, int conferido)
        {
            // Replaced by the query result in either branch and left empty for any other conferido
            // value.
            List<Dictionary<string, object>> itensVenda = new List<Dictionary<string, object>>();
            cMoeda _cMoeda = new cMoeda(sqlTransaction);
            cVendaItensEmissivo _cVendaItensEmissivo = new cVendaItensEmissivo(sqlTransaction);
            string sqlinstrucao = "";
            // Gathers one UPDATE per item, each ending in ';'. An invoice with two items therefore
            // gives two statements in one batch string.
            StringBuilder sqlVendaItens = new StringBuilder();

            // The six accumulators below are captured by the ForEach lambdas and overwritten for
            // each item, so no value carries over as a running total between items.
            decimal NLUCROVENDA = 0;
            decimal NLUCROVENDAMO = 0;
            decimal NVALORTAXACC = 0;
            decimal NTOTALITEM = 0;
            // Nothing in the conferido 1 branch assigns this, so it stays 0 throughout that
            // branch.
            decimal NTAXACREDITOS = 0;
            decimal NTAXACREDITOSMO = 0;

            //retorna itens credito com taxa diferente de 0%
            if (conferido == 1)
            {
                // Items are fetched before the fee check, so a zero fee still runs this query but
                // appends no statements.
                itensVenda = buscarItensVendaPorFatura(nrFatura);

                List<Dictionary<string, object>> result = buscarTotalTaxasPorFatura(nrFatura);

                // Guards the indexer below, though the aggregate query returns a row even when
                // nothing matches.
                if (result.Any())
                { 
                    // The isnull in the query turns an empty sum into 0 rather than DBNull, which
                    // Convert.ToDecimal would reject.
                    NVALORTAXACC = Convert.ToDecimal(result.FirstOrDefault()["ValorTotal"]);

                    // Only a positive fee total rewrites items. At zero, the NTAXACREDITOS already
                    // stored on the items is left untouched.
                    if (NVALORTAXACC > 0)
                    {
                        itensVenda.ForEach(item =>
                        {
                            // Each value goes through ToString before parsing, so a null column
                            // would throw here.
                            Int32 IDITEM = Convert.ToInt32(item["IDITEM"].ToString());
                            Int32 IDVENDA = Convert.ToInt32(item["IDVENDA"].ToString());
                            // Parsed as Int32 here, whereas the conferido 0 branch uses Int16.
                            Int32 NQUANTIDADE = Convert.ToInt32(item["NQUANTIDADE"].ToString());

                            // NTAXACREDITOS is still 0 here, so profit is recomputed without the
                            // credit fee. The UPDATE below also writes the fee as zero.
                            item["NTAXACREDITOS"] = NTAXACREDITOS;

                            // The JSON round trip maps the row's column names onto
                            // cVendaItensEmissivo properties so CalculaLucroVendaItem can take it.
                            cVendaItensEmissivo corpo = Newtonsoft.Json.JsonConvert.DeserializeObject<cVendaItensEmissivo>(Newtonsoft.Json.JsonConvert.SerializeObject(item));
                            // The result is the profit for the whole item line. It is divided by
                            // quantity further down.
                            NLUCROVENDA = _cVendaItensEmissivo.CalculaLucroVendaItem(corpo);

                            // Defaults the original-currency profit to the local value when the
                            // currency test fails.
                            NLUCROVENDAMO = NLUCROVENDA;
                            // An item in another currency entered in the supplier's currency
                            // (NFORMALANCAMENTO 0) has its profit converted with the supplier rate.
                            if (item["IDMOEDA"].ToString() != "1" && item["NFORMALANCAMENTO"].ToString() == "0")
                            {
                                // Both conversions use the item's own supplier rate read from the
                                // row.
                                NLUCROVENDAMO = _cMoeda.calcularCambioInverso(NLUCROVENDA, Convert.ToDecimal(item["NCAMBIOFORNECEDOR"]));
                                NTAXACREDITOSMO = _cMoeda.calcularCambioInverso(NTAXACREDITOS, Convert.ToDecimal(item["NCAMBIOFORNECEDOR"]));
                            }

                            // Profit is stored per unit. A zero quantity keeps the total.
                            if (NQUANTIDADE != 0)
                            {
                                // Decimal division, so profit 90 over quantity 4 gives 22.5 with
                                // no truncation.
                                NLUCROVENDAMO = (NLUCROVENDAMO) / NQUANTIDADE;
                                NLUCROVENDA = (NLUCROVENDA) / NQUANTIDADE;
                            }

                            // The comma-to-dot replace keeps decimals valid SQL under cultures
                            // that use a decimal comma.
                            sqlinstrucao = String.Format("UPDATE VendaItens SET NTAXACREDITOS = '0.00', \r\n" +
                                                                "                                                                NTAXACREDITOSMO = '0.00',\r\n" +
                                                                "                                                                NLUCROVENDA = '{0}',\r\n" +
                                                                "                                                                NLUCROVENDAMO = '{1}'\r\n" +
                                          "                                          WHERE IDITEM = '{2}' AND IDVENDA = {3} ;",
                                                                NLUCROVENDA.ToString().Replace(",", "."),
                                                                NLUCROVENDAMO.ToString().Replace(",", "."),
                                                                IDITEM,
                                                                IDVENDA);
                            // Only the profit columns carry computed values in this statement;
                            // both fee columns are written as literal zeros.
                            sqlVendaItens.Append(sqlinstrucao);
                        });
                    }
                }
            }

            //retorna itens credito com taxa diferente de 0%
            if (conferido == 0)
            {
                // The three queries supply the fee total, the denominator for the share, and the
                // rows to update.
                List<Dictionary<string, object>> result = buscarTotalTaxasPorFatura(nrFatura);
                List<Dictionary<string, object>> result2 = buscarValorTotalItemPorFatura(nrFatura);
                itensVenda = buscarItensVendaPorFatura(nrFatura);

                if (result.Any())
                {
                    // Read the same way as in the conferido 1 branch.
                    NVALORTAXACC = Convert.ToDecimal(result.FirstOrDefault()["ValorTotal"]);
                    

                    // With a fee total of zero or less, no item is changed and the builder stays
                    // empty.
                    if (NVALORTAXACC > 0)
                    {
                        // With no row, NTOTALITEM keeps its initial 0.
                        if (result2.Any())
                        {
                            // This base sums tariff times quantity, which matches the per-unit fee
                            // below. For example, one item at tariff 200 and quantity 5 gives a
                            // base of 1000. A fee of 35 then gives a share of 0.035 and a unit fee
                            // of 7, and 7 × 5 adds back to 35.
                            NTOTALITEM = Convert.ToDecimal(result2.FirstOrDefault()["TotalItem"]);
                        }

                        // Fee as a share of the item base. For example, a fee of 35 over a base of
                        // 1000 gives 0.035. A zero base throws here.
                        decimal percTaxaCC = decimal.Round((NVALORTAXACC / NTOTALITEM), 6);

                        // Each item is priced with the invoice-wide share, so every item carries
                        // the same fee percentage of its unit price.
                        itensVenda.ForEach(item =>
                        {
                            Int32 IDITEM = Convert.ToInt32(item["IDITEM"].ToString());
                            Int32 IDVENDA = Convert.ToInt32(item["IDVENDA"].ToString());
                            // A null tariff becomes an empty string and fails to parse here.
                            decimal NTARIFA = Convert.ToDecimal(item["NTARIFA"].ToString());
                            // Convert.ToInt16 overflows for quantities above 32767.
                            decimal NQTDITEM = (decimal)Convert.ToInt16(item["NQUANTIDADE"]);
                            // Only used when the tariff is zero.
                            decimal NTOTALITEM_F = Convert.ToDecimal(item["NTOTALITEM"].ToString());

                            // Items without a tariff use the item total. Tariffed items get tariff
                            // times the share: 200 × 0.035 = 7.00.
                            if (NTARIFA == 0 && NQTDITEM > 0)
                            {
                                   
                                    // The unit price (total over quantity) times the share. For
                                    // example, a total of 600, quantity 3 and share 0.035 give 7.00.
                                    NTAXACREDITOS = decimal.Round((NTOTALITEM_F / NQTDITEM * percTaxaCC), 2);
                            }
                            else
                            {
                                    // Also reached when the tariff is 0 and the quantity is 0 or
                                    // less, which gives a fee of 0 × share = 0.
                                    NTAXACREDITOS = decimal.Round((NTARIFA * percTaxaCC), 2);
                            }

                            // Writing the fee into the row before the JSON mapping is what lets
                            // CalculaLucroVendaItem take this fee into account.
                            item["NTAXACREDITOS"] = NTAXACREDITOS;

                            cVendaItensEmissivo corpo = Newtonsoft.Json.JsonConvert.DeserializeObject<cVendaItensEmissivo>(Newtonsoft.Json.JsonConvert.SerializeObject(item));
                            // Profit for the whole line, now computed with this item's fee.
                            NLUCROVENDA = _cVendaItensEmissivo.CalculaLucroVendaItem(corpo);

                            // The same default as in the conferido 1 branch, before any currency
                            // conversion.
                            NLUCROVENDAMO = NLUCROVENDA;
                            // The original-currency fee defaults to the local fee unless the
                            // currency test below converts it.
                            NTAXACREDITOSMO = NTAXACREDITOS;

                            if (item["IDMOEDA"].ToString() != "1" && item["NFORMALANCAMENTO"].ToString() == "0")
                            {
                                // Converts both the profit and the fee with the supplier rate, so
                                // the MO columns hold original-currency values.
                                NLUCROVENDAMO = _cMoeda.calcularCambioInverso(NLUCROVENDA, Convert.ToDecimal(item["NCAMBIOFORNECEDOR"]));
                                NTAXACREDITOSMO = _cMoeda.calcularCambioInverso(NTAXACREDITOS, Convert.ToDecimal(item["NCAMBIOFORNECEDOR"]));
                            }

                            // Per-unit profit, as in the conferido 1 branch. A zero quantity
                            // keeps the total.
                            if (NQTDITEM != 0)
                            {
                                // For example, a line profit of 60 with quantity 3 is stored as
                                // 20. The fee is not divided because it is already a per-unit
                                // value.
                                NLUCROVENDAMO = (NLUCROVENDAMO) / NQTDITEM;
                                NLUCROVENDA = (NLUCROVENDA) / NQTDITEM;
                            }

                            // Every value is formatted into the text, and IDITEM is compared as a
                            // quoted literal while IDVENDA is not.
                            sqlinstrucao = String.Format("UPDATE VendaItens SET NTAXACREDITOS = '{0}', \r\n" +
                                                                "                                                                NTAXACREDITOSMO = '{1}',\r\n" +
                                                                "                                                                NLUCROVENDA = '{2}',\r\n" +
                                                                "                                                                NLUCROVENDAMO = '{3}'\r\n" +
                                            "                                            WHERE IDITEM = '{4}' AND IDVENDA = {5} ;",
                                                                NTAXACREDITOS.ToString().Replace(",", "."),
                                                                NTAXACREDITOSMO.ToString().Replace(",", "."),
                                                                NLUCROVENDA.ToString().Replace(",", "."),
                                                                NLUCROVENDAMO.ToString().Replace(",", "."),
                                                                IDITEM,
                                                                IDVENDA);
                            // Statements are appended in the order the items come back from the
                            // query.
                            sqlVendaItens.Append(sqlinstrucao);
                        });
                    }
                }
            }

            return sqlVendaItens;
        }

        /// <summary>
        /// Converts profit to the original currency only when IDMOEDA is above 1 and
        /// NFORMALANCAMENTO is 0. Otherwise it returns the input unchanged.
        /// </summary>
        private decimal calculaLucroVendaMO(Dictionary<string, object> item, decimal NLUCROVENDA, SqlTransaction sqlTransaction)
        {
            cMoeda _cMoeda = new cMoeda(sqlTransaction);

            decimal NLUCROVENDAMO = NLUCROVENDA;
            // Both fields are parsed as integers here. This test converts only for currency ids
            // above 1, while the inline test in calculoTaxasCreditosVenda converts for any IDMOEDA
            // text other than "1". A non-numeric value throws FormatException.
            if (Convert.ToInt32(item["IDMOEDA"].ToString()) > 1 && Convert.ToInt32(item["NFORMALANCAMENTO"].ToString()) == 0)
            {
                // The supplier rate is parsed from text and passed unchanged to
                // calcularCambioInverso.
                decimal VLCAMBIOFORNECEDOR = Convert.ToDecimal(item["NCAMBIOFORNECEDOR"].ToString());
                NLUCROVENDAMO = _cMoeda.calcularCambioInverso(NLUCROVENDA, VLCAMBIOFORNECEDOR);
            }

            return NLUCROVENDAMO;
        }

        /// <summary>
        /// Gives one row for each CartoesDaVenda entry whose refund account is one of the credit's
        /// title accounts. A credit whose title has no contas returns an empty list.
        /// </summary>
        public List<Dictionary<string, object>> buscarTodosCreditosVendas(int idCredito)
        {
            // Lists card sales linked to one credit through its title's accounts and the refund
            // account on CartoesDaVenda.
            String sql = String.Format(" select cdv.idvenda, cdv.dDataEmissao, cdv.nvalorCartao\r\n" +
                            "                            from Creditos c\r\n" +
                            "                            join contas c2 on c2.idtitulo = c.idtitulo\r\n" +
                            "                            join CartoesDaVenda cdv on cdv.idcontareembolsos = c2.idconta \r\n" +
                            "                            where c.idCreditos = {0};", idCredito);

            // Each dictionary holds idvenda, dDataEmissao and nvalorCartao as the keys.
            return executaQuerySqlListObj(sql, false);
        }
    }
}
