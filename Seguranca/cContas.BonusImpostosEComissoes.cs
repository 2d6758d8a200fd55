/*
 * Builds payable entries (contas) for a sale's items: agency bonus, IRRF, IOF, promoter commission
 * and prepayment. Each method fills a field list on a cContas object with addCampo and inserts it.
 * Every method follows the same path: skip REEMBOLSO rows, ask whether the item's existing entry
 * already has payments, and delete and rebuild that entry only when it has none. The accounting
 * account for idPartida comes from a category record (5, 6 or 11), and each method throws if that
 * record is missing. Every helper object is built with the same trasacao field. Each method takes
 * the next installment number and returns the number after the last one it inserted, or the input
 * unchanged when it inserts nothing, so callers can thread it through a series of these calls.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Script.Serialization;

namespace Seguranca
{
    public partial class cContas : cGeradorSql
    {
        /// <summary>
        /// Creates the bonus payable (FATPAGARBONUS, category 6) for a sale and returns the next
        /// free installment number. With faturadotabelacv == "1" it writes one entry per
        /// non-reimbursement item from NADICBONUS and NADICBONUSMO. Otherwise it writes a single
        /// entry for the summed NADICBONUS. An item or sale whose bonus already has payments, per
        /// getPagamentosBonus, is left untouched.
        /// </summary>
        public int gerarContasBonusVenda(
            cVendasEmissivo venda, int nrParcela, DataTable listaItens, cParametrosContabeis param,
                int idUsuarioSession, string gerarcontasnamoeda, string faturadotabelacv)
        {
            decimal valorpagobonus = 0;
            decimal vlbonusitem = 0;
            decimal vlbonusitemmo = 0;
            // The client is loaded only so its dsRazao can go into the observation text built
            // below.
            cPessoas Pessoas = new cPessoas(trasacao);
            Pessoas.addWhere("idPessoa", venda.idCliente);
            Pessoas.Carregar();

            cDependentePessoa d_p = new cDependentePessoa(trasacao);
            d_p.addWhere("iddependente", venda.idAgente);
            d_p.Carregar();

            cTipoCategoria categoria = new cTipoCategoria(trasacao);
            categoria.addWhere("idtpcategoria", 6 /* comissão de Agencia */);
            categoria.Carregar();

            // This check runs before any removal, so a missing category 6 throws and leaves the
            // existing entries as they were.
            if (!categoria.temregistro)
            {
                throw new Exception("Não foi possível encontrar a conta contabil para a categoria 6 ");
            }

            // cr is reused for every insert. The AllClean at the start of each build drops the
            // fields of the previous entry.
            cContas cr = new cContas(trasacao);
            int idSeqItens = 0;
            string operacao = "";
            if (faturadotabelacv == "1")
            {
                foreach (DataRow row in listaItens.Rows)
                {
                    if (row["TIPOVENDA"].ToString() == "REEMBOLSO")
                    {
                        continue;
                    }
                    idSeqItens = (int)row["idSeqItens"];
                    vlbonusitem = Convert.ToDecimal(row["NADICBONUS"]);
                    vlbonusitemmo = Convert.ToDecimal(row["NADICBONUSMO"]);

                    // Only a positive paid total protects the item. A zero or negative total falls
                    // through to removal and rebuild.
                    valorpagobonus = getPagamentosBonus(venda.idVenda, idSeqItens);

                    if (valorpagobonus > 0)
                    {//possui contas a receber vinculada a conta atual. Nao sera feita alteração, somente no pagamento das contas vinculadas a ela
                        continue;
                    }
                    //Se o valor nao possui pagamento vinculado, pode apagar e recriar o bonus.
                    removeContasBonus(venda.idVenda, idSeqItens);
                    // A bonus now zero only removes the old entry; nothing new is inserted.
                    if (vlbonusitem == 0)
                    {//valor de bonus esta zerado
                        continue;
                    }
                    cr.AllClean();
                    cr.addCampo("idtitulo", venda.idVenda, true);
                    cr.addCampo("idvenda", venda.idVenda, true);
                    operacao = "FATPAGARBONUS";
                    cr.addCampo("dsoperacao", operacao, true);

                    // An item id of 0 or below is left out of the record, so the entry is keyed by
                    // the sale alone.
                    if (idSeqItens > 0)
                    {
                        cr.addCampo("idseqitens", idSeqItens, true);
                    }

                    // dsSolicitante is cut to its first 50 characters; for example, a 64-character
                    // value keeps characters 1 to 50. A null or empty value stores null.
                    cr.addCampo("dsnfautorizacao", String.IsNullOrEmpty(venda.dsSolicitante) ? null : venda.dsSolicitante.Length <= 50 ? venda.dsSolicitante : venda.dsSolicitante.Substring(0, 50), true);
                    // Emission date and due date both take the item's emission date, formatted as
                    // yyyy-MM-dd.
                    cr.addCampo("dtemissao", Convert.ToDateTime(row["DDATAEMISSAOITEM"]).ToString("yyyy-MM-dd"), true);
                    cr.addCampo("dtvencimento", Convert.ToDateTime(row["DDATAEMISSAOITEM"]).ToString("yyyy-MM-dd"), true);

                    // With gerarcontasnamoeda == "1" the entry keeps the item's currency and its
                    // separate foreign-currency bonus. Otherwise it is booked in currency 1 and
                    // the MO fields repeat the local value.
                    if (gerarcontasnamoeda == "1")
                    {
                        cr.addCampo("idmoeda", row["idmoeda"].ToString(), true);
                        cr.addCampo("vltitulo", vlbonusitem, true);
                        cr.addCampo("vlfatura", vlbonusitem, true);
                        cr.addCampo("vltitulomo", vlbonusitemmo, true);
                        cr.addCampo("vlfaturamo", vlbonusitemmo, true);
                    }
                    else
                    {
                        cr.addCampo("idmoeda", 1, true);
                        cr.addCampo("vltitulo", vlbonusitem, true);
                        cr.addCampo("vlfatura", vlbonusitem, true);
                        cr.addCampo("vltitulomo", vlbonusitem, true);
                        cr.addCampo("vlfaturamo", vlbonusitem, true);
                    }

                    // The observation reads "(idCliente) " followed by the client's dsRazao, a
                    // comma and dsSolicitante. For example, client 120 gives "(120) " then the
                    // razão, a comma and the solicitante.
                    string obs = "(" + venda.idCliente + ") " + Pessoas.getValor("dsRazao");
                    obs += "," + venda.dsSolicitante;
                    cr.addCampo("dsobservacao", obs, true);
                    cr.addCampo("idbanco", venda.idbanco, true);
                    // The creditor is param.nForBonus for every bonus entry.
                    cr.addCampo("idcreddev", param.nForBonus, true);
                    cr.addCampo("idservico", venda.IdPacote, true);
                    cr.addCampo("idunidade", venda.idEmpresa, true);
                    cr.addCampo("idempresa", venda.idEmpresa, true);
                    cr.addCampo("naberfech", 0, true);
                    cr.addCampo("tpconta", 2, true);/*2 débito, 1 crédito*/
                    cr.addCampo("idtptitulo", 3, true);
                    cr.addCampo("idcategoria", 6, true);
                    // idPartida is category 6's idcontacontabil, loaded at the top of the method.
                    cr.addCampo("idPartida", categoria.getValor("idcontacontabil"), true);
                    cr.addCampo("idcentrocusto", venda.idCentroCusto, true);

                    // Probes for the first installment number that no existing row under this
                    // sale's idtitulo uses, starting at nrParcela and moving on by one for each
                    // hit. For example, with nrParcela 3 and rows already at 3 and 4, the entry
                    // gets 5 and the method continues from 6.
                    cContas cpagto = new cContas(trasacao);
                    cpagto.addWhere("idtitulo", venda.idVenda);
                    cpagto.addWhere("nrparcelas", nrParcela);
                    cpagto.Carregar();
                    while (cpagto.temregistro)
                    {
                        cpagto.WhereClean();
                        cpagto.addWhere("idtitulo", venda.idVenda);
                        cpagto.addWhere("nrparcelas", ++nrParcela);
                        cpagto.Carregar();
                    }
                    // idparcela and nrparcelas carry the same number.
                    cr.addCampo("idparcela", nrParcela, true);
                    cr.addCampo("nrparcelas", nrParcela, true);
                    cr.Insert(idUsuarioSession);
                    // Advances past the number just used, so the next item's probe starts there.
                    nrParcela++;
                }
            }
            else
            {//buscando o valor total dos itens
                // In the aggregated path only the NADICBONUS values are summed; for example, items
                // with 40 and 60 plus a REEMBOLSO with 25 give 100. NADICBONUSMO and per-item
                // dates are not used here.
                foreach (DataRow row in listaItens.Rows)
                {//percorre lista de itens para somar o bonus
                 //somente para itens tipo diferente de reembolso
                    if (row["TIPOVENDA"].ToString() == "REEMBOLSO")
                    {
                        continue;
                    }

                    vlbonusitem += Convert.ToDecimal(row["NADICBONUS"]);
                }

                // Item 0 asks for payments at sale level. idSeqItens is never assigned in this
                // branch and is still 0, so the removal below uses the same sale-level key.
                valorpagobonus = getPagamentosBonus(venda.idVenda, 0);
                if (valorpagobonus == 0)
                {
                    removeContasBonus(venda.idVenda, idSeqItens);
                }

                // A zero or negative total, or any paid amount, inserts nothing. When payments
                // exist, the old entry also stays, because the removal above was skipped.
                if (vlbonusitem > 0 && valorpagobonus == 0)
                {
                    cr.AllClean();
                    cr.addCampo("idtitulo", venda.idVenda, true);
                    cr.addCampo("idvenda", venda.idVenda, true);
                    operacao = "FATPAGARBONUS";
                    cr.addCampo("dsoperacao", operacao, true);


                    // In this path dsSolicitante is cut to 30 characters rather than 50.
                    cr.addCampo("dsnfautorizacao", String.IsNullOrEmpty(venda.dsSolicitante) ? null : venda.dsSolicitante.Length <= 30 ? venda.dsSolicitante : venda.dsSolicitante.Substring(0, 30), true);

                    // The sale's dDataEmissao is passed as it is, not formatted to yyyy-MM-dd as
                    // in the per-item path. The entry is always in currency 1.
                    cr.addCampo("dtemissao", venda.dDataEmissao, true);
                    cr.addCampo("dtvencimento", venda.dDataEmissao, true);
                    cr.addCampo("idmoeda", 1, true);
                    string obs = "(" + venda.idCliente + ") " + Pessoas.getValor("dsRazao");
                    obs += "," + venda.dsSolicitante;
                    cr.addCampo("dsobservacao", obs, true);
                    cr.addCampo("idbanco", venda.idbanco, true);
                    cr.addCampo("idcreddev", param.nForBonus, true);
                    cr.addCampo("idservico", venda.IdPacote, true);
                    cr.addCampo("idunidade", venda.idEmpresa, true);
                    cr.addCampo("idempresa", venda.idEmpresa, true);
                    cr.addCampo("naberfech", 0, true);
                    cr.addCampo("tpconta", 2, true);/*2 débito, 1 crédito*/
                    cr.addCampo("idtptitulo", 3, true);
                    cr.addCampo("vltitulo", vlbonusitem, true);
                    cr.addCampo("vltitulomo", vlbonusitem, true);
                    cr.addCampo("vlfatura", vlbonusitem, true);
                    cr.addCampo("vlfaturamo", vlbonusitem, true);
                    cr.addCampo("idcategoria", 6, true);
                    cr.addCampo("idPartida", categoria.getValor("idcontacontabil"), true);
                    cr.addCampo("idcentrocusto", venda.idCentroCusto, true);

                    // Uses the same free-installment probe as the per-item path.
                    cContas cpagto = new cContas(trasacao);
                    cpagto.addWhere("idtitulo", venda.idVenda);
                    cpagto.addWhere("nrparcelas", nrParcela);
                    cpagto.Carregar();
                    while (cpagto.temregistro)
                    {
                        cpagto.WhereClean();
                        cpagto.addWhere("idtitulo", venda.idVenda);
                        cpagto.addWhere("nrparcelas", ++nrParcela);
                        cpagto.Carregar();
                    }
                    cr.addCampo("idparcela", nrParcela, true);
                    cr.addCampo("nrparcelas", nrParcela, true);
                    cr.Insert(idUsuarioSession);
                    nrParcela++;
                }
            }
            // Returns the next unused installment number, or the input when nothing was inserted.
            return nrParcela;
        }

        /// <summary>
        /// Creates one IRRF payable (FATPAGARIRRF, idtptitulo 4, category 6) for each
        /// non-reimbursement item that has unpaid, non-zero NVALORIRRF, and returns the next
        /// installment number. When param.nForIRRF is zero or negative it does nothing and returns
        /// nrParcela unchanged. Otherwise that value is the creditor and is also passed when
        /// removing old entries.
        /// </summary>
        public int gerarContasIRRFVenda(
        cVendasEmissivo venda, int nrParcela,
        DataTable listaItens, cParametrosContabeis param, int idUsuarioSession, string gerarcontasnamoeda)
        {
            int idCrEvento = param.nForIRRF;
            int idSeqItens = 0;
            decimal vlirrfitem;
            vlirrfitem = 0;
            string observacao = "";
            if (idCrEvento > 0)
            {
                // cp and cpagto are created once and reused across items. The AllClean calls at
                // the end of each iteration reset them. The skip branches go back to the loop
                // before any field is added, so no stale field reaches the next insert.
                cContas cp = new cContas(trasacao);
                cTipoCategoria categoria = new cTipoCategoria(trasacao);
                cContas cpagto = new cContas(trasacao);

                categoria.addWhere("idtpcategoria", 6);
                categoria.Carregar();

                if (!categoria.temregistro)
                {
                    throw new Exception("Não foi possível encontrar a conta contabil para a categoria 6");
                }

                // The account is read once before the loop, so clearing categoria at the end of
                // each item does not lose it.
                string idContaContabil = categoria.getValorAsString("idcontacontabil");

                foreach (DataRow row in listaItens.Rows)
                {//percorre lista de itens, somente para itens diferentes de reembolso
                    if (row["TIPOVENDA"].ToString() == "REEMBOLSO")
                    {
                        continue;
                    }
                    idSeqItens = (int)row["IDSEQITENS"];
                    // The direct unboxing requires NVALORIRRF to hold a decimal; a DBNull value
                    // throws InvalidCastException.
                    vlirrfitem = (decimal)row["NVALORIRRF"];

                    // Any non-zero paid amount, positive or negative, keeps the item's existing
                    // IRRF entry and creates no new one.
                    if (getPagamentosImposto(venda.idVenda, idSeqItens, "FATPAGARIRRF") != 0)
                    {//possui pagamento vinculado a conta atual. Nao sera feita alteração
                        continue;
                    }
                    // This line is reached only when nothing is paid. The old IRRF entries for the
                    // item are removed first, so a changed value replaces them instead of adding a
                    // second entry, and a zero value leaves the item with none.
                    removeContasPagamentoImposto(venda.idVenda, idCrEvento, idSeqItens, "FATPAGARIRRF");
                    if (vlirrfitem == 0)
                    {//valor do imposto esta zerado
                        continue;
                    }
                    cp.addCampo("idtitulo", venda.idVenda, true);
                    cp.addCampo("idvenda", venda.idVenda, true);
                    // Here the authorization field holds the sale's nNotaFiscal, whereas the bonus
                    // entries use dsSolicitante.
                    cp.addCampo("dsnfautorizacao", venda.nNotaFiscal, true);
                    cp.addCampo("dtemissao", Convert.ToDateTime(row["DDATAEMISSAOITEM"]).ToString("yyyy-MM-dd"), true);
                    cp.addCampo("dtvencimento", Convert.ToDateTime(row["DDATAEMISSAOITEM"]).ToString("yyyy-MM-dd"), true);

                    // With gerarcontasnamoeda == "1" the MO fields come from NVALORIRRFMO, which
                    // must also be a decimal. Otherwise all four values are NVALORIRRF and the
                    // currency is 1.
                    if (gerarcontasnamoeda == "1")
                    {
                        cp.addCampo("idmoeda", row["idMoeda"], true);
                        cp.addCampo("vltitulo", vlirrfitem, true);
                        cp.addCampo("vlfatura", vlirrfitem, true);
                        cp.addCampo("vlfaturamo", (decimal)row["NVALORIRRFMO"], true);
                        cp.addCampo("vltitulomo", (decimal)row["NVALORIRRFMO"], true);
                    }
                    else
                    {
                        cp.addCampo("vltitulo", vlirrfitem, true);
                        cp.addCampo("vlfatura", vlirrfitem, true);
                        cp.addCampo("vlfaturamo", vlirrfitem, true);
                        cp.addCampo("vltitulomo", vlirrfitem, true);
                        cp.addCampo("idmoeda", 1, true);
                    }
                    // For example, sale 5012, item 3 gives "Venda: 5012, Item: 3".
                    observacao = "Venda: " + venda.idVenda.ToString() + ", Item: " + idSeqItens.ToString();
                    cp.addCampo("dsobservacao", observacao, true);
                    cp.addCampo("idbanco", venda.idbanco, true);
                    cp.addCampo("dsoperacao", "FATPAGARIRRF", true);

                    if (idCrEvento != 0)
                    {
                        cp.addCampo("idcreddev", idCrEvento, true);
                    }

                    cp.addCampo("idservico", venda.IdPacote, true);
                    cp.addCampo("idunidade", venda.idEmpresa, true);
                    cp.addCampo("idempresa", venda.idEmpresa, true);
                    cp.addCampo("naberfech", 0, true);
                    cp.addCampo("tpconta", 2, true);/*2 débito, 1 crédito*/
                    cp.addCampo("idtptitulo", 4, true);
                    cp.addCampo("idcategoria", 6, true);
                    cp.addCampo("idPartida", idContaContabil, true);
                    cp.addCampo("idcentrocusto", venda.idCentroCusto, true);
                    // Uses the same free-installment probe, skipping every number already used
                    // under this sale's idtitulo.
                    cpagto.addWhere("idtitulo", venda.idVenda);
                    cpagto.addWhere("nrparcelas", nrParcela);
                    cpagto.Carregar();
                    while (cpagto.temregistro)
                    {
                        cpagto.WhereClean();
                        cpagto.addWhere("idtitulo", venda.idVenda);
                        cpagto.addWhere("nrparcelas", ++nrParcela);
                        cpagto.Carregar();
                    }
                    cp.addCampo("idparcela", nrParcela, true);
                    cp.addCampo("nrparcelas", nrParcela, true);
                    cp.addCampo("idSeqItens", idSeqItens, true);
                    //campos utilizados no agrupamento do imposto
                    cp.addCampo("DataIn", Convert.ToDateTime(row["DDATAIN"]).ToString("yyyy-MM-dd"), true);
                    // Both dates must be present. Convert.ToDateTime throws on DBNull, and this
                    // method does not check them first.
                    cp.addCampo("DataOut", Convert.ToDateTime(row["DDATAOUT"]).ToString("yyyy-MM-dd"), true);
                    cp.addCampo("PaxPrincipal", (object)row["PaxPrincipal"], true);
                    cp.Insert(idUsuarioSession);
                    nrParcela++;
                    // Clears the reused objects for the next item. Without this, cpagto's where
                    // clauses would pile up onto the next probe and cp would carry this entry's
                    // fields.
                    cp.AllClean();
                    categoria.AllClean();
                    cpagto.AllClean();
                }
            }//if
            return nrParcela;
        }

        /// <summary>
        /// Creates one IOF payable (FATPAGARIOF, category 6) for each non-reimbursement item with
        /// unpaid, non-zero NVALORIOF, and returns the next installment number. It follows the same
        /// steps as the IRRF method. It is gated on, and credits, the same param.nForIRRF value.
        /// The title type comes from the parameter named tptituloIOF, and the method throws when
        /// either category 6 or that parameter is missing.
        /// </summary>
        public int gerarContasIOFVenda(
        cVendasEmissivo venda, int nrParcela,
        DataTable listaItens, cParametrosContabeis param, int idUsuarioSession, string gerarcontasnamoeda)
        {
            int idCrEvento = param.nForIRRF;
            int idSeqItens = 0;
            decimal vlioftem;
            vlioftem = 0;
            string observacao = "";
            if (idCrEvento > 0)
            {
                cContas cp = new cContas(trasacao);
                cTipoCategoria categoria = new cTipoCategoria(trasacao);
                cContas cpagto = new cContas(trasacao);
                // prm is loaded once before the loop and supplies idtptitulo from its vlparametro.
                cParametros prm = new cParametros(trasacao);

                categoria.addWhere("idtpcategoria", 6);
                categoria.Carregar();

                if (!categoria.temregistro)
                {
                    throw new Exception("Não foi possível encontrar a conta contabil para a categoria 6");
                }

                string idContaContabil = categoria.getValorAsString("idcontacontabil");

                prm.addWhere("nmparametro", "tptituloIOF");
                prm.Carregar();

                if (!prm.temregistro)
                {
                    throw new Exception("Não foi possível encontrar o parametro do tipo de titulo IOF");
                }

                foreach (DataRow row in listaItens.Rows)
                {//percorre lista de itens, somente para itens diferentes de reembolso
                    if (row["TIPOVENDA"].ToString() == "REEMBOLSO")
                    {
                        continue;
                    }

                    // The value is reset for each item. A null NVALORIOF leaves it at 0, so
                    // without the reset the previous item's IOF would be reused.
                    vlioftem = 0;
                    idSeqItens = (int)row["IDSEQITENS"];
                    // DBNull.ToString() is empty, so a null IOF counts as 0. After the removal
                    // below, such an item gets no entry.
                    if (!String.IsNullOrEmpty(row["NVALORIOF"].ToString()))
                    {
                        vlioftem = (decimal)row["NVALORIOF"];
                    }

                    // Any recorded IOF payment for the item keeps its entry and skips the item.
                    if (getPagamentosImposto(venda.idVenda, idSeqItens, "FATPAGARIOF") != 0)
                    {//possui pagamento vinculado a conta atual. Nao sera feita alteração
                        continue;
                    }
                    removeContasPagamentoImposto(venda.idVenda, idCrEvento, idSeqItens, "FATPAGARIOF");
                    if (vlioftem == 0)
                    {//valor do imposto esta zerado
                        continue;
                    }
                    cp.addCampo("idtitulo", venda.idVenda, true);
                    cp.addCampo("idvenda", venda.idVenda, true);
                    cp.addCampo("dsnfautorizacao", venda.nNotaFiscal, true);
                    cp.addCampo("dtemissao", Convert.ToDateTime(row["DDATAEMISSAOITEM"]).ToString("yyyy-MM-dd"), true);
                    cp.addCampo("dtvencimento", Convert.ToDateTime(row["DDATAEMISSAOITEM"]).ToString("yyyy-MM-dd"), true);

                    if (gerarcontasnamoeda == "1")
                    {
                        cp.addCampo("idmoeda", row["idMoeda"], true);
                        cp.addCampo("vltitulo", vlioftem, true);
                        cp.addCampo("vlfatura", vlioftem, true);
                        // NVALORIOFMO is unboxed without a null check, so it must be a decimal
                        // when gerarcontasnamoeda is "1".
                        cp.addCampo("vlfaturamo", (decimal)row["NVALORIOFMO"], true);
                        cp.addCampo("vltitulomo", (decimal)row["NVALORIOFMO"], true);
                    }
                    else
                    {
                        cp.addCampo("vltitulo", vlioftem, true);
                        cp.addCampo("vlfatura", vlioftem, true);
                        cp.addCampo("vlfaturamo", vlioftem, true);
                        cp.addCampo("vltitulomo", vlioftem, true);
                        cp.addCampo("idmoeda", 1, true);
                    }
                    observacao = "Venda: " + venda.idVenda.ToString() + ", Item: " + idSeqItens.ToString();
                    cp.addCampo("dsobservacao", observacao, true);
                    cp.addCampo("idbanco", venda.idbanco, true);
                    cp.addCampo("dsoperacao", "FATPAGARIOF", true);

                    if (idCrEvento != 0)
                    {
                        cp.addCampo("idcreddev", idCrEvento, true);
                    }

                    cp.addCampo("idservico", venda.IdPacote, true);
                    cp.addCampo("idunidade", venda.idEmpresa, true);
                    cp.addCampo("idempresa", venda.idEmpresa, true);
                    cp.addCampo("naberfech", 0, true);
                    cp.addCampo("tpconta", 2, true);/*2 débito, 1 crédito*/
                    // getValorAsInt reads the parameter's vlparametro as the title type for every
                    // IOF entry.
                    cp.addCampo("idtptitulo", prm.getValorAsInt("vlparametro"), true);
                    cp.addCampo("idcategoria", 6, true);
                    cp.addCampo("idPartida", idContaContabil, true);
                    cp.addCampo("idcentrocusto", venda.idCentroCusto, true);
                    // Uses the same free-installment probe under this sale's idtitulo.
                    cpagto.addWhere("idtitulo", venda.idVenda);
                    cpagto.addWhere("nrparcelas", nrParcela);
                    cpagto.Carregar();

                    while (cpagto.temregistro)
                    {
                        cpagto.WhereClean();
                        cpagto.addWhere("idtitulo", venda.idVenda);
                        cpagto.addWhere("nrparcelas", ++nrParcela);
                        cpagto.Carregar();
                    }
                    cp.addCampo("idparcela", nrParcela, true);
                    cp.addCampo("nrparcelas", nrParcela, true);
                    cp.addCampo("idSeqItens", idSeqItens, true);
                    //campos utilizados no agrupamento do imposto
                    cp.addCampo("DataIn", Convert.ToDateTime(row["DDATAIN"]).ToString("yyyy-MM-dd"), true);
                    cp.addCampo("DataOut", Convert.ToDateTime(row["DDATAOUT"]).ToString("yyyy-MM-dd"), true);
                    cp.addCampo("PaxPrincipal", (object)row["PaxPrincipal"], true);
                    cp.Insert(idUsuarioSession);
                    nrParcela++;
                    // Resets the reused objects so the next item starts with no fields and no
                    // where clauses.
                    cp.AllClean();
                    categoria.AllClean();
                    cpagto.AllClean();
                }
            }//if
            return nrParcela;
        }

        /// <summary>
        /// Creates one promoter-commission payable (category 11, idtptitulo 9) for each
        /// non-reimbursement item and returns the next installment number. The commission is
        /// quantity times unit commission. The promoter, dates and unit depend on venda.nSistema. A
        /// vpromotorfixo other than "0" forces one promoter for all items.
        /// </summary>
        public int gerarContasComissaoPromotor(
               cVendasEmissivo venda, int nrParcela, DataTable listaItens, cParametrosContabeis parametrosContabeis, int idUsuarioSession, string gerarcontasnamoeda, string vpromotorfixo = "0")
        {
            int idSeqItens = 0;
            decimal valorpagocomissao = 0;
            decimal vlcomissao = 0;
            string observacao = "";
            cContas cp = new cContas(trasacao);
            cTipoCategoria categoria = new cTipoCategoria(trasacao);
            cContas cpagto = new cContas(trasacao);

            categoria.addWhere("idtpcategoria", 11/* comissão de promotor */);
            categoria.Carregar();

            if (!categoria.temregistro)
            {
                throw new Exception("Não foi possível encontrar a conta contabil para a categoria 11");
            }

            string idcontaContabil = categoria.getValorAsString("idcontacontabil");

            foreach(DataRow row in listaItens.Rows)
            {
                if (row["TIPOVENDA"].ToString() == "REEMBOLSO")
                {
                    continue;
                }
                // The promoter is chosen and the last matching rule wins: first the sale's
                // promoter, then the item's IDPROMOTORITEM when nSistema is 1, then vpromotorfixo
                // when it is not "0". An empty result becomes "0". For example, nSistema 1 with a
                // null IDPROMOTORITEM and no fixed promoter gives "0".
                string vpromotor = venda.idPromotor.ToString();
                if (venda.nSistema == 1)
                {
                    vpromotor = row["IDPROMOTORITEM"].ToString();
                }
                if (vpromotorfixo != "0")
                {
                    vpromotor = vpromotorfixo.ToString();
                }
                if (String.IsNullOrEmpty(vpromotor))
                {
                    vpromotor = "0";
                }
                idSeqItens = (int)row["IDSEQITENS"];
                // For example, NQUANTIDADE 3 and NCOMISSAOPROMOTOR 25.00 give 75.00.
                vlcomissao = Convert.ToDecimal(row["NQUANTIDADE"]) * Convert.ToDecimal(row["NCOMISSAOPROMOTOR"]);
                // vpromotor must be numeric, or Convert.ToInt32 throws FormatException. The
                // payment lookup and the removal are both keyed by sale, item and this promoter.
                valorpagocomissao = getPagamentosPromotor(venda.idVenda, idSeqItens, Convert.ToInt32(vpromotor));
                if (valorpagocomissao == 0)
                {
                    removeContasComissaoPromotor(venda.idVenda, idSeqItens, Convert.ToInt32(vpromotor));
                }
                // Nothing is inserted for a zero commission or when payments exist. In the second
                // case the old entry was also kept, because the removal was skipped.
                if ((vlcomissao == 0) || (vlcomissao == -0) || (valorpagocomissao != 0))
                {
                    continue;
                }// se vlcomissao == 0 ou -0.00, nem faz a conta
                observacao = "Venda: " + venda.idVenda.ToString() + ", Item: " + idSeqItens.ToString();
                cp.addCampo("idtitulo", venda.idVenda, true);
                cp.addCampo("idvenda", venda.idVenda, true);
                cp.addCampo("dsnfautorizacao", venda.nNotaFiscal, true);
                // With nSistema 1, unit and company come from the row's IDUNIDADE. Each date is
                // set only when its column is filled, and a missing one is left out of the record.
                if (venda.nSistema == 1)
                {
                    cp.addCampo("idunidade", row["IDUNIDADE"], true);
                    cp.addCampo("idempresa", row["IDUNIDADE"], true);
                    if (!String.IsNullOrEmpty(row["DATAAPRESENTACAO"].ToString()))
                    {
                        cp.addCampo("dtvencimento", Convert.ToDateTime(row["DATAAPRESENTACAO"]).ToString("yyyy-MM-dd"), true);
                    }
                    if (!String.IsNullOrEmpty(row["DDATARESERVA"].ToString()))
                    {
                        cp.addCampo("dtemissao", Convert.ToDateTime(row["DDATARESERVA"]).ToString("yyyy-MM-dd"), true);
                    }
                }
                else
                {
                    cp.addCampo("dtemissao", Convert.ToDateTime(row["DDATAEMISSAOITEM"]).ToString("yyyy-MM-dd"), true);
                    // The due date falls back to the item's emission date when DVENCIMENTOPROMOTOR
                    // is empty.
                    cp.addCampo("dtvencimento", (!String.IsNullOrEmpty(row["DVENCIMENTOPROMOTOR"].ToString()) ? Convert.ToDateTime(row["DVENCIMENTOPROMOTOR"]).ToString("yyyy-MM-dd") : Convert.ToDateTime(row["DDATAEMISSAOITEM"]).ToString("yyyy-MM-dd")), true);
                    cp.addCampo("idunidade", venda.idEmpresa, true);
                    cp.addCampo("idempresa", venda.idEmpresa, true);
                }
                // The creditor is the chosen promoter id, passed as a string.
                cp.addCampo("idcreddev", vpromotor, true);
                cp.addCampo("dsoperacao", "FATPROMOTOR", true);
                if (gerarcontasnamoeda == "1")
                {
                    cp.addCampo("idmoeda", row["idMoeda"], true);
                    cp.addCampo("vltitulo", vlcomissao, true);
                    cp.addCampo("vlfatura", vlcomissao, true);
                    // Foreign-currency values use the same quantity times NCOMISSAOPROMOTORMO; for
                    // example, 3 × 5.00 = 15.00.
                    cp.addCampo("vlfaturamo", (Convert.ToDecimal(row["NQUANTIDADE"]) * Convert.ToDecimal(row["NCOMISSAOPROMOTORMO"])), true);
                    cp.addCampo("vltitulomo", (Convert.ToDecimal(row["NQUANTIDADE"]) * Convert.ToDecimal(row["NCOMISSAOPROMOTORMO"])), true);
                }
                else
                {
                    cp.addCampo("idmoeda", 1, true);
                    cp.addCampo("vltitulo", vlcomissao, true);
                    cp.addCampo("vltitulomo", vlcomissao, true);
                    cp.addCampo("vlfatura", vlcomissao, true);
                    cp.addCampo("vlfaturamo", vlcomissao, true);
                }
                cp.addCampo("dsobservacao", observacao, true);
                // The bank is fixed at 1 here, whereas the other methods use venda.idbanco.
                cp.addCampo("idbanco", 1, true);
                cp.addCampo("idservico", venda.IdPacote, true);
                cp.addCampo("naberfech", 0, true);
                cp.addCampo("tpconta", 2, true);/*2 débito, 1 crédito*/
                cp.addCampo("idtptitulo", 9, true);
                cp.addCampo("idcategoria", 11, true);
                cp.addCampo("idPartida", idcontaContabil.ToString(), true);
                cp.addCampo("idcentrocusto", venda.idCentroCusto, true);

                // Uses the same free-installment probe under this sale's idtitulo.
                cpagto.addWhere("idtitulo", venda.idVenda);
                cpagto.addWhere("nrparcelas", nrParcela);
                cpagto.Carregar();

                while (cpagto.temregistro)
                {
                    cpagto.WhereClean();
                    cpagto.addWhere("idtitulo", venda.idVenda);
                    cpagto.addWhere("nrparcelas", ++nrParcela);
                    cpagto.Carregar();
                }
                cp.addCampo("idparcela", nrParcela, true);
                cp.addCampo("nrparcelas", nrParcela, true);

                cp.addCampo("idSeqItens", idSeqItens, true);
                cp.addCampo("dsoperacao", "FATPAGARPROMOTOR", true);
                //campos utilizados no agrupamento do imposto
                if (!String.IsNullOrEmpty(row["DDATAIN"].ToString()))
                {
                    // DataIn and DataOut are added only when present, so items without stay dates
                    // can still be inserted.
                    cp.addCampo("DataIn", Convert.ToDateTime(row["DDATAIN"]).ToString("yyyy-MM-dd"), true);
                }
                if (!String.IsNullOrEmpty(row["DDATAOUT"].ToString()))
                {
                    cp.addCampo("DataOut", Convert.ToDateTime(row["DDATAOUT"]).ToString("yyyy-MM-dd"), true);
                }
                cp.addCampo("PaxPrincipal", (object)row["PaxPrincipal"], true);
                cp.Insert(idUsuarioSession);
                nrParcela++;
                // Resets the reused objects before the next item.
                cp.AllClean();
                categoria.AllClean();
                cpagto.AllClean();
            }//foreach
            return nrParcela;
        }

        /// <summary>
        /// Creates one PREPAGAMENTO payable (category 5, idtptitulo 7) for each non-reimbursement
        /// item with unpaid, non-zero NVALORPREPAGTO, crediting the item's IDFORNECEDOR. The amount
        /// is converted through funcoes.calculacambio using the prepayment currency and the
        /// supplier's exchange rate. A currency-1 entry stores the converted value in every amount
        /// field. Any other currency keeps the original amount in the MO fields.
        /// </summary>
        public int gerarContasPrePagamento(
        cVendasEmissivo venda, int nrParcela,
        DataTable listaItens, cParametrosContabeis parametrosContabeis, int idUsuarioSession, string gerarcontasnamoeda)
        {
            int idSeqItens = 0;
            decimal valorpago = 0;
            decimal vlPagar = 0;
            cContas cp = new cContas(trasacao);
            cTipoCategoria categoria = new cTipoCategoria(trasacao);
            cContas cpagto = new cContas(trasacao);

            categoria.addWhere("idtpcategoria", 5/* prepagamento */);
            categoria.Carregar();

            if (!categoria.temregistro)
            {
                throw new Exception("Não foi possível encontrar a conta contabil para a categoria 5");
            }

            string idcontaContabil = categoria.getValorAsString("idcontacontabil");

            foreach (DataRow row in listaItens.Rows)
            {
                if (row["TIPOVENDA"].ToString() == "REEMBOLSO")
                {
                    continue;
                }
                idSeqItens = (int)row["IDSEQITENS"];
                valorpago = getPagamentoPrePagamento(venda.idVenda, idSeqItens);
                // An item whose prepayment already has payments keeps its entries. Otherwise the
                // old ones are removed first, so a null or zero value below simply clears the
                // item.
                if (valorpago == 0)
                {
                    removeContasPrePagamento(venda.idVenda, idSeqItens);
                }

                // nao gerar conta se tiver baixa associada
                if (valorpago != 0)
                {
                    continue;
                }

                // A null prepayment is checked before the decimal unboxing below, which would
                // throw on DBNull.
                if (row["NVALORPREPAGTO"] == DBNull.Value)
                {
                    continue;
                }
                vlPagar = (decimal)row["NVALORPREPAGTO"];

                if (vlPagar == 0)
                {
                    continue;
                }

                // A fresh cMoeda is loaded for each item, because each item carries its own
                // IDMOEDAPREPAGTO.
                cMoeda moedatable = new cMoeda(trasacao);
                moedatable.addWhere("IdMoeda", row["IDMOEDAPREPAGTO"]);
                moedatable.Carregar();

                // valor is computed by funcoes.calculacambio from four inputs: the currency's
                // dsFatorConversao (read with "*" as the second argument), the amount,
                // NCAMBIOFORNECEDOR and 3. NCAMBIOFORNECEDOR is unboxed, so it must hold a
                // decimal.
                decimal valor = funcoes.calculacambio(moedatable.getValorAsString("dsFatorConversao", "*"), vlPagar, (decimal)row["NCAMBIOFORNECEDOR"], 3);


                cp.addCampo("idtitulo", venda.idVenda, true);
                cp.addCampo("idvenda", venda.idVenda, true);
                cp.addCampo("idseqitens", idSeqItens, true);
                cp.addCampo("dsnfautorizacao", venda.nNotaFiscal, true);
                // Both dates use DDATAPREPAGTO, or the sale's emission date when it is null.
                cp.addCampo("dtemissao", (row["DDATAPREPAGTO"].Equals(DBNull.Value) ? venda.dDataEmissao : row["DDATAPREPAGTO"]), true);
                cp.addCampo("dtvencimento", (row["DDATAPREPAGTO"].Equals(DBNull.Value) ? venda.dDataEmissao : row["DDATAPREPAGTO"]), true);
                cp.addCampo("idmoeda", row["IDMOEDAPREPAGTO"], true);

                // Currency 1 stores valor in all four fields. Any other currency keeps vlPagar in
                // the MO fields and valor in the local ones.
                if (row["IDMOEDAPREPAGTO"].ToString() == "1")
                {
                    cp.addCampo("vlfaturamo", valor, true);
                    cp.addCampo("vltitulomo", valor, true);
                    cp.addCampo("vlfatura", valor, true);
                    cp.addCampo("vltitulo", valor, true);
                }
                else
                {
                    cp.addCampo("vlfaturamo", vlPagar, true);
                    cp.addCampo("vltitulomo", vlPagar, true);
                    cp.addCampo("vlfatura", valor, true);
                    cp.addCampo("vltitulo", valor, true);
                }

                cp.addCampo("dsobservacao", "Prépagamento", true);
                cp.addCampo("idbanco", venda.idbanco, true);
                cp.addCampo("idcreddev", row["IDFORNECEDOR"], true);
                cp.addCampo("idservico", venda.IdPacote, true);
                cp.addCampo("idunidade", venda.idEmpresa, true);
                cp.addCampo("idempresa", venda.idEmpresa, true);
                cp.addCampo("naberfech", 0, true);
                cp.addCampo("tpconta", 2, true);/*2 débito, 1 crédito*/
                cp.addCampo("idtptitulo", 7, true);
                cp.addCampo("idcategoria", 5, true);
                cp.addCampo("dsoperacao", "PREPAGAMENTO", true);
                cp.addCampo("PrestadorServico", row["DSNOMEPRESTADOR"], true);
                // DDATAIN and DDATAOUT are converted without a null check, so both must be filled.
                cp.addCampo("DataIn", Convert.ToDateTime(row["DDATAIN"]).ToString("yyyy-MM-dd"), true);
                cp.addCampo("DataOut", Convert.ToDateTime(row["DDATAOUT"]).ToString("yyyy-MM-dd"), true);
                cp.addCampo("PaxPrincipal", (object)row["PaxPrincipal"], true);
                cp.addCampo("idPartida", idcontaContabil.ToString(), true);
                cp.addCampo("idcentrocusto", venda.idCentroCusto, true);

                // Uses the same free-installment probe under this sale's idtitulo.
                cpagto.addWhere("idtitulo", venda.idVenda);
                cpagto.addWhere("nrparcelas", nrParcela);
                cpagto.Carregar();

                while (cpagto.temregistro)
                {
                    cpagto.WhereClean();
                    cpagto.addWhere("idtitulo", venda.idVenda);
                    cpagto.addWhere("nrparcelas", ++nrParcela);
                    cpagto.Carregar();
                }
                cp.addCampo("idparcela", nrParcela, true);
                cp.addCampo("nrparcelas", nrParcela, true);
                cp.Insert(idUsuarioSession);

                nrParcela++;
                // Resets the reused objects before the next item.
                cp.AllClean();
                categoria.AllClean();
                cpagto.AllClean();
            }
            // Returns the next unused installment number, or the input when no prepayment was
            // inserted.
            return nrParcela;
        }
    }
}
