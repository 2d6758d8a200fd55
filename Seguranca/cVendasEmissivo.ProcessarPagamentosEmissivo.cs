/*
 * Validates a sale's payments and then saves it as processed or as awaiting approval. It reads
 * several named parameters and checks the sale totals against the payment summary. It then checks
 * each item's supplier, exchange rates, commissions, passenger count and discounts, and checks
 * installments against the billed amount. Card fees and advance charges are recomputed. Checks
 * share state through the instance fields (nTotaldaVenda, nValorRepasse, nPagoCreditoLoja,
 * nSituacao and others): early steps overwrite them and later steps read them. Failed checks throw
 * an Exception whose text starts with "#". getCamposTotalizadosAuxiliares supplies fresh payment
 * totals just before UpdateObj saves the sale.
 */
using System;
using System.Data;
using System.Linq;

namespace Seguranca
{
    public partial class cVendasEmissivo : cGeradorSql
    {
        /// <summary>
        /// Two writes happen before all checks have passed: removerRelatoriosDaVenda, and the
        /// automatic conference update on cards. A later throw therefore leaves the method after
        /// those calls. Accounts and postings are generated only at the end, and only when credit
        /// is authorized.
        /// </summary>
        public void processarPagamentosVendaEmissivo(int idUsuarioSession, String diretorio)
        {
            // Permissions are loaded for the session user because concededescontos (discount
            // approval) and contabilizavenda (accounting date) are read much later.
            cUsuarioPermissoes Permissoes = new cUsuarioPermissoes(trasacao);
            Permissoes.carregarPermissoes(idUsuarioSession);

            cParametrosContabeis ParametrosContabeis = new cParametrosContabeis(trasacao);
            cCartoesDaVenda Cartao = new cCartoesDaVenda(trasacao);
            cParametros Parametros = new cParametros(trasacao);
            cVendaItensEmissivo itens = new cVendaItensEmissivo(trasacao);

            // The default "2" applies when no "tipovalores" row exists. The value "0" forces a
            // single store-credit installment and skips the installment section.
            String valores = "2";
            Parametros.addWhere("nmparametro", "tipovalores");
            Parametros.Carregar();
            if (Parametros.temregistro)
            {
                valores = Parametros.getValorAsString("vlparametro").ToString();
            }

            String PromotorFixo = "0";
            // AllClean resets the filter, so the "promotorfixo" lookup does not also carry the
            // earlier "tipovalores" condition.
            Parametros.AllClean();
            Parametros.addWhere("nmparametro", "promotorfixo");
            Parametros.Carregar();
            if (Parametros.temregistro)
            {
                PromotorFixo = Parametros.getValorAsString("vlparametro").ToString();
            }

            // "1" switches the flow three ways: store credit is reset below, the installment
            // section is skipped, and nPagoCreditoLoja is reloaded from the card table before
            // saving.
            string fatura_tab_cv = "0";
            cParametros Parametro_parcelado = new cParametros();
            Parametro_parcelado.addWhere("nmparametro", "faturadotabelacv");
            Parametro_parcelado.Carregar();
            if (Parametro_parcelado.temregistro)
            {
                fatura_tab_cv = Parametro_parcelado.getValorAsString("vlparametro");
            }

            // Only the value "1" runs the block that checks the sale totals against payments.
            string modelocambio = "1";
            cParametros Parametro_cambio = new cParametros();
            Parametro_cambio.addWhere("nmparametro", "solicitarcambio");
            Parametro_cambio.Carregar();
            if (Parametro_cambio.temregistro)
            {
                modelocambio = Parametro_cambio.getValorAsString("vlparametro");
            }

            ParametrosContabeis.carregarParametros(idEmpresa);

            // When 1, per-currency totals are checked after the overall totals.
            int conferirPagtoMoeda = 0;
            cParametros Parametro_moeda = new cParametros();
            Parametro_moeda.addWhere("nmparametro", "conferirpagtomoeda");
            Parametro_moeda.Carregar();
            if (Parametro_moeda.temregistro)
            {
                conferirPagtoMoeda = Parametro_moeda.getValorAsInt("vlparametro");
            }

            decimal ValorDiferencaPermitida = 0;
            cParametros Parametro_diferenca = new cParametros();
            Parametro_diferenca.addWhere("nmparametro", "vlConsiderarDiferencaVenda");
            Parametro_diferenca.Carregar();
            if (Parametro_diferenca.temregistro)
            {
                // The stored tolerance is divided by 100, so a parameter of 50 allows an absolute
                // difference of 0.50 between the sale total and the payments.
                ValorDiferencaPermitida = Parametro_diferenca.getValorAsDecimal("vlparametro") / 100;
            }

            removerRelatoriosDaVenda(diretorio);
            // The checks below read Rows[0] of this table without checking the row count. They
            // need the columns diretoFornecedor, TotalReceber, TotalJuros, totalPgtos and
            // operFornecedorLoja to be present.
            DataTable dt = Cartao.ValorTotalPgto(idVenda);
            // With installment values off or card-table billing on, store credit is treated as one
            // installment with nothing paid through it.
            if (valores == "0" || fatura_tab_cv == "1")
            {
                nparcelasCredLoja = 1;
                nPagoCreditoLoja = 0;
            }

            #region conferir pagamento da venda
            // Set to 1 only when a mismatch falls within the tolerance. Otherwise DiferencaVenda
            // is zeroed after the block.
            int valordiferenca = 0;

            #region validar totalizadores da venda
            if (modelocambio == "1")// modelo que valida os totalizadores da venda  
            {

                // The totals are reset first, so a sale with no profitability row goes through the
                // checks with every total at zero.
                nTotaldaVenda = 0;
                nValorRepasse = 0;
                nPagoCartaoCccf = 0;
                nPagoCartaoCccfLoja = 0;
                DiferencaVenda = 0;
                DataTable Totalizadores_venda = calcularRentabilidadeVenda(idVenda, false);
                if (Totalizadores_venda.Rows.Count == 0)
                {
                    // The zero row is only appended to the local table. The fields keep the zeros
                    // set above.
                    DataRow itemteste = Totalizadores_venda.NewRow();
                    itemteste["totalvenda"] = 0;
                    itemteste["totalrepasse"] = 0;
                    itemteste["totalpagodireto"] = 0;
                    itemteste["totalpagodiretoloja"] = 0;
                    itemteste["DiferencaVenda"] = 0;
                    itemteste["itens"] = 0;
                    Totalizadores_venda.Rows.Add(itemteste);
                }
                else
                {
                    nTotaldaVenda = Convert.ToDecimal(Totalizadores_venda.Rows[0]["totalvenda"]);
                    nValorRepasse = Convert.ToDecimal(Totalizadores_venda.Rows[0]["totalrepasse"]);
                    nPagoCartaoCccf = Convert.ToDecimal(Totalizadores_venda.Rows[0]["totalpagodireto"]);
                    nPagoCartaoCccfLoja = Convert.ToDecimal(Totalizadores_venda.Rows[0]["totalpagodiretoloja"]);
                    DiferencaVenda = Convert.ToDecimal(Totalizadores_venda.Rows[0]["DiferencaVenda"]);
                }
                // This is the absolute value of the difference already on the sale. The tolerance
                // is applied only when that value is nonzero.
                decimal ValorConsiderarDiferencaVenda = DiferencaVenda;
                if (ValorConsiderarDiferencaVenda < 0) { ValorConsiderarDiferencaVenda = ValorConsiderarDiferencaVenda * -1; }
                if (dVencimentoRepasse.ToString("yyyy-MM-dd") == "0001-01-01" || String.IsNullOrEmpty(dVencimentoRepasse.ToString()))
                {
                    throw new Exception("#Informar a data de vencimento do repasse.");
                }



                // Interest above 1 is subtracted from the amount received before comparing.
                // Interest below 1 is ignored. Example: total 1000, credit 200, direct 300,
                // received 530, interest 30 gives 200+300+530−30 = 1000, which matches. With
                // interest exactly 1, neither branch can fire, so the else branch runs.
                if (nTotaldaVenda != (nPagoCreditoLoja + Convert.ToDecimal(dt.Rows[0]["diretoFornecedor"]) + Convert.ToDecimal(dt.Rows[0]["TotalReceber"]) - Convert.ToDecimal(dt.Rows[0]["TotalJuros"])) && (Convert.ToDecimal(dt.Rows[0]["TotalJuros"]) > decimal.One))
                {

                    decimal diferenca = nTotaldaVenda - (nPagoCreditoLoja + Convert.ToDecimal(dt.Rows[0]["diretoFornecedor"]) + Convert.ToDecimal(dt.Rows[0]["TotalReceber"]) - Convert.ToDecimal(dt.Rows[0]["TotalJuros"]));
                    decimal diferencaModulo = diferenca;
                    if (diferencaModulo < 0) { diferencaModulo = diferencaModulo * -1; }
                    DiferencaVenda = diferenca;
                    // Example: stored difference 0.30, tolerance 0.50, computed difference −0.40.
                    // The absolute value 0.40 is within 0.50, so the flag is set and
                    // DiferencaVenda keeps −0.40.
                    if (ValorConsiderarDiferencaVenda != 0 && diferencaModulo <= ValorDiferencaPermitida) { valordiferenca = 1; }
                    if (valordiferenca == 0)
                    {
                        throw new Exception("#A soma dos valores de pagamento não condizem com o valor total da venda: " + nTotaldaVenda + ".  " + "Total pago: " + (nPagoCreditoLoja + Convert.ToDecimal(dt.Rows[0]["diretoFornecedor"]) + Convert.ToDecimal(dt.Rows[0]["TotalReceber"]) - Convert.ToDecimal(dt.Rows[0]["TotalJuros"])) + "  " + "Diferença: " + (diferenca) + " ");
                    }
                }
                else if (nTotaldaVenda != (nPagoCreditoLoja + Convert.ToDecimal(dt.Rows[0]["diretoFornecedor"]) + Convert.ToDecimal(dt.Rows[0]["TotalReceber"])) && (Convert.ToDecimal(dt.Rows[0]["TotalJuros"]) < decimal.One))
                {
                    decimal diferenca = nTotaldaVenda - (nPagoCreditoLoja + Convert.ToDecimal(dt.Rows[0]["diretoFornecedor"]) + Convert.ToDecimal(dt.Rows[0]["TotalReceber"]));
                    decimal diferencaModulo = diferenca;
                    if (diferencaModulo < 0) { diferencaModulo = diferencaModulo * -1; }
                    DiferencaVenda = diferenca;
                    if (ValorConsiderarDiferencaVenda != 0 && diferencaModulo <= ValorDiferencaPermitida) { valordiferenca = 1; }
                    if (valordiferenca == 0)
                    {
                        throw new Exception("#A soma dos valores de pagamento não condizem com o valor total da venda: " + nTotaldaVenda + ".  " + "Total pago: " + (nPagoCreditoLoja + Convert.ToDecimal(dt.Rows[0]["diretoFornecedor"]) + Convert.ToDecimal(dt.Rows[0]["TotalReceber"])) + "  " + "Diferença: " + (diferenca) + " ");
                    }
                }
                else
                {
                    // Prefixing "0" makes an empty value parse as zero, and it leaves a number
                    // such as "125.50" with the same value ("0125.50").
                    nPagoCartaoLoja = Convert.ToDecimal("0" + dt.Rows[0]["totalPgtos"]);
                }

                #region validação de valor faturado na loja

                // The store-card amount entered on the items must equal exactly the amount
                // distributed to store-card payables.
                if (nPagoCartaoCccfLoja != Convert.ToDecimal(dt.Rows[0]["operFornecedorLoja"]))
                {
                    throw new Exception("#Total informado nos itens com cartão loja não conferem com a distribuição dos cartões a pagar. CCCF Loja: " + nPagoCartaoCccfLoja + ". Total Distribuido: " + Convert.ToDecimal(dt.Rows[0]["operFornecedorLoja"]));
                }

                // The total paid to suppliers (store card plus direct) must equal the sale's
                // direct-payment total exactly. No tolerance applies here.
                decimal total_pagofornecedor = Convert.ToDecimal(dt.Rows[0]["operFornecedorLoja"]) + Convert.ToDecimal(dt.Rows[0]["diretoFornecedor"]);
                if (!total_pagofornecedor.Equals(nPagoCartaoCccf))
                {
                    throw new Exception("#A soma dos valores do pagamento Direto não condizem com a soma dos pagamentos ao fornecedor." +
                                                            " CCCF: " + nPagoCartaoCccf +
                                                            ". - Pgto Fornecedor: " + total_pagofornecedor);
                }

                #endregion

            }
            // This line also runs when the totals block was skipped, so the difference loaded with
            // the sale is cleared unless it was accepted within the tolerance.
            if (valordiferenca == 0){ DiferencaVenda = 0; }
            #endregion




            string msgerrorItens = "";
            if (conferirPagtoMoeda == 1)
            {

                // Each loop pass overwrites nTotaldaVenda, nValorRepasse, nPagoCartaoCccf and
                // nPagoCartaoCccfLoja. The last currency's values are what the later installment,
                // advance-charge, credit and accounting steps read, until the auxiliary totals
                // reload nPagoCartaoCccf.
                System.Collections.Generic.List<System.Collections.Generic.Dictionary<String, String>> Moedas = CalcularRentabilidadePorMoeda(idVenda, 0, false);
                for (int itermoedas = 0; itermoedas < Moedas.Count; itermoedas++)
                {


                    nTotaldaVenda = Convert.ToDecimal(Moedas[itermoedas]["totalvendaMO"]);
                    nValorRepasse = Convert.ToDecimal(Moedas[itermoedas]["totalrepasseMO"]);
                    nPagoCartaoCccf = Convert.ToDecimal(Moedas[itermoedas]["totalpagodiretoMO"]);
                    nPagoCartaoCccfLoja = Convert.ToDecimal(Moedas[itermoedas]["totalpagodiretolojaMO"]);

                    // A currency with no items throws at once. Amounts still to distribute are
                    // collected across all currencies and reported together after the loop.
                    if (Convert.ToInt32(Moedas[itermoedas]["itens"]) == 0)
                    {
                        throw new Exception("#Não foi informado item para a venda.");
                    }

                    if (Convert.ToDecimal(Moedas[itermoedas]["faltadistribuirMO"]) != 0)
                    {
                        msgerrorItens = msgerrorItens + " Total informado na Moeda " + Moedas[itermoedas]["moeda"] + " não confere, A Informar: " + Moedas[itermoedas]["faltadistribuirMO"] + "   ";
                    }
                }
                if (msgerrorItens != "")
                { throw new Exception("#" + msgerrorItens); }
            }
            #endregion

            #region validação de PAX

            // Passengers are loaded once and then counted per item inside the item loop.
            cVendaPax cPax = new cVendaPax(trasacao);
            cPax.addWhere("idVenda", idVenda);
            DataTable pax_venda = cPax.getTodosRegistros(false);
            // A sale with no passengers is rejected only when nSistema is EMISSIVO. In other
            // systems the per-item count check still applies.
            if (nSistema == EMISSIVO && pax_venda.Rows.Count == 0)
            {
                throw new Exception("#É necessário informar os pax dos itens da venda.");
            }

            #endregion


            // This person object loads the sale's client for the active check. It is also used
            // later as a helper for supplier and operator activity, network checks and
            // exchange-rate lookups.
            cPessoas cliente_venda = new cPessoas();
            cliente_venda.AllClean();
            cliente_venda.addWhere("idPessoa", idCliente);
            cliente_venda.Carregar();
            if(cliente_venda.getValorAsString("flativo").ToString() == "0"){ throw new Exception("# Cliente está inativo, processamento não permitido !");}

            #region validações de itens da venda
            itens.AllClean();
            // VendaMes is joined on the sale id, so every item row carries the sale's
            // nSituacaoProcessada. The left join keeps items whose service is missing. The sale id
            // is formatted directly into the SQL text.
            DataTable Itens_Da_Venda = itens.executaQuerySql(string.Format(
                                    @"select isnull(i.idcidadedestino,0) idcidadedestinoC,i.*, s.dscateg, s.nNacInt , vm.nSituacaoProcessada 
                from vendaitens i join VendaMes vm on vm.idvenda = i.IDVENDA left outer join servicos s on s.idservico = i.idservico
                where i.idvenda = {0} ", idVenda), false);


            #region variaveis para validar desconto acima do permitido
            decimal valadesconto = 0;
            decimal valdesautorizado = 0;
            decimal valtotaldesconto = 0;
            bool desconto_aprovado = true;
            String Cancelados = "";
            #endregion

            foreach (DataRow row in Itens_Da_Venda.Rows)
            {
                // The value is overwritten on every row, so after the loop it holds the last
                // item's value (empty if there are no items). It later decides whether card
                // operators are checked for activity.
                Cancelados = row["nSituacaoProcessada"].ToString();
                #region validar se o fornecedor está ativo
                // The supplier activity check runs only while nSituacaoProcessada is empty.
                // Supplier ids of zero or below are not checked.
                if (row["nSituacaoProcessada"].ToString() == "")
                {
                    if (Convert.ToInt32(row["IDFORNECEDOR"]) > 0 && cliente_venda.IsAtivo(Convert.ToInt32(row["IDFORNECEDOR"])) == 0 )
                    {
                        throw new Exception("#O Fornecedor informado está inativo no cadastro de pessoas.");
                    }
                }
                #endregion

                #region validação de cliente e Fornecedor
                int forneceNaoDefinido = ParametrosContabeis.nForneceNaoDefinido;
                // int.Equals(object) is true only when the column value is a boxed Int32 equal to
                // the placeholder supplier id.
                if (forneceNaoDefinido.Equals(row["IDFORNECEDOR"]))
                {
                    throw new Exception("#Defina o fornecedor para o Item " + row["IDSEQITENS"] + ".");
                }
                #endregion

                #region validação se o fornecedor é credenciado a rede
                if (!cliente_venda.getPermiteVenderCredenciadoFornecedor(row["IDFORNECEDOR"].ToString()))
                {
                    throw new Exception("#O fornecedor do item " + row["IDSEQITENS"] + " é credenciado a uma rede. Verifique o cadastro do fornecedor." );                    
                }
                #endregion

                #region validação valor de cambio cliente e fornecedor
                // Exchange rates are checked only for currency ids greater than 1.
                if (Convert.ToInt16(row["IDMOEDA"]) > 1)
                {
                    decimal UltimoCambioCadastrado = cliente_venda.getUltimoCambioPorMoeda(row["IDMOEDA"].ToString(), dDataEmissao);
                    decimal CambioCliente = Convert.ToDecimal(row["NCAMBIOCLIENTE"]);
                    decimal CambioFornecedor = Convert.ToDecimal(row["NCAMBIOFORNECEDOR"]);
                    // A registered rate of 0 means none was found, so the check is skipped.
                    // Example: registered 5.10, client 5.20, supplier 5.05 throws, because the
                    // supplier rate is lower.
                    if (UltimoCambioCadastrado != 0)
                    {
                        if (UltimoCambioCadastrado > CambioCliente || UltimoCambioCadastrado > CambioFornecedor)
                        {
                            throw new Exception("#O valor do cambio do cliente e/ou fornecedor deve ser maior ou igual ao último valor de cambio diário cadastrado.iem: " + row["IDSEQITENS"]);
                        }
                    }
                }
                #endregion

                #region validação do promotor
                // A promoter commission requires a promoter on the sale unless a fixed promoter is
                // configured (PromotorFixo not "0").
                if (Convert.ToDecimal(row["ncomissaopromotor"]) > 0)
                {
                    if(String.IsNullOrEmpty(idPromotor.ToString()) ||  idPromotor.Equals(0))
                    {
                        if(PromotorFixo == "0")
                        {
                            throw new Exception("#Escolha um promotor para a venda.");
                        }                        
                    }
                }

                // A positive company percentage needs a nonzero company amount. The next check
                // enforces the reverse (an amount needs a percentage) except for items whose
                // Origem is "LITE".
                if (Convert.ToDecimal(row["NPERCOMISSAO"]) > 0)
                {
                        if (Convert.ToDecimal(row["NCOMISSAONORMALMO"]).Equals(0) || Convert.ToString(row["NCOMISSAONORMALMO"]).Equals(""))
                        {
                            throw new Exception("#O valor da comissão empresa não pode ser zero para o item: " + row["IDSEQITENS"]);
                        }
                }
                if (Equals(row["Origem"].ToString() , "LITE" ) == false )
                {
                    if (Convert.ToDecimal(row["NPERCOMISSAO"]).Equals(0) || Convert.ToString(row["NPERCOMISSAO"]).Equals(""))
                    {
                            if (Convert.ToDecimal(row["NCOMISSAONORMALMO"]) > 0)
                            {
                                throw new Exception("#O valor da porcentagem do comissão empresa não pode ser zero para o item: " + row["IDSEQITENS"]);
                            }
                    }
                }
                // The transfer commission gets the same two-way check, with no origin exemption.
                // Example: a 10% percentage with a 0 amount throws here, and a 0% percentage with
                // a 50 amount throws in the next check.
                if (Convert.ToDecimal(row["NPERCOMISSAOREPASSE"]) > 0)
                {
                        if (Convert.ToDecimal(row["NCOMISSAONORMALREPASSEMO"]).Equals(0) ||
                            Convert.ToString(row["NCOMISSAONORMALREPASSEMO"]).Equals(""))
                        {
                            throw new Exception("#O valor da comissão do repasse não pode ser zero para o item: " + row["IDSEQITENS"]);

                        }
                }
                if (Convert.ToDecimal(row["NPERCOMISSAOREPASSE"]).Equals(0) || Convert.ToString(row["NPERCOMISSAOREPASSE"]).Equals(""))
                {
                        if (Convert.ToDecimal(row["NCOMISSAONORMALREPASSEMO"]) > 0)
                        {
                            throw new Exception("#O valor da porcentagem do repasse não pode ser zero para o item: " + row["IDSEQITENS"]);

                        }
                }

                if (row["NPERCOMISSAO"].Equals("")) { row["NPERCOMISSAO"] = 0; }
                if (row["NCOMISSAONORMALMO"].Equals("")) { row["NCOMISSAONORMALMO"] = 0; }

                #endregion

                #region validação de PAX

                // A null or empty NPAX counts as 0 passengers, so such items must have no
                // passengers linked.
                int qtdpaxitem = Convert.ToInt32("0" + row["NPAX"]);
                int qtderegistrada = 0;
                foreach (DataRow rowpax in pax_venda.Rows)
                {
                    if (Convert.ToInt32("0" + rowpax["idSeqItens"]) == Convert.ToInt32("0" + row["IDSEQITENS"]))
                    {
                        qtderegistrada++;
                    }
                }
                // Linked passengers must equal NPAX exactly. Both too many and too few are
                // rejected.
                if (qtdpaxitem != qtderegistrada)
                {
                    throw new Exception("#Foram vinculados [" + qtderegistrada + "] PAX ao item [" + row["IDSEQITENS"] + "], porém o esperado eram [" + qtdpaxitem + "] PAX.");
                }


                #endregion

                #region conferencia desconto acima dos permitidos
                // When a discount exceeds its authorized value, the whole discount is added to the
                // total, not only the excess. Example: 100 given against 80 authorized adds 100.
                valadesconto = Convert.ToDecimal(row["NVALORDESCONTO"]);
                valdesautorizado = Convert.ToDecimal(row["NVALORDESCONTOAUTORIZADO"]);
                if (valadesconto > valdesautorizado)
                {
                    desconto_aprovado = false;
                    valtotaldesconto += valadesconto;
                }
                #endregion
            }
            #endregion

            #region Confirma pagamento automatica

            string ids_movimento = "";
            // Payments eligible for automatic conference are returned as an id list and marked as
            // conferred today, under a fixed user name. The list is used directly as the IN
            // operand.
            ids_movimento = Cartao.ListaPagamentoConferenciaAuto(idVenda);
            if (!string.IsNullOrWhiteSpace(ids_movimento))
            {
                Cartao.addCampo("dDataConferencia", DateTime.Now.ToString("yyyy-MM-dd"), true);
                Cartao.addCampo("dsUsuarioConferiu", "BRIVERIX", true);
                Cartao.addWhere("idvenda", idVenda);
                Cartao.addWhere("idlancamento", ids_movimento, "IN");
                Cartao.Update(idUsuarioSession);
            }

            #endregion



            #region verificação das parcelas - Parcelado com financeira

            decimal valorparcelas = 0;
            // The installment check runs only when installment values are on and card-table
            // billing is off. This matches the reset made earlier.
            if(valores != "0" && fatura_tab_cv == "0")
            {
                cParcelasDaVenda parcelasFatura = new cParcelasDaVenda(trasacao);
                parcelasFatura.addWhere("idVenda", idVenda);
                DataTable parcelasFatura2 = parcelasFatura.getTodosRegistros(false);
                if (parcelasFatura2.Rows.Count > 0)
                {
                    // The text of the summed value has its dots replaced by commas before
                    // conversion.
                    valorparcelas = Convert.ToDecimal(parcelasFatura2.Compute("Sum(nValor)", "").ToString().Replace(".", ","));
                }
                else if(nPagoCreditoLoja != 0)
                {
                    // Store credit without any installment rows is rejected. With no rows and no
                    // credit, the installment sum stays 0.
                    throw new Exception("#Não há distribuição das parcelas, Clique em Pagamentos[Distribuir Parcelas] ");
                }

                // Billed store credit minus transfers must equal the installment sum, unless the
                // gap equals DifFaturamento. Example: credit 1000, transfers 200, installments 790
                // leaves a gap of 10, which passes only if DifFaturamento is 10.
                if (nPagoCreditoLoja - nValorRepasse != valorparcelas && valores != "0")
                {
                    decimal totalvendafatura = (nPagoCreditoLoja - nValorRepasse) - valorparcelas;
                  
                    if (DifFaturamento != totalvendafatura)
                    {
                        throw new Exception(("#A soma dos valores das distribuições das parcelas do valor faturado - Repasses não condizem com o valor do campo Faturado loja." +
                                             " VALOR FATURADO: " + (nPagoCreditoLoja - nValorRepasse) +
                                             " \r\n                                         VALOR TOTAL PARCELAS: " + valorparcelas +
                                             "      DIFERENÇA: " + totalvendafatura));
                    }

                }
                if (nPagoCreditoLoja > 0)
                {
                    // Any installment returned by this query blocks processing.
                    if (parcelasFatura.getListaParcelasVencimento(idVenda, dDataEmissao).Rows.Count > 0)
                    {
                        throw new Exception("#Existem parcelas com data de vencimento menor que o vencimento único da venda");
                    }
                }
            }
            #endregion

            #region recalcular valores e validar totais

            int tipoRecalculo = 1;
            cCartoesDaVenda CartoesRecalculo = new cCartoesDaVenda(trasacao);

            // Card values are recalculated before card data is read again, so the fees below use
            // the recalculated amounts and rates.
            CartoesRecalculo.recalcularValores(idVenda, tipoRecalculo, nCambioCartao, idUsuarioSession);

            DataTable taxjurosCartao = CartoesRecalculo.getDadosCartoesVenda(idVenda, false);

            // The fee and advance totals are rebuilt from zero on every run, so repeated
            // processing does not add to them.
            nTotalTaxasCCEmpresa = 0;
            nTotalAntecCCEmpresa = 0;
            Decimal valor_parcela = 0;
            Decimal perc_taxacc;
            Decimal perc_antecc;
            Decimal calc_taxajuros = 0;
            cTaxasJurosOperCC juros_perc = new cTaxasJurosOperCC(trasacao);
            bool Flconatabiliza = true;
            // aplicação MP 446 21/02/2023 - APLICADO APENAS PARA NOVAS VENDAS
            DateTime MP_446_28022023 = Convert.ToDateTime("2023-02-21");
            DateTime MP_446_28032023 = Convert.ToDateTime("2023-03-21");
            // fim aplicaçao MP

            foreach (DataRow row in taxjurosCartao.Rows)
            {
                #region validar se operadora de cartão está ativa
                if (Cancelados == "" && !string.IsNullOrEmpty(row["IdOperadora"].ToString()) && cliente_venda.IsAtivo(Convert.ToInt32(row["IdOperadora"])) == 0)
                {
                        throw new Exception("#A operadora informada está inativo no cadastro de pessoas.");
                }
                #endregion

                #region Validar parametossolicitarcambio
                if (row["idParametro"] == DBNull.Value || (row["idadmcc"] == DBNull.Value))
                {
                    if (row["tpRelacionamento"].Equals("pessoas") && row["tpCategoria"] != DBNull.Value && row["tpCategoria"].ToString() != "CLI")
                    {
                        throw new Exception("#Não foram encontrados os parametros financeiros para a operadora " + row["dsRazao"]);
                    }
                }
                #endregion
                // The card fee is a percentage of the card value. Example: value 1000 at 2.5%
                // gives 25. With interest of at most 1, the advance charge is (1000−25)×1.5/100 =
                // 14.625.
                valor_parcela = Convert.ToDecimal(row["nValorCartao"]);
                perc_taxacc = Convert.ToDecimal(row["nTaxaCC"]);
                perc_antecc = Convert.ToDecimal(row["nTaxaAntecip"]);
                calc_taxajuros = (valor_parcela * perc_taxacc)/100;

                // aplicação MP 446 21/02/2023 - APLICADO APENAS PARA NOVAS VENDAS
                MP_446_28022023 = Convert.ToDateTime("2023-02-21");
                MP_446_28032023 = Convert.ToDateTime("2023-03-21");
                // fim aplicaçao MP

                if (!string.IsNullOrEmpty(row["juros"].ToString()))
                {
                    if (Convert.ToDecimal(row["juros"]) <= decimal.One)
                    {
                        nTotalTaxasCCEmpresa += calc_taxajuros;
                        nTotalAntecCCEmpresa += ((valor_parcela - calc_taxajuros) * perc_antecc) / 100;
                    }
                    else if(Convert.ToDecimal(row["juros"]) > decimal.One && dDataEmissao >= MP_446_28022023 )
                    {
                        nTotalTaxasCCEmpresa += calc_taxajuros;
                        if (dDataEmissao >= MP_446_28032023)
                        {
                            nTotalAntecCCEmpresa += ((valor_parcela - Convert.ToDecimal(row["juros"])) * perc_antecc) / 100;
                        }
                        else
                        {
                            nTotalAntecCCEmpresa += ((valor_parcela) * perc_antecc) / 100;
                        }
                    }
                }
                // The flag turns false when any card row's flcontabiliza equals a boxed Int32
                // zero, and it stays false.
                if(Flconatabiliza && row["flcontabiliza"].Equals(0))
                {
                    Flconatabiliza = false;
                }
                
            }

            DateTime MP_446_18102017 = Convert.ToDateTime("2017-01-01");

            // From the cutoff date on, only positive store credit above transfers counts; earlier
            // sales use the full credit. Example: credit 1000, transfers 300, nPerAntecVenda 2
            // adds 700×2/100 = 14.
            decimal prazo_debito = dDataEmissao >= MP_446_18102017 ?  nPagoCreditoLoja > 0 && nPagoCreditoLoja > nValorRepasse ? nPagoCreditoLoja - nValorRepasse : 0 : nPagoCreditoLoja;
            nTotalAntecCCEmpresa += (prazo_debito) * nPerAntecVenda / 100;
            #endregion

            #region validação crédito autorizado
            // The sale starts as PROCESSADA. The credit check and the discount check can each
            // lower it to AGUARDANDO_APROVACAO.
            nSituacao = PROCESSADA;
            bool credito_autorizado = true;

            cPessoas c_pessoa_venda = new cPessoas(trasacao);
            
            // Authorized credit gets a margin of 1 before the client balance is consulted.
            // Example: authorized 500, credit 800, transfers 200: 501 < 600, so a balance of 550
            // leaves credit unauthorized.
            if (nCreditoAutorizado + 1 < nPagoCreditoLoja - nValorRepasse)
            {
                if (c_pessoa_venda.getValorSaldo(idCliente, idEmpresa) < nPagoCreditoLoja - nValorRepasse)
                {
                    credito_autorizado = false;

                    nSituacao = AGUARDANDO_APROVACAO;
                }
            }
            #endregion

            #region validação desconto autorizado
            nDescontoAutorizado = 0;
            // An excess discount moves the sale to approval only when the user cannot grant
            // discounts. The summed discount is recorded as the amount awaiting authorization.
            if (!desconto_aprovado && Permissoes.concededescontos == 0)
            {
                nSituacao = AGUARDANDO_APROVACAO;
                nDescontoAutorizado = valtotaldesconto;
            }
            #endregion 

            #region Validar pagamentos a vista

            // Conference dates are filled in only when no payment is left without conference and
            // nSituacao is 0.
            string ids_Sem_Conferencia = Cartao.ListaPagamentoSemConferencia(idVenda);
             
            if (string.IsNullOrWhiteSpace(ids_Sem_Conferencia))
            {
                if (nSituacao == 0 && (dDataConferenciaFP == null || String.IsNullOrEmpty(dDataConferenciaFP.ToString()))
                                               && (dDataPagamentoEmissor == null || String.IsNullOrEmpty(dDataPagamentoEmissor.ToString()))) 
                {
                    // A previously stored conference date is reused. Otherwise, invoiced sales
                    // take the issue date as the conference date.
                    object DataConf = BuscadDataConferenciaGravada();
                    if (DataConf == DBNull.Value)
                    {
                        //Se for fatura, deixar a mesma data do faturamento, não precisa de conferência, foi conferido no ato do faturamento
                        if (!String.IsNullOrEmpty(nrfatura.ToString()))
                        {
                            dDataConferenciaFP = dDataEmissao;
                            dsUsuarioConferioFP = "BRIVERIX";
                        }

                    }  
                    else
                    {
                        dDataConferenciaFP = Convert.ToDateTime(DataConf);
                        dsUsuarioConferioFP = "BRIVERIX";
                    }
                    
                }       
            }
            #endregion


            #region Validar Antecipação
            #region Definir a data de contabilização caso não exista
            // Cash and installment card amounts, with the four contabiliza parameters, decide
            // whether the accounting date is kept.
            Decimal valorPagtoAvista = CartoesRecalculo.PagamentoAvista(idVenda);
            Decimal valorPagtoParcelado = CartoesRecalculo.PagamentoParcelado(idVenda);

            bool ctb_det_a_vista = ParametrosContabeis.dscontabilizapagovista == 1;
            bool ctb_det_a_prazo = ParametrosContabeis.dscontabilizapagoprazo == 1;
            bool ctb_det_a_prazo_cr = ParametrosContabeis.dscontabilizapagocartaoloja == 1;
            bool ctb_det_c_cred = ParametrosContabeis.dscontabilizapagodireto == 1;
            bool nao_ctb_cortesia = Permissoes.contabilizavenda == 0;

            // The accounting date defaults to the issue date. It is cleared when any payment type
            // is present whose accounting flag is off and the user lacks contabilizavenda.
            if (String.IsNullOrEmpty(dDataContabil.ToString()))
            {
                dDataContabil = dDataEmissao;
            }

            if ((!ctb_det_a_vista && valorPagtoAvista > 0) ||
                (!ctb_det_a_prazo && nPagoCreditoLoja > 0) ||
                (!ctb_det_a_prazo_cr && valorPagtoParcelado > 0) ||
                (!ctb_det_c_cred && nPagoCartaoCccf > 0))
            {
                if (nao_ctb_cortesia)
                {
                    dDataContabil = null; ;
                }
            }
            #endregion
            #endregion

            // The query-builder state left over from earlier loads on this object is cleared
            // before its fields are set and saved.
            AllClean();
            dtHora = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffff"));
            idUsuario = idUsuarioSession;

            #region definir a data do primeiro processamento caso não exista
            // The first processing date is stamped with today's date only when credit was
            // authorized, so sales awaiting approval leave it empty.
            if (string.IsNullOrEmpty(dPrimeiroProcessamento.ToString())&& credito_autorizado)
            {
                dPrimeiroProcessamento = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd"));
            }

            #region Data de pagamento do emissor somente nos dias 20 e 21, caso contrário deverá ser 20 ou 21 do mês atual.

            // This adjustment applies only when no issuer payment date exists and
            // commission-by-release is enabled.
            if (!string.IsNullOrEmpty(dPrimeiroProcessamento.ToString()))
            {
                if (string.IsNullOrEmpty(dDataPagamentoEmissor.ToString()))
                {
                    if (ParametrosContabeis.nComissaoPorLiberacao == 1)
                    {
                        // Example: a sale issued on day 20 and first processed on day 21 gets its
                        // first processing date moved to day 20 of the issue month. The gap
                        // becomes 0 days, so the commission flag is set from the two weekdays.
                        if (Convert.ToInt16(dDataEmissao.Day) == 19 || Convert.ToInt16(dDataEmissao.Day) == 20)
                        {
                            if (Convert.ToInt16(Convert.ToDateTime(dPrimeiroProcessamento).Day) == 21)
                            {
                                dPrimeiroProcessamento = Convert.ToDateTime(String.Format("{0}-{1}-20", dDataEmissao.Year, dDataEmissao.Month));
                            }
                        }
                        if (Convert.ToDateTime(dPrimeiroProcessamento).Subtract(dDataEmissao).Days < 6)
                        {
                            flLiberarComissao = getValidarComissao(Convert.ToInt16(dDataEmissao.DayOfWeek), Convert.ToInt16(Convert.ToDateTime(dPrimeiroProcessamento).DayOfWeek));
                        }
                    }                
                }
            }

            #endregion
            #endregion
            // The payment totals are reread from the database and replace the values computed
            // earlier, right before saving. nPagoCreditoLoja is replaced only in card-table
            // billing mode, because only then does the query include that column.
            DataTable atualizarAuxiliares = getCamposTotalizadosAuxiliares(idVenda, fatura_tab_cv);
            if (atualizarAuxiliares.Rows.Count > 0)
            {
                nPagoCartaoCccf = Convert.ToDecimal(atualizarAuxiliares.Rows[0]["nPagoCartaoCccf"]);
                nPagoDinheiro = Convert.ToDecimal(atualizarAuxiliares.Rows[0]["nPagoDinheiro"]);
                nPagoFinanceira = Convert.ToDecimal(atualizarAuxiliares.Rows[0]["nPagoFinanceira"]);
                nPagoChequesPre = Convert.ToDecimal(atualizarAuxiliares.Rows[0]["nPagoChequesPre"]);
                nPagoCartaoLoja = Convert.ToDecimal(atualizarAuxiliares.Rows[0]["nPagoCartaoLoja"]);
                if (fatura_tab_cv == "1")
                {
                    nPagoCreditoLoja = Convert.ToDecimal(atualizarAuxiliares.Rows[0]["nPagoCreditoLoja"]);
                }
            }

            // Saving happens whether or not credit was authorized, so a sale awaiting approval
            // keeps its new status and dates.
            UpdateObj(idUsuarioSession, true);

            // Card fees and the issuer are updated first. Accounts are generated next, using this
            // sale object and PromotorFixo, and postings are generated last.
            if (credito_autorizado)
            {
                cContas cContas = new cContas(trasacao);
                atualizarTaxaCartaoeEmissor(idUsuarioSession, 0, idEmissor, IdPacote, dsOpcaoPacote,dDataEmissao);
                cContas.gerarContasVenda(this, idUsuarioSession, false, 0, PromotorFixo);
                gerarLancamentos(idUsuarioSession);
            }


        }



        /// <summary>
        /// Returns one row of payment totals for the sale, or no rows when the id is not in
        /// vendames. Every sum falls back to 0 through isnull.
        /// </summary>
        public DataTable getCamposTotalizadosAuxiliares(int idvenda, String faturadotabelacv)
        {
            // Each card payment is classified by accounting account and operator category. Cash
            // needs an accounting account and no refund account. Finance companies have a category
            // containing FIN but not CC. Pre-dated cheques contain CHE. The store-card total adds
            // the items' direct payments to CC operators that are not FIN.
            string sql = @"select 
isnull((Select sum(nvalorcartao) from CartoesDaVenda where idvenda = m.idvenda and idcontacontabil is not null and idcontareembolsos is null ) ,0) as nPagoDinheiro,  
  
 isnull((Select sum(nvalorcartao) from CartoesDaVenda cv
join pessoas pe on pe.idpessoa = cv.IdOperadora where idvenda = m.idvenda and idcontacontabil is null and idcontareembolsos is null and (pe.idCategoria like '%FIN%' and pe.idcategoria not like '%CC%')
) ,0) as nPagoFinanceira ,

isnull((Select sum(nvalorcartao) from CartoesDaVenda cv
join pessoas pe on pe.idpessoa = cv.IdOperadora where idvenda = m.idvenda and idcontacontabil is null and idcontareembolsos is null  and pe.idCategoria like '%CHE%'
) ,0) as nPagoChequesPre,  

  isnull((select sum(npagodireto) from vendaitens where idvenda = m.idvenda ),0)   AS nPagoCartaoCccf,
  

 isnull((select sum(npagodireto) from vendaitens where idvenda = m.idvenda ),0)+
isnull((Select sum(nvalorcartao) from CartoesDaVenda cv join pessoas pe on pe.idpessoa = cv.IdOperadora
where idvenda = m.idvenda and idcontacontabil is null and idcontareembolsos is null and (pe.idCategoria like '%CC%' and pe.idcategoria not like '%FIN%')) ,0)  as nPagoCartaoLoja ";


            // In card-table mode, store credit is the card payments whose operator is the sale's
            // own client, excluding those with a refund account.
            if (faturadotabelacv == "1")
            {
                sql += " ,  isnull((Select sum(nvalorcartao) from CartoesDaVenda where idvenda = m.idvenda and idcontacontabil is null and (idcontareembolsos is null or idcontareembolsos = 0) and idoperadora = m.idcliente) ,0)  as nPagoCreditoLoja ";
            }
            // The column list ends without a FROM clause, so this clause must be appended after
            // any optional column.
            sql += string.Format("from vendames m where m.idvenda = {0} ", idvenda);

            return executaQuerySql(sql, false);
        }

    }
}
