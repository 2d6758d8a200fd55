/*
 * Runs the checks that must pass before an emissive sale is processed. It reads system parameters,
 * compares the payment split with the sale totals (for the whole sale or per currency), and checks
 * passengers, that the client is active, item commissions, passenger counts per item and the
 * installment distribution. Each failure throws an Exception whose message starts with "#". The
 * per-currency check is the exception: it collects all mismatches and throws once. The method
 * overwrites shared class fields such as nTotaldaVenda and nValorRepasse, and later checks read
 * them back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml.Serialization;
namespace Seguranca
{
    public partial class cVendasEmissivo : cGeradorSql
    {
        /// <summary>
        /// Returns nothing and signals any failed rule by throwing. The checks run in order and the
        /// first one that fails stops the method.
        /// </summary>
        public void validarPagamentosVendaEmissivo(int idUsuarioSession, string diretorio)
        {
            cUsuarioPermissoes fncperm = new cUsuarioPermissoes(this.trasacao);
            fncperm.carregarPermissoes(idUsuarioSession);
            cParametrosContabeis paramCont = new cParametrosContabeis(this.trasacao);
            cCartoesDaVenda cartoes = new cCartoesDaVenda(this.trasacao);
            cParametros pr = new cParametros(this.trasacao);
            // Default used when the tipovalores parameter is missing. Only the value "0" changes
            // the branches below.
            string parametro_forma_valores = "2";
            pr.addWhere("nmparametro", "tipovalores");
            pr.Carregar();
            if (pr.temregistro)
            {   parametro_forma_valores = pr.getValorAsString("vlparametro").ToString(); }

            string parametroPromotorFixo = "0";
            // pr is reused for a second parameter, so AllClean is called before the promotorfixo
            // filter is added.
            pr.AllClean();
            pr.addWhere("nmparametro", "promotorfixo");
            pr.Carregar();
            if (pr.temregistro) { parametroPromotorFixo = pr.getValorAsString("vlparametro").ToString(); }

            string FaturaDaTabelaCV = "0";
            cParametros pr3 = new cParametros();
            pr3.addWhere("nmparametro", "faturadotabelacv");
            pr3.Carregar();
            if (pr3.temregistro) { FaturaDaTabelaCV = pr3.getValorAsString("vlparametro"); }

            string nvalparamcambio = "1";
            cParametros solicitarCambio = new cParametros();
            solicitarCambio.addWhere("nmparametro", "solicitarcambio");
            solicitarCambio.Carregar();
            if (solicitarCambio.temregistro) { nvalparamcambio = solicitarCambio.getValorAsString("vlparametro"); }

            paramCont.carregarParametros(idEmpresa);
            int vendasLite = 0;
            cParametros vlite = new cParametros();
            vlite.addWhere("nmparametro", "vendaslite");
            vlite.Carregar();
            if (vlite.temregistro) { vendasLite = vlite.getValorAsInt("vlparametro"); }

            // Runs before any check, so the sale's reports are removed even when validation later
            // throws.
            this.removerRelatoriosDaVenda(diretorio);
            DataTable valorTotalPgto = cartoes.ValorTotalPgto(this.idVenda);
            // Under these settings the sale is treated as having no store credit, so the payment
            // totals below must balance without nPagoCreditoLoja.
            if (parametro_forma_valores == "0" || FaturaDaTabelaCV == "1") { nparcelasCredLoja = 1; nPagoCreditoLoja = 0; }
            string erroM = "";
            // solicitarcambio "1", the default, selects the single-currency check. The
            // per-currency check runs only when this is off and tipovalores is "0".
            if (nvalparamcambio == "1")
            {
                DataTable rentVenda = calcularRentabilidadeVenda(this.idVenda, false);//Calcula a rentabilidade da venda
                nTotaldaVenda = Convert.ToDecimal(rentVenda.Rows[0]["totalvenda"]);
                nValorRepasse = Convert.ToDecimal(rentVenda.Rows[0]["totalrepasse"]);
                nPagoCartaoCccf = Convert.ToDecimal(rentVenda.Rows[0]["totalpagodireto"]);
                nPagoCartaoCccfLoja = Convert.ToDecimal(rentVenda.Rows[0]["totalpagodiretoloja"]);
                // An unset DateTime formats as 0001-01-01, so that value counts as a missing
                // repasse due date.
                if ((this.dVencimentoRepasse.ToString("yyyy-MM-dd") == "0001-01-01") || (String.IsNullOrEmpty(this.dVencimentoRepasse.ToString())))
                { throw new System.Exception("#Informar a data de vencimento do repasse."); }
                if (Convert.ToInt32(rentVenda.Rows[0]["itens"]) == 0) { throw new System.Exception("#Não foi informado item para a venda."); }
                // Interest is subtracted only when TotalJuros is above 1. Example: total 1000,
                // store credit 0, direct 300, to receive 750, interest 50 gives 0+300+750-50 =
                // 1000, which passes. When TotalJuros is exactly 1, neither branch compares
                // anything.
                if ((nTotaldaVenda != (nPagoCreditoLoja + Convert.ToDecimal(valorTotalPgto.Rows[0]["diretoFornecedor"]) + Convert.ToDecimal(valorTotalPgto.Rows[0]["TotalReceber"]) - Convert.ToDecimal(valorTotalPgto.Rows[0]["TotalJuros"]))) && Convert.ToDecimal(valorTotalPgto.Rows[0]["TotalJuros"]) > 1)
                {
                    throw new System.Exception("#A soma dos valores de pagamento não condizem com o valor total da venda: " + nTotaldaVenda + ".  " +
                        "Total pago: " + (nPagoCreditoLoja + Convert.ToDecimal(valorTotalPgto.Rows[0]["diretoFornecedor"]) + Convert.ToDecimal(valorTotalPgto.Rows[0]["TotalReceber"]) - Convert.ToDecimal(valorTotalPgto.Rows[0]["TotalJuros"])));
                }else if ((nTotaldaVenda != (nPagoCreditoLoja + Convert.ToDecimal(valorTotalPgto.Rows[0]["diretoFornecedor"]) + Convert.ToDecimal(valorTotalPgto.Rows[0]["TotalReceber"]))) && Convert.ToDecimal(valorTotalPgto.Rows[0]["TotalJuros"]) < 1)
                {
                    throw new System.Exception("#A soma dos valores de pagamento não condizem com o valor total da venda: " + nTotaldaVenda + ".  " +
                        "Total pago: " + (nPagoCreditoLoja + Convert.ToDecimal(valorTotalPgto.Rows[0]["diretoFornecedor"]) + Convert.ToDecimal(valorTotalPgto.Rows[0]["TotalReceber"])));
                }

                
                // Prefixing "0" turns a null or DBNull value, whose text is empty, into 0. A value
                // such as "150" becomes "0150", which still parses as 150.
                nPagoCartaoLoja = Convert.ToDecimal("0" + valorTotalPgto.Rows[0]["totalPgtos"]?.ToString());
                // The direct store-card total from the sale must match exactly the amount
                // distributed to the supplier's store operations.
                if (nPagoCartaoCccfLoja != Convert.ToDecimal(valorTotalPgto.Rows[0]["operFornecedorLoja"]))
                {
                    throw new System.Exception("#Total informado nos itens com cartão loja não conferem com a distribuição dos cartões a pagar. CCCF Loja: " + nPagoCartaoCccfLoja + ". Total Distribuido: " + Convert.ToDecimal(valorTotalPgto.Rows[0]["operFornecedorLoja"]));
                }

                // decimal.Equals is an exact comparison, so 100.00 against 99.99 fails.
                if ((Convert.ToDecimal(valorTotalPgto.Rows[0]["operFornecedorLoja"]) + Convert.ToDecimal(valorTotalPgto.Rows[0]["diretoFornecedor"])).Equals(nPagoCartaoCccf) == false)
                { throw new System.Exception("#A soma dos valores do pagamento Direto não condizem com a soma dos pagamentos ao fornecedor. CCCF: " + nPagoCartaoCccf + ". - Pgto Fornecedor: " + (Convert.ToDecimal(valorTotalPgto.Rows[0]["operFornecedorLoja"]) + Convert.ToDecimal(valorTotalPgto.Rows[0]["diretoFornecedor"]))); }
            }
            erroM = "";
            // Each currency row overwrites the same fields, so after the loop they hold the last
            // currency's values. A currency with no items throws at once, but distribution gaps
            // are only collected.
            if (parametro_forma_valores == "0" && nvalparamcambio != "1")
            {
                List<Dictionary<string, string>> rentVendaM = CalcularRentabilidadePorMoeda(this.idVenda, vendasLite, false);
                for (int i = 0; i < rentVendaM.Count; i++)
                {
                    nTotaldaVenda = Convert.ToDecimal(rentVendaM[i]["totalvendaMO"]);
                    nValorRepasse = Convert.ToDecimal(rentVendaM[i]["totalrepasseMO"]);
                    nPagoCartaoCccf = Convert.ToDecimal(rentVendaM[i]["totalpagodiretoMO"]);
                    nPagoCartaoCccfLoja = Convert.ToDecimal(rentVendaM[i]["totalpagodiretolojaMO"]);

                    if (Convert.ToInt32(rentVendaM[i]["itens"]) == 0) { throw new System.Exception("#Não foi informado item para a venda."); }
                    // A non-zero faltadistribuirMO adds that currency and its missing amount to
                    // the message, and the loop continues.
                    if (Convert.ToDecimal(rentVendaM[i]["faltadistribuirMO"]) != 0)
                    { erroM += " Total informado na Moeda " + rentVendaM[i]["moeda"] + " não confere, A Informar: " + rentVendaM[i]["faltadistribuirMO"] + " /p "; }
                }
                if (erroM != "") { throw new System.Exception("#" + erroM); }
            }
                DataTable Pax = null;

                // Passengers are loaded on every path. The same table is used for the EMISSIVO
                // presence check and for the per-item counts below.
                cVendaPax pax = new cVendaPax(this.trasacao);
                pax.addWhere("idVenda", this.idVenda);
                Pax = pax.getTodosRegistros(false);

                // Only the EMISSIVO system requires at least one passenger row.
                if ((this.nSistema == EMISSIVO) && (Pax.Rows.Count == 0))
                {
                    throw new System.Exception("#É necessário informar os pax dos itens da venda.");
                }

                cPessoas cliente = new cPessoas();
                cliente.AllClean();
                cliente.addWhere("idPessoa", this.idCliente);
                cliente.Carregar();
                // An flativo of "0" on the sale's client blocks processing.
                if (cliente.getValorAsString("flativo").ToString() == "0") {
                    throw new Exception("# Cliente está inativo, processamento não permitido !");
                }

                cVendaItensEmissivo rsItens = new cVendaItensEmissivo(this.trasacao);
                // The left join keeps items that have no matching service. In that case dscateg
                // and nNacInt are null, and a null destination city becomes 0.
                DataTable RelItens = rsItens.executaQuerySql("select isnull(i.idcidadedestino,0) idcidadedestinoC,i.*, s.dscateg, s.nNacInt  \r\n                from vendaitens i left outer join servicos s on s.idservico = i.idservico\r\n                where i.idvenda = " + this.idVenda + " ", false);

                // Column names are read in a different case than the query uses. DataRow lookup
                // works anyway because the column collection falls back to a case-insensitive
                // match.
                foreach (DataRow dr in RelItens.Rows)
                {
                    // An item still pointing at the accounting parameters' "supplier not defined"
                    // value is rejected.
                    if (paramCont.nForneceNaoDefinido.Equals(dr["IDFORNECEDOR"]))
                    { throw new System.Exception("#Defina o fornecedor para o Item " + dr["IDSEQITENS"] + "."); }
                    // A promoter commission above 0 needs a promoter on the sale, unless
                    // promotorfixo is set to something other than "0".
                    if ((Convert.ToDecimal(dr["ncomissaopromotor"]) > 0) && ((String.IsNullOrEmpty(this.idPromotor.ToString())) || (this.idPromotor.Equals(0))) && (parametroPromotorFixo == "0"))
                    {
                        throw new System.Exception("#Escolha um promotor para a venda.");
                    }
                    // Percentage and amount must be both zero or both set. Example: NPERCOMISSAO
                    // 10 with NCOMISSAONORMALMO 0 throws here. NPERCOMISSAO 0 with an amount of 50
                    // throws at the next check.
                    if (Convert.ToDecimal(dr["NPERCOMISSAO"]) > 0 && ((Convert.ToDecimal(dr["NCOMISSAONORMALMO"]).Equals(0) || Convert.ToString(dr["NCOMISSAONORMALMO"]).Equals(""))))
                    {
                        throw new System.Exception("#O valor da comissão empresa não pode ser zero para o item: " + dr["IDSEQITENS"]);
                    }
                    if (((Convert.ToDecimal(dr["NPERCOMISSAO"]).Equals(0) || Convert.ToString(dr["NPERCOMISSAO"]).Equals(""))) && (Convert.ToDecimal(dr["NCOMISSAONORMALMO"]) > 0))
                    {
                        throw new System.Exception("#O valor da porcentagem do comissão empresa não pode ser zero para o item: " + dr["IDSEQITENS"]);
                    }
                    // The same pairing rule applies to the repasse commission percentage and
                    // amount.
                    if (Convert.ToDecimal(dr["NPERCOMISSAOREPASSE"]) > 0 && (Convert.ToDecimal(dr["NCOMISSAONORMALREPASSEMO"]).Equals(0) || Convert.ToString(dr["NCOMISSAONORMALREPASSEMO"]).Equals("")))
                    {
                        throw new System.Exception("#O valor da comissão do repasse não pode ser zero para o item: " + dr["IDSEQITENS"]);
                    }
                    if ((Convert.ToDecimal(dr["NPERCOMISSAOREPASSE"]).Equals(0) || Convert.ToString(dr["NPERCOMISSAOREPASSE"]).Equals("")) && Convert.ToDecimal(dr["NCOMISSAONORMALREPASSEMO"]) > 0)
                    {
                        throw new System.Exception("#O valor da porcentagem do repasse não pode ser zero para o item: " + dr["IDSEQITENS"]);
                    }
                    // Only reached after the checks pass. It sets empty values to 0 in the
                    // in-memory row only.
                    if (dr["NPERCOMISSAO"].Equals(""))
                    { dr["NPERCOMISSAO"] = 0; }
                    if (dr["NCOMISSAONORMALMO"].Equals(""))
                    { dr["NCOMISSAONORMALMO"] = 0; }

                    // Counts the passengers linked to this item through idSeqItens and compares
                    // the count with NPAX. Example: NPAX 2 with three linked rows throws "[3] ...
                    // [2]". A null NPAX counts as 0.
                    int pendentes = 0;
                    int qtdPaxItem = Convert.ToInt32("0" + dr["NPAX"]?.ToString());
                    foreach (DataRow pax1 in Pax.Rows)
                    {
                        if (Convert.ToInt32("0" + pax1["idSeqItens"]?.ToString()) == Convert.ToInt32("0" + dr["IDSEQITENS"]?.ToString()))
                        { pendentes++; }
                    }
                    if (qtdPaxItem != pendentes)
                    {
                        throw new System.Exception("#Foram vinculados [" + pendentes + "] PAX ao item [" + dr["IDSEQITENS"]?.ToString() + "], porém o esperado eram [" + qtdPaxItem + "] PAX.");
                    }
                }

                decimal totalTabParcelas = 0;
                if (parametro_forma_valores != "0" && FaturaDaTabelaCV == "0")
                {
                    // The sum of installments must equal the store credit minus repasse.
                    // nValorRepasse holds the value from whichever earlier block ran, or the
                    // field's existing value if neither ran.
                    cParcelasDaVenda rsPV = new cParcelasDaVenda(this.trasacao);
                    rsPV.addWhere("idVenda", idVenda);
                    DataTable dtPV = rsPV.getTodosRegistros(false);
                    if (dtPV.Rows.Count > 0)
                    {
                        // The dot is replaced by a comma before parsing, so the parse relies on
                        // the current culture using a comma as the decimal separator.
                        totalTabParcelas = Convert.ToDecimal(dtPV.Compute("Sum(nValor)", "").ToString().Replace(".", ","));
                    }
                    else { if (nPagoCreditoLoja != 0) { throw new System.Exception("#Não há distribuição das parcelas, Clique em Pagamentos[Distribuir Parcelas] "); } }
                    // Example: store credit 1200 and repasse 200 require installments summing to
                    // 1000.
                    if ((nPagoCreditoLoja - nValorRepasse) != totalTabParcelas && parametro_forma_valores != "0")
                    {
                        throw new System.Exception("#A soma dos valores das distribuições das parcelas do valor faturado - Repasses não condizem com o valor do campo Faturado loja. VALOR FATURADO: " + (nPagoCreditoLoja - nValorRepasse)
                            + " \r\n                                         VALOR TOTAL PARCELAS: " + totalTabParcelas);
                    }
                    // Due dates are checked only when there is store credit. Any row returned for
                    // the sale and dDataEmissao is treated as an installment due too early.
                    if (nPagoCreditoLoja > 0)
                    {
                        if (rsPV.getListaParcelasVencimento(idVenda, dDataEmissao).Rows.Count > 0)
                        { throw new System.Exception("#Existem parcelas com data de vencimento menor que o vencimento único da venda"); }
                    }
                }                
        }

        /// <summary>
        /// Returns 1 when the processing weekday falls inside the window allowed for the emission
        /// weekday, and 0 otherwise, including for values outside 0 to 6. Days follow the numbering
        /// in the comments below, with 0 as Monday. Monday to Thursday emissions check only an
        /// upper bound, so any earlier day also passes: for a Monday emission, Thursday (3) gives 1
        /// and Friday (4) gives 0. Friday to Sunday windows wrap past Sunday: a Friday emission
        /// accepts up to Tuesday (1), and Wednesday (2) gives 0.
        /// </summary>
        private int getValidarComissao(int DiaEmissao, int DiaProcessou)
        {
            int temSexta = 0;
            // Emissão segunda-feira(0)
            if ((DiaEmissao == 0) && (DiaProcessou <= 3)) { temSexta = 1; }
            //Emissao terça-feira(1)
            else if ((DiaEmissao == 1) && (DiaProcessou <= 3)) { temSexta = 1; }
            //Emissão quarta-feira(2)
            else if ((DiaEmissao == 2) && (DiaProcessou <= 4)) { temSexta = 1; }
            //Emissão quinta-feira(3)
            else if ((DiaEmissao == 3) && (DiaProcessou <= 5)) { temSexta = 1; }
            //Emissão sexta-feira(4)
            else if ((DiaEmissao == 4) && (DiaProcessou == 4 || DiaProcessou == 5 || DiaProcessou == 6 || DiaProcessou == 0 || DiaProcessou == 1)) { temSexta = 1; }
            //Emissão sabado(5)
            else if ((DiaEmissao == 5) && (DiaProcessou == 5 || DiaProcessou == 6 || DiaProcessou == 0 || DiaProcessou == 1 || DiaProcessou == 2)) { temSexta = 1; }
            //Emissão domingo(6)
            else if ((DiaEmissao == 6) && (DiaProcessou == 6 || DiaProcessou == 0 || DiaProcessou == 1 || DiaProcessou == 2 || DiaProcessou == 3)) { temSexta = 1; }
            return temSexta;
        }
    }
}
