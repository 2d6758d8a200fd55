/*
 * Tests the receptive sale item class against a real database. The helpers seed currencies,
 * services, sales, passengers and items through Banco. Each test then calls one or more
 * cVendaItensReceptivo methods and reads the stored rows back to check totals, discounts, schedule
 * groupings, reports and import checks. Item writes zero into every amount column, so a test gives
 * only the values it needs. Methods that write take a transaction, which NaTransacao opens through
 * cVendasMes and commits after the call. Each test uses its own sale numbers, so queries filtered
 * by sale see only that test's rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seguranca;
using Xunit;

namespace Tests
{
    public class VendaItensReceptivoTests
    {
        /// <summary>
        /// Fixed IdMoeda given to the dollar row, written explicitly so tests can use it without
        /// reading it back.
        /// </summary>
        private const int Dolar = 10001;

        /// <summary>Currency 1 is the Real; the dollar converts by multiplying by the rate.</summary>
        private static void Moedas()
        {
            // IF NOT EXISTS lets every test call Moedas again without a duplicate-key failure.
            // IDENTITY_INSERT has to be on to write an explicit IdMoeda into the identity column,
            // and it is switched off again because SQL Server allows it on only one table per
            // session.
            Banco.Executar("IF NOT EXISTS (SELECT 1 FROM moedas WHERE IdMoeda = 1) BEGIN SET IDENTITY_INSERT moedas ON; " +
                "INSERT INTO moedas (IdMoeda, dssigla, dsFatorConversao) VALUES (1, 'BRL', '*'); SET IDENTITY_INSERT moedas OFF END");
            // Same guarded insert for the dollar row, with its sign-in-data code and the shared
            // constant as its id.
            Banco.Executar("IF NOT EXISTS (SELECT 1 FROM moedas WHERE IdMoeda = " + Dolar + ") BEGIN SET IDENTITY_INSERT moedas ON; " +
                "INSERT INTO moedas (IdMoeda, dssigla, dsFatorConversao) VALUES (" + Dolar + ", 'USD', '*'); SET IDENTITY_INSERT moedas OFF END");
        }

        /// <summary>
        /// Returns the new service id. nacInt 1 marks the service used as international in the
        /// validation test. The category codes the tests pass (R, TI, TO, I, S) are what the
        /// queries below filter by.
        /// </summary>
        private static int Servico(string nome, string categoria, int nacInt = 0) =>
            Banco.Inserir("servicos", "dsNome", nome, "dsCateg", categoria, "nNacInt", nacInt, "corservico", "#" + categoria);

        /// <summary>
        /// Sale rows get the defaults below, and any column given in colunasEValores replaces its
        /// default, as the tests that pass another nSituacao or dDataEmissao rely on.
        /// </summary>
        private static void Venda(int idVenda, params object[] colunasEValores)
        {
            Banco.Inserir("vendames", Banco.ComPadroes(colunasEValores, "idVenda", idVenda, "nSistema", 1, "nSituacao", 1, "nSituacaoProcessada", 0, "dDataEmissao", new DateTime(2026, 3, 2)));
            // Every sale gets one principal adult passenger. His name and phone reappear in the
            // transfer listing as "JOAO SILVA" and "AGENCIA ONDA - 4899".
            Banco.Inserir("paxreceptivo", "idVenda", idVenda, "nmPax", "JOAO SILVA", "flPrincipal", "SIM", "tpPax", "ADT", "dsTelefone", "4899");
        }

        /// <summary>
        /// Inserts an item of one adult in reais with every amount the totals read at 0, then the
        /// columns given; with an issuer invoice already made, so its commission is kept as it is.
        /// </summary>
        private static int Item(int idVenda, int seq, int servico, params object[] colunasEValores)
        {
            // Exchange rates of 1 and currency 1 on both sides make reais and foreign amounts
            // equal unless a test overrides them.
            var padroes = new List<object> { "IDVENDA", idVenda, "IDSEQITENS", seq, "IDSERVICO", servico, "IDMOEDA", 1, "IDMOEDANET", 1, "NCAMBIOCLIENTE", 1m,
                "NCAMBIOFORNECEDOR", 1m, "NADT", 1, "NPAX", 1, "NQUANTIDADE", 1 };
            // Every passenger type other than adult, and every discounted count, starts at zero so
            // the pax totals reflect only NADT.
            foreach (string c in new[] { "NCHD", "NCOLO", "NMIDADE", "RED", "FREE", "NNOITES", "QTDADTDESCONTO", "QTDCHDDESCONTO", "QTDCOLODESCONTO", "QTDMIDESCONTO" })
            {
                padroes.AddRange(new object[] { c, 0 });
            }
            foreach (string c in new[] { "NTARIFAADT", "NTARIFACHD", "NTARIFACOLO", "NTARIFAMIDADE", "NTARIFARED", "NTARIFANETADT", "NTARIFANETCHD", "NTARIFANETCOLO",
                "NTARIFANETMIDADE", "NTARIFANETRED", "NTARIFANETFREE", "NTOTALDESCONTO", "NPAGODIRETO", "NPAGOCCCREDITO", "NTOTALITEM", "NTOTALNET" })
            {
                // Each amount has a reais column and an MO twin in the item's currency, and both
                // are zeroed together.
                padroes.AddRange(new object[] { c, 0m, c + "MO", 0m });
            }
            foreach (string c in new[] { "NTARIFANETADTBASE", "NTARIFANETCHDBASE", "NTARIFANETCOLOBASE", "NTARIFANETMIBASE", "NTARIFANETREDBASE",
                "VLGUIA", "VLESTACIONAMENTO", "VLPARADA", "VLRESGATE", "NTAXAPROVISAO", "NCOMISSAOPROMOTOR", "NCOMISSAOEMISSOR", "NLUCROVENDA", "NTOTALREPASSE", "NVALORIRRF" })
            {
                // Base nets, schedule costs and commissions exist only in reais, so only one
                // column is zeroed per name.
                padroes.AddRange(new object[] { c, 0m });
            }
            // The contas row is keyed by sale and sequence rather than item id, so it can be
            // written before the item exists.
            Banco.Inserir("contas", "idvenda", idVenda, "idseqitens", seq, "dsoperacao", "FATPAGAREMISSOR", "nrfatura", 1);
            // Returns the new IDITEM, which the tests pass to the class methods and to LinhaItem.
            return Banco.Inserir("vendaitens", Banco.ComPadroes(colunasEValores, padroes.ToArray()));
        }

        /// <summary>
        /// Single makes the test fail if the id matches no row or more than one.
        /// </summary>
        private static Dictionary<string, object> LinhaItem(int item) => Banco.Consultar("SELECT * FROM vendaitens WHERE IDITEM = " + item).Single();

        /// <summary>Runs the call on a transaction of its own and commits it.</summary>
        private static void NaTransacao(Action<System.Data.SqlClient.SqlTransaction> acao)
        {
            // If acao throws, fechaTransacao is never reached and the exception leaves through the
            // using block. The failing tests then check that the item row still holds its
            // defaults.
            using (var vendas = new cVendasMes())
            {
                acao(vendas.trasacao);
                vendas.fechaTransacao();
            }
        }

        [Fact]
        public void calcularCambio_e_calcularTotalItem_convertem_pelo_cambio_do_cliente_e_tiram_comissao_e_lucro()
        {
            Moedas();
            // A two-unit dollar item whose client rate 5.20 is above the supplier rate 5.00, with
            // amounts given only in dollars.
            var item = new cVendaItensReceptivo
            {
                IDMOEDA = Dolar, IDMOEDANET = Dolar, NCAMBIOCLIENTE = 5.20m, NCAMBIOFORNECEDOR = 5.00m, NQUANTIDADE = 2,
                NTARIFAMO = 100m, NTAXAEMBARQUEMO = 10m, NVALORDESCONTOMO = 5m, NADICLUCROMO = 4m, NCOMISSAOREPASSEMO = 5m,
                NTOTALNETMO = 150m, NTOTALNET = 780m, NPERCOMISSAOREPASSE = 10m
            };

            // Conversion runs first, so the later calls work on reais fields that are already
            // filled.
            item.calcularCambio();
            item.calcularMarkup();
            item.calcularTotalItem();
            item.calcularComissaoRepasse("NPERCOMISSAOREPASSE");

            // Tariff 100 and boarding tax 10 are converted at the client rate 5.20, not the
            // supplier rate.
            Assert.Equal(520.00m, item.NTARIFA);
            Assert.Equal(52.00m, item.NTAXAEMBARQUE);
            // The 5 of discount over the tariff of 100 is stored as a 5 percent rate.
            Assert.Equal(5m, item.NPERDESCONTO);
            // (100 + 10 - 5) x 2 in dollars, and 546.00 x 2 in reais, then the extra profit of 4 (20.80 in reais).
            Assert.Equal(214m, item.NTOTALITEMMO);
            Assert.Equal(1112.80m, item.NTOTALITEM);
            // The company commission of 30 dollars is stored in reais as 30 × 5.20 = 156.
            Assert.Equal(30m, item.NCOMISSAOEMPRESAMO);
            Assert.Equal(156m, item.NCOMISSAOEMPRESA);
            Assert.Equal(32m, item.NLUCROVENDAMO);
            // The exchange difference 2 x 100 x (5.20 - 5.00) = 40 joins the base of the pass-on commission: 10% of 144.
            Assert.Equal(40m, item.NDIFERENCACAMBIOMO);
            Assert.Equal(14.4m, item.NCOMISSAONORMALREPASSEMO);
        }

        [Fact]
        public void validarItem_recusa_item_sem_servico_cambio_invertido_e_real_em_servico_internacional()
        {
            Moedas();
            int internacional = Servico("PASSEIO BUENOS AIRES", "R", 1);

            // An empty item fails on the service check before any exchange rule is reached.
            Assert.Equal("Informe o serviço", Assert.Throws<Exception>(() => new cVendaItensReceptivo().validarItem()).Message);
            var dolar = new cVendaItensReceptivo { IDSERVICO = internacional, IDMOEDA = Dolar, NCAMBIOCLIENTE = 5.00m, NCAMBIOFORNECEDOR = 5.20m };
            // The supplier rate 5.20 above the client rate 5.00 is rejected for a dollar item.
            Assert.Equal("Câmbio Fornecedor não pode ser maior que o câmbio Cliente", Assert.Throws<Exception>(() => dolar.validarItem()).Message);
            var real = new cVendaItensReceptivo { IDSERVICO = internacional, IDMOEDA = 1 };
            // Currency 1 on a service inserted with nacInt 1 is refused.
            Assert.Equal("Para serviços internacionais não pode ser utilizada a moeda Real!", Assert.Throws<Exception>(() => real.validarItem()).Message);
            // Equal client and supplier rates pass, so only a strictly higher supplier rate is an
            // error.
            dolar.NCAMBIOFORNECEDOR = 5.00m;
            dolar.validarItem();
        }

        [Fact]
        public void CalcularTotaisItem_grava_net_venda_repasse_lucro_markup_e_promotor_com_o_cambio()
        {
            Moedas();
            // The promoter's 2 percent lives in perpromotor. The item is inserted with
            // NPERPROMOTOR 0 so the test can show the rate being read from there.
            int promotor = Banco.Inserir("pessoas", "dsrazao", "PROMOTOR PRAIA");
            Banco.Inserir("perpromotor", "idpromotor", promotor, "percomissao", 2m);
            Venda(10201);
            // Two adults and one child in dollars. The reais tariffs are given directly at the
            // client rate, for example 100 × 5.20 = 520, while the nets are given only in dollars.
            int item = Item(10201, 1, Servico("CITY TOUR", "R"), "IDMOEDA", Dolar, "IDMOEDANET", Dolar, "NCAMBIOCLIENTE", 5.2m, "NCAMBIOFORNECEDOR", 5m,
                "NADT", 2, "NCHD", 1, "NPAX", 3, "NQUANTIDADE", 3, "NTARIFAADTMO", 100m, "NTARIFACHDMO", 50m, "NTARIFAADT", 520m, "NTARIFACHD", 260m,
                "NTARIFANETADTMO", 60m, "NTARIFANETCHDMO", 30m, "NTARIFANETADTBASE", 280m, "NTARIFANETCHDBASE", 140m,
                "NPERCOMISSAOREPASSE", 10m, "IDPROMOTORITEM", promotor, "NPERPROMOTOR", 0m, "NCOMISSAOEMISSOR", 7m);

            // Runs inside a committed transaction so that LinhaItem reads the recalculated row.
            NaTransacao(t => new cVendaItensReceptivo(t).CalcularTotaisItem(t, item, 1));

            var linha = LinhaItem(item);
            // Sale 2 x 520 + 260 = 1300 in reais (250 in dollars); net 2 x 60 + 30 = 150 dollars at the supplier's 5.00.
            Assert.Equal(1300m, linha["NTOTALITEM"]);
            Assert.Equal(250m, linha["NTOTALITEMMO"]);
            // The net of 150 dollars becomes reais at the supplier rate: 150 × 5.00 = 750.
            Assert.Equal(750m, linha["NTOTALNET"]);
            Assert.Equal(150m, linha["NTOTALNETMO"]);
            // Per-pax averages over 3 pax: 1300 / 3 = 433.33 and 750 / 3 = 250.
            Assert.Equal(433.33m, linha["NTARIFA"]);
            Assert.Equal(250m, linha["NTARIFANET"]);
            // Commission (1300 - 750) / 3 = 183.33 a pax, 35.26 in dollars at the client's 5.20; 10% passed on.
            Assert.Equal(183.33m, linha["NCOMISSAOEMPRESA"]);
            Assert.Equal(35.26m, linha["NCOMISSAONORMALMO"]);
            // The pass-on is 10 percent of the total sale, 130, which is 43.33 a pax.
            Assert.Equal(130m, linha["NTOTALREPASSE"]);
            Assert.Equal(43.33m, linha["NCOMISSAOREPASSE"]);
            // Profit (183.33 x 3 - 130) / 3 a pax, and that over 5.20 in dollars.
            Assert.Equal(140m, linha["NLUCROVENDA"]);
            Assert.Equal(26.92m, linha["NLUCROVENDAMO"]);
            // Markup against the base net of 2 x 280 + 140 = 700: 100 - 700 / 1300 x 100.
            Assert.Equal(46.15m, linha["NMARKUP"]);
            // The promoter's 2% of the sale, a pax.
            Assert.Equal(2m, linha["NPERPROMOTOR"]);
            Assert.Equal(8.67m, linha["NCOMISSAOPROMOTOR"]);
            // The issuer commission of 7 survives the recalculation, since the helper gave the
            // item an issuer invoice.
            Assert.Equal(7m, linha["NCOMISSAOEMISSOR"]);
        }

        [Fact]
        public void CalcularTotaisItem_recusa_pagamento_direto_maior_que_o_total_do_item_sozinho_ou_com_o_distribuido()
        {
            Moedas();
            int servico = Servico("TRANSFER HOTEL", "R");
            Venda(10202);
            // The direct payment of 260 is above the item total of 250 on its own.
            int acima = Item(10202, 1, servico, "NTARIFAADT", 250m, "NTARIFAADTMO", 250m, "NPAGODIRETO", 260m, "NPAGODIRETOMO", 260m);
            // The direct payment of 200 is within 250 by itself, but the 60 distributed to the
            // item brings it to 260.
            int comDistribuido = Item(10202, 2, servico, "NTARIFAADT", 250m, "NTARIFAADTMO", 250m, "NPAGODIRETO", 200m, "NPAGODIRETOMO", 200m);
            // pagamentosdistribuidos stores the item id as text, so it is converted with ToString.
            Banco.Inserir("pagamentosdistribuidos", "Item", comDistribuido.ToString(), "Pagamento", "1", "valor", 60m);

            var direto = Assert.Throws<Exception>(() => NaTransacao(t => new cVendaItensReceptivo(t).CalcularTotaisItem(t, acima, 1)));
            var somado = Assert.Throws<Exception>(() => NaTransacao(t => new cVendaItensReceptivo(t).CalcularTotaisItem(t, comDistribuido, 1)));

            // Messages begin with '#' and show amounts with a comma decimal separator and two
            // places.
            Assert.Equal("#O valor do Pagamento Direto: 260,00 é maior que o Total do Item 250,00", direto.Message);
            Assert.Equal("#Pagamento Direto: 200,00 com o Pagamento Distribuido: 60,00 é maior que o Total do Item 250,00", somado.Message);
            // The exception stopped the commit, so the item total remains the helper's 0.
            Assert.Equal(0m, LinhaItem(acima)["NTOTALITEM"]);
        }

        [Fact]
        public void SalvarDescontosVenda_reparte_o_desconto_pelos_itens_e_poe_o_arredondamento_no_ultimo()
        {
            Moedas();
            // The manager may give up to 5 percent, and the password given below matches the
            // stored one.
            int usuario = Banco.Inserir("usuarios", "nmusuario", "GERENTE", "dssenha", "s3nha", "percentualMaximoDesconto", 5m);
            int servico = Servico("PASSEIO ESCUNA", "R");
            Venda(10301);
            // Three items of 100 each, for a sale total of 300.
            int[] itens = Enumerable.Range(1, 3).Select(seq => Item(10301, seq, servico, "NTARIFAADT", 100m, "NTARIFAADTMO", 100m)).ToArray();

            // The discount is passed as a value of 10, and the percentage is derived from it.
            NaTransacao(t => new cVendaItensReceptivo(t).SalvarDescontosVenda(t, usuario, 10301, 0m, 10m, "cliente antigo", "s3nha"));

            // 10 of 300 is 3.33%: 3.33 on each item leaves 0.01, which goes to the last one.
            var venda = Banco.Consultar("SELECT Desconto, percentualDesconto, justificativaDesconto FROM vendames WHERE idVenda = 10301").Single();
            Assert.Equal(10m, venda["Desconto"]);
            Assert.Equal(3.33m, venda["percentualDesconto"]);
            Assert.Equal("cliente antigo", venda["justificativaDesconto"]);
            var linhas = itens.Select(LinhaItem).ToArray();
            Assert.Equal(new[] { 3.33m, 3.33m, 3.34m }, linhas.Select(l => (decimal)l["NTOTALDESCONTO"]));
            Assert.Equal(new[] { 3.33m, 3.33m, 3.34m }, linhas.Select(l => (decimal)l["NPERDESCONTO"]));
            // Each item total drops by its own share: 100 − 3.33 = 96.67, and the last one is 100
            // − 3.34 = 96.66.
            Assert.Equal(new[] { 96.67m, 96.67m, 96.66m }, linhas.Select(l => (decimal)l["NTOTALITEM"]));
        }

        [Fact]
        public void SalvarDescontosVenda_automatico_usa_o_desconto_dos_links_de_pagamento_sem_pedir_senha()
        {
            Moedas();
            int servico = Servico("MERGULHO", "R");
            Venda(10302);
            int primeiro = Item(10302, 1, servico, "NTARIFAADT", 100m, "NTARIFAADTMO", 100m);
            // The second item has two adults at 100, so the sale totals 300 and it carries two
            // thirds of any discount.
            int segundo = Item(10302, 2, servico, "NADT", 2, "NPAX", 2, "NTARIFAADT", 100m, "NTARIFAADTMO", 100m);
            // The discount of 6 is read from the payment link table, not from the arguments, which
            // are all zero.
            Banco.Inserir("pagamentospixpagseguro", "idvenda", 10302, "vldesconto", 6m);

            // No user and a null password, with the final flag set to automatic.
            NaTransacao(t => new cVendaItensReceptivo(t).SalvarDescontosVenda(t, 0, 10302, 0m, 0m, "desconto do link", null, true));

            // 6 of 300 is 2 percent. The first item takes 2, the second 4, and 4 over two adults
            // is 2 a pax in NVALORDESCONTO.
            Assert.Equal(2m, Banco.Consultar("SELECT percentualDesconto FROM vendames WHERE idVenda = 10302").Single()["percentualDesconto"]);
            Assert.Equal(2m, LinhaItem(primeiro)["NTOTALDESCONTO"]);
            Assert.Equal(4m, LinhaItem(segundo)["NTOTALDESCONTO"]);
            Assert.Equal(2m, LinhaItem(segundo)["NVALORDESCONTO"]);
        }

        [Fact]
        public void SalvarDescontosVenda_recusa_senha_errada_e_percentual_acima_do_maximo_do_usuario()
        {
            Moedas();
            int usuario = Banco.Inserir("usuarios", "nmusuario", "VENDEDOR", "dssenha", "abc", "percentualMaximoDesconto", 5m);
            Venda(10303);
            int item = Item(10303, 1, Servico("CATAMARA", "R"), "NTARIFAADT", 200m, "NTARIFAADTMO", 200m);

            // 10 of 200 is 5 percent, no higher than the user's maximum, so this call can fail
            // only on the password.
            var senha = Assert.Throws<Exception>(() => NaTransacao(t => new cVendaItensReceptivo(t).SalvarDescontosVenda(t, usuario, 10303, 0m, 10m, "x", "errada")));
            // 20 of 200 is 10 percent, double the user's 5. The message shows the derived
            // percentage and the limit with four decimals.
            var acima = Assert.Throws<Exception>(() => NaTransacao(t => new cVendaItensReceptivo(t).SalvarDescontosVenda(t, usuario, 10303, 0m, 20m, "x", "abc")));

            Assert.Equal("#Senha inválida", senha.Message);
            Assert.Equal("#Percentual do valor informado: 10 - percentual máximo permitido: 5,0000%", acima.Message);
            // Neither failed call left a discount on the item.
            Assert.Equal(0m, LinhaItem(item)["NTOTALDESCONTO"]);
        }

        [Fact]
        public void BuscarItensDaEscala_e_CalcularTarifa_montam_a_escala_por_servico_hotel_nacional_e_guia()
        {
            Moedas();
            // The Brazilian region comes from a helper in another test class. The national hotel's
            // city is linked to it through a state, while the foreign hotel has no city.
            int regiao = ConsultasCadastrosTests.NovaLinha("RegioesBrasil");
            int sc = Banco.Inserir("estados", "dsestado", "SC", "IdRegiaoBrasil", regiao);
            int floripa = Banco.Inserir("cepcidades", "dscidade", "FLORIANOPOLIS", "IdEstado", sc);
            int nacional = Banco.Inserir("pessoas", "dsrazao", "HOTEL ILHA", "idCidade", floripa);
            int estrangeiro = Banco.Inserir("pessoas", "dsrazao", "HOTEL PUNTA");
            int ingles = Banco.Inserir("idiomas", "dsNome", "INGLES");
            int espanhol = Banco.Inserir("idiomas", "dsNome", "ESPANHOL");
            // Guide tariffs are per language: 90 for English and 120 for Spanish. The two sales
            // below use one language each.
            Banco.Inserir("tarifarioguia", "ididioma", ingles, "valor", 90m);
            Banco.Inserir("tarifarioguia", "ididioma", espanhol, "valor", 120m);
            int guia = Banco.Inserir("pessoas", "dsrazao", "GUIA BETO");
            int transfer = Servico("IN AEROPORTO FLN", "TI");
            Venda(10401, "idIdioma", ingles);
            Venda(10402, "idIdioma", espanhol);
            // All three items share schedule 10401 even though b and c belong to sale 10402. a and
            // b share the national hotel and a guide, while c has the foreign hotel and no guide.
            int a = Item(10401, 1, transfer, "IDESCALA", 10401, "IDHOTELITEM", nacional, "NADT", 2, "NPAX", 2, "NTARIFANETADT", 40m, "IDGUIA", guia);
            int b = Item(10402, 1, transfer, "IDESCALA", 10401, "IDHOTELITEM", nacional, "NTARIFANETADT", 40m, "IDGUIA", guia);
            int c = Item(10402, 2, transfer, "IDESCALA", 10401, "IDHOTELITEM", estrangeiro, "NTARIFANETADT", 40m);

            var mapa = new cVendaItensReceptivo().BuscarItensDaEscala(10401, "MAPA");
            var escala = new cVendaItensReceptivo().BuscarItensDaEscala(10401, "ESCALA");
            var tarifa = new cVendaItensReceptivo().CalcularTarifa(a + "," + b + "," + c).Single();
            var semGuia = new cVendaItensReceptivo().CalcularTarifa(c.ToString()).Single();

            // The items joined by the query come in no set order.
            int[] Itens(object lista) => ((string)lista).Split(',').Select(int.Parse).OrderBy(i => i).ToArray();
            // In the map view, items at the same hotel are joined into one ItemServico list, so a
            // and b appear together and c appears alone.
            Assert.Equal(new[] { a, b }, Itens(mapa.Single(l => (int)l["Item"] == a)["ItemServico"]));
            Assert.Equal(c.ToString(), mapa.Single(l => (int)l["Item"] == c)["ItemServico"]);
            // Nacional is 1 for both items at the hotel with a Brazilian city and 0 for the
            // foreign one.
            Assert.Equal(new[] { 1, 1, 0 }, mapa.OrderBy(l => (int)l["Item"]).Select(l => (int)l["Nacional"]));
            // 2 + 1 + 1 passengers across the three items.
            Assert.Equal(4, (int)mapa[0]["TotalPax"]);
            // The schedule view joins all three items whatever their hotel.
            Assert.All(escala, l => Assert.Equal(new[] { a, b, c }, Itens(l["ItemServico"])));
            // Net 2 x 40 + 40 + 40, and the dearest guide tariff of the languages of the sales with a guide.
            Assert.Equal(160m, tarifa["TotalNet"]);
            Assert.Equal(120m, tarifa["TotalGuia"]);
            Assert.Equal(4, Convert.ToInt32(tarifa["Pax"]));
            Assert.Equal(40m, semGuia["TotalNet"]);
            // With no guide on the item, the guide tariff is 0 rather than missing.
            Assert.Equal(0m, semGuia["TotalGuia"]);
            // Empty lists of items and languages give an empty result.
            Assert.Empty(new cVendaItensReceptivo().BuscarTarifarioGuia(new List<Dictionary<string, object>>(), new List<Dictionary<string, object>>()));
        }

        [Fact]
        public void AtualizarValorDoItem_distribui_os_custos_da_escala_e_devolve_o_saldo_do_item()
        {
            Moedas();
            int transportadora = Banco.Inserir("pessoas", "dsrazao", "VANS SUL");
            int outra = Banco.Inserir("pessoas", "dsrazao", "VANS NORTE");
            int servico = Servico("OUT AEROPORTO FLN", "TO");
            Venda(10403);
            // Two adults at 100 of sale and 70 of net, so 200 of sale in total.
            int item = Item(10403, 1, servico, "IDESCALA", 10403, "NADT", 2, "NPAX", 2, "NTARIFAADT", 100m, "NTARIFAADTMO", 100m, "NTARIFANETADT", 70m, "NTARIFANETADTMO", 70m);
            // This item already has another supplier, and below it is updated from the map rather
            // than the schedule.
            int alheio = Item(10403, 2, servico, "IDESCALA", 10403, "IDFORNECEDOR", outra, "NTARIFAADT", 100m, "NTARIFAADTMO", 100m, "NTARIFANETADT", 70m, "NTARIFANETADTMO", 70m);
            // Dollar item with supplier rate 5.00 and five adults, used to check how a reais cost
            // is converted.
            int dolar = Item(10403, 3, servico, "IDESCALA", 10403, "IDMOEDA", Dolar, "IDMOEDANET", Dolar, "NCAMBIOFORNECEDOR", 5m, "NADT", 5, "NPAX", 5);
            decimal transporte = 0, guia = 0, deOutro = 0;

            // All four updates share one transaction and one class instance, and they are
            // committed together.
            NaTransacao(t =>
            {
                var vendaItens = new cVendaItensReceptivo(t);
                // Transport cost of 45 a pax for the item, charged to the carrier.
                transporte = vendaItens.AtualizarValorDoItem(new cDistribuicao(t) { Origem = "ESCALA" }, "FATPAGARITEM", item, 0m, 45m, 0m, 1, transportadora);
                // Guide call with 30 and 5, which together are stored as VLGUIA 35.
                guia = vendaItens.AtualizarValorDoItem(new cDistribuicao(t) { Origem = "ESCALA" }, "FATPAGARGUIA", item, 30m, 0m, 5m, 1, transportadora);
                deOutro = vendaItens.AtualizarValorDoItem(new cDistribuicao(t) { Origem = "MAPA" }, "FATPAGARITEM", alheio, 0m, 45m, 0m, 1, transportadora);
                vendaItens.AtualizarValorDoItem(new cDistribuicao(t) { Origem = "ESCALA" }, "FATPAGARITEM", dolar, 0m, 100m, 0m, 1, transportadora);
            });

            var linha = LinhaItem(item);
            // The carrier becomes both the supplier and the driver of the item.
            Assert.Equal(transportadora, linha["IDFORNECEDOR"]);
            Assert.Equal(transportadora, linha["idMotorista"]);
            Assert.Equal(45m, linha["NTARIFANETADT"]);
            // 45 a pax for two adults.
            Assert.Equal(90m, linha["NTOTALNET"]);
            Assert.Equal(35m, linha["VLGUIA"]);
            // 200 of sale less 90 of transport, then less 35 of guide.
            Assert.Equal(110m, transporte);
            Assert.Equal(75m, guia);
            // An item of another supplier distributed from the map keeps its net of 70.
            Assert.Equal(70m, LinhaItem(alheio)["NTARIFANETADT"]);
            Assert.Equal(30m, deOutro);
            // A dollar item at 5.00: 100 reais a pax are 20 dollars a pax, 100 dollars (500 reais) for 5 pax.
            Assert.Equal(new object[] { 100m, 20m, 20m, 100m, 500m }, new[] { "NTARIFANETADT", "NTARIFANETADTMO", "NTARIFANETREDMO", "NTOTALNETMO", "NTOTALNET" }.Select(c => LinhaItem(dolar)[c]));
        }

        [Fact]
        public void Itens_da_escala_trazem_o_guia_e_os_itens_sem_veiculo()
        {
            Moedas();
            int guia = Banco.Inserir("pessoas", "dsrazao", "GUIA EVA");
            int vans = Banco.Inserir("pessoas", "dsrazao", "VANS LESTE");
            int van = Banco.Inserir("veiculos", "dsveiculo", "VAN 10", "passageiros", 10);
            int servico = Servico("CITY TOUR SSA", "R");
            Venda(10404);
            // One item has a guide and a vehicle, and the other has neither. Both have the same
            // supplier and schedule.
            int comGuia = Item(10404, 1, servico, "IDESCALA", 10404, "IDFORNECEDOR", vans, "IDGUIA", guia, "IDVEICULO", van);
            int semVeiculo = Item(10404, 2, servico, "IDESCALA", 10404, "IDFORNECEDOR", vans);

            var escalado = new cVendaItensReceptivo().CarregarItensDaEscala(10404, 0).Single(l => (int)l["Item"] == comGuia);
            // The loaded schedule row carries the supplier and guide names.
            Assert.Equal("VANS LESTE GUIA EVA", escalado["Fornecedor"] + " " + escalado["Guia"]);
            // The item without a vehicle is still listed with the one that has it.
            Assert.Equal(new[] { comGuia, semVeiculo }, new cVendaItensReceptivo().BuscarItensEscala(10404).Select(l => (int)l["Item"]).OrderBy(i => i));
        }

        [Fact]
        public void BuscarTrasnferIN_e_OUT_trazem_cada_transfer_com_os_demais_servicos_da_venda_no_pacote()
        {
            Moedas();
            int guia = Banco.Inserir("pessoas", "dsrazao", "GUIA CARLA", "dsCelular", "48 9999");
            int cliente = Banco.Inserir("pessoas", "dsrazao", "AGENCIA ONDA");
            int van = Banco.Inserir("veiculos", "dsveiculo", "VAN 15", "passageiros", 15);
            // Arrival on 10 May at 10:30 and departure on 14 May. The arrival hour becomes the IN
            // transfer's presentation time.
            Venda(10501, "idCliente", cliente, "dDataChegada", new DateTime(2026, 5, 10), "dsHoraChegada", "10:30", "dDataSaida", new DateTime(2026, 5, 14));
            // The IN transfer has two adults and one child, a guide and a vehicle. It is the only
            // item below with a vehicle.
            int entrada = Item(10501, 1, Servico("IN GIG", "TI"), "DATAAPRESENTACAO", new DateTime(2026, 5, 10), "NADT", 2, "NCHD", 1, "IDGUIA", guia, "IDVEICULO", van);
            Item(10501, 2, Servico("CORCOVADO", "R"), "DATAAPRESENTACAO", new DateTime(2026, 5, 11));
            Item(10501, 3, Servico("MARACANA", "I"), "DATAAPRESENTACAO", new DateTime(2026, 5, 12));
            int saida = Item(10501, 4, Servico("OUT GIG", "TO"), "DATAAPRESENTACAO", new DateTime(2026, 5, 14));
            // This tour falls after the OUT date of 14 May, which matters for the OUT package
            // below.
            Item(10501, 5, Servico("PAO DE ACUCAR", "R"), "DATAAPRESENTACAO", new DateTime(2026, 5, 15));

            // The filters are SQL fragments appended to the query, using its vm and vi aliases.
            var ins = new cVendaItensReceptivo().BuscarTrasnferIN("", " AND vm.idvenda = 10501", "vi.iditem");
            var outs = new cVendaItensReceptivo().BuscarTrasnferOUT("", " AND vm.idvenda = 10501", "vi.iditem");
            var servicos = new cVendaItensReceptivo().BuscarServicos("ser.dsnome", "", " AND vm.idvenda = 10501", "vi.iditem");

            var dentro = ins.Single();
            Assert.Equal(entrada.ToString(), dentro["Item"]);
            // The package lists the sale's other services in sequence order, including the OUT
            // transfer.
            Assert.Equal("CORCOVADO, MARACANA, OUT GIG, PAO DE ACUCAR", dentro["Pacote"]);
            Assert.Equal("JOAO SILVA", dentro["Pax"]);
            // 2 adults + 1 child, returned as text like every field here.
            Assert.Equal("3", dentro["QtdPax"]);
            Assert.Equal("10:30", dentro["HoraApresentacao"]);
            Assert.Equal("GUIA CARLA - 48 9999", dentro["Guia"]);
            // The client's name is paired with the principal passenger's phone from the Venda
            // helper.
            Assert.Equal("AGENCIA ONDA - 4899", dentro["Cliente"]);
            // The IN item has a vehicle assigned, so it shows as occupied, while the OUT item
            // without one shows as available.
            Assert.Equal("OCUPADO", dentro["StatusVeiculo"]);
            var fora = outs.Single();
            Assert.Equal(saida.ToString(), fora["Item"]);
            // PAO DE ACUCAR on 15 May is left out, leaving only services up to the departure.
            Assert.Equal("IN GIG, CORCOVADO, MARACANA", fora["Pacote"]);
            Assert.Equal("DISPONÍVEL", fora["StatusVeiculo"]);
            // Only the category R tours are listed; the ticket and both transfers are not.
            Assert.Equal(new[] { "CORCOVADO", "PAO DE ACUCAR" }, servicos.Select(s => s["Servico"]));
        }

        [Fact]
        public void montarSqlMesaMes_agrupa_por_estado_e_regiao_por_agrupador_do_fornecedor_e_por_solicitante()
        {
            Moedas();
            int ce = Banco.Inserir("estados", "dsestado", "CE");
            int litoral = Banco.Inserir("regioesestado", "dsnome", "LITORAL LESTE");
            int cliente = Banco.Inserir("pessoas", "dsrazao", "AGENCIA JANGADA", "idCidade", Banco.Inserir("cepcidades", "dscidade", "ARACATI", "IdEstado", ce, "idregiaoestado", litoral));
            int grupo = Banco.Inserir("pessoas", "dsrazao", "GRUPO MAR");
            Venda(10504, "idCliente", cliente, "dDataEmissao", new DateTime(2029, 8, 3), "dsSolicitante", "ROSA");
            // The supplier belongs to the grouping person GRUPO MAR. Net 40 × quantity 2 gives 80.
            Item(10504, 1, Servico("JANGADA", "R"), "NTARIFANET", 40m, "NQUANTIDADE", 2, "IDFORNECEDOR", Banco.Inserir("pessoas", "dsrazao", "BARCOS CE", "idagrupador", grupo));
            string Mesa(string agrupar)
            {
                // Only the dates and the grouping code vary between calls; the other positional
                // filters stay fixed.
                var l = Banco.Consultar(new cVendaItensReceptivo().montarSqlMesaMes("2029-08-01", "2029-08-31", "0", "0", "0", 0, "0", 1, "0", "0", "2", "", "", "", "", "", "", "", "", agrupar, "")).Single();
                // Campo3 and Campo4 hold whatever the grouping chose, Mes is the month number, and
                // the total is formatted with the current culture's decimal separator.
                return $"{l["Campo3"]} {l["Campo4"]} {l["Mes"]} {l["TotalRetorno"]:0.00}";
            }

            // Grouping 1 gives the state and the region of the client's city.
            Assert.Equal("CE LITORAL LESTE 8 80,00", Mesa("1"));
            // Grouping 11 gives the supplier's grouping id and name.
            Assert.Equal($"{grupo} GRUPO MAR 8 80,00", Mesa("11"));
            // Grouping 13 gives the requester from the sale in Campo4.
            Assert.Equal("' ROSA 8 80,00", Mesa("13"));
        }

        [Fact]
        public void montarSqlMesaMes_soma_o_net_por_cliente_e_mes_dos_maiores_clientes()
        {
            Moedas();
            int servico = Servico("BUGGY", "R");
            int regiao = ConsultasCadastrosTests.NovaLinha("RegioesBrasil");
            int rn = Banco.Inserir("estados", "dsestado", "RN", "IdRegiaoBrasil", regiao);
            int natal = Banco.Inserir("cepcidades", "dscidade", "NATAL", "IdEstado", rn);
            int cliente = Banco.Inserir("pessoas", "dsrazao", "AGENCIA DUNAS", "idCidade", natal);
            // Two sales of the same client, one in May and one in June.
            Venda(10502, "idCliente", cliente, "dDataEmissao", new DateTime(2031, 5, 3));
            Venda(10503, "idCliente", cliente, "dDataEmissao", new DateTime(2031, 6, 3));
            Item(10502, 1, servico, "NTARIFANET", 80m, "NQUANTIDADE", 2);
            // This item carries an importer code and its 10 does not reach the May total.
            Item(10502, 2, servico, "NTARIFANET", 10m, "NQUANTIDADE", 1, "NIMPORTADORVENDA", "AF77");
            Item(10503, 1, servico, "NTARIFANET", 50m, "NQUANTIDADE", 1);

            // Grouping 9, filtered by the client's city and region.
            string sql = new cVendaItensReceptivo().montarSqlMesaMes("2031-05-01", "2031-06-30", "0", "0", "0", 0, "0", 1, "0", "0", "2", "", natal.ToString(), "", regiao.ToString(), "", "", "0", "", "9", "");
            var linhas = Banco.Consultar(sql);

            // May is 80 × 2 = 160, June is 50 × 1 = 50, and one row is returned per month.
            Assert.Equal(new[] { "5:160,00", "6:50,00" }, linhas.Select(l => l["Mes"] + ":" + string.Format("{0:0.00}", l["TotalRetorno"])));
            Assert.All(linhas, l => Assert.Equal("AGENCIA DUNAS", l["Campo4"]));
            // Campo3 holds the client id as text.
            Assert.Equal(cliente.ToString(), linhas[0]["Campo3"]);
            // No sales in July, so the query returns no rows.
            Assert.Empty(Banco.Consultar(new cVendaItensReceptivo().montarSqlMesaMes("2031-07-01", "2031-07-31", "0", "0", "0", 0, "0", 1, "0", "0", "2", "", "", "", "", "", "", "", "", "9", "")));
        }

        [Fact]
        public void Consultas_do_item_geram_a_sequencia_acham_o_item_e_contam_os_pax_por_tipo()
        {
            Moedas();
            int servico = Servico("JANTAR TIPICO", "S");
            Venda(10601);
            Item(10601, 1, servico);
            int item = Item(10601, 2, servico, "NTOTALITEM", 150m, "NPAGODIRETO", 30m);
            // A lead with sequence 4 counts when the next sequence is generated.
            Banco.Inserir("vendaitensleads", "idVenda", 10601, "IDSEQITENS", 4);
            int chd = Banco.Inserir("paxreceptivo", "idVenda", 10601, "nmPax", "ANA", "tpPax", "CHD");
            // The child is linked to the item through vendapax, which is what the per-type count
            // reads.
            Banco.Inserir("vendapax", "idVenda", 10601, "IDITEM", item, "idSeqItens", 2, "idPaxReceptivo", chd);
            Banco.Inserir("pagamentosdistribuidos", "Item", item.ToString(), "Pagamento", "5", "valor", 40m);

            var vendaItens = new cVendaItensReceptivo();
            // The highest sequence among items 1 and 2 and lead 4 is 4, so the next one is 5.
            Assert.Equal(5, vendaItens.geraSeqItens(10601));
            Assert.Equal(item, vendaItens.BuscarIdItem(10601, 2));
            // An unknown sequence returns 0, not an exception.
            Assert.Equal(0, vendaItens.BuscarIdItem(10601, 9));
            Assert.Equal(1, vendaItens.QuantidadeDePaxPorTipo(10601, item, "CHD"));
            var valores = vendaItens.BuscarValoresDoItem(item).Single();
            // The item total of 150 less the direct payment of 30 gives 120.
            Assert.Equal(120m, valores["TotalItem"]);
            // The value distributed to the item by pagamentosdistribuidos.
            Assert.Equal(40m, valores["TotalDistribuido"]);
        }

        [Fact]
        public void DadosDosItens_lista_os_ingressos_sem_qrcode()
        {
            Moedas();
            int ingresso = Servico("INGRESSO AQUARIO", "I");
            Venda(10801);
            int semQr = Item(10801, 1, ingresso, "DATAAPRESENTACAO", new DateTime(2026, 8, 1));
            // This ticket already has a QR code, so it is not listed.
            int comQr = Item(10801, 2, ingresso, "qrCode", "QR1");
            // A category R tour is not a ticket and is not listed.
            int passeio = Item(10801, 3, Servico("PASSEIO BARCO", "R"));

            var dados = new cVendaItensReceptivo().DadosDosItens(semQr + "," + comQr + "," + passeio);

            // The date comes back as text in day/month/year form.
            Assert.Equal("01/08/2026", dados.Single()["dataApresentacao"]);
            Assert.Equal(semQr.ToString(), dados.Single()["idItem"]);
        }

        [Fact]
        public void Importacao_ve_localizador_reserva_e_reservas_de_afiliados_ja_importadas()
        {
            Moedas();
            int servico = Servico("TRANSFER AFILIADO", "R");
            Venda(10901);
            // A sale with situation 3, whose item is not found by locator and whose reservation is
            // treated as not imported.
            Venda(10902, "nSituacao", 3);
            Item(10901, 1, servico, "DSLOCALIZADORHOTEL", "LOC-10901", "DSRESERVA", "RES-10901", "NIMPORTADORVENDA", "AF10901", "DSFILECLIENTE", "FILE-10901");
            Item(10902, 1, servico, "DSLOCALIZADORHOTEL", "LOC-10902", "NIMPORTADORVENDA", "AF10902");
            Venda(10903);
            // A third sale reuses the client file of the first, so the file search finds both.
            Item(10903, 1, servico, "DSFILECLIENTE", "FILE-10901");

            var vendaItens = new cVendaItensReceptivo();
            Assert.Equal(10901, (int)vendaItens.VerificaLocalizador("LOC-10901").Rows[0]["idvenda"]);
            Assert.Equal(0, vendaItens.VerificaLocalizador("LOC-10902").Rows.Count);
            // The reservation code is matched after surrounding spaces are removed.
            Assert.Equal(1, (int)vendaItens.VerificaReserva(" RES-10901 ").Single()["idseqitens"]);
            Assert.Equal(new[] { 10901, 10903 }, vendaItens.BuscaIdVendaDsFileCliente("FILE-10901").Select(l => (int)l["idvenda"]).OrderBy(v => v));
            // In manual mode, a reservation with no live import is returned as not yet imported.
            Assert.Equal("10902", vendaItens.SelecionaReservasNaoImportadas("10902", "Manual").Single()["reserva"]);
            Assert.Equal("#Reserva Importada para venda 10901",
                Assert.Throws<Exception>(() => vendaItens.SelecionaReservasNaoImportadas("10901", "Manual")).Message);
            List<Dictionary<string, string>> naoImportadas = null;
            // The automatic mode receives an INSERT into #temp_reservas that lists the candidate
            // reservations. It runs inside a transaction, so the instance is built with one.
            NaTransacao(t => naoImportadas = new cVendaItensReceptivo(t).SelecionaReservasNaoImportadas(
                "INSERT INTO #temp_reservas (reserva) VALUES ('AF10901'), ('AF10999')", "Importação Automática"));
            // AF10901 is already on a sale, so only AF10999 is left.
            Assert.Equal("AF10999", naoImportadas.Single()["reserva"]);
            // 3 percent of 200 is 6 on this date. With the earlier date the value is 0.
            Assert.Equal(6.00m, vendaItens.calcularReservaValorAfiliados("AF10901", 200m, new DateTime(2023, 1, 5), 3m));
            Assert.Equal(0m, vendaItens.calcularReservaValorAfiliados("AF10901", 200m, new DateTime(2022, 6, 30), 3m));
        }

        [Fact]
        public void Listas_de_reembolsados_prospeccao_e_extras_sem_pagamento()
        {
            Moedas();
            int servico = Servico("VOO PANORAMICO", "R");
            Venda(10911, "flprospectar", 1, "dsNomePax", "MARIA PROSPECT");
            // A dollar item with no passengers, later marked as refunded through its original id
            // and sequence.
            Item(10911, 1, servico, "NPAX", 0, "IDMOEDA", Dolar, "NTOTALITEM", 500m, "NTOTALITEMMO", 100m);
            // An extra item of 500 with 200 paid by card credit, so 300 is still open.
            Item(10911, 2, servico, "TIPOVENDA", "EXTRA", "NTOTALITEM", 500m, "NPAGOCCCREDITO", 200m);
            // This extra item of 300 is fully paid through its RECEBEREXTRA account below, so it
            // is not listed.
            Item(10911, 3, servico, "TIPOVENDA", "EXTRA", "NTOTALITEM", 300m);
            Banco.Inserir("reembolsosreceptivos_paxs", "idvenda", 10911, "iditemoriginal", LinhaDoSeq(10911, 1), "idseqitensoriginal", 1);
            int conta = Banco.Inserir("contas", "idvenda", 10911, "idseqitens", 3, "dsoperacao", "RECEBEREXTRA");
            Banco.Inserir("pagamentos", "idconta", conta, "nvalor", 300m);

            var reembolsados = new cVendaItensReceptivo().consultaItensReceptivoReembolsados(10911);
            // The name search is given in lower case against the upper-case name stored on the
            // sale.
            var prospectar = new cVendaItensReceptivo().listaVendasProspectar(true, 0, "", 0, "", "", "maria prospect", "nomePax", 1);
            // The list may hold rows of other tests, so it is narrowed to this sale. Values come
            // back as text.
            var extras = new cVendaItensReceptivo().ListaItensExtraSemPagamento(true, 1, 0).Where(e => e["Venda"] == "10911");

            // A dollar item shows the foreign total first and the reais total after the slash.
            Assert.StartsWith("USD 100,00 / ", reembolsados.Single()["TOTALITEM"]);
            Assert.EndsWith(" 500,00", reembolsados.Single()["TOTALITEM"]);
            Assert.Equal("10911", prospectar.Single()["idVenda"]);
            var extra = extras.Single();
            Assert.Equal("2", extra["IDSEQITENS"]);
            Assert.Equal("300,00", extra["VLEXTRA"]);
        }

        /// <summary>
        /// Looks up IDITEM by sale and sequence. Single fails unless exactly one row matches.
        /// </summary>
        private static int LinhaDoSeq(int venda, int seq) =>
            (int)Banco.Consultar("SELECT IDITEM FROM vendaitens WHERE IDVENDA = " + venda + " AND IDSEQITENS = " + seq).Single()["IDITEM"];

        [Fact]
        public void CalcularRentabilidadeVendaReceptivo_tira_repasse_fornecedor_e_despesas_da_venda()
        {
            Moedas();
            Venda(10921);
            // Quantity 2 multiplies the per-unit profit and issuer commission, while the totals
            // are given as totals.
            Item(10921, 1, Servico("PASSEIO A CAVALO", "R"), "NQUANTIDADE", 2, "NTOTALITEM", 400m, "NTOTALNET", 250m, "NTOTALREPASSE", 20m,
                "NLUCROVENDA", 60m, "VLGUIA", 15m, "NCOMISSAOEMISSOR", 5m, "TIPOVENDA", "FATURADO");

            var rentabilidade = new cVendaItensReceptivo().CalcularRentabilidadeVendaReceptivo(10921).Single();

            Assert.Equal("400,00", rentabilidade["totalvenda"]);
            // The client total is the sale less the 20 passed on: 400 − 20 = 380.
            Assert.Equal("380,00", rentabilidade["totalcliente"]);
            Assert.Equal("250,00", rentabilidade["totalfornecedor"]);
            // The guide cost counts as the expense.
            Assert.Equal("15,00", rentabilidade["totaldespesa"]);
            // Profit 60 x 2, less the issuer's 5 x 2, over the sale.
            Assert.Equal("120,00", rentabilidade["resultado"]);
            Assert.Equal("110,00", rentabilidade["resultadoliquido"]);
            // 110 of net result over 400 of sale is 27.50 percent.
            Assert.Equal("27,50", rentabilidade["perrentabilidade"]);
            Assert.Equal("400,00", rentabilidade["TOTALFATURADO"]);
        }

        [Fact]
        public void Itens_pelo_emissivo_paginam_contam_geram_sequencia_e_aprovam_credito()
        {
            Moedas();
            int servico = Servico("TOUR VINICOLA", "R");
            // Situation 2 with 300 of store credit puts the sale on the credit approval list.
            Venda(10931, "nSituacao", 2, "nPagoCreditoLoja", 300m);
            Item(10931, 1, servico, "DSDESCRICAO1", "SAIDA 8H");
            Item(10931, 2, servico, "DSDESCRICAO1", "SAIDA 14H");
            // A cancelled item that still matches the search text.
            Item(10931, 3, servico, "DSDESCRICAO1", "SAIDA 8H", "flcancelado", 1);

            var vendaItens = new cVendaItensReceptivo();
            var pagina = vendaItens.listaVendaItens("8H", 1, 5, "10931");
            // The first row of the page is sequence 3, the cancelled item.
            Assert.Equal(3, (int)pagina.Rows[0]["IDSEQITENS"]);
            // Both items whose description contains 8H are counted, the cancelled one included.
            Assert.Equal(2, vendaItens.countListaVendaItens("8H", "10931"));
            // Expected 2 with three items, one of them cancelled.
            Assert.Equal(2, vendaItens.getItemVenda(10931, true));
            // Next sequence after the highest, 3.
            Assert.Equal(4, vendaItens.geraSeqItem("10931"));
            Assert.Contains(10931, vendaItens.getItensAguardandoAprovacaoCredito().Rows.Cast<System.Data.DataRow>().Select(r => (int)r["idVenda"]));
            // Approval "A" with the amount as comma-formatted text and the name of who released
            // it.
            vendaItens.aprovarEDesaprovarCredito("10931", "A", "300,00", "GERENTE");
            // Called before the sale is read back; the assertions expect the approval to be
            // visible by then.
            vendaItens.fechaTransacao();

            var venda = Banco.Consultar("SELECT nSituacao, nCreditoAutorizado, dsLiberouCredito FROM vendames WHERE idVenda = 10931").Single();
            // Approval moves the sale from situation 2 to 1 and stores the authorised credit.
            Assert.Equal(1, venda["nSituacao"]);
            Assert.Equal(300m, venda["nCreditoAutorizado"]);
            Assert.Equal("GERENTE", venda["dsLiberouCredito"]);
        }
    }
}
