/*
 * Turns a sale into financial accounts (contas) and ledger entries (lancamentos). Card payments
 * become one account per card installment. Receptive items each get a transfer-commission account
 * and a supplier account, and when a receptive refund is passed, a matching ledger entry is added
 * for each. Emissive refunds get a refund account and a pair of fee entries. The account
 * generators share one numbering rule: the caller passes nrParcela, each insert moves it past any
 * number the sale's title already uses, and the next free number is returned so the calls can be
 * chained. Every helper object is opened on this object's transaction (trasacao).
 */
using System;
using System.Data;
using System.Linq;



namespace Seguranca
{
    public partial class cContas : cGeradorSql
    {
        /// <summary>
        /// Returns the next installment number to use after this sale's card accounts. The card
        /// payments come from getDadosCartoesVenda. Each card with no payment is rebuilt from its
        /// stored installments, and any card with a payment is left as it is. A zero installment
        /// count raises an exception, which the catch below rethrows with only its message.
        /// </summary>
        public int gerarContasParcelasCartao(cVendasEmissivo venda, int nrParcela, cParametrosContabeis pcontabil, int idUsuarioSession)
        {

            // vContascaixa is the builder for every account row inserted here. Each other helper
            // is opened on its transaction so all the reads and writes of the run share it.
            cContas vContascaixa = new cContas(trasacao);

            cTipoCategoria tp = new cTipoCategoria(trasacao);
            cContas vCon = new cContas(vContascaixa.trasacao);
            cCartoesDaVendaParcela cp = new cCartoesDaVendaParcela(vContascaixa.trasacao);
            cPessoas a = new cPessoas(vContascaixa.trasacao);

            cCartoesDaVenda vCartoesDaVenda = new cCartoesDaVenda(vContascaixa.trasacao);

            cPagamentos vPagamentos = new cPagamentos(vContascaixa.trasacao);
            cUsuario vUsuario = new cUsuario(vContascaixa.trasacao);

            try
            {
                vUsuario.addWhere("idusuario", idUsuarioSession);
                vUsuario.Carregar();

                vCartoesDaVenda.addWhere("IdVenda", venda.idVenda);

                DataTable vtCards = vCartoesDaVenda.getDadosCartoesVenda(venda.idVenda);
                DataTable vtCardsp = new DataTable();


                // Runs once for the sale, before any card is examined or any account is inserted.
                vContascaixa.deletacontas(venda.idVenda, 0);

                string dsparcela;
                int nrRegistros = 0;
                int idpartida;
                int idseqParcela;
                decimal vlParcelas;
                decimal vlParcelamo;
                decimal vlTaxaOp;

                // When the company parameter is 1, cards without an operator still get financial
                // accounts. The skip rule further down reads this flag.
                bool geracartaogeroucontaspagodinheiro = pcontabil.dsGerarContasPagoDinheiro == 1 ? true : false;

                foreach (DataRow vrow in vtCards.Rows)
                {
                    //Controle de exclusão via rotina, quando apagar as contas do cartão tem que verificar se tem pagamento nele.
                    if (getPagamentosCartaoDaVenda(venda.idVenda, (int)vrow["IdLancamento"]) == 0)
                    {

                        //Carregar o parametro contabil financeiro por operadora
                        cParametrosContabeisFinanceiro vparamOper = new cParametrosContabeisFinanceiro(vContascaixa.trasacao);
                        // Financial parameters are looked up per company and card operator.
                        // dsGeraValorLiquido below decides whether the operator fee is taken off
                        // each installment.
                        vparamOper.addWhere("idempresa", venda.idEmpresa);
                        vparamOper.addWhere("idpessoa", vrow["IdOperadora"]);
                        vparamOper.CarregarObj();

                        // The payment grouping supplies tpCategoria. It is only used when the
                        // card's installments have to be generated.
                        cAgrupamentoPagamento vagrupamento = new cAgrupamentoPagamento(vContascaixa.trasacao);
                        vagrupamento.addWhere("idAgrupamentoPagamento", vrow["idAgrupamentoPagamento"]);
                        vagrupamento.CarregarObj();

                        // Clears this card's previous accounts first, so that running the method
                        // again replaces them instead of adding a second set.
                        removeContasCartoesDaVenda(venda.idVenda, (int)vrow["IdLancamento"]);

                        nrRegistros = 0;
                        idpartida = 0;
                        // The counterparty (credor/devedor) is the card operator. A card with no
                        // operator (DBNull) falls back to the sale's client.
                        idpartida = vrow["IdOperadora"].Equals(DBNull.Value) ? venda.idCliente : (int)vrow["IdOperadora"];

                        // A card row with a nonempty idcontareembolsos other than "0" replaces the
                        // counterparty with the person in the company's nreembolsoRecep parameter.
                        // An empty value or "0" keeps the operator or client chosen above.
                        if (!string.IsNullOrEmpty(vrow["idcontareembolsos"].ToString()))
                        {
                            if (vrow["idcontareembolsos"].ToString() != "0")
                            {
                                cParametrosContabeis reembolso = new cParametrosContabeis(vContascaixa.trasacao);
                                reembolso.addWhere("idEmpresa", venda.idEmpresa);
                                reembolso.Carregar();

                                idpartida = reembolso.getValorAsInt("nreembolsoRecep");
                            }
                        
                        }
                        //se a venda for direta e a operadora for nulo não deve gerar partida no financeiro, só na contabilidade
                        if (!geracartaogeroucontaspagodinheiro && vrow["IdOperadora"].Equals(DBNull.Value) && vrow["tpconta"].ToString() != "3")
                        {
                            continue;
                        }

                        // nNumParcelas is the number of installments on the card. A value of 0
                        // stops the whole run with the card's name and authorization in the
                        // message.
                        nrRegistros = (int)vrow["nNumParcelas"];

                        if (nrRegistros == 0)
                        {
                            throw new Exception(string.Format("#Cartão - <b>{0}</b> - Autorizaçào: {1} não tem parcelas definida.", vrow["dsRazao"], vrow["dsAutorizacao"]));
                        }

                        vlParcelas = (decimal)vrow["nValorLiquido"];



                        // This is an even split of the net value, for example 100.00 over 3
                        // installments gives 33.33. The accounts themselves take each
                        // installment's stored nValorParcela in the loop below, not this split.
                        vlParcelas = Math.Round(vlParcelas / nrRegistros, 2);

                        // This is the rounding remainder of the split. In the 100.00 over 3
                        // example it is 100.00 − 99.99 = 0.01.
                        decimal total = (decimal)vrow["nValorLiquido"] - (Math.Round(vlParcelas * nrRegistros, 2));



                        cp.addWhere("idLancamento", vrow["IdLancamento"]);
                        // Reads the card's stored installments. If there are none,
                        // GerarParcelasCartao creates them using the card's due day
                        // nDiaVencimentoCC, and they are read back with getTodosRegistros.
                        vtCardsp = cp.getParcelasdoCartao(vrow["IdLancamento"].ToString());

                        if (vtCardsp.Rows.Count == 0)
                        {
                            cp.GerarParcelasCartao((int)vrow["IdLancamento"], idUsuarioSession, vContascaixa.trasacao, (int)vrow["nDiaVencimentoCC"], vagrupamento.tpCategoria, false);

                            vtCardsp = cp.getTodosRegistros();
                        }



                        // Loads the counterparty and turns its category list into a ledger account
                        // through getPartidaContasPessoa. That account is the idPartida of cards
                        // that have an operator.
                        a.addWhere("idPessoa", idpartida);
                        a.Carregar();
                        string idcontacategpessoa = a.getValorAsString("idCategoria");



                        // idseqParcela numbers this card's accounts from 1. It only advances for
                        // installments with a nonzero value.
                        idseqParcela = 0;
                        int idpartidacontascaixa = 0;

                        idpartidacontascaixa = getPartidaContasPessoa(idcontacategpessoa);

                        tp.getValorAsInt("idtpcategoria");


                        foreach (DataRow vrow2 in vtCardsp.Rows)
                        {
                            // vlParcelas holds the local amount and vlParcelamo the foreign one.
                            // Both start as the installment value, and an installment of 0
                            // produces no account.
                            vlParcelas = (decimal)vrow2["nValorParcela"];
                            vlParcelamo = (decimal)vrow2["nValorParcela"];
                            if (vlParcelas != 0)
                            {


                                vContascaixa.addCampo("idtitulo", venda.idVenda);
                                vContascaixa.addCampo("idvenda", venda.idVenda);
                                vContascaixa.addCampo("idsequenciaparcela", idseqParcela += 1);
                                vContascaixa.addCampo("idtptitulo", vrow["idtptitulo"]);
                                vContascaixa.addCampo("idCartoesDaVenda", vrow["IdLancamento"]);
                                vContascaixa.addCampo("idVencimentoParcela", vrow2["idVencimentoCartao"]);
                                vContascaixa.addCampo("dtemissao", vrow["dDataEmissao"]);
                                // An installment with no due date falls due on the sale's emission
                                // date.
                                vContascaixa.addCampo("dtvencimento", vrow2["dVencimento"].Equals(DBNull.Value) ? venda.dDataEmissao : vrow2["dVencimento"]);

                                // Only a foreign currency (idMoeda above 1) with a positive
                                // exchange rate is converted. calculacambio gets the inverse
                                // conversion factor text, the installment value, the rate and 3.
                                // Otherwise the foreign amount stays equal to the local one.
                                if ((int)vrow["idMoeda"] > 1 && (decimal)vrow["nCambio"] > 0)
                                {
                                    vlParcelamo = funcoes.calculacambio(vrow["dsfatorconversaoinverso"].ToString(), (decimal)vrow2["nValorParcela"], (decimal)vrow["nCambio"], 3);

                                }

                                vlTaxaOp = (decimal)vrow["nTaxaCC"];
                                // With "S", the operator fee nTaxaCC is a percentage taken off
                                // both amounts, rounded to 2 places. For example, 200.00 at 2.5
                                // leaves 200.00 − 5.00 = 195.00.
                                if (vparamOper.dsGeraValorLiquido == "S")
                                {
                                    vlParcelas = vlParcelas - Math.Round(vlParcelas * vlTaxaOp / 100, 2);
                                    vlParcelamo = vlParcelamo - Math.Round(vlParcelamo * vlTaxaOp / 100, 2);
                                }


                                // vlfatura carries the card's whole net value, while vltitulo
                                // carries just this installment.
                                vContascaixa.addCampo("vlfatura", vrow["nValorLiquido"]);
                                vContascaixa.addCampo("vltitulo", vlParcelas);


                                // For the local currency, the foreign-amount columns repeat the
                                // local values.
                                if ((int)vrow["idMoeda"] > 1)
                                {
                                    vContascaixa.addCampo("vlfaturamo", vrow["nValorLiquidoMO"]);
                                    vContascaixa.addCampo("vltitulomo", vlParcelamo);

                                }
                                else
                                {
                                    vContascaixa.addCampo("vlfaturamo", vrow["nValorLiquido"]);
                                    vContascaixa.addCampo("vltitulomo", vlParcelas);
                                }

                                vContascaixa.addCampo("idbanco", 1);
                                vContascaixa.addCampo("idcreddev", idpartida);
                                vContascaixa.addCampo("idservico", venda.IdPacote);
                                vContascaixa.addCampo("idunidade", venda.idEmpresa);
                                vContascaixa.addCampo("idempresa", venda.idEmpresa);
                                vContascaixa.addCampo("naberfech", 0);
                                vContascaixa.addCampo("idmoeda", vrow["idMoeda"]);


                                // Both branches store tpconta 3 as 2. Outside the emissive system,
                                // an installment whose card has tpConta 0 gets no account.
                                if (venda.nSistema == cVendasEmissivo.EMISSIVO)
                                {
                                    if (vrow["tpconta"].ToString() == "3")
                                    {
                                        vContascaixa.addCampo("tpconta", 2);
                                    }
                                    else
                                    {
                                        vContascaixa.addCampo("tpconta", vrow["tpconta"]);
                                    }
                                }
                                else
                                {
                                    if ((int)vrow["tpConta"] == 0)
                                    {
                                        continue;
                                    }

                                    if (vrow["tpconta"].ToString() == "3")
                                    {
                                        vContascaixa.addCampo("tpconta", 2);
                                    }
                                    else
                                    {
                                        vContascaixa.addCampo("tpconta", vrow["tpconta"]);
                                    }
                                }

                                // With no operator, the ledger account is the one of category
                                // "CLI". If that category is missing an exception is thrown, and
                                // only the authorization is recorded.
                                if (vrow["IdOperadora"].Equals(DBNull.Value))
                                {
                                    tp.AllClean();
                                    tp.addWhere("siglatpcategoria", "CLI");
                                    tp.Carregar();

                                    if (!tp.temregistro)
                                    {
                                        throw new Exception("Não foi possível encontrar a conta contabil para a categoria ENTRADAS/A VISTA");
                                    }

                                    vContascaixa.addCampo("idPartida", tp.getValor("idcontacontabil"));
                                    vContascaixa.addCampo("dsnfautorizacao", vrow["dsAutorizacao"]);
                                }
                                else
                                {
                                    // With an operator, the ledger account comes from the
                                    // counterparty's categories. The reference is the
                                    // authorization, or the holder's CPF/CNPJ when the
                                    // authorization is empty, followed by the installment's
                                    // nrcheque, for example "123456 7".
                                    vContascaixa.addCampo("idPartida", idpartidacontascaixa.ToString());

                                    if (string.IsNullOrEmpty(vrow["dsAutorizacao"].ToString()))
                                    {
                                        vContascaixa.addCampo("dsnfautorizacao", vrow["dscpfcnpj"].ToString() + " " + vrow2["nrcheque"].ToString());
                                    }
                                    else
                                    {
                                        vContascaixa.addCampo("dsnfautorizacao", vrow["dsAutorizacao"].ToString() + " " + vrow2["nrcheque"].ToString());
                                    }

                                }

                                vContascaixa.addCampo("idcentrocusto", venda.idCentroCusto);
                                // Searches for the first free installment number of the sale's
                                // title. Starting from nrParcela, the number goes up while an
                                // account with it exists. For example, if 1 and 2 are taken and 1
                                // is passed, 3 is used.
                                vCon.addWhere("idtitulo", venda.idVenda);
                                vCon.addWhere("nrparcelas", nrParcela);
                                vCon.Carregar();
                                while (vCon.temregistro)
                                {
                                    vCon.WhereClean();
                                    vCon.addWhere("idtitulo", venda.idVenda);
                                    vCon.addWhere("nrparcelas", nrParcela += 1);
                                    vCon.Carregar();
                                }
                                // idparcela and nrparcelas get the same number. The increment
                                // after Insert makes the next search start past it.
                                vContascaixa.addCampo("idparcela", nrParcela);
                                vContascaixa.addCampo("nrparcelas", nrParcela);
                                vContascaixa.Insert(idUsuarioSession);
                                nrParcela++;

                                // Resets fields and filters on the reused builders, so nothing
                                // from this installment carries into the next insert.
                                vContascaixa.AllClean();
                                tp.AllClean();
                                vCon.AllClean();
                            }
                        }

                    }

                    cp.AllClean();
                    a.AllClean();
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }

            // The caller chains this value into the next generator, so the numbers stay unique
            // across one sale.
            return nrParcela;

        }

        /// <summary>
        /// Creates one FATPAGARREPASSE account per sale item for its transfer commission and
        /// returns the next free installment number. Refund rows are always skipped. Rows already
        /// processed are skipped unless idseqitens is nonzero. An item with a recorded repasse
        /// payment is left untouched.
        /// </summary>
        public int gerarContasRepasse(cVendasEmissivo venda, int nrParcela, DataTable listaItens, int idUsuarioSession, int nSistema, string gerarcontasnamoeda, int idseqitens,string dtVencimentoRepasse, int idReembolsoReceptivo = 0)
        {
            cContas vContascaixa = new cContas(trasacao);
            cTipoCategoria tp = new cTipoCategoria(trasacao);

            cContas vCon = new cContas(trasacao);
            cTipoTituloServico vTpTitulo = new cTipoTituloServico(trasacao);


            //Carregar lista de itens de reservas que possui repasse

            //Gerar Repasse
            string dsobservacao = paxPrincipalReceptivo(venda.idVenda);


            decimal vlRepasse = 0;
            int idSeqItens = 0;
            foreach (DataRow vrow in listaItens.Rows)
            {

                if (vrow["TIPOVENDA"].ToString() == "REEMBOLSO")
                    continue;

                if(vrow["PROCESSADA"].ToString() == "1" && idseqitens == 0)
                    continue;


                // System 1 takes the item's total repasse. Other systems multiply the unit
                // commission by the quantity, for example 15.50 × 4 = 62.00.
                if (nSistema == 1)
                {
                    vlRepasse = Convert.ToDecimal(vrow["NTOTALREPASSE"]);
                }
                else
                {
                    vlRepasse = Convert.ToDecimal(vrow["NCOMISSAOREPASSE"]) * (int)vrow["NQUANTIDADE"];
                }
                idSeqItens = (int)vrow["IDSEQITENS"];

                decimal repasseExistente = 0;
                // With no repasse payment on the item, its previous FATPAGARREPASSE accounts and
                // ledger entries are removed before rebuilding. With a payment, nothing is deleted
                // or inserted.
                repasseExistente = GetPagamentoRepasse(venda.idVenda, idSeqItens);
                if (repasseExistente == 0)
                {
                    vContascaixa.AllClean();

                    vContascaixa.addWhere("idvenda", venda.idVenda);
                    vContascaixa.addWhere("idseqitens", idSeqItens);
                    vContascaixa.addWhere("dsoperacao", "FATPAGARREPASSE");
                    vContascaixa.Delete(idUsuarioSession);

                    removeLanctosContasItemReembolso(venda.idVenda, vrow["IDITEM"].ToString(), "FATPAGARREPASSE");
                }

                // An item whose repasse is now 0 only loses its old account and gets no new one.
                if (vlRepasse != 0 && repasseExistente == 0)
                {
                    vContascaixa.AllClean();
                    vContascaixa.addCampo("idtitulo", venda.idVenda);
                    vContascaixa.addCampo("idvenda", venda.idVenda);
                    vContascaixa.addCampo("idseqitens", idSeqItens);
                    vContascaixa.addCampo("dsnfautorizacao", venda.nNotaFiscal);

                    // The sign chooses the account type. A negative repasse becomes tpconta 1 with
                    // its absolute value (−62.00 is stored as 62.00), and a positive one becomes
                    // tpconta 2.
                    if (vlRepasse < 0)
                    {
                        vContascaixa.addCampo("tpconta", 1);
                        vlRepasse = vlRepasse * -1;
                    }
                    else
                    {
                        vContascaixa.addCampo("tpconta", 2);
                    }

                    // System 1 takes unit, due date and emission date from the item, where they
                    // are filled. Otherwise the sale's company and emission date are used, and the
                    // due date is dtVencimentoRepasse or, when that is empty, the emission date.
                    if (nSistema == 1)
                    {
                        vContascaixa.addCampo("idunidade", vrow["IDUNIDADE"]);
                        vContascaixa.addCampo("idempresa", vrow["IDUNIDADE"]);

                        if (!string.IsNullOrEmpty(vrow["DATAAPRESENTACAO"].ToString()))
                        {
                            DateTime dataApresentacao = Convert.ToDateTime(vrow["DATAAPRESENTACAO"]);
                            vContascaixa.addCampo("dtvencimento", dataApresentacao.ToString("yyyy-MM-dd"));
                        }

                        if (!string.IsNullOrEmpty(vrow["DDATARESERVA"].ToString()))
                        {
                            DateTime dataApresentacao = Convert.ToDateTime(vrow["DDATARESERVA"]);
                            vContascaixa.addCampo("dtemissao", dataApresentacao.ToString("yyyy-MM-dd"));
                        }
                    }
                    else
                    {
                        vContascaixa.addCampo("idunidade", venda.idEmpresa);
                        vContascaixa.addCampo("idempresa", venda.idEmpresa);
                        vContascaixa.addCampo("dtemissao", venda.dDataEmissao);
                        if (!string.IsNullOrEmpty(dtVencimentoRepasse))
                        {
                            DateTime dataApresentacao = Convert.ToDateTime(dtVencimentoRepasse);
                            vContascaixa.addCampo("dtvencimento", dataApresentacao.ToString("yyyy-MM-dd"));
                        }
                        else
                        {
                            vContascaixa.addCampo("dtvencimento", venda.dDataEmissao);

                        }
                    }
                    
                    // With "1", the account keeps the item's currency and the foreign commission
                    // times the quantity. The local columns still get vlRepasse. Otherwise
                    // everything is recorded in currency 1.
                    if (gerarcontasnamoeda == "1")
                    {
                        vContascaixa.addCampo("idmoeda", vrow["idMoeda"]);
                        vContascaixa.addCampo("vlfaturamo", Convert.ToDecimal(vrow["NCOMISSAOREPASSEMO"]) * (int)vrow["NQUANTIDADE"]);
                        vContascaixa.addCampo("vltitulomo", Convert.ToDecimal(vrow["NCOMISSAOREPASSEMO"]) * (int)vrow["NQUANTIDADE"]);

                        vContascaixa.addCampo("vlfatura", vlRepasse);
                        vContascaixa.addCampo("vltitulo", vlRepasse);
                    }
                    else
                    {
                        vContascaixa.addCampo("idmoeda", 1);
                        vContascaixa.addCampo("vlfaturamo", vlRepasse);
                        vContascaixa.addCampo("vltitulomo", vlRepasse);

                        vContascaixa.addCampo("vlfatura", vlRepasse);
                        vContascaixa.addCampo("vltitulo", vlRepasse);
                    }

                    vContascaixa.addCampo("dsobservacao", dsobservacao);
                    vContascaixa.addCampo("idbanco", 1);
                    
                    vContascaixa.addCampo("idcreddev", venda.idCliente);
                    vContascaixa.addCampo("idservico", venda.IdPacote);
                    vContascaixa.addCampo("naberfech", 0);

                    // The title type is fixed at 2 and the category at 1. The ledger account comes
                    // from tipocategoria 1, and an exception is thrown when it is missing.
                    vContascaixa.addCampo("idtptitulo", 2);

                    vContascaixa.addCampo("idcategoria", 1);

                    vContascaixa.addCampo("dsoperacao", "FATPAGARREPASSE");

                    tp.addWhere("idtpcategoria", 1);
                    tp.Carregar();

                    if (!tp.temregistro)
                    {
                        throw new Exception("Não foi possível encontrar a conta contabil para a categoria 1");
                    }

                    vContascaixa.addCampo("idPartida", tp.getValor("idcontacontabil"));
                    vContascaixa.addCampo("idcentrocusto", venda.idCentroCusto);
                    // This is the same free-number search as the card accounts use, keyed by the
                    // sale's title.
                    vCon.addWhere("idtitulo", venda.idVenda);
                    vCon.addWhere("nrparcelas", nrParcela);
                    vCon.Carregar();
                    while (vCon.temregistro)
                    {
                        vCon.WhereClean();
                        vCon.addWhere("idtitulo", venda.idVenda);
                        vCon.addWhere("nrparcelas", nrParcela += 1);
                        vCon.Carregar();
                    }
                    vContascaixa.addCampo("idparcela", nrParcela);
                    vContascaixa.addCampo("nrparcelas", nrParcela);
                    vContascaixa.Insert(idUsuarioSession);
                    nrParcela++;

                    vContascaixa.AllClean();
                    tp.AllClean();
                    vCon.AllClean();

                    // For a refund, a ledger entry is added. vContascaixa.chave, read after Insert
                    // and AllClean, is passed as its idconta.
                    if (idReembolsoReceptivo > 0)
                    {
                        gerarLancamentoRepasseOriginal(idReembolsoReceptivo, idUsuarioSession, vContascaixa.chave, true);
                    }
                    

                }
            }


            return nrParcela;
        }

        /// <summary>
        /// Writes one ledger entry for the transfer commission of the items in a receptive refund.
        /// The amount comes from the first row of the query only. The direction comes from
        /// original: true debits and false credits. The query's own dsOperacao column is not read.
        /// </summary>
        public void gerarLancamentoRepasseOriginal(int idReembolsoReceptivo, int idusuario, int idconta, bool original)
        {
            // Selects the refund's items (grouped so each iditem appears once) that have a nonzero
            // repasse commission and whose sale has nSituacao other than 3. The account is the
            // unit's nComRepasse. Values are made positive, for example −7.50 × 2 gives 15.00.
            string sql = string.Format(@"select i.idunidade m,i.idunidade ,
                            i.DDATARESERVA, i.DATAAPRESENTACAO,
                            'VENDA Nº '+CAST(i.idvenda as varchar(10)) +'-'+cast(i.idseqitens as varchar(10))+', COMISSAO REPASSE ' as dsComplemento,
                            CASE WHEN (NCOMISSAOREPASSE*NQUANTIDADE) < 0 THEN (NCOMISSAOREPASSE*NQUANTIDADE) *-1 ELSE (NCOMISSAOREPASSE*NQUANTIDADE)  END vlvalor,
                            ct.dscodcontabil as idcontacontabil,
                            nComRepasse ,
                            0 as idExterno,
                            CASE WHEN (NCOMISSAOREPASSE*NQUANTIDADE) > 0 then 'D' else 'C' end as dsOperacao ,
                            'S' as sistemaGerou,
                            CASE WHEN (NCOMISSAOREPASSE*NQUANTIDADE) < 0 THEN (NCOMISSAOREPASSE*NQUANTIDADE) *-1 ELSE (NCOMISSAOREPASSE*NQUANTIDADE)  END vlvalormo,
                            vm.idvenda,
                            vm.IdPacote,
                            CASE WHEN (NCOMISSAOREPASSE*NQUANTIDADE) < 0 THEN (NCOMISSAOREPASSE*NQUANTIDADE) *-1 ELSE (NCOMISSAOREPASSE*NQUANTIDADE)  END vlvalormoeda,
                            1 as idMoeda,
                            'FATPAGARREPASSE' as dsOperacaoContas,
                            i.iditem
                        FROM VENDAITENS I
                        JOIN VENDAMES VM ON VM.IDVENDA = I.IDVENDA
                        join parametroscontabeis pc on pc.idunidade = i.idunidade
                        join contascontabeis ct on ct.idcontacontabil = pc.nComRepasse 
                        WHERE VM.nSituacao <> 3 
                        AND I.iditem in(select iditem from reembolsosreceptivos_itens WHERE idreembolsosreceptivos = {0} group by iditem)
                        and i.ncomissaorepasse <> 0 ", idReembolsoReceptivo);
            // Each row is indexed by column name. With no rows, no entry is written.
            var dados = executaQuerySqlList(sql);

            cLancamentos lancamentos = new cLancamentos(trasacao);
            if (dados.Any())
            {
                
                lancamentos.addCampo("idunidade", dados[0]["idunidade"].ToString(), true);
                lancamentos.addCampo("idempresa", dados[0]["idunidade"].ToString(), true);

                // Both item dates must be filled, because Convert.ToDateTime throws on a DBNull
                // value.
                lancamentos.addCampo("dtmovimento", Convert.ToDateTime(dados[0]["DDATARESERVA"]).ToString("yyyy-MM-dd"), true);
                lancamentos.addCampo("dtCompetencia", Convert.ToDateTime(dados[0]["DATAAPRESENTACAO"]).ToString("yyyy-MM-dd"), true);

                lancamentos.addCampo("dscomplemento", dados[0]["dsComplemento"].ToString(), true);

                // Decimal text can use a comma under the current culture. The comma is swapped for
                // a dot, for example "15,00" becomes "15.00".
                lancamentos.addCampo("vlvalor", dados[0]["vlvalor"].ToString().Replace(",", "."), true);
                lancamentos.addCampo("idcontacontabil", dados[0]["idcontacontabil"].ToString(), true);
                // idcontacontabil gets the account's code (dscodcontabil), and idreduzido gets its
                // numeric id.
                lancamentos.addCampo("idreduzido", dados[0]["nComRepasse"].ToString(), true);
                lancamentos.addCampo("idexterno", dados[0]["idExterno"].ToString(), true);

                if (original)
                {
                    lancamentos.addCampo("dsoperacao", "D", true);
                }
                else
                {
                    lancamentos.addCampo("dsoperacao", "C", true);
                }

                lancamentos.addCampo("dssistemagerou", dados[0]["sistemaGerou"].ToString(), true);

                lancamentos.addCampo("vlvalormo", dados[0]["vlvalormo"].ToString().Replace(",", "."), true);

                lancamentos.addCampo("idvenda", dados[0]["idvenda"].ToString(), true);
                lancamentos.addCampo("idpacote", dados[0]["IdPacote"].ToString(), true);
                lancamentos.addCampo("idlancamentodavenda", dados[0]["idvenda"].ToString(), true);

                lancamentos.addCampo("vlvalormoeda", dados[0]["vlvalormoeda"].ToString().Replace(",", "."), true);

                lancamentos.addCampo("idmoeda", dados[0]["idMoeda"].ToString(), true);
                lancamentos.addCampo("dsoperacaocontas", dados[0]["dsOperacaoContas"].ToString(), true);
                lancamentos.addCampo("idItem", dados[0]["iditem"].ToString(), true);

                // The entry is linked both to the account just generated and to the refund it
                // comes from.
                lancamentos.addCampo("idconta", idconta, true);
                lancamentos.addCampo("idreembolsopago", idReembolsoReceptivo, true);

                lancamentos.Insert(Convert.ToInt32(idusuario));
                lancamentos.AllClean();


            }
        }

        /// <summary>
        /// Writes one item-commission (FATCOMISSAOITEM) ledger entry for the items of a receptive
        /// refund, using only the first row of the query. Its account is the service's ncontacon.
        /// The direction is the reverse of the repasse entry: original true credits, false debits.
        /// </summary>
        public void gerarLancamentoFornecedorOriginal(int idReembolsoReceptivo, int idusuario, int idconta, bool original)
        {
            // For service categories A and H, the value is the company commission times the
            // quantity. Otherwise it is the item total minus net cost, guide, parking, stop and
            // rescue costs. For example, 500 − 380 − 20 − 0 − 0 − 0 = 100. Rows whose value is 0
            // are filtered out.
            string sql = string.Format(@"select * from (
                            select i.idunidade idunidade,i.idunidade idempresa,
                            i.DDATARESERVA, i.DATAAPRESENTACAO,
                            'VENDA Nº '+CAST(i.idvenda as varchar(10)) +'-'+cast(i.idseqitens as varchar(10))+', COMISSAO ITEM ' dscomplemento,
                            CASE WHEN S.dsCateg = 'A' THEN NCOMISSAOEMPRESA *NQUANTIDADE
                            WHEN S.dsCateg ='H' THEN NCOMISSAOEMPRESA *NQUANTIDADE
                            ELSE  I.NTOTALITEM - NTOTALNET - VLGUIA - VLESTACIONAMENTO - VLPARADA - VLRESGATE END vlvalor,
                            ct.dscodcontabil idcontacontabil,
                            s.ncontacon,
                            0 idpessoa,
                            CASE WHEN (NCOMISSAOREPASSE*NQUANTIDADE) > 0 then 'C' else 'D' end  dsoperacao,
                            'S' dssistemagerou,
                            CASE WHEN S.dsCateg = 'A' THEN NCOMISSAOEMPRESA *NQUANTIDADE
                            WHEN S.dsCateg ='H' THEN NCOMISSAOEMPRESA *NQUANTIDADE
                            ELSE  I.NTOTALITEM - NTOTALNET - VLGUIA - VLESTACIONAMENTO - VLPARADA - VLRESGATE END vlvalormo,
                            vm.idvenda idvenda,
                            vm.IdPacote,
                            vm.idvenda idlancamentovenda,
                            CASE WHEN S.dsCateg = 'A' THEN NCOMISSAOEMPRESA *NQUANTIDADE
                            WHEN S.dsCateg ='H' THEN NCOMISSAOEMPRESA *NQUANTIDADE
                            ELSE  I.NTOTALITEM - NTOTALNET - VLGUIA - VLESTACIONAMENTO - VLPARADA - VLRESGATE END vlvalormoeda,
                            1 idmoeda,
                            'FATCOMISSAOITEM' dsoperacaocontas,                           
                            i.iditem
                            FROM VENDAITENS I
                            JOIN VENDAMES VM ON VM.IDVENDA = I.IDVENDA
                            join servicos s on s.IdServico = i.IDSERVICO
                            join contascontabeis ct on ct.idcontacontabil = s.ncontacon
                            WHERE VM.nSituacao <> 3 
                            AND I.iditem in(select iditem from reembolsosreceptivos_itens WHERE idreembolsosreceptivos = {0}  group by iditem)
                            ) as t
                            where vlvalor <> 0 ", idReembolsoReceptivo);
            // With no rows, no entry is written.
            var dados = executaQuerySqlList(sql);

            cLancamentos lancamentos = new cLancamentos(trasacao);
            if (dados.Any())
            {
                
                lancamentos.addCampo("idunidade", dados[0]["idunidade"].ToString(), true);
                lancamentos.addCampo("idempresa", dados[0]["idempresa"].ToString(), true);
                // The dates must be filled, because Convert.ToDateTime throws on DBNull.
                lancamentos.addCampo("dtmovimento", Convert.ToDateTime(dados[0]["DDATARESERVA"]).ToString("yyyy-MM-dd"), true);
                lancamentos.addCampo("dtCompetencia", Convert.ToDateTime(dados[0]["DATAAPRESENTACAO"]).ToString("yyyy-MM-dd"), true);

                lancamentos.addCampo("dscomplemento", dados[0]["dscomplemento"].ToString(), true);
                // The comma is replaced by a dot so the decimal text does not depend on the
                // culture's separator.
                lancamentos.addCampo("vlvalor", dados[0]["vlvalor"].ToString().Replace(",", "."), true);
                lancamentos.addCampo("idcontacontabil", dados[0]["idcontacontabil"].ToString(), true);
                lancamentos.addCampo("idreduzido", dados[0]["ncontacon"].ToString(), true);
                // idexterno gets the query's constant 0, so no person is attached.
                lancamentos.addCampo("idexterno", dados[0]["idpessoa"].ToString(), true);

                if (original)
                {
                    lancamentos.addCampo("dsoperacao", "C", true);
                }
                else
                {
                    lancamentos.addCampo("dsoperacao", "D", true);
                }

                lancamentos.addCampo("dssistemagerou", dados[0]["dssistemagerou"].ToString(), true);

                lancamentos.addCampo("vlvalormo", dados[0]["vlvalormo"].ToString().Replace(",", "."), true);

                lancamentos.addCampo("idvenda", dados[0]["idvenda"].ToString(), true);
                lancamentos.addCampo("idpacote", dados[0]["IdPacote"].ToString(), true);
                lancamentos.addCampo("idlancamentodavenda", dados[0]["idlancamentovenda"].ToString(), true);

                lancamentos.addCampo("vlvalormoeda", dados[0]["vlvalormoeda"].ToString().Replace(",", "."), true);

                lancamentos.addCampo("idmoeda", dados[0]["idmoeda"].ToString(), true);
                lancamentos.addCampo("dsoperacaocontas", dados[0]["dsoperacaocontas"].ToString(), true);
                lancamentos.addCampo("idItem", dados[0]["iditem"].ToString(), true);

                // Links the entry to the supplier account and to the refund.
                lancamentos.addCampo("idconta", idconta, true);
                lancamentos.addCampo("idreembolsopago", idReembolsoReceptivo, true);

                lancamentos.Insert(Convert.ToInt32(idusuario));
                lancamentos.AllClean();


            }
        }

        /// <summary>
        /// Creates one FATPAGARITEM account per item, owed to its supplier (IDFORNECEDOR), and
        /// returns the next free installment number. Rows already processed are skipped unless
        /// idseqitens is nonzero. Items that already have a supplier payment are left untouched.
        /// </summary>
        public int gerarContasItensReceptivoFornecedor(cVendasEmissivo venda, int nrParcela, DataTable listaItens, int idUsuarioSession,int idseqitens, int idReembolsoReceptivo = 0)
        {
            int idSeqItens = 0;
            decimal valor = 0;


            cContas vContascaixa = new cContas(trasacao);
            cTipoCategoria tp = new cTipoCategoria(trasacao);

            cContas vCon = new cContas(trasacao);
            cTipoTituloServico vTpTitulo = new cTipoTituloServico(trasacao);
            cServicos vservico = new cServicos(trasacao);


            cParametros vparam = new cParametros(trasacao);
            // When the parameter gerarcontashoteisaereo is 0, items whose service category is A or
            // H get no supplier account. Their old accounts are still removed first.
            int idServiceInvDesp = vparam.getParametroPorChaveInt(vparam, "gerarcontashoteisaereo");

            // The main passenger (flprincipal "SIM") supplies the observation text of every
            // account.
            cPaxReceptivo vpax = new cPaxReceptivo(trasacao);
            vpax.addWhere("idvenda", venda.idVenda);
            vpax.addWhere("flprincipal", "SIM");
            vpax.CarregarObj();

            string dsobservacao = vpax.nmPax;

            foreach (DataRow vrow in listaItens.Rows)
            {
                if (vrow["PROCESSADA"].ToString() == "1" && idseqitens == 0)
                    continue;

                idSeqItens = (int)vrow["IDSEQITENS"];

                if (getPagamentoItemReceptivoFornecedor(venda.idVenda, idSeqItens) == 0)
                {
                    vservico.AllClean();
                    vservico.addWhere("idservico", vrow["IDSERVICO"].ToString());
                    vservico.CarregarObj();


                    int vQtCalcAdt = Convert.ToInt32(vrow["NADT"]);
                    int vQtCalcChild = Convert.ToInt32(vrow["NCHD"]);
                    int vQtCalcSenior = Convert.ToInt32(vrow["NCOLO"]);
                    int vQtCalcMidle = 0;
                    if (!string.IsNullOrEmpty(vrow["NMIDADE"].ToString()))
                    {
                         vQtCalcMidle = Convert.ToInt32(vrow["NMIDADE"]);
                    }


                    // The amount owed is the net cost minus what was paid directly, for example
                    // 300 − 120 = 180.
                    valor = Convert.ToDecimal(vrow["NTOTALNET"]) - Convert.ToDecimal(vrow["NPAGODIRETO"]);
                    decimal valorMo = Convert.ToDecimal(vrow["NTOTALNETMO"]) - Convert.ToDecimal(vrow["NPAGODIRETOMO"]);

                    // Old accounts are removed before the zero and category checks, so an item
                    // that no longer qualifies ends up with none. From a refund, its FATPAGARITEM
                    // ledger entries go too.
                    removeContasItensReceptivoFornecedor(venda.idVenda, idSeqItens);

                    if (idReembolsoReceptivo > 0)
                    {
                        removeLanctosContasItemReembolso(venda.idVenda, vrow["IDITEM"].ToString(), "FATPAGARITEM");
                    }

                    if (valor == 0)
                    {
                        continue;
                    }

                    if (idServiceInvDesp == 0)
                    {
                        if ((vservico.dsCateg == "A") || (vservico.dsCateg == "H"))
                        {
                            continue;
                        }
                    }

                    vContascaixa.addCampo("idtitulo", venda.idVenda);
                    vContascaixa.addCampo("idvenda", venda.idVenda);
                    vContascaixa.addCampo("idseqitens", idSeqItens);

                    vContascaixa.addCampo("dsnfautorizacao", venda.nNotaFiscal);

                    vContascaixa.addCampo("idunidade", vrow["IDUNIDADE"]);
                    vContascaixa.addCampo("idempresa", vrow["IDUNIDADE"]);

                    if (!string.IsNullOrEmpty(vrow["DATAAPRESENTACAO"].ToString()))
                    {
                        DateTime dataApresentacao = Convert.ToDateTime(vrow["DATAAPRESENTACAO"]);
                        vContascaixa.addCampo("dtvencimento", dataApresentacao.ToString("yyyy-MM-dd"));
                    }

                    if (!string.IsNullOrEmpty(vrow["DDATARESERVA"].ToString()))
                    {
                        DateTime dataApresentacao = Convert.ToDateTime(vrow["DDATARESERVA"]);
                        vContascaixa.addCampo("dtemissao", dataApresentacao.ToString("yyyy-MM-dd"));
                    }

                    vContascaixa.addCampo("idescala", vrow["IDESCALA"]);
                    
                    vContascaixa.addCampo("idmoeda", 1);
                    // A negative amount is stored as its absolute value with tpconta 1, for
                    // example −45 becomes 45. A positive amount keeps tpconta 2. Everything is
                    // recorded in currency 1.
                    if (valor < 0)
                    {
                        vContascaixa.addCampo("vlfaturamo", (valor * -1));
                        vContascaixa.addCampo("vltitulomo", (valor * -1));
                        vContascaixa.addCampo("vlfatura", (valor * -1));
                        vContascaixa.addCampo("vltitulo", (valor * -1));
                        vContascaixa.addCampo("tpconta", 1);
                    }
                    else
                    {
                        vContascaixa.addCampo("vlfaturamo", valor);
                        vContascaixa.addCampo("vltitulomo", valor);
                        vContascaixa.addCampo("vlfatura", valor);
                        vContascaixa.addCampo("vltitulo", valor);
                        vContascaixa.addCampo("tpconta", 2);
                    }



                    vContascaixa.addCampo("dsobservacao", dsobservacao);
                    // The bank comes from the sale here, whereas the card and repasse accounts use
                    // bank 1.
                    vContascaixa.addCampo("idbanco", venda.idbanco);
                    vContascaixa.addCampo("idcreddev", vrow["IDFORNECEDOR"]);

                    vContascaixa.addCampo("idservico", venda.IdPacote);
                    vContascaixa.addCampo("naberfech", 0);

                    // The title type comes from the item's service through buscaTipoTituloServico.
                    int tpservico = vTpTitulo.buscaTipoTituloServico(vrow["IDSERVICO"].ToString());
                    vContascaixa.addCampo("idtptitulo", tpservico);


                    vContascaixa.addCampo("idcategoria", 8);               
                    vContascaixa.addCampo("dsnfautorizacao", vrow["dslocalizadorhotel"]);

                    vContascaixa.addCampo("dsoperacao", "FATPAGARITEM");

                    // The ledger account comes from tipocategoria 8, and the method throws when it
                    // is missing.
                    tp.addWhere("idtpcategoria", 8);
                    tp.Carregar();

                    if (!tp.temregistro)
                    {
                        throw new Exception("Não foi possível encontrar a conta contabil para a categoria 5");
                    }

                    vContascaixa.addCampo("idPartida", tp.getValor("idcontacontabil"));
                    vContascaixa.addCampo("idcentrocusto", venda.idCentroCusto);
                    // This is the same free-number search, starting from the current nrParcela.
                    vCon.addWhere("idtitulo", venda.idVenda);
                    vCon.addWhere("nrparcelas", nrParcela);
                    vCon.Carregar();
                    while (vCon.temregistro)
                    {
                        vCon.WhereClean();
                        vCon.addWhere("idtitulo", venda.idVenda);
                        vCon.addWhere("nrparcelas", nrParcela += 1);
                        vCon.Carregar();
                    }
                    vContascaixa.addCampo("idparcela", nrParcela);
                    vContascaixa.addCampo("nrparcelas", nrParcela);
                    vContascaixa.Insert(idUsuarioSession);
                    nrParcela++;

                    vContascaixa.AllClean();
                    tp.AllClean();
                    vCon.AllClean();

                    // For a refund, the item-commission ledger entry is added with
                    // vContascaixa.chave as its idconta.
                    if (idReembolsoReceptivo > 0)
                    {
                        gerarLancamentoFornecedorOriginal(idReembolsoReceptivo, idUsuarioSession, vContascaixa.chave, true);
                    }


                }
            }

            return nrParcela;
        }

        /// <summary>
        /// The ledger account (partida) of a person's categories, given as pessoas.idCategoria
        /// lists them ("CC-FIN"): that of the first sigla with a category in tipocategoria; 0 when
        /// none has one.
        /// </summary>
        public int getPartidaContasPessoa(string idCategoria)
        {
            // The list is wrapped in dashes and each sigla is matched as "-sigla-". For example,
            // "CC-FIN" becomes "-CC-FIN-". "CC" matches at position 1 and wins by the ORDER BY,
            // while a sigla "C" never matches because "-C-" does not occur.
            addParametro("idCategoria", "-" + idCategoria + "-");
            return Convert.ToInt32(executaEscalar("SELECT ISNULL((SELECT TOP(1) idcontacontabil FROM tipocategoria WHERE idcontacontabil IS NOT NULL AND CHARINDEX('-' + siglatpcategoria + '-', @idCategoria) > 0 ORDER BY CHARINDEX('-' + siglatpcategoria + '-', @idCategoria)), 0)", false));
        }

        /// <summary>
        /// The account of what an emissive refund gives back to a person (tipo "CLIENTE"): payable
        /// to idpessoa (tpconta 2, title type 2, client category 1) on the cancellation date, under
        /// the person's ledger account (partida), tied to the refund (idReembolsoEmissivo). With
        /// idContaCliente, the refund's account is rewritten instead, unless it already has a
        /// payment or an invoice, when it stays as it is. Returns the account's id.
        /// </summary>
        public int gerarContasReembolsoEmissivo(cVendaPax vendaPax, string tipo, string idpessoa, string nrParcela, string idEmpresa, string dsNomePax, int idVenda, string valor, string dtCancelamento, int p10, string nomepessoareembolso, int idReembolsoGerado, string dsSolicitante, int idContaCliente, int idusuarioSession, int partida)
        {
            // An existing account with a payment is returned unchanged before any field is built.
            if (idContaCliente > 0 && GetPagamentoContasReeembolso(idVenda, 0, idContaCliente) != 0)
            {
                return idContaCliente;
            }
            decimal vlReembolso = Convert.ToDecimal(valor);
            cContas conta = new cContas(vendaPax.trasacao);
            conta.addCampo("idtitulo", idVenda);
            conta.addCampo("idvenda", idVenda);
            conta.addCampo("idparcela", nrParcela);
            conta.addCampo("nrparcelas", nrParcela);
            // The requester text is cut to 50 characters, and a null or empty value is passed as
            // it is.
            conta.addCampo("dsnfautorizacao", String.IsNullOrEmpty(dsSolicitante) || dsSolicitante.Length <= 50 ? dsSolicitante : dsSolicitante.Substring(0, 50));
            // dtCancelamento is parsed by Convert.ToDateTime under the current culture and is used
            // as both the emission and due date.
            conta.addCampo("dtemissao", Convert.ToDateTime(dtCancelamento).ToString("yyyy-MM-dd"));
            conta.addCampo("dtvencimento", Convert.ToDateTime(dtCancelamento).ToString("yyyy-MM-dd"));
            conta.addCampo("idmoeda", 1);
            conta.addCampo("vltitulo", vlReembolso);
            conta.addCampo("vltitulomo", vlReembolso);
            conta.addCampo("vlfatura", vlReembolso);
            conta.addCampo("vlfaturamo", vlReembolso);
            // The observation is the refund number followed by the person's name, for example
            // "REEMBOLSO 17 " plus the name.
            conta.addCampo("dsobservacao", "REEMBOLSO " + idReembolsoGerado + " " + nomepessoareembolso);
            conta.addCampo("PaxPrincipal", dsNomePax);
            conta.addCampo("idbanco", 1);
            conta.addCampo("idcreddev", idpessoa);
            conta.addCampo("idunidade", idEmpresa);
            conta.addCampo("idempresa", idEmpresa);
            conta.addCampo("naberfech", 0);
            conta.addCampo("tpconta", 2);
            conta.addCampo("idtptitulo", 2);
            conta.addCampo("idcategoria", 1);
            conta.addCampo("idPartida", partida);
            // tipo is appended as it is, so "CLIENTE" gives dsoperacao "REEMBOLSOCLIENTE".
            conta.addCampo("dsoperacao", "REEMBOLSO" + tipo);
            conta.addCampo("idReembolsoEmissivo", idReembolsoGerado);
            // The update path filters on idContaCliente and returns that same id. nrParcela is
            // written as given, with no free-number search.
            if (idContaCliente > 0)
            {
                conta.addWhere("idconta", idContaCliente);
                conta.Update(idusuarioSession);
                return idContaCliente;
            }
            conta.Insert(idusuarioSession);
            // After Insert, chave is returned as the new account's id.
            return conta.chave;
        }

        /// <summary>
        /// The ledger entries of a fee an emissive refund keeps (tipo "antecipacao": the card
        /// advance fee) on the cancellation date: a debit on the person's ledger account (the
        /// partida of its categories, idexterno the person) and a credit on the unit's card fee
        /// account (parametroscontabeis.nTaxasCC), tied to the refund (idreembolsopago).
        /// </summary>
        public void gerarReembolsoLanctoTX(cVendaPax vendaPax, int p2, string idpessoa, string idEmpresa, string dsNomePax, int idVenda, string valor, string dtCancelamento, string nomepessoareembolso, int idReembolsoGerado, string tipo, int idusuarioSession)
        {
            cPessoas pessoa = new cPessoas(vendaPax.trasacao);
            pessoa.addWhere("idPessoa", idpessoa);
            pessoa.Carregar();
            cParametrosContabeis parametros = new cParametrosContabeis(vendaPax.trasacao);
            parametros.carregarParametros(Convert.ToInt32(idEmpresa));
            // Index 0 is the person's ledger account (0 when none of its categories has one), and
            // index 1 is the company's card fee account. The loop below writes one entry for each,
            // in that order.
            int[] contasLancamento = { getPartidaContasPessoa(pessoa.getValorAsString("idCategoria")), parametros.getValorAsInt("nTaxasCC") };
            cContaContabeis contaContabil = new cContaContabeis(vendaPax.trasacao);
            cLancamentos lancamento = new cLancamentos(vendaPax.trasacao);
            string data = Convert.ToDateTime(dtCancelamento).ToString("yyyy-MM-dd");
            // Both entries carry the same value. The first debits the person's account with
            // idexterno set to the person. The second credits the fee account with idexterno "0".
            for (int i = 0; i < 2; i++)
            {
                contaContabil.AllClean();
                // Loads the account so its code (dscodcontabil) can go into idcontacontabil, while
                // idreduzido keeps the numeric id.
                contaContabil.addWhere("idcontacontabil", contasLancamento[i]);
                contaContabil.Carregar();
                lancamento.AllClean();
                lancamento.addCampo("idunidade", idEmpresa);
                lancamento.addCampo("idempresa", idEmpresa);
                lancamento.addCampo("idvenda", idVenda);
                lancamento.addCampo("dtmovimento", data);
                lancamento.addCampo("dtCompetencia", data);
                // The text is built from the refund and sale numbers and the person, for example
                // "REEMBOLSO 17 VENDA Nº 4521 " plus the name.
                lancamento.addCampo("dscomplemento", "REEMBOLSO " + idReembolsoGerado + " VENDA Nº " + idVenda + " " + nomepessoareembolso);
                // tipo is upper-cased, so "antecipacao" gives "TAXA ANTECIPACAO" followed by the
                // passenger's name.
                lancamento.addCampo("dscomplementoII", "TAXA " + tipo.ToUpper() + " " + dsNomePax);
                lancamento.addCampo("vlvalor", Convert.ToDecimal(valor));
                lancamento.addCampo("vlvalormo", Convert.ToDecimal(valor));
                lancamento.addCampo("idmoeda", 1);
                lancamento.addCampo("idreduzido", contasLancamento[i]);
                lancamento.addCampo("idcontacontabil", contaContabil.getValorAsString("dscodcontabil"));
                lancamento.addCampo("idexterno", i == 0 ? idpessoa : "0");
                lancamento.addCampo("dsoperacao", i == 0 ? "D" : "C");
                lancamento.addCampo("dssistemagerou", "S");
                lancamento.addCampo("dsoperacaocontas", "REEMBOLSOTX");
                lancamento.addCampo("idreembolsopago", idReembolsoGerado);
                lancamento.Insert(idusuarioSession);
            }
        }
    }
}
