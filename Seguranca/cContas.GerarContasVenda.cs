/*
 * Turns a sale and its items into rows of the accounts table. gerarContasVenda loads the items and
 * several system parameters, then calls a chain of generators. Each generator takes the current
 * installment number nrParcela and returns the next one, so the entries they create get distinct
 * numbers. Receptive sales take a separate branch that marks the client and items and returns
 * early. Other sales end with a check that installments match the sale amounts, then a unit
 * update. The other methods cover net supplier payables, per-passenger purchase payments, the
 * transfer due-date lookup and copying the issuer's unit onto items, accounts and postings.
 */
#region Using directives
using System;
using System.Data;

#endregion

namespace Seguranca {
    public partial class cContas : cGeradorSql {

      
       
       
       /// <summary>
       /// Entry point for one sale. When idseqitens is 0 the whole sale is processed; a positive
       /// value limits the item query to that item and skips the whole block of generators, leaving
       /// only the receptive branch or the final check. flrecptivo picks the receptive path, and
       /// vpromotorfixo is passed through to the promoter commission generator.
       /// </summary>
       public void gerarContasVenda(cVendasEmissivo venda, int idUsuarioSession, bool flrecptivo = false, int idseqitens = 0, string vpromotorfixo = "0")
       {
           // Accounting parameters for the sale's company; the bonus, IRRF, IOF, prepayment, card
           // and promoter generators all receive this object.
           cParametrosContabeis contabeis = new cParametrosContabeis(trasacao);
           contabeis.carregarParametros(venda.idEmpresa);
           cVendaItensEmissivo vendaitens = new cVendaItensEmissivo(trasacao);
           // Returns every item of the sale plus PaxPrincipal, built as "surname / name" from the
           // first passenger row of the same item; items with no passenger get NULL there.
           string sql = string.Format("select i.*,(select top(1) dssobrenome + ' / ' + dsNome   from VendaPax Vp  where Vp.idvenda = i.idvenda" +
                                      "            and i.idseqitens = vp.idSeqItens) as PaxPrincipal from vendaitens i where i.idvenda = {0} ", venda.idVenda);

           // With a positive idseqitens the table holds one row at most, so every generator below
           // that receives listaItens sees only that item.
           if (idseqitens > 0)
           {
               sql += string.Format(" and i.idseqitens = {0} ",idseqitens);
           }

           DataTable listaItens = vendaitens.executaQuerySql(sql);
           // Each parameter below follows the same pattern: keep the default unless a row with
           // that name exists. The defaults are flprepagamento "0", faturadotabelacv "0",
           // tipovalores "2", gerarcontasnamoeda "0" and gerarcontasvalornetemissivo "0".
           string receber_pago = "0";
            cParametros parcartao = new cParametros();
            parcartao.addWhere("nmparametro", "flprepagamento");
            parcartao.Carregar();
            if (parcartao.temregistro)
            {
                receber_pago = parcartao.getValorAsString("vlparametro");
            }
            string faturado_tabelacv = "0";
            cParametros parfaturadotabelacv = new cParametros();
            parfaturadotabelacv.addWhere("nmparametro", "faturadotabelacv");
            parfaturadotabelacv.Carregar();
            if (parfaturadotabelacv.temregistro)
            {
                faturado_tabelacv = parfaturadotabelacv.getValorAsString("vlparametro");
            }
            string tipovalores = "2";
            cParametros partipovalores = new cParametros();
            partipovalores.addWhere("nmparametro", "tipovalores");
            partipovalores.Carregar();
            if (partipovalores.temregistro)
            {
                tipovalores = partipovalores.getValorAsString("vlparametro");
            }
            string gcontasnamoeda = "0";
            cParametros pargcontasnamoeda = new cParametros();
            pargcontasnamoeda.addWhere("nmparametro", "gerarcontasnamoeda");
            pargcontasnamoeda.Carregar();
            if (pargcontasnamoeda.temregistro)
            {
                gcontasnamoeda = pargcontasnamoeda.getValorAsString("vlparametro");
            }
            string gerarcontasvalornetemissivo = "0";
            cParametros pargertcontasvnetem = new cParametros();
            pargertcontasvnetem.addWhere("nmparametro", "gerarcontasvalornetemissivo");
            pargertcontasvnetem.Carregar();
            if (pargertcontasvnetem.temregistro)
            {
                gerarcontasvalornetemissivo = pargertcontasvnetem.getValorAsString("vlparametro");
            }
            // Numbering starts at 1 and is threaded through every generator call, each returning
            // the number to use next.
            int nrParcela = 1;

            if (idseqitens == 0)
            {               
                
                // Reads the loaded object's vlparametro, not the faturado_tabelacv string.
                // Installment entries are skipped when that value is "1" or when the sale's
                // nSistema is 1.
                if (parfaturadotabelacv.vlparametro != "1" && venda.nSistema != 1)
                {
                    nrParcela = gerarContasParcelasVenda(venda, nrParcela, idUsuarioSession);

                }
                nrParcela = gerarContasBonusVenda(venda, nrParcela, listaItens, contabeis,
                    idUsuarioSession, gcontasnamoeda, faturado_tabelacv);

                nrParcela = gerarContasIRRFVenda(venda, nrParcela, listaItens, contabeis, idUsuarioSession
                    , gcontasnamoeda);
                
                nrParcela = gerarContasIOFVenda(venda, nrParcela, listaItens, contabeis, idUsuarioSession, gcontasnamoeda);

                // Net-value payables per item only when the parameter is exactly "1"; see
                // gerarContasValorNetEmissivo.
                if (gerarcontasvalornetemissivo == "1") {
                    nrParcela = gerarContasValorNetEmissivo(venda, nrParcela, listaItens, idUsuarioSession, idseqitens);
                }

                // Prepayment entries are generated unless flprepagamento is "1".
                if (receber_pago != "1")
                {
                    nrParcela = gerarContasPrePagamento(venda, nrParcela, listaItens, contabeis, idUsuarioSession, gcontasnamoeda);

                }

                // With the default combination (faturadotabelacv "0", tipovalores "2") card
                // entries are numbered from 30, whatever the earlier generators returned. For
                // example, after three entries nrParcela is 4 but cards still start at 30.
                if (faturado_tabelacv == "0" && tipovalores == "2")
                {
                    nrParcela = 30;
                }
                nrParcela = gerarContasParcelasCartao(venda, nrParcela, contabeis, idUsuarioSession);
                // Non-receptive sales get promoter commission here; receptive sales get emitter
                // commission here and promoter commission again in the receptive branch below.
                if (flrecptivo == false) {
                    nrParcela = gerarContasComissaoPromotor(venda, nrParcela, listaItens, contabeis, idUsuarioSession, gcontasnamoeda, vpromotorfixo);
                }
                if (flrecptivo == true) {
                    nrParcela = gerarContasComissaoEmissor(venda, nrParcela, listaItens, idUsuarioSession, idseqitens, "EMISSOR");
                }

                // Transfer entries are only built when tipovalores is "0" or faturadotabelacv is
                // "1", which never overlaps the numbering-from-30 case above.
                if (tipovalores == "0" || faturado_tabelacv == "1")
                {
                    string vencimentorepasse = "dataemissao";
                    cParametros parDataRepasse = new cParametros();
                    parDataRepasse.addWhere("nmparametro", "vencimentorepasse");
                    parDataRepasse.Carregar();
                    if (parDataRepasse.temregistro)
                    {
                        vencimentorepasse = parDataRepasse.getValorAsString("vlparametro");
                    }
                    // Stays empty unless vencimentorepasse is "ultimaparcela", so with the default
                    // "dataemissao" gerarContasRepasse receives an empty due date.
                    string dvencimentoCli = ""; 
                    // Looks up the latest card due date among groupings of category 'CLI'. If none
                    // is found (the query returns '' via isnull), it retries across all groupings
                    // of the sale. This is the same lookup getDataVencimentoRepasse performs.
                    if (vencimentorepasse == "ultimaparcela") {
                        sql = string.Format(
                            "(select isnull(cast(max(cdv.dVencimento) as varchar(10)),'') as ultimovencimento from CartoesDaVenda cv join AgrupamentoPagamento ag on ag.idAgrupamentoPagamento = cv.idAgrupamentoPagamento" +
                            "                                                    join CartoesDaVendaVencimento cdv on cdv.idLancamento = cv.IdLancamento where IdVenda = {0} and ag.tpCategoria = 'CLI' )", venda.idVenda);
                        dvencimentoCli = (string)executaEscalar(sql);
                        if (string.IsNullOrEmpty(dvencimentoCli)) {
                            sql = string.Format(
                            "(select isnull(cast(max(cdv.dVencimento) as varchar(10)),'') as ultimovencimento from CartoesDaVenda cv join AgrupamentoPagamento ag on ag.idAgrupamentoPagamento = cv.idAgrupamentoPagamento" +
                            "                                                    join CartoesDaVendaVencimento cdv on cdv.idLancamento = cv.IdLancamento where IdVenda = {0} )", venda.idVenda); 
                            dvencimentoCli = (string)executaEscalar(sql);
                        }
                    }

                    nrParcela = gerarContasRepasse(venda, nrParcela, listaItens,
                        idUsuarioSession, venda.nSistema, gcontasnamoeda, idseqitens, dvencimentoCli);
                }

            }
           
           // The receptive branch runs for any idseqitens. On a whole-sale run where the transfer
           // block above also ran, gerarContasRepasse is reached a second time, this time with an
           // empty due date.
           if (flrecptivo == true)
           {
                nrParcela = gerarContasRepasse(venda, nrParcela, listaItens,
                    idUsuarioSession, venda.nSistema,gcontasnamoeda,idseqitens, "");
                nrParcela = gerarContasItensReceptivoFornecedor(venda, nrParcela, listaItens,
                    idUsuarioSession, idseqitens);
                nrParcela = gerarContasVendaItensFaturado(venda, nrParcela,listaItens,idUsuarioSession);
                nrParcela = gerarContasVendedorExtra(venda, nrParcela, listaItens, idUsuarioSession);
                nrParcela = gerarContasComissaoPromotor(venda, nrParcela, listaItens, contabeis, idUsuarioSession, gcontasnamoeda, vpromotorfixo);

                // Marks client accounts and the sale's items as processed. Items flagged
                // PROCESSADA = "1" are then skipped by gerarContasValorNetEmissivo on later
                // whole-sale runs.
                gerarUpdateClienteContas(venda.idCliente, venda.idVenda);
                gerarUpdateVendaItensProcessada(venda.idVenda);

                // Returning here skips both the installment consistency check and the unit update
                // below.
                return;
           }
       
           // Both sides are rounded to 2 decimals. The installment total must equal
           // nPagoCreditoLoja - nValorRepasse - DifFaturamento; for example 1000 - 200 - 0 = 800,
           // so an installment sum of 799.99 throws. The check applies only when faturadotabelacv
           // is "0".
           if(Math.Round(conferirContasParcelasVenda(venda), 2) != Math.Round(venda.nPagoCreditoLoja- venda.nValorRepasse - venda.DifFaturamento,2)
                && faturado_tabelacv == "0")
            {
                throw new System.Exception("#Valores Distribuidos no parcelamento da venda, não confere com o contas, refaça a açao [Distruibir Parcelas]");
            }

            // Units are only propagated when the whole sale was processed.
            if (idseqitens == 0) {
                gerarUpdateUnidades(venda.idEmpresa, venda.idVenda);

            }
        }

