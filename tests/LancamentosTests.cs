/*
 * Integration tests for cLancamentos, which writes the ledger's double entries and reads them
 * back, run against the database through Banco. Each test builds a fresh Livro with a unit, chart
 * of accounts, accounting parameters, client, supplier, card operator and service. It then inserts
 * sales, items, payments or raw rows and calls a cLancamentos method inside a Banco("lancamentos")
 * transaction that fechaTransacao commits. The results are queried from lancamentos and related
 * tables and checked by side, account, amount and the link between each entry and its
 * counter-entry. Queries filter on the ids, unit or dates that the test itself created.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Seguranca;
using Xunit;
using static Tests.ConsultasCadastrosTests;

namespace Tests
{
    /// <summary>
    /// Expected amounts are decimal literals because the assertions compare boxed column values,
    /// and a boxed decimal 150m is not equal to a boxed int 150.
    /// </summary>
    public class LancamentosTests
    {
        /// <summary>
        /// A unit with its chart of accounts and accounting parameters, a client, a supplier, a
        /// card operator with its financial parameters and a service, all new for each test.
        /// </summary>
        private class Livro
        {
            /// <summary>
            /// Ids returned by Banco.Inserir for the rows the constructor creates. Tests pass them
            /// as foreign keys and compare them with idexterno in the entries.
            /// </summary>
            public int unidade, cliente, fornecedor, operadora, emissor, servico;
            /// <summary>
            /// Account ids. An entry's idreduzido holds one of these, which is what Saldo filters
            /// on.
            /// </summary>
            public int cCliente, cFornecedor, cCaixa, cCartao, cReceita, cDesconto, cRepasse, cJurosDeb, cJurosCred, cProvDeb, cProvCred, cAntecDeb, cAntecCred;
            /// <summary>
            /// Payment groups: the card group reaches cCartao through its category, and the cash
            /// group has none.
            /// </summary>
            public int grupoCartao, grupoDinheiro;

            /// <summary>
            /// The order matters: unidade is set first because Conta stamps idunidade with it, and
            /// the accounts exist before the service and the parameter rows that point at them.
            /// </summary>
            public Livro()
            {
                unidade = Banco.Inserir("unidades", "nmunidade", "UNIDADE LIVRO");
                cCliente = Conta("1120101", "CLIENTES", 1);
                cFornecedor = Conta("2110101", "FORNECEDORES", 1);
                cCaixa = Conta("1110101", "CAIXA", 0);
                cCartao = Conta("1120201", "CARTOES A RECEBER", 1);
                // Accounts given dstipo "R" are the only ones that treeView_DR_MesMes lists in the
                // balance-sheet test; the rest keep the default "A".
                cReceita = Conta("3110101", "RECEITA DE COMISSOES", 0, "R");
                cDesconto = Conta("4110101", "DESCONTOS CONCEDIDOS", 0, "R");
                cRepasse = Conta("2110201", "REPASSES", 0);
                cJurosDeb = Conta("4120101", "TAXAS DE CARTAO", 0, "R");
                cJurosCred = Conta("2110301", "TAXAS DE CARTAO A PAGAR", 0);
                cProvDeb = Conta("4120201", "ANTECIPACAO DE CARTAO", 0, "R");
                cProvCred = Conta("2110401", "ANTECIPACAO A PAGAR", 0);
                cAntecDeb = Conta("4120301", "ANTECIPACAO FATURADA", 0, "R");
                cAntecCred = Conta("2110501", "ANTECIPACAO FATURADA A PAGAR", 0);
                // The client's tpimposto and the categories CLI, FOR, CC and USUVI are the only
                // differences between the four pessoas rows.
                cliente = Banco.Inserir("pessoas", "dsrazao", "CLIENTE DO LIVRO", "tpimposto", "ISS", "idCategoria", "CLI");
                fornecedor = Banco.Inserir("pessoas", "dsrazao", "HOTEL DO LIVRO", "idCategoria", "FOR");
                operadora = Banco.Inserir("pessoas", "dsrazao", "OPERADORA DE CARTAO", "idCategoria", "CC");
                emissor = Banco.Inserir("pessoas", "dsrazao", "EMISSOR DO LIVRO", "idCategoria", "USUVI");
                Banco.Inserir("usuarios", "idpessoa", emissor, "nmusuario", "emissor");
                // The service posts its revenue on cReceita, the account that receives the
                // commission credits in the posting tests.
                servico = Banco.Inserir("servicos", "dsNome", "HOSPEDAGEM", "dsCateg", "H", "ncontacon", cReceita);
                // The category "CC" plus the unit id keeps each test's card category unique. The
                // tipocategoria row below maps it to cCartao, which is why card payments land on
                // that account.
                grupoCartao = Banco.Inserir("agrupamentopagamento", "dsAgrupamento", "CARTAO DE CREDITO", "tpCategoria", "CC" + unidade);
                // With a null category, cash payments name their account themselves through
                // idContaContabil.
                grupoDinheiro = Banco.Inserir("agrupamentopagamento", "dsAgrupamento", "DINHEIRO", "tpCategoria", null);
                Banco.Inserir("tipocategoria", "siglatpcategoria", "CC" + unidade, "idcontacontabil", cCartao);
                // Financial parameters are keyed by unit and operator. A card paid through a
                // person without this row makes the posting throw, as the fourth test shows.
                Banco.Inserir("parametroscontabeis_financeira", "idempresa", unidade, "idpessoa", operadora,
                    "nContaDebitoJuros", cJurosDeb, "nContaCreditoJuros", cJurosCred, "nContaDebitoProvisao", cProvDeb, "nContaCreditoProvisao", cProvCred);
                // The unit's main parameters. Unused accounts are 0, and some tests later set
                // nBonus, nDifeCambio or idcancelamento with an UPDATE before they post.
                Banco.Inserir("parametroscontabeis", "IdUnidade", unidade, "idempresa", unidade, "nCliente", cCliente, "nFornece", cFornecedor,
                    "nCaixa", cCaixa, "nCheques", 0, "nCartaoCC", cCartao, "nTaxasCC", cJurosDeb, "nDescConceVendas", cDesconto,
                    "nContaJurosProvisao", cAntecDeb, "ncontaJurosProvisaoCredito", cAntecCred, "nComRepasse", cRepasse,
                    "nBrindes", 0, "nPromotor", 0, "nComPromotor", 0, "nComComercial", 0, "nComEmissor", 0, "nComEmissorExterno", 0,
                    "nBonus", 0, "nForBonus", 0, "nComissaoBonus", 0, "nAdicDespesaEmissor", 0, "dsGerarContasPagoDinheiro", 0, "nForIRRF", 0,
                    "nContaCreditoProvisao", 0, "nContaDebitoProvisao", 0, "nDifeCambio", 0);
            }

            /// <summary>
            /// Inserts an account of the unit and returns its id. flexterno and dstipo are stored
            /// as given, with "A" as the default type.
            /// </summary>
            public int Conta(string codigo, string nome, int flexterno, string tipo = "A") =>
                Banco.Inserir("contascontabeis", "dscodcontabil", codigo, "nmcontacontabil", nome, "flexterno", flexterno, "dstipo", tipo, "idunidade", unidade);

            /// <summary>A sale of the unit's client issued on the date, with the given header columns.</summary>
            public int Venda(DateTime emissao, int nSistema, params object[] colunas)
            {
                // Header defaults with idVenda 0. Any of them can be replaced through colunas:
                // tests set nPerAntecVenda, IdPacote, nSituacao or dDataPagamentoEmissor this way.
                // The accounting date is always the issue date.
                int cod = Inserir("vendames", colunas, "idVenda", 0, "idCliente", cliente, "idEmissor", emissor, "idEmpresa", unidade, "nSistema", nSistema,
                    "dDataEmissao", emissao, "dDataContabil", emissao, "nNotaFiscal", 0, "idCentroCusto", 1, "nPagoCreditoLoja", 0m,
                    "nValorRepasse", 0m, "nPerAntecVenda", 0m, "nPagoDinheiro", 0m, "nPagoChequesPre", 0m);
                // idVenda is derived from the generated codVenda after the insert. For example,
                // codVenda 12 gives idVenda 800012.
                Banco.Executar("UPDATE vendames SET idVenda = codVenda + 800000 WHERE codVenda = " + cod);
                // Returns idVenda, not codVenda. Items, payments, travellers and entries
                // (idlancamentodavenda) are all keyed by this value.
                return cod + 800000;
            }

            /// <summary>An item of the sale with every amount the posting reads at 0 unless given.</summary>
            public int Item(int venda, int seq, params object[] colunas)
            {
                // Every item has the Livro's supplier, service and unit, currency 1 and type
                // FATURADO. DATAAPRESENTACAO 10 March is the date later found as dtCompetencia on
                // an inbound sale's entries.
                var padroes = new List<object> { "IDVENDA", venda, "IDSEQITENS", seq, "IDFORNECEDOR", fornecedor, "IDSERVICO", servico, "IDMOEDA", 1,
                    "IDUNIDADE", unidade, "TIPOVENDA", "FATURADO", "NQUANTIDADE", 1, "DDATARESERVA", new DateTime(2026, 3, 2),
                    "DATAAPRESENTACAO", new DateTime(2026, 3, 10), "idEmissorItem", emissor };
                // Each amount that the posting reads is set to a decimal 0m, so a test names only
                // the amounts it needs and no NULL reaches the arithmetic.
                foreach (string c in new[] { "NVALORDESCONTO", "NPAGODIRETO", "NCOMISSAOEMPRESA", "NCOMISSAOREPASSE", "NRAV", "NDIFERENCACAMBIO",
                    "NADICLUCRO", "NADICDESPESA", "NADICBRINDES", "NCOMISSAOPROMOTOR", "NCOMISSAOCOMERCIAL", "NADICBONUS", "NCOMISSAOEMISSOR",
                    "NVALORIRRF", "NVALORIOF", "NADICEXTRASLUCRO", "NTOTALITEM", "NTOTALNET", "NTAXAANTECCCEMPRESA", "NTAXACCEMPRESA", "NCOMISSAOREPASSEMO" })
                {
                    padroes.Add(c);
                    padroes.Add(0m);
                }
                // The caller's columns replace these defaults by name. The returned id is the
                // item's IDITEM, which tests compare with iditem in the entries.
                return Inserir("vendaitens", colunas, padroes.ToArray());
            }

            /// <summary>A payment of the sale (cartoesdavenda).</summary>
            public int Pagamento(int venda, DateTime emissao, int tpConta, decimal valor, params object[] colunas) =>
                Inserir("cartoesdavenda", colunas, "IdVenda", venda, "dDataEmissao", emissao, "tpConta", tpConta, "nValorCartao", valor, "nValorCartaoMO", 0m,
                    "nValorLiquido", valor, "nValorLiquidoMO", 0m, "nCambio", 1m, "juros", 0m, "nTaxaCC", 0m, "nTaxaAntecip", 0m, "idMoeda", 1,
                    "dsnome", "PAGADOR", "dsautorizacao", "AUT1");
        }

        /// <summary>Inserts a row with the default columns, each replaced by the given column of the same name.</summary>
        private static int Inserir(string tabela, object[] colunas, params object[] padroes)
        {
            // Keys ignore case, so a column given in any spelling replaces its default instead of
            // being sent twice.
            var valores = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            // The defaults go in first and the caller's columns second, so the later value wins.
            // For example, Item(v, 1, "NTOTALITEM", 1000m) stores 1000 over the default 0m. A
            // column that is not among the defaults is added.
            foreach (var lista in new[] { padroes, colunas })
            {
                // Both arrays are read as name/value pairs, so each must have an even length with
                // a string at every even index.
                for (int i = 0; i < lista.Length; i += 2)
                {
                    valores[(string)lista[i]] = lista[i + 1];
                }
            }
            // The pairs are flattened back into name, value, name, value for Banco.Inserir, and
            // its int result is returned.
            return Banco.Inserir(tabela, valores.SelectMany(v => new[] { v.Key, v.Value }).ToArray());
        }

        /// <summary>Runs the posting of the sale in a transaction of its own and commits it.</summary>
        private static void Contabilizar(int venda, int iditemalterado = 0)
        {
            // Each posting gets its own Banco. The same trasacao goes to the cLancamentos
            // constructor and to the method, so all their writes share one transaction.
            using (var banco = new Banco("lancamentos"))
            {
                // iditemalterado 0 posts the whole sale, while an item id reposts that item only.
                // The first and fifth tests use this to show that the other entries are left in
                // place.
                new cLancamentos(banco.trasacao).incluiLancamentosVendaMes(venda.ToString(), banco.trasacao, "1", iditemalterado);
                // This is reached only when the posting returns. When it throws, as in the
                // operator test, Assert.Empty finds no entries of the sale afterwards.
                banco.fechaTransacao();
            }
        }

        /// <summary>
        /// Every entry of a sale, matched on idlancamentodavenda (the idVenda from Venda) and
        /// ordered by idlancamento.
        /// </summary>
        private static List<Dictionary<string, object>> Lancamentos(int venda) =>
            Banco.Consultar("SELECT * FROM lancamentos WHERE idlancamentodavenda = " + venda + " ORDER BY idlancamento");

        /// <summary>
        /// Total of one side, "D" or "C". The casts require dsoperacao to be a string and vlvalor a
        /// non-null decimal in every row.
        /// </summary>
        private static decimal Soma(IEnumerable<Dictionary<string, object>> linhas, string operacao) =>
            linhas.Where(l => (string)l["dsoperacao"] == operacao).Sum(l => (decimal)l["vlvalor"]);

        /// <summary>The sum of the sale's entries on the account and side.</summary>
        private static decimal Saldo(List<Dictionary<string, object>> linhas, int conta, string operacao) =>
            linhas.Where(l => (int)l["idreduzido"] == conta && (string)l["dsoperacao"] == operacao).Sum(l => (decimal)l["vlvalor"]);

        /// <summary>
        /// One item of 1000 (800 net to the supplier, 200 commission) is paid with 600 by card, 100
        /// by a returned card and 300 in cash. The entries must balance, put each payment on its
        /// account, charge the card rate and advance, and leave the client owing the rest.
        /// </summary>
        [Fact]
        public void incluiLancamentosVendaMes_lanca_a_venda_em_partidas_dobradas_por_forma_de_pagamento_e_taxa_do_cartao()
        {
            var livro = new Livro();
            var emissao = new DateTime(2026, 3, 2);
            int venda = livro.Venda(emissao, 0);
            int item = livro.Item(venda, 1, "NTOTALITEM", 1000m, "NTOTALNET", 800m, "NCOMISSAOEMPRESA", 200m);
            // tpConta 1 is a card paid, and the next line's tpConta 2 is a card returned. Both go
            // through the operator that has financial parameters, with a 2.5% card rate and a 2%
            // advance rate.
            livro.Pagamento(venda, emissao, 1, 600m, "IdOperadora", livro.operadora, "idAgrupamentoPagamento", livro.grupoCartao, "nTaxaCC", 2.5m, "nTaxaAntecip", 2m);
            livro.Pagamento(venda, emissao, 2, 100m, "IdOperadora", livro.operadora, "idAgrupamentoPagamento", livro.grupoCartao, "nTaxaCC", 2.5m, "nTaxaAntecip", 2m);
            // Cash names cCaixa through idContaContabil, since the cash group has no category to
            // map it.
            livro.Pagamento(venda, emissao, 1, 300m, "idContaContabil", livro.cCaixa, "idAgrupamentoPagamento", livro.grupoDinheiro);

            Contabilizar(venda);

            var linhas = Lancamentos(venda);
            // Debits: card 600 + cash 300 + client 200 + rate 15 on the card paid + rate 2.5
            // reversed for the card returned + advance 14 = 1131.5. Credits reach the same total:
            // returned card 100 + 2.5 + payable rate 15 + payable advance 14 + supplier 800 +
            // commission 200.
            Assert.Equal(1131.5m, Soma(linhas, "D"));
            Assert.Equal(Soma(linhas, "D"), Soma(linhas, "C"));
            // The card group's account takes the card paid (debit) and the card returned (credit).
            Assert.Equal(600m, Saldo(linhas, livro.cCartao, "D"));
            Assert.Equal(100m, Saldo(linhas, livro.cCartao, "C"));
            // Card rate (2.5% of the card) and advance (2% of the net), the returned card's rate on the other sides.
            Assert.Equal(new[] { 15m, 2.5m }, new[] { Saldo(linhas, livro.cJurosDeb, "D"), Saldo(linhas, livro.cJurosDeb, "C") });
            Assert.Equal(new[] { 15m, 2.5m }, new[] { Saldo(linhas, livro.cJurosCred, "C"), Saldo(linhas, livro.cJurosCred, "D") });
            // The advance is 2% of each card's nValorLiquido, 12 + 2. Unlike the rate, the
            // returned card's advance is on the same sides as the paid card's.
            Assert.Equal(new[] { 14m, 14m }, new[] { Saldo(linhas, livro.cProvDeb, "D"), Saldo(linhas, livro.cProvCred, "C") });
            Assert.Equal(300m, Saldo(linhas, livro.cCaixa, "D"));
            // The supplier's net and the company's commission, and the customer owes what was not paid: 1000 - 600 + 100 - 300.
            Assert.Equal(800m, Saldo(linhas, livro.cFornecedor, "C"));
            Assert.Equal(200m, Saldo(linhas, livro.cReceita, "C"));
            // Single also proves that the sale gets exactly one receivable. It is a debit on the
            // client's account with the client as idexterno and tagged RECEBERFATURADO.
            var receber = linhas.Single(l => (int)l["idreduzido"] == livro.cCliente);
            Assert.Equal(new object[] { "D", 200m, livro.cliente, "RECEBERFATURADO" }, new[] { receber["dsoperacao"], receber["vlvalor"], receber["idexterno"], receber["dsoperacaocontas"] });

            // Reposting the item leaves the sale-level entries alone.
            Contabilizar(venda, item);
            // After the item repost, the sale-level receivable is still single rather than
            // duplicated.
            Assert.Single(Lancamentos(venda), l => (string)l["dsoperacaocontas"] == "RECEBERFATURADO");

            // A cash payment of tpConta 3 goes to the customer account.
            int maior = livro.Venda(emissao, 0);
            livro.Item(maior, 1, "NTOTALITEM", 100m, "NTOTALNET", 100m);
            // The payment names cCaixa in idContaContabil. The assertion finds its entry by the
            // "PAGTO MAIOR" complement and expects cCliente all the same.
            livro.Pagamento(maior, emissao, 3, 20m, "idContaContabil", livro.cCaixa, "idAgrupamentoPagamento", livro.grupoDinheiro);
            Contabilizar(maior);
            Assert.Equal(livro.cCliente, Lancamentos(maior).Single(l => ((string)l["dscomplemento"]).Contains("PAGTO MAIOR"))["idreduzido"]);
        }

        /// <summary>
        /// Item 1 carries RAV 10 and a 10 transfer commission. Item 2 has no total, a net of -50
        /// and a commission of 50. The one cash payment has juros set to null, and the entries must
        /// still balance.
        /// </summary>
        [Fact]
        public void incluiLancamentosVendaMes_fecha_as_partidas_com_rav_net_negativo_e_juros_nulo()
        {
            var livro = new Livro();
            var emissao = new DateTime(2026, 3, 2);
            int venda = livro.Venda(emissao, 0);
            livro.Item(venda, 1, "NTOTALITEM", 100m, "NTOTALNET", 80m, "NCOMISSAOEMPRESA", 20m, "NCOMISSAOREPASSE", 10m, "NRAV", 10m);
            livro.Item(venda, 2, "NTOTALNET", -50m, "NCOMISSAOEMPRESA", 50m);
            // juros is null here, replacing the default 0m, so the posting runs with no rate value
            // at all.
            livro.Pagamento(venda, emissao, 1, 100m, "idContaContabil", livro.cCaixa, "idAgrupamentoPagamento", livro.grupoDinheiro, "juros", null);

            Contabilizar(venda);

            var linhas = Lancamentos(venda);
            // The RAV credited to the customer is debited to the transfer account, and the negative net is a debit of 50 to the supplier.
            Assert.Equal(new[] { 10m, 50m }, new[] { Saldo(linhas, livro.cRepasse, "D"), Saldo(linhas, livro.cFornecedor, "D") });
            Assert.Equal(Soma(linhas, "D"), Soma(linhas, "C"));
        }

        /// <summary>
        /// With the parameter faturadotabelacv on, the bonus is posted per item, and the invoiced
        /// advance of 2% on the sale is posted once rather than once per payment.
        /// </summary>
        [Fact]
        public void incluiLancamentosVendaMes_com_faturadotabelacv_lanca_o_bonus_por_item_e_a_antecipacao_faturada_uma_vez()
        {
            var livro = new Livro();
            // A bonus account is created and written into the unit's nBonus, which Livro left at
            // 0.
            int cBonus = livro.Conta("4150101", "BONUS", 0, "R");
            Banco.Executar("UPDATE parametroscontabeis SET nBonus = " + cBonus + " WHERE IdUnidade = " + livro.unidade);
            var emissao = new DateTime(2026, 3, 2);
            int venda = livro.Venda(emissao, 0, "nPerAntecVenda", 2m);
            livro.Item(venda, 1, "NTOTALITEM", 500m, "NTOTALNET", 500m, "NADICBONUS", 30m, "NCOMISSAOREPASSEMO", 10m);
            livro.Pagamento(venda, emissao, 1, 300m, "idContaContabil", livro.cCaixa, "idAgrupamentoPagamento", livro.grupoDinheiro);
            // The second payment is in currency 2, yet its 200 still counts toward the advance
            // base: 300 + 200.
            livro.Pagamento(venda, emissao, 1, 200m, "idContaContabil", livro.cCaixa, "idAgrupamentoPagamento", livro.grupoDinheiro, "idMoeda", 2);

            // The posting runs inside a ContasTests.Parametro scope for faturadotabelacv with
            // value 1.
            using (new ContasTests.Parametro("faturadotabelacv", "1"))
            {
                Contabilizar(venda);
            }

            var linhas = Lancamentos(venda);
            // One item with NADICBONUS 30 gives exactly one entry on the bonus account.
            Assert.Single(linhas, l => (int)l["idreduzido"] == cBonus);
            // (300 + 200 - 10) x 2 / 100, the transfer taken once.
            Assert.Equal(9.8m, Saldo(linhas, livro.cAntecDeb, "D"));
        }

        /// <summary>
        /// A card paid through a person with no parametroscontabeis_financeira row makes the
        /// posting throw with a message naming that person, and no entries of the sale remain.
        /// </summary>
        [Fact]
        public void incluiLancamentosVendaMes_sem_parametros_financeiros_da_operadora_desiste_da_venda()
        {
            var livro = new Livro();
            var emissao = new DateTime(2026, 3, 2);
            int venda = livro.Venda(emissao, 0);
            livro.Item(venda, 1, "NTOTALITEM", 500m, "NTOTALNET", 450m, "NCOMISSAOEMPRESA", 50m);
            // This person has no financial parameters, unlike livro.operadora, so the card payment
            // below finds none.
            int outra = Banco.Inserir("pessoas", "dsrazao", "BANDEIRA SEM CADASTRO");
            livro.Pagamento(venda, emissao, 1, 500m, "IdOperadora", outra, "idAgrupamentoPagamento", livro.grupoCartao, "nTaxaCC", 3m);

            var erro = Assert.Throws<Exception>(() => Contabilizar(venda));

            // The message begins with "#" and carries the person's dsrazao, and it is compared
            // exactly.
            Assert.Equal("#Não tem cadastros contabeis financeiros para o pagamento BANDEIRA SEM CADASTRO.", erro.Message);
            Assert.Empty(Lancamentos(venda));
        }

        /// <summary>
        /// On an inbound sale (nSistema 1), each item's three entries can be reposted alone.
        /// deletaLancamento followed by a full posting replaces every generated entry but keeps
        /// settlement rows.
        /// </summary>
        [Fact]
        public void Relancar_um_item_ou_a_venda_substitui_os_lancamentos_anteriores()
        {
            var livro = new Livro();
            int venda = livro.Venda(new DateTime(2026, 3, 2), 1);
            int item1 = livro.Item(venda, 1, "NTOTALITEM", 500m, "NTOTALNET", 400m, "NCOMISSAOEMPRESA", 100m);
            int item2 = livro.Item(venda, 2, "NTOTALITEM", 300m, "NTOTALNET", 250m, "NCOMISSAOEMPRESA", 50m);
            Contabilizar(venda);
            var antes = Lancamentos(venda);
            // Inbound (nSistema 1): per item the commission, the supplier's net and the customer's receivable, on the item's dates.
            Assert.Equal(new[] { 3, 3 }, new[] { antes.Count(l => (int?)l["iditem"] == item1), antes.Count(l => (int?)l["iditem"] == item2) });
            // The debits are the two receivables, 500 + 300. The commission and the supplier net
            // are the credits.
            Assert.Equal(800m, Soma(antes, "D"));
            Assert.Equal(Soma(antes, "D"), Soma(antes, "C"));
            // dtCompetencia comes from the item's DATAAPRESENTACAO default of 10 March, not from
            // the sale's issue date of 2 March.
            Assert.All(antes, l => Assert.Equal(new DateTime(2026, 3, 10), l["dtCompetencia"]));

            // Item 1 becomes net 350 with commission 150, and its total of 500 is unchanged.
            Banco.Executar("UPDATE vendaitens SET NTOTALNET = 350, NCOMISSAOEMPRESA = 150 WHERE IDITEM = " + item1);
            Contabilizar(venda, item1);

            var depois = Lancamentos(venda);
            var doItem2 = antes.Where(l => (int?)l["iditem"] == item2).Select(l => l["idlancamento"]);
            // Item 2's entry ids are identical before and after, so reposting item 1 neither
            // deleted nor rewrote them.
            Assert.Equal(doItem2, depois.Where(l => (int?)l["iditem"] == item2).Select(l => l["idlancamento"]));
            var doItem1 = depois.Where(l => (int?)l["iditem"] == item1).ToList();
            Assert.Equal(3, doItem1.Count);
            // The new commission of 150 is credited to revenue, and the FATPAGARITEM entry carries
            // the new supplier payable of 350.
            Assert.Equal(new object[] { 150m, 350m }, new object[] { Saldo(doItem1, livro.cReceita, "C"), doItem1.Single(l => (string)l["dsoperacaocontas"] == "FATPAGARITEM")["vlvalor"] });
            Assert.Equal(Soma(depois, "D"), Soma(depois, "C"));

            // The whole sale is posted again after deletaLancamento, which keeps the entries of a settlement.
            int baixa = Banco.Inserir("lancamentos", "idlancamentodavenda", venda, "dssistemagerou", "S", "idpagamento", 77, "dsoperacao", "D", "vlvalor", 800m);
            using (var banco = new Banco("lancamentos"))
            {
                var lancamentos = new cLancamentos(banco.trasacao);
                // The delete and the repost run on one instance and one transaction, and they are
                // committed together.
                lancamentos.deletaLancamento(venda, false);
                lancamentos.incluiLancamentosVendaMes(venda.ToString(), banco.trasacao, "1");
                banco.fechaTransacao();
            }
            var refeitos = Lancamentos(venda);
            // Six new entries, three per item, plus the kept settlement row.
            Assert.Equal(7, refeitos.Count);
            Assert.Contains(baixa, refeitos.Select(l => (int)l["idlancamento"]));
            // Apart from the settlement, no id read before the delete is found again, so every
            // generated entry was written anew.
            Assert.DoesNotContain(refeitos, l => depois.Any(d => d["idlancamento"].Equals(l["idlancamento"]) && (int)l["idlancamento"] != baixa));
        }

        private static Dictionary<string, object> Lancamento(int id) =>
            Banco.Consultar("SELECT * FROM lancamentos WHERE idlancamento = " + id).Single();

        /// <summary>
        /// LancamentoDebito and LancamentoCredito each write one side and expose the new id in
        /// chave. LancamentoContraPartida then links the pair both ways.
        /// </summary>
        [Fact]
        public void LancamentoDebito_LancamentoCredito_e_LancamentoContraPartida_gravam_as_duas_partidas_ligadas()
        {
            var livro = new Livro();
            int debito, credito, semPartida;
            using (var banco = new Banco("lancamentos"))
            {
                var d = new cLancamentos(banco.trasacao);
                var c = new cLancamentos(banco.trasacao);
                var cp = new cLancamentos(banco.trasacao);
                // The debit is written first because the credit takes d.chave as the id of its
                // counter-entry.
                d.LancamentoDebito(d, livro.cCaixa, "1110101", livro.cCliente, livro.unidade, "1120101", livro.cliente, livro.unidade, "RECEBIMENTO", 150.75m, 1, idconta: 990044, nrparcela: 2);
                c.LancamentoCredito(c, livro.cCaixa, "1110101", livro.cCliente, livro.unidade, "1120101", livro.cliente, livro.unidade, "RECEBIMENTO", 150.75m, d.chave, 1, idconta: 990044, nrparcela: 2);
                // It is given the credit's id and then the debit's. Afterwards the debit's
                // idlancamentocpartida holds the credit, as checked below.
                cp.LancamentoContraPartida(cp, c.chave, d.chave, 1);
                debito = d.chave;
                credito = c.chave;
                // Without the debit's id the credit is written with no counter-entry.
                var s = new cLancamentos(banco.trasacao);
                s.LancamentoCredito(s, livro.cCaixa, "1110101", livro.cCliente, livro.unidade, "1120101", livro.cliente, livro.unidade, "SEM PARTIDA", 10m, "", 1);
                semPartida = s.chave;
                banco.fechaTransacao();
            }

            var ld = Lancamento(debito);
            var lc = Lancamento(credito);
            // The debit is on cCaixa against cCliente, with the client as external person, and it
            // keeps idconta 990044 and parcel 2 from the named arguments.
            Assert.Equal(new object[] { "D", 150.75m, livro.cCaixa, livro.cCliente, livro.cliente, credito, 990044, 2 },
                new[] { ld["dsoperacao"], ld["vlvalor"], ld["idreduzido"], ld["idreduzidocpartida"], ld["idexterno"], ld["idlancamentocpartida"], ld["idconta"], ld["nrparcela"] });
            // The credit is on the second account, cCliente, against cCaixa. The client is in
            // idexternocpartida and the code "1120101" in idcontacontabil.
            Assert.Equal(new object[] { "C", 150.75m, livro.cCliente, livro.cCaixa, livro.cliente, debito, "1120101" },
                new[] { lc["dsoperacao"], lc["vlvalor"], lc["idreduzido"], lc["idreduzidocpartida"], lc["idexternocpartida"], lc["idlancamentocpartida"], lc["idcontacontabil"] });
            Assert.Null(Lancamento(semPartida)["idlancamentocpartida"]);
        }

        /// <summary>
        /// Tax and vehicle titles are written with title id, split flag and the value of the other
        /// splits. The vehicle method takes its amounts as strings with a decimal comma.
        /// </summary>
        [Fact]
        public void LancamentosImpostos_e_LancamentosVeiculos_gravam_o_titulo_com_o_rateio()
        {
            var livro = new Livro();
            int imposto, veiculo;
            using (var banco = new Banco("lancamentos"))
            {
                var l = new cLancamentos(banco.trasacao);
                // The doubles 37.5 and 12.5 come back as decimal vlvalor and vloutrosrateios. The
                // 9 is read back as idtitulo and the following 1 as flrateio.
                l.LancamentosImpostos(l, livro.unidade, new DateTime(2026, 4, 5), "ISS TITULO 9", "", 37.5, "4110101", livro.cDesconto, 0, 0, 37.5, 1m, "D", 1, 9, 1, 12.5, livro.cCaixa.ToString());
                imposto = l.chave;
                // chave is read before AllClean and again after the second call, giving one id per
                // entry.
                l.AllClean();
                // "1234,56" is read as 1234.56 for both vlvalor and vlvalormo. This entry is a
                // credit on title 10 with split flag 0.
                l.LancamentosVeiculos(l, livro.unidade, new DateTime(2026, 4, 6), "IPVA", "", "1234,56", "4110101", livro.cDesconto, 0, 0, "1234,56", 1m, "C", 1, 10, 0, "0", livro.cCaixa.ToString());
                veiculo = l.chave;
                banco.fechaTransacao();
            }

            var li = Lancamento(imposto);
            Assert.Equal(new object[] { "D", 37.5m, 9, 1, 12.5m, new DateTime(2026, 4, 5), livro.cCaixa },
                new[] { li["dsoperacao"], li["vlvalor"], li["idtitulo"], li["flrateio"], li["vloutrosrateios"], li["dtCompetencia"], li["idreduzidocpartida"] });
            var lv = Lancamento(veiculo);
            Assert.Equal(new object[] { "C", 1234.56m, 1234.56m, 10 }, new[] { lv["dsoperacao"], lv["vlvalor"], lv["vlvalormo"], lv["idtitulo"] });
        }

        /// <summary>
        /// A partial supplier payment debits the supplier with the net after exchange, credits the
        /// bank with the amount paid, and puts the difference on the exchange-variation account.
        /// </summary>
        [Fact]
        public void LancamentoPagamentoParcial_paga_o_fornecedor_pelo_net_cambiado_e_lanca_a_diferenca_de_cambio()
        {
            var livro = new Livro();
            // The unit's nDifeCambio points at a new result account, which the third entry must
            // use.
            int cDifCambio = livro.Conta("4130101", "VARIACAO CAMBIAL", 0, "R");
            Banco.Executar("UPDATE parametroscontabeis SET nDifeCambio = " + cDifCambio + " WHERE IdUnidade = " + livro.unidade);
            // The sale's IdPacote 31 reappears as idservico on the supplier's entry.
            int venda = livro.Venda(new DateTime(2026, 3, 2), 0, "IdPacote", 31);
            int item = livro.Item(venda, 1, "NTOTALITEM", 600m, "NTOTALNET", 500m);
            using (var banco = new Banco("lancamentos"))
            {
                var t = banco.trasacao;
                // These local functions reload the sale, item and parameters for each call, all
                // within transaction t.
                cVendasMes VendaCarregada() { var v = new cVendasMes(t); v.addWhere("idVenda", venda); v.CarregarObj(); return v; }
                cVendaItensEmissivo ItemCarregado() { var i = new cVendaItensEmissivo(t); i.addWhere("IDITEM", item); i.CarregarObj(); return i; }
                cParametrosContabeis Parametros() { var p = new cParametrosContabeis(t); p.carregarParametros(livro.unidade); return p; }
                var l = new cLancamentos(t);
                // A rate of 0 is taken as 1.
                l.LancamentoPagamentoParcial(t, VendaCarregada(), ItemCarregado(), Parametros(), 501, "PAGTO PARCIAL", "", new DateTime(2026, 4, 1), 500m, 500m, 0m, 1, livro.cCaixa, false, 0m, 0, 480m);
                // With the flag true and 20, the call adds only one more entry: the difference 500
                // - 480 = 20 as a debit on the exchange account.
                l.LancamentoPagamentoParcial(t, VendaCarregada(), ItemCarregado(), Parametros(), 501, "PAGTO PARCIAL", "", new DateTime(2026, 4, 1), 20m, 20m, 0m, 1, livro.cCaixa, true, 20m, livro.cCaixa, 0m);
                banco.fechaTransacao();
            }

            var linhas = Banco.Consultar("SELECT * FROM lancamentos WHERE idpagamentopax = 501 AND idvenda = " + venda + " ORDER BY idlancamento");
            Assert.Equal(new[] { "D", "C", "D" }, linhas.Select(l => (string)l["dsoperacao"]));
            Assert.Equal(new[] { livro.cFornecedor, livro.cCaixa, cDifCambio }, linhas.Select(l => (int)l["idreduzido"]));
            Assert.Equal(new[] { 480m, 500m, 20m }, linhas.Select(l => (decimal)l["vlvalor"]));
            // The supplier debit carries the supplier, rate 1 for the 0 given, package 31, and the
            // credit as counter-entry.
            Assert.Equal(new object[] { livro.fornecedor, 1m, 31, linhas[1]["idlancamento"] },
                new[] { linhas[0]["idexterno"], linhas[0]["vlcambio"], linhas[0]["idservico"], linhas[0]["idlancamentocpartida"] });
            Assert.Equal(linhas[0]["idlancamento"], linhas[1]["idlancamentocpartida"]);
        }

        /// <summary>
        /// Cancelled parcels are grouped by idlancorigem. Each origin becomes one debit on the
        /// cancellation account for the sum of its parcels, with a linked credit on its bank's
        /// account.
        /// </summary>
        [Fact]
        public void CancelaLancamentos_estorna_cada_lancamento_de_origem_pela_soma_das_suas_parcelas()
        {
            var livro = new Livro();
            int cCancelamento = livro.Conta("4140101", "CANCELAMENTOS", 0, "R");
            Banco.Executar("UPDATE parametroscontabeis SET idcancelamento = " + cCancelamento + " WHERE IdUnidade = " + livro.unidade);
            int cBanco = livro.Conta("1110201", "BANCO DO LIVRO", 0);
            int idbanco = Banco.Inserir("bancos", "dsbanco", "BANCO DO LIVRO", "idcontacontabil", cBanco, "idunidade", livro.unidade);
            int cBanco2 = livro.Conta("1110202", "BANCO DOIS", 0);
            int idbanco2 = Banco.Inserir("bancos", "dsbanco", "BANCO DOIS", "idcontacontabil", cBanco2, "idunidade", livro.unidade);
            // Typed columns for the parcels: unit, origin entry, parcel value, bank and person.
            var parcelas = new System.Data.DataTable();
            foreach (var (coluna, tipo) in new[] { ("idunidade", typeof(int)), ("idlancorigem", typeof(int)), ("vlparcela", typeof(decimal)), ("idbanco", typeof(int)), ("idpessoa", typeof(int)) })
            {
                parcelas.Columns.Add(coluna, tipo);
            }
            parcelas.Rows.Add(livro.unidade, 9802, 70m, idbanco2, livro.fornecedor);
            parcelas.Rows.Add(livro.unidade, 9801, 100m, idbanco, livro.cliente);
            // A parcel without an origin. The assertions below look only at origins 9801 and 9802.
            parcelas.Rows.Add(livro.unidade, DBNull.Value, 999m, idbanco, livro.cliente);
            // Origin 9801 now totals 100 + 50 = 150.
            parcelas.Rows.Add(livro.unidade, 9801, 50m, idbanco, livro.cliente);
            using (var banco = new Banco("lancamentos"))
            {
                var t = banco.trasacao;
                new cLancamentos(t).CancelaLancamentos(new cLancamentos(t), new cLancamentos(t), new cLancamentos(t), parcelas, 1, livro.unidade);
                banco.fechaTransacao();
            }

            // The debit carries the origin; the credit (LancamentoCredito leaves idlancorigem out) is its counter-entry.
            var debitos = Banco.Consultar("SELECT * FROM lancamentos WHERE idlancorigem IN (9801, 9802) AND idunidade = " + livro.unidade + " ORDER BY idlancamento");
            // 9801 is posted before 9802 even though 9802's parcel is the first row. The "0.00"
            // format and the comma in the expected text depend on a culture whose decimal
            // separator is a comma.
            Assert.Equal(new[] { "D9801:150,00", "D9802:70,00" }, debitos.Select(l => l["dsoperacao"] + l["idlancorigem"].ToString() + ":" + ((decimal)l["vlvalor"]).ToString("0.00")));
            // Each origin is posted on its own parcels' bank and person.
            Assert.Equal(new object[] { livro.cliente, livro.fornecedor }, debitos.Select(d => d["idexterno"]));
            Assert.All(debitos, d =>
            {
                var c = Lancamento((int)d["idlancamentocpartida"]);
                // Each credit is on the bank account of its origin's parcels (idbanco to cBanco,
                // idbanco2 to cBanco2), against the cancellation account, and points back at its
                // debit.
                Assert.Equal(new object[] { "C", d["vlvalor"], (int)d["idlancorigem"] == 9801 ? cBanco : cBanco2, cCancelamento, d["idlancamento"] }, new[] { c["dsoperacao"], c["vlvalor"], c["idreduzido"], c["idreduzidocpartida"], c["idlancamentocpartida"] });
                Assert.Equal(cCancelamento, d["idreduzido"]);
            });
        }

        /// <summary>A manual entry (dssistemagerou N) of the unit.</summary>
        private static int Manual(Livro livro, DateTime data, string operacao, int conta, decimal valor, string complemento, params object[] colunas) =>
            Inserir("lancamentos", colunas, "idunidade", livro.unidade, "idempresa", livro.unidade, "dtmovimento", data, "dtCompetencia", data,
                "dsoperacao", operacao, "idreduzido", conta, "idcontacontabil", "C" + conta, "vlvalor", valor, "vlvalormo", valor, "dscomplemento", complemento, "dssistemagerou", "N");

        /// <summary>
        /// Manual entries are found by text, by account and by id through the listing, search,
        /// count and detail queries, each with the currency of the entry's account.
        /// </summary>
        [Fact]
        public void listaLancamentos_pesquisaLancamento_e_o_detalhe_mostram_os_lancamentos_manuais()
        {
            var livro = new Livro();
            // cCaixa is given the new foreign currency, so listings of its entries show US$.
            int moeda = Dolar();
            Banco.Executar("UPDATE contascontabeis SET idmoeda = " + moeda + " WHERE idcontacontabil = " + livro.cCaixa);
            int pacote = Banco.Inserir("pacotes", "DsNome", "PACOTE DO LIVRO");
            // The apostrophe is the case under test, and the unit id keeps the text unique to this
            // test.
            string texto = "ALUGUEL D'OESTE " + livro.unidade;
            // This debit has a supplier, a package, rate 5.25 and cCliente as counter-account, all
            // of which the detail queries read back.
            int debito = Manual(livro, new DateTime(2026, 4, 2), "D", livro.cCaixa, 1500m, texto, "idexterno", livro.fornecedor, "idpacote", pacote, "vlcambio", 5.25m, "idreduzidocpartida", livro.cCliente);
            int outro = Manual(livro, new DateTime(2026, 4, 1), "C", livro.cCaixa, 30m, "TARIFA " + livro.unidade);
            // A generated entry (dssistemagerou S) on the same account: pesquisaLancamento returns
            // it, while listaLancamentos does not.
            Banco.Inserir("lancamentos", "idunidade", livro.unidade, "dtmovimento", new DateTime(2026, 4, 3), "idreduzido", livro.cCaixa, "vlvalor", 9m, "dscomplemento", "GERADO " + livro.unidade, "dssistemagerou", "S");
            var l = new cLancamentos();

            // A quote in the search text is doubled and found as typed.
            Assert.Equal(new[] { debito }, Linhas(l.listaLancamentos(texto, 0, 50, "", "")).Select(r => (int)r["idlancamento"]));
            Assert.Equal("US$", Linhas(new cLancamentos().listaLancamentos(texto, 0, 50, "", "")).Single()["moeda"]);
            Assert.Equal(1, new cLancamentos().countLancamentos(texto, "", ""));
            // Extra SQL, appended by the caller, that restricts the results to the cash account.
            string daConta = " AND lancamentos.idreduzido = " + livro.cCaixa;
            Assert.Equal(new[] { debito, outro }, Linhas(new cLancamentos().listaLancamentos("", 0, 50, "", daConta)).Select(r => (int)r["idlancamento"]).OrderBy(id => id));
            Assert.Equal(2, new cLancamentos().countLancamentos("", "", daConta));
            // The search takes the generated entries too, in date order.
            Assert.Equal(3, Linhas(new cLancamentos().pesquisaLancamento("", 0, 50, daConta, "", "", "", "")).Length);
            // With the unit as search text and only manual entries, outro (1 April) comes before
            // debito (2 April).
            Assert.Equal(new[] { outro, debito }, Linhas(new cLancamentos().pesquisaLancamento(livro.unidade.ToString(), 0, 50, daConta, " AND dssistemagerou = 'N'", "", "", "")).Select(r => (int)r["idlancamento"]));
            Assert.Equal(3, new cLancamentos().countPesquisaLancamento("", daConta, "", "", "", ""));

            var detalhe = Linhas(new cLancamentos().getLancamento(debito)).Single();
            // dsdebito is the account name with its id in brackets, and dsdebitoexterno has two
            // spaces before "ID:".
            Assert.Equal(new object[] { livro.cCaixa, "CAIXA (" + livro.cCaixa + ")", "US$", livro.cCliente, "HOTEL DO LIVRO -  ID:" + livro.fornecedor, "PACOTE DO LIVRO" },
                new[] { detalhe["iddebito"], detalhe["dsdebito"], detalhe["dssimbolodebito"], detalhe["idcredito"], detalhe["dsdebitoexterno"], detalhe["dspacote"] });
            Assert.Equal(5.25m, Linhas(new cLancamentos().getLancamentoCambio(debito)).Single()["vlcotacao"]);
            var porId = Linhas(new cLancamentos().getLancamentoById(debito)).Single();
            Assert.Equal(new object[] { "US$", moeda, "CAIXA", "CLIENTES", "PACOTE DO LIVRO" }, new[] { porId["Moeda"], porId["idmoeda"], porId["Conta"], porId["ContacPartida"], porId["pacote"] });
            // insereSimbolo and insereConversao must return currency 1's symbol and conversion
            // factor, which are compared as strings.
            var real = Banco.Consultar("SELECT dsSimbolo, dsFatorConversao FROM moedas WHERE IdMoeda = 1").Single();
            Assert.Equal(Convert.ToString(real["dsSimbolo"]), Convert.ToString(Linhas(new cLancamentos().insereSimbolo()).Single()["simbolo"]));
            Assert.Equal(Convert.ToString(real["dsFatorConversao"]), Convert.ToString(Linhas(new cLancamentos().insereConversao()).Single()["conversao"]));
            // An account without a currency is shown in reais.
            int semMoeda = Manual(livro, new DateTime(2026, 4, 1), "C", livro.cReceita, 30m, "RECEITA " + livro.unidade);
            Assert.Equal(new object[] { "R$", 1 }, new[] { Linhas(new cLancamentos().getLancamentoById(semMoeda)).Single()["Moeda"], Linhas(new cLancamentos().getLancamentoById(semMoeda)).Single()["idmoeda"] });
        }

        /// <summary>
        /// getHistorico resolves a standard history's accounts and external person.
        /// pesquisaLancamentoLog and its count list lancamentohistorico rows with the values and
        /// user that fit each operation.
        /// </summary>
        [Fact]
        public void getHistorico_e_pesquisaLancamentoLog_mostram_o_historico_padrao_e_as_alteracoes()
        {
            var livro = new Livro();
            // A new currency coded BRL is set on all of the unit's accounts, so the debit
            // account's code reads BRL.
            int real = Banco.Inserir("moedas", "dsSimbolo", "R$", "dssigla", "BRL");
            Banco.Executar("UPDATE contascontabeis SET idmoeda = " + real + " WHERE idunidade = " + livro.unidade);
            int historico = Banco.Inserir("historicos", "contadebito", livro.cCaixa, "contacredito", livro.cCliente, "extcredito", livro.cliente);
            var h = Linhas(new cLancamentos().getHistorico(historico)).Single();
            Assert.Equal(new object[] { livro.cCaixa, "CAIXA (" + livro.cCaixa + ")", livro.cCliente, "CLIENTE DO LIVRO" },
                new[] { h["idcontadebito"], h["dscontadebito"], h["idcontacredito"], h["dscreditoexterno"] });
            Assert.Equal("BRL", h["dssigladebito"]);

            int usuario = Banco.Inserir("usuarios", "nmusuario", "CONTADOR " + livro.unidade);
            // The log is filtered on the account that was there before the change, which both rows
            // have.
            string conta = " AND l.idreduzido_ant = " + livro.cCaixa;
            // An exclusion fills only the _ant columns. Its text holds a quote and braces for the
            // searches below.
            Banco.Inserir("lancamentohistorico", "idlancamento", 1, "operacao", "EXCLUSAO", "idreduzido_ant", livro.cCaixa, "vlvalor_ant", 80m, "vlvalor", 0m, "idusuario_ant", usuario, "dscomplemento_ant", "APAGADO D'AVILA {1}");
            Banco.Inserir("lancamentohistorico", "idlancamento", 2, "operacao", "ALTERACAO", "idreduzido", livro.cCaixa, "idreduzido_ant", livro.cCaixa, "vlvalor_ant", 10m, "vlvalor", 12m, "idusuario", usuario, "dscomplemento", "ALTERADO");

            // The rows come in this order: 80 from the exclusion's old value, then 12 from the
            // alteration's new value.
            var log = Linhas(new cLancamentos().pesquisaLancamentoLog("", 0, 50, conta, "", "", ""));
            // An exclusion shows the values it had, an alteration the new ones.
            Assert.Equal(new object[] { 80m, 12m }, log.Select(r => r["vlvalor"]));
            // The user's name comes from idusuario_ant for the exclusion and from idusuario for
            // the alteration.
            Assert.Equal(new object[] { "CONTADOR " + livro.unidade, "CONTADOR " + livro.unidade }, log.Select(r => r["idusuario"]));
            // Start 1 with page size 1 returns only the second row.
            Assert.Equal(new object[] { 12m }, Linhas(new cLancamentos().pesquisaLancamentoLog("", 1, 1, conta, "", "", "")).Select(r => r["vlvalor"]));
            // Braces and quotes in the search text are taken as typed.
            Assert.Equal(new object[] { "APAGADO D'AVILA {1}" }, Linhas(new cLancamentos().pesquisaLancamentoLog("D'AVILA {1", 0, 50, conta, "", "", "")).Select(r => r["dscomplemento"]));
            Assert.Equal(2, new cLancamentos().countPesquisaLancamentoLog("", conta, "", "", ""));
            // A search text that begins with a quote matches one row.
            Assert.Equal(1, new cLancamentos().countPesquisaLancamentoLog("'AVILA {1}", conta, "", "", ""));
        }

        /// <summary>
        /// Entries on a cash account (flcaixa 1) within the period are listed with debits under
        /// entrada and credits under saida. The export filters by account, value and grouped
        /// invoice, and the currency balance subtracts what has been used.
        /// </summary>
        [Fact]
        public void getLancamentos_exportarLancamentos_e_o_saldo_em_moeda_listam_o_caixa_do_periodo()
        {
            var livro = new Livro();
            Banco.Executar("UPDATE contascontabeis SET flcaixa = 1 WHERE idcontacontabil = " + livro.cCaixa);
            int entrada = Manual(livro, new DateTime(2026, 5, 4), "D", livro.cCaixa, 1234.56m, "DEPOSITO " + livro.unidade, "vlcambio", 5m, "vlvalormo", 246.91m, "IdFatAgrupada", 61);
            int saida = Manual(livro, new DateTime(2026, 5, 31), "C", livro.cCaixa, 40m, "TARIFA " + livro.unidade);
            // June is outside the period, so getLancamentos leaves this entry out.
            Manual(livro, new DateTime(2026, 6, 1), "D", livro.cCaixa, 7m, "FORA " + livro.unidade);
            // In May but on cCliente, which is not a cash account.
            Manual(livro, new DateTime(2026, 5, 10), "D", livro.cCliente, 8m, "NAO CAIXA " + livro.unidade);

            // getLancamentos takes only dates, so the rows are narrowed to this test's unit here.
            var caixa = Linhas(new cLancamentos().getLancamentos("2026-05-01", "2026-05-31")).Where(r => (int)r["idunidade"] == livro.unidade).ToArray();
            Assert.Equal(new[] { entrada, saida }, caixa.Select(r => (int)r["idlancamento"]));
            // Pairs of (entrada, saida): the deposit gives 1234.56 / 0 and the fee gives 0 / 40.
            Assert.Equal(new[] { 1234.56m, 0m, 0m, 40m }, caixa.SelectMany(r => new[] { (decimal)r["entrada"], (decimal)r["saida"] }));

            // The value is given as "1.234,56" (dot for thousands, comma for decimals), and 61
            // matches IdFatAgrupada.
            var exportados = Linhas(new cLancamentos().exportarLancamentos("2026-05-01", "2026-05-31", livro.cCaixa.ToString(), "", "1.234,56", "61"));
            Assert.Equal(new[] { entrada }, exportados.Select(r => (int)r["idlancamento"]));
            // With no dates, the unit and "0", all three cash entries of the unit come back, June
            // included.
            Assert.Equal(3, new cLancamentos().exportarLancamentos("", "", livro.cCaixa.ToString(), livro.unidade.ToString(), "", "0").Rows.Count);

            // What was used of a foreign-currency deposit (PagamentosComMoeda) is taken from its balance.
            Banco.Inserir("pagamentoscommoeda", "idlancamentocontabil", entrada, "vlvalorutilizado", 46.91m);
            var saldo = Linhas(new cLancamentos().getLancamentosSaldoCambio(livro.cCaixa)).Single(r => (int)r["idlancamento"] == entrada);
            // Currency balance: 246.91 - 46.91 = 200.
            Assert.Equal(new object[] { 246.91m, 200m, 46.91m }, new[] { saldo["vlValorMoeda"], saldo["vlSaldoMoeda"], saldo["vlvalorutilizado"] });
            // The credit entry is absent from the currency balance list.
            Assert.DoesNotContain(Linhas(new cLancamentos().getLancamentosSaldoCambio(livro.cCaixa)), r => (int)r["idlancamento"] == saida);
        }

        /// <summary>
        /// confereexisteciafatura returns the supplier of a conferência invoice found on travellers
        /// of sales that are not cancelled (nSituacao 3), or 0.
        /// </summary>
        [Fact]
        public void confereexisteciafatura_acha_o_fornecedor_da_fatura_de_conferencia_fora_das_vendas_canceladas()
        {
            var livro = new Livro();
            // The unit id makes the invoice number unique to this test.
            string fatura = (90000 + livro.unidade).ToString();
            int venda = livro.Venda(new DateTime(2026, 3, 2), 0, "nSituacao", 1);
            livro.Item(venda, 1);
            Banco.Inserir("vendapax", "idVenda", venda, "idSeqItens", 1, "idSeqPax", 1, "dsfaturaconferencia", fatura);
            int cancelada = livro.Venda(new DateTime(2026, 3, 2), 0, "nSituacao", 3);
            int outroFornecedor = Banco.Inserir("pessoas", "dsrazao", "OUTRO HOTEL");
            livro.Item(cancelada, 1, "IDFORNECEDOR", outroFornecedor);
            Banco.Inserir("vendapax", "idVenda", cancelada, "idSeqItens", 1, "idSeqPax", 1, "dsfaturaconferencia", fatura);

            using (var banco = new Banco("lancamentos"))
            {
                var l = new cLancamentos(banco.trasacao);
                // With the supplier given, the invoice on the active sale returns that supplier.
                Assert.Equal(livro.fornecedor, l.confereexisteciafatura(fatura, 0, livro.fornecedor, banco.trasacao));
                // The only sale of outroFornecedor carrying this invoice is cancelled, so the
                // result is 0.
                Assert.Equal(0, l.confereexisteciafatura(fatura, outroFornecedor, 0, banco.trasacao));
            }
        }

        /// <summary>A new foreign currency (currency 1 is the real).</summary>
        private static int Dolar()
        {
            // R$ is inserted only when moedas is empty, so tests reading currency 1 find a row.
            // The US$ row is always added, and its id is returned.
            Banco.Executar("INSERT INTO moedas (dsSimbolo, dssigla, dsFatorConversao) SELECT 'R$', 'BRL', '*' WHERE NOT EXISTS (SELECT 1 FROM moedas)");
            return Banco.Inserir("moedas", "dsSimbolo", "US$", "dssigla", "USD", "dsFatorConversao", "*");
        }

        /// <summary>A sale of the unit with one item of the supplier charged in dollars and its two travellers.</summary>
        private static (int venda, int moeda, int cDifCambio) VendaEmDolar(Livro livro)
        {
            int moeda = Dolar();
            // nDifeCambio is pointed at a new account, which is returned for the exchange
            // assertions.
            int cDifCambio = livro.Conta("4130101", "VARIACAO CAMBIAL", 0, "R");
            Banco.Executar("UPDATE parametroscontabeis SET nDifeCambio = " + cDifCambio + " WHERE IdUnidade = " + livro.unidade);
            int pacote = Banco.Inserir("pacotes", "DsNome", "PACOTE EM DOLAR");
            int venda = livro.Venda(new DateTime(2026, 3, 2), 0, "IdPacote", pacote);
            // The item is charged in the new currency, both IDMOEDACOB and IDMOEDA.
            livro.Item(venda, 1, "IDMOEDACOB", moeda, "IDMOEDA", moeda);
            // Both travellers of item 1 bought their currency at rate 5.
            Banco.Inserir("vendapax", "idVenda", venda, "idSeqItens", 1, "idSeqPax", 1, "dsNome", "ANA", "dsSobrenome", "LIMA", "nCambioComprado", 5m);
            Banco.Inserir("vendapax", "idVenda", venda, "idSeqItens", 1, "idSeqPax", 2, "dsNome", "RUI", "dsSobrenome", "LIMA", "nCambioComprado", 5m);
            return (venda, moeda, cDifCambio);
        }

        /// <summary>
        /// A grouped invoice pays two travellers in dollars. The posting marks them as paid, writes
        /// the reais balance, the exchange difference per traveller and the invoice's refunds, and
        /// removal deletes them all.
        /// </summary>
        [Fact]
        public void contabilizabaixaagrupadaPax_baixa_os_passageiros_e_lanca_saldo_cambio_e_reembolsos_da_fatura_e_remover_desfaz()
        {
            var livro = new Livro();
            var (venda, moeda, cDifCambio) = VendaEmDolar(livro);
            int cTaxas = livro.Conta("4150101", "TAXAS BANCARIAS", 0, "R");
            // The supplier's grouped invoice. CONTA1 holds the bank account as text and comes back
            // from getRecontabilizacao as idcontrapartida.
            int fatura = Banco.Inserir("fatagrupadacontas", "IDPESSOA", livro.fornecedor, "CONTA1", livro.cCaixa.ToString(), "DSFATURACONFERENCIA", "CONF" + livro.unidade);
            Banco.Inserir("fatagrupadas_rec", "idfatagrupada", fatura, "dadosinformados", "{}");
            // Sold at 500 and 270 reais; paid 100 and 50 dollars at 5.20.
            var pagamento = new DateTime(2026, 4, 10);
            // Traveller 1: 500 reais for 100 dollars at 5.2. Traveller 2: 270 reais for 50 dollars
            // at 5.2.
            Banco.Inserir("pagamentospax", "idfatagrupada", fatura, "idvenda", venda, "idseqitens", 1, "idseqpax", 1, "dDataPagamento", pagamento, "nvalor", 500m, "nvalorMO", 100m, "ncambio", 5.2m);
            Banco.Inserir("pagamentospax", "idfatagrupada", fatura, "idvenda", venda, "idseqitens", 1, "idseqpax", 2, "dDataPagamento", pagamento, "nvalor", 270m, "nvalorMO", 50m, "ncambio", 5.2m);
            // A refund of 45 from the supplier to the client.
            int reembolso = Banco.Inserir("reembolsos", "idfatagrupada", fatura, "idcliente", livro.cliente, "idempresa", livro.unidade, "idvenda", venda, "nvalor", 45m);
            // A 30 debit in reais on the bank-fees account.
            int outro = Banco.Inserir("reembolsos_outros", "idfatagrupada", fatura, "idempresa", livro.unidade, "idcontacontabil", cTaxas, "dsoperacao", "D", "nvalor", 30m, "nvalormo", 30m, "idmoedacob", 1);
            // 10 dollars with no value in reais, posted at the invoice's rate: 10 x 5.2 = 52.
            int emDolar = Banco.Inserir("reembolsos_outros", "idfatagrupada", fatura, "idempresa", livro.unidade, "dsoperacao", "C", "nvalor", 0m, "nvalormo", 10m, "idmoedacob", moeda);

            using (var banco = new Banco("lancamentos"))
            {
                new cLancamentos(banco.trasacao).contabilizabaixaagrupadaPax("FATURA", new cLancamentos(banco.trasacao), fatura, 0, "CONF" + livro.unidade, 0m, "CONF" + livro.unidade, livro.fornecedor.ToString(), 1);
                banco.fechaTransacao();
            }

            var pax = Banco.Consultar("SELECT * FROM vendapax WHERE idVenda = " + venda + " ORDER BY idSeqPax");
            // VLPAGOCOB takes each traveller's payment in dollars.
            Assert.Equal(new object[] { 100m, 50m }, pax.Select(p => p["VLPAGOCOB"]));
            Assert.All(pax, p => Assert.Equal(new object[] { 1, 5.2m, fatura, pagamento }, new[] { p["nStatusFornecedor"], p["nCambioBaixado"], p["idFatAgrupada"], p["dtPagamento"] }));
            // The ORDER BY puts balance entries first, exchange differences second and the rest
            // last. Refunds are ordered by idlancamento, and ties are broken by complement, which
            // puts ANA before RUI.
            var linhas = Banco.Consultar("SELECT * FROM lancamentos WHERE IdFatAgrupada = " + fatura + " ORDER BY CASE dsoperacaocontas WHEN 'BAIXAAGRUPADAPAXSALDO' THEN 1 WHEN 'BAIXAAGRUPADAPAXDIFCAMBIO' THEN 2 ELSE 3 END, " +
                "CASE WHEN dsoperacaocontas = 'FATREEMBOLSOS' THEN idlancamento ELSE 0 END, dscomplemento");
            // Each traveller: his net in reais to the supplier, and the difference at the payment's rate (520 - 500, 260 - 270).
            Assert.Equal(new[] { "BAIXAAGRUPADAPAXSALDO D 500,00", "BAIXAAGRUPADAPAXSALDO D 270,00", "BAIXAAGRUPADAPAXDIFCAMBIO D 20,00", "BAIXAAGRUPADAPAXDIFCAMBIO C 10,00",
                "FATREEMBOLSOS C 45,00", "FATREEMBOLSOS D 30,00", "FATREEMBOLSOS C 52,00" },
                linhas.Select(l => l["dsoperacaocontas"] + " " + l["dsoperacao"] + " " + ((decimal)l["vlvalor"]).ToString("0.00")));
            Assert.Equal(new[] { livro.cFornecedor, livro.cFornecedor, cDifCambio, cDifCambio }, linhas.Take(4).Select(l => (int)l["idreduzido"]));
            Assert.Equal(new object[] { livro.fornecedor, venda, "PAGTO VENDA Nº " + venda + ".1.1/" + fatura + "/CONF" + livro.unidade + " ANA" },
                new[] { linhas[0]["idexterno"], linhas[0]["idvenda"], linhas[0]["dscomplemento"] });
            // The supplier's refund goes to the clients' account (of unit 1's parameters), the others to their own account or the supplier's.
            var unidade1 = new cParametrosContabeis();
            unidade1.carregarParametros(1);
            Assert.Equal(new object[] { unidade1.nCliente, livro.cliente, "REEMBOLSO Nº " + reembolso + "/" + fatura + "/CONF" + livro.unidade },
                new[] { linhas[4]["idreduzido"], linhas[4]["idexterno"], linhas[4]["dscomplemento"] });
            Assert.Equal(new object[] { cTaxas, livro.cFornecedor, livro.fornecedor, 10m, 5.2m, moeda },
                new[] { linhas[5]["idreduzido"], linhas[6]["idreduzido"], linhas[6]["idexterno"], linhas[6]["vlvalormo"], linhas[6]["vlcambio"], linhas[6]["idmoeda"] });
            // Every refund entry has the supplier account as its counter-account.
            Assert.All(linhas.Skip(4), l => Assert.Equal(livro.cFornecedor, l["idreduzidocpartida"]));

            // getRecontabilizacao lists the invoice with its payment date, supplier, CONTA1 and
            // conferência.
            var recontabilizar = Linhas(new cLancamentos().getRecontabilizacao()).Single(r => (int)r["idfatagrupada"] == fatura);
            Assert.Equal(new object[] { pagamento, livro.fornecedor, livro.cCaixa.ToString(), "CONF" + livro.unidade },
                new[] { recontabilizar["dDataPagamento"], recontabilizar["IDPESSOA"], recontabilizar["idcontrapartida"], recontabilizar["DSFATURACONFERENCIA"] });

            using (var banco = new Banco("lancamentos"))
            {
                var l = new cLancamentos(banco.trasacao);
                // Given the invoice id, every entry carrying IdFatAgrupada for it is deleted.
                l.removerLancamentosContabilizacao(l, fatura, 1);
                banco.fechaTransacao();
            }
            Assert.Empty(Banco.Consultar("SELECT * FROM lancamentos WHERE IdFatAgrupada = " + fatura));
        }

        /// <summary>
        /// Paying one traveller outside a grouped invoice debits the supplier with the net, credits
        /// the difference to exchange variation, and a separate call credits a refund. All three
        /// entries share idpagamento 8801.
        /// </summary>
        [Fact]
        public void ContabilizaPax_e_contabilizaReembolsoPagamentoFatura_lancam_o_pagamento_de_uma_fatura_fora_de_agrupamento()
        {
            var livro = new Livro();
            var (venda, moeda, cDifCambio) = VendaEmDolar(livro);
            // This DataTable has untyped columns, so every value in the row is a string.
            var pax = new DataTable();
            foreach (string coluna in new[] { "idempresa", "idVenda", "idSeqItens", "idSeqPax", "NomePax", "idCentroCusto", "dsPartida", "idcontacontabil", "idfornecedor", "idpacote", "MoedaCobranca" })
            {
                pax.Columns.Add(coluna);
            }
            // Traveller 2 (RUI) of the dollar sale, with "2110101" as dsPartida and the currency
            // in MoedaCobranca. idpacote 31 ends up as idservico.
            pax.Rows.Add(livro.unidade, venda, 1, 2, "RUI", 1, "2110101", livro.cFornecedor, livro.fornecedor, 31, moeda);
            // A refund outside any invoice: a 15 credit in reais.
            int outro = Banco.Inserir("reembolsos_outros", "idempresa", livro.unidade, "dsoperacao", "C", "nvalor", 15m, "nvalormo", 15m, "idmoedacob", 1);
            var data = new DateTime(2026, 4, 20);
            using (var banco = new Banco("lancamentos"))
            {
                var t = banco.trasacao;
                var l = new cLancamentos(t);
                // Paid 290 for a net sold at 300: the difference is credited.
                l.ContabilizaPax(l, pax.Rows[0], data, 300m, null, 290m, new cParametrosContabeis(t), new cPlanoContabil(t), 1, "/NF 88", 8801);
                // The rate 5.1 is passed, but the refund is in currency 1 and is posted at its
                // value of 15.
                l.contabilizaReembolsoPagamentoFatura(t, outro.ToString(), "", "2026-04-20", "0", "/NF 88", 5.1m, livro.cFornecedor, livro.fornecedor.ToString(), 0, 1, 8801, "NF 88", "2110101", livro.cCaixa.ToString());
                banco.fechaTransacao();
            }

            var linhas = Banco.Consultar("SELECT * FROM lancamentos WHERE idpagamento = 8801 AND idunidade = " + livro.unidade + " ORDER BY idlancamento");
            Assert.Equal(new[] { "D 300,00", "C 10,00", "C 15,00" }, linhas.Select(l => l["dsoperacao"] + " " + ((decimal)l["vlvalor"]).ToString("0.00")));
            Assert.Equal(new[] { livro.cFornecedor, cDifCambio, livro.cFornecedor }, linhas.Select(l => (int)l["idreduzido"]));
            Assert.Equal(new object[] { "PAGTO VENDA Nº " + venda + ".1.2//NF 88 RUI", livro.fornecedor, moeda, 31 },
                new[] { linhas[0]["dscomplemento"], linhas[0]["idexterno"], linhas[0]["idmoeda"], linhas[0]["idservico"] });
            // The refund entry has no invoice id, and its counter-account is the bank passed last.
            Assert.Equal(new object[] { "FATREEMBOLSOS", null, livro.cCaixa, "REEMBOLSO Nº " + outro + "//NF 88" },
                new[] { linhas[2]["dsoperacaocontas"], linhas[2]["IdFatAgrupada"], linhas[2]["idreduzidocpartida"], linhas[2]["dscomplemento"] });
        }

        /// <summary>
        /// Undoing a commission invoice deletes its rows and clears the commission fields of the
        /// items that point to it. A sale on another invoice is left untouched.
        /// </summary>
        [Fact]
        public void atualizaGridComissoesFaturas_desfaz_a_fatura_de_comissao()
        {
            var livro = new Livro();
            int fatura = 7000 + livro.unidade;
            int venda = livro.Venda(new DateTime(2026, 3, 2), 0, "dDataPagamentoEmissor", new DateTime(2026, 4, 1));
            // An item on the invoice with emissor commission 40, rate 4 and goal 3.
            int item = livro.Item(venda, 1, "IDFATCOMISSAO", fatura, "NCOMISSAOEMISSOR", 40m, "NPEREMISSOR", 4m, "IDMETA", 3);
            // An item whose cancelled and manager commissions both point to the invoice.
            int cancelado = livro.Item(venda, 2, "IDFATCOMISSAOCANCELADA", fatura, "NCOMISSAOEMISSORCANCELADA", 12m, "IDFATCOMISSAOGERENTE", fatura, "NCOMISSAOGERENTE", 6m);
            int outraVenda = livro.Venda(new DateTime(2026, 3, 2), 0, "dDataPagamentoEmissor", new DateTime(2026, 4, 1));
            // A different invoice, fatura + 1, so its sale keeps dDataPagamentoEmissor.
            livro.Item(outraVenda, 1, "IDFATCOMISSAO", fatura + 1, "NCOMISSAOEMISSOR", 9m);
            Banco.Inserir("comissoesgeradas", "idFatura", fatura, "vlComissao", 58m);
            Banco.Inserir("comissoesgeradas_vendas", "idfatura", fatura, "idvenda", venda);
            Banco.Inserir("contas", "idFatComissao", fatura, "idunidade", livro.unidade);

            using (var banco = new Banco("lancamentos"))
            {
                new cLancamentos(banco.trasacao).atualizaGridComissoesFaturas(fatura);
                banco.fechaTransacao();
            }

            Assert.Empty(Banco.Consultar("SELECT 1 FROM comissoesgeradas WHERE idFatura = " + fatura + " UNION ALL SELECT 1 FROM comissoesgeradas_vendas WHERE idfatura = " + fatura +
                " UNION ALL SELECT 1 FROM contas WHERE idFatComissao = " + fatura));
            var vendas = Banco.Consultar("SELECT idVenda, dDataPagamentoEmissor FROM vendames WHERE idVenda IN (" + venda + ", " + outraVenda + ") ORDER BY idVenda");
            // The invoice's sale loses its emissor payment date, while the other sale keeps 1
            // April.
            Assert.Equal(new object[] { null, new DateTime(2026, 4, 1) }, vendas.Select(v => v["dDataPagamentoEmissor"]));
            var itens = Banco.Consultar("SELECT * FROM vendaitens WHERE IDITEM IN (" + item + ", " + cancelado + ") ORDER BY IDITEM");
            Assert.Equal(new object[] { null, 0m, 0m, null }, new[] { itens[0]["IDFATCOMISSAO"], itens[0]["NCOMISSAOEMISSOR"], itens[0]["NPEREMISSOR"], itens[0]["IDMETA"] });
            Assert.Equal(new object[] { null, 0m, null, 0m }, new[] { itens[1]["IDFATCOMISSAOCANCELADA"], itens[1]["NCOMISSAOEMISSORCANCELADA"], itens[1]["IDFATCOMISSAOGERENTE"], itens[1]["NCOMISSAOGERENTE"] });
        }

        /// <summary>
        /// A paid title split 60/40 between two units: its old entries are logged, and all but the
        /// bank's are rewritten per unit with the split flag.
        /// </summary>
        [Fact]
        public void CorrecaoLancamentosRateioContas_guarda_e_refaz_os_lancamentos_do_titulo_pelo_rateio()
        {
            var livro = new Livro();
            int outraUnidade = Banco.Inserir("unidades", "nmunidade", "FILIAL DO LIVRO");
            int titulo = 60000 + livro.unidade;
            // A payable title (tpconta 2) with cDesconto as expense counter-account and
            // cFornecedor as the supplier account.
            int conta = Banco.Inserir("contas", "idtitulo", titulo, "idparcela", 1, "tpconta", 2, "idunidade", livro.unidade, "idcontrapartida", livro.cDesconto,
                "idpartida", livro.cFornecedor, "idcreddev", livro.fornecedor, "idmoeda", 1);
            // The 60/40 split turns 250 into 150 and 100.
            Banco.Inserir("rateioscontas", "idconta", conta, "idunidade", livro.unidade, "vlPercentual", 60m);
            Banco.Inserir("rateioscontas", "idconta", conta, "idunidade", outraUnidade, "vlPercentual", 40m);
            int pagamento = Banco.Inserir("pagamentos", "idconta", conta, "ddata", new DateTime(2026, 4, 15), "nvalor", 250m, "nvalormo", 250m, "nconta", livro.cCaixa);
            // The payment's entries before the split: the bank's is kept, the others are redone.
            int bancoPago = Manual(livro, new DateTime(2026, 4, 15), "C", livro.cCaixa, 250m, "PAGTO", "idtitulo", titulo, "idpagamento", pagamento, "dssistemagerou", "S");
            Manual(livro, new DateTime(2026, 4, 15), "D", livro.cDesconto, 250m, "DESPESA", "idtitulo", titulo, "idpagamento", pagamento, "dssistemagerou", "S");
            Manual(livro, new DateTime(2026, 4, 15), "D", livro.cFornecedor, 250m, "FORNECEDOR", "idtitulo", titulo, "idpagamento", pagamento, "dssistemagerou", "S");

            using (var banco = new Banco("lancamentos"))
            {
                var l = new cLancamentos(banco.trasacao);
                // Blank items and spaces in the list of titles are dropped.
                l.CorrecaoLancamentosRateioContas(l, " " + titulo + " ,, ", 1);
                banco.fechaTransacao();
            }

            // All three old entries are logged in lancamentos_logRateio before being redone.
            Assert.Equal(3, Banco.Consultar("SELECT idlancamento FROM lancamentos_logRateio WHERE idtitulo = " + titulo).Count);
            var linhas = Banco.Consultar("SELECT * FROM lancamentos WHERE idtitulo = " + titulo + " ORDER BY idlancamento");
            // The bank entry still comes first, so it was not deleted and written again.
            Assert.Equal(bancoPago, linhas[0]["idlancamento"]);
            // Expense debit and supplier credit are each split per unit, followed by one supplier
            // debit of 250 for the payment, in unit 1.
            Assert.Equal(new[] { "D 4110101 150,00 u1", "D 4110101 100,00 u2", "C 2110101 150,00 u1", "C 2110101 100,00 u2", "D 2110101 250,00 u1" },
                linhas.Skip(1).Select(l => l["dsoperacao"] + " " + l["idcontacontabil"] + " " + ((decimal)l["vlvalor"]).ToString("0.00") + " u" + ((int)l["idunidade"] == livro.unidade ? 1 : 2)));
            // The split rows have flrateio 1. The final supplier debit has 0 and the bank as its
            // counter-account.
            Assert.Equal(new object[] { livro.cDesconto, livro.cFornecedor, livro.fornecedor, livro.cCaixa, 1, 0 },
                new[] { linhas[1]["idreduzido"], linhas[1]["idreduzidocpartida"], linhas[3]["idexterno"], linhas[5]["idreduzidocpartida"], linhas[1]["flrateio"], linhas[5]["flrateio"] });
            Assert.StartsWith("TITULO Nº " + titulo + ".1 HOTEL DO LIVRO", (string)linhas[1]["dscomplemento"]);
            // A list item that is not a number throws FormatException.
            Assert.Throws<FormatException>(() => new cLancamentos().CorrecaoLancamentosRateioContas(new cLancamentos(), titulo + ",x", 1));
        }

        /// <summary>
        /// treeView_Geral, treeView_MesMes and treeView_DR_MesMes over March and April: the leaves
        /// balance, parent ATIVO sums CAIXA and CLIENTES, and each month has its own column.
        /// </summary>
        [Fact]
        public void Balancete_de_dois_meses_fecha_debitos_com_creditos_soma_as_contas_filhas_na_pai_e_separa_os_meses()
        {
            var livro = new Livro();
            int ativo = livro.Conta("1", "ATIVO", 0);
            // ATIVO becomes the parent of CAIXA and CLIENTES only.
            Banco.Executar("UPDATE contascontabeis SET idcontacontabilpai = " + ativo + " WHERE idcontacontabil IN (" + livro.cCaixa + ", " + livro.cCliente + ")");
            var marco = new DateTime(2026, 3, 15);
            var abril = new DateTime(2026, 4, 20);
            // Each Partida writes a debit and a credit of one value on one date.
            void Partida(DateTime data, int debito, int credito, decimal valor)
            {
                Manual(livro, data, "D", debito, valor, "BALANCETE", "dssistemagerou", "S");
                Manual(livro, data, "C", credito, valor, "BALANCETE", "dssistemagerou", "S");
            }
            Partida(marco, livro.cCaixa, livro.cReceita, 1000m);
            Partida(marco, livro.cCliente, livro.cReceita, 500m);
            Partida(abril, livro.cCaixa, livro.cCliente, 300m);
            Partida(abril, livro.cDesconto, livro.cCaixa, 200m);
            // May is outside the period and must not be counted.
            Partida(new DateTime(2026, 5, 2), livro.cCaixa, livro.cReceita, 999m);
            string unidade = livro.unidade.ToString();

            // "null" goes to the procedure as NULL (every package); blanks around a number are taken.
            var geral = new cLancamentos().treeView_Geral("", "", "2026-03-01", "2026-04-30", unidade, " 1 ", "0", "null");
            object Coluna(List<Dictionary<string, object>> linhas, int conta, string coluna) => linhas.Single(l => (int)l["idcontacontabil"] == conta)[coluna];
            var folhas = geral.Where(l => (int)l["idcontacontabil"] != ativo).ToList();
            // Debits on the leaves: 1000 + 500 + 300 + 200 = 2000. The credits match, so the
            // balances sum to 0.
            Assert.Equal(2000m, folhas.Sum(l => (decimal)l["debito"]));
            Assert.Equal(2000m, folhas.Sum(l => (decimal)l["credito"]));
            Assert.Equal(0m, folhas.Sum(l => (decimal)l["saldoatual"]));
            // CAIXA: debits 1000 + 300, credit 200, balance 1100.
            Assert.Equal(new object[] { 1300m, 200m, 1100m }, new[] { Coluna(geral, livro.cCaixa, "debito"), Coluna(geral, livro.cCaixa, "credito"), Coluna(geral, livro.cCaixa, "saldoatual") });
            // ATIVO: debits 1300 from CAIXA + 500 from CLIENTES, credits 200 + 300, balance 1300.
            Assert.Equal(new object[] { 1800m, 500m, 1300m }, new[] { Coluna(geral, ativo, "debito"), Coluna(geral, ativo, "credito"), Coluna(geral, ativo, "saldoatual") });
            // A credit balance is negative: 1000 + 500.
            Assert.Equal(-1500m, Coluna(geral, livro.cReceita, "saldoatual"));

            var mesames = new cLancamentos().treeView_MesMes("S", "", "", "2026-03-01", "2026-04-30", unidade, "1", "0", "0");
            // CAIXA has 1000 in March and 300 - 200 in April. Months without movement are null.
            Assert.Equal(new object[] { null, 1000m, 100m, null, 1100m }, new[] { "FEV", "MAR", "ABR", "MAI", "TOTAL" }.Select(m => Coluna(mesames, livro.cCaixa, m)));
            // ATIVO in April: +100 on CAIXA and -300 on CLIENTES gives -200.
            Assert.Equal(new object[] { 1500m, -200m }, new[] { "MAR", "ABR" }.Select(m => Coluna(mesames, ativo, m)));
            Assert.Equal(0m, mesames.Where(l => (int)l["idcontacontabil"] != ativo).Sum(l => (decimal)l["TOTAL"]));

            // The income statement takes the result accounts only, as credits less debits.
            var dre = new cLancamentos().treeView_DR_MesMes("S", "", "", "2026-03-01", "2026-04-30", unidade, "1", "0", "0", "R");
            Assert.Equal(new[] { livro.cReceita, livro.cDesconto }.OrderBy(c => c), dre.Select(l => (int)l["idcontacontabil"]).OrderBy(c => c));
            Assert.Equal(new object[] { 1500m, 0m, 1500m }, new[] { "MAR", "ABR", "TOTAL" }.Select(m => Coluna(dre, livro.cReceita, m)));
            // Desconto is only a debit, so credits less debits gives -200 in April.
            Assert.Equal(new object[] { 0m, -200m }, new[] { "MAR", "ABR" }.Select(m => Coluna(dre, livro.cDesconto, m)));

            // A number in another format is refused before the procedure runs.
            Assert.Throws<FormatException>(() => new cLancamentos().treeView_Geral("", "", "2026-03-01", "2026-04-30", unidade, "1,5", "0", "0"));
        }

        /// <summary>
        /// Entries of a scheduled item go on the supplier's account per service, and the company
        /// commission goes on revenue. DeletarLancamentosMapa removes them, keeping or dropping the
        /// supplier's cost according to its flag.
        /// </summary>
        [Fact]
        public void GerarLancamentosEscala_e_GerarComissaoEmpresaEscala_lancam_o_item_escalado_e_DeletarLancamentosMapa_os_tira()
        {
            var livro = new Livro();
            int venda = livro.Venda(new DateTime(2026, 3, 2), 1);
            int item = livro.Item(venda, 1);
            int escala = 90000 + livro.unidade;
            // DataApresentacao of 12 March becomes dtCompetencia, and Escala becomes idescala.
            var dados = new Dictionary<string, dynamic> { ["Venda"] = venda, ["Sequencia"] = 1, ["Item"] = item, ["Unidade"] = livro.unidade,
                ["DataReserva"] = new DateTime(2026, 3, 2), ["DataApresentacao"] = new DateTime(2026, 3, 12), ["Escala"] = escala };
            // The account codes and ids the methods post on: the supplier account and receptive
            // revenue.
            var contas = new Dictionary<string, dynamic> { ["contaFornecedor"] = "2110101", ["idContaFornecedor"] = livro.cFornecedor,
                ["receitaReceptivo"] = "3110101", ["idReceitaReceptivo"] = livro.cReceita };
            int motorista = Banco.Inserir("pessoas", "dsrazao", "MOTORISTA DA ESCALA");
            using (var banco = new Banco("lancamentos"))
            {
                var l = new cLancamentos(banco.trasacao);
                // Credits 150 on the supplier account with the given dsoperacaocontas, the
                // supplier and the schedule id.
                l.GerarLancamentosEscala(l, dados, "TRANSFER", 150m, contas, livro.fornecedor, "FATPAGARITEM", 1);
                // Same account, but with the driver as the external person.
                l.GerarLancamentosEscala(l, dados, "GUIA", 60m, contas, motorista, "FATPAGARGUIA", 1);
                // No value, no entry.
                l.GerarLancamentosEscala(l, dados, "ESTACIONAMENTO", 0m, contas, motorista, "FATPAGARESTACIONAMENTO", 1);
                // A negative commission is a debit of its value.
                l.GerarComissaoEmpresaEscala(l, dados, "FATCOMISSAOITEM", -40m, contas, 1);
                banco.fechaTransacao();
            }

            var linhas = Banco.Consultar("SELECT * FROM lancamentos WHERE iditem = " + item + " ORDER BY idlancamento");
            // Only three entries exist, so the zero-value call wrote none.
            Assert.Equal(new[] { "FATPAGARITEM C 150,00", "FATPAGARGUIA C 60,00", "FATCOMISSAOITEM D 40,00" },
                linhas.Select(l => l["dsoperacaocontas"] + " " + l["dsoperacao"] + " " + ((decimal)l["vlvalor"]).ToString("0.00")));
            Assert.Equal(new object[] { livro.cFornecedor, livro.fornecedor, escala, venda, new DateTime(2026, 3, 12), "VENDA Nº " + venda + " - 1, TRANSFER" },
                new[] { linhas[0]["idreduzido"], linhas[0]["idexterno"], linhas[0]["idescala"], linhas[0]["idlancamentodavenda"], linhas[0]["dtCompetencia"], linhas[0]["dscomplemento"] });
            // The commission is on revenue with no external person.
            Assert.Equal(new object[] { livro.cReceita, null, escala, "VENDA Nº " + venda + "-1-FATCOMISSAOITEM" },
                new[] { linhas[2]["idreduzido"], linhas[2]["idexterno"], linhas[2]["idescala"], linhas[2]["dscomplemento"] });

            // Taken off the schedule: the guide and the commission go, the supplier's cost stays without the schedule.
            using (var banco = new Banco("lancamentos"))
            {
                // The item list has spaces and a trailing comma. The person given replaces
                // idexterno on the kept entry.
                new cLancamentos(banco.trasacao).DeletarLancamentosMapa(" " + item + " ,", livro.operadora, false, false);
                banco.fechaTransacao();
            }
            var restantes = Banco.Consultar("SELECT * FROM lancamentos WHERE iditem = " + item);
            // The kept entry is the TRANSFER cost, now with no schedule and with the operator as
            // idexterno.
            Assert.Equal(new object[] { linhas[0]["idlancamento"], null, livro.operadora }, new[] { restantes.Single()["idlancamento"], restantes.Single()["idescala"], restantes.Single()["idexterno"] });

            // Scheduled again, the supplier's cost goes too.
            using (var banco = new Banco("lancamentos"))
            {
                // With true, the supplier's cost is removed as well.
                new cLancamentos(banco.trasacao).DeletarLancamentosMapa(item.ToString(), livro.fornecedor, true, false);
                banco.fechaTransacao();
            }
            Assert.Empty(Banco.Consultar("SELECT * FROM lancamentos WHERE iditem = " + item));
        }

        /// <summary>
        /// June 2027 exports: entries split by account type, payables open and paid, traveller
        /// products open and paid, and item profitability.
        /// </summary>
        [Fact]
        public void As_exportacoes_api_trazem_lancamentos_titulos_produtos_e_rentabilidade_do_periodo()
        {
            var livro = new Livro();
            var junho = new DateTime(2027, 6, 3);
            int ativo = Manual(livro, junho, "D", livro.cCaixa, 70m, "EXPORTA");
            int resultado = Manual(livro, junho, "C", livro.cReceita, 70m, "EXPORTA", "idpacote", 41);
            Manual(livro, new DateTime(2027, 7, 1), "C", livro.cReceita, 5m, "FORA DO PERIODO");
            var l = new cLancamentos();
            // Keeps only the ids this test wrote, since the queries read the whole period.
            List<int> Ids(List<Dictionary<string, object>> linhas, string coluna, int[] meus) => linhas.Select(x => (int)x[coluna]).Where(meus.Contains).ToList();
            var meus = new[] { ativo, resultado };
            // cCaixa (type A) appears in apiLancamentosContabeis, and cReceita (type R) in the
            // result export.
            Assert.Equal(new[] { ativo }, Ids(l.apiLancamentosContabeis("2027-06-01", "2027-06-30"), "idlancamento", meus));
            Assert.Equal(new[] { resultado }, Ids(l.apiLancamentosContabeisResultado("2027-06-01", "2027-06-30"), "idlancamento", meus));
            Assert.Equal(meus, Ids(l.api_LancamentosContabeisTodos("2027-06-01", "2027-06-30", ""), "idlancamento", meus));
            var receitas = l.buscaReceitasDespesas("2027-06-01", "2027-06-30", 41, livro.cReceita, livro.unidade).Single();
            // For package 41, the revenue account and the unit: 70 of revenue and no expense.
            Assert.Equal(new object[] { 70m, 0m, 70m }, new[] { receitas["receita"], receitas["despesa"], receitas["saldo"] });

            // A payable issued in June, due in July, with 100 of 300 paid.
            int tipo = Banco.Inserir("tipotitulo", "dstipotitulo", "HOSPEDAGEM");
            int conta = Banco.Inserir("contas", "idtitulo", 61000 + livro.unidade, "idparcela", 1, "tpconta", 2, "idcreddev", livro.fornecedor, "idtptitulo", tipo, "naberfech", 0,
                "dtemissao", new DateTime(2027, 6, 5), "dtvencimento", new DateTime(2027, 7, 10), "vltitulomo", 300m, "idmoeda", 1, "idunidade", livro.unidade);
            int pagamento = Banco.Inserir("pagamentos", "idconta", conta, "ddata", new DateTime(2027, 6, 20), "nvalor", 100m, "nvalormo", 100m, "nconta", livro.cCaixa, "idmoeda", 1);
            var aberta = l.apiContasAbertas("2027-06-01", "2027-06-30", 0).Single(x => (int)x["idconta"] == conta);
            // 300 owed, 100 paid, 200 open. TC reads PAGAR for tpconta 2.
            Assert.Equal(new object[] { "PAGAR", "HOTEL DO LIVRO", "HOSPEDAGEM", 100m, 200m }, new[] { aberta["TC"], aberta["dsrazao"], aberta["dstipotitulo"], aberta["vlpago"], aberta["vlsaldo"] });
            // Flag 1 leaves this title out.
            Assert.DoesNotContain(l.apiContasAbertas("2027-06-01", "2027-06-30", 1), x => (int)x["idconta"] == conta);
            var baixada = l.apiContasBaixadas("2027-06-01", "2027-06-30").Single(x => (int)x["idpagamento"] == pagamento);
            Assert.Equal(new object[] { conta, 100m, "CAIXA" }, new[] { baixada["idconta"], baixada["nvalormo"], baixada["nmcontacontabil"] });

            // A product of two travellers: one still open (150 of its 200 less 50 paid in part), the other settled.
            int venda = livro.Venda(junho, 0);
            livro.Item(venda, 1, "NTOTALITEM", 500m, "NTOTALNET", 400m, "NLUCROVENDA", 100m, "NTOTALNETCOB", 400m, "NPAX", 2, "IDMOEDACOB", 1, "DDATAEMISSAOITEM", junho);
            Banco.Inserir("vendapax", "idVenda", venda, "idSeqItens", 1, "idSeqPax", 1, "dsNome", "ANA", "dsSobrenome", "LIMA", "nStatusFornecedor", 0, "VLPARCIALCOB", 50m);
            Banco.Inserir("vendapax", "idVenda", venda, "idSeqItens", 1, "idSeqPax", 2, "dsNome", "RUI", "nStatusFornecedor", 1, "dtPagamento", new DateTime(2027, 6, 25), "VLPAGOCOB", 200m);
            var produto = l.api_ContasAbertas_Produtos("2027-06-01", "2027-06-30", 0).Single(x => (int)x["idvenda"] == venda);
            // A net of 400 for 2 travellers is 200 each. ANA paid 50 in part, so 150 is open.
            Assert.Equal(new object[] { 1, "ANA LIMA", 150m }, new[] { produto["idseqpax"], produto["nomepax"], produto["vlsaldo"] });
            var pago = l.api_ContasBaixadas_produtos("2027-06-01", "2027-06-30").Single(x => (int)x["idvenda"] == venda);
            Assert.Equal(new object[] { 2, 200m }, new[] { pago["idseqpax"], pago["vlpago"] });
            var rentabilidade = l.api_VendasRentabilidade_itens("2027-06-01", "2027-06-30", 0, 0).Single(x => (int)x["idvenda"] == venda);
            // Margin: 100 / 500 x 100 = 20.
            Assert.Equal(new object[] { 500m, 400m, 100m, 20m }, new[] { rentabilidade["vlvenda"], rentabilidade["vlcusto"], rentabilidade["vllucro"], rentabilidade["margem"] });
            // Flag 1 leaves this sale out.
            Assert.DoesNotContain(l.api_VendasRentabilidade_itens("2027-06-01", "2027-06-30", 0, 1), x => (int)x["idvenda"] == venda);
        }

        [Fact]
        public void getFechamentoContaContabil_avisa_a_primeira_conta_com_caixa_fechado_na_data()
        {
            var livro = new Livro();
            // The cash of cCliente and cFornecedor is closed for all of June 2027.
            Banco.Inserir("fechamentocontabil", "idcontacontabil", livro.cCliente, "dtinicial", new DateTime(2027, 6, 1), "dtfinal", new DateTime(2027, 6, 30));
            Banco.Inserir("fechamentocontabil", "idcontacontabil", livro.cFornecedor, "dtinicial", new DateTime(2027, 6, 1), "dtfinal", new DateTime(2027, 6, 30));
            using (var banco = new Banco("lancamentos"))
            {
                var l = new cLancamentos(banco.trasacao);
                string caixa = livro.cCaixa.ToString();
                // Blank accounts are taken as account 0, which is open.
                Assert.Equal("Caixa da conta (" + livro.cCliente + ") não está aberto.", l.getFechamentoContaContabil(banco.trasacao, "15/06/2027", caixa, "", livro.cCliente.ToString(), null, livro.cFornecedor.ToString(), ""));
                // Only cCaixa and blanks are given, none of them closed, so the result is an empty
                // string.
                Assert.Equal("", l.getFechamentoContaContabil(banco.trasacao, "15/06/2027", caixa, "", "", "", "", ""));
                // 1 July is after the closure, so cCliente is open.
                Assert.Equal("", l.getFechamentoContaContabil(banco.trasacao, "01/07/2027", caixa, livro.cCliente.ToString(), "", "", "", ""));
            }
        }
    }
}
