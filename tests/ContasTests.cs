/*
 * Checks that cContas generates, closes, invoices and reports accounts as the tests expect,
 * against one database shared by all tests. Each test seeds rows through Banco and the helpers
 * below, then calls cContas, sometimes on the transaction of a sale loaded with CarregarVenda. It
 * commits or rolls back that transaction and reads the rows back to compare ids, amounts, order
 * and due dates. Categories, ledger accounts and unit parameters are shared rows that tests
 * overwrite, so tests that generate accounts call Categorias first. Program settings are scoped
 * with Parametro, and each test keeps to its own sale ids.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Seguranca;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Nothing is deleted after a test except Parametro's settings. Each test therefore selects by
    /// its own sale ids, mostly 70001 to 70270, rather than counting whole tables.
    /// </summary>
    public class ContasTests
    {
        /// <summary>
        /// The unit stamped by default on sales, items and accounts, and the unit whose
        /// parametroscontabeis row Categorias creates. Rows meant for another unit use 702, 703,
        /// 704 or 709 instead.
        /// </summary>
        private const int Unidade = 701;
        /// <summary>
        /// User id passed to the generator and guard calls that take one.
        /// </summary>
        private const int Usuario = 1;

        /// <summary>
        /// The account categories the generators look up, each with a ledger account of its own:
        /// 1 client (CLI), 5 prepayment, 6 agency commission, 8 supplier, 11 promoter, and by sigla
        /// the card operator (CC, account 7012) and the internal seller (USUVI, account 7013, title
        /// type 16). Other tests point the same rows elsewhere, so each test sets them again.
        /// </summary>
        private static void Categorias()
        {
            foreach (var c in new[] { (1, "CLI", 0), (5, "PRE", 0), (6, "AGE", 0), (8, "FOR", 0), (11, "PRO", 0), (12, "CC", 0), (13, "USUVI", 16) })
            {
                // Ids up to 11 are matched by idtpcategoria, so Banco.Categoria(int, …) also fills
                // any gap below the id with empty rows. For 12 and 13 the id only sets the ledger
                // account number (7012, 7013), and the rows are matched by sigla.
                if (c.Item1 <= 11)
                {
                    // Example: (5, "PRE", 0) makes row 5 exist with sigla PRE and points it at
                    // ledger account 7005.
                    Banco.Categoria(c.Item1, 7000 + c.Item1, c.Item2);
                }
                else
                {
                    // Example: (13, "USUVI", 13 → 16) points every USUVI row at account 7013 and
                    // title type 16. CC rows get account 7012 and title type 0.
                    Banco.Categoria(c.Item2, 7000 + c.Item1, c.Item3);
                }
                // Inserts the ledger account with an explicit id under IDENTITY_INSERT, and only
                // when it is missing, so reruns keep one row per id. For id 8 this gives 7008,
                // code '7.8', name 'CONTA FOR'. Later assertions rely on such codes, e.g. '7.1'
                // for 7001.
                Banco.Executar($"IF NOT EXISTS (SELECT 1 FROM contascontabeis WHERE idcontacontabil = {7000 + c.Item1}) BEGIN SET IDENTITY_INSERT contascontabeis ON; " +
                    $"INSERT INTO contascontabeis (idcontacontabil, dscodcontabil, nmcontacontabil) VALUES ({7000 + c.Item1}, '7.{c.Item1}', 'CONTA {c.Item2}'); SET IDENTITY_INSERT contascontabeis OFF END");
            }
            // Creates the unit's parameters only when absent, so a row left by an earlier test
            // keeps its values. That is why the bonus tests set nForBonus themselves. Card fees go
            // to 7012 and clients to 7001, the two idpartida values the card test expects.
            Banco.Executar($"IF NOT EXISTS (SELECT 1 FROM parametroscontabeis WHERE IdUnidade = {Unidade}) INSERT INTO parametroscontabeis (IdUnidade, nForBonus, nForIRRF, nTaxasCC, nCliente, dsGerarContasPagoDinheiro) VALUES ({Unidade}, 0, 0, 7012, 7001, 1)");
        }

        /// <summary>
        /// Stores the category sigla (CLI, FOR, PRO, CC, USUVI, …) in idCategoria and returns the
        /// new person's key, which tests compare with idcreddev.
        /// </summary>
        private static int Pessoa(string nome, string categoria = "CLI") => Banco.Inserir("pessoas", "dsRazao", nome, "idCategoria", categoria);

        /// <summary>An emissive sale of the unit issued on 2037-05-04 in reais.</summary>
        private static void Venda(int idVenda, int cliente, params object[] colunasEValores)
        {
            // ComPadroes lays the caller's pairs over these defaults without regard to case. A
            // test passing "nSistema", 1 or "idEmpresa", 702 therefore replaces the default
            // instead of adding a second column. Credit, repasse and billing difference start at
            // 0, so only the amounts a test names take part.
            Banco.Inserir("vendames", Banco.ComPadroes(colunasEValores, "idVenda", idVenda, "idCliente", cliente, "idEmpresa", Unidade, "nSistema", 0, "nSituacao", 0,
                "dDataEmissao", new DateTime(2037, 5, 4), "dVencimentoUnico", new DateTime(2037, 5, 4), "idMoeda", 1, "idbanco", 1, "nNotaFiscal", idVenda,
                "nPagoCreditoLoja", 0m, "nValorRepasse", 0m, "DifFaturamento", 0m));
        }

        /// <summary>An item with every amount the generators read at 0, then the columns given.</summary>
        private static int Item(int idVenda, int seq, params object[] colunasEValores)
        {
            // Defaults describe one adult at exchange rate 1 on both sides, in a NORMAL item not
            // yet processed (PROCESSADA 0). This is what lets the receptive test see PROCESSADA
            // turn to 1.
            var padroes = new List<object> { "IDVENDA", idVenda, "IDSEQITENS", seq, "IDUNIDADE", Unidade, "IDMOEDA", 1, "IDMOEDACOB", 1, "NQUANTIDADE", 1, "NADT", 1, "NCHD", 0, "NCOLO", 0,
                "NPAX", 1, "NCAMBIOCLIENTE", 1m, "NCAMBIOFORNECEDOR", 1m, "TIPOVENDA", "NORMAL", "PROCESSADA", 0,
                "DDATAEMISSAOITEM", new DateTime(2037, 5, 4), "DDATARESERVA", new DateTime(2037, 5, 4), "DDATAIN", new DateTime(2037, 6, 10), "DDATAOUT", new DateTime(2037, 6, 15) };
            // Each amount in the issue currency is set to 0m so that no column is left NULL. A
            // test then sets only the ones it checks, e.g. NADICBONUS 30.
            foreach (string c in new[] { "NADICBONUS", "NVALORIRRF", "NCOMISSAOPROMOTOR", "NCOMISSAOREPASSE", "NTOTALREPASSE", "NTOTALNET", "NTOTALITEM", "NPAGODIRETO", "NPAGOCCCREDITO",
                "NCOMISSAOEMISSOR", "NCOMISSAOCOMERCIAL", "NTOTALNETCOB", "NVALORPREPAGTOCOB", "NCOMISSAOEMPRESA", "VLGUIA", "VLESTACIONAMENTO", "VLPARADA", "VLRESGATE" })
            {
                padroes.AddRange(new object[] { c, 0m });
            }
            // The same amounts with the MO suffix are zeroed separately. Setting NADICBONUS
            // therefore leaves NADICBONUSMO at 0.
            foreach (string c in new[] { "NADICBONUSMO", "NVALORIRRFMO", "NCOMISSAOPROMOTORMO", "NCOMISSAOREPASSEMO", "NTOTALNETMO", "NTOTALITEMMO", "NPAGODIRETOMO", "NPAGOCCCREDITOMO",
                "NCOMISSAOEMISSORMO", "NCOMISSAOCOMERCIALMO" })
            {
                padroes.AddRange(new object[] { c, 0m });
            }
            // Returns IDITEM, which tests use to update the item later (e.g. NADICBONUS to 70) or
            // to link reimbursements, ledger entries and escala rows.
            return Banco.Inserir("vendaitens", Banco.ComPadroes(colunasEValores, padroes.ToArray()));
        }

        /// <summary>
        /// The positional assertions depend on this order, nrparcelas then idconta. In the
        /// instalment test, instalments 1 and 2 come before the bonus (3) and the promoter
        /// commission (30).
        /// </summary>
        private static List<Dictionary<string, object>> Contas(int idVenda) =>
            Banco.Consultar("SELECT * FROM contas WHERE idvenda = " + idVenda + " ORDER BY nrparcelas, idconta");

        /// <summary>
        /// Loads the sale row matching idvenda into a cVendasEmissivo. The object carries its own
        /// transaction (trasacao), which the caller ends with fechaTransacao or cancelaTransacao.
        /// </summary>
        private static cVendasEmissivo CarregarVenda(int idVenda)
        {
            var venda = new cVendasEmissivo();
            venda.addWhere("idvenda", idVenda);
            venda.CarregarObj();
            return venda;
        }

        /// <summary>Generates the sale's accounts as the sale's processing does, on the sale's transaction, and commits.</summary>
        private static void GerarContas(int idVenda, bool receptivo = false, int idseqitens = 0)
        {
            var venda = CarregarVenda(idVenda);
            // cContas is built on the sale's transaction, so the accounts it writes commit or roll
            // back together with the sale's updates. The receptive test passes idseqitens 1 and
            // gets accounts for item 1 only.
            new cContas(venda.trasacao).gerarContasVenda(venda, Usuario, receptivo, idseqitens);
            // The commit is what lets Contas, which reads through a new Banco, see the generated
            // rows.
            venda.fechaTransacao();
        }

        /// <summary>
        /// Same amount in both currencies, in currency 1. Tests use it to make an account count as
        /// paid before a guard or a regeneration runs.
        /// </summary>
        private static int Pagar(int idconta, decimal valor) =>
            Banco.Inserir("pagamentos", "idconta", idconta, "nvalor", valor, "nvalormo", valor, "ddata", new DateTime(2037, 5, 20), "idmoeda", 1);

        /// <summary>Sets a program setting for the length of a test (the database is shared by all tests).</summary>
        internal sealed class Parametro : IDisposable
        {
            /// <summary>
            /// Kept so that Dispose deletes the same setting.
            /// </summary>
            private readonly string nome;

            public Parametro(string nome, string valor)
            {
                this.nome = nome;
                // Deleting first leaves exactly one row for the name, even if an earlier run
                // stopped before Dispose.
                Banco.Executar($"DELETE FROM parametro WHERE nmparametro = '{nome}'");
                Banco.Inserir("parametro", "nmparametro", nome, "vlparametro", valor);
            }

            /// <summary>
            /// Deletes rather than restores, so any value the setting had before the test is gone
            /// afterwards.
            /// </summary>
            public void Dispose() => Banco.Executar($"DELETE FROM parametro WHERE nmparametro = '{nome}'");
        }

        /// <summary>
        /// A plain account: receivable (tpconta 1), open (naberfech 0), 100 in both currencies for
        /// title and invoice. Its idtitulo equals the sale id, so getTituloByIDTitulo("70120")
        /// finds the accounts of sale 70120.
        /// </summary>
        private static int Conta(int idVenda, params object[] colunasEValores) =>
            Banco.Inserir("contas", Banco.ComPadroes(colunasEValores, "idvenda", idVenda, "idtitulo", idVenda, "tpconta", 1, "naberfech", 0, "idmoeda", 1, "idunidade", Unidade, "idempresa", Unidade,
                "vltitulo", 100m, "vltitulomo", 100m, "vlfatura", 100m, "vlfaturamo", 100m, "dtemissao", new DateTime(2037, 5, 4), "dtvencimento", new DateTime(2037, 6, 4)));

        /// <summary>
        /// Single() fails the test if the id is gone, and the row comes back keyed by column name.
        /// </summary>
        private static Dictionary<string, object> LinhaConta(int idconta) => Banco.Consultar("SELECT * FROM contas WHERE idconta = " + idconta).Single();

        [Fact]
        public void gerarContasVenda_parcelada_gera_uma_conta_a_receber_por_parcela_o_bonus_e_a_comissao_do_promotor()
        {
            Categorias();
            int cliente = Pessoa("AGENCIA PARCELADA");
            int promotor = Pessoa("PROMOTOR", "PRO");
            int bonus = Pessoa("FORNECEDOR DE BONUS", "FOR");
            // The bonus payable is owed to the person named in nForBonus, so this supplier is the
            // expected idcreddev.
            Banco.Executar($"UPDATE parametroscontabeis SET nForBonus = {bonus} WHERE IdUnidade = {Unidade}");
            // The credit of 1000 matches the two instalments below, 400 + 600.
            Venda(70101, cliente, "nPagoCreditoLoja", 1000m, "idPromotor", promotor, "dsSolicitante", "MARIA");
            // Bonus is summed over the items, 30 + 20 = 50. The expected promoter commission of 20
            // matches 10 on an item of quantity 2.
            Item(70101, 1, "NADICBONUS", 30m, "NCOMISSAOPROMOTOR", 10m, "NQUANTIDADE", 2);
            Item(70101, 2, "NADICBONUS", 20m);
            Banco.Inserir("parcelasdavenda", "idVenda", 70101, "dvencimento", new DateTime(2037, 6, 4), "nValor", 400m, "nValorMoeda", 400m, "VlPago", 0m);
            Banco.Inserir("parcelasdavenda", "idVenda", 70101, "dvencimento", new DateTime(2037, 7, 4), "nValor", 600m, "nValorMoeda", 600m, "VlPago", 0m);

            GerarContas(70101);

            var contas = Contas(70101);
            // One receivable per parcelasdavenda row, then the payables: the bonus numbered 3 and
            // the promoter commission numbered 30.
            Assert.Equal(new object[] { "RECEBERFATURADO", "RECEBERFATURADO", "FATPAGARBONUS", "FATPAGARPROMOTOR" }, contas.Select(c => c["dsoperacao"]));
            Assert.Equal(new object[] { 1, 2, 3, 30 }, contas.Select(c => c["nrparcelas"]));
            Assert.Equal(new object[] { 400m, 600m, 50m, 20m }, contas.Select(c => c["vltitulo"]));
            Assert.Equal(new object[] { cliente, cliente, bonus, promotor }, contas.Select(c => c["idcreddev"]));
            // In these tests tpconta 1 marks receivables and 2 payables.
            Assert.Equal(new object[] { 1, 1, 2, 2 }, contas.Select(c => c["tpconta"]));
            // Each instalment keeps its own due date, and vlfatura of the first holds its own 400
            // rather than the 1000 total.
            Assert.Equal(new DateTime(2037, 7, 4), contas[1]["dtvencimento"]);
            Assert.Equal(400m, contas[0]["vlfatura"]);
        }

        [Fact]
        public void fecharContaPorIdContas_abrirContaPorIdContas_e_removerContasPorIdContas_montam_o_sql_que_o_chamador_executa()
        {
            // Three accounts of the same sale, each created open.
            int a = Conta(70001), b = Conta(70001), c = Conta(70001);

            // These static methods only build SQL, and nothing changes until Banco.Executar runs
            // it. Closing a and b with "IN" leaves c open.
            Banco.Executar(cContas.fecharContaPorIdContas(a + "," + b, "IN"));
            Assert.Equal(new object[] { 1, 1, 0 }, new[] { a, b, c }.Select(id => LinhaConta(id)["naberfech"]));
            Banco.Executar(cContas.abrirContaPorIdContas(b.ToString()));
            Assert.Equal(0, LinhaConta(b)["naberfech"]);
            // After removal only a and b remain for the sale, in idconta order.
            Banco.Executar(cContas.removerContasPorIdContas(c));
            Assert.Equal(new[] { a, b }, Contas(70001).Select(l => (int)l["idconta"]));
        }

        [Fact]
        public void atualizaCaixaPorFatura_fecha_as_contas_da_fatura_so_com_contas_por_item()
        {
            // The invoice account's idtitulo, 970002, is the number that the item accounts carry
            // in nrfatura.
            int fatura = Conta(70002, "idtitulo", 970002);
            int item1 = Conta(70003, "nrfatura", 970002), item2 = Conta(70004, "nrfatura", 970002), fora = Conta(70005, "nrfatura", 970009);
            var parametros = new cParametros();

            // Without the gerarcontasitensreceptivo setting the method returns an empty string, so
            // the caller has nothing to run.
            Assert.Equal("", new cContas().atualizaCaixaPorFatura(parametros, "", 1, 0, fatura.ToString()));
            using (new Parametro("gerarcontasitensreceptivo", "1"))
            {
                // With the setting at 1 it returns SQL that the caller runs. The setting is
                // deleted when the using block ends.
                Banco.Executar(new cContas().atualizaCaixaPorFatura(parametros, "", 1, 0, fatura.ToString()));
            }

            // Both accounts on invoice 970002 are closed, and the one on 970009 stays open.
            Assert.Equal(new object[] { 1, 1, 0 }, new[] { item1, item2, fora }.Select(id => LinhaConta(id)["naberfech"]));
        }

        [Fact]
        public void gerarContasVenda_recusa_parcelas_que_nao_somam_o_credito_da_venda()
        {
            Categorias();
            int cliente = Pessoa("AGENCIA DIVERGENTE");
            // Besides the 1000 credit, only nValorRepasse 100 is set. The single instalment below
            // is exactly 1000.
            Venda(70102, cliente, "nPagoCreditoLoja", 1000m, "nValorRepasse", 100m);
            Item(70102, 1);
            Banco.Inserir("parcelasdavenda", "idVenda", 70102, "dvencimento", new DateTime(2037, 6, 4), "nValor", 1000m, "nValorMoeda", 1000m, "VlPago", 0m);

            var venda = CarregarVenda(70102);
            // Assert.Throws matches the exact type, so the generator must throw a plain Exception.
            var erro = Assert.Throws<Exception>(() => new cContas(venda.trasacao).gerarContasVenda(venda, Usuario));
            // Rolling back before reading means Contas finding nothing shows that no partial row
            // was committed.
            venda.cancelaTransacao();

            Assert.StartsWith("#Valores Distribuidos no parcelamento da venda", erro.Message);
            Assert.Empty(Contas(70102));
        }

        [Fact]
        public void gerarContasVenda_receptiva_de_um_item_gera_repasse_fornecedor_e_faturado_e_marca_o_item_processado()
        {
            Categorias();
            int cliente = Pessoa("OPERADORA CLIENTE");
            int fornecedor = Pessoa("TRANSFER LTDA", "FOR");
            int servico = Banco.Inserir("servicos", "dsNome", "TRANSFER IN", "dsCateg", "S");
            // Title type 14 is tied to the service, and the supplier account must carry it in
            // idtptitulo.
            Banco.Inserir("tipotituloservico", "idservico", servico, "idtipotitulo", 14);
            Venda(70103, cliente, "nSistema", 1);
            // The principal passenger's name is expected in dsobservacao of every account of the
            // sale.
            Banco.Inserir("paxreceptivo", "idVenda", 70103, "nmPax", "ANA SOUZA", "flPrincipal", "SIM");
            // Item 1 is billed (FATURADO) with total 500, net 300 and repasse 40. Its
            // DATAAPRESENTACAO becomes the supplier account's due date.
            Item(70103, 1, "TIPOVENDA", "FATURADO", "IDSERVICO", servico, "IDFORNECEDOR", fornecedor, "NTOTALITEM", 500m, "NTOTALNET", 300m, "NTOTALREPASSE", 40m,
                "DATAAPRESENTACAO", new DateTime(2037, 6, 11), "DSLOCALIZADORHOTEL", "LOC1");
            // Item 2's 90 must produce no account, since generation is limited to sequence 1.
            Item(70103, 2, "TIPOVENDA", "FATURADO", "IDSERVICO", servico, "NTOTALITEM", 90m);

            GerarContas(70103, true, 1);

            var contas = Contas(70103);
            // Payables come first in nrparcelas order, then the receivable. The repasse payable is
            // owed to the client, not to the supplier.
            Assert.Equal(new object[] { "FATPAGARREPASSE", "FATPAGARITEM", "RECEBERFATURADO" }, contas.Select(c => c["dsoperacao"]));
            Assert.Equal(new object[] { 40m, 300m, 500m }, contas.Select(c => c["vltitulo"]));
            Assert.Equal(new object[] { 2, 2, 1 }, contas.Select(c => c["tpconta"]));
            Assert.Equal(new object[] { cliente, fornecedor, cliente }, contas.Select(c => c["idcreddev"]));
            Assert.Equal(14, contas[1]["idtptitulo"]);
            Assert.Equal(new DateTime(2037, 6, 11), contas[1]["dtvencimento"]);
            Assert.All(contas, c => Assert.Equal("ANA SOUZA", c["dsobservacao"]));
            // Every item of the sale ends with PROCESSADA 1, item 2 included.
            Assert.All(Banco.Consultar("SELECT PROCESSADA FROM vendaitens WHERE IDVENDA = 70103"), i => Assert.Equal(1, i["PROCESSADA"]));
        }

        [Fact]
        public void gerarContasPagoDinheiroVenda_gera_o_recebido_em_dinheiro_e_em_cheques_enquanto_o_cliente_nada_pagou()
        {
            Categorias();
            int cliente = Pessoa("CLIENTE A VISTA");
            // 300 in cash and 200 in post-dated checks, both due on the single due date given here
            // instead of the default.
            Venda(70104, cliente, "nPagoDinheiro", 300m, "nPagoChequesPre", 200m, "dVencimentoUnico", new DateTime(2037, 5, 10));
            var contabeis = new cParametrosContabeis();
            contabeis.carregarParametros(Unidade);

            var venda = CarregarVenda(70104);
            // Numbering starts at instalment 1 and two accounts are created; the call returns 3.
            int proxima = new cContas(venda.trasacao).gerarContasPagoDinheiroVenda(venda, 1, contabeis, Usuario);
            venda.fechaTransacao();

            Assert.Equal(3, proxima);
            var contas = Contas(70104);
            Assert.Equal(new object[] { 300m, 200m }, contas.Select(c => c["vltitulo"]));
            // Both are title type 6, receivables in category 1, due on the sale's single due date.
            Assert.All(contas, c => Assert.Equal((6, 1, 1, new DateTime(2037, 5, 10)), ((int)c["idtptitulo"], (int)c["tpconta"], (int)c["idcategoria"], (DateTime)c["dtvencimento"])));

            // Once the cash account has a payment, a second run returns 1 and adds nothing, so the
            // sale still has two accounts.
            Pagar((int)contas[0]["idconta"], 300m);
            venda = CarregarVenda(70104);
            Assert.Equal(1, new cContas(venda.trasacao).gerarContasPagoDinheiroVenda(venda, 1, contabeis, Usuario));
            venda.fechaTransacao();
            Assert.Equal(2, Contas(70104).Count);
        }

        [Fact]
        public void gerarContasVenda_paga_com_cartao_e_em_dinheiro_gera_as_parcelas_do_cartao_e_o_dinheiro_e_refazer_guarda_as_do_cartao_pago()
        {
            Categorias();
            int cliente = Pessoa("CLIENTE DO CARTAO");
            // The operator's card settings come from parametroscontabeis_financeira and admcc,
            // which gives title type 15.
            int operadora = Pessoa("CIELO", "CC-FIN");
            int admcc = Banco.Inserir("admcc", "dsnome", "CIELO", "idtipotitulo", 15);
            Banco.Inserir("parametroscontabeis_financeira", "idpessoa", operadora, "idempresa", Unidade, "idadmcc", admcc, "dsGeraValorLiquido", "S");
            // The payment groups decide the debtor, as the assertions show: the OPE group's card
            // is owed by the operator and the CLI group's cash by the client.
            int agrupamentoCartao = Banco.Inserir("agrupamentopagamento", "dsAgrupamento", "CARTAO", "tpCategoria", "OPE");
            int agrupamentoDinheiro = Banco.Inserir("agrupamentopagamento", "dsAgrupamento", "DINHEIRO", "tpCategoria", "CLI");
            Venda(70105, cliente);
            Item(70105, 1);
            // 1000 gross in three instalments at a 3.5% fee. nValorLiquido 965 is 1000 × 0.965,
            // the vlfatura expected on the first account.
            int cartao = Banco.Inserir("cartoesdavenda", "IdVenda", 70105, "IdOperadora", operadora, "idAgrupamentoPagamento", agrupamentoCartao, "nNumParcelas", 3, "nValorCartao", 1000m,
                "nValorLiquido", 965m, "nTaxaCC", 3.5m, "dDataEmissao", new DateTime(2037, 5, 4), "dPrimeiroVcto", new DateTime(2037, 6, 3), "tpConta", 1, "idMoeda", 1, "dsAutorizacao", "AUT1", "nDiaVencimentoCC", 3);
            int dinheiro = Banco.Inserir("cartoesdavenda", "IdVenda", 70105, "idAgrupamentoPagamento", agrupamentoDinheiro, "nNumParcelas", 1, "nValorCartao", 200m, "nValorLiquido", 200m,
                "nTaxaCC", 0m, "dDataEmissao", new DateTime(2037, 5, 4), "dPrimeiroVcto", new DateTime(2037, 5, 4), "tpConta", 1, "idMoeda", 1, "dsAutorizacao", "DINHEIRO", "nDiaVencimentoCC", 0);

            GerarContas(70105);

            var contas = Contas(70105);
            Assert.Equal(new object[] { cartao, cartao, cartao, dinheiro }, contas.Select(c => c["idCartoesDaVenda"]));
            // Card and cash accounts are numbered from 30 on: 30 to 32 for the card and 33 for the
            // cash.
            Assert.Equal(new object[] { 30, 31, 32, 33 }, contas.Select(c => c["nrparcelas"]));
            // 1000.00 in three, the last with the cent left over, each less the 3.5% fee the operator keeps.
            Assert.Equal(new object[] { 321.66m, 321.66m, 321.67m, 200m }, contas.Select(c => c["vltitulo"]));
            // Card due dates step by 30 days from the first, and the cash is due on its own first
            // due date.
            Assert.Equal(new object[] { new DateTime(2037, 6, 3), new DateTime(2037, 7, 3), new DateTime(2037, 8, 2), new DateTime(2037, 5, 4) }, contas.Select(c => c["dtvencimento"]));
            Assert.Equal(new object[] { operadora, operadora, operadora, cliente }, contas.Select(c => c["idcreddev"]));
            Assert.Equal(new object[] { 7012, 7012, 7012, 7001 }, contas.Select(c => c["idpartida"]));
            Assert.Equal(new object[] { 15, 15, 15 }, contas.Take(3).Select(c => c["idtptitulo"]));
            Assert.Equal(965m, contas[0]["vlfatura"]);
            // 333.33 × 0.965 = 321.66345 gives 321.66, and 333.34 × 0.965 = 321.6731 gives 321.67,
            // the titles asserted above.
            Assert.Equal(new[] { 333.33m, 333.33m, 333.34m }, Banco.Consultar("SELECT nValorParcela FROM cartoesdavendavencimento WHERE idLancamento = " + cartao + " ORDER BY dVencimento").Select(p => (decimal)p["nValorParcela"]));

            // Paying only the first card instalment is enough for the rerun to keep all three card
            // accounts.
            Pagar((int)contas[0]["idconta"], 321.66m);
            // After these updates the rerun keeps the card accounts at their old values despite
            // the fee now being 0. It rebuilds the cash account at 260 under a new idconta.
            Banco.Executar("UPDATE cartoesdavenda SET nTaxaCC = 0 WHERE IdLancamento = " + cartao);
            Banco.Executar("UPDATE cartoesdavendavencimento SET nValorParcela = 260 WHERE idLancamento = " + dinheiro);
            GerarContas(70105);

            var refeitas = Contas(70105);
            Assert.Equal(contas.Take(3).Select(c => c["idconta"]), refeitas.Take(3).Select(c => c["idconta"]));
            Assert.Equal(new object[] { 321.66m, 321.66m, 321.67m, 260m }, refeitas.Select(c => c["vltitulo"]));
            Assert.NotEqual(contas[3]["idconta"], refeitas[3]["idconta"]);
        }

        [Fact]
        public void gerarContasVenda_refeita_guarda_as_parcelas_ja_pagas_e_o_bonus_pago_e_refaz_a_comissao_nao_paga()
        {
            Categorias();
            int cliente = Pessoa("AGENCIA REFEITA");
            int promotor = Pessoa("PROMOTOR REFEITO", "PRO");
            int bonus = Pessoa("BONUS REFEITO", "FOR");
            Banco.Executar($"UPDATE parametroscontabeis SET nForBonus = {bonus} WHERE IdUnidade = {Unidade}");
            // Credit 900 = 300 + 600 instalments, with bonus 40 and promoter commission 15 on the
            // item.
            Venda(70106, cliente, "nPagoCreditoLoja", 900m, "idPromotor", promotor);
            int item = Item(70106, 1, "NADICBONUS", 40m, "NCOMISSAOPROMOTOR", 15m);
            int parcela1 = Banco.Inserir("parcelasdavenda", "idVenda", 70106, "dvencimento", new DateTime(2037, 6, 4), "nValor", 300m, "nValorMoeda", 300m, "VlPago", 0m);
            Banco.Inserir("parcelasdavenda", "idVenda", 70106, "dvencimento", new DateTime(2037, 7, 4), "nValor", 600m, "nValorMoeda", 600m, "VlPago", 0m);
            GerarContas(70106);
            var contas = Contas(70106);
            // The first receivable and the bonus payable (index 2) are paid in full.
            Pagar((int)contas[0]["idconta"], 300m);
            Pagar((int)contas[2]["idconta"], 40m);

            // Both instalments now read 450, and the item's bonus and commission rise to 70 and
            // 25.
            Banco.Executar($"UPDATE parcelasdavenda SET nValor = 450, nValorMoeda = 450 WHERE idVenda = 70106");
            Banco.Executar($"UPDATE vendaitens SET NADICBONUS = 70, NCOMISSAOPROMOTOR = 25 WHERE IDITEM = {item}");
            GerarContas(70106);

            var refeitas = Contas(70106);
            Assert.Equal(new object[] { "RECEBERFATURADO", "RECEBERFATURADO", "FATPAGARBONUS", "FATPAGARPROMOTOR" }, refeitas.Select(c => c["dsoperacao"]));
            // The first three keep their idconta and values: paid instalment 300, second
            // instalment 600, paid bonus 40. Only the unpaid commission is rebuilt, at 25, under a
            // new id.
            Assert.Equal(contas.Take(3).Select(c => c["idconta"]), refeitas.Take(3).Select(c => c["idconta"]));
            Assert.Equal(new object[] { 300m, 600m, 40m, 25m }, refeitas.Select(c => c["vltitulo"]));
            Assert.NotEqual(contas[3]["idconta"], refeitas[3]["idconta"]);
        }

        [Fact]
        public void gerarContasVenda_com_bonus_por_item_refeita_apaga_o_bonus_que_passou_a_zero()
        {
            Categorias();
            int bonus = Pessoa("BONUS POR ITEM", "FOR");
            Banco.Executar($"UPDATE parametroscontabeis SET nForBonus = {bonus} WHERE IdUnidade = {Unidade}");
            Venda(70175, Pessoa("AGENCIA BONUS POR ITEM"));
            int item = Item(70175, 1, "NADICBONUS", 30m);
            // With faturadotabelacv at 1, dropping the item's bonus to 0 and regenerating must
            // delete the bonus account made by the first run.
            using (new Parametro("faturadotabelacv", "1"))
            {
                GerarContas(70175);
                Assert.Equal(30m, Contas(70175).Single(c => (string)c["dsoperacao"] == "FATPAGARBONUS")["vltitulo"]);
                Banco.Executar($"UPDATE vendaitens SET NADICBONUS = 0 WHERE IDITEM = {item}");
                GerarContas(70175);
            }
            Assert.DoesNotContain(Contas(70175), c => (string)c["dsoperacao"] == "FATPAGARBONUS");
        }

        [Fact]
        public void as_guardas_de_pagamento_contam_o_pago_e_a_fatura_como_pago_e_deletearContas_recusa_item_pago()
        {
            Categorias();
            int cliente = Pessoa("CLIENTE GUARDAS");
            int hotel = Banco.Inserir("servicos", "dsNome", "HOTEL PRAIA", "dsCateg", "H");
            Venda(70107, cliente, "nSistema", 1);
            Item(70107, 1, "IDSERVICO", hotel);
            Item(70107, 2, "IDSERVICO", hotel);
            // Item 1's receivable is on invoice 555 and has no payment row.
            Conta(70107, "idcategoria", 1, "idseqitens", 1, "nrfatura", 555);
            // Item 2's repasse payable gets a 12.5 payment below.
            int repasse = Conta(70107, "idseqitens", 2, "dsoperacao", "FATPAGARREPASSE", "tpconta", 2);
            // This passenger row of item 1 (conference invoice, nStatusFornecedor 2) goes with the
            // supplier guard returning 1 for item 1 and 0 for item 2.
            Banco.Inserir("vendapax", "idVenda", 70107, "idSeqItens", 1, "dsfaturaconferencia", "70107", "nStatusFornecedor", 2);
            Pagar(repasse, 12.5m);
            var contas = new cContas();

            // The client guard returns 1 for the invoiced account, and 0 when the two extra
            // arguments are 0.
            Assert.Equal(1m, contas.getPagamentosCliente(70107));
            Assert.Equal(0m, contas.getPagamentosCliente(70107, 0, 0));
            Assert.Equal(1m, contas.getPagamentoItemReceptivoFornecedor(70107, 1));
            Assert.Equal(0m, contas.getPagamentoItemReceptivoFornecedor(70107, 2));
            // GetPagamentoRepasse returns the paid amount itself, 12.5, not a flag.
            Assert.Equal(12.5m, contas.GetPagamentoRepasse(70107, 2));
            Assert.Equal(0m, contas.getPagamentosPromotor(70107, 1, 0));
            var item1 = contas.verificaPagamentosItem(70107, 1, Unidade, Usuario, 0, "Receptivo");
            // For item 1 every flag checked here is true except pagamentoRepasse, which only item
            // 2 has.
            Assert.True(item1.pagamentoFornecedor && item1.pagamentoCliente && item1.fornecedorConferido && item1.geraContaDinheiro);
            Assert.False(item1.pagamentoRepasse);
            Assert.True(contas.verificaPagamentosItem(70107, 2, Unidade, Usuario, 0, "Receptivo").pagamentoRepasse);
            // The guards ran on this cContas's own transaction, which is closed before a fresh
            // instance is used for deletion.
            contas.fechaTransacao();

            var excluir = new cContas();
            // DeletearContas refuses item 2, whose repasse is paid. After the rollback both
            // accounts of the sale are still there.
            Assert.Equal("Existem pagamentos vinculados ao item.", Assert.Throws<Exception>(() => excluir.DeletearContas(excluir, 70107, 2, Unidade, Usuario, 0, "Receptivo")).Message);
            excluir.cancelaTransacao();
            Assert.Equal(2, Contas(70107).Count);
        }

        [Fact]
        public void getPagamentosCartaoOperadora_conta_o_pago_do_cartao_e_a_fatura_so_da_venda()
        {
            int operadora = Pessoa("REDE", "CC");
            // Card 808's account is neither paid nor invoiced. Sale 70109's account is on invoice
            // 77.
            int conta = Conta(70108, "idcategoria", 2, "idcreddev", operadora, "idCartoesDaVenda", 808);
            Conta(70109, "idcategoria", 2, "idcreddev", operadora, "idCartoesDaVenda", 809, "nrfatura", 77);
            var contas = new cContas();

            Assert.Equal(0m, contas.getPagamentosCartaoOperadora(70108, operadora, 0, false));
            // Being on an invoice counts as 1 although no payment row exists.
            Assert.Equal(1m, contas.getPagamentosCartaoOperadora(70109, operadora, 0, false));
            Pagar(conta, 80m);
            // With card 808 given, the result is the paid amount, 80.
            Assert.Equal(80m, contas.getPagamentosCartaoOperadora(70108, operadora, 808, false));
            contas.fechaTransacao();
        }

        [Fact]
        public void gerarContasVenda_gera_o_net_do_fornecedor_o_prepagamento_convertido_o_irrf_e_o_iof_e_exige_o_tipo_de_titulo_do_iof()
        {
            Categorias();
            int receita = Pessoa("RECEITA FEDERAL", "FOR");
            // Unit 702 gets its own parameters with this person as IRRF supplier. Both the IRRF
            // and the IOF accounts are then owed to that person.
            Banco.Executar($"IF NOT EXISTS (SELECT 1 FROM parametroscontabeis WHERE IdUnidade = 702) INSERT INTO parametroscontabeis (IdUnidade, nForBonus, nForIRRF) VALUES (702, 0, {receita})");
            // Currency 7010 is inserted with an explicit id, only when missing.
            Banco.Executar("IF NOT EXISTS (SELECT 1 FROM moedas WHERE IdMoeda = 7010) BEGIN SET IDENTITY_INSERT moedas ON; INSERT INTO moedas (IdMoeda, dssigla, dsFatorConversao) VALUES (7010, 'USD', '*'); SET IDENTITY_INSERT moedas OFF END");
            int cliente = Pessoa("CLIENTE INTERNACIONAL");
            int hotel = Pessoa("HOTEL MIAMI", "FOR");
            Venda(70110, cliente, "idEmpresa", 702);
            // IRRF 15, IOF 6.38 and a prepayment of 100 in currency 7010 at supplier rate 5.2. The
            // net is 2600 in the issue columns and 500 in billing currency 7010.
            Item(70110, 1, "NVALORIRRF", 15m, "NVALORIOF", 6.38m, "NVALORPREPAGTO", 100m, "IDMOEDAPREPAGTO", 7010, "NCAMBIOFORNECEDOR", 5.2m, "DDATAPREPAGTO", new DateTime(2037, 5, 8),
                "IDFORNECEDOR", hotel, "DSNOMEPRESTADOR", "HOTEL MIAMI BEACH", "IDMOEDACOB", 7010, "NTOTALNET", 2600m, "NTOTALNETCOB", 500m, "NVALORPREPAGTOCOB", 100m, "DSLOCALIZADORHOTEL", "MIA1");

            var venda = CarregarVenda(70110);
            // Without tptituloIOF the generator throws. The rollback leaves the sale without
            // accounts for the second run.
            var erro = Assert.Throws<Exception>(() => new cContas(venda.trasacao).gerarContasVenda(venda, Usuario));
            venda.cancelaTransacao();
            Assert.Equal("Não foi possível encontrar o parametro do tipo de titulo IOF", erro.Message);

            // tptituloIOF 12 is the title type expected on the IOF account.
            using (new Parametro("tptituloIOF", "12"))
            using (new Parametro("gerarcontasvalornetemissivo", "1"))
            {
                GerarContas(70110);
            }

            var contas = Contas(70110);
            Assert.Equal(new object[] { "FATPAGARIRRF", "FATPAGARIOF", "FATPAGARITEM", "PREPAGAMENTO" }, contas.Select(c => c["dsoperacao"]));
            // The net to pay the hotel is the net less the prepayment: 2600 - 100 at 5.2 in the issue columns, 500 - 100 in the billing currency.
            Assert.Equal(new object[] { 15m, 6.38m, 2080m, 520m }, contas.Select(c => c["vltitulo"]));
            Assert.Equal(new object[] { 15m, 6.38m, 400m, 100m }, contas.Select(c => c["vltitulomo"]));
            Assert.Equal(new object[] { 4, 12, 1, 7 }, contas.Select(c => c["idtptitulo"]));
            Assert.Equal(new object[] { receita, receita, hotel, hotel }, contas.Select(c => c["idcreddev"]));
            // The prepayment account is category 5 in currency 7010, due on the prepayment date
            // and carrying the provider name. Its title is 100 × 5.2 = 520.
            Assert.Equal((7010, 5, new DateTime(2037, 5, 8), "HOTEL MIAMI BEACH"), ((int)contas[3]["idmoeda"], (int)contas[3]["idcategoria"], (DateTime)contas[3]["dtvencimento"], (string)contas[3]["PrestadorServico"]));
            // The supplier net account is category 8 in currency 7010, with the hotel locator in
            // dsnfautorizacao.
            Assert.Equal((7010, 8, "MIA1"), ((int)contas[2]["idmoeda"], (int)contas[2]["idcategoria"], (string)contas[2]["dsnfautorizacao"]));

            // An item left out because its net is 0 must not keep its lookup filters: the next item's paid entry is then
            // found and updated to its net of 300, not left at the 100 stored.
            Venda(70119, cliente, "idEmpresa", 702);
            Item(70119, 1, "IDFORNECEDOR", hotel);
            Item(70119, 2, "IDFORNECEDOR", hotel, "NTOTALNET", 300m, "NTOTALNETCOB", 300m);
            // A paid FATPAGARITEM for item 2 already exists with the default title of 100.
            int paga = Conta(70119, "idseqitens", 2, "dsoperacao", "FATPAGARITEM", "tpconta", 2, "idcreddev", hotel);
            Pagar(paga, 50m);
            using (new Parametro("tptituloIOF", "12"))
            using (new Parametro("gerarcontasvalornetemissivo", "1"))
            {
                GerarContas(70119);
            }
            // The sale keeps exactly this account and gains none for item 1, whose net is 0.
            Assert.Equal(new object[] { paga }, Contas(70119).Select(c => c["idconta"]));
            Assert.Equal(300m, LinhaConta(paga)["vltitulo"]);
        }

        [Fact]
        public void getDataVencimentoRepasse_com_ultimaparcela_da_o_ultimo_vencimento_do_cartao_do_cliente_em_ano_mes_dia()
        {
            int grupo = Banco.Inserir("agrupamentopagamento", "dsAgrupamento", "CARTAO DO CLIENTE", "tpCategoria", "CLI");
            // A card of sale 70199 in a CLI payment group, with two due dates below.
            int cartao = Banco.Inserir("cartoesdavenda", "IdVenda", 70199, "idAgrupamentoPagamento", grupo);
            Banco.Inserir("cartoesdavendavencimento", "idLancamento", cartao, "dVencimento", new DateTime(2037, 6, 8), "nValorParcela", 50m);
            Banco.Inserir("cartoesdavendavencimento", "idLancamento", cartao, "dVencimento", new DateTime(2037, 7, 8), "nValorParcela", 50m);
            using (new Parametro("vencimentorepasse", "ultimaparcela"))
            {
                // With vencimentorepasse = ultimaparcela, the later due date comes back as a
                // yyyy-MM-dd string.
                Assert.Equal("2037-07-08", new cContas().getDataVencimentoRepasse(70199));
            }
        }

        [Fact]
        public void gerarContasVenda_receptiva_inteira_gera_a_comissao_do_emissor_e_o_extra_a_receber_do_vendedor()
        {
            Categorias();
            int cliente = Pessoa("CLIENTE BALCAO");
            int interno = Pessoa("VENDEDOR DA CASA", "USUVI");
            int externo = Pessoa("VENDEDOR EXTERNO", "USUVE");
            Venda(70111, cliente, "nSistema", 1);
            // Commission 8 on quantity 2 gives the 16 owed to the internal seller, due on the
            // reservation date.
            Item(70111, 1, "IDEMISSORITEM", interno, "NCOMISSAOEMISSOR", 8m, "NQUANTIDADE", 2, "DDATARESERVA", new DateTime(2037, 5, 2));
            // An EXTRA item of 120 with 20 paid by card credit leaves 100 to receive from the
            // external seller, due on its presentation date.
            Item(70111, 2, "IDEMISSORITEM", externo, "TIPOVENDA", "EXTRA", "NTOTALITEM", 120m, "NPAGOCCCREDITO", 20m, "DATAAPRESENTACAO", new DateTime(2037, 6, 20));

            GerarContas(70111, true);

            var contas = Contas(70111);
            Assert.Equal(new object[] { "FATPAGAREMISSOR", "RECEBEREXTRA" }, contas.Select(c => c["dsoperacao"]));
            Assert.Equal(new object[] { 16m, 100m }, contas.Select(c => c["vltitulo"]));
            Assert.Equal(new object[] { interno, externo }, contas.Select(c => c["idcreddev"]));
            Assert.Equal(new object[] { 2, 1 }, contas.Select(c => c["tpconta"]));
            Assert.Equal(new object[] { 16, 16 }, contas.Select(c => c["idtptitulo"]));
            Assert.Equal(new object[] { new DateTime(2037, 5, 2), new DateTime(2037, 6, 20) }, contas.Select(c => c["dtvencimento"]));
        }

        [Fact]
        public void gerarContasRepasseReembolsoReceptivo_refaz_o_repasse_pago_do_item_reembolsado_com_seu_lancamento()
        {
            Categorias();
            int cliente = Pessoa("CLIENTE REEMBOLSO");
            // Unit 703 has only nComRepasse set, to 7001. That value shows up as the ledger
            // entry's idreduzido, with code '7.1'.
            Banco.Executar("IF NOT EXISTS (SELECT 1 FROM parametroscontabeis WHERE IdUnidade = 703) INSERT INTO parametroscontabeis (IdUnidade, nComRepasse) VALUES (703, 7001)");
            Venda(70112, cliente, "nSistema", 1, "idEmpresa", 703);
            int item = Item(70112, 1, "IDUNIDADE", 703, "NTOTALREPASSE", 45m, "NCOMISSAOREPASSE", 45m, "DATAAPRESENTACAO", new DateTime(2037, 6, 1));
            Item(70112, 2, "IDUNIDADE", 703, "NTOTALREPASSE", 30m);
            // Item 1's repasse payable of 45 is fully paid before the reimbursement.
            Pagar(Conta(70112, "idseqitens", 1, "dsoperacao", "FATPAGARREPASSE", "tpconta", 2, "vltitulo", 45m), 45m);
            int reembolso = 7112;
            // Only item 1 is linked to reimbursement 7112, so a single estorno is expected.
            Banco.Inserir("reembolsosreceptivos_itens", "iditem", item, "idreembolsosreceptivos", reembolso);

            var venda = CarregarVenda(70112);
            var contas = new cContas(venda.trasacao);
            var itens = contas.executaQuerySql("SELECT * FROM vendaitens WHERE IDVENDA = 70112 ORDER BY IDSEQITENS", false);
            // Starting from instalment 1 the call returns 2, after one estorno: a 45 receivable
            // due on the date passed.
            int proxima = contas.gerarContasRepasseReembolsoReceptivo(venda, 1, itens, Usuario, 1, "0", 0, "", "2037-06-05", reembolso);
            venda.fechaTransacao();

            var estorno = Contas(70112).Single(c => c["idreembolsosreceptivos"] != null);
            Assert.Equal((1, 45m, new DateTime(2037, 6, 5), 1), ((int)estorno["tpconta"], (decimal)estorno["vltitulo"], (DateTime)estorno["dtvencimento"], (int)estorno["nrparcelas"]));
            Assert.Equal(2, proxima);
            var lancamento = Banco.Consultar("SELECT * FROM lancamentos WHERE idreembolsopago = " + reembolso).Single();
            // The ledger entry credits (C) the 45 to the estorno account under the original
            // FATPAGARREPASSE operation.
            Assert.Equal(("C", 45m, (int)estorno["idconta"], "FATPAGARREPASSE"), ((string)lancamento["dsoperacao"], (decimal)lancamento["vlvalor"], (int)lancamento["idconta"], (string)lancamento["dsoperacaocontas"]));
            Assert.Equal(new object[] { 7001, "7.1" }, new[] { lancamento["idreduzido"], lancamento["idcontacontabil"] });
            // Gives the item a company commission of 20 and a service whose ncontacon is 7006.
            Banco.Executar($"UPDATE vendaitens SET NCOMISSAOEMPRESA = 20, IDSERVICO = {Banco.Inserir("servicos", "dsNome", "HOTEL 70112", "dsCateg", "H", "ncontacon", 7006)} WHERE IDITEM = {item}");
            venda = CarregarVenda(70112);
            // The commission entry made for the reimbursement credits 20 to 7006, code '7.6'.
            new cContas(venda.trasacao).gerarLancamentoFornecedorOriginal(reembolso, Usuario, (int)estorno["idconta"], true);
            venda.fechaTransacao();
            var comissao = Banco.Consultar("SELECT * FROM lancamentos WHERE dsoperacaocontas = 'FATCOMISSAOITEM' AND idreembolsopago = " + reembolso).Single();
            Assert.Equal(new object[] { "C", 20m, 7006, "7.6" }, new[] { comissao["dsoperacao"], comissao["vlvalor"], comissao["idreduzido"], comissao["idcontacontabil"] });
        }

        [Fact]
        public void gerarUpdateUnidadesItens_leva_a_unidade_do_emissor_aos_itens_suas_contas_e_lancamentos()
        {
            // The issuer belongs to unit 709. Its item, the account of sequence 1 and the item's
            // ledger entry all start on 701.
            int emissor = Banco.Inserir("pessoas", "dsRazao", "EMISSOR FILIAL", "IDUNIDADE", 709);
            int item = Item(70113, 1, "IDEMISSORITEM", emissor);
            int conta = Conta(70113, "idseqitens", 1);
            int outra = Conta(70113, "idseqitens", 2);
            int lancamento = Banco.Inserir("lancamentos", "idvenda", 70113, "idItem", item, "idunidade", Unidade);

            var contas = new cContas();
            // Runs on its own transaction, committed before the checks. The account of sequence 2
            // stays on 701.
            contas.gerarUpdateUnidadesItens(70113);
            contas.fechaTransacao();

            Assert.Equal(709, Banco.Consultar("SELECT IDUNIDADE FROM vendaitens WHERE IDITEM = " + item).Single()["IDUNIDADE"]);
            Assert.Equal((709, 709), ((int)LinhaConta(conta)["idunidade"], (int)LinhaConta(conta)["idempresa"]));
            Assert.Equal(Unidade, LinhaConta(outra)["idunidade"]);
            Assert.Equal(709, Banco.Consultar("SELECT idunidade FROM lancamentos WHERE idlancamento = " + lancamento).Single()["idunidade"]);
        }

        [Fact]
        public void getTituloByIDConta_e_as_buscas_de_titulos_dao_o_pago_o_saldo_a_fatura_e_a_ultima_parcela()
        {
            Categorias();
            int cliente = Pessoa("CLIENTE DO TITULO");
            // Two instalments of title 70120, 300 and 200, both on a 500 invoice, with an IR tax
            // of 4.5 on the title.
            int p1 = Conta(70120, "idcreddev", cliente, "idparcela", 1, "vltitulo", 300m, "vlfatura", 500m, "idcontrapartida", 7001, "dsobservacao", "PASSAGEM 70120");
            int p2 = Conta(70120, "idcreddev", cliente, "idparcela", 2, "vltitulo", 200m, "vlfatura", 500m, "idcontrapartida", 7001, "dsobservacao", "PASSAGEM 70120");
            Banco.Inserir("impostoscontas", "idtitulo", 70120, "vlimpostoIR", 4.5m);
            Pagar(p1, 120m);
            Banco.Inserir("parcelasdavenda", "idVenda", 70121, "dvencimento", new DateTime(2037, 6, 4), "nValor", 250m, "nValorMoeda", 250m, "nDias", 31);

            var titulo = new cContas().getTituloByIDConta(p1.ToString()).Rows.Cast<DataRow>().Single();
            // 120 paid of 300 leaves 180. The text 'receber' goes with tpconta 1.
            Assert.Equal(("receber", 120m, 180m, 500m, 4.5m, "CLIENTE DO TITULO"), ((string)titulo["dstpconta"], (decimal)titulo["vlpago"], (decimal)titulo["saldo"], (decimal)titulo["vlfatura"], (decimal)titulo["vlimpostoIR"], (string)titulo["dsRazao"]));
            Assert.Equal(p2, new cContas().getTituloByIDTitulo("70120").Rows[0]["idconta"]);
            // The text search on dsobservacao from row 0, up to 10 rows, returns both in idconta
            // order, and countContas agrees with 2.
            Assert.Equal(new[] { p1, p2 }, new cContas().listaBuscaConta("PASSAGEM 70120", 0, 10, "", "", "").Rows.Cast<DataRow>().Select(r => (int)r["idconta"]));
            Assert.Equal(2, new cContas().countContas("PASSAGEM 70120", "", "", ""));
            var parcelas = new cContas().getListaParcelasePagamento(70121).Rows.Cast<DataRow>().Single();
            // An instalment without an account comes back with idconta 0. Convert.ToInt32 accepts
            // whatever numeric type the query yields.
            Assert.Equal((250m, 31, 0), ((decimal)parcelas["nValor"], (int)parcelas["nDias"], Convert.ToInt32(parcelas["idconta"])));
        }

        [Fact]
        public void listaContrato_pagina_os_contratos_que_o_texto_acha_com_a_unidade()
        {
            int unidade = Banco.Inserir("unidades", "nmunidade", "FILIAL CONTRATOS 70270");
            int a = Banco.Inserir("contratos", "nrcontrato", "CT-70270", "dsrazao", "TITULAR A", "idunidade", unidade);
            int b = Banco.Inserir("contratos", "nrcontrato", "CT-70271", "dsrazao", "TITULAR B", "idunidade", unidade);
            // Returns the contract ids of one page for a search text, a start row and a row count.
            IEnumerable<int> Lista(string texto, int inicio, int quantidade) => new cContas().listaContrato(texto, inicio, quantidade, "", "", "", "", "", "", null).Rows.Cast<DataRow>().Select(r => (int)r["idcontrato"]);

            // The unit name finds both contracts. Start 1 with count 1 skips a, and a contract
            // number finds just its own contract.
            Assert.Equal(new[] { a, b }, Lista("CONTRATOS 70270", 0, 10));
            Assert.Equal(new[] { b }, Lista("CONTRATOS 70270", 1, 1));
            Assert.Equal(new[] { b }, Lista("CT-70271", 0, 10));
        }

        [Fact]
        public void UpdateFaturaContasPorParcelamento_fatura_cada_parcela_a_parte_e_RemoveFaturaClienteContas_desfaz()
        {
            int cliente = Pessoa("CLIENTE FATURADO");
            // The code takes the client account of whichever unit's parameters come first (TOP(1)
            // without order): the units other tests set up without one get one while it runs.
            Banco.Executar("UPDATE parametroscontabeis SET ncliente = 7130 WHERE ncliente IS NULL");
            // The accounts get this value as idpartida so that they match the client account the
            // code reads.
            object partida = Banco.Consultar("SELECT TOP(1) ncliente FROM parametroscontabeis").Single()["ncliente"];
            int a = Conta(70130, "idcreddev", cliente, "idpartida", partida, "faturatemporaria", "T7-1");
            int dolar = Conta(70130, "idcreddev", cliente, "idpartida", partida, "faturatemporaria", "T7-1", "idmoeda", 7010);
            int b = Conta(70131, "idcreddev", cliente, "idpartida", partida, "faturatemporaria", "T7-2");
            var contas = new cContas();

            // Invoice 97001 takes the client's T7-1 accounts except the one in currency 7010, sets
            // their due date and sets idbanco 2. The later call 97003 on T7-1 leaves them on
            // 97001.
            contas.UpdateFaturaContasPorParcelamento(97001, cliente, "T7-1", "2037-06-10", 1);
            contas.UpdateFaturaContasPorParcelamento(97002, cliente, "T7-2", "2037-07-10", 1);
            contas.UpdateFaturaContasPorParcelamento(97003, cliente, "T7-1", "2037-08-10", 1);
            contas.fechaTransacao();
            // Run only after the commit, this undoes the change made to other units' parameters.
            Banco.Executar("UPDATE parametroscontabeis SET ncliente = NULL WHERE ncliente = 7130");

            Assert.Equal(new object[] { 97001, null, 97002 }, new[] { a, dolar, b }.Select(id => LinhaConta(id)["nrfatura"]));
            Assert.Equal((new DateTime(2037, 6, 10), 2), ((DateTime)LinhaConta(a)["dtvencimento"], (int)LinhaConta(a)["idbanco"]));
            Assert.Equal(new DateTime(2037, 7, 10), LinhaConta(b)["dtvencimento"]);

            var remover = new cContas();
            // Removing invoice 97001 clears nrfatura and sets idbanco back to 1, leaving invoice
            // 97002 as it is.
            remover.RemoveFaturaClienteContas(97001);
            remover.fechaTransacao();
            Assert.Equal((null, 1), (LinhaConta(a)["nrfatura"], (int)LinhaConta(a)["idbanco"]));
            Assert.Equal(97002, LinhaConta(b)["nrfatura"]);
        }

        [Fact]
        public void as_telas_de_fatura_listam_as_contas_abertas_marcam_conferidas_e_somam_as_marcadas()
        {
            int cliente = Pessoa("CLIENTE DAS FATURAS");
            Venda(70132, cliente);
            int aberta = Conta(70132, "idcreddev", cliente, "idtptitulo", 1, "vltitulo", 150m);
            int outroTipo = Conta(70132, "idcreddev", cliente, "idtptitulo", 6);
            int paga = Conta(70132, "idcreddev", cliente, "idtptitulo", 1, "vltitulo", 80m);
            Pagar(paga, 30m);

            // The client's title-type-1 accounts due in the range are listed, the partly paid one
            // included and the type 6 one left out. The sql out value is not used.
            var emissivo = new cContas().ContasEmissivoFatura("", 0, 1, "", "", "2037-06-01", "2037-06-30", cliente, "", "", "1", 0, 1, "", out string sql);
            Assert.Equal(new[] { aberta.ToString(), paga.ToString() }, emissivo.Select(l => l["idconta"]).OrderBy(id => int.Parse(id)));

            var conferir = new cContas();
            // Flag 0 marks both accounts with invoice 97010, the new due date and the supplier
            // invoice FORN-1. outroTipo, not in the list, keeps no invoice.
            conferir.marcarConferidos(97010, aberta + "," + paga, 0, "2037-06-20", "2037-06-01", "FORN-1", "1", 0);
            conferir.fechaTransacao();
            Assert.Equal((97010, new DateTime(2037, 6, 20), "FORN-1"), ((int)LinhaConta(aberta)["nrfatura"], (DateTime)LinhaConta(aberta)["dtvencimento"], (string)LinhaConta(aberta)["dsfaturapessoa"]));
            Assert.Null(LinhaConta(outroTipo)["nrfatura"]);

            // Returns the accounts of invoice 97010 together with the id passed first, with
            // balances as text: 80 − 30 = '50,00'.
            var marcadas = new cContas().ContasTitulosMarcados(outroTipo.ToString(), "97010", cliente.ToString());
            Assert.Equal(new[] { aberta, outroTipo, paga }.Select(id => id.ToString()), marcadas.Select(l => l["idconta"]).OrderBy(id => int.Parse(id)));
            Assert.Equal("50,00", marcadas.Single(l => l["idconta"] == paga.ToString())["Saldo"]);

            var desfazer = new cContas();
            // Flag 1 unmarks only aberta, and paga stays on 97010.
            desfazer.marcarConferidos(97010, aberta.ToString(), 1, "", "", "", "", 0);
            desfazer.fechaTransacao();
            Assert.Null(LinhaConta(aberta)["nrfatura"]);
            Assert.Equal(97010, LinhaConta(paga)["nrfatura"]);
        }

        [Fact]
        public void buscarFaturasClientes_da_a_fatura_do_cliente_com_o_pago_e_o_saldo()
        {
            int cliente = Pessoa("CLIENTE DA FATURA 97960");
            // Invoice 97960 holds 300 + 200 = 500, with 100 paid, leaving a balance of 400.
            Pagar(Conta(70260, "idcreddev", cliente, "nrfatura", 97960, "vltitulo", 300m), 100m);
            Conta(70260, "idcreddev", cliente, "nrfatura", 97960, "vltitulo", 200m);

            var fatura = new cContas().buscarFaturasClientes(cliente, true).Single();
            Assert.Equal(new object[] { 97960, 500m, 100m, 400m }, new[] { "Fatura", "ValorFatura", "ValorPago", "Saldo" }.Select(c => fatura[c]));
        }

        [Fact]
        public void BuscarFaturasFornecedor_e_RefazValorFaturaFornecedor_dao_por_passageiro_o_net_o_prepago_e_o_pago()
        {
            int fornecedor = Pessoa("CIA AEREA", "FOR");
            Venda(70140, Pessoa("CLIENTE AEREO"), "nTotaldaVenda", 1000m, "nPagoCreditoLoja", 1000m);
            // Billing net 800 over 2 passengers is 400 each, and the 100 prepayment is 50 each.
            Item(70140, 1, "IDFORNECEDOR", fornecedor, "NPAX", 2, "NTOTALNETCOB", 800m, "NVALORPREPAGTOCOB", 100m);
            int conta = Conta(70140, "idseqitens", 1, "tpconta", 2);
            Banco.Inserir("vendapax", "idVenda", 70140, "idSeqItens", 1, "idSeqPax", 1, "dsNome", "JOSE", "dsSobrenome", "LIMA", "dsTipoPassagem", "T", "dsBilheteLocInicial", "9571",
                "dsfaturaconferencia", "70140", "idcontafatura", conta, "idcontafaturacomissao", conta);
            Banco.Inserir("vendapax", "idVenda", 70140, "idSeqItens", 1, "idSeqPax", 2, "dsNome", "EVA", "dsSobrenome", "LIMA", "dsTipoPassagem", "T", "dsBilheteLocInicial", "9572",
                "dsfaturaconferencia", "70140", "idcontafatura", conta, "idcontafaturacomissao", conta);
            // Eva's extra 50 payment brings her net at origin to 400 − 50 − 50 = 300 and her total
            // paid to 100. Jose stays at 350 and 50.
            Banco.Inserir("pagamentospax", "idvenda", 70140, "idseqitens", 1, "idseqpax", 2, "nvalor", 50m);

            // The fourth argument adds a column and the fifth a filter, both as raw SQL fragments.
            var faturas = new cContas().BuscarFaturasFornecedor("", 0, 10, ", i.IDFORNECEDOR idFornecedorItem", " AND m.idVenda = 70140", "");
            // The first name is the part of NomePax after the slash.
            Assert.Equal(new object[] { "JOSE", "EVA" }, faturas.Select(f => ((string)f["NomePax"]).Split('/')[1]));
            Assert.All(faturas, f => Assert.Equal((50m, 400m, "CIA AEREA", "PRO", fornecedor), ((decimal)f["PrePagto"], (decimal)f["ValorNet"], (string)f["NomeFornecedor"], (string)f["SituacaodaVenda"], (int)f["idFornecedorItem"])));
            Assert.Equal(new object[] { 350m, 300m }, faturas.Select(f => f["ValorNetOrigem"]));
            Assert.Equal(new object[] { 50m, 100m }, faturas.Select(f => f["nTotalPago"]));

            var refeito = new cContas().RefazValorFaturaFornecedor("70140").Rows.Cast<DataRow>().ToList();
            Assert.Equal(new object[] { 1, 1 }, refeito.Select(r => r["idparcela"]));
            // Both passenger rows point at the same account, with 350 to pay each.
            Assert.All(refeito, r => Assert.Equal((conta, 350m), ((int)r["idConta"], (decimal)r["Apagar"])));
        }

        [Fact]
        public void a_fatura_de_bonus_junta_as_vendas_do_periodo_marca_suas_contas_e_cancelarFatura_desfaz()
        {
            int cliente = Pessoa("AGENCIA DO BONUS");
            int fornecedorBonus = Pessoa("BONUS AGENCIAS", "FOR");
            Venda(70150, cliente, "dsSolicitante", "PEDRO");
            // Sale 70151 is already on bonus invoice 97600 and must keep it.
            Venda(70151, cliente, "dsSolicitante", "PEDRO", "nrfaturabonus", 97600);
            Item(70150, 1, "NADICBONUS", 25m);
            Item(70151, 1, "NADICBONUS", 10m);
            int bonus = Conta(70150, "idcreddev", fornecedorBonus, "idtptitulo", 3, "tpconta", 2, "vltitulo", 25m, "dsoperacao", "FATPAGARBONUS");
            int faturada = Conta(70151, "idcreddev", fornecedorBonus, "idtptitulo", 3, "tpconta", 2, "vltitulo", 10m, "nrfatura", 97600);

            // Both May sales of requester PEDRO are listed with their item bonuses.
            var vendas = new cContas().getBonus("2037-05-01", "2037-05-31", Unidade, 0, cliente, 0, 0, "PEDRO").Rows.Cast<DataRow>().ToList();
            Assert.Equal(new object[] { 70150, 70151 }, vendas.Select(v => v["idvenda"]));
            Assert.Equal(new object[] { 25m, 10m }, vendas.Select(v => v["vlBonus"]));

            // Sale 70150, the one without a bonus invoice, gets 97701. Its bonus account is then
            // put on 97701 with the due date passed last.
            new cContas().gerarFaturaBonus("2037-05-01", "2037-05-31", "97701", Unidade.ToString(), cliente.ToString(), "PEDRO");
            new cContas().updateContasBonus("2037-05-01", "2037-05-31", "97701", fornecedorBonus.ToString(), Unidade.ToString(), cliente.ToString(), "PEDRO", "2037-06-30");

            Assert.Equal(new object[] { 97701, 97600 }, Banco.Consultar("SELECT nrfaturabonus FROM vendames WHERE idVenda IN (70150, 70151) ORDER BY idVenda").Select(v => v["nrfaturabonus"]));
            Assert.Equal((97701, new DateTime(2037, 6, 30)), ((int)LinhaConta(bonus)["nrfatura"], (DateTime)LinhaConta(bonus)["dtvencimento"]));
            Assert.Equal(97600, LinhaConta(faturada)["nrfatura"]);
            var fatura = new cContas().getPesquisarFatura("2037-05-01", "2037-05-31", Unidade, 0, 97701, cliente, "PEDRO").Rows.Cast<DataRow>().Single();
            // The search finds one sale of 25, with the due date formatted as dd/MM/yyyy.
            Assert.Equal((1, 25m, "30/06/2037"), (Convert.ToInt32(fatura["qtdVendas"]), (decimal)fatura["vlFatura"], (string)fatura["dtvencimento"]));

            // Cancelling clears the sale's nrfaturabonus and the account's nrfatura.
            new cContas().cancelarFatura("97701");
            Assert.Null(Banco.Consultar("SELECT nrfaturabonus FROM vendames WHERE idVenda = 70150").Single()["nrfaturabonus"]);
            Assert.Null(LinhaConta(bonus)["nrfatura"]);
        }

        [Fact]
        public void os_saldos_dao_o_adiantado_nao_usado_de_cliente_e_fornecedor_e_o_que_o_cliente_deve()
        {
            int cliente = Pessoa("CLIENTE ADIANTADO");
            int fornecedor = Pessoa("FORNECEDOR ADIANTADO", "FOR");
            // Unit 1's nClienteAntec is set to 7005 only when missing, then read back. The advance
            // entry therefore uses whatever account is configured.
            Banco.Executar("IF NOT EXISTS (SELECT 1 FROM parametroscontabeis WHERE IdUnidade = 1) INSERT INTO parametroscontabeis (IdUnidade, nClienteAntec) VALUES (1, 7005)");
            Banco.Executar("UPDATE parametroscontabeis SET nClienteAntec = 7005 WHERE IdUnidade = 1 AND nClienteAntec IS NULL");
            int contaAntecCliente = (int)Banco.Consultar("SELECT nClienteAntec FROM parametroscontabeis WHERE IdUnidade = 1").Single()["nClienteAntec"];
            Categorias();
            Banco.Executar($"UPDATE parametroscontabeis SET nForneceAntec = 7008 WHERE IdUnidade = {Unidade}");
            // A client advance of 300 is credited on that account, and 120 of it is committed
            // below, leaving 180.
            int adiantamento = Banco.Inserir("lancamentos", "idexterno", cliente, "dsoperacao", "C", "idreduzido", contaAntecCliente, "vlvalor", 300m, "dtmovimento", new DateTime(2037, 5, 2), "dscomplemento", "ADIANTAMENTO");
            Banco.Inserir("recebimentoantecipado", "idLancamentoAntecipado", adiantamento, "nvalor", 120m);
            // Supplier advance: a 500 debit on 7008, which is also set as nForneceAntec for unit
            // 701.
            Banco.Inserir("lancamentos", "idexterno", fornecedor, "dsoperacao", "D", "idreduzido", 7008, "vlvalor", 500m, "dtmovimento", new DateTime(2037, 5, 2));
            Venda(70160, cliente);
            // An overdue title of 400 with 150 paid. A title of 100 due far ahead is not yet
            // overdue.
            Pagar(Conta(70160, "idcreddev", cliente, "vltitulo", 400m, "dtvencimento", new DateTime(2020, 1, 10)), 150m);
            Conta(70160, "idcreddev", cliente, "vltitulo", 100m, "dtvencimento", new DateTime(2099, 1, 10));

            // Both balances come back as double, hence 180d and 500d.
            Assert.Equal(180d, new cContas().carregaSaldoCliente(cliente.ToString()));
            Assert.Equal(500d, new cContas().carregaSaldoFornecedor(fornecedor.ToString(), Unidade.ToString()));
            // A non-numeric client id makes carregaSaldoCliente throw FormatException.
            Assert.Throws<FormatException>(() => new cContas().carregaSaldoCliente("12a"));
            var antecipado = new cContas().Saldo_antecipados_porvalor(cliente, contaAntecCliente, "C").Rows.Cast<DataRow>().Single();
            Assert.Equal((120m, 180m, "02/05/2037"), ((decimal)antecipado["ValorComprometido"], (decimal)antecipado["SaldoAntecipado"], (string)antecipado["DataPagamento"]));
            var devido = new cContas().BuscarSaldoDevido(cliente).Rows.Cast<DataRow>().Single();
            // Titles 400 + 100 = 500, paid 150, owed 350, overdue 400 − 150 = 250.
            Assert.Equal((500m, 150m, 350m, 250m), ((decimal)devido["ValorTitulos"], (decimal)devido["ValorPago"], (decimal)devido["SaldoDevedor"], (decimal)devido["SaldoVencido"]));
        }

        [Fact]
        public void getExtratosGruposPacotesContas_da_as_contas_a_receber_das_vendas_do_pacote()
        {
            int cliente = Pessoa("GRUPO FORMATURA");
            int pacote = Banco.Inserir("pacotes", "DsNome", "FORMATURA 2026", "nativo", 1);
            Venda(70165, cliente, "IdPacote", pacote);
            int conta = Conta(70165, "idcreddev", cliente, "vltitulo", 700m);
            Conta(70165, "idcreddev", cliente, "tpconta", 2);
            Pagar(conta, 200m);

            // The receivable of 700 with 200 paid shows a balance of 500, Pendente. The payable is
            // not listed, and with the third argument at 1 nothing is.
            var extrato = new cContas().getExtratosGruposPacotesContas(pacote, 0, 0, 1).Single();
            Assert.Equal((conta, "FORMATURA 2026", 500m, "Pendente"), ((int)extrato["idconta"], (string)extrato["Pacote"], (decimal)extrato["Saldo"], (string)extrato["Situacao"]));
            Assert.Empty(new cContas().getExtratosGruposPacotesContas(pacote, 0, 1, 1));
        }

        [Fact]
        public void os_custos_da_escala_geram_contas_por_item_somam_por_escala_e_saem_por_tipo_de_fornecedor()
        {
            Categorias();
            int guia = Pessoa("GUIA JOAO", "FOR");
            int motorista = Pessoa("MOTORISTA ZE", "FOR");
            int transfer = Pessoa("TRANSFER PADRAO", "FOR");
            int servico = Banco.Inserir("servicos", "dsNome", "TRANSFER IN AEROPORTO", "dsCateg", "TI");
            Venda(70170, Pessoa("CLIENTE ESCALA"), "nSistema", 1);
            int item1 = Item(70170, 1, "IDESCALA", 7170, "IDSERVICO", servico, "IDGUIA", guia, "idMotorista", motorista, "NPAX", 2, "VLGUIA", 60m, "DATAAPRESENTACAO", new DateTime(2037, 6, 10));
            int item2 = Item(70170, 2, "IDESCALA", 7170, "IDSERVICO", servico, "IDGUIA", guia, "idMotorista", motorista, "NPAX", 3, "VLGUIA", 90m, "DATAAPRESENTACAO", new DateTime(2037, 6, 10));
            // Its Observacao is expected as dsobservacao on every escala account.
            var distribuicao = new cDistribuicao(null) { Observacao = "ESCALA 7170" };
            var contas = new cContas();
            foreach (var (item, seq) in new[] { (item1, 1), (item2, 2) })
            {
                var linha = new Dictionary<string, dynamic> { { "Venda", 70170 }, { "Sequencia", seq }, { "Escala", 7170 }, { "DataReserva", new DateTime(2037, 6, 10) },
                    { "Servico", servico }, { "Unidade", Unidade }, { "Localizador", "V" + item }, { "CentroCusto", null } };
                // Guide cost is 30 + seq × 30, so 60 for item 1 and 90 for item 2. The motorist
                // gets 100 each and parking 0.
                contas.GerarContasEscala(contas, distribuicao, linha, 30m + seq * 30m, guia, 2, 10, 8, "FATPAGARGUIA", 90 + seq, 7008, Usuario);
                contas.GerarContasEscala(contas, distribuicao, linha, 100m, motorista, 2, 11, 8, "FATPAGARITEM", 92 + seq, 7008, Usuario);
                contas.GerarContasEscala(contas, distribuicao, linha, 0m, motorista, 2, 11, 8, "FATPAGARESTACIONAMENTO", 94 + seq, 7008, Usuario);
            }
            contas.fechaTransacao();

            // Totals for the escala: guide 60 + 90 = 150, motorist 200, parking 0.
            var valores = new cContas().BuscarValorEscala(7170).Single();
            Assert.Equal((150m, 200m, 0m), ((decimal)valores["valorGuiaAtual"], (decimal)valores["valorMotoristaAtual"], (decimal)valores["valorEstacionamentoAtual"]));
            Assert.Equal(new object[] { 60m, 90m }, new cContas().BuscarListaDistribuida(7170).Select(l => l["valorGuiaAtual"]));
            Assert.All(Contas(70170), c => Assert.Equal(("ESCALA 7170", 7170), ((string)c["dsobservacao"], (int)c["idescala"])));
            string itens = new cContas().BuscaItensDasEscalas(7170, 150m, 200m, 0m, out string operacoes);
            // The items come in no set order.
            Assert.Equal(new[] { item1, item2 }, itens.Split(',').Select(int.Parse).OrderBy(i => i));
            // Only operations that have accounts are listed, quoted for a SQL IN list, so the zero
            // parking left no account.
            Assert.Equal("'FATPAGARGUIA','FATPAGARITEM'", operacoes);
            // Passengers 2 + 3 = 5.
            Assert.Equal(5, new cContas().BuscarQuantidadeTotalPax(7170, "1 = 1"));

            var excluir = new cContas();
            // Deleting the guide accounts of these items also zeroes VLGUIA on the escala's items.
            excluir.DeletarContasMapaPorTipoFornecedor(itens, 7170, guia, "FATPAGARGUIA");
            Assert.Equal(new object[] { "FATPAGARITEM", "FATPAGARITEM" }, Contas(70170).Select(c => c["dsoperacao"]));
            Assert.All(Banco.Consultar("SELECT VLGUIA FROM vendaitens WHERE IDESCALA = 7170"), i => Assert.Equal(0m, i["VLGUIA"]));

            int outra = Conta(70198, "idcreddev", guia);
            var zerar = new cContas();
            // Accounts of escala 7170 lose idescala and move to the transfer supplier. The guide's
            // account outside the escala keeps its creditor.
            zerar.ZeraPgamentosTransporteComEscala(7170, transfer);
            zerar.fechaTransacao();
            Assert.All(Contas(70170), c => Assert.Equal((null, (object)transfer), (c["idescala"], c["idcreddev"])));
            Assert.Equal(guia, LinhaConta(outra)["idcreddev"]);
        }

        [Fact]
        public void grid2_lista_as_contas_da_escala_com_vendas_tipos_e_pago_da_escala()
        {
            Categorias();
            int motorista = Pessoa("MOTORISTA GRID", "FOR");
            // Title type 7011, inserted with its id only when missing, supplies the description
            // expected in titulosdaescala.
            Banco.Executar("IF NOT EXISTS (SELECT 1 FROM tipotitulo WHERE idtipotitulo = 7011) BEGIN SET IDENTITY_INSERT tipotitulo ON; INSERT INTO tipotitulo (idtipotitulo, dstipotitulo) VALUES (7011, 'MOTORISTAS'); SET IDENTITY_INSERT tipotitulo OFF END");
            int servico = Banco.Inserir("servicos", "dsNome", "CITY TOUR", "dsCateg", "R");
            foreach (int venda in new[] { 70171, 70172 })
            {
                Venda(venda, Pessoa("CLIENTE GRID"), "nSistema", 1);
                Item(venda, 1, "IDESCALA", 7171, "IDSERVICO", servico, "NPAX", 2, "DATAAPRESENTACAO", new DateTime(2037, 6, 12), "DDATARESERVA", new DateTime(2037, 5, 12));
                // Each sale gets an 80 motorist payable on escala 7171 with 30 paid.
                Pagar(Conta(venda, "idseqitens", 1, "idescala", 7171, "idcreddev", motorista, "tpconta", 2, "vltitulo", 80m, "idtptitulo", 7011, "dsoperacao", "FATPAGARITEM"), 30m);
            }

            // One row for the whole escala: paid 30 + 30 = 60, total 80 + 80 = 160, pax 2 + 2 = 4.
            // The sql out value carries the escala filter.
            var linhas = new cContas().grid2("2037-06-01", "2037-06-30", "7171", motorista, "", "", 0, 1, "", 40, 0, out string sql).Rows.Cast<DataRow>().ToList();

            var linha = linhas.Single();
            Assert.Equal(("70171, 70172", "MOTORISTAS", 60m, 160m, 4, "CITY TOUR", 7171), ((string)linha["vendasdaescala"], (string)linha["titulosdaescala"], (decimal)linha["vlpagodaescala"],
                (decimal)linha["total"], Convert.ToInt32(linha["totalPax"]), (string)linha["Servico"], (int)linha["idEscala"]));
            Assert.Contains("vIt.IDESCALA in(7171)", sql);
            // The provision lists the two accounts separately, each with 30 paid and 50 open.
            var provisao = new cContas().provisionarContas("2037-06-01", "2037-06-30", motorista, "", 40, "", 0, 1, "", "7171", 0).Rows.Cast<DataRow>().ToList();
            Assert.Equal(new object[] { 70171, 70172 }, provisao.Select(p => p["idvenda"]));
            Assert.All(provisao, p => Assert.Equal((30m, 50m, "MOTORISTAS"), ((decimal)p["VlPago"], (decimal)p["Saldo"], (string)p["TipoTitulo"])));
        }

        [Fact]
        public void selectTitulosAbertosFluxoDeCaixaDiario_poe_o_aberto_de_cada_pessoa_na_coluna_do_seu_vencimento()
        {
            int cliente = Pessoa("CLIENTE DO FLUXO");
            int fornecedor = Pessoa("FORNECEDOR DO FLUXO", "FOR");
            Conta(70180, "idcreddev", cliente, "idtptitulo", 1, "vltitulo", 400m, "vltitulomo", 400m, "dtvencimento", new DateTime(2038, 3, 1));
            Conta(70180, "idcreddev", cliente, "idtptitulo", 1, "vltitulo", 250m, "vltitulomo", 250m, "dtvencimento", new DateTime(2038, 3, 2));
            Pagar(Conta(70180, "idcreddev", fornecedor, "idtptitulo", 1, "tpconta", 2, "vltitulo", 300m, "vltitulomo", 300m, "dtvencimento", new DateTime(2038, 3, 2)), 100m);

            // The last argument is the pivot column list, one bracketed date per day.
            var linhas = new cContas().selectTitulosAbertosFluxoDeCaixaDiario("2038-03-01", "2038-03-02", "1", "1", Unidade.ToString(), "[2038-03-01],[2038-03-02]");

            // Reads one day column from the row of a person and an open or closed flag.
            object Dia(int pessoa, int aberfech, string dia) => linhas.Single(l => (int)l["idpessoa"] == pessoa && (int)l["naberfech"] == aberfech)[dia];
            Assert.Equal((400m, 250m), (Dia(cliente, 0, "2038-03-01"), Dia(cliente, 0, "2038-03-02")));
            Assert.Equal(("RECEBER", "PAGAR"), (linhas.First(l => (int)l["idpessoa"] == cliente)["TC"], linhas.First(l => (int)l["idpessoa"] == fornecedor)["TC"]));
            // The payable shows as −300 in the open row and its 100 paid in the row with naberfech
            // 1. A day without titles gives null.
            Assert.Equal((-300m, 100m, null), (Dia(fornecedor, 0, "2038-03-02"), Dia(fornecedor, 1, "2038-03-02"), Dia(fornecedor, 0, "2038-03-01")));
        }

        [Fact]
        public void gridFechar_Movimento_Contabil_fecha_o_periodo_das_contas_com_movimento_e_o_caixa_passa_a_recusar_a_data()
        {
            Categorias();
            // Unit 704 has a 90 debit and a 30 credit on 7011 inside January, and a 7012 debit in
            // February, outside the period.
            Banco.Inserir("lancamentos", "idunidade", 704, "idreduzido", 7011, "dsoperacao", "D", "vlvalor", 90m, "dtmovimento", new DateTime(2036, 1, 10), "idexterno", 0);
            Banco.Inserir("lancamentos", "idunidade", 704, "idreduzido", 7011, "dsoperacao", "C", "vlvalor", 30m, "dtmovimento", new DateTime(2036, 1, 20), "idexterno", 0);
            Banco.Inserir("lancamentos", "idunidade", 704, "idreduzido", 7012, "dsoperacao", "D", "vlvalor", 5m, "dtmovimento", new DateTime(2036, 2, 1), "idexterno", 0);

            var fechar = new cContas();
            // 7011 comes back with balance 90 − 30 = 60. The commit right after is what makes the
            // close visible to cCaixa.
            var movimento = fechar.gridFechar_Movimento_Contabil("2036-01-01", "2036-01-31", 704, 0).Rows.Cast<DataRow>().Single();
            fechar.fechaTransacao();

            Assert.Equal((7011, 90m, 30m, 60m), ((int)movimento["idcontacontabil"], (decimal)movimento["vlDebito"], (decimal)movimento["vlCredito"], (decimal)movimento["vlSaldo"]));
            var caixa = new cCaixa(null);
            // The cash check returns 1 for a January date on 7011, and 0 for February or for
            // account 7012.
            Assert.Equal((1, 0, 0), (caixa.fncfechaMovimentoContabil(new DateTime(2036, 1, 15), 7011, 704), caixa.fncfechaMovimentoContabil(new DateTime(2036, 2, 15), 7011, 704),
                caixa.fncfechaMovimentoContabil(new DateTime(2036, 1, 15), 7012, 704)));
            caixa.fechaTransacao();
        }

        [Fact]
        public void consultaContasEmissor_e_getValidaComissaoEmissor_dao_ao_emissor_suas_comissoes_sem_baixa_e_o_tipo_de_venda_permitido()
        {
            int emissor = Pessoa("EMISSOR RELATORIO", "USUVE");
            int usuario = Banco.Inserir("usuarios", "nmusuario", "emissor7", "idpessoa", emissor);
            // This user may sell RECEPTIVO and EMISSIVO, so EMISSIVO returns 1 and CORPORATIVO
            // returns 0.
            Banco.Inserir("usuariospermissoes", "idusuario", usuario, "tipovenda", "RECEPTIVO,EMISSIVO");
            Venda(70185, Pessoa("CLIENTE DO EMISSOR"), "nSistema", 1);
            Item(70185, 1, "NTOTALITEM", 300m, "DDATARESERVA", new DateTime(2037, 5, 5), "IDEMISSORITEM", emissor);
            Item(70185, 2, "NTOTALITEM", 100m, "DDATARESERVA", new DateTime(2037, 5, 6), "IDEMISSORITEM", emissor);
            int dolar = Banco.Inserir("moedas", "dsNome", "DOLAR EMISSOR", "dsSimbolo", "U$E");
            // The open commission is in a new currency whose symbol U$E is expected as Moeda. The
            // paid commission is left out.
            int aberta = Conta(70185, "idseqitens", 1, "idcreddev", emissor, "tpconta", 2, "vltitulo", 30m, "dsoperacao", "FATPAGAREMISSOR", "idmoeda", dolar);
            Pagar(Conta(70185, "idseqitens", 2, "idcreddev", emissor, "tpconta", 2, "vltitulo", 10m, "dsoperacao", "FATPAGAREMISSOR"), 10m);

            var comissoes = new cContas().consultaContasEmissor("2037-05-01", "2037-05-31", 0, 1, usuario);

            Assert.Equal(aberta.ToString(), comissoes.Single()["idconta"]);
            // Values come back as formatted text: the payable as −30,00, the item total 300 as the
            // base, and the reservation date as dd/MM/yyyy.
            Assert.Equal(("-30,00", "300,00", "05/05/2037", "U$E"), (comissoes[0]["ntotalitem"], comissoes[0]["nValorBase"], comissoes[0]["dtreserva"], comissoes[0]["Moeda"]));
            // With the fourth argument at 0 the same period returns nothing.
            Assert.Empty(new cContas().consultaContasEmissor("2037-05-01", "2037-05-31", 0, 0, usuario));
            Assert.Equal((1, 0), (new cContas().getValidaComissaoEmissor(emissor.ToString(), "EMISSIVO"), new cContas().getValidaComissaoEmissor(emissor.ToString(), "CORPORATIVO")));
        }

        [Fact]
        public void carregarContasCartoes_lista_as_parcelas_abertas_da_operadora_com_o_bruto_e_a_autorizacao_do_layout()
        {
            int operadora = Pessoa("CIELO SA", "CC");
            Venda(70190, Pessoa("CLIENTE CARTAO"));
            // The authorization '4521' comes back padded to six digits, '004521'.
            int cartao = Banco.Inserir("cartoesdavenda", "IdVenda", 70190, "IdOperadora", operadora, "dsAutorizacao", "4521", "nTaxaCC", 2m, "dsnome", "ANA", "localizador", "LOC9");
            int parcela = Banco.Inserir("cartoesdavendavencimento", "idLancamento", cartao, "dVencimento", new DateTime(2037, 6, 4), "nValorParcela", 100m);
            // The open account of the parcel: title 98 against a gross 100 and a file net of 97.5.
            // The difference is 97.5 − 98 = −0.5.
            int conta = Conta(70190, "idcreddev", operadora, "idCartoesDaVenda", cartao, "idVencimentoParcela", parcela, "vltitulo", 98m, "dsnfautorizacao", "4521", "vlliquidoArq", 97.5m, "idsequenciaparcela", 1);
            // The invoiced account of the same parcel is left out.
            Conta(70190, "idcreddev", operadora, "idCartoesDaVenda", cartao, "idVencimentoParcela", parcela, "nrfatura", 97900);

            var linhas = new cContas().carregarContasCartoes("CIELO", operadora, "", "").Rows.Cast<DataRow>().Where(l => (int)l["idvenda"] == 70190).ToList();

            var linha = linhas.Single();
            Assert.Equal((conta, "004521", 100m, 98m, -0.5m, "LOC9"), ((int)linha["idconta"], (string)linha["dsAutorizacao"], (decimal)linha["vlBruto"], (decimal)linha["vltitulo"], (decimal)linha["vlDiferenca"], (string)linha["nimportadorvenda"]));
            // The layout name REDE gives no rows for this sale.
            Assert.Empty(new cContas().carregarContasCartoes("REDE", operadora, "", "").Rows.Cast<DataRow>().Where(l => (int)l["idvenda"] == 70190));
        }

        [Fact]
        public void gerarContasReembolsoEmissivo_deixa_como_esta_a_conta_do_cliente_ja_paga()
        {
            int conta = Conta(70195);
            Pagar(conta, 100m);
            var vendaPax = new cVendaPax();
            // For a client account that already has a payment, the call returns the same idconta.
            // Its title stays at 100 rather than the 500 passed.
            Assert.Equal(conta, new cContas(vendaPax.trasacao).gerarContasReembolsoEmissivo(vendaPax, "CLIENTE", "1", "3", Unidade.ToString(), "ANA/SOUZA", 70195, "500", "2037-05-15", 0, "ANA SOUZA", 7195, "MARIA", conta, Usuario, 7001));
            vendaPax.fechaTransacao();
            Assert.Equal(100m, LinhaConta(conta)["vltitulo"]);
        }
    }
}