        /// <summary>
        /// Creates or updates one payable per item, with dsoperacao FATPAGARITEM, for the supplier
        /// net value minus prepayment. Items with a zero net value are skipped. Returns the next
        /// free installment number.
        /// </summary>
        public int gerarContasValorNetEmissivo(cVendasEmissivo venda, int nrParcela, DataTable listaItens, int idUsuarioSession, int idseqitens)
        {

            int idseqitemvenda = 0;
            decimal val = 0;
            decimal valor_emis = 0;
            // contasRepasse is used both to look up an existing payable and to build the row to
            // write, so it is cleared with AllClean before each lookup and after each write.
            cContas contasRepasse = new cContas(trasacao);

            cTipoCategoria tipocategoria = new cTipoCategoria(trasacao);
            cContas contas = new cContas(trasacao);
            cTipoTituloServico categservico = new cTipoTituloServico(trasacao);
            cServicos servicos = new cServicos(trasacao);
            cPagamentos pagamentos = new cPagamentos(trasacao);

            // Principal passenger of the sale, written into dsobservacao of every payable created
            // here.
            cPaxReceptivo pax = new cPaxReceptivo(trasacao);
            pax.addWhere("idvenda", venda.idVenda);
            pax.addWhere("flprincipal", "SIM");
            pax.CarregarObj();
            string pax_principal = pax.nmPax; 

            foreach (DataRow r in listaItens.Rows)
            {   
                // não processa quando já foi processada, apenas no momento que não for processada ou idseqitens maior que zero
                if(r["PROCESSADA"].ToString() == "1" && idseqitens == 0) {
                    continue;
                }
   
             
                // The item sequence keys the existing-payable lookup, the removal of supplier
                // entries and the purchase-passenger query.
                idseqitemvenda = (int)r["IDSEQITENS"];

                //verifica se já possui um repasse para não inserir em duplicidade
                contasRepasse.AllClean();
                contasRepasse.addWhere("idvenda", venda.idVenda);
                contasRepasse.addWhere("idseqitens", idseqitemvenda);
                contasRepasse.addWhere("dsoperacao", "FATPAGARITEM");
                DataTable repasse = contasRepasse.getTodosRegistros();
                int numconta = 0;

                // Only the first matching payable is used; numconta > 0 turns the write below into
                // an Update of that row instead of an Insert.
                if (repasse.Rows.Count > 0) {
                    numconta = Convert.ToInt32(repasse.Rows[0]["idconta"].ToString());
                }

                // Proceeds when the item has no receptive supplier payment, or when it already has
                // a FATPAGARITEM payable to refresh.
                if (getPagamentoItemReceptivoFornecedor(venda.idVenda, idseqitemvenda) == 0 || numconta > 0)
                {
                    servicos.AllClean();
                    servicos.addWhere("idservico", r["IDSERVICO"].ToString());
                    servicos.CarregarObj();

                    // val is in the billing currency and valor_emis in the issuing currency; both
                    // are net minus prepayment, for example 500 - 150 = 350; the prepayment, kept in
                    // its own currency, is converted at the supplier's rate: 2000 - 100 * 5 = 1500.
                    val = (Convert.ToDecimal(r["NTOTALNETCOB"])) - Convert.ToDecimal(r["NVALORPREPAGTOCOB"]);
                    valor_emis = (Convert.ToDecimal(r["NTOTALNET"])) - Convert.ToDecimal(r["NVALORPREPAGTO"]) * Convert.ToDecimal(r["NCAMBIOFORNECEDOR"]);

                    // For new payables, any receptive supplier entries for this item are removed
                    // first, so the item's cost is not booked twice.
                    if (numconta == 0) {
                        removeContasItensReceptivoFornecedor(venda.idVenda, idseqitemvenda);
                    }

                        // Sign and skipping are decided by valor_emis alone; val only follows it.
                        if (valor_emis != 0)
                        {

                            contasRepasse.addCampo("idtitulo", venda.idVenda, true);
                            contasRepasse.addCampo("idvenda", venda.idVenda, true);
                            contasRepasse.addCampo("idseqitens", idseqitemvenda, true);
                            contasRepasse.addCampo("dsnfautorizacao", venda.nNotaFiscal, true);
                            contasRepasse.addCampo("idunidade", r["IDUNIDADE"], true);
                            contasRepasse.addCampo("idempresa", r["IDUNIDADE"], true);
                            contasRepasse.addCampo("dtemissao", Convert.ToDateTime(r["DDATAEMISSAOITEM"]).ToString("yyyy-MM-dd"), true);
                            contasRepasse.addCampo("dtvencimento", Convert.ToDateTime(r["DDATAEMISSAOITEM"]).ToString("yyyy-MM-dd"), true);

                            contasRepasse.addCampo("idmoeda", r["IDMOEDACOB"], true);

                            // Negative values are stored as positive amounts with tpconta 1,
                            // positive ones with tpconta 2. For example, valor_emis -300 becomes
                            // vltitulo 300 with tpconta 1.
                            if (valor_emis < 0)
                            {
                                contasRepasse.addCampo("vlfaturamo", val * -1, true);
                                contasRepasse.addCampo("vltitulomo", val * -1, true);
                                contasRepasse.addCampo("vlfatura", valor_emis * -1, true);
                                contasRepasse.addCampo("vltitulo", valor_emis * -1, true);
                                contasRepasse.addCampo("tpconta", 1, true);
                            }
                            else
                            {
                                contasRepasse.addCampo("vlfaturamo", val, true);
                                contasRepasse.addCampo("vltitulomo", val, true);
                                contasRepasse.addCampo("vlfatura", valor_emis, true);
                                contasRepasse.addCampo("vltitulo", valor_emis, true);
                                contasRepasse.addCampo("tpconta", 2, true);
                            }

                            contasRepasse.addCampo("dsobservacao", pax_principal, true);

                            contasRepasse.addCampo("idbanco", venda.idbanco, true);
                            contasRepasse.addCampo("idcreddev", r["IDFORNECEDOR"], true);
                            contasRepasse.addCampo("idservico", venda.IdPacote, true);

                            contasRepasse.addCampo("naberfech", 0, true);
                            int idtptutilio = 1;
                            contasRepasse.addCampo("idtptitulo", idtptutilio, true);

                            contasRepasse.addCampo("idcategoria", 8, true);

                            contasRepasse.addCampo("dsnfautorizacao", r["dslocalizadorhotel"], true);

                            contasRepasse.addCampo("dsoperacao", "FATPAGARITEM", true);


                            // Category 8 must exist, because its idcontacontabil becomes
                            // idPartida; without it the whole generation aborts with an exception.
                            tipocategoria.addWhere("idtpcategoria", 8);
                            tipocategoria.Carregar();
                            if (!tipocategoria.temregistro)
                            {
                                throw new System.Exception("Não foi possível encontrar a conta contabil para a categoria 5");
                            }

                            contasRepasse.addCampo("idPartida", tipocategoria.getValor("idcontacontabil"), true);
                            contasRepasse.addCampo("idcentrocusto", venda.idCentroCusto, true); //Centro de custo

                            // Finds the first number, starting at nrParcela, that no account of
                            // this sale uses. For example, if 3 and 4 are taken and nrParcela is
                            // 3, the loop ends at 5. On an update the row's own current number
                            // counts as taken too.
                            contas.addWhere("idtitulo", venda.idVenda);
                            contas.addWhere("nrparcelas", nrParcela);
                            contas.Carregar();
                            while (contas.temregistro)
                            {

                                contas.WhereClean();
                                contas.addWhere("idtitulo", venda.idVenda);
                                contas.addWhere("nrparcelas", ++nrParcela);
                                contas.Carregar();
                            }
                            contasRepasse.addCampo("idparcela", nrParcela, true);
                            contasRepasse.addCampo("nrparcelas", nrParcela, true);

                            contasRepasse.addCampo("DataIn", Convert.ToDateTime(r["DDATAIN"]).ToString("yyyy-MM-dd"), true);
                            contasRepasse.addCampo("DataOut", Convert.ToDateTime(r["DDATAOUT"]).ToString("yyyy-MM-dd"), true);

                            contasRepasse.addCampo("PaxPrincipal", r["PaxPrincipal"], true);
                            // The lookup filters were cleared earlier, so the only where clause on
                            // this update is the idconta.
                            if (numconta > 0)
                            {
                                contasRepasse.addWhere("idconta", numconta);
                                contasRepasse.Update(idUsuarioSession);
                            }
                            else {
                                contasRepasse.Insert(idUsuarioSession);
                            }
                            // Moves past the number just written, so the next item or generator
                            // does not collide with it.
                            nrParcela++;
                            contasRepasse.AllClean();
                            // The category and numbering helpers are cleared so their filters
                            // don't accumulate across items.
                            tipocategoria.AllClean();
                            contas.AllClean();



                            //Gera o valor de compra dentro de um item, insere em contasPagar e se é um pacote ele tb insere o pax para fazer o pagamento dentro do item
                            if (r["TIPOVENDA"].ToString() == "PRODUTO_COMPRA")
                            {
                                // For purchased products, one payment is inserted per passenger
                                // row. It is linked to the original sale's account and worth that
                                // passenger's share of the item total.
                                DataTable vendaPaxOriginal = getContaPaxVendaOriginal(venda.idVenda, idseqitemvenda.ToString());

                                for (int i = 0; i < vendaPaxOriginal.Rows.Count; i++)
                                {
                                    // The share is written as text, so a decimal comma is replaced
                                    // with a dot; for example "300,50" becomes "300.50".
                                    string valFinalPagar = vendaPaxOriginal.Rows[i]["nTotalItemPorPax"].ToString().Replace(",", ".");

                                    pagamentos.AllClean();
                                    pagamentos.addCampo("idconta", vendaPaxOriginal.Rows[i]["IDConta"].ToString(), true);
                                    pagamentos.addCampo("nvalor", valFinalPagar, true);
                                    pagamentos.addCampo("nvalormo", valFinalPagar, true);
                                    pagamentos.addCampo("ddata", venda.dDataEmissao, true);
                                    pagamentos.addCampo("idmoeda", 1, true);
                                    pagamentos.addCampo("dsobs", "ITEM/PRODUTO DE COMPRA DO PACOTE:" + servicos.IdServico.ToString() + "-" + servicos.dsNome, true);
                                    pagamentos.addCampo("operacao", "FATPAGARITEM", true);
                                    pagamentos.addCampo("dthora", DateTime.Now.ToString("dd-MM-yyyy hh:mm:ss"), true);
                                    pagamentos.addCampo("idusuario", idUsuarioSession, true);
                                    pagamentos.addCampo("ddatahorabaixa", DateTime.Now.ToString("dd-MM-yyyy hh:mm:ss"), true);
                                    // Payments are in currency 1, dated at the sale's issue date,
                                    // and flagged "P" under the same FATPAGARITEM operation as the
                                    // payable.
                                    pagamentos.addCampo("dsbaixapartot", "P", true);
                                    pagamentos.Insert(idUsuarioSession);
                                }
                            }
                        }
                }
            }

            // Returned number is one past the last one written, or the input value if no item
            // produced an entry.
            return nrParcela;
        }


