/*
 * Recomputes the money fields of a sale's items. CalculaCampoTotalItem turns one item row into
 * several values: totals, additional amounts, taxes, a net-to-client value and a split between
 * direct and other payments. refazerCalculosCamposMonetariosAntesdeProcessar runs it over every
 * non-refund item of a sale within the caller's transaction. It first loads the items joined to
 * their currency conversion factor and reads the client's payments and the perextralucro
 * parameter. For each item it then gets RAV and commission values from CalculaCampoNetCliente and
 * passes them to CalculaCampoTotalItem. Results are written back to the items only when the client
 * has paid nothing yet.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public partial class cVendasEmissivo : cGeradorSql
    {

        /// <summary>
        /// Reads everything from drItem, which must carry the item columns plus DSFATORCONVERSAO
        /// from the currency join; a DBNull in any column passed to Convert.ToDecimal or
        /// Convert.ToInt32 throws. Each MO value has a counterpart converted by
        /// funcoes.calculacambio with the item's conversion factor and supplier rate, called with 3
        /// as last argument and rounded to 2 places.
        /// </summary>
        public CamposTotalItemEmissivo CalculaCampoTotalItem(DataRow drItem, decimal NRAVMO, decimal NCOMISSAOREPASSEMO)
        {
            CamposTotalItemEmissivo camposTotalItemEmissivo = new CamposTotalItemEmissivo();

            // When NFORMALANCAMENTO is "0", all fare components are summed in MO and the sum is
            // converted once. Any other value converts only the fare and adds the other components
            // unconverted.
            if (drItem["NFORMALANCAMENTO"].ToString() == "0")
            {

                // Unit amount: fare, NTAXADU, boarding tax, insurance, other taxes and the RAV
                // passed in, less discount. Example: 100+10+5+2+3+20 minus 15 gives 125.
                camposTotalItemEmissivo.NTOTALITEMMO = Convert.ToDecimal(drItem["NTARIFAMO"]) +
                               Convert.ToDecimal(drItem["NTAXADUMO"]) + Convert.ToDecimal(drItem["NTAXAEMBARQUEMO"]) +
                               Convert.ToDecimal(drItem["NSEGUROSMO"]) + Convert.ToDecimal(drItem["NOUTRASTAXASMO"]) + NRAVMO -
                               Convert.ToDecimal(drItem["NVALORDESCONTOMO"]);

                camposTotalItemEmissivo.NTOTALITEM = Math.Round(funcoes.calculacambio(drItem["DSFATORCONVERSAO"].ToString(), camposTotalItemEmissivo.NTOTALITEMMO, Convert.ToDecimal(drItem["NCAMBIOFORNECEDOR"]), 3), 2);

                // The additional amounts are summed here but added later only once per item, not
                // per night or passenger.
                camposTotalItemEmissivo.NOUTROSMO = Convert.ToDecimal(drItem["NADICLUCROMO"]) + Convert.ToDecimal(drItem["NADICDESPESAMO"]) +
                              Convert.ToDecimal(drItem["NDIFERENCACAMBIOMO"]) + Convert.ToDecimal(drItem["NADICBONUSMO"]) +
                              Convert.ToDecimal(drItem["NADICBRINDESMO"]) + Convert.ToDecimal(drItem["NADICEXTRASLUCROMO"]);

                camposTotalItemEmissivo.NOUTROS = Math.Round(funcoes.calculacambio(drItem["DSFATORCONVERSAO"].ToString(), camposTotalItemEmissivo.NOUTROSMO, Convert.ToDecimal(drItem["NCAMBIOFORNECEDOR"]), 3), 2);

                // IRRF and IOF are copied from the row and each is converted separately.
                camposTotalItemEmissivo.NVALORIRRFMO = Convert.ToDecimal(drItem["NVALORIRRFMO"]);

                camposTotalItemEmissivo.NVALORIRRF = Math.Round(funcoes.calculacambio(drItem["DSFATORCONVERSAO"].ToString(), camposTotalItemEmissivo.NVALORIRRFMO, Convert.ToDecimal(drItem["NCAMBIOFORNECEDOR"]), 3), 2);


                camposTotalItemEmissivo.NVALORIOFMO = Convert.ToDecimal(drItem["NVALORIOFMO"]);

                camposTotalItemEmissivo.NVALORIOF = Math.Round(funcoes.calculacambio(drItem["DSFATORCONVERSAO"].ToString(), camposTotalItemEmissivo.NVALORIOFMO, Convert.ToDecimal(drItem["NCAMBIOFORNECEDOR"]), 3), 2);
            }
            else
            {
                // Only the fare goes through conversion; rc1 holds its rounded converted value.
                decimal rc1 = Math.Round(funcoes.calculacambio(drItem["DSFATORCONVERSAO"].ToString(), Convert.ToDecimal(drItem["NTARIFAMO"]), Convert.ToDecimal(drItem["NCAMBIOFORNECEDOR"]), 3), 2);
              camposTotalItemEmissivo.NTOTALITEMMO= rc1 +
                              Convert.ToDecimal(drItem["NTAXADUMO"]) + Convert.ToDecimal(drItem["NTAXAEMBARQUEMO"]) +
                               Convert.ToDecimal(drItem["NSEGUROSMO"]) + Convert.ToDecimal(drItem["NOUTRASTAXASMO"]) + NRAVMO -
                               Convert.ToDecimal(drItem["NVALORDESCONTOMO"]);

                // In this form the total and its MO version are the same number, because the sum
                // already combines the converted fare with the other components.
                camposTotalItemEmissivo.NTOTALITEM = camposTotalItemEmissivo.NTOTALITEMMO;

                camposTotalItemEmissivo.NOUTROSMO = Convert.ToDecimal(drItem["NADICLUCROMO"]) + Convert.ToDecimal(drItem["NADICDESPESAMO"]) +
                              Convert.ToDecimal(drItem["NDIFERENCACAMBIOMO"]) + Convert.ToDecimal(drItem["NADICBONUSMO"]) +
                              Convert.ToDecimal(drItem["NADICBRINDESMO"]) + Convert.ToDecimal(drItem["NADICEXTRASLUCROMO"]);

                camposTotalItemEmissivo.NOUTROS = camposTotalItemEmissivo.NOUTROSMO;

                camposTotalItemEmissivo.NVALORIRRFMO = Convert.ToDecimal(drItem["NVALORIRRFMO"]);
                camposTotalItemEmissivo.NVALORIOFMO = Convert.ToDecimal(drItem["NVALORIOFMO"]);

                // The taxes are likewise not converted, so each of these fields equals its MO
                // field.
                camposTotalItemEmissivo.NVALORIRRF = Convert.ToDecimal(drItem["NVALORIRRFMO"]);
                camposTotalItemEmissivo.NVALORIOF = Convert.ToDecimal(drItem["NVALORIOFMO"]);

            }

            camposTotalItemEmissivo.NPAX = Convert.ToInt32(drItem["NPAX"]);
            camposTotalItemEmissivo.NNOITES = Convert.ToInt32(drItem["NNOITES"]);
            // A night count of zero is treated as one so the scaling below does not zero the
            // total; the passenger count is used as read.
            if (camposTotalItemEmissivo.NNOITES == 0)
            {
                camposTotalItemEmissivo.NNOITES = 1;
            }

            // Per-unit totals scale by nights times passengers. Example: a unit amount of 125 with
            // 3 nights and 2 passengers gives 750.
            camposTotalItemEmissivo.NTOTALITEM = camposTotalItemEmissivo.NTOTALITEM * camposTotalItemEmissivo.NNOITES * camposTotalItemEmissivo.NPAX;
            camposTotalItemEmissivo.NTOTALITEMMO = camposTotalItemEmissivo.NTOTALITEMMO * camposTotalItemEmissivo.NNOITES * camposTotalItemEmissivo.NPAX;

            // Additional amounts, IRRF and IOF are added once after scaling. Example: 750 plus 40
            // additional and 10 IOF gives 800.
            camposTotalItemEmissivo.NTOTALITEMMO += camposTotalItemEmissivo.NOUTROSMO + camposTotalItemEmissivo.NVALORIRRFMO + camposTotalItemEmissivo.NVALORIOFMO;

            camposTotalItemEmissivo.NTOTALITEM += camposTotalItemEmissivo.NOUTROS + camposTotalItemEmissivo.NVALORIRRF + camposTotalItemEmissivo.NVALORIOF;

            // Net to client removes the commission, scaled by the same nights and passengers, and
            // is converted from the MO value in both forms. Example: 800 minus 5×3×2 gives 770.
            camposTotalItemEmissivo.NETCLIENTEMO = camposTotalItemEmissivo.NTOTALITEMMO - NCOMISSAOREPASSEMO * camposTotalItemEmissivo.NNOITES * camposTotalItemEmissivo.NPAX;
            camposTotalItemEmissivo.NETCLIENTE = Math.Round(funcoes.calculacambio(drItem["DSFATORCONVERSAO"].ToString(), camposTotalItemEmissivo.NETCLIENTEMO, Convert.ToDecimal(drItem["NCAMBIOFORNECEDOR"]), 3), 2);


            // The split depends only on whether the row's NPAGODIRETO and NPAGOOUTROS are zero. If
            // only the direct amount is set, the whole total goes to direct; if only the other
            // amount is set, it all goes to other.
            if (Convert.ToDecimal(drItem["NPAGODIRETO"]) != 0 && Convert.ToDecimal(drItem["NPAGOOUTROS"]) == 0)
            {
                camposTotalItemEmissivo.NPAGODIRETOMO = camposTotalItemEmissivo.NTOTALITEMMO;
                camposTotalItemEmissivo.NPAGODIRETO = camposTotalItemEmissivo.NTOTALITEM;
            }
            else if (Convert.ToDecimal(drItem["NPAGODIRETO"]) == 0 && Convert.ToDecimal(drItem["NPAGOOUTROS"]) != 0)
            {
                camposTotalItemEmissivo.NPAGOOUTROSMO = camposTotalItemEmissivo.NTOTALITEMMO;
                camposTotalItemEmissivo.NPAGOOUTROS = camposTotalItemEmissivo.NTOTALITEM;
            }
            else if (Convert.ToDecimal(drItem["NPAGODIRETO"]) != 0 && Convert.ToDecimal(drItem["NPAGOOUTROS"]) != 0)
            {
                camposTotalItemEmissivo.NPAGOOUTROSMO = camposTotalItemEmissivo.NTOTALITEMMO - Convert.ToDecimal(drItem["NPAGODIRETOMO"]);
                camposTotalItemEmissivo.NPAGOOUTROS = camposTotalItemEmissivo.NTOTALITEM - Convert.ToDecimal(drItem["NPAGODIRETO"]);
                camposTotalItemEmissivo.NPAGODIRETOMO = Convert.ToDecimal(drItem["NPAGODIRETOMO"]);
                camposTotalItemEmissivo.NPAGODIRETO = Convert.ToDecimal(drItem["NPAGODIRETO"]);
            }
            else
            {
                camposTotalItemEmissivo.NPAGOOUTROSMO = camposTotalItemEmissivo.NTOTALITEMMO;
                camposTotalItemEmissivo.NPAGOOUTROS = camposTotalItemEmissivo.NTOTALITEM;
            }

            return camposTotalItemEmissivo;
        }
        /// <summary>
        /// The transacao given here is passed to every helper object it creates, so all reads and
        /// the updates go through the same transaction.
        /// </summary>
        public void refazerCalculosCamposMonetariosAntesdeProcessar(SqlTransaction transacao, int idUsuarioSession, int idVenda)
        {

            cVendaItensEmissivo tabelaVendaItensEmissivo = new cVendaItensEmissivo(transacao);
            cContas c = new cContas(transacao);
            tabelaVendaItensEmissivo.addWhere("IDVENDA", idVenda);
            // idVenda is an int placed into the query text. The join adds DSFATORCONVERSAO, which
            // every conversion in CalculaCampoTotalItem reads.
            string sql = string.Format("Select moe.DSFATORCONVERSAO, i.* from vendaitens i join moedas moe on moe.idmoeda = i.idmoeda where idvenda = {0}", idVenda);

            DataTable dtItensEmissivos = tabelaVendaItensEmissivo.executaQuerySql(sql, false);

            cPagamentosPax recPaxPagoAoFornecedor = new cPagamentosPax(transacao);

            // The client's payments for the sale are read once before the loop, and this value
            // decides whether any item is written.
            decimal totalPagoPeloCliente = c.getPagamentosCliente(idVenda, 0, 1);
            bool locked = false;

            decimal nporcentagemExtraLucro;
            nporcentagemExtraLucro = 0;
            cParametros par = new cParametros(transacao);
            par.addWhere("nmparametro", "perextralucro");
            par.Carregar();
            // If the perextralucro parameter exists, its value is read as an integer; otherwise
            // zero is passed to CalculaCampoNetCliente.
            if (par.temregistro)
            {
                nporcentagemExtraLucro = par.getValorAsInt("vlparametro");

            }

            foreach (DataRow drItem in dtItensEmissivos.Rows)
            {
                // Items whose TIPOVENDA is REEMBOLSO are not recalculated or written.
                if (((drItem["TIPOVENDA"].ToString() == "REEMBOLSO")) == false)
                {
                    CamposNetCliente camposNetCliente = CalculaCampoNetCliente(drItem, nporcentagemExtraLucro);


                    recPaxPagoAoFornecedor.getPagamentosAoFornecedor(idVenda, Convert.ToInt32(drItem["IDSEQITENS"]));

                    // The MO RAV and commission come from the net-client step and feed the total
                    // calculation.
                    CamposTotalItemEmissivo camposTotalItemEmissivo = CalculaCampoTotalItem(drItem, camposNetCliente.NRAVMO, camposNetCliente.NCOMISSAOREPASSEMO);

                    tabelaVendaItensEmissivo.AllClean();
                    if (totalPagoPeloCliente == 0)
                    {
                        //SE O CLIENTE NÃO PAGOU NADA , JOGAR TUDO COMO PAGO DIRETO DO CLIENTE
                        tabelaVendaItensEmissivo.addCampo("NRAV", camposNetCliente.NRAV, true);
                        tabelaVendaItensEmissivo.addCampo("NRAVMO", camposNetCliente.NRAVMO, true);
                        tabelaVendaItensEmissivo.addCampo("NCOMISSAOREPASSEMO", camposNetCliente.NCOMISSAOREPASSEMO, true);
                        tabelaVendaItensEmissivo.addCampo("NCOMISSAOREPASSE", camposNetCliente.NCOMISSAOREPASSE, true);
                        tabelaVendaItensEmissivo.addCampo("NTOTALITEM", camposTotalItemEmissivo.NTOTALITEM, true);
                        tabelaVendaItensEmissivo.addCampo("NTOTALITEMMO", camposTotalItemEmissivo.NTOTALITEMMO, true);
                        tabelaVendaItensEmissivo.addCampo("NPAGOOUTROS", camposTotalItemEmissivo.NPAGOOUTROS, true);
                        tabelaVendaItensEmissivo.addCampo("NPAGOOUTROSMO", camposTotalItemEmissivo.NPAGOOUTROSMO, true);
                        tabelaVendaItensEmissivo.addCampo("NPAGODIRETO", camposTotalItemEmissivo.NPAGODIRETO, true);
                        tabelaVendaItensEmissivo.addCampo("NPAGODIRETOMO", camposTotalItemEmissivo.NPAGODIRETOMO, true);
                        // locked is never reset. Because totalPagoPeloCliente does not change
                        // inside the loop, locked is true for every item exactly when the client
                        // has paid nothing.
                        locked = true;
                    }

                    if (locked)
                    {
                        // Each update is limited to the current item by its IDITEM and recorded
                        // with the session user id.
                        tabelaVendaItensEmissivo.addWhere("IDITEM", drItem["IDITEM"]);

                        tabelaVendaItensEmissivo.Update(idUsuarioSession);

                    }





                }

            }


        }
    }
}
