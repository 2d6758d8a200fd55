/*
 * Records the refund payment rows of a refund and posts their accounting effects, through a SQL
 * builder bound to the table "reembolsos_emissivo_pagamentos". salvarPagamentos reads a JSON array
 * of payment rows and inserts or updates each one. For each row it then creates a receivable
 * account and, when there is an anticipation fee, a fee entry. It writes the new account id back
 * onto the payment row and, when the row asks for it, calls gerarPagamentosDasContas to settle the
 * listed accounts. The same builder objects (pagtos, pessoa, contas, lancamentos) are reused
 * across rows, so each step clears them with AllClean before adding fields. Passing a
 * SqlTransaction makes this builder, and the helpers created from vendaPax.trasacao, run on that
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Linq;
using Newtonsoft.Json;

namespace Seguranca
{
    public class cReembolsosEmissivoPagamentos : Seguranca.cGeradorSql
    {

        public cReembolsosEmissivoPagamentos() : base("reembolsos_emissivo_pagamentos") { }
        /// <summary>
        /// Takes the connection from the transaction so that later queries run inside it; with null
        /// the base settings are kept.
        /// </summary>
        public cReembolsosEmissivoPagamentos(SqlTransaction ttransacao) : base("reembolsos_emissivo_pagamentos") { if (ttransacao != null) { trasacao = ttransacao; conexao = ttransacao.Connection; } }




        /// <summary>
        /// Returns the idconta values of the Pagamentos rows linked to one refund payment, joined
        /// with commas. For example "42", with two matching rows of idconta 7 and 9, gives "7,9".
        /// Input that is not a long returns "" without querying, and no matching rows also gives
        /// "".
        /// </summary>
        public string getIDContasPorIDReembolsoPagamento(string idReembPaggto)
        {
            long idReembolso;
            if (!long.TryParse(idReembPaggto, out idReembolso)) return "";

            // Only the parsed long is concatenated, so the SQL text holds digits rather than the
            // raw input string.
            string sql = "select p.idconta from Pagamentos p where p.idReembolsoEmissivoPagamento = " + idReembolso + ";";
           
            List<object> lista =  executaQuerySql(sql).AsEnumerable().Select(s => s["idconta"]).ToList();

            return string.Join(",", lista);
        }
        public void salvarPagamentos(cVendaPax vendaPax, cReembolsosEmissivoPagamentos pagtos, cReembolsosEmissivo reembolso, cPessoas pessoa,cContas contas, cParametros parametrotabela, string registrosPagamentos, int idReembolsoGerado, string operacao, string nrParcela,  string idEmpresa, string dsNomePax, int idVenda, string valorReembolso, string dtCancelamento, int idcontareembolsorecep, string nomepessoareembolso, string dsSolicitante, int idusuarioSession)
        {
            string idpessoa = "0";
            // registrosPagamentos must be a JSON array of objects; each element is read by key as
            // a dynamic value below.
            List<dynamic> vals = JsonConvert.DeserializeObject<List<dynamic>>(registrosPagamentos);
            for (int i = 0; i < vals.Count; i++)
            {
                var linha_pagamento = vals[i];
                // A value above zero identifies an existing payment row to update; zero or less
                // means a new row is inserted.
                int idReembolsoEmissivoPagamento = linha_pagamento["idReembolsosEmissivoPagto"];
                // Only the value 1 triggers settling the accounts listed in this row, at the end
                // of the loop body.
                int flBaixaContasAberto = Convert.ToInt16(linha_pagamento["flBaixaContasAberto"]);
                // The payment form is stored on the row and passed on as formadevolucao, where 1
                // selects the card handling in gerarPagamentosDasContas.
                int t = Convert.ToInt16(linha_pagamento["formaPagto"]);

                pagtos.AllClean();
                pagtos.addCampo("idReembolsosEmissivo", idReembolsoGerado, true);
                pagtos.addCampo("idpessoa", linha_pagamento["idpessoa"]);
                pagtos.addCampo("titularConta", linha_pagamento["dsTitularContaDeposito"]);
                pagtos.addCampo("documentoConta", linha_pagamento["dsDocumentoContaDeposito"]);
                pagtos.addCampo("bancoDeposito", linha_pagamento["dsBancoDeposito"]);
                pagtos.addCampo("digitoDeposito", linha_pagamento["nBancoDepositoDig"]);
                pagtos.addCampo("agenciaDeposito", linha_pagamento["dsAgenciaDeposito"]);
                pagtos.addCampo("contaDeposito", linha_pagamento["dsContaDeposito"]);

                pagtos.addCampo("vldevolver", linha_pagamento["vlDevolverReembolso"]);
                pagtos.addCampo("nTaxaCC", linha_pagamento["totalTaxasRCC_ant"]);
                pagtos.addCampo("vltaxacc", linha_pagamento["totalTaxasRCC"]);
                pagtos.addCampo("nTaxaAntecip", linha_pagamento["totalTaxasRCCAntec_ant"]);
                pagtos.addCampo("vltaxaantec", linha_pagamento["totalTaxasRCCAntec"]);
                pagtos.addCampo("idCartoesVenda", linha_pagamento["ID"]); //gambiarra pra nao ter q mudar o banco
                pagtos.addCampo("tipoPagto", linha_pagamento["tipo"]);
                pagtos.addCampo("nFormaPagamento", t);

                pagtos.addCampo("flBaixaContasAberto", flBaixaContasAberto);

                // Overwritten on every row, so the refund header updated after the loop gets the
                // person of the last row, or "0" when the array is empty.
                idpessoa = linha_pagamento["idpessoa"];

                if (idReembolsoEmissivoPagamento > 0)
                {
                    // The where clause limits the update to this payment row; without it Update
                    // would have no target key.
                    pagtos.addWhere("id_reemb_emissivo_pagamentos", idReembolsoEmissivoPagamento);
                    pagtos.Update(idusuarioSession);
                }
                else
                {
                    pagtos.Insert(idusuarioSession);
                }
                //Salvar no contas a receber 
                pessoa.AllClean();
                // The person is loaded only to read its category, which getPartidaContasPessoa
                // maps to the ledger account passed as partida.
                pessoa.addWhere("idPessoa", idpessoa);
                pessoa.Carregar();
                string idCategoria = pessoa.getValorAsString("idCategoria");
                int partida = contas.getPartidaContasPessoa(idCategoria);

                decimal vlDevolverReembolso = linha_pagamento["vlDevolverReembolso"];
                int idContaCliente = linha_pagamento["idContaCliente"];
                // The receivable is for the net amount: for example vlDevolverReembolso 1000 with
                // totalTaxasRCC 30 gives 970.
                vlDevolverReembolso -= Convert.ToDecimal(linha_pagamento["totalTaxasRCC"]);
                int idContaRecReemb = contas.gerarContasReembolsoEmissivo(vendaPax, "CLIENTE", idpessoa, nrParcela, idEmpresa.ToString(), dsNomePax, idVenda, vlDevolverReembolso.ToString(), dtCancelamento, 0, nomepessoareembolso, idReembolsoGerado, dsSolicitante, idContaCliente, idusuarioSession, partida);

                decimal vlTaxaAntec = Convert.ToDecimal(linha_pagamento["totalTaxasRCCAntec"]);
                // A separate fee entry is made only for a positive anticipation fee; zero or
                // negative values are skipped.
                if (vlTaxaAntec > 0)
                {
                    contas.gerarReembolsoLanctoTX(vendaPax, 0, idpessoa, idEmpresa.ToString(), dsNomePax, idVenda, vlTaxaAntec.ToString(), dtCancelamento, nomepessoareembolso, idReembolsoGerado, "antecipacao", idusuarioSession);
                }


                // A second update stores the id returned by gerarContasReembolsoEmissivo on the
                // payment row; the code uses pagtos.chave as the key of the row just inserted or
                // updated.
                pagtos.AllClean();
                pagtos.addCampo("idContaCliente", idContaRecReemb, true);
                pagtos.addWhere("id_reemb_emissivo_pagamentos", pagtos.chave);
                pagtos.Update(idusuarioSession);


                if (flBaixaContasAberto == 1)
                {
                    // pagtos.chave is passed as the payment id, so every payment and entry made
                    // there is linked back to this refund payment row.
                    gerarPagamentosDasContas(vendaPax, pessoa, contas, parametrotabela, linha_pagamento, idReembolsoGerado, idusuarioSession, dtCancelamento, t, pagtos.chave);
                }


            }
            // After all rows, the refund header is updated once with the person kept from the
            // loop.
            reembolso.AllClean();
            reembolso.addCampo("idpessoa", idpessoa, true);
            reembolso.addWhere("idReembolsosEmissivo", idReembolsoGerado);
            reembolso.Update(idusuarioSession);
        }

        /// <summary>
        /// For each account listed in the row's listaContasPagamentos, closes the account and
        /// inserts a payment for its full balance. It then inserts a ledger entry against the
        /// configured settlement account. With formadevolucao 1 it also inserts a mirror entry with
        /// the opposite sign against the person's account. Everything is tied to the refund id and
        /// to the refund payment id.
        /// </summary>
        private void gerarPagamentosDasContas(cVendaPax vendaPax, cPessoas pessoa, cContas contas, cParametros parametrotabela, dynamic linha_pagamento, int idReembolsoGerado, int idusuarioSession, string dtReembolso, int formadevolucao, int idReembolsoEmissivoPagamento)
        {
            // Both helpers use the transaction of vendaPax, so their inserts commit or roll back
            // together with the rest of the refund.
            cPagamentos pagto_recep = new cPagamentos(vendaPax.trasacao);
            cLancamentos lancto_recep = new cLancamentos(vendaPax.trasacao);
            // The settlement account from the parameter "contabaixareembolsopagto" is used as
            // nconta of the payment and idreduzido of the first entry. It is also the counterpart
            // of the mirror entry.
            int idConta = parametrotabela.getParametroPorChaveInt(parametrotabela, "contabaixareembolsopagto");

            List<dynamic> vals = JsonConvert.DeserializeObject<List<dynamic>>(Convert.ToString(linha_pagamento["listaContasPagamentos"])); //esse campo chegou como string
            for (int i = 0; i < vals.Count; i++)
            {
                var contaspagtos = vals[i];
                var idConta_Pagto = contaspagtos["idconta"].ToString();
                // Entries with an empty idconta are skipped.
                if (!String.IsNullOrEmpty(idConta_Pagto))
                {
                    // The account is closed before its title is read, so the data read next
                    // reflects the closed state.
                    vendaPax.executaNaoQuery(cContas.fecharContaPorIdContas(idConta_Pagto), false);
                    // Only the first row of the title data is used for balances, currency, ids and
                    // the counterpart account.
                    DataTable dt_contas = contas.getTituloByIDConta(idConta_Pagto, false);

                    string idpessoa = dt_contas.Rows[0]["idpessoa"].ToString();
                    pessoa.addWhere("idPessoa", idpessoa);
                    pessoa.Carregar();
                    string idCategoria = pessoa.getValorAsString("idCategoria");
                    int partidapessoa = contas.getPartidaContasPessoa(idCategoria);

                    // Only a person mapped to one of the two client accounts is remapped by
                    // payment form, with 1 giving nclienteantec and any other form giving
                    // nCliente. A person on any other account keeps its own.
                    if (partidapessoa == parametrotabela.getValorAsInt("nclienteantec") || partidapessoa == parametrotabela.getValorAsInt("nCliente")) {

                        if (formadevolucao == 1) { //cc
                            partidapessoa = parametrotabela.getValorAsInt("nclienteantec"); //antecipação
                        }
                        else {
                            partidapessoa = parametrotabela.getValorAsInt("nCliente");
                        }
                    }
                    
                    // The balances are written as text with a dot as decimal separator; for
                    // example "150,75" becomes "150.75".
                    string valorFechar = dt_contas.Rows[0]["saldo"].ToString().Replace(",", ".");
                    string valorMoFechar = dt_contas.Rows[0]["saldoMO"].ToString().Replace(",", ".");

                    DateTime dtAgora = DateTime.Now;
                    pagto_recep.AllClean();
                    pagto_recep.addCampo("idconta", idConta_Pagto);

                    pagto_recep.addCampo("dsbaixapartot", "T");
                    pagto_recep.addCampo("ddata", dtReembolso);
                    pagto_recep.addCampo("nconta", idConta);
                    pagto_recep.addCampo("idmoeda", contaspagtos["idMoeda"].ToString());
                    pagto_recep.addCampo("nvalor", valorFechar);
                    pagto_recep.addCampo("nvalorMo", valorMoFechar);
                    pagto_recep.addCampo("dsobs", "PAGAMENTO REEMBOLSO EMISSIVO");
                    // The settlement timestamp is the current local time in dd-MM-yyyy HH:mm:ss,
                    // while ddata above holds the refund date.
                    pagto_recep.addCampo("ddatahorabaixa", dtAgora.ToString("dd-MM-yyyy HH:mm:ss"));
                    pagto_recep.addCampo("idUsuario", idusuarioSession);
                    pagto_recep.addCampo("idReembolsoEmissivoPagamento", idReembolsoEmissivoPagamento);
                    pagto_recep.Insert( idusuarioSession);

                    lancto_recep.AllClean();
                    // The entry is linked to the payment just inserted through its key.
                    lancto_recep.addCampo("idpagamento", pagto_recep.chave);
                    lancto_recep.addCampo("idcentrocusto", dt_contas.Rows[0]["idcentrocusto"]);
                    lancto_recep.addCampo("idreduzido", idConta);
                    lancto_recep.addCampo("idmoeda", 1); //real
                    lancto_recep.addCampo("idexterno", 0);
                    lancto_recep.addCampo("dtmovimento", dtReembolso);
                    lancto_recep.addCampo("dtCompetencia", dtReembolso);
                    //colocar oq tem q recber do cliente
                    string dsconta = "TITULO Nº " + dt_contas.Rows[0]["idtitulo"].ToString() + "." + dt_contas.Rows[0]["idparcela"].ToString() + " " + dt_contas.Rows[0]["dsrazao"].ToString();
                    lancto_recep.addCampo("dscomplemento", dsconta);
                    lancto_recep.addCampo("dscomplementoII", "BAIXA POR REEMBOLSO");
                    lancto_recep.addCampo("vlvalor", dt_contas.Rows[0]["saldo"]);
                    // A title with tpconta "1" is posted as a debit; every other value is posted
                    // as a credit.
                    if (dt_contas.Rows[0]["tpconta"].ToString() == "1")
                    { //debito
                        lancto_recep.addCampo("dsoperacao", "D");
                    }
                    else
                    {
                        lancto_recep.addCampo("dsoperacao", "C");
                    }
                    lancto_recep.addCampo("dssistemagerou", "S");
                    lancto_recep.addCampo("idservico", dt_contas.Rows[0]["idpacote"]);
                    lancto_recep.addCampo("idpacote", dt_contas.Rows[0]["idpacote"]);
                    lancto_recep.addCampo("idmoeda", dt_contas.Rows[0]["idmoeda"]);
                    lancto_recep.addCampo("idvenda", dt_contas.Rows[0]["idvenda"]);
                    lancto_recep.addCampo("idtitulo", dt_contas.Rows[0]["idtitulo"]);
                    lancto_recep.addCampo("nrparcela", dt_contas.Rows[0]["idparcela"]);
                    lancto_recep.addCampo("idconta", dt_contas.Rows[0]["idconta"]);
                    lancto_recep.addCampo("idreduzidocpartida", dt_contas.Rows[0]["idpartida"]);
                    lancto_recep.addCampo("idreduzidocpartidaAuxiliar", dt_contas.Rows[0]["idpartida"]);
                    lancto_recep.addCampo("idreembolsopago", idReembolsoGerado); //lancamentos
                    lancto_recep.addCampo("idReembolsoEmissivoPagamento", idReembolsoEmissivoPagamento);
                    lancto_recep.Insert(idusuarioSession);

                    // Only card refunds get a second entry, which reverses the sign of the first
                    // and moves it to the person's account.
                    if (formadevolucao == 1) //cc 
                    {
                        lancto_recep.AllClean();
                        lancto_recep.addCampo("idpagamento", pagto_recep.chave);
                        lancto_recep.addCampo("idunidade", dt_contas.Rows[0]["idempresa"]);
                        lancto_recep.addCampo("idempresa", dt_contas.Rows[0]["idempresa"]);
                        lancto_recep.addCampo("dtmovimento", dtReembolso);
                        lancto_recep.addCampo("dtCompetencia", dtReembolso);
                        //colocar oq tem q recber do cliente
                        string dsconta3 = "TITULO Nº " + dt_contas.Rows[0]["idtitulo"].ToString() + "." + dt_contas.Rows[0]["idparcela"].ToString() + " ";
                        lancto_recep.addCampo("dscomplemento", dsconta3);
                        lancto_recep.addCampo("dscomplementoII", "BAIXA POR REEMBOLSO");
                        lancto_recep.addCampo("vlvalor", dt_contas.Rows[0]["saldo"]);
                        //muda oq é debito para crédito

                        if (dt_contas.Rows[0]["tpconta"].ToString() == "1")
                        { //debito

                            // Here the sign is the opposite of the first entry: tpconta "1" gives
                            // a credit, any other value a debit.
                            lancto_recep.addCampo("dsoperacao", "C");
                        }
                        else
                        {
                            lancto_recep.addCampo("dsoperacao", "D");

                        }
                        //não usa o banco configurado em "idconta"
                        lancto_recep.addCampo("idreduzido", partidapessoa); //muda o indice de cb

                        // The person's account is looked up in the accounting plan to get its
                        // code, reusing the payment's transaction.
                        cContaContabeis conta = new cContaContabeis(pagto_recep.trasacao);
                        conta.WhereClean();
                        conta.valoresClean();
                        conta.camposClean();
                        conta.addWhere("idcontacontabil", partidapessoa);
                        conta.Carregar();

                        if (conta.temregistro)
                        {
                            // idcontacontabil receives the account's dscodcontabil code, not the
                            // numeric partidapessoa id.
                            lancto_recep.addCampo("idcontacontabil", conta.getValor("dscodcontabil").ToString());

                        }
                        else
                        {
                            // With no matching account the exception ends the whole save, and the
                            // shared transaction carries what was already written.
                            throw new Exception("Conta da pessoa localizada no plano de contas ");
                        }

                        lancto_recep.addCampo("idcentrocusto", dt_contas.Rows[0]["idcentrocusto"]);
                        //add no campo idexterno o valor do id da credDev para ser apagado depois
                        lancto_recep.addCampo("idexterno", dt_contas.Rows[0]["idcreddev"]);
                        lancto_recep.addCampo("dssistemagerou", "S");
                        lancto_recep.addCampo("idpacote", dt_contas.Rows[0]["idpacote"]);
                        lancto_recep.addCampo("idservico", dt_contas.Rows[0]["idpacote"]);
                        lancto_recep.addCampo("idvenda", dt_contas.Rows[0]["idvenda"]);
                        lancto_recep.addCampo("idtitulo", dt_contas.Rows[0]["idtitulo"]);
                        lancto_recep.addCampo("nrparcela", dt_contas.Rows[0]["idparcela"]);
                        lancto_recep.addCampo("idconta", dt_contas.Rows[0]["idconta"]);
                        lancto_recep.addCampo("idmoeda", dt_contas.Rows[0]["idmoeda"]);
                        // The settlement account becomes the counterpart, so this entry and the
                        // first one post between the same two accounts.
                        lancto_recep.addCampo("idreduzidocpartida", idConta);
                        lancto_recep.addCampo("idreembolsopago", idReembolsoGerado); //lancamentos
                        lancto_recep.addCampo("idReembolsoEmissivoPagamento", idReembolsoEmissivoPagamento);
                        lancto_recep.Insert(idusuarioSession);
                    }


                }
            }
        }
    }
}