        /// <summary>
        /// Lists passengers of a purchase sale item, each with its original passenger's sale and
        /// that sale's account IDConta. nTotalItemPorPax is the item total divided by the number of
        /// passenger rows on the item; for example 900 over 3 passengers gives 300. A non-numeric
        /// idseqitens parses to 0. The where clause on paxOriginal keeps only rows that have an
        /// original passenger, and every account of the original sale yields its own row.
        /// </summary>
        public DataTable getContaPaxVendaOriginal(int idvenda, string idseqitens)//Gera paxItensCompra para alimentar na tabela pagamentos processo contabil e lançamentos                        
        {
            int seqItens;
            int.TryParse(idseqitens, out seqItens);
            string sql = $@" 
		                  select 
		                        paxCompra.idVenda as idVendaCompra, 
		                        paxCompra.idVendaPax, 
		                        paxCompra.idSeqItens as idSeqItensCompra ,
		                        paxCompra.idVendaPaxOriginal, 
		                        paxOriginal.idVenda as idVendaOriginal,		
		                        conta.IDConta,		
		                        itens.NTOTALITEMMO,
	                            grVlItens.nTotalItemPorPax
                        from VendaPax paxCompra 
                        left join VendaPax paxOriginal on paxOriginal.idVendaPax = paxCompra.idVendaPaxOriginal  
                        left join contas conta on conta.idvenda = paxOriginal.idVenda 
                        left join VendaItens itens on itens.IDVENDA = paxCompra.idVenda and itens.IDSEQITENS = paxCompra.idSeqItens 
                        left join (select 
						                        paxCompraGrupo.idVenda, 		 
						                        paxCompraGrupo.idSeqItens,				
						                        itens.NTOTALITEMMO / count(paxCompraGrupo.idSeqItens) as nTotalItemPorPax
			                        from VendaPax paxCompraGrupo
			                        left join VendaItens itens on itens.IDVENDA = paxCompraGrupo.idVenda and itens.IDSEQITENS = paxCompraGrupo.idSeqItens 			
			                        group by paxCompraGrupo.idVenda, paxCompraGrupo.idSeqItens, itens.NTOTALITEMMO) as grVlItens on grVlItens.idVenda = paxCompra.idVenda and grVlItens.idSeqItens = paxCompra.idSeqItens 
                        where paxCompra.idVenda = {idvenda} and paxOriginal.idSeqItens = {seqItens};";

            return executaQuerySql(sql);            
        }



