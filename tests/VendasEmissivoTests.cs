/*
 * Drives the outbound-sale class cVendasEmissivo against the test database. Helpers seed a unit
 * with accounting parameters, people, currencies, title categories and a complete sale. NaVenda
 * then loads the sale on a transaction, runs the call under test, and commits or rolls back. Each
 * test reads the stored rows back with Linha and Banco.Consultar and compares totals, dates,
 * generated accounts and ledger entries, while Erro captures the message of a call that must fail.
 * Every test uses its own sale ids, so no two tests touch the same sale.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using Seguranca;
using Xunit;
using static Tests.ConsultasCadastrosTests;

namespace Tests
{
    public class VendasEmissivoTests
    {
        /// <summary>
        /// Unidade creates one ledger account named after each of these parameters and stores its
        /// id in the column of the same name on parametroscontabeis. Every listed parameter
        /// therefore points to an existing account.
        /// </summary>
        private static readonly string[] ContasDaUnidade = { "nAdicDespesaEmissor", "nAdicDespesaGeral", "nBonus", "nBrindes", "nCaixa", "nCartaoCC",
            "nCheques", "nCliente", "nComComercial", "nComPromotor", "nComRepasse", "nComissaoBonus", "nContaIss", "nContaIva", "nContaJurosProvisao",
            "nContaOutrosAdic", "nDescConceVendas", "nDifCambiodaVenda", "nFornece", "nPromotor", "nTaxasCC",
            "ncontaJurosProvisaoCredito", "nComEmissor", "nComEmissorExterno" };

        /// <summary>
        /// Ids of the rows VendaEmissiva creates for one sale. Tests compare stored foreign keys
        /// against them (client, supplier, cash account) and run calls as the sale's user.
        /// </summary>
        private class Venda
        {
            public int idVenda, empresa, cliente, fornecedor, emissor, usuario, servico, item, caixa, pagamento;
        }

        /// <summary>
        /// Single throws unless the query returns exactly one row, so every use also asserts the
        /// row count.
        /// </summary>
        private static Dictionary<string, object> Linha(string sql) => Banco.Consultar(sql).Single();

        /// <summary>
        /// Inserts an active person (flativo "1") named by dsrazao and returns its id. Extra
        /// column/value pairs in outras are appended, such as a supplier's term and due-date rule.
        /// </summary>
        private static int Pessoa(string nome, params object[] outras) =>
            Banco.Inserir("pessoas", new object[] { "dsrazao", nome, "flativo", "1" }.Concat(outras).ToArray());

        /// <summary>
        /// A foreign currency (converted by multiplying), after the local one of id 1.
        /// </summary>
        private static int Dolar()
        {
            // The local currency is inserted only when no row with id 1 exists, so repeated calls
            // from several tests keep a single one.
            Banco.Executar("IF NOT EXISTS (SELECT 1 FROM moedas WHERE IdMoeda = 1) INSERT INTO moedas (dsNome, dsSimbolo, dsFatorConversao, dsfatorconversaoinverso) VALUES ('REAL', 'R$', '*', '/')");
            // The dollar row is inserted on every call; its new id is what callers use as the
            // foreign currency.
            return Banco.Inserir("moedas", "dsNome", "DOLAR", "dsSimbolo", "US$", "dsFatorConversao", "*", "dsfatorconversaoinverso", "/");
        }

        /// <summary>
        /// A unit with its accounting parameters: a ledger account for each account parameter, a
        /// provision rate of 1% on outbound sales, and payments at once and billed booked.
        /// </summary>
        private static int Unidade(string nome)
        {
            // The unit's id is also stored as the company id of its parameters row.
            int empresa = Banco.Inserir("unidades", "nmunidade", nome);
            // nTaxaProvisaoEmiss 1 is the 1% provision that yields the 10 asserted on a 1000 item.
            // Both dscontabiliza flags are 1, and nForBonus and nForIRRF are left at 0.
            var parametros = new List<object> { "IdUnidade", empresa, "idempresa", empresa, "nProcessaPrejuizo", 0, "nTaxaProvisaoEmiss", 1m,
                "dsGerarContasPagoDinheiro", 0, "dscontabilizapagovista", 1, "dscontabilizapagoprazo", 1, "nForBonus", 0, "nForIRRF", 0 };
            // Column names and values are added in alternating pairs, the shape Banco.Inserir
            // takes.
            foreach (string conta in ContasDaUnidade)
            {
                parametros.Add(conta);
                // Each parameter gets its own new ledger account, named and coded after the
                // parameter.
                parametros.Add(Banco.Inserir("contascontabeis", "nmcontacontabil", conta, "dscodcontabil", conta));
            }
            Banco.Inserir("parametroscontabeis", parametros.ToArray());
            return empresa;
        }

        /// <summary>
        /// The title categories the accounts of a sale name by number (1 to 11, the first the
        /// client's "CLI"), each with a ledger account.
        /// </summary>
        private static void Categorias(int conta)
        {
            // Pads tipocategoria with blank rows until its highest id reaches 11. Existing rows
            // are kept, so a second call adds nothing.
            Banco.Executar("WHILE (SELECT ISNULL(MAX(idtpcategoria), 0) FROM tipocategoria) < 11 INSERT INTO tipocategoria (siglatpcategoria) VALUES (NULL)");
            // Only rows still without an account receive this one, so categories set up by an
            // earlier sale keep their first account.
            Banco.Executar("UPDATE tipocategoria SET idcontacontabil = " + conta + " WHERE idcontacontabil IS NULL");
            // Category 1 receives the client sigla "CLI" only while it has none.
            Banco.Executar("UPDATE tipocategoria SET siglatpcategoria = 'CLI' WHERE idtpcategoria = 1 AND siglatpcategoria IS NULL");
        }

        /// <summary>
        /// Sets the money columns (decimal) the rows left NULL to 0, as the program's screens save them.
        /// </summary>
        private static void ZerarValores(string tabela, string filtro)
        {
            using (var banco = new Banco(tabela))
            {
                // WHERE 1 = 0 returns no rows but still gives the column schema. Only decimal
                // columns are taken from it, and each becomes "column = ISNULL(column, 0)".
                var colunas = banco.executaQuerySql("SELECT * FROM " + tabela + " WHERE 1 = 0", false).Columns.Cast<DataColumn>()
                    .Where(c => c.DataType == typeof(decimal)).Select(c => c.ColumnName + " = ISNULL(" + c.ColumnName + ", 0)");
                // The SET list and the filter are concatenated into one UPDATE, so the filter must
                // be a valid SQL condition on that table.
                banco.executaNaoQuery("UPDATE " + tabela + " SET " + string.Join(", ", colunas) + " WHERE " + filtro);
            }
        }

        /// <summary>
        /// An outbound sale emitted on 05/03/2026: one hotel item of 2 units (fare 500, total 1000,
        /// net 800, company commission 100 a unit, in and out 10 and 12/04) with its 2 passengers,
        /// paid 600 by a cash entry into a ledger account (2% of fee) and 400 billed to the client
        /// in one instalment on 05/04 (1.5% of advance, credit authorized). The supplier has 10 days
        /// of term from the item's emission (rule 11) and the emitter 10% of the profit.
        /// </summary>
        private static Venda VendaEmissiva(int idVenda, string emissao = "2026-03-05")
        {
            // Each sale gets its own unit, client, supplier, emitter, user, service and cash
            // account, all named after the id, so no two sales share them.
            var v = new Venda { idVenda = idVenda };
            v.empresa = Unidade("FILIAL " + idVenda);
            v.cliente = Pessoa("CLIENTE " + idVenda);
            // The supplier has 10 days of term and due-date rule 11. Processing then expects its
            // due date 10 days after the item's emission: 05/03 becomes 15/03.
            v.fornecedor = Pessoa("HOTEL " + idVenda, "ndiasPrazo", 10, "nDiaVencimento", 11);
            v.emissor = Pessoa("EMISSOR " + idVenda);
            // The emitter's 10% share. It is stored as NPEREMISSOR 10 and, applied to the item
            // profit of 86, gives the asserted 8.6.
            Banco.Inserir("peremissordife", "idEmissor", v.emissor, "nPercentual", 10m);
            // The login is "emissor" plus the id; the copy test finds it at the end of dsIncluiu.
            v.usuario = Banco.Inserir("usuarios", "idpessoa", v.emissor, "mnusuario", "emissor" + idVenda, "nmusuario", "Emissor " + idVenda);
            int receita = Banco.Inserir("contascontabeis", "nmcontacontabil", "RECEITA HOSPEDAGEM", "dscodcontabil", "3.1.1");
            v.servico = Banco.Inserir("servicos", "dsNome", "HOSPEDAGEM", "dsCateg", "H", "ncontacon", receita);
            v.caixa = Banco.Inserir("contascontabeis", "nmcontacontabil", "CAIXA", "dscodcontabil", "1.1.1");
            // The cash account also becomes the ledger account of every category created here or
            // still without one.
            Categorias(v.caixa);
            // Header of an unprocessed sale (situation 1) in currency 1. Of its total, 400 is
            // billed with 400 of credit authorized, plus 1.5% of advance and a repasse due date.
            // nSistema is 0, while the receptive sale in the last test uses 1.
            Banco.Inserir("vendames", "idVenda", idVenda, "nSistema", 0, "nSituacao", 1, "idCliente", v.cliente, "idEmpresa", v.empresa,
                "idEmissor", v.emissor, "dDataEmissao", emissao, "dVencimentoRepasse", "2026-03-20", "nPagoCreditoLoja", 400m,
                "nCreditoAutorizado", 400m, "nPerAntecVenda", 1.5m, "idMoeda", 1, "dsNomePax", "SILVA/PAX1");
            // One instalment of 400, matching nPagoCreditoLoja. Validation compares the
            // instalments with that field, as sale 9514 shows with 300.
            Banco.Inserir("parcelasdavenda", "idVenda", idVenda, "dvencimento", "2026-04-05", "nValor", 400m, "nValorMoeda", 400m, "VlPago", 0m, "nDias", 30);
            // Two units at 500 make the 1000 total against an 800 net, with a company commission
            // of 100 at 10%. Rates of 1 keep foreign and local amounts equal.
            v.item = Banco.Inserir("vendaitens", "IDVENDA", idVenda, "IDSEQITENS", 1, "IDFORNECEDOR", v.fornecedor, "IDSERVICO", v.servico,
                "IDMOEDA", 1, "IDUNIDADE", v.empresa, "NQUANTIDADE", 2, "NPAX", 2, "NADT", 2, "NTARIFA", 500m, "NTARIFAMO", 500m,
                "NTOTALITEM", 1000m, "NTOTALITEMMO", 1000m, "NTOTALNET", 800m, "NTOTALNETMO", 800m, "NPERCOMISSAO", 10m,
                "NCOMISSAONORMAL", 100m, "NCOMISSAONORMALMO", 100m, "NCOMISSAOEMPRESA", 100m, "NCOMISSAOEMPRESAMO", 100m,
                "NCAMBIOFORNECEDOR", 1m, "NCAMBIOCLIENTE", 1m, "NFORMALANCAMENTO", 0, "DDATAEMISSAOITEM", emissao,
                "DDATAIN", "2026-04-10", "DDATAOUT", "2026-04-12", "DSLOCALIZADORHOTEL", "LOC" + idVenda, "DSNOMEPRESTADOR", "HOTEL " + idVenda);
            // Two passengers for the item's NPAX of 2. Validation counts them, as sale 9513 shows
            // with one removed.
            for (int pax = 1; pax <= 2; pax++)
            {
                Banco.Inserir("vendapax", "idVenda", idVenda, "idSeqItens", 1, "idSeqPax", pax, "IDITEM", v.item, "dsNome", "PAX" + pax,
                    "dsSobrenome", "SILVA", "nStatusFornecedor", 0);
            }
            // An entry of 600 (tpConta 1) into the cash account with a 2% fee. With the 400 billed
            // it covers the 1000 total, and 2% of 600 is the 12 of fee, leaving 588 net.
            v.pagamento = Banco.Inserir("cartoesdavenda", "IdVenda", idVenda, "tpConta", 1, "nValorCartao", 600m, "nNumParcelas", 1,
                "nTaxaCC", 2m, "idcontacontabil", v.caixa, "idMoeda", 1, "nCambio", 1m, "dDataEmissao", emissao, "dsnome", "ENTRADA");
            // Money columns the inserts left NULL become 0 on all three tables before any
            // calculation reads them.
            ZerarValores("vendames", "idVenda = " + idVenda);
            ZerarValores("vendaitens", "IDVENDA = " + idVenda);
            ZerarValores("cartoesdavenda", "IdVenda = " + idVenda);
            return v;
        }

        /// <summary>
        /// Loads the sale on a transaction of the caller's, as the program's pages hand it to the
        /// library, runs the action and commits; a failure rolls everything back.
        /// </summary>
        private static void NaVenda(int idVenda, Action<cVendasEmissivo> acao)
        {
            using (var banco = new Banco("vendames"))
            {
                // The class is built on the Banco's transaction, so everything the action writes
                // is committed or cancelled together below.
                var venda = new cVendasEmissivo(banco.trasacao);
                venda.addWhere("idVenda", idVenda);
                // Loads the header row chosen by the where clause before the action runs.
                venda.CarregarObj();
                try
                {
                    acao(venda);
                    // The commit runs only after the action returns; a thrown exception skips it.
                    banco.fechaTransacao();
                }
                catch
                {
                    // Cancelling before rethrowing is what lets tests of refused calls assert that
                    // the sale kept its situation and got no ledger entries.
                    banco.cancelaTransacao();
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns the message of whatever exception NaVenda throws; the assertion itself fails if
        /// nothing is thrown.
        /// </summary>
        private static string Erro(int idVenda, Action<cVendasEmissivo> acao) => Assert.ThrowsAny<Exception>(() => NaVenda(idVenda, acao)).Message;

        [Fact]
        public void processarPagamentosVenda_valida_calcula_taxas_e_comissao_gera_contas_e_lancamentos_e_processa_a_venda()
        {
            var v = VendaEmissiva(9501);

            // Processes the sale as its emitter's user. "/tmp" is passed unchanged by every test.
            NaVenda(9501, venda => venda.processarPagamentosVenda(v.usuario, "/tmp"));

            var venda = Linha("SELECT * FROM vendames WHERE idVenda = 9501");
            // Situation 0 is the processed state; the sale was seeded at 1.
            Assert.Equal(0, venda["nSituacao"]);
            Assert.Equal(1000m, venda["nTotaldaVenda"]);
            Assert.Equal(600m, venda["nPagoDinheiro"]);
            // 12 is 2% of the 600 entry, and 6 is 1.5% of the 400 billed.
            Assert.Equal(12m, venda["nTotalTaxasCCEmpresa"]);
            Assert.Equal(6m, venda["nTotalAntecCCEmpresa"]);
            Assert.Equal(new DateTime(2026, 3, 5), venda["dDataContabil"]);
            Assert.Equal(DateTime.Today, venda["dPrimeiroProcessamento"]);
            // Unlike the fully billed sale 9504 in the next test, this sale has a card entry and
            // gets no payment conference date.
            Assert.Null(venda["dDataConferenciaFP"]);
            var item = Linha("SELECT * FROM vendaitens WHERE IDVENDA = 9501");
            // The item values are half the sale totals: 12 and 6 over a quantity of 2.
            Assert.Equal(6m, item["NTAXACCEMPRESA"]);
            Assert.Equal(3m, item["NTAXAANTECCCEMPRESA"]);
            Assert.Equal(10m, item["NTAXAPROVISAO"]);
            // The provision of 10 just above is the unit's 1% of the 1000 item total.
            Assert.Equal(86m, item["NLUCROVENDA"]);
            Assert.Equal(10m, item["NPEREMISSOR"]);
            // 8.6 is the emitter's 10% of the item profit of 86.
            Assert.Equal(8.6m, item["NCOMISSAOEMISSOR"]);
            // Rule 11 with 10 days takes emission 05/03 to 15/03, and each passenger row gets the
            // same due date.
            Assert.Equal(new DateTime(2026, 3, 15), item["DVENCIMENTOFORNECEDOR"]);
            Assert.All(Banco.Consultar("SELECT dDataVencimento FROM vendapax WHERE idVenda = 9501"), p => Assert.Equal(new DateTime(2026, 3, 15), p["dDataVencimento"]));
            // The entry's net is 600 less the 12 fee.
            Assert.Equal(588m, Linha("SELECT nValorLiquido FROM cartoesdavenda WHERE IdVenda = 9501")["nValorLiquido"]);
            // Exactly one account is generated: the 400 receivable from the client (tpconta 1),
            // billed as RECEBERFATURADO and due on the instalment date 05/04.
            var conta = Linha("SELECT * FROM contas WHERE idvenda = 9501");
            Assert.Equal(new object[] { 1, 400m, new DateTime(2026, 4, 5), v.cliente, "RECEBERFATURADO" },
                new[] { conta["tpconta"], conta["vltitulo"], conta["dtvencimento"], conta["idcreddev"], conta["dsoperacao"] });
            // The system-generated entries of the sale include debits of 588 to the cash account
            // and of 400, and a credit of the 800 net.
            var lancamentos = Banco.Consultar("SELECT dsoperacao, vlvalor, idreduzido FROM lancamentos WHERE idlancamentodavenda = 9501 AND dssistemagerou = 'S'");
            Assert.Contains(lancamentos, l => (string)l["dsoperacao"] == "D" && (decimal)l["vlvalor"] == 588m && (int)l["idreduzido"] == v.caixa);
            Assert.Contains(lancamentos, l => (string)l["dsoperacao"] == "D" && (decimal)l["vlvalor"] == 400m);
            Assert.Contains(lancamentos, l => (string)l["dsoperacao"] == "C" && (decimal)l["vlvalor"] == 800m);

            // The pass-through commission less the CF card fee goes only into the profit: the stored 20 stays, so a
            // second processing does not take the fee off again.
            var repasse = VendaEmissiva(9505);
            // Sale 9505 is the same fixture with a 2% pass-through, 20 of it in the item currency,
            // and a CF card fee of 5.
            Banco.Executar("UPDATE vendaitens SET NPERCOMISSAOREPASSE = 2, NCOMISSAONORMALREPASSEMO = 20, NTAXACCCFMO = 5 WHERE IDVENDA = 9505");
            NaVenda(9505, processada => processada.processarPagamentosVenda(repasse.usuario, "/tmp"));
            Assert.Equal(20m, Linha("SELECT NCOMISSAONORMALREPASSEMO FROM vendaitens WHERE IDVENDA = 9505")["NCOMISSAONORMALREPASSEMO"]);
        }

        [Fact]
        public void processarPagamentosVenda_confere_os_pagamentos_poe_o_desconto_nao_autorizado_em_aprovacao_e_recusa_fornecedor_inativo()
        {
            var v = VendaEmissiva(9502);
            // A discount of 50 without authorization sends the sale to approval (situation 2)
            // instead of processing it, and the 50 is recorded in nDescontoAutorizado.
            Banco.Executar("UPDATE vendaitens SET NVALORDESCONTO = 50 WHERE IDVENDA = 9502");
            // With a refund account on the entry, processing confers the entry itself: today's
            // date and the fixed conferring user asserted below.
            Banco.Executar("UPDATE cartoesdavenda SET idcontareembolsos = 1 WHERE IdVenda = 9502");
            var faturada = VendaEmissiva(9504);
            // Sale 9504 has no card entry and bills the whole 1000 in one instalment. Its payment
            // conference is then recorded on the header, dated at emission.
            Banco.Executar("DELETE FROM cartoesdavenda WHERE IdVenda = 9504; UPDATE vendames SET nPagoCreditoLoja = 1000, nCreditoAutorizado = 1000 WHERE idVenda = 9504; " +
                "UPDATE parcelasdavenda SET nValor = 1000, nValorMoeda = 1000 WHERE idVenda = 9504");
            var inativo = VendaEmissiva(9503);
            // Turning the supplier inactive makes processing throw.
            Banco.Executar("UPDATE pessoas SET flativo = '0' WHERE idpessoa = " + inativo.fornecedor);

            NaVenda(9502, venda => venda.processarPagamentosVenda(v.usuario, "/tmp"));
            NaVenda(9504, venda => venda.processarPagamentosVenda(faturada.usuario, "/tmp"));
            // Erro runs the call through NaVenda, so the failed processing of 9503 is rolled back.
            string erro = Erro(9503, venda => venda.processarPagamentosVenda(inativo.usuario, "/tmp"));

            var aguardando = Linha("SELECT nSituacao, nDescontoAutorizado, dDataConferenciaFP FROM vendames WHERE idVenda = 9502");
            Assert.Equal(new object[] { 2, 50m, null }, new[] { aguardando["nSituacao"], aguardando["nDescontoAutorizado"], aguardando["dDataConferenciaFP"] });
            var credito = Linha("SELECT dDataConferencia, dsUsuarioConferiu FROM cartoesdavenda WHERE IdVenda = 9502");
            Assert.Equal(new object[] { DateTime.Today, "BRIVERIX" }, new[] { credito["dDataConferencia"], credito["dsUsuarioConferiu"] });
            var conferida = Linha("SELECT nSituacao, dDataConferenciaFP, dsUsuarioConferioFP FROM vendames WHERE idVenda = 9504");
            Assert.Equal(new object[] { 0, new DateTime(2026, 3, 5), "BRIVERIX" }, new[] { conferida["nSituacao"], conferida["dDataConferenciaFP"], conferida["dsUsuarioConferioFP"] });
            // The error text is compared exactly, including its leading "#".
            Assert.Equal("#O Fornecedor informado está inativo no cadastro de pessoas.", erro);
            // After the rollback, 9503 stays unprocessed and has no ledger entries.
            Assert.Equal(1, Linha("SELECT nSituacao FROM vendames WHERE idVenda = 9503")["nSituacao"]);
            Assert.Equal(0, Linha("SELECT COUNT(*) n FROM lancamentos WHERE idlancamentodavenda = 9503")["n"]);
        }

        [Fact]
        public void validarPagamentosVendaEmissivo_e_validarDadosVenda_recusam_a_venda_que_nao_confere()
        {
            var v = VendaEmissiva(9511);
            // Each of these sales breaks one rule. 9512 pays 500 plus 400 billed, 900 against
            // 1000. 9513 keeps 1 of 2 passengers. 9514 splits the 400 billed into an instalment of
            // 300. 9515 has no repasse due date.
            VendaEmissiva(9512);
            Banco.Executar("UPDATE cartoesdavenda SET nValorCartao = 500 WHERE IdVenda = 9512");
            VendaEmissiva(9513);
            Banco.Executar("DELETE FROM vendapax WHERE idVenda = 9513 AND idSeqPax = 2");
            VendaEmissiva(9514);
            Banco.Executar("UPDATE parcelasdavenda SET nValor = 300 WHERE idVenda = 9514");
            VendaEmissiva(9515);
            Banco.Executar("UPDATE vendames SET dVencimentoRepasse = NULL WHERE idVenda = 9515");
            // The collection handed to validarDadosVenda gives two adults; an empty one gives the
            // "no quantity of pax" error below.
            var pax = new CTX(new NameValueCollection { { "nAdt", "2" } });

            // Sale 9511 is the unchanged fixture and passes both validations without throwing.
            NaVenda(9511, venda => { venda.validarPagamentosVendaEmissivo(v.usuario, "/tmp"); venda.validarDadosVenda(pax, "emissivo"); });

            // The message shows the expected and paid totals with a comma as decimal separator.
            Assert.Equal("#A soma dos valores de pagamento não condizem com o valor total da venda: 1000,00.  Total pago: 900,00",
                Erro(9512, venda => venda.validarPagamentosVendaEmissivo(v.usuario, "/tmp")));
            // The message names the item sequence and compares the linked passengers with the
            // item's NPAX.
            Assert.Equal("#Foram vinculados [1] PAX ao item [1], porém o esperado eram [2] PAX.", Erro(9513, venda => venda.validarPagamentosVendaEmissivo(v.usuario, "/tmp")));
            Assert.StartsWith("#A soma dos valores das distribuições das parcelas do valor faturado - Repasses não condizem com o valor do campo Faturado loja. VALOR FATURADO: 400,00",
                Erro(9514, venda => venda.validarPagamentosVendaEmissivo(v.usuario, "/tmp")));
            Assert.Equal("#Informar a data de vencimento do repasse.", Erro(9515, venda => venda.validarPagamentosVendaEmissivo(v.usuario, "/tmp")));
            Assert.Equal("#Não foi informado nenhuma quantidade de pax nos dados da Venda.",
                Erro(9511, venda => venda.validarDadosVenda(new CTX(new NameValueCollection()), "emissivo")));
            // Clearing idEmissor on the loaded object is enough for validarDadosVenda to refuse
            // the sale; the change is rolled back with the transaction.
            Assert.Equal("#É necessário informar o emissor para a venda.", Erro(9511, venda => { venda.idEmissor = 0; venda.validarDadosVenda(pax, "emissivo"); }));
        }

        [Fact]
        public void refazerCalculosCamposMonetariosAntesdeProcessar_recalcula_os_itens_enquanto_o_cliente_nao_pagou()
        {
            int dolar = Dolar();
            Banco.Inserir("vendames", "idVenda", 9521, "nSistema", 0, "nSituacao", 1, "dDataEmissao", "2026-03-05");
            // Item 1 is in dollars at a supplier rate of 5, with fare 100, boarding tax 20, extra
            // profit 5 and pass-through 10, for 2 passengers, 3 nights and 2 units. Its totals
            // start at 0.
            Banco.Inserir("vendaitens", "IDVENDA", 9521, "IDSEQITENS", 1, "IDMOEDA", dolar, "NFORMALANCAMENTO", 0, "NCAMBIOFORNECEDOR", 5m,
                "NTARIFAMO", 100m, "NTAXAEMBARQUEMO", 20m, "NADICLUCROMO", 5m, "NCOMISSAONORMALREPASSEMO", 10m, "NPAX", 2, "NNOITES", 3, "NQUANTIDADE", 2);
            // Item 2 is a refund whose stored total of 7 is expected to survive recalculation.
            Banco.Inserir("vendaitens", "IDVENDA", 9521, "IDSEQITENS", 2, "IDMOEDA", dolar, "NFORMALANCAMENTO", 0, "NCAMBIOFORNECEDOR", 5m,
                "NTARIFAMO", 100m, "NTOTALITEM", 7m, "NPAX", 1, "NNOITES", 1, "NQUANTIDADE", 1, "TIPOVENDA", "REEMBOLSO");
            ZerarValores("vendaitens", "IDVENDA = 9521");
            // Sale 9522 copies only item 1's header and listed columns, so its total is the zeroed
            // 0. The receivable below, with a payment of 50, marks its client as having paid.
            Banco.Executar("INSERT INTO vendames (idVenda, nSistema, nSituacao) SELECT 9522, nSistema, nSituacao FROM vendames WHERE idVenda = 9521; " +
                "INSERT INTO vendaitens (IDVENDA, IDSEQITENS, IDMOEDA, NFORMALANCAMENTO, NCAMBIOFORNECEDOR, NTARIFAMO, NTOTALITEM, NPAX, NNOITES, NQUANTIDADE) " +
                "SELECT 9522, IDSEQITENS, IDMOEDA, NFORMALANCAMENTO, NCAMBIOFORNECEDOR, NTARIFAMO, NTOTALITEM, NPAX, NNOITES, NQUANTIDADE FROM vendaitens WHERE IDVENDA = 9521 AND IDSEQITENS = 1");
            ZerarValores("vendaitens", "IDVENDA = 9522");
            int recebida = Banco.Inserir("contas", "idvenda", 9522, "idcategoria", 1, "tpconta", 1, "vltitulo", 50m);
            Banco.Inserir("pagamentos", "idconta", recebida, "nvalor", 50m);

            // Both sales are recalculated with argument 1 and their own id, on the loaded object's
            // transaction.
            NaVenda(9521, venda => venda.refazerCalculosCamposMonetariosAntesdeProcessar(venda.trasacao, 1, 9521));
            NaVenda(9522, venda => venda.refazerCalculosCamposMonetariosAntesdeProcessar(venda.trasacao, 1, 9522));

            var item = Linha("SELECT * FROM vendaitens WHERE IDVENDA = 9521 AND IDSEQITENS = 1");
            // 3625 is 725 at the rate of 5, and 50 is the pass-through 10 at 5. The whole total
            // goes to NPAGOOUTROS, in both currencies, and nothing to NPAGODIRETO.
            Assert.Equal(new object[] { 725m, 3625m, 10m, 50m, 725m, 3625m, 0m },
                new[] { item["NTOTALITEMMO"], item["NTOTALITEM"], item["NCOMISSAOREPASSEMO"], item["NCOMISSAOREPASSE"], item["NPAGOOUTROSMO"], item["NPAGOOUTROS"], item["NPAGODIRETO"] });
            // The refund item keeps its 7.
            Assert.Equal(7m, Linha("SELECT NTOTALITEM FROM vendaitens WHERE IDVENDA = 9521 AND IDSEQITENS = 2")["NTOTALITEM"]);
            // With a client payment present, 9522's item is not recalculated and keeps 0.
            Assert.Equal(0m, Linha("SELECT NTOTALITEM FROM vendaitens WHERE IDVENDA = 9522")["NTOTALITEM"]);
        }

        [Fact]
        public void CalcularRentabilidadePorMoeda_separa_a_venda_e_o_que_falta_distribuir_em_cada_moeda()
        {
            int dolar = Dolar();
            Banco.Inserir("vendames", "idVenda", 9531, "nSistema", 0, "nSituacao", 1, "dDataEmissao", "2026-03-05");
            // The local item sells 1000 against an 800 net, with 20 of emitter commission.
            Banco.Inserir("vendaitens", "IDVENDA", 9531, "IDSEQITENS", 1, "IDMOEDA", 1, "NQUANTIDADE", 1, "NTOTALITEM", 1000m, "NTOTALITEMMO", 1000m,
                "NTOTALNET", 800m, "NTOTALNETMO", 800m, "NCOMISSAOEMISSOR", 20m, "NCOMISSAOEMISSORMO", 20m, "NCAMBIOCLIENTE", 1m);
            // The dollar item at client rate 5 sells 100 against 80 net in dollars, which is 500
            // and 400 in local money.
            Banco.Inserir("vendaitens", "IDVENDA", 9531, "IDSEQITENS", 2, "IDMOEDA", dolar, "NQUANTIDADE", 1, "NTOTALITEM", 500m, "NTOTALITEMMO", 100m,
                "NTOTALNET", 400m, "NTOTALNETMO", 80m, "NCAMBIOCLIENTE", 5m);
            // Payments cover 1000 locally and 80 dollars (400 locally), so 20 dollars remain
            // undistributed.
            Banco.Inserir("cartoesdavenda", "IdVenda", 9531, "tpConta", 1, "idMoeda", 1, "nValorCartao", 1000m, "nValorCartaoMO", 1000m);
            Banco.Inserir("cartoesdavenda", "IdVenda", 9531, "tpConta", 1, "idMoeda", dolar, "nValorCartao", 400m, "nValorCartaoMO", 80m);
            ZerarValores("vendaitens", "IDVENDA = 9531");
            // A fresh instance with no sale loaded; each calculation takes the sale id.
            var venda = new cVendasEmissivo();

            // Second arguments 0 and 1 give the two layouts asserted below.
            var porMoeda = venda.CalcularRentabilidadePorMoeda(9531, 0);
            var lite = venda.CalcularRentabilidadePorMoeda(9531, 1);
            var local = Linhas(venda.calcularRentabilidadeVenda(9531)).Single();
            var moedaItem = Linhas(venda.calcularRentabilidadeVendaPorMoeda(9531)).Single();
            var reserva = Linhas(venda.CalcularRentabilidadeVenda_Reserva(9531)).Single();

            // One row per currency in id order, with values as text using comma decimals.
            Assert.Equal(new[] { "1", dolar.ToString() }, porMoeda.Select(m => m["idmoeda"]));
            // The local currency is fully paid, while in dollars 100 sold less 80 paid leaves 20.
            Assert.Equal(new[] { "0,00", "20,00" }, porMoeda.Select(m => m["faltadistribuirMO"]));
            Assert.Equal(new[] { "1000,00", "100,00" }, porMoeda.Select(m => m["totalvendaMO"]));
            // 180 is 1000 less the 800 net less the 20 commission; 20 is 100 less 80 in dollars.
            Assert.Equal(new[] { "180,00", "20,00" }, porMoeda.Select(m => m["resultadoliquidoMO"]));
            Assert.Equal(new[] { "2", "2" }, porMoeda.Select(m => m["itens"]));
            var reais = lite.Single(m => m["idmoeda"] == "1");
            // In local money the sale is 1000 + 500 = 1500 and the distributed amount is 1000 +
            // 400 = 1400. The remaining 100 is the 20 dollars at rate 5.
            Assert.Equal(new[] { "1500,00", "1400,00", "100,00" }, new[] { reais["totalvenda"], reais["totaldistribuido"], reais["falta"] });
            var dolares = lite.Single(m => m["idmoeda"] == dolar.ToString());
            Assert.Equal(new[] { "100,00", "80,00" }, new[] { dolares["totalvendamo"], dolares["totaldistribuidomo"] });
            // Supplier totals are 800 + 400 = 1200. The result is 1500 − 1200 − 20 = 280, and 280
            // / 1500 gives 18.6667%.
            Assert.Equal(new object[] { 1500m, 1200m, 280m, 18.6667m }, new[] { local["totalvenda"], local["totalfornecedor"], local["resultadoliquido"], local["perrentabilidade"] });
            // 1100 adds each item's own-currency total, 1000 plus 100 dollars, without converting.
            Assert.Equal(1100m, moedaItem["totalvenda"]);
            Assert.Equal(new object[] { 1500m, 280m }, new[] { reserva["totalvenda"], reserva["resultadoliquido"] });
        }

        [Fact]
        public void calculaDataVencimento_segue_a_regra_do_cliente_do_fornecedor_ou_a_informada()
        {
            const int empresa = 1301;
            Banco.Inserir("unidades", "idunidade", empresa, "nmunidade", "FILIAL VENCIMENTOS");
            // The unit's client due days are 20, 10 and 25 by period, and 7 days are allowed for
            // the repasse.
            Banco.Inserir("parametroscontabeis", "IdUnidade", empresa, "nVcto1Cliente", 20, "nVcto2Cliente", 10, "nVcto3Cliente", 25, "nDiasRepasse", 7);
            int cliente = Pessoa("CLIENTE SEM DIA");
            // This supplier uses rule 8 with no days of term.
            int fornecedor = Pessoa("CIA AEREA", "ndiasPrazo", 0, "nDiaVencimento", 8);
            // Weekly due days of March 2026 for the unit, read by rule 8. The fourth, 3, falls in
            // April according to the 03/04 expectation below.
            Banco.Inserir("vencimentosiatas", "idunidade", empresa, "Ano", 2026, "Mes", 3, "VectoSemana1", 10, "VectoSemana2", 18, "VectoSemana3", 25, "VectoSemana4", 3);
            // Wraps the call with the unit fixed and the remaining numeric arguments at 0. prazo
            // is the term in days and dia the rule number.
            DateTime Vencimento(string emissao, int idFornecedor, int idCliente, int prazo = 0, int dia = 0, string entrada = "", string saida = "", string apresentacao = "") =>
                cVendasEmissivo.calculaDataVencimento(null, empresa, DateTime.Parse(emissao), idFornecedor, idCliente, entrada, saida, prazo, dia, 0, 0, 0, 0, 0, 0, 0, apresentacao);

            // A client with no rule of its own follows the unit's three periods: emissions on 05,
            // 15 and 25/03 fall due on 20/03, 10/04 and 25/04.
            Assert.Equal(new[] { "20/03/2026", "10/04/2026", "25/04/2026" },
                new[] { "05/03/2026", "15/03/2026", "25/03/2026" }.Select(d => Vencimento(d, 0, cliente).ToString("dd/MM/yyyy")));
            // Rule 8 picks the next weekly date: 20/03 gives 25/03, and 28/03 gives 03/04.
            Assert.Equal(new[] { "25/03/2026", "03/04/2026" }, new[] { "20/03/2026", "28/03/2026" }.Select(d => Vencimento(d, fornecedor, 0).ToString("dd/MM/yyyy")));
            // Rule 9 with 5 days takes 10/03 to 20/03 and 20/03 to 05/04.
            Assert.Equal(new DateTime(2026, 3, 20), Vencimento("10/03/2026", 0, 0, 5, 9));
            Assert.Equal(new DateTime(2026, 4, 5), Vencimento("20/03/2026", 0, 0, 5, 9));
            // Rule 10 takes 03/03 to 05/04. Rule 11 adds the 5 days to emission, giving 08/03.
            Assert.Equal(new DateTime(2026, 4, 5), Vencimento("03/03/2026", 0, 0, 5, 10));
            Assert.Equal(new DateTime(2026, 3, 8), Vencimento("03/03/2026", 0, 0, 5, 11));
            // Rules 12, 13 and 14 add the 2 days to the entry date 10/04, the exit date 15/04 and
            // the presentation date 01/05 respectively.
            Assert.Equal(new DateTime(2026, 4, 12), Vencimento("03/03/2026", 0, 0, 2, 12, "10/04/2026", "15/04/2026"));
            Assert.Equal(new DateTime(2026, 4, 17), Vencimento("03/03/2026", 0, 0, 2, 13, "10/04/2026", "15/04/2026"));
            Assert.Equal(new DateTime(2026, 5, 3), Vencimento("03/03/2026", 0, 0, 2, 14, apresentacao: "01/05/2026"));
            // The rule argument is DayOfWeek.Friday cast to 5; from Friday 06/03 the expected due
            // date is 14/03.
            Assert.Equal(new DateTime(2026, 3, 14), Vencimento("06/03/2026", 0, 0, 1, (int)DayOfWeek.Friday));
            // With a value of 0 the repasse falls 7 days (nDiasRepasse) after 05/03. With 300, the
            // given date 01/04 is kept.
            Assert.Equal(new DateTime(2026, 3, 12), cVendasEmissivo.calculaVencimentoRepasse(empresa, new DateTime(2026, 3, 5), new DateTime(2026, 4, 1), 0m));
            Assert.Equal(new DateTime(2026, 4, 1), cVendasEmissivo.calculaVencimentoRepasse(empresa, new DateTime(2026, 3, 5), new DateTime(2026, 4, 1), 300m));
        }

        [Fact]
        public void copiarVenda_e_copiarVendainsert_fazem_um_rascunho_de_hoje_com_itens_pax_e_pagamentos_novos()
        {
            var v = VendaEmissiva(9541);
            // The source is processed first, so the copies start from a sale in situation 0 with
            // generated accounts.
            NaVenda(9541, venda => venda.processarPagamentosVenda(v.usuario, "/tmp"));
            int copia = 0, copiaProc = 0;

            // copiarVenda and copiarVendainsert each return the new sale's id, and both copies are
            // checked alike below.
            NaVenda(9541, venda => copia = venda.copiarVenda(9541, v.usuario, venda.trasacao, 0, 0, 0, 0, 0));
            NaVenda(9541, venda => copiaProc = venda.copiarVendainsert(9541, v.usuario, venda.trasacao, 0, 0, 0, 0));

            foreach (int id in new[] { copia, copiaProc })
            {
                var nova = Linha("SELECT * FROM vendames WHERE idVenda = " + id);
                // Each copy is an unprocessed draft dated today, for the same client and the same
                // 1000 total.
                Assert.Equal(new object[] { 1, DateTime.Today, v.cliente, 1000m }, new[] { nova["nSituacao"], nova["dDataEmissao"], nova["idCliente"], nova["nTotaldaVenda"] });
                // dsIncluiu ends with the copying user's login.
                Assert.EndsWith(" emissor9541", (string)nova["dsIncluiu"]);
                var item = Linha("SELECT * FROM vendaitens WHERE IDVENDA = " + id);
                // The item gets a new id, today's emission date and supplier status 0. Both copied
                // passengers point to that new item.
                Assert.NotEqual(v.item, item["IDITEM"]);
                Assert.Equal(new object[] { 1000m, DateTime.Today, 0 }, new[] { item["NTOTALITEM"], item["DDATAEMISSAOITEM"], item["NSTATUSFORNECEDOR"] });
                Assert.All(Banco.Consultar("SELECT IDITEM FROM vendapax WHERE idVenda = " + id), p => Assert.Equal(item["IDITEM"], p["IDITEM"]));
                Assert.Equal(2, Banco.Consultar("SELECT IDITEM FROM vendapax WHERE idVenda = " + id).Count);
                Assert.Equal(600m, Linha("SELECT nValorCartao FROM cartoesdavenda WHERE IdVenda = " + id)["nValorCartao"]);
                // The test authorizes 400 and adds an instalment due in 30 days before processing
                // each copy, which then reaches situation 0.
                Banco.Executar("UPDATE vendames SET nCreditoAutorizado = 400 WHERE idVenda = " + id);
                Banco.Inserir("parcelasdavenda", "idVenda", id, "dvencimento", DateTime.Today.AddDays(30), "nValor", 400m, "nValorMoeda", 400m, "VlPago", 0m, "nDias", 30);
                NaVenda(id, venda => venda.processarPagamentosVenda(v.usuario, "/tmp"));
                Assert.Equal(0, Linha("SELECT nSituacao FROM vendames WHERE idVenda = " + id)["nSituacao"]);
            }
            // The source sale's description joins the supplier name, entry date, passenger surname
            // and passenger count.
            Assert.Equal(" - HOTEL 9541 - 10/04/2026 - SILVA - 2 PAX(S)", new cVendasEmissivo().CarregarTabelasVendas("9541").Single()["descricao"]);
        }

        [Fact]
        public void cancelarVenda_apaga_contas_e_lancamentos_desliga_a_integracao_e_recusa_venda_paga_ou_escalada()
        {
            var v = VendaEmissiva(9551);
            var paga = VendaEmissiva(9552);
            var escalada = VendaEmissiva(9553);
            // A scale id on the item makes the cancel refused, with an HTML-formatted message.
            Banco.Executar("UPDATE vendaitens SET IDESCALA = 5 WHERE IDVENDA = 9553");
            foreach (var venda in new[] { v, paga })
            {
                NaVenda(venda.idVenda, processada => processada.processarPagamentosVenda(venda.usuario, "/tmp"));
            }
            // A 100 payment on 9552's generated account counts as a client payment and blocks its
            // cancel.
            Banco.Executar("INSERT INTO pagamentos (idconta, nvalor) SELECT idconta, 100 FROM contas WHERE idvenda = 9552");
            // An integration row tied to 9551; the cancel below runs with "INTEGRACAO" and leaves
            // the row with no sale id.
            int integracao = Banco.Inserir("integracao", "idVenda", 9551, "dataemissao", "2026-03-05");

            // Situation 3 is the cancelled state asserted next.
            NaVenda(9551, venda => venda.cancelarVenda(9551, v.usuario, "INTEGRACAO", 0, 0));

            var cancelada = Linha("SELECT nSituacao, dsAlterou FROM vendames WHERE idVenda = 9551");
            Assert.Equal(3, cancelada["nSituacao"]);
            // dsAlterou ends with the user's name in capitals and a space, unlike the login
            // recorded by copies.
            Assert.EndsWith(" EMISSOR 9551", (string)cancelada["dsAlterou"]);
            // The sale's generated accounts and ledger entries are deleted.
            Assert.Equal(0, Linha("SELECT COUNT(*) n FROM contas WHERE idvenda = 9551")["n"]);
            Assert.Equal(0, Linha("SELECT COUNT(*) n FROM lancamentos WHERE idlancamentodavenda = 9551")["n"]);
            Assert.Null(Linha("SELECT idVenda FROM integracao WHERE idintegracao = " + integracao)["idVenda"]);
            Assert.Equal("#A venda possui pagamentos de Cliente", Erro(9552, venda => venda.cancelarVenda(9552, paga.usuario, "", 0, 0)));
            Assert.Equal("<b>PROIBIDO CANCELAMENTO! ITEM ESCALADO NA VENDA!</b>", Erro(9553, venda => venda.cancelarVenda(9553, escalada.usuario, "", 0, 0)));
            // Refused cancels leave 9552 processed (0) and 9553 unprocessed (1).
            Assert.Equal(new object[] { 0, 1 }, new[] { Linha("SELECT nSituacao FROM vendames WHERE idVenda = 9552")["nSituacao"], Linha("SELECT nSituacao FROM vendames WHERE idVenda = 9553")["nSituacao"] });
        }

        [Fact]
        public void getVendaMes_e_as_outras_consultas_trazem_o_cabecalho_da_venda()
        {
            var v = VendaEmissiva(9561);
            var venda = new cVendasEmissivo();

            // The header returns the emission date as dd/MM/yyyy text, the client name and the
            // unit.
            var cabecalho = Linhas(venda.getVendaMes(9561)).Single();
            // Searches by the hotel locator, "LOC" plus the id, and brings the supplier's id and
            // name.
            var porLocalizador = Linhas(venda.getVendaMesLocalizador(0, "LOC9561")).Single();

            Assert.Equal(new object[] { "05/03/2026", "CLIENTE 9561", v.empresa }, new[] { cabecalho["dDataEmissao"], cabecalho["dscliente"], cabecalho["idEmpresa"] });
            Assert.Equal(new object[] { v.fornecedor, "HOTEL 9561" }, new[] { porLocalizador["IDFORNECEDOR"], porLocalizador["DSRAZAO"] });
            // The billed amount of the sale is 400.
            Assert.Equal(400m, venda.BuscarValorFaturadoDaVenda(9561));
            Assert.Equal(9561, Linhas(venda.getAllById(9561)).Single()["idVenda"]);
            // With nSistema 1 the sale no longer comes back from getVendaMes.
            Banco.Executar("UPDATE vendames SET nSistema = 1 WHERE idVenda = 9561");
            Assert.Empty(Linhas(venda.getVendaMes(9561)));
        }

        private static void VendaComPax(int idVenda, int idEmpresa, int idCliente, string nome, string sobrenome, string emissao)
        {
            // A minimal sale with one item, holding locator "LOC" plus the id and a 100 total, and
            // one passenger, for the search tests.
            Banco.Inserir("vendames", "idVenda", idVenda, "nSistema", 0, "nSituacao", 1, "idEmpresa", idEmpresa, "idCliente", idCliente, "dDataEmissao", emissao);
            int item = Banco.Inserir("vendaitens", "IDVENDA", idVenda, "IDSEQITENS", 1, "DSLOCALIZADORHOTEL", "LOC" + idVenda, "NTOTALITEM", 100m);
            Banco.Inserir("vendapax", "idVenda", idVenda, "idSeqItens", 1, "idSeqPax", 1, "IDITEM", item, "dsNome", nome, "dsSobrenome", sobrenome);
        }

        [Fact]
        public void FiltarListagemDeVendas_acha_as_vendas_pela_pesquisa_e_listavendasbyvendedor_as_lista()
        {
            int empresa = Banco.Inserir("unidades", "nmunidade", "FILIAL LISTAGEM");
            int cliente = Pessoa("CLIENTE LISTAGEM");
            VendaComPax(9571, empresa, cliente, "MARIA", "SOUZA", "2026-05-10");
            VendaComPax(9572, empresa, Pessoa("OUTRO CLIENTE"), "JOAO", "LIMA", "2026-05-11");
            var venda = new cVendasEmissivo();
            // Fixes May 2026 and the unit, and varies the search text and the field. It returns
            // the found sale id as text, or "0" when none is found.
            string Filtrar(string texto, string tipo) => venda.FiltarListagemDeVendas(texto, "2026-05-01", "2026-05-31", 0, empresa, tipo, "", 0, "");

            // A surname search ignores case and also accepts "SURNAME / NAME". Text that is not a
            // number finds nothing by sale number.
            Assert.Equal(new[] { "9571", "9571", "9572", "9571", "9572", "0" }, new[] {
                Filtrar("souza", "nomepax"), Filtrar("SOUZA / MARIA", "nomepax"), Filtrar("LOC9572", "localizadordofornecedor"),
                Filtrar("CLIENTE LISTAGEM", "nomedocliente"), Filtrar("9572", "numvenda"), Filtrar("95x", "numvenda") });
            var lista = Linhas(venda.listavendasbyvendedor("souza", 0, 10, 0, "9571"));
            // The list shows the passenger as surname, "/ " and name.
            Assert.Equal("SOUZA/ MARIA", lista.Single()["dsnomepax"]);
            Assert.Equal(1, venda.listavendasbyvendedorcount("souza", vendas: "9571"));
        }

        [Fact]
        public void graficos_trazem_a_rentabilidade_do_ano_e_o_fluxo_da_semana()
        {
            int empresa = Banco.Inserir("unidades", "nmunidade", "FILIAL GRAFICOS");
            // Makes sure currency 1 exists; its name REAL is the subgroup of the monthly chart.
            Dolar();
            // A processed sale with emission and ledger date in February 2031, sold for 1000
            // against a 700 net.
            Banco.Inserir("vendames", "idVenda", 9581, "nSistema", 0, "nSituacao", 0, "idEmpresa", empresa, "dDataEmissao", "2031-02-10", "dDataContabil", "2031-02-10");
            Banco.Inserir("vendaitens", "IDVENDA", 9581, "IDSEQITENS", 1, "IDMOEDA", 1, "NQUANTIDADE", 2, "NTOTALITEM", 1000m, "NTOTALNET", 700m, "NCOMISSAOEMISSOR", 10m);
            ZerarValores("vendaitens", "IDVENDA = 9581");
            // A receivable of 300 due 12/02 and a payable of 100 due 14/02 for the same unit.
            Banco.Inserir("contas", "idempresa", empresa, "tpconta", 1, "vltitulo", 300m, "dtvencimento", "2031-02-12");
            Banco.Inserir("contas", "idempresa", empresa, "tpconta", 2, "vltitulo", 100m, "dtvencimento", "2031-02-14");
            var venda = new cVendasEmissivo();

            var porMes = Linhas(venda.graficoVendasRentabilidade("2031", "0", empresa.ToString())).Single();
            var liquida = Linhas(venda.graficoRentabilidadeLiquida("2031", empresa.ToString())).Single();
            var semana = Linhas(venda.graficoFluxoSemana("2031-02-01", "2031-02-28", empresa.ToString())).Single();

            // Grouped by year-month and currency name.
            Assert.Equal(new object[] { "2031-02", "REAL", 1000m, 280m }, new[] { porMes["grupo"], porMes["subgrupo"], porMes["totalvenda"], porMes["resultadoliquido"] });
            // February is month 2, and 280 over 1000 sold is the 28% of rentability.
            Assert.Equal(new object[] { 2, 1000m, 280m, 28m }, new[] { liquida["mes"], liquida["totalvenda"], liquida["resultadoliquido"], liquida["perrentabilidade"] });
            // Both due dates fall in the week labeled 09/02/2031, and the balance is 300 − 100 =
            // 200.
            Assert.Equal(new object[] { "09/02/2031", 300m, 100m, 200m }, new[] { semana["dsSemana"], semana["vlReceber"], semana["vlPagar"], semana["vlSaldo"] });
        }

        [Fact]
        public void listas_de_controle_trazem_a_venda_processada_sem_lancamentos_nem_conferencia()
        {
            int operadora = Pessoa("OPERADORA CONTROLE");
            // A processed sale (situation 0) with no ledger entries.
            Banco.Inserir("vendames", "idVenda", 9591, "nSistema", 0, "nSituacao", 0, "dDataEmissao", "2026-06-15");
            // A card payment with an operator, then an entry with no operator.
            int cartao = Banco.Inserir("cartoesdavenda", "IdVenda", 9591, "IdOperadora", operadora, "nValorCartao", 300m, "tpConta", 1);
            int entrada = Banco.Inserir("cartoesdavenda", "IdVenda", 9591, "nValorCartao", 200m, "tpConta", 1);
            // The entry's open receivable (naberfech 0) due 20/06 puts it among the entries not
            // yet settled.
            Banco.Inserir("contas", "idvenda", 9591, "idCartoesDaVenda", entrada, "naberfech", 0, "vltitulo", 200m, "dtvencimento", "2026-06-20");
            var venda = new cVendasEmissivo();

            Assert.Contains(Linhas(venda.executaProcedure0()), r => (int)r["idVenda"] == 9591);
            Assert.Contains(Linhas(venda.executaProcedure1()), r => (int)r["idVenda"] == 9591);
            // Only the payment with an operator comes back for June, identified as IdLancamento by
            // its cartoesdavenda id.
            Assert.Equal(new[] { cartao }, Linhas(venda.executaProcedure2(null, new DateTime(2026, 6, 1), new DateTime(2026, 6, 30), null)).Select(r => (int)r["IdLancamento"]));
            // The unsettled entry is also identified by its cartoesdavenda id.
            Assert.Contains(Linhas(venda.vendas_entradas_naobaixadas()), r => (int)r["IdLancamento"] == entrada);
        }

        [Fact]
        public void registraIntegracao_liga_a_venda_as_integracoes_do_localizador_sem_venda_ativa()
        {
            Banco.Inserir("vendames", "idVenda", 9601, "nSistema", 0, "nSituacao", 1, "dDataEmissao", "2026-07-01");
            Banco.Inserir("vendames", "idVenda", 9602, "nSistema", 0, "nSituacao", 1, "dDataEmissao", "2026-07-01");
            // 9602 is an active sale and 9603 a cancelled one (situation 3).
            Banco.Inserir("vendames", "idVenda", 9603, "nSistema", 0, "nSituacao", 3, "dDataEmissao", "2026-07-01");
            // Each integration carries a segment with locator ABC123. DSIGNORAR "S" marks the one
            // to ignore.
            int Integracao(object idVenda, string ignorar)
            {
                int id = Banco.Inserir("integracao", "dataemissao", "2026-07-01", "idVenda", idVenda, "DSIGNORAR", ignorar);
                Banco.Inserir("integracao_trechos", "idintegracao", id, "loc", "ABC123");
                return id;
            }
            // The four cases are: free, ignored, linked to an active sale, and linked to a
            // cancelled sale.
            int[] ids = { Integracao(null, "N"), Integracao(null, "S"), Integracao(9602, null), Integracao(9603, null) };

            // Links integrations of locator ABC123 to the loaded sale 9601.
            NaVenda(9601, venda => venda.registraIntegracao("ABC123", "FRT", "2026-07-01"));

            // The free one and the one on cancelled 9603 move to 9601. The ignored one stays
            // without a sale, and 9602 keeps its own.
            Assert.Equal(new object[] { 9601, null, 9602, 9601 }, ids.Select(id => Linha("SELECT idVenda FROM integracao WHERE idintegracao = " + id)["idVenda"]));
        }

        [Fact]
        public void listaVoucherItens_trazem_os_vouchers_da_venda_emissiva_e_da_receptiva()
        {
            int servico = Banco.Inserir("servicos", "dsNome", "CITY TOUR");
            int empresa = Banco.Inserir("unidades", "nmunidade", "FILIAL VOUCHER", "dsRazao", "TURISMO LTDA");
            int tarifa = Banco.Inserir("tarifaservicospacotes", "dsDescricao", "PASSEIO 4H");
            Banco.Inserir("vendames", "idVenda", 9611, "nSistema", 0, "nSituacao", 1);
            // In the outbound voucher the voucher number is the item id, and the voucher text
            // comes from DescritivoVoucher.
            int emissivo = Banco.Inserir("vendaitens", "IDVENDA", 9611, "IDSEQITENS", 1, "IDSERVICO", servico, "DescritivoVoucher", "LEVAR DOCUMENTO");
            Banco.Inserir("vendapax", "idVenda", 9611, "idSeqItens", 1, "idSeqPax", 1, "IDITEM", emissivo, "dsNome", "ANA", "dsSobrenome", "COSTA");
            // nSistema 1 marks the receptive sale, whose voucher reads the unit and package tariff
            // of its item.
            Banco.Inserir("vendames", "idVenda", 9612, "nSistema", 1, "nSituacao", 1);
            int receptivo = Banco.Inserir("vendaitens", "IDVENDA", 9612, "IDSEQITENS", 1, "IDSERVICO", servico, "IDUNIDADE", empresa, "idPacoteItem", tarifa);
            // The receptive principal passenger comes from paxreceptivo instead of vendapax.
            Banco.Inserir("paxreceptivo", "idVenda", 9612, "nmPax", "CARLOS PRADO", "flPrincipal", "SIM");
            var venda = new cVendasEmissivo();

            var voucher = Linhas(venda.listaVoucherItensEmissivo(9611)).Single();
            var voucherReceptivo = Linhas(venda.listaVoucherItens(9612)).Single();

            Assert.Equal(new object[] { emissivo, "CITY TOUR", "ANA/COSTA", "LEVAR DOCUMENTO" }, new[] { voucher["Voucher"], voucher["Servico"], voucher["HospedePrincipal"], voucher["DescritivoVoucher"] });
            // The receptive voucher number comes back as text, and the service name is joined with
            // the tariff description.
            Assert.Equal(new object[] { receptivo.ToString(), "CITY TOUR - PASSEIO 4H", "CARLOS PRADO", "TURISMO LTDA" },
                new[] { voucherReceptivo["Voucher"], voucherReceptivo["Servico"], voucherReceptivo["HospedePrincipal"], voucherReceptivo["NomedaEmpresa"] });
        }

        [Fact]
        public void eventos_trazem_room_list_e_transfers_e_validaDataEvento_recusa_datas_fora_do_evento()
        {
            // An event running from 01/08 to 10/08, used for the room list, transfers and date
            // checks.
            int evento = Banco.Inserir("pacotes", "DsNome", "CONGRESSO", "dtinicio", "2026-08-01", "dtfim", "2026-08-10");
            int hotel = Pessoa("HOTEL DO EVENTO");
            int hospedagem = Banco.Inserir("servicos", "dsNome", "HOSPEDAGEM", "dsCateg", "H");
            int transfer = Banco.Inserir("servicos", "dsNome", "TRANSFER IN", "dsCateg", "TI");
            Banco.Inserir("vendames", "idVenda", 9621, "nSistema", 0, "nSituacao", 1, "IdPacote", evento);
            // The hotel item runs 02/08 to 05/08 and gets two passengers below.
            Banco.Inserir("vendaitens", "IDVENDA", 9621, "IDSEQITENS", 1, "IDSERVICO", hospedagem, "IDFORNECEDOR", hotel, "DDATAIN", "2026-08-02", "DDATAOUT", "2026-08-05");
            // The transfer item points to the same hotel through IDHOTELITEM and carries the
            // flight.
            Banco.Inserir("vendaitens", "IDVENDA", 9621, "IDSEQITENS", 2, "IDSERVICO", transfer, "IDHOTELITEM", hotel, "DATAAPRESENTACAO", "2026-08-02", "DSVOOIN", "G3 1010");
            int[] pax = { Banco.Inserir("vendapax", "idVenda", 9621, "idSeqItens", 1, "idSeqPax", 1, "dsNome", "ANA"),
                Banco.Inserir("vendapax", "idVenda", 9621, "idSeqItens", 1, "idSeqPax", 2, "dsNome", "BIA"),
                Banco.Inserir("vendapax", "idVenda", 9621, "idSeqItens", 2, "idSeqPax", 1, "dsNome", "ANA") };
            var venda = new cVendasEmissivo();

            // With last argument 0 the room list returns the two hotel passengers in insertion
            // order; with 1 it returns none.
            Assert.Equal(pax.Take(2), Ids(venda.carregarRoomList(9621, 0, 0), "idVendaPax"));
            Assert.Empty(Linhas(venda.carregarRoomList(9621, 0, 1)));
            // The marked-passenger room list takes passenger ids as text and brings the hotel's
            // name.
            Assert.Equal(new[] { "HOTEL DO EVENTO" }, Linhas(venda.carregarroom_List_Eventos_marcados(pax[1].ToString())).Select(r => r["hotel"]));
            // The event's transfer list brings the transfer passenger and flight.
            Assert.Equal(new object[] { pax[2], "G3 1010" }, new[] { Linhas(venda.carregarTransferEvento(evento)).Single()["idVendaPax"], Linhas(venda.carregarTransferEvento(evento)).Single()["DSVOOIN"] });
            // Dates inside the event pass without throwing.
            venda.validaDataEvento(new DateTime(2026, 8, 2), new DateTime(2026, 8, 5), evento);
            // Builds the entry date from day and month and the exit date in August, returning the
            // thrown message.
            string Recusa(int diaIn, int mesIn, int diaOut) => Assert.ThrowsAny<Exception>(() => venda.validaDataEvento(new DateTime(2026, mesIn, diaIn), new DateTime(2026, 8, diaOut), evento)).Message;
            // The messages are compared as thrown, spelling included.
            Assert.Equal("#Data Out é anterior a Data In", Recusa(5, 8, 2));
            Assert.Equal("#Data In não pode ser igula a Data Out", Recusa(5, 8, 5));
            Assert.StartsWith("#Data In deve estar entre: 01/08/2026", Recusa(30, 7, 5));
            Assert.StartsWith("#Data Out deve estar entre: 01/08/2026", Recusa(2, 8, 11));
        }

        [Fact]
        public void UpdateLoteNfe_grava_o_lote_no_item_ou_no_passageiro()
        {
            // A processed sale with one item and one passenger that receive the invoice lot below.
            Banco.Inserir("vendames", "idVenda", 9631, "nSistema", 0, "nSituacao", 0);
            int item = Banco.Inserir("vendaitens", "IDVENDA", 9631, "IDSEQITENS", 1);
            int pax = Banco.Inserir("vendapax", "idVenda", 9631, "idSeqItens", 1, "idSeqPax", 1, "IDITEM", item);
            var venda = new cVendasEmissivo();

            // Type "1" writes the lot to the item found by IDITEM, and "2" to the passenger found
            // by idVendaPax.
            venda.UpdateLoteNfe("NF-10", "1", item.ToString());
            venda.UpdateLoteNfe("NF-11", "2", pax.ToString());
            // fechaTransacao, the call NaVenda uses to commit, runs on the instance before the
            // rows are read back.
            venda.fechaTransacao();

            Assert.Equal("NF-10", Linha("SELECT LoteNfe FROM vendaitens WHERE IDITEM = " + item)["LoteNfe"]);
            Assert.Equal("NF-11", Linha("SELECT LoteNfe FROM vendapax WHERE idVendaPax = " + pax)["LoteNfe"]);
        }

        [Fact]
        public void processarPagamentosVenda_processa_a_venda_receptiva_com_provisao_e_comissao_do_tarifario()
        {
            int empresa = Unidade("FILIAL RECEPTIVO");
            // The unit gets a receptive provision of 2%.
            Banco.Executar("UPDATE parametroscontabeis SET nTaxaProvisaoRecep = 2 WHERE IdUnidade = " + empresa);
            // A global parameter of 1 is added only when absent.
            Banco.Executar("IF NOT EXISTS (SELECT 1 FROM parametro WHERE nmparametro = 'nTaxaProvisaoRecepTodas') INSERT INTO parametro (nmparametro, vlparametro) VALUES ('nTaxaProvisaoRecepTodas', '1')");
            int cliente = Pessoa("AGENCIA RECEPTIVO");
            // The supplier has 3 days of term and rule 14, which counts from the presentation
            // date.
            int fornecedor = Pessoa("GUIA RECEPTIVO", "ndiasPrazo", 3, "nDiaVencimento", 14);
            int vendedor = Pessoa("VENDEDOR RECEPTIVO", "IDUNIDADE", empresa);
            int usuario = Banco.Inserir("usuarios", "idpessoa", vendedor, "mnusuario", "vendedor", "nmusuario", "Vendedor");
            // The seller earns 5% in commission category 3, the category set on the item.
            Banco.Inserir("peremissordife", "idEmissor", vendedor, "idCategoriaComissao", 3, "nPercentual", 5m);
            int receita = Banco.Inserir("contascontabeis", "nmcontacontabil", "RECEITA PASSEIOS", "dscodcontabil", "3.1.2");
            int servico = Banco.Inserir("servicos", "dsNome", "CITY TOUR", "dsCateg", "P", "ncontacon", receita);
            int caixa = Banco.Inserir("contascontabeis", "nmcontacontabil", "CAIXA RECEPTIVO", "dscodcontabil", "1.1.2");
            Categorias(caixa);
            // Category USUVI is created with the cash account only when missing.
            Banco.Executar("IF NOT EXISTS (SELECT 1 FROM tipocategoria WHERE siglatpcategoria = 'USUVI') INSERT INTO tipocategoria (siglatpcategoria, idcontacontabil) VALUES ('USUVI', " + caixa + ")");
            // A receptive sale (nSistema 1) with no billed part.
            Banco.Inserir("vendames", "idVenda", 9641, "nSistema", 1, "nSituacao", 1, "idCliente", cliente, "idEmpresa", empresa,
                "dDataEmissao", "2026-03-02", "dVencimentoRepasse", "2026-03-20", "idMoeda", 1);
            // The item totals 300 against a 200 net and is presented on 10/03.
            Banco.Inserir("vendaitens", "IDVENDA", 9641, "IDSEQITENS", 1, "IDFORNECEDOR", fornecedor, "IDSERVICO", servico, "IDMOEDA", 1,
                "IDUNIDADE", empresa, "idEmissorItem", vendedor, "IDCATEGORIACOMISSAO", 3, "NQUANTIDADE", 1, "NPAX", 2, "NADT", 2, "NCHD", 0, "NCOLO", 0,
                "NMIDADE", 0, "FREE", 0, "RED", 0, "NNOITES", 1,
                "NTOTALITEM", 300m, "NTOTALITEMMO", 300m, "NTOTALNET", 200m, "NTOTALNETMO", 200m, "NTARIFANETADTBASE", 100m, "NCOMISSAOEMPRESA", 100m,
                "NCAMBIOFORNECEDOR", 1m, "NCAMBIOCLIENTE", 1m, "NIMPORTADORVENDA", "AF123", "DDATARESERVA", "2026-03-01",
                "DATAAPRESENTACAO", "2026-03-10", "DDATAEMISSAOITEM", "2026-03-02");
            // A single entry of 300 covers the whole total.
            Banco.Inserir("cartoesdavenda", "IdVenda", 9641, "tpConta", 1, "nValorCartao", 300m, "nNumParcelas", 1, "idcontacontabil", caixa,
                "idMoeda", 1, "nCambio", 1m, "dDataEmissao", "2026-03-02", "dsnome", "ENTRADA");
            ZerarValores("vendames", "idVenda = 9641");
            ZerarValores("vendaitens", "IDVENDA = 9641");
            ZerarValores("cartoesdavenda", "IdVenda = 9641");

            NaVenda(9641, venda => venda.processarPagamentosVenda(usuario, "/tmp"));

            Assert.Equal(0, Linha("SELECT nSituacao FROM vendames WHERE idVenda = 9641")["nSituacao"]);
            var item = Linha("SELECT * FROM vendaitens WHERE IDVENDA = 9641");
            // 9 is 3% of 300, 15 is 5% of 300, the markup 50 is (300 − 200) / 200 as a percentage,
            // and 10/03 plus 3 days gives 13/03.
            Assert.Equal(new object[] { 9m, 5m, 15m, 50m, new DateTime(2026, 3, 13) },
                new[] { item["NTAXAPROVISAO"], item["NPEREMISSOR"], item["NCOMISSAOEMISSOR"], item["NMARKUP"], item["DVENCIMENTOFORNECEDOR"] });
        }
    }
}
