/*
 * Generates the account rows (cContas records) for a sale's items: receivables for EXTRA and
 * FATURADO items, and payable, transfer and commission rows for a receptive refund, plus a
 * matching accounting entry for commissions. Every generator walks the item DataTable row by row.
 * For each row it asks a Get… helper how much has been paid, removes stale rows when that amount
 * is zero, and builds a new row with addCampo calls. It then finds a free installment number for
 * the sale, inserts the row and clears the builders with AllClean for the next row. Every object
 * is built on the inherited base.trasacao transaction. Most generators return the next free
 * installment number so that calls can be chained.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Web;
using System.Web.UI.WebControls;
using static System.Net.Mime.MediaTypeNames;

namespace Seguranca
{
    #region CONTAS
    public partial class cContas : cGeradorSql
    {


        #region Item Fatura Extra
        /// <summary>
        /// For each item, removes the vendor-extra accounts and the billed-item accounts
        /// independently. Each set is removed only when its own payment lookup returns zero, so an
        /// item with a payment on one side keeps that side's rows.
        /// </summary>
        public void deletarItensContasExtraFaturado(cVendasEmissivo venda, DataTable listaItens, int idUsuarioSession)
        {
            int idSeqItem = 0;
            cContas conta = new cContas(base.trasacao);

            foreach (DataRow drow in listaItens.Rows)
            {
                // The item table must carry an int IDSEQITENS column; the direct cast throws if
                // the value is DBNull or of another numeric type.
                idSeqItem = (int)drow["IDSEQITENS"];

                if (GetPagamentoVendedorExtra(venda.idVenda, idSeqItem) == 0)
                    removeContasVendedorExtra(venda.idVenda, idSeqItem);

                if (GetPagamentoItensFaturado(venda.idVenda, idSeqItem) == 0)
                    removeContasItensFaturado(venda.idVenda, idSeqItem);
            }
        }
        /// <summary>
        /// Creates one receivable per EXTRA item whose vendor-extra payment lookup returns zero.
        /// Stale rows for that item are deleted first, so running it again for the same sale
        /// replaces rows rather than duplicating them. nrParcela is the first installment number to
        /// try, and the return value is the next number after the last one used.
        /// </summary>
        public int gerarContasVendedorExtra(cVendasEmissivo venda, int nrParcela, DataTable listaItens, int idUsuarioSession)
        {
            int idSeqItem = 0;
            decimal totalItem = 0;
            cContas conta = new cContas(base.trasacao);
            cTipoCategoria cat = new cTipoCategoria(base.trasacao);
            cContas contaBusca = new cContas(base.trasacao);
            // The main passenger text is read once before the loop and written as the observation
            // on every row this call creates.
            string obs = paxPrincipalReceptivo(venda.idVenda);
            foreach (DataRow drow in listaItens.Rows)
            {
                idSeqItem = (int)drow["IDSEQITENS"];

                if (GetPagamentoVendedorExtra(venda.idVenda, idSeqItem) == 0)
                {
                    // Existing rows for the item are deleted before the type and amount checks
                    // below. An unpaid item that is not EXTRA, or that nets to zero, therefore
                    // ends up with no vendor-extra account at all.
                    removeContasVendedorExtra(venda.idVenda, idSeqItem);
                    // Card-credit columns that are DBNull or empty count as zero
                    // (DBNull.ToString() is empty). The total and direct-payment columns are
                    // converted without that check.
                    decimal NPAGOCCCREDITO = !string.IsNullOrEmpty(drow["NPAGOCCCREDITO"].ToString()) ? Convert.ToDecimal(drow["NPAGOCCCREDITO"]) : 0;
                    decimal NPAGOCCCREDITOMO = !string.IsNullOrEmpty(drow["NPAGOCCCREDITOMO"].ToString()) ? Convert.ToDecimal(drow["NPAGOCCCREDITOMO"]) : 0;
                    // The open amount is the item total minus what was paid by card credit and
                    // paid directly. For example, 500 − 120 − 80 gives 300 as the title value.
                    totalItem = Convert.ToDecimal(drow["NTOTALITEM"]) - NPAGOCCCREDITO - Convert.ToDecimal(drow["NPAGODIRETO"]);
                    decimal totalItemMO = Convert.ToDecimal(drow["NTOTALITEMMO"]) - NPAGOCCCREDITOMO - Convert.ToDecimal(drow["NPAGODIRETOMO"]);
                    if (drow["TIPOVENDA"].ToString() == "EXTRA")
                    {
                        // A zero net amount means the item is fully covered, so no row is added
                        // and nrParcela is not advanced for it.
                        if (totalItem != 0)
                        {
                            conta.addCampo("idunidade", drow["IDUNIDADE"], true);
                            conta.addCampo("idempresa", drow["IDUNIDADE"], true);

                            conta.addCampo("idtitulo", venda.idVenda, true);
                            conta.addCampo("idvenda", venda.idVenda, true);
                            conta.addCampo("idseqitens", idSeqItem, true);
                            conta.addCampo("dsnfautorizacao", venda.nNotaFiscal, true);
                            // Due date and issue date are set only when the source column has a
                            // value, and are sent as yyyy-MM-dd text.
                            if (!string.IsNullOrEmpty(drow["DATAAPRESENTACAO"].ToString()))
                                conta.addCampo("dtvencimento", Convert.ToDateTime(drow["DATAAPRESENTACAO"]).ToString("yyyy-MM-dd"), true);
                            if (!string.IsNullOrEmpty(drow["DDATARESERVA"].ToString()))
                                conta.addCampo("dtemissao", Convert.ToDateTime(drow["DDATARESERVA"]).ToString("yyyy-MM-dd"), true);
                            conta.addCampo("idmoeda", 1, true);
                            conta.addCampo("vlfaturamo", totalItem, true);
                            conta.addCampo("vltitulomo", totalItem, true);
                            conta.addCampo("vlfatura", totalItem, true);
                            conta.addCampo("vltitulo", totalItem, true);

                            conta.addCampo("dsobservacao", obs, true);

                            conta.addCampo("idbanco", venda.idbanco, true);
                            // The credit/debit party is the item's issuer (idEmisorItem column),
                            // not the sale's client as in the billed-item generator.
                            conta.addCampo("idcreddev", drow["idEmissorItem"].ToString(), true);

                            conta.addCampo("idservico", drow["IDSERVICO"], true);
                            conta.addCampo("naberfech", 0, true);
                            conta.addCampo("tpconta", 1, true);
                            conta.addCampo("idtptitulo", 16, true);
                            conta.addCampo("idcategoria", 1, true);
                            conta.addCampo("dsnfautorizacao", drow["dslocalizadorhotel"], true);
                            conta.addCampo("dsoperacao", "RECEBEREXTRA", true);
                            // The accounting counterpart (idPartida) comes from the category type
                            // 1 record. The generation aborts with an exception when that record
                            // is missing.
                            cat.addWhere("idtpcategoria", 1);
                            cat.Carregar();
                            if (!cat.temregistro)
                                throw new Exception("Não foi possível encontrar a conta contabil para a categoria 18");
                            conta.addCampo("idPartida", cat.getValor("idcontacontabil"), true);
                            conta.addCampo("idcentrocusto", venda.idCentroCusto, true);


                            // Probes for an existing row of this sale with the candidate
                            // installment number and increments until none is found. The search
                            // filters only on idtitulo, so numbers are unique per sale across all
                            // operation types. For example, with nrParcela = 3 and rows 3 and 4
                            // already present, the row is inserted as 5.
                            contaBusca.addWhere("idtitulo", venda.idVenda);
                            contaBusca.addWhere("nrparcelas", nrParcela);
                            contaBusca.Carregar();
                            while (contaBusca.temregistro)
                            {
                                // WhereClean is needed before re-adding the filters; otherwise the
                                // previous nrparcelas condition would stay alongside the new one.
                                contaBusca.WhereClean();
                                contaBusca.addWhere("idtitulo", venda.idVenda);
                                contaBusca.addWhere("nrparcelas", nrParcela = nrParcela + 1);
                                contaBusca.Carregar();
                            }
                            conta.addCampo("idparcela", nrParcela, true);
                            conta.addCampo("nrparcelas", nrParcela, true);

                            conta.Insert(idUsuarioSession);
                            // Advances past the number just inserted, so the next item starts its
                            // probe one higher without re-querying the same value.
                            nrParcela += 1;

                            // The three builders are reused across rows, so their fields and
                            // filters must be cleared here, or the next item would inherit this
                            // row's values and conditions.
                            conta.AllClean();
                            cat.AllClean();
                            contaBusca.AllClean();
                        }
                    }
                }
            }
            // Returns the next installment number to try. It is unchanged when no row was
            // inserted.
            return nrParcela;
        }

        public int getContaDespesaEmissor(string idlocal)
        {
            return 0;
        }
        /// <summary>
        /// Same flow as the vendor-extra generator, but for FATURADO items. Gating uses the
        /// billed-item payment lookup, the party is the sale's client, and rows are tagged
        /// RECEBERFATURADO with title type 1.
        /// </summary>
        public int gerarContasVendaItensFaturado(cVendasEmissivo venda, int nrParcela, DataTable listaItens, int idUsuarioSession)
        {
            int idSeqItem = 0;
            decimal totalItem = 0;

            cContas conta = new cContas(base.trasacao);
            cTipoCategoria cat = new cTipoCategoria(base.trasacao);
            cContas contaBusca = new cContas(base.trasacao);


            // When a parameter named processadiferencas exists, the method returns at once. It
            // deletes nothing, creates nothing and returns the installment number it received.
            cParametros par = new cParametros(trasacao);
            par.addWhere("nmparametro", "processadiferencas");
            par.Carregar();
            if (par.temregistro)
                return nrParcela;

            string obs = paxPrincipalReceptivo(venda.idVenda);
            foreach (DataRow drow in listaItens.Rows)
            {
                idSeqItem = (int)drow["IDSEQITENS"];

                // Only items whose billed payment lookup returns zero are regenerated. Items with
                // any other value keep their current rows untouched.
                if (GetPagamentoItensFaturado(venda.idVenda, idSeqItem) == 0)
                {
                    removeContasItensFaturado(venda.idVenda, idSeqItem);
                    decimal NPAGOCCCREDITO = !string.IsNullOrEmpty(drow["NPAGOCCCREDITO"].ToString()) ? Convert.ToDecimal(drow["NPAGOCCCREDITO"]) : 0;
                    decimal NPAGOCCCREDITOMO = !string.IsNullOrEmpty(drow["NPAGOCCCREDITOMO"].ToString()) ? Convert.ToDecimal(drow["NPAGOCCCREDITOMO"]) : 0;

                    // Net amount uses the same formula as the vendor-extra case: total minus card
                    // credit minus direct payment.
                    totalItem = Convert.ToDecimal(drow["NTOTALITEM"]) - NPAGOCCCREDITO - Convert.ToDecimal(drow["NPAGODIRETO"]);
                    decimal totalItemMO = Convert.ToDecimal(drow["NTOTALITEMMO"]) - NPAGOCCCREDITOMO - Convert.ToDecimal(drow["NPAGODIRETOMO"]);
                    if (drow["TIPOVENDA"].ToString() == "FATURADO") //valor faturado pago
                    {
                        if (totalItem != 0)
                        {
                            conta.addCampo("idunidade", drow["IDUNIDADE"], true);
                            conta.addCampo("idempresa", drow["IDUNIDADE"], true);

                            conta.addCampo("idtitulo", venda.idVenda, true);
                            conta.addCampo("idvenda", venda.idVenda, true);
                            conta.addCampo("idseqitens", idSeqItem, true);
                            conta.addCampo("dsnfautorizacao", venda.nNotaFiscal, true);
                            if (!string.IsNullOrEmpty(drow["DATAAPRESENTACAO"].ToString()))
                                conta.addCampo("dtvencimento", Convert.ToDateTime(drow["DATAAPRESENTACAO"]).ToString("yyyy-MM-dd"), true);
                            if (!string.IsNullOrEmpty(drow["DDATARESERVA"].ToString()))
                                conta.addCampo("dtemissao", Convert.ToDateTime(drow["DDATARESERVA"]).ToString("yyyy-MM-dd"), true);
                            conta.addCampo("idmoeda", 1, true);
                            conta.addCampo("vlfaturamo", totalItem, true);
                            conta.addCampo("vltitulomo", totalItem, true);
                            conta.addCampo("vlfatura", totalItem, true);
                            conta.addCampo("vltitulo", totalItem, true);

                            conta.addCampo("dsobservacao", obs, true);

                            conta.addCampo("idbanco", venda.idbanco, true);
                            // Here the credit/debit party is the sale's client.
                            conta.addCampo("idcreddev", venda.idCliente, true);

                            conta.addCampo("idservico", drow["IDSERVICO"], true);
                            conta.addCampo("naberfech", 0, true);
                            conta.addCampo("tpconta", 1, true);
                            conta.addCampo("idtptitulo", 1, true);
                            conta.addCampo("idcategoria", 1, true);
                            conta.addCampo("dsnfautorizacao", drow["dslocalizadorhotel"], true);
                            conta.addCampo("dsoperacao", "RECEBERFATURADO", true);
                            cat.addWhere("idtpcategoria", 1);
                            cat.Carregar();
                            if (!cat.temregistro)
                                throw new Exception("Não foi possível encontrar a conta contabil para a categoria 18");
                            conta.addCampo("idPartida", cat.getValor("idcontacontabil"), true);
                            conta.addCampo("idcentrocusto", venda.idCentroCusto, true);


                            // Finds the first installment number of this sale that is not yet
                            // taken. The probe and the increment work as in the vendor-extra
                            // generator.
                            contaBusca.addWhere("idtitulo", venda.idVenda);
                            contaBusca.addWhere("nrparcelas", nrParcela);
                            contaBusca.Carregar();
                            while (contaBusca.temregistro)
                            {
                                contaBusca.WhereClean();
                                contaBusca.addWhere("idtitulo", venda.idVenda);
                                contaBusca.addWhere("nrparcelas", nrParcela = nrParcela + 1);
                                contaBusca.Carregar();
                            }
                            conta.addCampo("idparcela", nrParcela, true);
                            conta.addCampo("nrparcelas", nrParcela, true);

                            conta.Insert(idUsuarioSession);
                            nrParcela += 1;

                            conta.AllClean();
                            cat.AllClean();
                            contaBusca.AllClean();
                        }
                    }
                }
            }
            // The returned value lets a caller feed the next generator without installment numbers
            // colliding.
            return nrParcela;
        }

        #endregion

        #region REEMBOLSO RECEPTIVO

        /// <summary>
        /// Builds supplier payables for a receptive refund. Rows are removed when the supplier
        /// payment lookup returns zero and created when it is positive. A negative lookup value
        /// does nothing for that row. The idseqitens argument is used only to decide whether
        /// already processed rows are skipped.
        /// </summary>
        public int gerarContasFornecedorReembolsoReceptivo(cVendasEmissivo venda, int nrParcela, DataTable listaItens, int idUsuarioSession, int idseqitens, 
            string dataReembolso, int idReembolsoReceptivo)
        {
            int idSeqItem = 0;
            decimal totalItem = 0;
            
            cContas conta = new cContas(base.trasacao);
            cTipoCategoria cat = new cTipoCategoria(base.trasacao);
            cContas contaBusca = new cContas(base.trasacao);
            cTipoTituloServico ttServ = new cTipoTituloServico(trasacao);

            cServicos servTipo = new cServicos(trasacao);

            // The observation is the name of the sale's passenger flagged as principal, loaded
            // once through cPaxReceptivo.
            cPaxReceptivo pax = new cPaxReceptivo(trasacao);
            pax.addWhere("idvenda", venda.idVenda);
            pax.addWhere("flprincipal", "SIM");
            pax.CarregarObj();
            string obs = pax.nmPax;
            
            foreach (DataRow drow in listaItens.Rows)
            {
                // Rows flagged PROCESSADA = "1" are skipped on a general run (idseqitens zero).
                // Any non-zero idseqitens processes them again.
                if (drow["PROCESSADA"].ToString() == "1" && idseqitens==0)
                {
                    continue;
                }
                idSeqItem = (int)drow["IDSEQITENS"];
                int iditem = (int)drow["IDITEM"];
                // This value decides the row's fate below. Zero removes the item's supplier
                // accounts and its FATPAGARITEM entries, and a positive value creates a new
                // payable.
                var valItemReceptivoFornecedor = getPagamentoItemReceptivoFornecedor(venda.idVenda, idSeqItem);
                
                if (valItemReceptivoFornecedor == 0)
                {
                    removeContasItensReceptivoFornecedor(venda.idVenda, idSeqItem);
                    removeLanctosContasItemReembolso(venda.idVenda, drow["IDITEM"].ToString(), "FATPAGARITEM");

                }
                if (valItemReceptivoFornecedor > 0)
                {
                    // servTipo is reused for every row, so it is cleared before loading the
                    // service that decides the category filter below.
                    servTipo.AllClean();
                    servTipo.addWhere("idservico", drow["IDSERVICO"].ToString());
                    servTipo.CarregarObj();

                    int nAdt = Convert.ToInt32(drow["NADT"]);
                    int nChd = Convert.ToInt32(drow["NCHD"]);
                    int nColo = Convert.ToInt32(drow["NCOLO"]);
                    int nMidade = !string.IsNullOrEmpty(drow["NMIDADE"].ToString()) ? Convert.ToInt32(drow["NMIDADE"]) : 0;
                    // The supplier amount is the net item value minus what was paid directly. For
                    // example, 100 − 150 gives −50.
                    totalItem = Convert.ToDecimal(drow["NTOTALNET"]) - Convert.ToDecimal(drow["NPAGODIRETO"]);
                    decimal totalItemMO = Convert.ToDecimal(drow["NTOTALNETMO"]) - Convert.ToDecimal(drow["NPAGODIRETOMO"]);

                    // Zero amounts are skipped, and so are services whose category code is "A" or
                    // "H". Those items get no supplier payable.
                    if (totalItem != 0 && servTipo.dsCateg != "A" && servTipo.dsCateg != "H")
                    {
                        conta.addCampo("idtitulo", venda.idVenda, true);
                        conta.addCampo("idvenda", venda.idVenda, true);
                        conta.addCampo("idseqitens", idSeqItem, true);
                        conta.addCampo("idreembolsosreceptivos", idReembolsoReceptivo, true);
                        conta.addCampo("dsnfautorizacao", venda.nNotaFiscal, true);
                        conta.addCampo("idunidade", drow["IDUNIDADE"], true);
                        conta.addCampo("idempresa", drow["IDUNIDADE"], true);

                        conta.addCampo("dtemissao", Convert.ToDateTime(dataReembolso).ToString("yyyy-MM-dd"), true);
                        conta.addCampo("dtvencimento", Convert.ToDateTime(dataReembolso).ToString("yyyy-MM-dd"), true);
                        conta.addCampo("idescala", drow["IDESCALA"], true);
                        conta.addCampo("idmoeda", 1, true);
                        // A negative net is stored as a positive value with tpconta 2, and a
                        // positive net keeps tpconta 1. With the −50 example, the title is written
                        // as 50 with tpconta 2.
                        if (totalItem < 0)
                        {
                            conta.addCampo("vlfaturamo", totalItem * -1, true);
                            conta.addCampo("vltitulomo", totalItem * -1, true);
                            conta.addCampo("vlfatura", totalItem * -1, true);
                            conta.addCampo("vltitulo", totalItem * -1, true);
                            conta.addCampo("tpconta", 2, true);
                        }
                        else
                        {
                            conta.addCampo("vlfaturamo", totalItem, true);
                            conta.addCampo("vltitulomo", totalItem, true);
                            conta.addCampo("vlfatura", totalItem, true);
                            conta.addCampo("vltitulo", totalItem, true);
                            conta.addCampo("tpconta", 1, true);
                        }
                      
                        conta.addCampo("dsobservacao", obs, true);

                        conta.addCampo("idbanco", venda.idbanco, true);
                        conta.addCampo("idcreddev", drow["IDFORNECEDOR"], true);

                        // The service on the row is the sale's package id, while the title type
                        // below is resolved from the item's own service.
                        conta.addCampo("idservico", venda.IdPacote, true);
                        conta.addCampo("naberfech", 0, true);
                        
                        int tpTitCon = ttServ.buscaTipoTituloServico(drow["IDSERVICO"].ToString());
                        conta.addCampo("idtptitulo", tpTitCon, true);
                        conta.addCampo("idcategoria", 8, true);
                        conta.addCampo("dsnfautorizacao", drow["dslocalizadorhotel"], true);
                        conta.addCampo("dsoperacao", "FATPAGARITEM", true);
                        // The counterpart comes from category type 8. A missing record aborts the
                        // whole generation with an exception.
                        cat.addWhere("idtpcategoria", 8);
                        cat.Carregar();
                        if (!cat.temregistro)
                            throw new Exception("Não foi possível encontrar a conta contabil para a categoria 5");
                        conta.addCampo("idPartida", cat.getValor("idcontacontabil"), true);
                        conta.addCampo("idcentrocusto", venda.idCentroCusto, true);


                        // Installment number search as in the other generators: increment until no
                        // row of this sale uses it.
                        contaBusca.addWhere("idtitulo", venda.idVenda);
                        contaBusca.addWhere("nrparcelas", nrParcela);
                        contaBusca.Carregar();
                        while (contaBusca.temregistro)
                        {
                            contaBusca.WhereClean();
                            contaBusca.addWhere("idtitulo", venda.idVenda);
                            contaBusca.addWhere("nrparcelas", nrParcela = nrParcela + 1);
                            contaBusca.Carregar();
                        }
                        conta.addCampo("idparcela", nrParcela, true);
                        conta.addCampo("nrparcelas", nrParcela, true);
                        
                        conta.Insert(idUsuarioSession);
                        nrParcela += 1;
                        
                        conta.AllClean();
                        cat.AllClean();
                        contaBusca.AllClean();
                        // Runs after AllClean and passes the key read from conta after the insert,
                        // together with false for the recreate flag.
                        gerarLancamentoFornecedorOriginal(idReembolsoReceptivo, idUsuarioSession, conta.chave, false);
                    }
                }
            }
            // Returns conta.chave, not the installment counter, so its result cannot be fed back
            // as nrParcela the way the other generators' results can.
            return conta.chave;
        }


        /// <summary>
        /// Builds transfer (FATPAGARREPASSE) accounts for a receptive refund. nSistema selects
        /// between the full transfer value and a per-unit commission, and gerarcontasnamoeda
        /// selects whether the row keeps the item's currency. Rows are deleted when the transfer
        /// payment lookup returns zero and created when it is positive.
        /// </summary>
        public int gerarContasRepasseReembolsoReceptivo(cVendasEmissivo venda, int nrParcela, DataTable listaItens, int idUsuarioSession, int nSistema, string gerarcontasnamoeda, 
            int idseqitens, string dtVencimentoRepasse, string dataReembolso, int idReembolsoReceptivo)
        {
            cContas conta = new cContas(base.trasacao);
            cTipoCategoria cat = new cTipoCategoria(base.trasacao);
            cContas contaBusca = new cContas(base.trasacao);
            cTipoTitulo tipoTit = new cTipoTitulo(base.trasacao);

            string obs = paxPrincipalReceptivo(venda.idVenda);
            decimal totalItem = 0;
            foreach (DataRow drow in listaItens.Rows)
            {
                // As in the supplier case, processed rows are skipped only when no specific
                // idseqitens is given.
                if (drow["PROCESSADA"].ToString() == "1" && idseqitens == 0)
                {
                    continue;
                }
                // With nSistema = 1 the amount is the item's total transfer. Any other value uses
                // the commission per unit times the quantity. For example, 12.50 × 4 gives 50.
                if (nSistema == 1) //repasse
                {
                    totalItem = Convert.ToDecimal(drow["NTOTALREPASSE"]);
                }
                else //comissao
                {
                    totalItem = Convert.ToDecimal(drow["NCOMISSAOREPASSE"]) * Convert.ToInt32(drow["NQUANTIDADE"]); //comissao
                }
                int idSeqItem = (int)drow["IDSEQITENS"];
                int iditem = (int)drow["IDITEM"];
                // The amount is computed before this check but used only in the creation branch.
                decimal valorPago = GetPagamentoRepasse(venda.idVenda, idSeqItem);
                if (valorPago == 0)
                {
                    //removeConta
                    conta.AllClean();
                    // Deletes only this item's FATPAGARREPASSE accounts, then its entries of the
                    // same operation. The earlier AllClean keeps filters from a previous row out
                    // of this delete.
                    conta.addWhere("idvenda", venda.idVenda);
                    conta.addWhere("idseqitens", idSeqItem);
                    conta.addWhere("dsoperacao", "FATPAGARREPASSE");
                    conta.Delete(idUsuarioSession);

                    removeLanctosContasItemReembolso(venda.idVenda, drow["IDITEM"].ToString(), "FATPAGARREPASSE");
                }
                if (valorPago > 0)
                {
                    conta.AllClean();
                    conta.addCampo("idtitulo", venda.idVenda, true);
                    conta.addCampo("idvenda", venda.idVenda, true);
                    conta.addCampo("idseqitens", idSeqItem, true);
                    conta.addCampo("dsnfautorizacao", venda.nNotaFiscal, true);
                    // A negative amount is flipped to positive with tpconta 2, so every value
                    // written below is non-negative.
                    if (totalItem < 0)
                    {
                        conta.addCampo("tpconta", 2, true);
                        totalItem *= -1;
                    }
                    else
                    {
                        conta.addCampo("tpconta", 1, true);
                   }

                    conta.addCampo("idreembolsosreceptivos", idReembolsoReceptivo, true);
                    conta.addCampo("dtemissao", Convert.ToDateTime(dataReembolso).ToString("yyyy-MM-dd"), true);
                    conta.addCampo("dtvencimento", Convert.ToDateTime(dataReembolso).ToString("yyyy-MM-dd"), true);
                    // Transfer rows are booked to the item's unit. Commission rows are booked to
                    // the sale's company and also add dtemissao again, from the sale's emission
                    // date.
                    if (nSistema == 1)
                    {
                        conta.addCampo("idunidade", drow["IDUNIDADE"], true);
                        conta.addCampo("idempresa", drow["IDUNIDADE"], true);
                    }
                    else
                    {
                        conta.addCampo("idunidade", venda.idEmpresa, true);
                        conta.addCampo("idempresa", venda.idEmpresa, true);
                        conta.addCampo("dtemissao", venda.dDataEmissao, true);
                    }
                    // With the flag "1", the item's currency is kept. Foreign-currency values are
                    // always commission per unit times quantity, while local values use the amount
                    // computed above. Otherwise currency 1 is used with the same value everywhere.
                    if (gerarcontasnamoeda == "1")
                    {
                        conta.addCampo("idmoeda", drow["idMoeda"], true);
                        conta.addCampo("vlfaturamo", Convert.ToDecimal(drow["NCOMISSAOREPASSEMO"]) * Convert.ToInt32(drow["NQUANTIDADE"]), true);
                        conta.addCampo("vltitulomo", Convert.ToDecimal(drow["NCOMISSAOREPASSEMO"]) * Convert.ToInt32(drow["NQUANTIDADE"]), true);
                        conta.addCampo("vlfatura", totalItem, true);
                        conta.addCampo("vltitulo", totalItem, true);
                    }
                    else
                    {
                        conta.addCampo("idmoeda", 1, true);
                        conta.addCampo("vlfaturamo", totalItem, true);
                        conta.addCampo("vltitulomo", totalItem, true);
                        conta.addCampo("vlfatura", totalItem, true);
                        conta.addCampo("vltitulo", totalItem, true);
                    }
                    conta.addCampo("dsobservacao", obs, true);

                    // Bank is fixed at 1, and the party is the sale's client, with title type 2
                    // and category 1.
                    conta.addCampo("idbanco", 1, true);
                    conta.addCampo("idcreddev", venda.idCliente, true);

                    conta.addCampo("idservico", venda.IdPacote, true);
                    conta.addCampo("naberfech", 0, true);
                    conta.addCampo("idtptitulo", 2, true);
                    conta.addCampo("idcategoria", 1, true);
                    conta.addCampo("dsoperacao", "FATPAGARREPASSE", true);
                    cat.addWhere("idtpcategoria", 1);
                    cat.Carregar();
                    if (!cat.temregistro)
                        throw new Exception("Não foi possível encontrar a conta contabil para a categoria 1");
                    conta.addCampo("idPartida", cat.getValor("idcontacontabil"), true);
                    conta.addCampo("idcentrocusto", venda.idCentroCusto, true);


                    // Finds the first free installment number for this sale before inserting, and
                    // advances it afterwards.
                    contaBusca.addWhere("idtitulo", venda.idVenda);
                    contaBusca.addWhere("nrparcelas", nrParcela);
                    contaBusca.Carregar();
                    while (contaBusca.temregistro)
                    {
                        contaBusca.WhereClean();
                        contaBusca.addWhere("idtitulo", venda.idVenda);
                        contaBusca.addWhere("nrparcelas", nrParcela = nrParcela + 1);
                        contaBusca.Carregar();
                    }
                    conta.addCampo("idparcela", nrParcela, true);
                    conta.addCampo("nrparcelas", nrParcela, true);

                    conta.Insert(idUsuarioSession);
                    nrParcela += 1;

                    conta.AllClean();
                    cat.AllClean();
                    contaBusca.AllClean();
                    // The accounting step for the transfer gets the key read from conta after
                    // AllClean, with the recreate flag false.
                    gerarLancamentoRepasseOriginal(idReembolsoReceptivo, idUsuarioSession, conta.chave, false);
                }
            }
            // Unlike the supplier generator, this one returns the next installment number.
            return nrParcela;
        }

        /// <summary>
        /// Inserts one accounting entry for a commission account. The reduced account is chosen by
        /// operation and category, and the direction is chosen by the commission sign and
        /// recriarOriginal. It runs inside the given transaction, and the idConta argument links
        /// the entry to the account row just created.
        /// </summary>
        void gerarLancamentosReembolso(SqlTransaction transaction, int idvenda, int iditem, int idConta, int idUsuarioSession, int idUnidade, string dataReembolso, bool recriarOriginal, string dsOperacaoConta,
            int idReembolsoReceptivo, decimal totalComissao, string idPessoa, string idUnidadePartida, string siglaCategoria)
        {
            cLancamentos _lanc = new cLancamentos(transaction);
            cParametrosContabeis pc = new cParametrosContabeis(transaction);
            cContaContabeis cc = new cContaContabeis(transaction);

            // The unit's accounting parameters are required. Without them the method throws before
            // anything is written.
            pc.AllClean();
            pc.addWhere("idunidade", idUnidade);
            pc.Carregar();
            if (!pc.temregistro)
            {
                throw new Exception("Contas contábeis não parametrizadas.");
            }

            int reduzidoPagCom = 0;
            string contaConPagCom = "";
            if (pc.temregistro)
            {
                // Issuer commissions use the external-issuer account unless the category sigla
                // contains USUVI. Promoter and commercial use their own parameters. Any other
                // operation leaves the reduced account at 0.
                if (dsOperacaoConta == "FATPAGAREMISSOR")
                {
                    reduzidoPagCom = pc.getValorAsInt("nComEmissorExterno");
                    if (siglaCategoria.Contains("USUVI"))
                    {
                        reduzidoPagCom = pc.getValorAsInt("nComEmissor");
                    }
                }
                else if (dsOperacaoConta == "FATPAGARPROMOTOR")
                {
                    reduzidoPagCom = pc.getValorAsInt("nComPromotor");
                }
                else if (dsOperacaoConta == "FATPAGARCOMERCIAL")
                {
                    reduzidoPagCom = pc.getValorAsInt("nComComercial");
                }
                // The reduced account id is turned into its accounting code (dscodcontabil) for
                // the entry.
                cc.AllClean();
                cc.addWhere("idcontacontabil", reduzidoPagCom);
                cc.Carregar();
                contaConPagCom = cc.getValorAsString("dscodcontabil").ToString();
            }

            // Normalizing to yyyy-MM-dd makes the fixed substrings below valid: characters 5–6 are
            // the month and 0–3 the year.
            string dataFormat = Convert.ToDateTime(dataReembolso).ToString("yyyy-MM-dd");

            _lanc.AllClean();
            _lanc.addCampo("idvenda", idvenda, true);
            _lanc.addCampo("iditem", iditem, true);
            _lanc.addCampo("idunidade", idUnidade, true);
            _lanc.addCampo("idempresa", idUnidade, true);
            _lanc.addCampo("dtmovimento", dataFormat, true);
            _lanc.addCampo("dtCompetencia", dataFormat, true);
            _lanc.addCampo("dssistemagerou", "S", true);
            // The complement reads "COMISSAO MES MM/YYYY FATURA: 0", built from the refund date.
            _lanc.addCampo("dscomplemento", "COMISSAO MES " + dataFormat.Substring(5, 2) + "/" + dataFormat.Substring(0, 4) + " FATURA: " + 0, true);
            // The stored value is the absolute commission. The sign is expressed only through
            // dsoperacao below.
            var valor = totalComissao < 0 ? totalComissao * -1 : totalComissao;
            // Under a culture that uses a comma as the decimal separator, 12,50 is written as
            // 12.50, so the text always uses a dot.
            _lanc.addCampo("vlvalor", valor.ToString().Replace(",", "."), true);
            _lanc.addCampo("vlvalormo", valor.ToString().Replace(",", "."), true);
            _lanc.addCampo("idcontacontabil", contaConPagCom, true);
            _lanc.addCampo("idreduzido", reduzidoPagCom, true);
            _lanc.addCampo("idreembolsopago", idReembolsoReceptivo, true);
            _lanc.addCampo("nClassificacaoUsuario", "0", true);
            _lanc.addCampo("dsoperacaocontas", dsOperacaoConta, true);
            _lanc.addCampo("idconta", idConta, true);
            // Direction rule: when recreating the original, a negative commission is C and a
            // positive one is D. Otherwise the opposite applies, so a positive commission is C.
            if (recriarOriginal)
            {
                if (totalComissao < 0)
                {
                    _lanc.addCampo("dsoperacao", "C", true);
                }
                else
                {
                    _lanc.addCampo("dsoperacao", "D", true);
                }
            }
            else
            {
                if (totalComissao < 0)
                {
                    _lanc.addCampo("dsoperacao", "D", true);
                }
                else
                {
                    _lanc.addCampo("dsoperacao", "C", true);
                }
            }
            // The new entry's key is read into idl but not returned.
            _lanc.Insert(idUsuarioSession);
            string idl = _lanc.chave.ToString();
        }
        /// <summary>
        /// Builds commission payables for the promoter, issuer or commercial person of each item,
        /// chosen by dsTipoOperacao. For each created row it records an accounting entry through
        /// gerarLancamentosReembolso. Rows are removed when the person's payment lookup returns
        /// zero and created when it is positive. Returns the next installment number.
        /// </summary>
        public int gerarContasComissaoPessoaReembolsoReceptivo(cVendasEmissivo venda, int nrParcela, DataTable listaItens, int idUsuarioSession, int idseqitens, 
            string dataReembolso, string dsTipoOperacao, bool desaprovarReemReceptivo = false, int idReembolsoReceptivo=0)
        {
            int idseqitem = 0;
            int iditem = 0;
            decimal totalItem = 0;
            string idpessoa = "";
            decimal valor = 0;
            decimal valormo = 0;
            cContas conta = new cContas(base.trasacao);
            cTipoCategoria cat = new cTipoCategoria(base.trasacao);
            cContas contaBusca = new cContas(base.trasacao);
            cPessoas pessoa = new cPessoas(base.trasacao);
            cUsuario user = new cUsuario(trasacao);
            cTipoTitulo tipoTit = new cTipoTitulo(base.trasacao);

            // The observation is the principal passenger's name for the sale.
            cPaxReceptivo pax = new cPaxReceptivo(trasacao);
            pax.addWhere("idvenda", venda.idVenda);
            pax.addWhere("flprincipal", "SIM");
            pax.CarregarObj();
            string obs = pax.nmPax;
            foreach (DataRow drow in listaItens.Rows)
            {
                // The amounts are reset per row, so an unrecognized dsTipoOperacao leaves sigla
                // empty and the commission at zero.
                valor = 0;
                valormo = 0;
                string sigla = "";
                // Each operation maps to its own dsoperacao code, person column and commission
                // columns. The code is reused for removal, lookup and the entry's operation.
                if (dsTipoOperacao == "PROMOTOR")
                {
                    sigla = "FATPAGARPROMOTOR";
                    idpessoa = drow["IDPROMOTORITEM"].ToString();
                    valor = Convert.ToDecimal(drow["NCOMISSAOPROMOTOR"]);
                    valormo = Convert.ToDecimal(drow["NCOMISSAOPROMOTORMO"]);
                }
                if (dsTipoOperacao == "EMISSOR")
                {
                   sigla = "FATPAGAREMISSOR";
                    idpessoa = drow["IDEMISSORITEM"].ToString();
                    valor = Convert.ToDecimal(drow["NCOMISSAOEMISSOR"]);
                    valormo = Convert.ToDecimal(drow["NCOMISSAOEMISSORMO"]);
                }
                if (dsTipoOperacao == "COMERCIAL")
                {
                   sigla = "FATPAGARCOMERCIAL";
                    idpessoa = drow["IDCOMERCIALITEM"].ToString();
                    valor = Convert.ToDecimal(drow["NCOMISSAOCOMERCIAL"]);
                    valormo = Convert.ToDecimal(drow["NCOMISSAOCOMERCIALMO"]);
                }
                idseqitem = (int)drow["IDSEQITENS"];
                iditem = (int)drow["IDITEM"];
                // The payment lookup is per sale, item and operation code, so the three commission
                // types are tracked separately for the same item.
                var valorTotalItem = GetPagamentoPessoaReembolso(venda.idVenda, idseqitem, sigla);
                if (valorTotalItem == 0)
                {
                    removeContasComissaoPessoaReembolso(venda.idVenda, idseqitem, sigla);
                    removeLanctosContasItemReembolso(venda.idVenda, drow["IDITEM"].ToString(), sigla);
                }
                if (valorTotalItem > 0)
                {
                    // The commission total is the per-unit value times quantity, for example 15 ×
                    // 3 = 45. Zero totals create nothing.
                    totalItem = valor * Convert.ToDecimal(drow["NQUANTIDADE"]);
                    var totalItemMO = valormo * Convert.ToDecimal(drow["NQUANTIDADE"]);
                    if (totalItem != 0)
                    {
                        conta.addCampo("idtitulo", venda.idVenda, true);
                        conta.addCampo("idvenda", venda.idVenda, true);
                        conta.addCampo("idseqitens", idseqitem, true);
                        conta.addCampo("idreembolsosreceptivos", idReembolsoReceptivo, true);
                        conta.addCampo("dsnfautorizacao", venda.nNotaFiscal, true);
                        conta.addCampo("idmoeda", 1, true);
                        conta.addCampo("vlfaturamo", totalItem, true);
                        conta.addCampo("vltitulomo", totalItem, true);
                        conta.addCampo("vlfatura", totalItem, true);
                        conta.addCampo("vltitulo", totalItem, true);

                        conta.addCampo("dsobservacao", obs, true);

                        conta.addCampo("idbanco", venda.idbanco, true);
                        conta.addCampo("idunidade", drow["IDUNIDADE"], true);
                        conta.addCampo("idempresa", drow["IDUNIDADE"], true);
                        conta.addCampo("idcreddev", idpessoa, true);

                        conta.addCampo("idservico", drow["IDSERVICO"], true);
                        conta.addCampo("dsnfautorizacao", drow["dslocalizadorhotel"], true);
                        // The person's category list decides which accounting category the payable
                        // uses.
                        pessoa.AllClean();
                        pessoa.addWhere("idpessoa", idpessoa);
                        pessoa.Carregar();

                        // idCategoria is split on '-'. If any part equals USUVE that category is
                        // used, otherwise USUVI. For example, "X-USUVE" gives USUVE.
                        string tipoCat = "USUVI";
                        string[] cats = pessoa.getValorAsString("idCategoria").Split('-');
                        foreach (string c in cats)
                            if (c == "USUVE")
                                tipoCat = "USUVE";
                        cat.AllClean();
                        // Matches the category by sigla with a like filter. When no row matches,
                        // the whole generation aborts.
                        cat.addWhere("siglatpcategoria", tipoCat, "like", "AND");
                        cat.Carregar();
                        if (!cat.temregistro)
                            throw new Exception("Não foi possível encontrar a conta contabil para a categoria " + tipoCat);



                        conta.addCampo("dtemissao", Convert.ToDateTime(dataReembolso).ToString("yyyy-MM-dd"), true);
                        conta.addCampo("dtvencimento", Convert.ToDateTime(dataReembolso).ToString("yyyy-MM-dd"), true);
                        conta.addCampo("naberfech", 0, true);
                        conta.addCampo("dsoperacao", sigla, true);
                        conta.addCampo("tpconta", 1, true);
                        conta.addCampo("idPartida", cat.getValor("idcontacontabil"), true);
                        conta.addCampo("idcentrocusto", venda.idCentroCusto, true);
                        // Category id, counterpart account and title type all come from the
                        // matched category row.
                        conta.addCampo("idcategoria", cat.getValorAsInt("idtpcategoria"), true);

                        conta.addCampo("idtptitulo", cat.getValor("idtipotitulo"), true);
                       
                        // Finds the first free installment number for the sale, as in the other
                        // generators.
                        contaBusca.addWhere("idtitulo", venda.idVenda);
                        contaBusca.addWhere("nrparcelas", nrParcela);
                        contaBusca.Carregar();
                        while (contaBusca.temregistro)
                        {
                            contaBusca.WhereClean();
                            contaBusca.addWhere("idtitulo", venda.idVenda);
                            contaBusca.addWhere("nrparcelas", nrParcela = nrParcela + 1);
                            contaBusca.Carregar();
                        }
                        conta.addCampo("idparcela", nrParcela, true);
                        conta.addCampo("nrparcelas", nrParcela, true);

                        conta.Insert(idUsuarioSession);
                        nrParcela += 1;
                        // Called before AllClean, with the key of the account just inserted, the
                        // sale's company as the unit, the recreate flag false and the resolved
                        // category sigla. A positive commission is therefore booked as C.
                        gerarLancamentosReembolso(trasacao, venda.idVenda, iditem, conta.chave, idUsuarioSession, venda.idEmpresa, dataReembolso, false, sigla, idReembolsoReceptivo, totalItem, idpessoa, venda.idEmpresa.ToString(), tipoCat);

                        // Builders are cleared only after the accounting entry, so conta.chave is
                        // still the new account's key when it is passed above.
                        conta.AllClean();
                        cat.AllClean();
                        contaBusca.AllClean();
                    }
                }
            }
            // The next free installment number, ready to pass to a following generator.
            return nrParcela;
        }
        #endregion
    }
    #endregion
}