        /// <summary>
        /// Returns the latest card due date for the sale when vencimentorepasse is "ultimaparcela".
        /// The client-category ('CLI') groupings are tried first, then all groupings. Any other
        /// setting, including the default, returns an empty string.
        /// </summary>
        public string getDataVencimentoRepasse(int idVenda)
        {
            string vencimentorepasse = "dataemissao";
            cParametros parDataRepasse = new cParametros();
            parDataRepasse.addWhere("nmparametro", "vencimentorepasse");
            parDataRepasse.Carregar();
            if (parDataRepasse.temregistro)
            {
                vencimentorepasse = parDataRepasse.getValorAsString("vlparametro");
            }
            string vecimcartao = "";
            if (vencimentorepasse == "ultimaparcela")
            {
                string sql = string.Format(
                    "(select isnull(cast(max(cdv.dVencimento) as varchar(10)),'') as ultimovencimento from CartoesDaVenda cv join AgrupamentoPagamento ag on ag.idAgrupamentoPagamento = cv.idAgrupamentoPagamento" +
                    "                                                    join CartoesDaVendaVencimento cdv on cdv.idLancamento = cv.IdLancamento where IdVenda = {0} and ag.tpCategoria = 'CLI' )", idVenda);
                // The query wraps max in isnull(...,''), so a sale without card due dates yields
                // an empty string and triggers the fallback.
                vecimcartao = (string)executaEscalar(sql);
                if (string.IsNullOrEmpty(vecimcartao)) {
                    sql = string.Format(
                    "(select isnull(cast(max(cdv.dVencimento) as varchar(10)),'') as ultimovencimento from CartoesDaVenda cv join AgrupamentoPagamento ag on ag.idAgrupamentoPagamento = cv.idAgrupamentoPagamento" +
                    "                                                    join CartoesDaVendaVencimento cdv on cdv.idLancamento = cv.IdLancamento where IdVenda = {0} )", idVenda); 
                    vecimcartao = (string)executaEscalar(sql);
                }
            }
            return vecimcartao;
        }

