/*
 * Recomputes the card fees, provisions, profit and issuer commission of every item in the current
 * sale, and also regenerates accounting entries, deletes a sale's PDF reports, and runs lookups
 * for events, room lists, transfers and invoice numbers. The large recalculation reads company,
 * unit and general parameters first, then walks the sale's items twice: once to total their
 * tariffs and once to spread the company card totals over each item and persist it. All database
 * work goes through the shared trasacao object, so the item updates, passenger updates and
 * parameter reads run on the same connection context. String inputs that are spliced into SQL pass
 * through escaparAspasSql.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using System.IO;
using System.Net.NetworkInformation;
using System.Data.SqlClient;
using System.Linq.Expressions;

namespace Seguranca
{
    public partial class cVendasEmissivo : cGeradorSql
    {
        /// <summary>
        /// Recalculates and saves each item of this.idVenda: card and advance fees are prorated by
        /// tariff, then nSistema picks the profit formula. A value of 1 takes the branch that uses
        /// calcularReservaProvisaoReceptivo; any other value takes the
        /// calcularReservaProvisaoEmissivo branch. Afterwards the issuer commission, in/out dates
        /// and supplier due date are set, and the due date is also pushed to VendaPax. Class fields
        /// such as idVenda, idEmpresa, nTotalTaxasCCEmpresa and nTotalAntecCCEmpresa must already
        /// be set.
        /// </summary>
        void atualizarTaxaCartaoeEmissor_BACKUP(int idUsuarioSession, int nSistema, int idEmissor, int idPacote, string dsOpcaoPacote, DateTime dtEmissao)
        {
            // Running sum of item tariffs times quantity, used as the denominator of the proration
            // factors.
            decimal decVlTtotalItens = 0;
            int nProcessaPrejuizo = 0;
            cVendaItensEmissivo obj_VendaItensEmissivo = new cVendaItensEmissivo(trasacao);
            cParametrosContabeis objCParametrosContabeis = new cParametrosContabeis(trasacao);
            cPacotes_ValorVenda objpvv = new cPacotes_ValorVenda(trasacao);

            cParametros objParametros = new cParametros(trasacao);
            // A second parameters object is kept apart from objCParametrosContabeis because this
            // one is reloaded per unit inside the loop, while the other keeps the company row.
            cParametrosContabeis ConParametrosContabeis = new cParametrosContabeis(trasacao);


            // Package price option supplies the commission value and its type, which are passed
            // unchanged to CalcularComissaoEmissivo for every item.
            objpvv.addWhere("idPacote", idPacote);
            objpvv.addWhere("dsOpcaoPacote", dsOpcaoPacote);
            objpvv.Carregar();


            decimal nValorComissao = objpvv.getValorAsDecimal("nValorComissao");
            decimal nTipoValorComissao = objpvv.getValorAsDecimal("nTipoValorComissao");

            int peraplicativo = 0;



            string flcomissaoporgrupo = "0";

            // When the flcomissaoporgrupo parameter is "1", the count of PassageiroGrupo rows for
            // this sale becomes peraplicativo; otherwise peraplicativo stays 0 and the flag stays
            // "0".
            objParametros.addWhere("nmparametro", "flcomissaoporgrupo");
            objParametros.Carregar();


            if (objParametros.temregistro)
            {

                flcomissaoporgrupo = objParametros.getValorAsString("vlparametro");

                if (flcomissaoporgrupo == "1")
                {

                    // AllClean clears the where list from the parameter lookup before the scalar
                    // query and the later parameter reads reuse this object.
                    objParametros.AllClean();

                    peraplicativo = Convert.ToInt32(objParametros.executaEscalar(string.Format("select isnull((select count(idpassageirogrupo) from PassageiroGrupo where PassageiroGrupo.idvenda = {0}),0)", this.idVenda), false));
                }

            }





            // The tax start date defaults to the emission date as text and is replaced by the
            // inicioimposto parameter when present; it is handed to
            // calcularReservaProvisaoEmissivo.
            string dataimposto = dtEmissao.ToString();
            objParametros.AllClean();

            objParametros.addWhere("nmparametro", "inicioimposto");
            objParametros.Carregar();
            if (objParametros.temregistro)
            {

                dataimposto = objParametros.getValorAsString("vlparametro");

            }

            // The company row is mandatory: a missing row or a null nProcessaPrejuizo aborts the
            // whole recalculation with an exception before any item is touched.
            objCParametrosContabeis.AllClean();
            objCParametrosContabeis.addWhere("idempresa", idEmpresa);
            objCParametrosContabeis.Carregar();
            if (objCParametrosContabeis.temregistro && !objCParametrosContabeis.getValor("nProcessaPrejuizo").Equals(DBNull.Value))
            {
                nProcessaPrejuizo = Convert.ToInt32(objCParametrosContabeis.getValor("nProcessaPrejuizo"));
            }
            else
            {
                throw new Exception("Não foi encontrato empresa cadastrada: no Processo de AtualizarTaxaCartao.");
            }


            // The instance flag can only switch loss processing on, never off; with 1 here the
            // negative-profit check further down is skipped.
            if (this.nProcessaPrejuizo == 1) nProcessaPrejuizo = 1;

            decimal decTaxaReserva = 0;

            if (objCParametrosContabeis.temregistro)
            {
                decimal teste = objCParametrosContabeis.getValorAsDecimal("nTaxaProvisaoRecep");

                if (!teste.Equals(DBNull.Value))
                {
                    decTaxaReserva = objCParametrosContabeis.getValorAsDecimal("nTaxaProvisaoRecep");

                }
            }

            decimal decTaxaReservaEmissivo = 0;

            if (objCParametrosContabeis.temregistro)
            {
                decimal intTaxaNomeEmpresa = objCParametrosContabeis.getValorAsDecimal("nTaxaProvisaoEmiss");
                if (!intTaxaNomeEmpresa.Equals(DBNull.Value))
                {
                    decTaxaReservaEmissivo = objCParametrosContabeis.getValorAsDecimal("nTaxaProvisaoEmiss");
                }
            }

            decimal nTaxaProvisaoRecepTodas = 0;

            // A general provision rate, passed to the provision calculation of the nSistema == 1
            // branch alongside the company's own rate.
            objParametros.AllClean();//carrega a taxa de provisao por parametro
            objParametros.addWhere("nmparametro", "nTaxaProvisaoRecepTodas");
            objParametros.Carregar();
            if (objParametros.temregistro)
            {
                nTaxaProvisaoRecepTodas = objParametros.getValorAsDecimal("vlparametro");
            }


            obj_VendaItensEmissivo.addWhere("IDVENDA", this.idVenda);
            DataTable dt_TodosItens = obj_VendaItensEmissivo.getTodosRegistros(false);

            /// Pegar o total de tarida dos itens para poder no laco FOR fazer a divisao da Taxa CCCF e CCCA para cada item
            foreach (DataRow dr_Item in dt_TodosItens.Rows)
            {
                decVlTtotalItens = decVlTtotalItens + (Convert.ToDecimal((dr_Item["NTARIFA"].ToString() == "") ? "0" : dr_Item["NTARIFA"]) * Convert.ToDecimal(dr_Item["NQUANTIDADE"]));
                if (Convert.ToDecimal((dr_Item["NTARIFA"].ToString() == "") ? "0" : dr_Item["NTARIFA"]) == 0)
                {
                    decVlTtotalItens = decVlTtotalItens + Convert.ToDecimal(dr_Item["NTOTALITEM"].ToString());
                }
            }

            decimal fator = 0;
            decimal fatorAnt = 0;
            // Factors are fee totals per unit of tariff, rounded to 6 places; with no tariff at
            // all both stay 0, so every item gets zero fees. Example: fees 30 over total 1000
            // gives 0.03.
            if (decVlTtotalItens != 0)
            {
                fator = Math.Round((nTotalTaxasCCEmpresa / decVlTtotalItens), 6);
                fatorAnt = Math.Round((nTotalAntecCCEmpresa / decVlTtotalItens), 6);
            }

            // Each item is reloaded as a full object so that its fields can be changed and saved
            // with UpdateObj; the DataTable row supplies only keys, the unit, the service and the
            // sale type.
            foreach (DataRow dr in dt_TodosItens.Rows)
            {
                cVendaItensEmissivo objItens = new cVendaItensEmissivo(trasacao);
                cVendaPax objVendaPax = new cVendaPax(trasacao);
                cServicos objServicos = new cServicos(trasacao);

                int idservico = Convert.ToInt32(dr["IdServico"]);

                objServicos.AllClean();
                objServicos.addWhere("idservico", idservico);
                objServicos.Carregar();

                objItens.addWhere("IDVENDA", this.idVenda);
                objItens.addWhere("IDSEQITENS", Convert.ToInt32(dr["IDSEQITENS"]));
                objItens.CarregarObj();
                objItens.camposClean();

                cMoeda objMoedaItem = objItens.getMoedaItem();

                decimal decNCOMISSAONORMALREPASSEMO = objItens.NCOMISSAONORMALREPASSEMO;
                // The repasse commission used in the emissivo profit is reduced by the item's CCCF
                // fee, but only when it is nonzero, so a zero commission never turns negative.
                decNCOMISSAONORMALREPASSEMO = (decNCOMISSAONORMALREPASSEMO != 0) ? (decNCOMISSAONORMALREPASSEMO - objItens.NTAXACCCFMO) : decNCOMISSAONORMALREPASSEMO;

                // Per-unit parameters: nAntecVendasFaturadas becomes the prepaid agency rate, and
                // it stays 0 when the unit has no row.
                ConParametrosContabeis.AllClean();
                ConParametrosContabeis.addWhere("IdUnidade", dr["IDUNIDADE"].ToString());
                ConParametrosContabeis.Carregar();
                decimal nTaxaPrepagoAgencia = 0;
                if (ConParametrosContabeis.temregistro)
                {
                    nTaxaPrepagoAgencia = ConParametrosContabeis.getValorAsDecimal("nAntecVendasFaturadas");

                }

                // Items without tariff spread the fee over their per-unit total; for example,
                // total 400, qty 2 and factor 0.03 give 6.00. Otherwise the tariff is used: 200 ×
                // 0.03 = 6.00.
                if ((Convert.ToDecimal(dr["NTARIFA"].ToString()) == 0) && (objItens.NQUANTIDADE > 0))
                {
                    objItens.NTAXACCEMPRESA = decimal.Round((objItens.NTOTALITEM / objItens.NQUANTIDADE) * fator, 2);
                    objItens.NTAXAANTECCCEMPRESA = decimal.Round((objItens.NTOTALITEM / objItens.NQUANTIDADE) * fatorAnt, 2);
                }
                else
                {

                    objItens.NTAXACCEMPRESA = decimal.Round(objItens.NTARIFA * fator, 2);
                    objItens.NTAXAANTECCCEMPRESA = decimal.Round(objItens.NTARIFA * fatorAnt, 2);
                }

                // The item-currency fee fields start equal to the local ones; the emissivo branch
                // converts them later for foreign-currency items.
                objItens.NTAXACCEMPRESAMO = objItens.NTAXACCEMPRESA;
                objItens.NTAXAANTECCCEMPRESAMO = objItens.NTAXAANTECCCEMPRESA;

                if (nSistema == 1)
                {
                    objItens.NTAXAPROVISAO = objItens.calcularReservaProvisaoReceptivo(objItens.NIMPORTADORVENDA, (decimal)objItens.NTOTALITEM, objItens.DDATARESERVA, (decimal)decTaxaReserva, (decimal)nTaxaPrepagoAgencia, dr["TIPOVENDA"].ToString(), nTaxaProvisaoRecepTodas);
                    objItens.NTAXAPROVISAOMO = objItens.NTAXAPROVISAO;
                    //13/06/2011
                    if (objItens.NCAMBIOCLIENTE == 0)
                    {
                        // Forcing a zero client exchange rate to 1 keeps the divisions by
                        // NCAMBIOCLIENTE below from failing.
                        objItens.NCAMBIOCLIENTE = 1;
                    }
                    // Profit is taken from commissions times quantity, minus fees, guide, parking,
                    // provision, rescue and stop costs. It uses the commission values as loaded,
                    // before they are recomputed below.
                    objItens.NLUCROVENDA = (objItens.NCOMISSAOEMPRESA * objItens.NQUANTIDADE) - (objItens.NCOMISSAOREPASSE * objItens.NQUANTIDADE) - (objItens.NCOMISSAOPROMOTOR * objItens.NQUANTIDADE) - (((objItens.NTAXAANTECCCEMPRESA + objItens.NTAXACCEMPRESA) * objItens.NQUANTIDADE)) - objItens.VLGUIA - objItens.VLESTACIONAMENTO - objItens.NTAXAPROVISAO - objItens.VLRESGATE - objItens.VLPARADA;//20150915 botão RL 

                    objItens.NLUCROVENDAMO = objItens.NLUCROVENDA / objItens.NCAMBIOCLIENTE;


                    // Quantity and nights are raised to 1 after the profit but before the per-unit
                    // divisions and the tarifário commission base, so a zero never divides or
                    // zeroes those results.
                    if (objItens.NQUANTIDADE == 0)
                    {
                        objItens.NQUANTIDADE = 1;
                    }

                    if (objItens.NNOITES == 0)
                    {
                        objItens.NNOITES = 1;
                    }
                    objItens.NPAX = objItens.NADT + objItens.NCHD + +objItens.NCOLO + objItens.NMIDADE + objItens.FREE + objItens.RED;

                    // Per-unit tariff is the total minus per-unit taxes times quantity, divided by
                    // quantity. Example: total 1000, taxes 50, qty 2 gives (1000 − 100) / 2 = 450.
                    objItens.NTARIFA = (objItens.NTOTALITEM - ((objItens.NTAXADU + objItens.NTAXAEMBARQUE + objItens.NSEGUROS + objItens.NOUTRASTAXAS) * objItens.NQUANTIDADE)) / objItens.NQUANTIDADE;
                    objItens.NTARIFAMO = (objItens.NTOTALITEMMO - ((objItens.NTAXADUMO + objItens.NTAXAEMBARQUEMO + objItens.NSEGUROSMO + objItens.NOUTRASTAXASMO) * objItens.NQUANTIDADE)) / objItens.NQUANTIDADE;

                    objItens.NPAGOOUTROS = objItens.NTOTALITEM - objItens.NPAGODIRETO;
                    objItens.NPAGOOUTROSMO = objItens.NTOTALITEMMO - objItens.NPAGODIRETOMO;

                    // Categories A and H add NPAGODIRETO back into the net total before taxes are
                    // removed; other categories use the net total alone.
                    if (objServicos.getValorAsString("dsCateg") == "A" || objServicos.getValorAsString("dsCateg") == "H")
                    {
                        //20190211 são feit a somas dos valores de TLT e CET da coluna NTARIFANET
                        //isso só afeta valores de emissores que importam planilha antiga

                        objItens.NTARIFANET = (objItens.NTOTALNET + objItens.NPAGODIRETO - ((objItens.NTAXADU + objItens.NTAXAEMBARQUE + objItens.NSEGUROS + objItens.NOUTRASTAXAS) * objItens.NQUANTIDADE)) / objItens.NQUANTIDADE;
                        objItens.NTARIFANETMO = (objItens.NTOTALNETMO + objItens.NPAGODIRETOMO - ((objItens.NTAXADUMO + objItens.NTAXAEMBARQUEMO + objItens.NSEGUROSMO + objItens.NOUTRASTAXASMO) * objItens.NQUANTIDADE)) / objItens.NQUANTIDADE;
                    }
                    else
                    {
                        objItens.NTARIFANET = (objItens.NTOTALNET - ((objItens.NTAXADU + objItens.NTAXAEMBARQUE + objItens.NSEGUROS + objItens.NOUTRASTAXAS) * objItens.NQUANTIDADE)) / objItens.NQUANTIDADE;
                        objItens.NTARIFANETMO = (objItens.NTOTALNETMO - ((objItens.NTAXADUMO + objItens.NTAXAEMBARQUEMO + objItens.NSEGUROSMO + objItens.NOUTRASTAXASMO) * objItens.NQUANTIDADE)) / objItens.NQUANTIDADE;
                    }
                    if (objServicos.getValorAsString("dsCateg") == "A" || objServicos.getValorAsString("dsCateg") == "H")
                    {
                        //20190211 são feit a somas dos valores de TLT e CET da coluna NTARIFANET
                        //isso só afeta valores de emissores que importam planilha antiga

                        objItens.NTARIFANET = (objItens.NTOTALNET + objItens.NPAGODIRETO - ((objItens.NTAXADU + objItens.NTAXAEMBARQUE + objItens.NSEGUROS + objItens.NOUTRASTAXAS) * objItens.NQUANTIDADE)) / objItens.NQUANTIDADE;
                        objItens.NTARIFANETMO = (objItens.NTOTALNETMO + objItens.NPAGODIRETOMO - ((objItens.NTAXADUMO + objItens.NTAXAEMBARQUEMO + objItens.NSEGUROSMO + objItens.NOUTRASTAXASMO) * objItens.NQUANTIDADE)) / objItens.NQUANTIDADE;



                    }
                    else
                    {

                        objItens.NTARIFANET = (objItens.NTOTALNET - ((objItens.NTAXADU + objItens.NTAXAEMBARQUE + objItens.NSEGUROS + objItens.NOUTRASTAXAS) * objItens.NQUANTIDADE)) / objItens.NQUANTIDADE;
                        objItens.NTARIFANETMO = (objItens.NTOTALNETMO - ((objItens.NTAXADUMO + objItens.NTAXAEMBARQUEMO + objItens.NSEGUROSMO + objItens.NOUTRASTAXASMO) * objItens.NQUANTIDADE)) / objItens.NQUANTIDADE;
                    }

                    // Category A keeps its stored normal and over commissions minus the CCCF fee.
                    // Every other category derives the normal commission per unit as (total − net)
                    // / qty, rounded to 2 places, and converts it with the client exchange rate.
                    if (objServicos.getValorAsString("dsCateg") == "A")
                    {
                        objItens.NCOMISSAOEMPRESAMO = objItens.NCOMISSAONORMALMO + objItens.NCOMISSAOOVERMO - objItens.NTAXACCCFMO;
                        objItens.NCOMISSAOEMPRESA = objItens.NCOMISSAONORMAL + objItens.NCOMISSAOOVER - objItens.NTAXACCCF;
                    }
                    else
                    {
                        objItens.NCOMISSAONORMAL = (decimal)Math.Round(((Convert.ToDecimal((objItens.NTOTALITEM - objItens.NTOTALNET)) / objItens.NQUANTIDADE)), 2);
                        objItens.NCOMISSAONORMALMO = (decimal)objItens.NCOMISSAONORMAL / objItens.NCAMBIOCLIENTE;
                        objItens.NCOMISSAOEMPRESAMO = (decimal)objItens.NCOMISSAONORMALMO;
                        objItens.NCOMISSAOEMPRESA = (decimal)objItens.NCOMISSAONORMAL;
                    }

                    // The profit becomes per unit only when the item has passengers; items with
                    // NPAX 0 keep the whole-item profit.
                    if (objItens.NPAX > 0) // VENDAS SEM EX. PAX
                    {
                        objItens.NLUCROVENDA = objItens.NLUCROVENDA / objItens.NQUANTIDADE;
                        objItens.NLUCROVENDAMO = objItens.NLUCROVENDAMO / objItens.NQUANTIDADE;
                    }

                }
                else
                {
                    // vt, the discounted tariff times quantity, is the base for the emissivo
                    // provision, and the provision is reset to 0 before the profit is computed.
                    decimal vt = (objItens.NTARIFA - objItens.NVALORDESCONTO) * objItens.NQUANTIDADE;
                    objItens.NTAXAPROVISAO = 0;
                    objItens.NTAXAPROVISAOMO = 0;
                    if (objItens.NCAMBIOFORNECEDOR == 0)
                    {
                        objItens.NCAMBIOFORNECEDOR = 1;
                    }
                    // For currency ids above 1 with NFORMALANCAMENTO 0, the local fees are
                    // converted into the item currency with the supplier exchange rate, which is
                    // forced to at least 1 just above.
                    if (objItens.IDMOEDA > 1 && objItens.NFORMALANCAMENTO == 0)
                    {
                        objItens.NTAXACCEMPRESAMO = objMoedaItem.calcularCambioInverso((decimal)objItens.NTAXACCEMPRESA, (decimal)objItens.NCAMBIOFORNECEDOR);
                        objItens.NTAXAANTECCCEMPRESAMO = objMoedaItem.calcularCambioInverso((decimal)objItens.NTAXAANTECCCEMPRESA, (decimal)objItens.NCAMBIOFORNECEDOR);
                        objItens.NTAXAPROVISAOMO = objMoedaItem.calcularCambioInverso((decimal)objItens.NTAXAPROVISAO, (decimal)objItens.NCAMBIOFORNECEDOR);
                    }

                    // Profit in item currency is the company commission minus repasse, over,
                    // promoter, discount, fees and credits, times quantity. Additional profit,
                    // exchange difference and extras are added, and guide and parking are
                    // subtracted.
                    objItens.NLUCROVENDAMO = (((objItens.NCOMISSAOEMPRESAMO - (decNCOMISSAONORMALREPASSEMO + objItens.NCOMISSAOOVERREPASSEMO + objItens.NCOMISSAOPROMOTORMO + objItens.NVALORDESCONTOMO + objItens.NTAXACCEMPRESAMO + objItens.NTAXAANTECCCEMPRESAMO + objItens.NTAXACREDITOSMO))) * objItens.NQUANTIDADE) + objItens.NADICLUCROMO + objItens.NDIFERENCACAMBIOMO - objItens.VLGUIAMO - objItens.VLESTACIONAMENTOMO + objItens.NADICEXTRASLUCROMO;
                    // subtração do VLGUIAMO e VLESTACIONAMENTOMO 20151006


                    //apesar de existir as colunas de taxaprovisao este calculo ira substituita valor do lucro.
                    if (objItens.NLUCROVENDAMO > 0)
                    {
                        objItens.NTAXAPROVISAO = objItens.calcularReservaProvisaoEmissivo(vt, decTaxaReservaEmissivo, dtEmissao, dataimposto);
                        objItens.NTAXAPROVISAOMO = objItens.NTAXAPROVISAO;
                        objItens.NLUCROVENDAMO = objItens.NLUCROVENDAMO - objItens.NTAXAPROVISAOMO;
                    }
                    objItens.NLUCROVENDA = objItens.NLUCROVENDAMO;
                    // The local profit is first copied from the item-currency value, and both are
                    // then split per unit unless quantity is zero.
                    if (objItens.NQUANTIDADE != 0)
                    {
                        objItens.NLUCROVENDA = objItens.NLUCROVENDA / objItens.NQUANTIDADE;
                        objItens.NLUCROVENDAMO = objItens.NLUCROVENDAMO / objItens.NQUANTIDADE;
                    }

                    // For foreign-currency items the local profit is rebuilt from the per-unit
                    // item-currency profit through calcularCambio, replacing the copy made above.
                    if (objItens.IDMOEDA > 1 && objItens.NFORMALANCAMENTO == 0)
                    {
                        objItens.NLUCROVENDA = objMoedaItem.calcularCambio((decimal)objItens.NLUCROVENDAMO, (decimal)objItens.NCAMBIOFORNECEDOR);

                    }
                }

                // A negative profit stops the recalculation for sales issued from the fixed cutoff
                // date onward, unless loss processing is on. Items saved earlier in the loop were
                // already written through trasacao.
                if (objItens.NLUCROVENDAMO < 0 && this.dDataEmissao >= Convert.ToDateTime("2016-12-01") && nProcessaPrejuizo.Equals(0))
                {
                    throw new Exception(String.Format("#Item  [{0}] com valor do lucro negativo: {1}", objItens.IDSEQITENS, objItens.NLUCROVENDAMO));
                }

                // The issuer commission is recomputed only outside system 1 and while
                // IDFATCOMISSAO is 0. Both currency fields get the calculated commission, and the
                // local one is converted for foreign-currency items.
                if (nSistema != 1 && objItens.IDFATCOMISSAO == 0)
                {
                    cPerEmissorDife.DadosComissaoEmissor dc_comissao = new cPerEmissorDife().CalcularComissaoEmissivo(idEmissor.ToString(), objItens.NLUCROVENDA, objItens.IDSERVICO, objItens.IDFORNECEDOR, idPacote, flcomissaoporgrupo, nValorComissao, nTipoValorComissao, peraplicativo, objItens.NQUANTIDADE);
                    objItens.NPEREMISSOR = dc_comissao.percentual;
                    objItens.NCOMISSAOEMISSOR = dc_comissao.comissao;
                    objItens.NCOMISSAOEMISSORMO = dc_comissao.comissao;
                    if (objItens.IDMOEDA > 1 && objItens.NFORMALANCAMENTO == 0)
                    {
                        objItens.NCOMISSAOEMISSOR = objMoedaItem.calcularCambio(objItens.NCOMISSAOEMISSORMO, objItens.NCAMBIOFORNECEDOR);
                    }
                }

                // Calcular comissão do Emissor utilizando tarifário ( view )
                if (nSistema == 1 && new cContas(objItens.trasacao).GetPagamentoEmissor(objItens.IDVENDA, objItens.IDSEQITENS) == 0)
                {
                    // The base is the net base tariff per passenger type times its count, times
                    // nights. Example: adult 100 × 2 plus child 50 × 1 gives 250, and × 3 nights
                    // gives 750.
                    decimal nValorBaseCalculoPerRec = objItens.NTARIFANETADTBASE * objItens.NADT;
                    nValorBaseCalculoPerRec += objItens.NTARIFANETCHDBASE * objItens.NCHD;
                    nValorBaseCalculoPerRec += objItens.NTARIFANETCOLOBASE * objItens.NCOLO;
                    nValorBaseCalculoPerRec += objItens.NTARIFANETMIBASE * objItens.NMIDADE;
                    nValorBaseCalculoPerRec += objItens.NTARIFANETREDBASE * objItens.RED;
                    nValorBaseCalculoPerRec *= objItens.NNOITES;

                    cPerEmissorDife ObjPerEmDif = new cPerEmissorDife();
                    cPerEmissorDife.DadosComissaoEmissor dcpwt = ObjPerEmDif.Calculacomissaotarifario(objItens.IDTARIFASERVICO.ToString(), objItens.IDCATEGORIACOMISSAO.ToString(), objItens.NTOTALITEM, nValorBaseCalculoPerRec, objItens.NCAMBIOFORNECEDOR, objItens.IDSERVICO.ToString(), objItens.DDATARESERVA.ToString("yyyy-MM-dd"), objItens.TIPOVENDA, objItens.idEmissorItem);

                    objItens.NPEREMISSOR = dcpwt.percentual;
                    // The tarifário result is for the whole item, so it is divided by quantity and
                    // rounded to 2 places.
                    objItens.NCOMISSAOEMISSOR = Math.Round((dcpwt.comissao / objItens.NQUANTIDADE), 2);
                    objItens.NCOMISSAOEMISSORMO = Math.Round((dcpwt.comissaomo / objItens.NQUANTIDADE), 2);

                    objItens.NMARKUP = dcpwt.npermkp;
                }

                //Set Data IN | OUT
                if (objItens.DDATAIN.ToString() == "" || objItens.DDATAIN.ToString().Contains("01/01/0001"))
                {
                    if (objItens.DDATAOUT.ToString() != "")
                    {
                        objItens.DDATAIN = objItens.DDATAOUT;
                    }
                }

                // When both dates are still unset, the item's emission date fills both of them.
                if (objItens.DDATAIN.ToString() == "" || objItens.DDATAIN.ToString().Contains("01/01/0001"))
                {
                    if (objItens.DDATAOUT.ToString() == "" || objItens.DDATAOUT.ToString().Contains("01/01/0001"))
                    {
                        if (objItens.DDATAEMISSAOITEM.ToString() != "")
                        {
                            objItens.DDATAIN = objItens.DDATAEMISSAOITEM;
                            objItens.DDATAOUT = objItens.DDATAEMISSAOITEM;
                        }
                    }
                }

                // A missing out-date copies the in-date, so after these steps the out-date is set
                // whenever the in-date is.
                if (objItens.DDATAOUT.ToString() == "" || objItens.DDATAOUT.ToString().Contains("01/01/0001"))
                {
                    objItens.DDATAOUT = objItens.DDATAIN;
                }

                //Calcular e salvar a data de vencimento do repasse
                DateTime dtVencimentoRepasse = calculaDataVencimento(objItens.trasacao, 1, objItens.DDATAEMISSAOITEM, objItens.IDFORNECEDOR, 0, objItens.DDATAIN.ToString(), objItens.DDATAOUT.ToString(), 0, 0, 0, 0, 0, 0, 0, 0, 0, "");
                objItens.DVENCIMENTOFORNECEDOR = dtVencimentoRepasse;

                //Salvar na tabela VendaPax
                objVendaPax.AllClean();
                // The new due date is copied only to passenger rows of this item whose
                // nStatusFornecedor is 0.
                objVendaPax.addWhere("IDITEM", objItens.IDITEM);
                objVendaPax.addWhere("nStatusFornecedor", 0);
                objVendaPax.addCampo("dDataVencimento", objItens.DVENCIMENTOFORNECEDOR, true);
                objVendaPax.Update(idUsuarioSession);

                // When the item has a hotel locator, it is written to dsBilheteLocInicial, using a
                // null filter value on that same column.
                if (objItens.DSLOCALIZADORHOTEL != "")
                {
                    objVendaPax.AllClean();
                    objVendaPax.addWhere("IDITEM", objItens.IDITEM);
                    objVendaPax.addWhere("dsBilheteLocInicial", null);
                    objVendaPax.addCampo("dsBilheteLocInicial", objItens.DSLOCALIZADORHOTEL, true);
                    objVendaPax.Update(idUsuarioSession);
                }


                objItens.ondegravouitem = "cvendasemissivo-2192-vefificado" + DateTime.Now.ToString("yyyy-MM-dd");
                // Saves the recalculated item; AllClean then clears the object, which is discarded
                // at the end of the iteration.
                objItens.UpdateObj(idUsuarioSession, true);
                objItens.AllClean();
            }
        }

        /// <summary>
        /// Deletes the entries that the system generated (dssistemagerou "S") for this sale and
        /// then rebuilds them. Deleting first keeps the rebuild from adding a second set of
        /// entries.
        /// </summary>
        private void gerarLancamentos(int idUsuario)
        {
            cLancamentos objLancamentos = new cLancamentos(trasacao);
            objLancamentos.addWhere("idlancamentodavenda", this.idVenda);
            objLancamentos.addWhere("dssistemagerou", "S");
            objLancamentos.Delete(idUsuario);
            objLancamentos.incluiLancamentosVendaMes(this.idVenda.ToString(), trasacao, idUsuario.ToString(), 0);
        }

        /// <summary>
        /// Deletes the sale's report PDFs, such as diretorio\anexos\recibototal_123 for sale 123;
        /// names whose file is absent are skipped.
        /// </summary>
        private void removerRelatoriosDaVenda(string diretorio)
        {
            string[] arquivos = {
                "recibototal",
                "reciboavista",
                "recibofaturado",
                "recibocartao",
                "reciborepasse",
                "recibofinanciado",
                "notadebito",
                "slip"
            };
            for (int i = 0; i < arquivos.Length; i++)
            {
                string caminho = string.Format(@"{2}\anexos\{0}_{1}.pdf", arquivos[i], this.idVenda, diretorio);
                if (System.IO.File.Exists(caminho)) System.IO.File.Delete(caminho);
            }
        }

        internal decimal getTotalBonus()
        {
            // SUM over ISNULL(NADICBONUS, 0) treats a null bonus as 0 when adding up the sale's
            // item bonuses.
            string query =
                "SELECT        SUM(ISNULL(NADICBONUS, 0)) AS vlTotalBonus\r\n" +
                "FROM            VendaItens\r\n" +
                "WHERE        IDVENDA = " + this.idVenda.ToString() + "";
            return (decimal)executaEscalar(query, false);
        }

        /// <summary>
        /// Returns a new cMoeda loaded by this.idMoeda, on the same trasacao as the sale.
        /// </summary>
        public cMoeda getMoedaVenda()
        {
            var m = new cMoeda(this.trasacao);
            m.addWhere("idMoeda", this.idMoeda);
            m.CarregarObj();
            return m;
        }

        /// <summary>
        /// Returns the emission date plus the unit's nDiasRepasse when that value is positive and
        /// nothing was invoiced. Otherwise it returns dtVencimentoUnico; for example, 30 days and
        /// nValorFaturado 0 give emission + 30. idUnidade.Value throws when idUnidade is null.
        /// </summary>
        public static DateTime calculaVencimentoRepasse(int? idUnidade, DateTime dtEmissaoItem, DateTime dtVencimentoUnico, decimal nValorFaturado)
        {
            DateTime dtVencimento = dtEmissaoItem.AddDays(0); //Estanciar o objeto
            int nDiasRepasse = 0;

            var cParametrosContabeisCalculaData = new cParametrosContabeis();
            cParametrosContabeisCalculaData.carregarParametros(idUnidade.Value);
            nDiasRepasse = cParametrosContabeisCalculaData.nDiasRepasse;
            if (nDiasRepasse > 0 && nValorFaturado == 0)
            {
                return dtVencimento.AddDays(nDiasRepasse);
            }
            return dtVencimentoUnico;
        }

        /// <summary>
        /// Same rule as the static overload, but the unit id is an object converted with
        /// Convert.ToInt32, which turns null into 0 instead of throwing.
        /// </summary>
        public DateTime calculaVencimentoRepasse(object idUnidade, DateTime dtEmissaoItem, DateTime dtVencimentoUnico, decimal nValorFaturado)
        {
            DateTime dtVencimento = dtEmissaoItem.AddDays(0); //Estanciar o objeto
            int nDiasRepasse = 0;

            var cParametrosContabeisCalculaData = new cParametrosContabeis();
            cParametrosContabeisCalculaData.carregarParametros(Convert.ToInt32(idUnidade));
            nDiasRepasse = cParametrosContabeisCalculaData.nDiasRepasse;
            if (nDiasRepasse > 0 && nValorFaturado == 0)
            {
                return dtVencimento.AddDays(nDiasRepasse);
            }
            return dtVencimentoUnico;
        }

        /// <summary>
        /// Query filtro dados da troca de quarto:  idVenda, idHotel 
        /// Todos quartos só enviados ou só não enviados :  
        /// 0 - Não Enviados
        /// 1 - Enviados 
        /// </summary>
        public DataTable carregarRoomList(int idVenda, int idHotel, int enviados)
        {
            // The three integers are formatted straight into the procedure call; enviados selects
            // 0 for rooms not sent or 1 for rooms sent.
            string query = "exec Room_List_Eventos {0}, {1}, {2}";
            query = string.Format(query, idVenda, idHotel, enviados);
            return this.executaQuerySql(query, true);
        }

        /// <summary>
        /// Query Query filtro dados da troca de quarto: ids
        /// </summary>
        public DataTable carregarroom_List_Eventos_marcados(string ids)
        {
            // ids is passed as one quoted string, so its quotes are doubled first to keep the
            // literal intact.
            string query = "exec room_List_Eventos_marcados '{0}' ";
            query = string.Format(query, escaparAspasSql(ids));
            return this.executaQuerySql(query, false);
        }

        /// <summary>
        /// Query Query filtro dados da troca de transfer: idEvento
        /// </summary>
        public DataTable carregarTransferEvento(int idEvento)
        {
            string query = "exec Transfer_Eventos {0}";
            query = string.Format(query, idEvento);
            return this.executaQuerySql(query, true);
        }

        /// <summary>
        /// Metodo para validar se as datas de chegada e saída estão dentro da data do evento  
        /// </summary>
        public void validaDataEvento(DateTime dataChegada, DateTime dataSaida, int idEvento)
        {
            // Throws an exception with a message starting with "#" on the first rule that fails,
            // so callers get only the first error. The rules are: out before in, equal days, then
            // either date outside the event.
            List<Dictionary<string, string>> data = new List<Dictionary<string, string>>();

            if (!funcoes.ValidacaoEntreDatas(dataChegada, dataSaida))
            {
                throw new Exception("#Data Out é anterior a Data In");
            }

            if (dataChegada == dataSaida)
            {
                throw new Exception("#Data In não pode ser igula a Data Out");
            }

            // The event dates come from the first row of the Pacotes lookup, and both limits are
            // inclusive.
            data = pegaDataEvento(idEvento);

            if (dataChegada < Convert.ToDateTime(data[0]["dtinicio"]) || dataChegada > Convert.ToDateTime(data[0]["dtfim"]))
            {
                throw new Exception("#Data In deve estar entre: " + data[0]["dtinicio"] + " - " + data[0]["dtfim"] + " ");
            }

            if (dataSaida < Convert.ToDateTime(data[0]["dtinicio"]) || dataSaida > Convert.ToDateTime(data[0]["dtfim"]))
            {
                throw new Exception("#Data Out deve estar entre: " + data[0]["dtinicio"] + " - " + data[0]["dtfim"] + " ");
            }
        }

        /// <summary>
        /// Método para pegar as datas de início e fim dos eventos pelo Id do evento.
        /// </summary>
        /// <param name="idEvento"></param>
        /// <returns></returns>
        public List<Dictionary<string, string>> pegaDataEvento(int idEvento)
        {
            // The event id is used as idPacote, so events are read from the Pacotes table.
            string query = string.Format("select dtinicio, dtfim from Pacotes where idPacote = {0}", idEvento);
            return executaQuerySqlList(query, false);
        }

        public DataTable importaLocalizadorEmLote()
        {
            // Anti-join: returns the lowest reservation importer number that has no matching
            // VendaMes row, as at most one row.
            string query = @"
                    select	top(1) r.nimportdorvenda
                    from 	reservas r
                            left join VendaMes vm on vm.nImportadorVenda = r.nimportdorvenda
                    where 	vm.nImportadorVenda is null
                    ORDER BY r.nimportdorvenda asc
                    ";
            return executaQuerySql(query, false);
        }


        /// <summary>
        /// Verificar e atualizar qual número de nota (NFe) vai ser usada pelo item na aba EMISSÃO DA NOTA FISCAL
        /// </summary>
        public void UpdateLoteNfe(string LoteNfe, string QualPessoa, string id)
        {
            // Only id other than "0" together with QualPessoa "1" (item) or "2" (passenger) builds
            // an update; otherwise query stays empty and that empty text is passed to
            // executaQuerySql.
            string query = "";
            if ((id != "0") && (QualPessoa == "1"))//item
            {
                query = @"UPDATE vendaitens SET LoteNfe = '{0}'  
                           WHERE iditem = '{1}'";
            }
            else if ((id != "0") && (QualPessoa == "2")) //passageiro
            {
                query = @"UPDATE vendapax SET LoteNfe = '{0}'  
                           WHERE idvendapax = '{1}'";
            }
            query = string.Format(query, escaparAspasSql(LoteNfe), escaparAspasSql(id));
            this.executaQuerySql(query, false);
        }

        public List<Dictionary<string, string>> AutoCompleteVendaFatura(string idVenda)
        {
            // The union offers the exact sale id when it has no invoice number, and any invoice
            // numbers containing the typed text. Both sides require nSituacao 0 and no
            // DocumentosLegais link, and UNION removes duplicate labels.
            string query = @"
                SELECT  idVenda label
                FROM    vendaMes vm
                        LEFT JOIN DocumentosLegais dl on dl.vendaFatura = vm.IDVENDA
                where   idvenda     = '" + escaparAspasSql(idVenda) + @"'          AND 
                        (nrfatura    IS NULL OR nrfatura   = 0) AND
                        nSituacao   = 0                         AND
                        dl.vendaFatura IS NULL

                union

                SELECT  nrfatura label
                FROM    vendaMes  vm
                        LEFT JOIN DocumentosLegais dl on dl.vendaFatura = vm.nrfatura
                where   nrfatura    like '%" + escaparAspasSql(idVenda) + @"%'  AND
                        nSituacao   = 0                 AND
                        dl.vendaFatura IS NULL
                order by label
            ";

            return executaQuerySqlList(query, true);
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a SQL literal; for example, O'Neil
        /// becomes O''Neil. null is returned as null.
        /// </summary>
        private static string escaparAspasSql(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

    }
}
