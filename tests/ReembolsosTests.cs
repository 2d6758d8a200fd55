/*
 * Covers the refund flows. cReembolsoReceptivo handles receptive refund requests and the sale
 * items and passengers they touch. cReembolsosEmissivoPagamentos saves emissive refund payments
 * with their titles, fee entries and account write-offs, and cReembolsosOutros lists other
 * refunds. Each case seeds rows with Banco.Inserir, calls the class, and checks the returned rows
 * or reads the tables back with Banco.Consultar. The emissive cases run the save inside one Banco
 * transaction shared by every collaborator, then commit or cancel it before reading back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Seguranca;
using Xunit;
using static Tests.ConsultasCadastrosTests;

namespace Tests
{
    public class ReembolsosTests
    {
        /// <summary>
        /// Picks the given columns of one row in order, so a row can be compared with a single
        /// object array.
        /// </summary>
        private static object[] Campos(Dictionary<string, object> linha, params string[] colunas) => colunas.Select(c => linha[c]).ToArray();

        /// <summary>A receptive sale of a client with its main passenger.</summary>
        private static int VendaReceptiva(int idVenda, string cliente)
        {
            int idCliente = Banco.Inserir("pessoas", "dsrazao", cliente);
            Banco.Inserir("vendames", "idVenda", idVenda, "idCliente", idCliente, "nSituacao", 1);
            // The pax marked flPrincipal SIM is what the listings return as nmpax.
            Banco.Inserir("paxreceptivo", "idVenda", idVenda, "nmPax", "PAX DE " + cliente, "flPrincipal", "SIM");
            return idCliente;
        }

        [Fact]
        public void buscarReembolsosReceptivos_lista_os_pedidos_da_venda_com_quem_pediu_e_o_cliente()
        {
            VendaReceptiva(12301, "CLIENTE REEMBOLSO");
            int usuario = Banco.Inserir("usuarios", "nmusuario", "atendente");
            int pedido = Banco.Inserir("reembolsosreceptivos", "idvenda", 12301, "idusuariosolicitou", usuario, "status", 1, "formadevolucao", 5, "dtDataReemboso", "2032-09-15",
                "valorreembolsado", "120.00", "pagto_caixa", "1");
            // A second request on the same sale, with status 0 and no devolution form; the listing
            // below must not return it.
            Banco.Inserir("reembolsosreceptivos", "idvenda", 12301, "idusuariosolicitou", usuario, "status", 0, "dtDataReemboso", "2032-09-16");

            var rr = new cReembolsoReceptivo();
            // Filter 0 with a range covering both requests returns only the status 1 request.
            var lista = rr.buscarReembolsosReceptivos("12301", 0, "2032-09-01", "2032-09-30");
            // Form 5 is shown as Pix, the unset pagto_pix_deposito reads 0, idconta is 0 as no
            // account is tied to the request, and the date comes back as day/month/year.
            Assert.Equal(new object[] { pedido, "15/09/2032", "atendente", "Pix", "CLIENTE REEMBOLSO", "PAX DE CLIENTE REEMBOLSO", "1", "0", 0 },
                Campos(lista.Single(), "idreembolsosreceptivos", "dtDataReemboso", "quemSolicitou", "nomeFormaDevolucao", "cliente", "nmpax", "pagto_caixa", "pagto_pix_deposito", "idconta"));
            // No request has status 2, so filter 2 is empty.
            Assert.Empty(rr.buscarReembolsosReceptivos("12301", 2));
            // A sale id that is not a number yields no rows rather than an error.
            Assert.Empty(rr.buscarReembolsosReceptivos("abc", 0));
            rr.fechaTransacao();
        }

        [Fact]
        public void Status_do_reembolso_so_itens_livres_se_reembolsam_validarStatus_acha_os_pedidos_e_a_atualizacao_marca_os_itens()
        {
            VendaReceptiva(12311, "CLIENTE STATUS");
            // Parameters giving the service status codes used below: 7 for requested and 8 for
            // approval.
            Banco.Inserir("parametro", "nmparametro", "idStatusReembolsoSolicitado", "vlparametro", "7");
            Banco.Inserir("parametro", "nmparametro", "idStatusReembolsoAprovacao", "vlparametro", "8");
            // Already in the requested status 7, so it is not free to refund.
            int solicitado = Banco.Inserir("vendaitens", "IDVENDA", 12311, "IDSEQITENS", 1, "IDSTATUSSERVICO", 7, "TIPOVENDA", "FATURADO");
            int livre = Banco.Inserir("vendaitens", "IDVENDA", 12311, "IDSEQITENS", 2, "TIPOVENDA", "FATURADO", "NTOTALITEM", 150m, "IDMOEDA", 1);
            int pedido = Banco.Inserir("reembolsosreceptivos", "idvenda", 12311, "status", 1);
            // Linked to the request through reembolsosreceptivos_itens below.
            int noPedido = Banco.Inserir("vendaitens", "IDVENDA", 12311, "IDSEQITENS", 3, "TIPOVENDA", "EXTRA");
            Banco.Inserir("reembolsosreceptivos_itens", "iditem", noPedido, "idreembolsosreceptivos", pedido);

            var rr = new cReembolsoReceptivo();
            // Only the item with neither the requested status nor a refund link comes back, with
            // TIPOVENDA shortened to FAT and the total as 150,00; with the first flag true nothing
            // comes back.
            var livres = rr.buscarVendaItens(12311, false, false);
            Assert.Equal(new object[] { livre, "FAT", "150,00" }, Campos(livres.Single(), "idItem", "TIPOVENDA", "TOTALITEM"));
            Assert.Empty(rr.buscarVendaItens(12311, true, false));
            // For the sale's status 1 request, validarStatus returns the requested parameter 7;
            // asking with 2 matches nothing.
            Assert.Equal("7", rr.validarStatus(12311, 1).Single()["vlparametro"]);
            Assert.Empty(rr.validarStatus(12311, 2));

            // The instance is passed as its own first argument; afterwards asking with 3 returns
            // the approval parameter 8.
            rr.atualizaItensDoReembolsoReceptivo(rr, 8, 1, pedido, 12311);
            Assert.Equal("8", rr.validarStatus(12311, 3).Single()["vlparametro"]);
            rr.fechaTransacao();
            // Read back once rr's work is closed: the linked item now has status 8 and flcancelado
            // 1, while the status 7 item with no link keeps 7.
            Assert.Equal(new object[] { 8, 1 }, Banco.Consultar("SELECT IDSTATUSSERVICO, flcancelado FROM vendaitens WHERE IDITEM = " + noPedido).Single().Values.ToArray());
            Assert.Equal(7, Banco.Consultar("SELECT IDSTATUSSERVICO FROM vendaitens WHERE IDITEM = " + solicitado).Single()["IDSTATUSSERVICO"]);
        }

        [Fact]
        public void Itens_e_paxs_do_reembolso_somam_o_item_novo_ao_original_e_marcam_os_paxs_reembolsados()
        {
            VendaReceptiva(12321, "CLIENTE ITENS");
            int original = Banco.Inserir("vendaitens", "IDVENDA", 12321, "IDSEQITENS", 1, "NADT", 2, "NCHD", 1, "NCOLO", 0, "NMIDADE", 0, "RED", 0, "NQUANTIDADE", 3,
                "NTOTALITEM", 300m, "NTOTALITEMMO", 300m, "NTOTALNET", 200m, "NTOTALNETMO", 200m, "NTOTALREPASSE", 0m, "NTOTALREPASSEMO", 0m, "TIPOVENDA", "FATURADO", "DSAUTORIZACAO", "A1");
            // Negative quantities and totals: this row takes one adult and 100 off the original.
            int novo = Banco.Inserir("vendaitens", "IDVENDA", 12321, "IDSEQITENS", 2, "NADT", -1, "NCHD", 0, "NCOLO", 0, "NMIDADE", 0, "RED", 0, "NQUANTIDADE", 1,
                "NTOTALITEM", -100m, "NTOTALITEMMO", -100m, "NTOTALNET", -60m, "NTOTALNETMO", -60m, "NTOTALREPASSE", 0m, "NTOTALREPASSEMO", 0m, "TIPOVENDA", "FATURADO", "DSAUTORIZACAO", "B2");
            int pedido = Banco.Inserir("reembolsosreceptivos", "idvenda", 12321, "status", 2, "dtDataReemboso", "2032-10-01");
            // Ties the new item to its original, so the two can be summed or paired.
            Banco.Inserir("reembolsosreceptivos_itens", "iditem", novo, "idreembolsosreceptivos", pedido, "idItemOriginal", original);
            int paxFica = Banco.Inserir("vendapax", "idVenda", 12321, "IDITEM", original, "idSeqItens", 1, "idSeqPax", 1, "dsNome", "ANA", "dsTipoPax", "ADT");
            // Second pax on the original; only this one is listed in reembolsosreceptivos_paxs.
            int paxSai = Banco.Inserir("vendapax", "idVenda", 12321, "IDITEM", original, "idSeqItens", 1, "idSeqPax", 2, "dsNome", "RUI", "dsTipoPax", "ADT");
            Banco.Inserir("reembolsosreceptivos_paxs", "idreembolsosreceptivos", pedido, "idvenda", 12321, "idvendapax", paxSai, "iditem", novo, "iditemoriginal", original,
                "idseqitensoriginal", 1, "idSeqPaxoriginal", 2, "tipopax", "ADT");

            var rr = new cReembolsoReceptivo();
            var soma = rr.getItensDoReembolso(12321, pedido).Single();
            // The pair is folded into one row: NADT 2 + (-1) = 1, NTOTALITEM 300 - 100 = 200,
            // NTOTALNET 200 - 60 = 140, and NPAX 2 from one adult plus one child.
            Assert.Equal(new object[] { original, novo, 1, 200m, 140m, 2 }, Campos(soma, "IDITEMORIGINAL", "IDITEM", "NADT", "NTOTALITEM", "NTOTALNET", "NPAX"));
            var par = rr.buscarItensVendaPorIDReembolsoIDVenda(12321, pedido).Single();
            // Here the two items stay side by side, each with its own total.
            Assert.Equal(new object[] { novo, original, -100m, 300m }, Campos(par, "IDITEM_NOVO", "IDITEM_ORIGINAL", "NTOTALITEM_NOVO", "NTOTALITEM_ORIGINAL"));
            // The list 1, 'x' still returns both paxes of sequence 1; the refunded one carries
            // #c0d6e4 in paxReembolsados and the other an empty value.
            Assert.Equal(new[] { "ANA:", "RUI:#c0d6e4" }, rr.getPaxPorVendaItem(12321, "1, 'x'", pedido).Select(p => $"{p["dsNome"]}:{p["paxReembolsados"]}").OrderBy(s => s));
            // The refunded pax comes with the new item's authorization B2, not the original's A1.
            Assert.Equal(new object[] { paxSai, "B2" }, Campos(rr.getPaxPorReembolsoReceptivo(12321, pedido).Single(), "idVendaPax", "DSAUTORIZACAO"));
            Assert.Equal("RUI", Linhas(rr.getNovosPaxsDoReembolso(12321, pedido)).Single()["dsNome"]);
            // The authorization comes back with a leading space before B2.
            Assert.Equal(" B2", rr.getAutorizacaoVendaItens(12321, pedido).Single()["DSAUTORIZACAO"]);
            var comReembolso = rr.getPaxesParaReembolso(12321, false, true, "");
            // With the third flag true both items appear; the original is marked REEMB. with the
            // refund date, the new item has neither.
            Assert.Equal(new[] { "1:REEMB.:01/10/2032", "2::" }, comReembolso.Select(i => $"{i["IDSEQITENS"]}:{i["dsStatus"]}:{i["dtDataReemboso"]}").OrderBy(s => s));
            // With the third flag false and the original's id as the last argument, only sequence
            // 2 remains.
            Assert.Equal(new[] { 2 }, rr.getPaxesParaReembolso(12321, false, false, original.ToString()).Select(i => (int)i["IDSEQITENS"]));
            // Here the new item, sequence 2, is the one marked REEMBOLSADO, and the original has
            // no status.
            Assert.Equal(new[] { "1:", "2:REEMBOLSADO" }, rr.buscarVendaItensTodosStatus(12321, false, true).Select(i => $"{i["IDSEQITENS"]}:{i["nStatus"]}").OrderBy(s => s));
            rr.fechaTransacao();
        }

        /// <summary>
        /// One row of the refund screen's JSON: a new repayment to the person by the form given
        /// (1 card, 4 deposit), less the card fee, with the advance fee, paying off the accounts
        /// listed when any.
        /// </summary>
        private static JObject Devolucao(int pessoa, int forma, decimal devolver, decimal taxaCartao, decimal taxaAntecipacao, params object[] contas) => new JObject
        {
            ["idReembolsosEmissivoPagto"] = 0, ["flBaixaContasAberto"] = contas.Length > 0 ? "1" : "0", ["formaPagto"] = forma.ToString(), ["idpessoa"] = pessoa.ToString(),
            ["dsTitularContaDeposito"] = "MARIA", ["dsDocumentoContaDeposito"] = "123", ["dsBancoDeposito"] = "341", ["nBancoDepositoDig"] = "7", ["dsAgenciaDeposito"] = "0001",
            ["dsContaDeposito"] = "9988", ["vlDevolverReembolso"] = devolver, ["totalTaxasRCC_ant"] = 3.5m, ["totalTaxasRCC"] = taxaCartao, ["totalTaxasRCCAntec_ant"] = 0,
            ["totalTaxasRCCAntec"] = taxaAntecipacao, ["ID"] = 44, ["tipo"] = forma == 1 ? "CARTAO" : "DEPOSITO", ["idContaCliente"] = 0,
            ["listaContasPagamentos"] = new JArray(contas.Select(c => new JObject { ["idconta"] = c.ToString(), ["idMoeda"] = 1 })).ToString()
        };

        /// <summary>Saves the rows of refund 12401 of unit 1241 cancelled on 2032-11-12, as the refund screen does, on the caller's transaction.</summary>
        private static void SalvarPagamentos(Banco banco, int reembolso, params JObject[] linhas)
        {
            // Every collaborator below is built on this one transaction, so the caller's
            // fechaTransacao or cancelaTransacao commits or undoes the whole save.
            var t = banco.trasacao;
            var pagamentos = new cReembolsosEmissivoPagamentos(t);
            // The JSON rows go in as one string, pagamentos is passed as itself, the amount is
            // comma-decimal text, and the date argument becomes each payment's ddata.
            pagamentos.salvarPagamentos(new cVendaPax(t), pagamentos, new cReembolsosEmissivo(t), new cPessoas(t), new cContas(t), new cParametros(t), new JArray(linhas).ToString(),
                reembolso, "R", "1", "1241", "ANA/SOUZA", 12401, "1000,50", "2032-11-12", 0, "MARIA", "JOSE", 1);
        }

        [Fact]
        public void salvarPagamentos_grava_cada_devolucao_o_titulo_do_cliente_a_taxa_e_baixa_as_contas_listadas_com_seus_lancamentos()
        {
            int baixa = Banco.Inserir("contascontabeis", "dscodcontabil", "11010100099", "nmcontacontabil", "BANCO REEMBOLSO");
            int partida = Banco.Inserir("contascontabeis", "dscodcontabil", "11020100099", "nmcontacontabil", "CLIENTES REEMBOLSO");
            int taxas = Banco.Inserir("contascontabeis", "dscodcontabil", "41020100099", "nmcontacontabil", "TAXAS REEMBOLSO");
            // Ties category CLIRE to the partida account; the person with VIP-CLIRE still ends on
            // it, as the titles show.
            Banco.Categoria("CLIRE", partida);
            // The write-off account used on the bank side of every payment and entry.
            Banco.Inserir("parametro", "nmparametro", "contabaixareembolsopagto", "vlparametro", baixa.ToString());
            // Unit 1241's card fee account, which takes the credit for the advance fee.
            Banco.Inserir("parametroscontabeis", "IdUnidade", 1241, "nTaxasCC", taxas);
            int cliente = Banco.Inserir("pessoas", "dsrazao", "CLIENTE BAIXA", "idCategoria", "CLIRE");
            int outro = Banco.Inserir("pessoas", "dsrazao", "OUTRO CLIENTE", "idCategoria", "VIP-CLIRE");
            int pacote = Banco.Inserir("pacotes", "DsNome", "GRUPO REEMBOLSO");
            Banco.Inserir("vendames", "idVenda", 12411, "IdPacote", pacote);
            // Receivable of 500, or 100 in currency 2, with 200 and 40 already paid, so 300 and 60
            // remain.
            int receber = Banco.Inserir("contas", "tpconta", 1, "idtitulo", 12411, "idparcela", 1, "vltitulo", 500m, "vltitulomo", 100m, "idmoeda", 2, "idcreddev", cliente,
                "idpartida", partida, "idempresa", 3, "idcentrocusto", 4, "idvenda", 12411, "naberfech", 0);
            Banco.Inserir("pagamentos", "idconta", receber, "nvalor", 200m, "nvalormo", 40m);
            // Payable of 80 in currency 1 with nothing paid, on no sale and so on no package.
            int pagar = Banco.Inserir("contas", "tpconta", 2, "idtitulo", 12412, "idparcela", 2, "vltitulo", 80m, "vltitulomo", 80m, "idmoeda", 1, "idcreddev", cliente,
                "idpartida", partida, "naberfech", 0);
            // idpessoa starts at 0 and the save overwrites it.
            int reembolso = Banco.Inserir("reembolsosemissivo", "idpessoa", 0);

            using (var banco = new Banco("reembolsos_emissivo_pagamentos"))
            {
                // The card row lists receber, an empty entry and pagar, and only the two real ids
                // get paid; the deposit row lists none.
                SalvarPagamentos(banco, reembolso, Devolucao(cliente, 1, 1000.5m, 35m, 12.5m, receber, "", pagar), Devolucao(outro, 4, 200m, 0m, 0m));
                banco.fechaTransacao();
            }

            // Each row saved with the client's title of what it gives back less the card fee, under the ledger account of the person's categories.
            var gravados = Banco.Consultar("SELECT * FROM reembolsos_emissivo_pagamentos WHERE idReembolsosEmissivo = " + reembolso + " ORDER BY id_reemb_emissivo_pagamentos");
            // gravados[1] is the deposit row: nTaxaCC takes totalTaxasRCC_ant 3.5, vltaxacc its
            // own fee 0, idCartoesVenda the row's ID 44, and flBaixaContasAberto is 0 as no
            // account is listed.
            Assert.Equal(new object[] { outro, "MARIA", "9988", 200m, 3.5m, 0m, 44, "DEPOSITO", 4, 0 },
                Campos(gravados[1], "idpessoa", "titularConta", "contaDeposito", "vldevolver", "nTaxaCC", "vltaxacc", "idCartoesVenda", "tipoPagto", "nFormaPagamento", "flBaixaContasAberto"));
            var titulos = Banco.Consultar("SELECT * FROM contas WHERE idReembolsoEmissivo = " + reembolso + " ORDER BY idconta");
            // Each saved row points through idContaCliente to the title it created.
            Assert.Equal(gravados.Select(g => g["idContaCliente"]), titulos.Select(c => c["idconta"]));
            // The card title is 1000,50 less the 35 card fee, 965,50; the deposit title keeps
            // 200,00.
            Assert.Equal(new[] { $"{cliente} 965,50 {partida} REEMBOLSOCLIENTE", $"{outro} 200,00 {partida} REEMBOLSOCLIENTE" },
                titulos.Select(c => $"{c["idcreddev"]} {c["vltitulo"]} {c["idpartida"]} {c["dsoperacao"]}"));
            // The refund header ends with the second row's person.
            Assert.Equal(outro, Banco.Consultar("SELECT idpessoa FROM reembolsosemissivo WHERE idReembolsosEmissivo = " + reembolso).Single()["idpessoa"]);
            // The advance fee: a debit on the person's account and a credit on the unit's card fee account.
            Assert.Equal(new[] { $"D {partida} 12,50 {cliente}", $"C {taxas} 12,50 0" }, Banco.Consultar("SELECT * FROM lancamentos WHERE dsoperacaocontas = 'REEMBOLSOTX' AND idreembolsopago = " + reembolso +
                " ORDER BY idlancamento").Select(l => $"{l["dsoperacao"]} {l["idreduzido"]} {l["vlvalor"]} {l["idexterno"]}"));

            // The card row pays each account listed by its balance, closes it, and posts the payment with the card's mirror entry.
            int pagamento = (int)gravados[0]["id_reemb_emissivo_pagamentos"];
            // Both listed accounts are closed, naberfech 1.
            Assert.Equal(new object[] { 1, 1 }, Banco.Consultar($"SELECT naberfech FROM contas WHERE idconta IN ({receber}, {pagar}) ORDER BY idconta").Select(c => c["naberfech"]));
            var pagos = Banco.Consultar("SELECT * FROM pagamentos WHERE idReembolsoEmissivoPagamento = " + pagamento + " ORDER BY idconta");
            // Each is paid by its balance: receber 500 - 200 = 300 and 100 - 40 = 60 in its
            // currency, pagar its full 80, all against the write-off account and marked T.
            Assert.Equal(new[] { $"{receber} 300,00 60,00 {baixa} T", $"{pagar} 80,00 80,00 {baixa} T" }, pagos.Select(p => $"{p["idconta"]} {p["nvalor"]} {p["nvalormo"]} {p["nconta"]} {p["dsbaixapartot"]}"));
            // ddata is the date argument given to salvarPagamentos.
            Assert.Equal(new DateTime(2032, 11, 12), pagos[0]["ddata"]);
            var lancamentos = Banco.Consultar("SELECT * FROM lancamentos WHERE idReembolsoEmissivoPagamento = " + pagamento + " ORDER BY idlancamento");
            // A receivable is debited on the write-off account and credited on partida, a payable
            // the other way round; each pair keeps its currency and title, carries a package only
            // when its sale has one, and only the partida side gets the account code and the
            // person as idexterno.
            Assert.Equal(new[] {
                    $"{receber} {baixa} D 300,00 2 {partida} {pacote} 12411 {reembolso}  0",
                    $"{receber} {partida} C 300,00 2 {baixa} {pacote} 12411 {reembolso} 11020100099 {cliente}",
                    $"{pagar} {baixa} C 80,00 1 {partida}  12412 {reembolso}  0",
                    $"{pagar} {partida} D 80,00 1 {baixa}  12412 {reembolso} 11020100099 {cliente}" },
                lancamentos.Select(l => $"{l["idconta"]} {l["idreduzido"]} {l["dsoperacao"]} {l["vlvalor"]} {l["idmoeda"]} {l["idreduzidocpartida"]} {l["idpacote"]} {l["idtitulo"]} {l["idreembolsopago"]} {l["idcontacontabil"]} {l["idexterno"]}"));
            // The receivable's two entries carry the id of its payment row.
            Assert.Equal(new[] { pagos[0]["idpagamento"], pagos[0]["idpagamento"] }, lancamentos.Take(2).Select(l => l["idpagamento"]));
            // Returns the paid account ids as one comma-separated string.
            Assert.Equal(new[] { receber, pagar }, new cReembolsosEmissivoPagamentos().getIDContasPorIDReembolsoPagamento(pagamento.ToString()).Split(',').Select(int.Parse).OrderBy(i => i));
        }

        [Fact]
        public void salvarPagamentos_em_cartao_recusa_a_conta_sem_plano_de_contas_e_getIDContasPorIDReembolsoPagamento_so_aceita_numero()
        {
            int cliente = Banco.Inserir("pessoas", "dsrazao", "CLIENTE SEM PLANO");
            // Its idpartida names no ledger account, which makes the card save throw.
            int semPlano = Banco.Inserir("contas", "tpconta", 1, "idtitulo", 12413, "vltitulo", 10m, "idmoeda", 1, "idcreddev", cliente, "idpartida", 999999, "naberfech", 0);
            int reembolso = Banco.Inserir("reembolsosemissivo", "idpessoa", 0);

            using (var banco = new Banco("reembolsos_emissivo_pagamentos"))
            {
                // The save throws a plain Exception with the message checked below.
                var erro = Assert.Throws<Exception>(() => SalvarPagamentos(banco, reembolso, Devolucao(cliente, 1, 10m, 0m, 0m, semPlano)));
                Assert.Equal("Conta da pessoa localizada no plano de contas ", erro.Message);
                // Cancelling undoes the whole save, so the account stays open and no payment row
                // is left.
                banco.cancelaTransacao();
            }

            Assert.Equal(0, Banco.Consultar("SELECT naberfech FROM contas WHERE idconta = " + semPlano).Single()["naberfech"]);
            Assert.Empty(Banco.Consultar("SELECT * FROM reembolsos_emissivo_pagamentos WHERE idReembolsosEmissivo = " + reembolso));
            // An id that is not a number gives an empty string.
            Assert.Equal("", new cReembolsosEmissivoPagamentos().getIDContasPorIDReembolsoPagamento("77 or 1=1"));
        }

        [Fact]
        public void getListaReembolsos_filtra_por_fornecedor_fatura_e_datas()
        {
            int fornecedor = Banco.Inserir("pessoas", "dsrazao", "FORNECEDOR OUTROS");
            int conta = Banco.Inserir("contascontabeis", "nmcontacontabil", "DEVOLUCOES");
            int unidade = Banco.Inserir("unidades", "nmunidade", "FILIAL OUTROS");
            // The only row matching both the fatura text and the date range.
            int dentro = Banco.Inserir("reembolsos_outros", "idfornecedor", fornecedor, "idcontacontabil", conta, "idempresa", unidade, "ddata", "2032-12-05", "dsoperacao", "C",
                "dsfaturaconferencia", "FAT-77/B", "nvalor", 50m, "dsobservacao", "linha 1\r\nlinha 2");
            // Matches the fatura text but falls after the end date.
            Banco.Inserir("reembolsos_outros", "idfornecedor", fornecedor, "ddata", "2032-12-20", "dsfaturaconferencia", "FAT-77/C");
            // Inside the dates, but its fatura lacks 77.
            Banco.Inserir("reembolsos_outros", "idfornecedor", fornecedor, "ddata", "2032-12-06", "dsfaturaconferencia", "FAT-88");

            // The fatura filter is a partial match: 77 finds FAT-77/B.
            var lista = Linhas(new cReembolsosOutros().getListaReembolsos(0, fornecedor, 0, "77", new DateTime(2032, 12, 1), new DateTime(2032, 12, 10), 0));
            // Supplier and account come as (id) name, the date as day/month/year, C as Receber,
            // the observation's line break as a space, and origem as 0.
            Assert.Equal(new object[] { dentro, $"({fornecedor}) FORNECEDOR OUTROS", "05/12/2032", "Receber", $"({conta}) DEVOLUCOES", "linha 1 linha 2", "FILIAL OUTROS", 0 },
                new[] { "idoutrosreembolsos", "dsRazao", "ddata", "dsoperacao", "nmcontacontabil", "dsobservacao", "nmunidade", "origem" }.Select(c => lista.Single()[c]));
            // Without dates only the fatura text filters, so both FAT-77 rows count.
            Assert.Equal(2, new cReembolsosOutros().getListaReembolsos(0, fornecedor, 0, "FAT-77", null, null, 0).Rows.Count);
        }
    }
}