        /// <summary>
        /// Copies the unit of each item's issuer (pessoas.IDUNIDADE) onto the sale's items, and
        /// onto the accounts and postings tied to each item. In accounts and postings the same unit
        /// is also written into IDEMPRESA.
        /// </summary>
        public void gerarUpdateUnidadesItens(int idVenda)
        {
            
            DataTable dtUnidades = new DataTable();
            string sql = "";
            sql = string.Format($@"select P.IDUNIDADE, VI.IDEMISSORITEM, IDITEM, IDSEQITENS from vendaitens VI
join pessoas p on p.idpessoa = vi.idemissoritem 
where idvenda = {idVenda}  ");

            // One row per item; items whose issuer has no pessoas row are dropped by the inner
            // join and left unchanged.
            dtUnidades = this.executaQuerySql(sql);
            for (int i = 0; i < dtUnidades.Rows.Count; i++)
            {
                // Updates every item of the sale that has this issuer, so with several items from
                // one issuer the same update repeats with the same values.
                sql = string.Format(
                @"update vendaitens set IDUNIDADE = {0}
                where IDEMISSORITEM = {1} and IDVENDA = {2} ",
                dtUnidades.Rows[i]["IDUNIDADE"].ToString(), dtUnidades.Rows[i]["IDEMISSORITEM"].ToString(), idVenda);
                this.executaQuerySql(sql);

                // Accounts are matched by item sequence (IDSEQITENS), as written by
                // gerarContasValorNetEmissivo.
                sql = string.Format(
                @"update contas set IDUNIDADE = {0},
                IDEMPRESA =  {1}
                where IDSEQITENS = {2} and IDVENDA = {3} ",
                dtUnidades.Rows[i]["IDUNIDADE"].ToString(), dtUnidades.Rows[i]["IDUNIDADE"].ToString(), dtUnidades.Rows[i]["IDSEQITENS"].ToString(), idVenda);
                this.executaQuerySql(sql);

                // Postings are matched by IDITEM rather than the item sequence.
                sql = string.Format(
                @"update lancamentos set IDUNIDADE = {0},
                IDEMPRESA =  {1}
                where IDITEM = {2} and IDVENDA = {3} ",
                dtUnidades.Rows[i]["IDUNIDADE"].ToString(), dtUnidades.Rows[i]["IDUNIDADE"].ToString(), dtUnidades.Rows[i]["IDITEM"].ToString(), idVenda);
                this.executaQuerySql(sql);
            }

        }

    }
}
