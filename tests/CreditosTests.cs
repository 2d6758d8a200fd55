/*
 * Tests the credit queries and the spreading of a card fee over the items of an invoice, against
 * the database. Each test seeds rows through Banco and builds items with Item, so every column the
 * spread reads starts at zero. It then runs cCreditos and reads the stored values back with
 * Valores. In the spread tests, calculoTaxasCreditosVenda only returns SQL text. The test runs
 * that SQL itself on the same Banco transaction and commits it with fechaTransacao before Valores
 * reads the item again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seguranca;
using Xunit;

namespace Tests
{
    public class CreditosTests
    {
        /// <summary>An item with every value the fee spread reads, 0 where not given.</summary>
        private static int Item(int idVenda, int seq, params object[] valores)
        {
            var colunas = new Dictionary<string, object>();
            foreach (string coluna in new[] { "NTOTALITEM", "NTARIFA", "NCOMISSAOEMPRESA", "NCOMISSAOREPASSE", "NCOMISSAONORMALREPASSE", "NCOMISSAOOVERREPASSE",
                "NCOMISSAOPROMOTOR", "NVALORDESCONTO", "NTAXACCEMPRESA", "NTAXAANTECCCEMPRESA", "NTAXACREDITOS", "NADICLUCRO", "NDIFERENCACAMBIO", "VLGUIA",
                "VLESTACIONAMENTO", "NADICEXTRASLUCRO", "NTAXAPROVISAO", "NCAMBIOFORNECEDOR", "NTAXACCCF" })
            {
                colunas[coluna] = 0m;
            }
            colunas["IDVENDA"] = idVenda;
            colunas["IDSEQITENS"] = seq;
            colunas["IDMOEDA"] = 1;
            colunas["NFORMALANCAMENTO"] = 0;
            // valores is read as name, value pairs, and later writes win, so a pair can override
            // IDMOEDA or any zero default. An odd count makes valores[i + 1] throw
            // IndexOutOfRangeException, and a name that is not a string throws on the cast.
            for (int i = 0; i < valores.Length; i += 2)
            {
                colunas[(string)valores[i]] = valores[i + 1];
            }
            // The dictionary is flattened back into alternating name, value arguments for
            // Banco.Inserir, whose result Valores then uses as the IDITEM to look up.
            return Banco.Inserir("vendaitens", colunas.SelectMany(c => new[] { c.Key, c.Value }).ToArray());
        }

        /// <summary>
        /// Single throws unless exactly one row matches. The assertions compare the four values by
        /// position in the SELECT's order: fee, fee MO, profit, profit MO.
        /// </summary>
        private static object[] Valores(int iditem) =>
            Banco.Consultar("SELECT NTAXACREDITOS, NTAXACREDITOSMO, NLUCROVENDA, NLUCROVENDAMO FROM vendaitens WHERE IDITEM = " + iditem).Single().Values.ToArray();

        [Fact]
        public void buscarTodosCreditos_lista_os_creditos_sem_baixa_com_os_nomes_e_as_vendas_do_credito()
        {
            int cliente = Banco.Inserir("pessoas", "dsrazao", "CLIENTE CREDITO");
            int pacote = Banco.Inserir("pacotes", "DsNome", "GRUPO CREDITO");
            int agente = Banco.Inserir("dependentespessoa", "dsnome", "AGENTE CREDITO");
            // Two credits of the same client. 12201 stays open because its conta has no payment,
            // while 12202's conta gets a payment of its whole 100, so the Single below expects
            // only the first.
            int aberto = Banco.Inserir("creditos", "idCliente", cliente, "idPacote", pacote, "idAgente", agente, "vlvalor", 300m, "idTitulo", 12201, "dtEmissao", "2032-02-03", "nTaxaCC", 2m);
            Banco.Inserir("creditos", "idCliente", cliente, "idPacote", pacote, "vlvalor", 100m, "idTitulo", 12202);
            int contaAberta = Banco.Inserir("contas", "idtitulo", 12201, "idcreddev", cliente);
            int contaBaixada = Banco.Inserir("contas", "idtitulo", 12202, "idcreddev", cliente);
            Banco.Inserir("pagamentos", "idconta", contaBaixada, "nvalor", 100m);
            // The card line points at the open credit's conta through idcontareembolsos, and
            // through that link buscarTodosCreditosVendas is expected to find sale 12203.
            Banco.Inserir("cartoesdavenda", "IdVenda", 12203, "dDataEmissao", "2032-02-04", "nValorCartao", 150m, "idcontareembolsos", contaAberta);

            var creditos = new cCreditos();
            var lista = creditos.buscarTodosCreditos(cliente, 0, 0);
            // dtEmissao comes back as text in day/month/year order, and vlbaixado is 0 since
            // nothing was paid on the open credit.
            Assert.Equal(new object[] { aberto, "CLIENTE CREDITO", "AGENTE CREDITO", "GRUPO CREDITO", "03/02/2032", 0m },
                new[] { "idCreditos", "Cliente", "Agente", "Pacote", "dtEmissao", "vlbaixado" }.Select(c => lista.Single()[c]));
            Assert.Equal(new object[] { 12203, 150m }, new[] { "idvenda", "nvalorCartao" }.Select(c => creditos.buscarTodosCreditosVendas(aberto).Single()[c]));
            creditos.fechaTransacao();
        }

        [Fact]
        public void calculoTaxasCreditosVenda_espalha_a_taxa_do_cartao_pelos_itens_da_fatura_e_o_conferido_a_zera()
        {
            // The invoice's title is the sale: 1000 at 3.5% gives a fee of 35 over an item base of
            // 200 x 3 + 400 = 1000, a share of 0.035.
            Banco.Inserir("contas", "nrfatura", 12211, "idtitulo", 12211);
            Banco.Inserir("creditos", "idTitulo", 12211, "vlvalor", 1000m, "nTaxaCC", 3.5m);
            // Three items of sale 12211: one with a tariff and every deduction set, one with no
            // tariff, and one with a quantity of 0.
            int tarifado = Item(12211, 1, "NTARIFA", 200m, "NQUANTIDADE", 3, "NTOTALITEM", 600m, "NCOMISSAOEMPRESA", 50m, "NCOMISSAONORMALREPASSE", 10m, "NTAXACCCF", 2m,
                "NCOMISSAOOVERREPASSE", 5m, "NCOMISSAOPROMOTOR", 3m, "NVALORDESCONTO", 1m, "NTAXACCEMPRESA", 4m, "NTAXAANTECCCEMPRESA", 1m, "NADICLUCRO", 6m,
                "NDIFERENCACAMBIO", 2m, "VLGUIA", 3m, "VLESTACIONAMENTO", 1m, "NADICEXTRASLUCRO", 4m, "NTAXAPROVISAO", 5m);
            int semTarifa = Item(12211, 2, "NQUANTIDADE", 2, "NTOTALITEM", 400m, "NCOMISSAOEMPRESA", 40m);
            int semQuantidade = Item(12211, 3, "NTARIFA", 100m, "NQUANTIDADE", 0);
            Banco.Inserir("contas", "nrfatura", 12212, "idtitulo", 12212);
            Item(12212, 1, "NTARIFA", 100m, "NQUANTIDADE", 1, "NTOTALITEM", 100m);

            using (var banco = new Banco("vendaitens"))
            {
                // The third argument 0 is the run that writes the fees; the SQL it returns is
                // executed here inside the same transaction.
                string sql = new cCreditos(banco.trasacao).calculoTaxasCreditosVenda(banco.trasacao, 12211, 0).ToString();
                banco.executaNaoQuery(sql, false);
                // An invoice whose title has no credit yields empty SQL, and so does invoice 12211
                // when the third argument is 2.
                Assert.Equal("", new cCreditos(banco.trasacao).calculoTaxasCreditosVenda(banco.trasacao, 12212, 0).ToString());
                Assert.Equal("", new cCreditos(banco.trasacao).calculoTaxasCreditosVenda(banco.trasacao, 12211, 2).ToString());
                banco.fechaTransacao();
            }
            // Fee 200 x 0.035 = 7 and per unit (50 - (10 - 2 + 5 + 3 + 1 + 4 + 1 + 7)) x 3 + 6 + 2 - 3 - 1 + 4 - 5 = 66, over 3;
            // fee 400 / 2 x 0.035 = 7 and (40 - 7) x 2 = 66, over 2.
            Assert.Equal(new object[] { 7m, 7m, 22m, 22m }, Valores(tarifado));
            Assert.Equal(new object[] { 7m, 7m, 33m, 33m }, Valores(semTarifa));
            // The item with quantity 0 still gets a fee from its tariff, 100 x 0.035 = 3.5; its
            // profit is not checked.
            Assert.Equal(3.5m, Valores(semQuantidade)[0]);

            using (var banco = new Banco("vendaitens"))
            {
                // Rerunning with third argument 1 zeroes the fee and the profit loses that
                // deduction. For the first item that gives ((50 - 22) x 3 + 6 + 2 - 3 - 1 + 4 - 5)
                // / 3 = 29, and for the second (40 x 2) / 2 = 40.
                banco.executaNaoQuery(new cCreditos(banco.trasacao).calculoTaxasCreditosVenda(banco.trasacao, 12211, 1).ToString(), false);
                banco.fechaTransacao();
            }
            Assert.Equal(new object[] { 0m, 0m, 29m, 29m }, Valores(tarifado));
            Assert.Equal(new object[] { 0m, 0m, 40m, 40m }, Valores(semTarifa));
        }

        [Fact]
        public void calculoTaxasCreditosVenda_conta_uma_vez_o_titulo_de_varias_parcelas_da_fatura()
        {
            // Fees 1000 x 3% + 500 x 6% = 60 over items of 1000 + 500, a share of 0.04, the second title in 3 instalments.
            Banco.Inserir("contas", "nrfatura", 12221, "idtitulo", 12221);
            Banco.Inserir("creditos", "idTitulo", 12221, "vlvalor", 1000m, "nTaxaCC", 3m);
            int item = Item(12221, 1, "NQUANTIDADE", 1, "NTOTALITEM", 1000m);
            // Three conta rows tie title 12222 to the same invoice. If each were counted, the fees
            // would be 30 + 3 x 30 = 120 and the share 0.08, giving the first item 80 instead of
            // 40.
            Banco.Executar("INSERT INTO contas (nrfatura, idtitulo) VALUES (12221, 12222), (12221, 12222), (12221, 12222)");
            Banco.Inserir("creditos", "idTitulo", 12222, "vlvalor", 500m, "nTaxaCC", 6m);
            // IDMOEDA 2 with a supplier rate of 5 makes the MO value differ from the local one,
            // and the second assertion reads that MO value.
            int dolar = Item(12222, 1, "NQUANTIDADE", 1, "NTOTALITEM", 500m, "IDMOEDA", 2, "NCAMBIOFORNECEDOR", 5m);

            using (var banco = new Banco("vendaitens"))
            {
                banco.executaNaoQuery(new cCreditos(banco.trasacao).calculoTaxasCreditosVenda(banco.trasacao, 12221, 0).ToString(), false);
                banco.fechaTransacao();
            }
            Assert.Equal(40m, Valores(item)[0]);
            // The dollar item, entered in the supplier's currency: its fee 500 x 0.04 = 20 is 4 at 5.
            Assert.Equal(4m, Valores(dolar)[1]);
        }
    }
}
