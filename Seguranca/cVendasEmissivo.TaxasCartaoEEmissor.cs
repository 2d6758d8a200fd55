/*
 * Recomputes and saves card fees, provision, profit, fares, commission and dates for each item of
 * the current sale that is not a refund, with every query and update going through the shared
 * `trasacao` transaction. It first loads package commission settings, three parameters and the
 * company row. A first pass over the items builds a sale-wide base so that the sale-level card
 * totals (`nTotalTaxasCCEmpresa`, `nTotalAntecCCEmpresa`) become per-unit percentages. A second
 * pass reloads each item and takes the `nSistema == 1` branch (receptive provision) or the
 * emissive branch, rejects negative profit, computes emitter commission, fills missing in/out
 * dates, sets the supplier due date, updates pax rows and writes the item. It reads instance state
 * `idVenda`, `idEmpresa`, `nProcessaPrejuizo` and `dDataEmissao`, plus the two card totals.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using Newtonsoft.Json;
using RestSharp;
using System.Net.Http;
using System.ServiceModel.Channels;
using Newtonsoft.Json.Linq;
using System.ServiceModel;
using Microsoft.CSharp;

namespace Seguranca
{
    public partial class cVendasEmissivo : cGeradorSql
    {
        /// <summary>
        /// `nSistema` picks the branch: 1 is receptive, any other value is emissive, and 0 also
        /// marks the item valid. `idEmissor`, `idPacote` and `dsOpcaoPacote` feed the emissive
        /// commission. `dtEmissao` is the default tax start and the emission date for the emissive
        /// provision. Throws before any write if the company row is missing. Throws mid-loop on
        /// negative profit, after earlier items have already been updated in the same transaction.
        /// </summary>
        private void atualizarTaxaCartaoeEmissor(int idUsuarioSession, int nSistema, int idEmissor, int idPacote, string dsOpcaoPacote, DateTime dtEmissao)
        {
            // Sale-wide base used to turn the card totals into percentages. Each item adds tariff
            // × quantity, or its total when the tariff is empty or zero.
            decimal NPAX;
            NPAX = 0;
            // Set to 1 to let items with negative profit be saved instead of rejected.
            int nProcessaPrejuizo = 0;
            // These objects share the current transaction, so they see the rows this method has
            // already written.
            cVendaItensEmissivo objItens = new cVendaItensEmissivo(trasacao);
            cParametrosContabeis objEmpresa = new cParametrosContabeis(trasacao);
            cPacotes_ValorVenda objpacofechamentovalor = new cPacotes_ValorVenda(trasacao);
            cParametros objparametro = new cParametros(trasacao);
            cParametrosContabeis objfat = new cParametrosContabeis(trasacao);


            // Package commission value and type are read once and passed unchanged to
            // `CalcularComissaoEmissivo` for every emissive item.
            objpacofechamentovalor.addWhere("idPacote", idPacote);
            objpacofechamentovalor.addWhere("dsOpcaoPacote", dsOpcaoPacote);
            objpacofechamentovalor.Carregar();
            decimal nValorComissao = objpacofechamentovalor.getValorAsDecimal("nValorComissao");
            decimal nTipoValorComissao = objpacofechamentovalor.getValorAsDecimal("nTipoValorComissao");
            int qtpassageirosgrupo = 0;
            string flcomissaoporgrupo = "0";

            // Group commission stays "0" unless the parameter exists. Only the value "1" triggers
            // the count of group passengers for this sale, and that count is also passed to the
            // emissive commission.
            objparametro.addWhere("nmparametro", "flcomissaoporgrupo");
            objparametro.Carregar();
            if (objparametro.temregistro)
            {
                flcomissaoporgrupo = objparametro.getValorAsString("vlparametro");
                if (flcomissaoporgrupo == "1")
                {
                    // Cleared before reuse, as before every new lookup on the same object.
                    objparametro.AllClean();
                    qtpassageirosgrupo = Convert.ToInt32(objparametro.executaEscalar("select count(idpassageirogrupo) from PassageiroGrupo where PassageiroGrupo.idvenda = " + idVenda, false));
                }
            }

            // Tax start falls back to the emission date as text when the parameter is absent. It
            // is used only by the emissive provision.
            string inicioimposto = dtEmissao.ToString();
            objparametro.AllClean();
            objparametro.addWhere("nmparametro", "inicioimposto");
            objparametro.Carregar();
            if (objparametro.temregistro)
            {
                inicioimposto = objparametro.getValorAsString("vlparametro");
            }


            // The company row must exist and have a non-null `nProcessaPrejuizo`. Otherwise the
            // whole update aborts before any item is touched.
            objEmpresa.AllClean();
            objEmpresa.addWhere("idempresa", idEmpresa);
            objEmpresa.Carregar();
            if (objEmpresa.temregistro && !objEmpresa.getValor("nProcessaPrejuizo").Equals(DBNull.Value))
            {
                nProcessaPrejuizo = Convert.ToInt32(objEmpresa.getValor("nProcessaPrejuizo"));
            }
            else
            {
                throw new Exception("Não foi encontrato empresa cadastrada: no Processo de AtualizarTaxaCartao.");
            }

            // The instance flag can switch loss processing on when the company has it at 0, but it
            // cannot switch it off.
            if (this.nProcessaPrejuizo == 1)
            {
                nProcessaPrejuizo = 1;
            }

            // Receptive provision rate from the company row. It stays 0 when there is no row, and
            // it is passed to the receptive provision calculation.
            decimal nRecepTaxaAnterior = 0;
            if (objEmpresa.temregistro)
            {
                Decimal nTaxaProvisaoRecep = objEmpresa.getValorAsDecimal("nTaxaProvisaoRecep");
                if (!nTaxaProvisaoRecep.Equals(DBNull.Value))
                {
                    nRecepTaxaAnterior = objEmpresa.getValorAsDecimal("nTaxaProvisaoRecep");
                }
            }

            // Emissive provision rate from the company row, passed to the emissive provision
            // calculation.
            decimal nRecepEmissTaxaAnterior = 0;
            if (objEmpresa.temregistro)
            {
                Decimal nTaxaProvisaoEmiss = objEmpresa.getValorAsDecimal("nTaxaProvisaoEmiss");
                if (!nTaxaProvisaoEmiss.Equals(DBNull.Value))
                {
                    nRecepEmissTaxaAnterior = objEmpresa.getValorAsDecimal("nTaxaProvisaoEmiss");
                }
            }

            // Rate applied to all sales, 0 when the parameter is missing. It is used only in the
            // receptive provision.
            decimal nTaxaProvisaoRecepTodas = 0;
            objparametro.AllClean();
            objparametro.addWhere("nmparametro", "nTaxaProvisaoRecepTodas");
            objparametro.Carregar();
            if (objparametro.temregistro)
            {
                nTaxaProvisaoRecepTodas = objparametro.getValorAsDecimal("vlparametro");
            }

            // All items of the sale are loaded once, and this table drives both passes.
            objItens.addWhere("IDVENDA", this.idVenda);
            DataTable tabela1 = objItens.getTodosRegistros(false);

            // Example: item A with tariff 100 and quantity 2 adds 200. Item B with an empty tariff
            // and total 50 adds 0 and then 50. NPAX ends at 250. Refund items add nothing.
            foreach (DataRow linha1 in tabela1.Rows)
            {
                if (!(linha1["TIPOVENDA"].ToString() == ("REEMBOLSO")))
                {
                    NPAX += Convert.ToDecimal(linha1["NTARIFA"].ToString() == "" ? 0 : linha1["NTARIFA"]) * Convert.ToDecimal(linha1["NQUANTIDADE"]);

                    if (Convert.ToDecimal(linha1["NTARIFA"].ToString() == "" ? 0 : linha1["NTARIFA"]) == 0)
                    {
                        NPAX += Convert.ToDecimal(linha1["NTOTALITEM"].ToString());
                    }
                }
            }
            decimal percTaxaCCEmpresa = 0;
            decimal percTaxaAntecCCEmpresa = 0;
            // With card total 5 and NPAX 250 the rate is 0.02, so item A pays 100 × 0.02 = 2.00
            // per unit. Six decimals are kept for precision. When NPAX is 0 both rates stay 0,
            // there is no division by zero, and every item's fees become 0.
            if (NPAX != 0)
            {
                percTaxaCCEmpresa = Math.Round(this.nTotalTaxasCCEmpresa / NPAX, 6); //redondando para 2 causava erro
                percTaxaAntecCCEmpresa = Math.Round(this.nTotalAntecCCEmpresa / NPAX, 6);
            }

            // Declared outside the loop and reassigned for each item. It is read only by the
            // emissive profit formula.
            decimal NCOMISSAONORMALREPASSEMO = 0;

            //--> CALCULA TAXAS CARTÃO VIRTUAL
            foreach (DataRow linha in tabela1.Rows)
            {
                if (!(linha["TIPOVENDA"].ToString() == ("REEMBOLSO")))
                {
                    // New objects per item, so no filters or fields carry over from the previous
                    // item.
                    cVendaItensEmissivo objItensEmissivo = new cVendaItensEmissivo(trasacao);
                    cVendaPax objVendaPax = new cVendaPax(trasacao);
                    cServicos objservico = new cServicos(trasacao);
                    int idservico = Convert.ToInt32(linha["IdServico"]);
                    objservico.AllClean();
                    objservico.addWhere("idservico", idservico);
                    objservico.Carregar();

                    // The item is reloaded by sale and sequence so that its properties hold the
                    // stored values the formulas below start from.
                    objItensEmissivo.addWhere("IDVENDA", this.idVenda);
                    objItensEmissivo.addWhere("IDSEQITENS", Convert.ToInt32(linha["IDSEQITENS"]));
                    objItensEmissivo.CarregarObj();
                    objItensEmissivo.camposClean();

                    cMoeda objmoedaorigemitem = objItensEmissivo.getMoedaItem();

                    // Pass-through commission reduced by the CCCF fee only when it is nonzero: 30
                    // − 2 = 28, while 0 stays 0. Only the emissive profit uses the reduced value.
                    NCOMISSAONORMALREPASSEMO = objItensEmissivo.NCOMISSAONORMALREPASSEMO;
                    NCOMISSAONORMALREPASSEMO = NCOMISSAONORMALREPASSEMO != 0 ? NCOMISSAONORMALREPASSEMO - objItensEmissivo.NTAXACCCFMO : NCOMISSAONORMALREPASSEMO;

                    // The accounting row for the item's unit supplies the
                    // advance-on-invoiced-sales rate, 0 if there is no row. It feeds only the
                    // receptive provision.
                    objfat.AllClean();
                    objfat.addWhere("IdUnidade", linha["IDUNIDADE"].ToString());
                    objfat.Carregar();
                    decimal nrecep_antecvendasfaturada = 0;
                    if (objfat.temregistro)
                    {
                        nrecep_antecvendasfaturada = objfat.getValorAsDecimal("nAntecVendasFaturadas");
                    }

                    // Zero-tariff items use total ÷ quantity as the per-unit base, e.g. 90 ÷ 3 =
                    // 30 × 0.02 = 0.60. The quantity check avoids division by zero. A zero-tariff
                    // item with quantity 0 falls to the else branch with tariff 0, so its fees are
                    // 0.
                    if (Convert.ToDecimal(linha["NTARIFA"].ToString() == "" ? 0 : linha["NTARIFA"]) == 0 && objItensEmissivo.NQUANTIDADE > 0)
                    {
                        objItensEmissivo.NTAXACCEMPRESA = Math.Round((objItensEmissivo.NTOTALITEM / objItensEmissivo.NQUANTIDADE) * percTaxaCCEmpresa, 2);
                        objItensEmissivo.NTAXAANTECCCEMPRESA = Math.Round((objItensEmissivo.NTOTALITEM / objItensEmissivo.NQUANTIDADE) * percTaxaAntecCCEmpresa, 2);
                    }
                    else
                    {
                        objItensEmissivo.NTAXACCEMPRESA = Math.Round(objItensEmissivo.NTARIFA * percTaxaCCEmpresa, 2);
                        objItensEmissivo.NTAXAANTECCCEMPRESA = Math.Round(objItensEmissivo.NTARIFA * percTaxaAntecCCEmpresa, 2);
                    }

                    // Item-currency fees start equal to local fees. The emissive branch may
                    // replace them with converted values.
                    objItensEmissivo.NTAXACCEMPRESAMO = objItensEmissivo.NTAXACCEMPRESA;
                    objItensEmissivo.NTAXAANTECCCEMPRESAMO = objItensEmissivo.NTAXAANTECCCEMPRESA;
                    string dtlancto = "";
                    // Receptive branch: the posting date is the presentation date, and the
                    // provision comes from the receptive rates.
                    if (nSistema == 1)
                    {
                        dtlancto = objItensEmissivo.DATAAPRESENTACAO.ToString("yyyy-MM-dd");
                        objItensEmissivo.NTAXAPROVISAO = objItensEmissivo.calcularReservaProvisaoReceptivo(objItensEmissivo.NIMPORTADORVENDA, objItensEmissivo.NTOTALITEM, objItensEmissivo.DDATARESERVA, nRecepTaxaAnterior, nrecep_antecvendasfaturada, linha["TIPOVENDA"].ToString(), nTaxaProvisaoRecepTodas);
                        objItensEmissivo.NTAXAPROVISAOMO = objItensEmissivo.NTAXAPROVISAO;

                        //Defende de multiplicar por zero, comitado
                        if (objItensEmissivo.NCAMBIOCLIENTE == 0)
                            objItensEmissivo.NCAMBIOCLIENTE = 1;

                        // Total profit for the item. Per-unit commissions and fees are multiplied
                        // by quantity, and the guide, parking, provision, rescue and stop amounts
                        // are subtracted once. It uses the commission values as loaded, because
                        // the recomputation comes further down. Example: company 20, pass-through
                        // 5, promoter 2, fees 1, quantity 2, guide 3: (20 − 5 − 2 − 1) × 2 − 3 =
                        // 21.
                        objItensEmissivo.NLUCROVENDA = (objItensEmissivo.NCOMISSAOEMPRESA * objItensEmissivo.NQUANTIDADE) -
                                                       (objItensEmissivo.NCOMISSAOREPASSE * objItensEmissivo.NQUANTIDADE) -
                                                       (objItensEmissivo.NCOMISSAOPROMOTOR * objItensEmissivo.NQUANTIDADE) -
                                                       ((objItensEmissivo.NTAXAANTECCCEMPRESA + objItensEmissivo.NTAXACCEMPRESA) * objItensEmissivo.NQUANTIDADE) -
                                                       objItensEmissivo.VLGUIA -
                                                       objItensEmissivo.VLESTACIONAMENTO -
                                                       objItensEmissivo.NTAXAPROVISAO -
                                                       objItensEmissivo.VLRESGATE -
                                                       objItensEmissivo.VLPARADA;

                        // Item-currency profit divides by the client exchange rate, which was
                        // forced to at least 1 just above.
                        objItensEmissivo.NLUCROVENDAMO = objItensEmissivo.NLUCROVENDA / objItensEmissivo.NCAMBIOCLIENTE;

                        // Quantity and nights are forced to 1 so that the divisions below and the
                        // nights multiplication in the tariff base work. These forced values are
                        // also saved.
                        if (objItensEmissivo.NQUANTIDADE == 0)
                            objItensEmissivo.NQUANTIDADE = 1;

                        if (objItensEmissivo.NNOITES == 0)
                            objItensEmissivo.NNOITES = 1;
                        // Passenger count is the sum of the category counts. When it is 0, profit
                        // stays a total instead of a per-unit value.
                        objItensEmissivo.NPAX = objItensEmissivo.NADT + objItensEmissivo.NCHD + objItensEmissivo.NCOLO + objItensEmissivo.NMIDADE + objItensEmissivo.FREE + objItensEmissivo.RED;

                        // Per-unit tariff is the total minus per-unit taxes times quantity,
                        // divided by quantity. Example: total 300, taxes 10, quantity 2 gives (300
                        // − 20) ÷ 2 = 140.
                        objItensEmissivo.NTARIFA = (objItensEmissivo.NTOTALITEM - ((objItensEmissivo.NTAXADU + objItensEmissivo.NTAXAEMBARQUE + objItensEmissivo.NSEGUROS + objItensEmissivo.NOUTRASTAXAS) * objItensEmissivo.NQUANTIDADE)) / objItensEmissivo.NQUANTIDADE;
                        objItensEmissivo.NTARIFAMO = (objItensEmissivo.NTOTALITEMMO - ((objItensEmissivo.NTAXADUMO + objItensEmissivo.NTAXAEMBARQUEMO + objItensEmissivo.NSEGUROSMO + objItensEmissivo.NOUTRASTAXASMO) * objItensEmissivo.NQUANTIDADE)) / objItensEmissivo.NQUANTIDADE;

                        // Amount paid through other means is the item total minus what was paid
                        // directly.
                        objItensEmissivo.NPAGOOUTROS = objItensEmissivo.NTOTALITEM - objItensEmissivo.NPAGODIRETO;
                        objItensEmissivo.NPAGOOUTROSMO = objItensEmissivo.NTOTALITEMMO - objItensEmissivo.NPAGODIRETOMO;

                        // For categories A and H the direct payment is added back to the net
                        // before taxes are removed.
                        if (objservico.getValorAsString("dsCateg") == "A" || objservico.getValorAsString("dsCateg") == "H")
                        {
                            objItensEmissivo.NTARIFANET = (objItensEmissivo.NTOTALNET + objItensEmissivo.NPAGODIRETO - ((objItensEmissivo.NTAXADU + objItensEmissivo.NTAXAEMBARQUE + objItensEmissivo.NSEGUROS + objItensEmissivo.NOUTRASTAXAS) * objItensEmissivo.NQUANTIDADE)) / objItensEmissivo.NQUANTIDADE;
                            objItensEmissivo.NTARIFANETMO = (objItensEmissivo.NTOTALNETMO + objItensEmissivo.NPAGODIRETOMO - ((objItensEmissivo.NTAXADUMO + objItensEmissivo.NTAXAEMBARQUEMO + objItensEmissivo.NSEGUROSMO + objItensEmissivo.NOUTRASTAXASMO) * objItensEmissivo.NQUANTIDADE)) / objItensEmissivo.NQUANTIDADE;
                        }
                        else
                        {
                            objItensEmissivo.NTARIFANET = (objItensEmissivo.NTOTALNET - ((objItensEmissivo.NTAXADU + objItensEmissivo.NTAXAEMBARQUE + objItensEmissivo.NSEGUROS + objItensEmissivo.NOUTRASTAXAS) * objItensEmissivo.NQUANTIDADE)) / objItensEmissivo.NQUANTIDADE;
                            objItensEmissivo.NTARIFANETMO = (objItensEmissivo.NTOTALNETMO - ((objItensEmissivo.NTAXADUMO + objItensEmissivo.NTAXAEMBARQUEMO + objItensEmissivo.NSEGUROSMO + objItensEmissivo.NOUTRASTAXASMO) * objItensEmissivo.NQUANTIDADE)) / objItensEmissivo.NQUANTIDADE;
                        }



                        if (objservico.getValorAsString("dsCateg") == "A" || objservico.getValorAsString("dsCateg") == "H")
                        {
                            objItensEmissivo.NTARIFANET = (objItensEmissivo.NTOTALNET + objItensEmissivo.NPAGODIRETO - ((objItensEmissivo.NTAXADU + objItensEmissivo.NTAXAEMBARQUE + objItensEmissivo.NSEGUROS + objItensEmissivo.NOUTRASTAXAS) * objItensEmissivo.NQUANTIDADE)) / objItensEmissivo.NQUANTIDADE;
                            objItensEmissivo.NTARIFANETMO = (objItensEmissivo.NTOTALNETMO + objItensEmissivo.NPAGODIRETOMO - ((objItensEmissivo.NTAXADUMO + objItensEmissivo.NTAXAEMBARQUEMO + objItensEmissivo.NSEGUROSMO + objItensEmissivo.NOUTRASTAXASMO) * objItensEmissivo.NQUANTIDADE)) / objItensEmissivo.NQUANTIDADE;
                        }
                        else
                        {
                            objItensEmissivo.NTARIFANET = (objItensEmissivo.NTOTALNET - ((objItensEmissivo.NTAXADU + objItensEmissivo.NTAXAEMBARQUE + objItensEmissivo.NSEGUROS + objItensEmissivo.NOUTRASTAXAS) * objItensEmissivo.NQUANTIDADE)) / objItensEmissivo.NQUANTIDADE;
                            objItensEmissivo.NTARIFANETMO = (objItensEmissivo.NTOTALNETMO - ((objItensEmissivo.NTAXADUMO + objItensEmissivo.NTAXAEMBARQUEMO + objItensEmissivo.NSEGUROSMO + objItensEmissivo.NOUTRASTAXASMO) * objItensEmissivo.NQUANTIDADE)) / objItensEmissivo.NQUANTIDADE;
                        }

                        // Category A builds company commission from normal plus over minus the
                        // CCCF fee. Other categories derive normal commission per unit from total
                        // − net, e.g. (300 − 240) ÷ 2 = 30, then convert it by the client exchange
                        // rate.
                        if (objservico.getValorAsString("dsCateg") == "A")
                        {

                            objItensEmissivo.NCOMISSAOEMPRESAMO = objItensEmissivo.NCOMISSAONORMALMO + objItensEmissivo.NCOMISSAOOVERMO - objItensEmissivo.NTAXACCCFMO;
                            objItensEmissivo.NCOMISSAOEMPRESA = objItensEmissivo.NCOMISSAONORMAL + objItensEmissivo.NCOMISSAOOVER - objItensEmissivo.NTAXACCCF;
                        }
                        else
                        {
                            objItensEmissivo.NCOMISSAONORMAL = Math.Round((objItensEmissivo.NTOTALITEM - objItensEmissivo.NTOTALNET) / objItensEmissivo.NQUANTIDADE, 2);
                            objItensEmissivo.NCOMISSAONORMALMO = objItensEmissivo.NCOMISSAONORMAL / objItensEmissivo.NCAMBIOCLIENTE;
                            objItensEmissivo.NCOMISSAOEMPRESAMO = objItensEmissivo.NCOMISSAONORMALMO;
                            objItensEmissivo.NCOMISSAOEMPRESA = objItensEmissivo.NCOMISSAONORMAL;
                        }

                        // Profit becomes per unit only when there are passengers, using the
                        // quantity forced to at least 1 above.
                        if (objItensEmissivo.NPAX > 0)
                        {
                            objItensEmissivo.NLUCROVENDA = objItensEmissivo.NLUCROVENDA / objItensEmissivo.NQUANTIDADE;
                            objItensEmissivo.NLUCROVENDAMO = objItensEmissivo.NLUCROVENDAMO / objItensEmissivo.NQUANTIDADE;
                        }
                    }
                    else //--> EMISSIVO
                    {
                        // Emissive branch: the posting date is the item emission date. The net
                        // total (tariff − discount) × quantity, e.g. (140 − 10) × 2 = 260, is the
                        // provision base.
                        dtlancto = objItensEmissivo.DDATAEMISSAOITEM.ToString("yyyy-MM-dd");

                        decimal NTotalLiquido = (objItensEmissivo.NTARIFA - objItensEmissivo.NVALORDESCONTO) * objItensEmissivo.NQUANTIDADE;

                        /////--> calcula provisao
                        objItensEmissivo.NTAXAPROVISAO = 0;
                        objItensEmissivo.NTAXAPROVISAOMO = 0;

                        //Defende de multiplicar por zero, comitado
                        if (objItensEmissivo.NCAMBIOFORNECEDOR == 0)
                            objItensEmissivo.NCAMBIOFORNECEDOR = 1;

                        // For a foreign currency (IDMOEDA > 1) with NFORMALANCAMENTO 0, the
                        // item-currency fees come from the local ones by inverse exchange. The
                        // provision is converted while it is still 0.
                        if (objItensEmissivo.IDMOEDA > 1 && objItensEmissivo.NFORMALANCAMENTO == 0)
                        {
                            objItensEmissivo.NTAXACCEMPRESAMO = objmoedaorigemitem.calcularCambioInverso(objItensEmissivo.NTAXACCEMPRESA, objItensEmissivo.NCAMBIOFORNECEDOR);
                            objItensEmissivo.NTAXAANTECCCEMPRESAMO = objmoedaorigemitem.calcularCambioInverso(objItensEmissivo.NTAXAANTECCCEMPRESA, objItensEmissivo.NCAMBIOFORNECEDOR);
                            objItensEmissivo.NTAXAPROVISAOMO = objmoedaorigemitem.calcularCambioInverso(objItensEmissivo.NTAXAPROVISAO, objItensEmissivo.NCAMBIOFORNECEDOR);
                        }

                        // Item-currency profit. The per-unit company commission minus the reduced
                        // pass-through, over, promoter, discount, card fees and credits is
                        // multiplied by quantity. Then the extra profit and exchange difference
                        // are added, and guide and parking are subtracted.
                        objItensEmissivo.NLUCROVENDAMO = ((objItensEmissivo.NCOMISSAOEMPRESAMO -
                                                   (NCOMISSAONORMALREPASSEMO +
                                                    objItensEmissivo.NCOMISSAOOVERREPASSEMO +
                                                    objItensEmissivo.NCOMISSAOPROMOTORMO +
                                                    objItensEmissivo.NVALORDESCONTOMO +
                                                    objItensEmissivo.NTAXACCEMPRESAMO +
                                                    objItensEmissivo.NTAXAANTECCCEMPRESAMO +
                                                    objItensEmissivo.NTAXACREDITOSMO)) * objItensEmissivo.NQUANTIDADE)
                                                    + objItensEmissivo.NADICLUCROMO
                                                    + objItensEmissivo.NDIFERENCACAMBIOMO
                                                    - objItensEmissivo.VLGUIAMO
                                                    - objItensEmissivo.VLESTACIONAMENTOMO
                                                    + objItensEmissivo.NADICEXTRASLUCROMO;

                        // Provision is computed and deducted only from positive profit, so a loss
                        // is never deepened by it.
                        if (objItensEmissivo.NLUCROVENDAMO > 0)
                        {
                            objItensEmissivo.NTAXAPROVISAO = objItensEmissivo.calcularReservaProvisaoEmissivo(NTotalLiquido, nRecepEmissTaxaAnterior, dtEmissao, inicioimposto);
                            objItensEmissivo.NTAXAPROVISAOMO = objItensEmissivo.NTAXAPROVISAO;
                            objItensEmissivo.NLUCROVENDAMO = objItensEmissivo.NLUCROVENDAMO - objItensEmissivo.NTAXAPROVISAOMO;
                        }
                        // Local profit is copied from the item-currency value, then both are made
                        // per unit. The quantity guard comes before the division.
                        objItensEmissivo.NLUCROVENDA = objItensEmissivo.NLUCROVENDAMO;
                        if (objItensEmissivo.NQUANTIDADE == 0)
                            objItensEmissivo.NQUANTIDADE = 1;
                        objItensEmissivo.NLUCROVENDA = objItensEmissivo.NLUCROVENDA / objItensEmissivo.NQUANTIDADE;
                        objItensEmissivo.NLUCROVENDAMO = objItensEmissivo.NLUCROVENDAMO / objItensEmissivo.NQUANTIDADE;

                        // For a foreign currency, local profit is converted back from the
                        // item-currency value by the supplier exchange rate, which is at least 1.
                        if (objItensEmissivo.IDMOEDA > 1 && objItensEmissivo.NFORMALANCAMENTO == 0)
                            objItensEmissivo.NLUCROVENDA = objmoedaorigemitem.calcularCambio(objItensEmissivo.NLUCROVENDAMO, objItensEmissivo.NCAMBIOFORNECEDOR);
                    }
                    // Rejects negative profit using the instance emission date, not `dtEmissao`,
                    // only on or after the cutoff in the condition and only when loss processing
                    // is off. Items already updated in this loop stay written within the
                    // transaction.
                    if (objItensEmissivo.NLUCROVENDAMO < 0 && dDataEmissao >= Convert.ToDateTime("2016-12-01") && nProcessaPrejuizo.Equals(0))
                    {
                        throw new Exception("#Item  [" + objItensEmissivo.IDSEQITENS + "] com valor do lucro negativo: " + objItensEmissivo.NLUCROVENDAMO);
                    }
                    // Emissive items with IDFATCOMISSAO 0 get commission recomputed from per-unit
                    // profit. All other items keep their stored commission.
                    if (nSistema != 1 && (objItensEmissivo.IDFATCOMISSAO == 0))
                    {
                        cPerEmissorDife cperemcalc = new cPerEmissorDife();
                        cPerEmissorDife.DadosComissaoEmissor calculocomissao = cperemcalc.CalcularComissaoEmissivo(idEmissor.ToString(), objItensEmissivo.NLUCROVENDAMO, objItensEmissivo.IDSERVICO,
                            objItensEmissivo.IDFORNECEDOR, idPacote, flcomissaoporgrupo, nValorComissao, nTipoValorComissao, qtpassageirosgrupo, objItensEmissivo.NQUANTIDADE);

                        // Local and item-currency commission start equal. The local value is
                        // reconverted by the supplier exchange rate for foreign currency.
                        objItensEmissivo.NPEREMISSOR = calculocomissao.percentual;
                        objItensEmissivo.NCOMISSAOEMISSOR = calculocomissao.comissao;
                        objItensEmissivo.NCOMISSAOEMISSORMO = calculocomissao.comissao;

                        if (objItensEmissivo.IDMOEDA > 1 && objItensEmissivo.NFORMALANCAMENTO == 0)
                            objItensEmissivo.NCOMISSAOEMISSOR = objmoedaorigemitem.calcularCambio(objItensEmissivo.NCOMISSAOEMISSORMO, objItensEmissivo.NCAMBIOFORNECEDOR);
                    }

                    // Receptive items for which GetPagamentoEmissor returns 0 get a tariff-based
                    // commission.
                    if (nSistema == 1 && new cContas(objItensEmissivo.trasacao).GetPagamentoEmissor(objItensEmissivo.IDVENDA, objItensEmissivo.IDSEQITENS) == 0)
                    {
                        // Base net tariff is the sum of each category's base net times its count,
                        // times nights. Example: adult 50 × 2 plus child 30 × 1 gives 130, × 3
                        // nights = 390.
                        decimal dvlrBtgBase = objItensEmissivo.NTARIFANETADTBASE * objItensEmissivo.NADT;
                        dvlrBtgBase += objItensEmissivo.NTARIFANETCHDBASE * objItensEmissivo.NCHD;
                        dvlrBtgBase += objItensEmissivo.NTARIFANETCOLOBASE * objItensEmissivo.NCOLO;
                        dvlrBtgBase += objItensEmissivo.NTARIFANETMIBASE * objItensEmissivo.NMIDADE;
                        dvlrBtgBase += objItensEmissivo.NTARIFANETREDBASE * objItensEmissivo.RED;
                        dvlrBtgBase = dvlrBtgBase * objItensEmissivo.NNOITES;

                        cPerEmissorDife cperemcalc = new cPerEmissorDife();
                        cPerEmissorDife.DadosComissaoEmissor calculocomissao = cperemcalc.Calculacomissaotarifario(objItensEmissivo.IDTARIFASERVICO.ToString(), objItensEmissivo.IDCATEGORIACOMISSAO.ToString(), objItensEmissivo.NTOTALITEM, dvlrBtgBase, objItensEmissivo.NCAMBIOFORNECEDOR, objItensEmissivo.IDSERVICO.ToString(), objItensEmissivo.DDATARESERVA.ToString("yyyy-MM-dd"), objItensEmissivo.TIPOVENDA, objItensEmissivo.idEmissorItem);
                        decimal NPERMKP = calculocomissao.npermkp;
                        decimal NPEREMISSOR = calculocomissao.percentual;
                        // Commission is made per unit. Quantity was forced to at least 1 on this
                        // branch, so the division is defined.
                        decimal NCOMISSAOEMISSOR = Math.Round(calculocomissao.comissao / objItensEmissivo.NQUANTIDADE, 2);
                        decimal NCOMISSAOEMISSORMO = Math.Round(calculocomissao.comissaomo / objItensEmissivo.NQUANTIDADE, 2);

                        objItensEmissivo.NPEREMISSOR = NPEREMISSOR;
                        objItensEmissivo.NCOMISSAOEMISSOR = NCOMISSAOEMISSOR;
                        objItensEmissivo.NCOMISSAOEMISSORMO = NCOMISSAOEMISSORMO;
                        objItensEmissivo.NMARKUP = NPERMKP;
                    }

                    // An empty or default check-in date (text containing "01/01/0001" in the
                    // current culture's format) takes the check-out date.
                    if (objItensEmissivo.DDATAIN.ToString() == "" || objItensEmissivo.DDATAIN.ToString().Contains("01/01/0001"))
                    {
                        if (objItensEmissivo.DDATAOUT.ToString() != "")
                        {
                            objItensEmissivo.DDATAIN = objItensEmissivo.DDATAOUT;
                        }
                    }

                    // When both dates are still missing, both take the item emission date.
                    if (objItensEmissivo.DDATAIN.ToString() == "" || objItensEmissivo.DDATAIN.ToString().Contains("01/01/0001"))
                    {
                        if (objItensEmissivo.DDATAOUT.ToString() == "" || objItensEmissivo.DDATAOUT.ToString().Contains("01/01/0001"))
                        {
                            if (objItensEmissivo.DDATAEMISSAOITEM.ToString() != "")
                            {
                                objItensEmissivo.DDATAIN = objItensEmissivo.DDATAEMISSAOITEM;
                                objItensEmissivo.DDATAOUT = objItensEmissivo.DDATAEMISSAOITEM;
                            }
                        }
                    }

                    // A missing check-out then copies check-in, so the due date calculation always
                    // gets a pair.
                    if (objItensEmissivo.DDATAOUT.ToString() == "" || objItensEmissivo.DDATAOUT.ToString().Contains("01/01/0001"))
                    {
                        objItensEmissivo.DDATAOUT = objItensEmissivo.DDATAIN;
                    }

                    // Supplier due date comes from the item emission date, supplier, in/out dates
                    // and the posting date chosen by branch. The remaining arguments are zero.
                    DateTime vencimento = calculaDataVencimento(objItensEmissivo.trasacao, 1, objItensEmissivo.DDATAEMISSAOITEM
                     , objItensEmissivo.IDFORNECEDOR, 0, objItensEmissivo.DDATAIN.ToString(), objItensEmissivo.DDATAOUT.ToString()
                     , 0, 0, 0, 0, 0, 0, 0, 0, 0, dtlancto);


                    objItensEmissivo.DVENCIMENTOFORNECEDOR = vencimento;

                    // Only pax rows with supplier status 0 get the new due date, so other rows
                    // keep theirs.
                    objVendaPax.AllClean();
                    objVendaPax.addWhere("IDITEM", objItensEmissivo.IDITEM);
                    objVendaPax.addWhere("nStatusFornecedor", 0);
                    objVendaPax.addCampo("dDataVencimento", objItensEmissivo.DVENCIMENTOFORNECEDOR, true);
                    objVendaPax.Update(idUsuarioSession);

                    // The hotel locator fills only pax rows whose initial ticket/locator is null
                    // and never overwrites an existing one.
                    if (objItensEmissivo.DSLOCALIZADORHOTEL != "")
                    {
                        objVendaPax.AllClean();
                        objVendaPax.addWhere("IDITEM", objItensEmissivo.IDITEM);
                        objVendaPax.addWhere("dsBilheteLocInicial", null);
                        objVendaPax.addCampo("dsBilheteLocInicial", objItensEmissivo.DSLOCALIZADORHOTEL, true);
                        objVendaPax.Update(idUsuarioSession);
                    }

                    // The pass-through commission is saved as loaded; the reduced value is used
                    // only for profit.
                    objItensEmissivo.addCampo("NCOMISSAONORMALREPASSEMO", objItensEmissivo.NCOMISSAONORMALREPASSEMO, true);
                    // Fields are queued here and written together by the single Update below.
                    objItensEmissivo.addCampo("NTAXACCEMPRESA", objItensEmissivo.NTAXACCEMPRESA, true);
                    objItensEmissivo.addCampo("NTAXAANTECCCEMPRESA", objItensEmissivo.NTAXAANTECCCEMPRESA, true);
                    objItensEmissivo.addCampo("NTAXAPROVISAO", objItensEmissivo.NTAXAPROVISAO, true);
                    objItensEmissivo.addCampo("NTAXAPROVISAOMO", objItensEmissivo.NTAXAPROVISAOMO, true);

                    objItensEmissivo.addCampo("NCAMBIOCLIENTE", objItensEmissivo.NCAMBIOCLIENTE, true);
                    objItensEmissivo.addCampo("NCAMBIOFORNECEDOR", objItensEmissivo.NCAMBIOFORNECEDOR, true);
                    objItensEmissivo.addCampo("NLUCROVENDA", objItensEmissivo.NLUCROVENDA, true);
                    objItensEmissivo.addCampo("NLUCROVENDAMO", objItensEmissivo.NLUCROVENDAMO, true);
                    objItensEmissivo.addCampo("NQUANTIDADE", objItensEmissivo.NQUANTIDADE, true);
                    objItensEmissivo.addCampo("NNOITES", objItensEmissivo.NNOITES, true);
                    objItensEmissivo.addCampo("NPAX", objItensEmissivo.NPAX, true);
                    objItensEmissivo.addCampo("NTARIFA", objItensEmissivo.NTARIFA, true);

                    objItensEmissivo.addCampo("NTARIFAMO", objItensEmissivo.NTARIFAMO, true);
                    objItensEmissivo.addCampo("NPAGOOUTROS", objItensEmissivo.NPAGOOUTROS, true);
                    objItensEmissivo.addCampo("NPAGOOUTROSMO", objItensEmissivo.NPAGOOUTROSMO, true);

                    objItensEmissivo.addCampo("NTARIFANET", objItensEmissivo.NTARIFANET, true);
                    objItensEmissivo.addCampo("NTARIFANETMO", objItensEmissivo.NTARIFANETMO, true);

                    objItensEmissivo.addCampo("NCOMISSAOEMPRESAMO", objItensEmissivo.NCOMISSAOEMPRESAMO, true);
                    objItensEmissivo.addCampo("NCOMISSAOEMPRESA", objItensEmissivo.NCOMISSAOEMPRESA, true);
                    objItensEmissivo.addCampo("NCOMISSAONORMAL", objItensEmissivo.NCOMISSAONORMAL, true);
                    objItensEmissivo.addCampo("NCOMISSAONORMALMO", objItensEmissivo.NCOMISSAONORMALMO, true);
                    objItensEmissivo.addCampo("NLUCROVENDAMO", objItensEmissivo.NLUCROVENDAMO, true);
                    objItensEmissivo.addCampo("NTAXACCEMPRESAMO", objItensEmissivo.NTAXACCEMPRESAMO, true);
                    objItensEmissivo.addCampo("NTAXAANTECCCEMPRESAMO", objItensEmissivo.NTAXAANTECCCEMPRESAMO, true);

                    objItensEmissivo.addCampo("NPEREMISSOR", objItensEmissivo.NPEREMISSOR, true);
                    objItensEmissivo.addCampo("NCOMISSAOEMISSOR", objItensEmissivo.NCOMISSAOEMISSOR, true);
                    objItensEmissivo.addCampo("NCOMISSAOEMISSORMO", objItensEmissivo.NCOMISSAOEMISSORMO, true);
                    objItensEmissivo.addCampo("NMARKUP", objItensEmissivo.NMARKUP, true);

                    objItensEmissivo.addCampo("DDATAIN", objItensEmissivo.DDATAIN, true);
                    objItensEmissivo.addCampo("DDATAOUT", objItensEmissivo.DDATAOUT, true);
                    objItensEmissivo.addCampo("DVENCIMENTOFORNECEDOR", objItensEmissivo.DVENCIMENTOFORNECEDOR, true);

                    // Only `nSistema` 0 marks the item valid. Other emissive values leave flValido
                    // untouched.
                    if(nSistema == 0)
                        objItensEmissivo.addCampo("flValido", 1, true);

                    // Trace text plus today's date records which routine last saved the item.
                    objItensEmissivo.addCampo("ondegravouitem", "cvendasemissivo-2192-vefificado" + DateTime.Now.ToString("yyyy-MM-dd"), true);
                    objItensEmissivo.Update(idUsuarioSession);
                    // Reset after the write. The object is rebuilt on the next iteration anyway.
                    objItensEmissivo.AllClean();
                }

            }
        }
    }

}
