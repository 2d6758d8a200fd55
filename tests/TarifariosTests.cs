/*
 * Tests for tariff lookup and maintenance: transfer tariffs and their items, hotel room prices,
 * markups and combos (packages). Each test inserts its own rows with the Tarifario, Item, Combo
 * and ItemCombo helpers, calls the class under test and checks the rows it returns. Money is
 * checked as strings with a comma decimal, so the expected text depends on the current culture.
 * Most tests finish by calling fechaTransacao on the instance they used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seguranca;
using Xunit;
using static Tests.ConsultasCadastrosTests;

namespace Tests
{
    public class TarifariosTests
    {
        // On sale from yesterday to a year from now, so the sale window always holds today.
        private static readonly string VendaDe = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"), VendaAte = DateTime.Today.AddYears(1).ToString("yyyy-MM-dd");

        /// <summary>
        /// A tariff of type 1 by default, with the given period as date strings, the shared sale
        /// window and capacity 1.
        /// </summary>
        private static int Tarifario(int servico, int fornecedor, string de, string ate, int tipo = 1) =>
            Banco.Inserir("tarifario", "idServico", servico, "idForncedor", fornecedor, "TipoTarifario", tipo, "dtDatainicial", de, "dtDataFinal", ate,
                "dtVendaInicial", VendaDe, "dtVendaFinal", VendaAte, "capacidadeTotal", 1, "observacao", "OBS TARIFA");

        /// <summary>
        /// NetBase is always the net minus 10, so an item with net 80 shows 80,00/70,00. CHD items
        /// allow ages up to 11 and all other pax types up to 99.
        /// </summary>
        private static int Item(int tarifario, int transfer, string tipoPax, int minimo, int maximo, decimal net, decimal venda, int moeda = 1) =>
            Banco.Inserir("tarifarioitem", "idTarifario", tarifario, "idTipoTransfer", transfer, "TipoPax", tipoPax, "QuantideMinima", minimo, "QuantidadeMax", maximo,
                "ValorNet", net, "ValorNetBase", net - 10, "valorVenda", venda, "idMoeda", moeda, "idMoedaNet", moeda, "IdadeMinima", 0, "IdadeMaxima", tipoPax == "CHD" ? 11 : 99);

        /// <summary>
        /// Formats Net/NetBase/Tarifa with two decimals in the current culture.
        /// </summary>
        private static string Precos(cTarifarios.Tarifas t) => $"{t.Net:0.00}/{t.NetBase:0.00}/{t.Tarifa:0.00}";

        [Fact]
        public void BuscarTarifario_acha_a_tarifa_do_dia_e_MontarTarifa_da_o_preco_de_cada_tipo_de_pax()
        {
            int fornecedor = Banco.Inserir("pessoas", "dsrazao", "TRANSFER SA");
            int servico = Banco.Inserir("servicos", "dsNome", "TRANSFER AEROPORTO", "dsCateg", "TO");
            int regular = Banco.Inserir("tipotransfer", "dsnome", "REGULAR");
            int privativo = Banco.Inserir("tipotransfer", "dsnome", "PRIVATIVO");
            // The tariff covers the whole of 2032; the searches use 2032-06-10 inside it and
            // 2033-01-10 outside it.
            int tarifario = Tarifario(servico, fornecedor, "2032-01-01", "2032-12-31");
            // Two ADT bands, 1–2 and 3–10, on the regular transfer, so the adult count picks the
            // price.
            Item(tarifario, regular, "ADT", 1, 2, 80m, 100m);
            Item(tarifario, regular, "ADT", 3, 10, 70m, 90m);
            Item(tarifario, regular, "CHD", 0, 10, 40m, 50m);
            Item(tarifario, privativo, "UNICO", 0, 0, 250m, 300m);
            // Same band in currency 12799; the search below asks for currency 1 and still gets ADT
            // 80/100, so this row does not enter.
            Item(tarifario, regular, "ADT", 1, 2, 20m, 25m, moeda: 12799);

            var tarifas = new cTarifarios();
            // With 2 as the first count, the ADT row comes from the 1–2 band. The later arguments
            // are the date, tariff type 1, the transfer type, currency 1, the service and category
            // "TO".
            var linhas = tarifas.BuscarTarifario(2, 1, 0, 0, 0, 0, "2032-06-10", 1, regular, 1, servico, "TO");
            // Besides ADT and CHD, the result holds one row whose TipoPax is empty.
            Assert.Equal(new[] { "", "ADT", "CHD" }, linhas.Select(l => (string)l["TipoPax"]).OrderBy(p => p));
            var tarifa = tarifas.MontarTarifa(linhas);
            Assert.Equal(new object[] { tarifario, 1, fornecedor, "TRANSFER AEROPORTO" }, new object[] { tarifa.Id, tarifa.CapacidadeTotal, tarifa.Fornecedor, tarifa.Servico });
            // INF and UNICO have no items on this transfer, so MontarTarifa leaves them at zero.
            Assert.Equal(new[] { "80,00/70,00/100,00", "40,00/30,00/50,00", "0,00/0,00/0,00", "0,00/0,00/0,00" }, new[] { tarifa.ADT, tarifa.CHD, tarifa.INF, tarifa.UNICO }.Select(Precos));
            // A first count of 4 falls in the 3–10 band: net 70, base 60, sale 90.
            Assert.Equal("70,00/60,00/90,00", Precos(tarifas.MontarTarifa(tarifas.BuscarTarifario(4, 0, 0, 0, 0, 0, "2032-06-10", 1, regular, 1, servico, "TO")).ADT));
            // The private transfer has only a UNICO item with a 0–0 band, and it is still priced
            // for a count of 1.
            Assert.Equal("250,00/240,00/300,00", Precos(tarifas.MontarTarifa(tarifas.BuscarTarifario(1, 0, 0, 0, 0, 0, "2032-06-10", 1, privativo, 1, servico, "TO")).UNICO));
            // A date outside the tariff period returns no rows.
            Assert.Empty(tarifas.BuscarTarifario(2, 1, 0, 0, 0, 0, "2033-01-10", 1, regular, 1, servico, "TO"));
            // Tariff type 2 matches nothing, because every tariff here is of type 1.
            Assert.Empty(tarifas.BuscarTarifario(2, 1, 0, 0, 0, 0, "2032-06-10", 2, regular, 1, servico, "TO"));

            // BuscarTarifa takes no tariff-type argument; its empty-TipoPax row carries Tarifa
            // 0,00.
            var semJanela = tarifas.BuscarTarifa(2, 1, 0, 0, 0, 0, "2032-06-10", regular, 1, servico, "TO");
            Assert.Equal(new[] { ":0,00", "ADT:100,00", "CHD:50,00" }, semJanela.Select(l => $"{l["TipoPax"]}:{l["Tarifa"]}").OrderBy(p => p));
            // With transfer 0 and category "H", items of both transfer types come back (ADT, CHD
            // and UNICO), and there is no empty row.
            Assert.Equal(new[] { "ADT:100,00", "CHD:50,00", "UNICO:300,00" }, tarifas.BuscarTarifa(2, 1, 0, 0, 0, 0, "2032-06-10", 0, 1, servico, "H").Select(l => $"{l["TipoPax"]}:{l["Tarifa"]}").OrderBy(p => p));
        }

        [Fact]
        public void BuscarTarifarioItensServico_junta_os_paxs_do_transfer_no_ADT_e_recusa_o_item_sem_tarifa()
        {
            int fornecedor = Banco.Inserir("pessoas", "dsrazao", "TRANSFER ITENS");
            int servico = Banco.Inserir("servicos", "dsNome", "TRANSFER HOTEL", "dsCateg", "TI");
            int semTarifa = Banco.Inserir("servicos", "dsNome", "PASSEIO SEM TARIFA", "dsCateg", "TI");
            int regular = Banco.Inserir("tipotransfer", "dsnome", "REGULAR ITENS");
            int tarifario = Tarifario(servico, fornecedor, "2032-01-01", "2032-12-31");
            Item(tarifario, regular, "ADT", 1, 2, 80m, 100m);
            int ate5 = Item(tarifario, regular, "ADT", 3, 5, 60m, 75m);
            Item(tarifario, regular, "CHD", 1, 5, 40m, 50m);
            Item(tarifario, regular, "SNR", 1, 5, 60m, 70m);
            // Builds one order line for the 2032-06-10 service date, regular transfer, tariff type
            // 1 and currency 1. Category and SNR count are optional.
            Dictionary<string, dynamic> Pedido(int item, int servicoPedido, int adt, int chd, string categoria = "TI", int snr = 0) => new Dictionary<string, dynamic> {
                { "Item", item }, { "Categoria", categoria }, { "Servico", servicoPedido }, { "TipoTransfer", regular }, { "TipoTarifario", 1 }, { "Moeda", 1 }, { "MoedaNet", 1 },
                { "Apresentacao", new DateTime(2032, 6, 10) }, { "ADT", adt }, { "CHD", chd }, { "INF", 0 }, { "SNR", snr }, { "RED", 0 }, { "FREE", 0 } };

            var tarifas = new cTarifarios();
            // In category TI, 2 ADT + 1 CHD come back as the single 3–5 ADT item: the three pax
            // are priced together as adults.
            var linhas = tarifas.BuscarTarifarioItensServico(new List<Dictionary<string, dynamic>> { Pedido(1, servico, 2, 1) });
            Assert.Equal(new[] { ate5 }, linhas.Select(l => (int)l["TarifarioItem"]));
            // BuscarTarifarioItem returns the order's Item number with each row; 2 adults fall in
            // the 1–2 band, which sells at 100.
            Assert.Equal(new[] { $"7 {tarifario} ADT 100,00" }, tarifas.BuscarTarifarioItem(Pedido(7, servico, 2, 0)).Select(l => $"{l["Item"]} {l["idTarifario"]} {l["TipoPax"]} {l["Tarifa"]}"));
            // Out of a transfer each type is priced by its own count: 2 ADT + 1 CHD + 1 SNR.
            Assert.Equal(new[] { "ADT", "CHD", "SNR" }, tarifas.BuscarTarifarioItensServico(new List<Dictionary<string, dynamic>> { Pedido(1, servico, 2, 1, "S", 1) }).Select(l => (string)l["TipoPax"]).OrderBy(p => p));
            // Unlike the list version above, BuscarTarifarioItem prices 2 ADT + 1 CHD in category
            // TI by type: ADT 100 from the 1–2 band, CHD 50.
            Assert.Equal(new[] { "ADT 100,00", "CHD 50,00" }, tarifas.BuscarTarifarioItem(Pedido(8, servico, 2, 1)).Select(l => $"{l["TipoPax"]} {l["Tarifa"]}").OrderBy(p => p));
            // A service with no tariff stops the whole list with an Exception whose message starts
            // "#<br />" and names the service.
            var erro = Assert.Throws<Exception>(() => tarifas.BuscarTarifarioItensServico(new List<Dictionary<string, dynamic>> { Pedido(1, semTarifa, 1, 0) }));
            Assert.Equal("#<br />Não foi encontrado o tarifario para o serviço PASSEIO SEM TARIFA", erro.Message);
            // Rows are grouped by TipoPax, with Net summed and counted: 60 + 15 gives ADT, 75, 2.
            var somas = tarifas.SumAndGroupByTipoPax(new List<Dictionary<string, dynamic>> {
                new Dictionary<string, dynamic> { { "TipoPax", "ADT" }, { "Net", 60m } }, new Dictionary<string, dynamic> { { "TipoPax", "ADT" }, { "Net", 15m } } });
            Assert.Equal(new object[] { "ADT", 75m, 2 }, new[] { "TipoPax", "TotalNet", "Count" }.Select(c => (object)somas.Single()[c]));
        }

        [Fact]
        public void Manutencao_do_tarifario_lista_mostra_e_recusa_um_periodo_que_se_sobrepoe()
        {
            int fornecedor = Banco.Inserir("pessoas", "dsrazao", "RECEPTIVO SA");
            int cidade = Banco.Inserir("cepcidades", "dscidade", "BONITO");
            int servico = Banco.Inserir("servicos", "dsNome", "FLUTUACAO RIO", "dsCateg", "S", "idcidade", cidade);
            // A type of its own: the other tariffs of these tests are of type 1, the first id the table gives.
            int tipo = 8081;
            // The type is inserted with an explicit id, so IDENTITY_INSERT is turned on just for
            // that statement.
            Banco.Executar($"SET IDENTITY_INSERT tipotarifario ON; INSERT INTO tipotarifario (Id, TipoTarifario) VALUES ({tipo}, 'ALTA TEMPORADA'); SET IDENTITY_INSERT tipotarifario OFF");
            // The current tariff runs from 5 days ago to 20 days ahead. It has no sale window,
            // unlike those made by Tarifario.
            int atual = Banco.Inserir("tarifario", "idServico", servico, "idForncedor", fornecedor, "TipoTarifario", tipo, "dtDatainicial", DateTime.Today.AddDays(-5),
                "dtDataFinal", DateTime.Today.AddDays(20), "capacidadeTotal", 1);
            // The future tariff runs from day +30 to day +60 and shares the type, so it can clash
            // with new periods.
            int futuro = Tarifario(servico, fornecedor, DateTime.Today.AddDays(30).ToString("yyyy-MM-dd"), DateTime.Today.AddDays(60).ToString("yyyy-MM-dd"), tipo);

            var tarifas = new cTarifarios();
            // Mode 1 with the city list "city,x" returns only the current tariff; the non-numeric
            // entry does not stop the match.
            var vigente = tarifas.ListarTarifario(1, 0, cidade + ",x").Single();
            // A capacity of 1 is shown as "SIM".
            Assert.Equal(new object[] { atual, "FLUTUACAO RIO", "RECEPTIVO SA", "ALTA TEMPORADA", "SIM" }, new[] { "idTarifario", "Servico", "Fornecedor", "TipoTarifario", "CapacidadeTotal" }.Select(c => (object)vigente[c]));
            // The start date comes as a hidden span holding yyyyMMdd, followed by the date as
            // dd/MM/yyyy.
            Assert.Equal($"<span class='hideData'>{DateTime.Today.AddDays(-5):yyyyMMdd}</span>{DateTime.Today.AddDays(-5):dd/MM/yyyy}", vigente["DataInicial"]);
            // Mode 2 for the same city returns only the future tariff.
            Assert.Equal(new[] { futuro }, tarifas.ListarTarifario(2, 0, cidade.ToString()).Select(t => (int)t["idTarifario"]));
            // Mode 3 looks a tariff up by its id, here the future one.
            Assert.Equal(new[] { futuro }, tarifas.ListarTarifario(3, futuro).Select(t => (int)t["idTarifario"]));
            // With only "x" as the city list, nothing matches.
            Assert.Empty(tarifas.ListarTarifario(1, 0, "x"));
            // The search matches part of the service name in lower case; the "tarifa" field holds
            // the tariff id.
            Assert.Contains(futuro, tarifas.sugestTarifarioServico("flutua").Select(t => (int)t["tarifa"]));
            // Tariffs of the type are joined with "<br />", and the split leaves one empty piece,
            // so there is a separator at one end.
            Assert.Equal(new[] { "", $"ID: {atual} - Tarifa: FLUTUACAO RIO", $"ID: {futuro} - Tarifa: FLUTUACAO RIO" }.OrderBy(s => s),
                tarifas.VerfiicarTipoTarifario(tipo).Split(new[] { "<br />" }, StringSplitOptions.None).OrderBy(s => s));
            Assert.Equal(new object[] { "S", "ALTA TEMPORADA" }, new[] { "CategoriaServico", "TipoTarifario" }.Select(c => (object)tarifas.MostrarTarifario(atual).Single()[c]));

            // Days +50 to +90 overlap the future tariff (+30 to +60), so checking with no own id
            // throws and names that tariff.
            var nova = new cTarifarios { idServico = servico, TipoTarifario = tipo, dtDatainicial = DateTime.Today.AddDays(50), dtDataFinal = DateTime.Today.AddDays(90) };
            var erro = Assert.Throws<Exception>(() => nova.ValidarTarifa(0));
            Assert.Contains($"Serviço FLUTUACAO RIO (ID Tarifario: {futuro}) já está cadastrado", erro.Message);
            // Passing the future tariff's id leaves it out of the check, as when editing that
            // tariff, so no error.
            nova.ValidarTarifa(futuro);
            // Days +25 to +65 overlap both the current and the future tariff.
            Assert.Throws<Exception>(() => new cTarifarios { idServico = servico, TipoTarifario = tipo, dtDatainicial = DateTime.Today.AddDays(25), dtDataFinal = DateTime.Today.AddDays(65) }.ValidarTarifa(0));
            // Day +61 starts after the future tariff ends on +60, so the period is accepted.
            new cTarifarios { idServico = servico, TipoTarifario = tipo, dtDatainicial = DateTime.Today.AddDays(61), dtDataFinal = DateTime.Today.AddDays(90) }.ValidarTarifa(0);
            // The same dates are accepted for another tariff type, so overlap is only checked
            // within one type.
            new cTarifarios { idServico = servico, TipoTarifario = tipo + 1, dtDatainicial = DateTime.Today.AddDays(50), dtDataFinal = DateTime.Today.AddDays(90) }.ValidarTarifa(0);
        }

        [Fact]
        public void Itens_do_tarifario_moedas_limites_e_faixa_de_quantidade_repetida_recusada()
        {
            int servico = Banco.Inserir("servicos", "dsNome", "TRANSFER ITENS TARIFA");
            int regular = Banco.Inserir("tipotransfer", "dsnome", "REGULAR FAIXA");
            // A currency with its own symbol, conversion factor and culture, so the packed
            // currency value can be checked.
            int dolar = Banco.Inserir("moedas", "dsNome", "DOLAR FAIXA", "dsSimbolo", "US$", "dsFatorConversao", "*", "cultureinfo", "en-US");
            // A 2031 tariff of the same service with one INF item; the counts below leave that
            // item out.
            int antigo = Tarifario(servico, 0, "2031-01-01", "2031-12-31");
            int tarifario = Tarifario(servico, 0, "2032-01-01", "2032-12-31");
            int adt = Item(tarifario, regular, "ADT", 1, 4, 80m, 100m, dolar);
            Item(tarifario, regular, "ADT", 5, 8, 70m, 90m, dolar);
            Item(tarifario, regular, "CHD", 0, 8, 40m, 50m, dolar);
            Item(antigo, regular, "INF", 0, 8, 1m, 1m, dolar);

            var itens = new cTarifarioItens();
            // Counts items per pax type for the service: two ADT bands and one CHD, without the
            // INF item of the 2031 tariff.
            Assert.Equal(new[] { "ADT:2", "CHD:1" }, itens.getQtdeTipoPaxPorServico(servico).Select(l => $"{l["TipoPax"]}:{l["qtTipoPax"]}").OrderBy(s => s));
            var item = itens.buscarPorIDTarifario(tarifario, false).Single(l => (int)l["idTarifarioItem"] == adt);
            // idMoeda comes back packed as "id|symbol|factor|culture", and the name comes in its
            // own column.
            Assert.Equal(new object[] { "REGULAR FAIXA", $"{dolar}|US$|*|en-US", "DOLAR FAIXA", 100m }, new[] { "TipoTransfer", "idMoeda", "Moeda", "valorVenda" }.Select(c => item[c]));
            Assert.Equal(new object[] { dolar, "DOLAR FAIXA" }, new[] { "Id", "Nome" }.Select(c => itens.BuscarMoedasItens(tarifario, false).Single()[c]));
            // The largest quantity (8) and age (99) across the tariff's items.
            Assert.Equal(new object[] { 8, 99 }, new[] { "QtdeMax", "IdadeMaxima" }.Select(c => itens.buscarQtdeMaxEIdadeMax(tarifario).Single()[c]));
            // The currency filter is a ';' list: "dolar;x" keeps all three items, while "1"
            // matches none.
            Assert.Equal(3, itens.CarregarTarifarioItem(tarifario, dolar + ";x", false).Count);
            Assert.Empty(itens.CarregarTarifarioItem(tarifario, "1", false));

            // The band 4–6 shares the quantity 4 with the 1–4 ADT band, so a new item (false) is
            // refused, and the message names the transfer type in bold.
            var repetida = new cTarifarioItens { idTarifario = tarifario, idTipoTransfer = regular, TipoPax = "ADT", idMoeda = dolar, QuantideMinima = 4, QuantidadeMax = 6 };
            var erro = Assert.Throws<Exception>(() => repetida.ValidarTarifarioItens(false));
            Assert.Contains("Tipo Tarifa: <b>REGULAR FAIXA</b>", erro.Message);
            // Saving the 1–4 item again with its own id and true is accepted, so an item does not
            // clash with itself.
            new cTarifarioItens { idTarifarioItem = adt, idTarifario = tarifario, idTipoTransfer = regular, TipoPax = "ADT", idMoeda = dolar, QuantideMinima = 1, QuantidadeMax = 4 }.ValidarTarifarioItens(true);
            // The band 9–12 starts past the highest band (5–8), so it is accepted.
            new cTarifarioItens { idTarifario = tarifario, idTipoTransfer = regular, TipoPax = "ADT", idMoeda = dolar, QuantideMinima = 9, QuantidadeMax = 12 }.ValidarTarifarioItens(false);
            itens.fechaTransacao();
        }

        [Fact]
        public void Tarifa_de_hotel_monta_a_grade_quartos_por_ocupacao_e_acha_os_itens()
        {
            // The grid lists every room type and occupancy there is, so the test empties both
            // tables in its own transaction, puts its rows in and undoes it all at the end.
            using (var banco = new Banco("tipoquartos"))
            {
                // The classes below get this transaction, so they see the rows deleted and
                // inserted inside it.
                var t = banco.trasacao;
                banco.executaNaoQuery("DELETE FROM tipoquartos; DELETE FROM ocupacaoquartos", false);
                banco.executaNaoQuery("INSERT INTO tipoquartos (dsNome) VALUES ('Luxo'); INSERT INTO ocupacaoquartos (dsDescricao) VALUES ('Duplo'); " +
                    "INSERT INTO ocupacaoquartos (dsDescricao) VALUES ('Single')", false);
                var quartos = new cTipoQuartos(t);
                int luxo = (int)quartos.listaCadastroTipoQuarto().Rows[0]["IdTipoQuarto"];
                var hotel = new cTarifarioItemHotel(t);
                // Builds one VENDA input for each room and occupancy: the occupancy in capitals,
                // an id made of kind, occupancy and row index, and the room name in capitals.
                string inclusao = hotel.getQuartosXocupacao(quartos, "VENDA");
                Assert.Contains("<span>DUPLO</span>", inclusao);
                Assert.Contains("id='nValor-VENDA-SINGLE0'", inclusao);
                Assert.Contains(">LUXO</div>", inclusao);

                // A price table for the edit view, with single and double sale and net values for
                // the Luxo room.
                var precos = new System.Data.DataTable();
                foreach (string coluna in new[] { "idTipoQuarto", "nValorVendaSgl", "nValorNetSgl", "nValorVendaDpl", "nValorNetDpl" })
                {
                    precos.Columns.Add(coluna);
                }
                precos.Rows.Add(luxo, "300,00", "250,00", "400,00", "350,00");
                // In NET mode, the Duplo input of row 0 is filled from nValorNetDpl, 350,00.
                string edicao = hotel.getQuartosXocupacao(quartos, "NET", precos);
                Assert.Matches(@"id='nValor-NET-DUPLO0'\s+name='nValor-NET-DUPLO0'\s+value='350,00'", edicao);
                // The checkbox id packs kind, occupancy, index, the sale value with a dot
                // (300.00), the room id and the name; data-valorNet keeps the comma form, 250,00.
                string marcar = hotel.createQuartosXocupacaoComCheckbox(quartos, "VENDA", precos);
                Assert.Contains($"id='cbxValor-VENDA-SINGLE-0-300.00-{luxo}-LUXO'", marcar);
                Assert.Contains("data-valorNet='250,00'", marcar);
                // Undoes the deletes and inserts, so the room and occupancy tables are left as
                // they were.
                banco.cancelaTransacao();
            }

            int servico = Banco.Inserir("servicos", "dsNome", "HOTEL TARIFA");
            int fornecedor = Banco.Inserir("pessoas", "dsrazao", "HOTEL FORNECEDOR");
            int regime = Banco.Inserir("regimehotel", "dsNome", "CAFE");
            int quarto = Banco.Inserir("tipoquartos", "dsNome", "STANDARD HOTEL");
            int real = Banco.Inserir("moedas", "dsNome", "REAL HOTEL", "dsSimbolo", "R$", "dsFatorConversao", "*", "cultureinfo", "pt-BR");
            int tarifario = Tarifario(servico, fornecedor, "2032-01-01", "2032-12-31");
            // The hotel item is sequence 1, with only double-room prices.
            int item = Banco.Inserir("tarifarioitemhotel", "idTarifario", tarifario, "idSeqItensHotel", 1, "idTipoRegime", regime, "idTipoQuarto", quarto, "idMoedaVenda", real,
                "idMoedaNet", real, "nValorVendaDpl", 400m, "nValorNetDpl", 350m);

            var itens = new cTarifarioItemHotel();
            var linha = Linhas(itens.listaTodosItensHotel(tarifario, 1)).Single();
            Assert.Equal(new object[] { "CAFE", "STANDARD HOTEL", $"{real}|R$|*|pt-BR", 400m }, new[] { "tipoRegime", "tipoQuarto", "idMoedaVendaValue", "nValorVendaDpl" }.Select(c => linha[c]));
            // Sequence 2 has no items.
            Assert.Empty(Linhas(itens.listaTodosItensHotel(tarifario, 2)));
            Assert.Equal(new[] { item }, Ids(itens.listaTodosItensHotelPorServico(servico), "idTarifarioItemHotel"));
            // Found by service, regime, supplier and today's date, even though the tariff period
            // is 2032.
            Assert.Equal(new[] { item }, Ids(itens.listaTodosItensHotelPorRegime(servico, regime, fornecedor, DateTime.Today.ToString("yyyy-MM-dd")), "idTarifarioItemHotel"));
            Assert.Equal(item, itens.listaIdTarifarioItemHotelPorIDQuarto(tarifario, regime, quarto));
            // A room with no item gives 0 instead of an id.
            Assert.Equal(0, itens.listaIdTarifarioItemHotelPorIDQuarto(tarifario, regime, quarto + 1));
            Assert.True(itens.verificaRegimeCadastrado(tarifario, regime));
            Assert.False(itens.verificaRegimeCadastrado(tarifario, regime + 1));
            // The next sequence after the item's 1 is 2.
            Assert.Equal(2, itens.getIdSeqItensHotel(tarifario));
            // An id that is not a number fails with FormatException.
            Assert.Throws<FormatException>(() => itens.listaTodosItensHotel("1; DROP", 0));
            itens.fechaTransacao();
        }

        [Fact]
        public void Markup_do_tarifario_por_tipo_de_transfer()
        {
            int tarifario = Tarifario(0, 0, "2032-01-01", "2032-12-31");
            int regular = Banco.Inserir("tipotransfer", "dsnome", "REGULAR MARKUP");
            int markup = Banco.Inserir("tarifariomarkup", "idTarifario", tarifario, "idTipoTransfer", regular, "Markup", 12.5m);

            var markups = new cTarifarioMarkup();
            // The key column comes back as "idTarifarioMarckup", with the transfer name and the
            // markup value.
            Assert.Equal(new object[] { markup, "REGULAR MARKUP", 12.5m }, new[] { "idTarifarioMarckup", "TipoTransfer", "Markup" }.Select(c => markups.buscarPorIDTarifario(tarifario).Single()[c]));
            Assert.Equal(12.5m, (decimal)new cTarifarioMarkup().CarregarMarkup(tarifario).Single()["Markup"]);
            markups.fechaTransacao();
        }

        /// <summary>A combo (package) of one service whose tariff holds the service date.</summary>
        private static int Combo(string descricao, out int pacoteServico, out int servico)
        {
            // Links supplier, service and tariff for 2032, then a package for 2032 and one
            // package-service row tying them together; returns the package id and passes out the
            // package-service and service ids.
            int fornecedor = Banco.Inserir("pessoas", "dsrazao", "FORNECEDOR " + descricao);
            servico = Banco.Inserir("servicos", "dsNome", "PASSEIO " + descricao, "dsCateg", "TO");
            int tarifario = Tarifario(servico, fornecedor, "2032-01-01", "2032-12-31");
            int pacote = Banco.Inserir("tarifariopacote", "dsDescricao", descricao, "dtDatainicial", "2032-01-01", "dtDataFinal", "2032-12-31");
            pacoteServico = Banco.Inserir("tarifariopacoteservico", "idTarifarioPacote", pacote, "idTarifario", tarifario, "idServico", servico, "idFornecedor", fornecedor);
            return pacote;
        }

        /// <summary>
        /// Each combo item has a net 20 below its sale price, currency 1 and ages 0–99.
        /// </summary>
        private static int ItemCombo(int pacoteServico, int transfer, string tipoPax, int minimo, int maximo, decimal venda) =>
            Banco.Inserir("tarifariopacoteitem", "idTarifarioPacoteServico", pacoteServico, "idtipotransfer", transfer, "TipoPax", tipoPax, "QuantidadeMinima", minimo,
                "QuantidadeMax", maximo, "ValorNet", venda - 20, "ValorVenda", venda, "idmoeda", 1, "IdadeMinima", 0, "IdadeMaxima", 99);

        [Fact]
        public void Combo_lista_acha_e_monta_a_tarifa_e_os_servicos_do_dia()
        {
            // The combo's rows join the currency, and its first row is always in currency 1.
            Banco.Executar("SET IDENTITY_INSERT moedas ON; INSERT INTO moedas (IdMoeda, dsNome) SELECT 1, 'REAL' WHERE NOT EXISTS (SELECT 1 FROM moedas WHERE IdMoeda = 1); " +
                "SET IDENTITY_INSERT moedas OFF");
            // Every combo item here is on this transfer type.
            int regular = Banco.Inserir("tipotransfer", "dsnome", "REGULAR COMBO");
            Combo("COMBO PRAIAS", out int pacoteServico, out int servico);
            int adt = ItemCombo(pacoteServico, regular, "ADT", 1, 4, 120m);
            ItemCombo(pacoteServico, regular, "CHD", 0, 4, 60m);

            var combos = new cTarifariosItensCombo();
            Assert.Equal(new[] { "ADT REGULAR COMBO 120,00", "CHD REGULAR COMBO 60,00" },
                combos.listaTarifasCombo(pacoteServico).Select(l => $"{l["TipoPax"]} {l["TipoTransfer"]} {l["ValorVenda"]}").OrderBy(s => s));
            // Two adults and one child on 2032-03-10 give ADT and CHD rows plus two rows with an
            // empty TipoPax.
            var linhas = combos.BuscarTarifarioCombo(2, 1, 0, 0, 0, 0, "2032-03-10", 0, regular, 1, pacoteServico, "TO", false);
            Assert.Equal(new[] { "", "", "ADT", "CHD" }, linhas.Select(l => (string)l["TipoPax"]).OrderBy(p => p));
            // The rows are copied into case-insensitive dictionaries and sorted so ADT comes first
            // before MontarTarifa; the tariff's Id is then the ADT item's id.
            var tarifa = combos.MontarTarifa(linhas.Select(l => l.ToDictionary(c => c.Key, c => (dynamic)c.Value, StringComparer.OrdinalIgnoreCase)).OrderBy(l => (string)l["TipoPax"] == "ADT" ? 0 : 1).ToList());
            Assert.Equal(adt, tarifa.Id);
            // Net is the sale price minus 20 (120 → 100, 60 → 40), and NetBase stays 0 for combos.
            Assert.Equal(new[] { "100,00/0,00/120,00", "40,00/0,00/60,00" }, new[] { tarifa.ADT, tarifa.CHD }.Select(Precos));
            // A first count of 5 is above the ADT band 1–4, so only the CHD row comes back, whose
            // 0–4 band holds the zero child count.
            Assert.Equal(new[] { "CHD" }, combos.BuscarTarifarioCombo(5, 0, 0, 0, 0, 0, "2032-03-10", 0, regular, 1, pacoteServico, "S", false).Select(l => l["TipoPax"]));
            // The 2033 date falls outside both the tariff and the package, so nothing is found.
            Assert.Empty(combos.BuscarTarifarioCombo(2, 1, 0, 0, 0, 0, "2033-03-10", 0, regular, 1, pacoteServico, "TO", false));
            combos.fechaTransacao();
        }

        [Fact]
        public void Servicos_do_combo_no_dia_e_pacotes_com_seu_valor_por_adulto_e_meia()
        {
            int pacote = Combo("COMBO SERRA", out int pacoteServico, out int servico);
            int transfer = Banco.Inserir("tipotransfer", "dsnome", "REGULAR SERRA");
            // These items use transfer type 1, not the REGULAR SERRA type inserted above.
            ItemCombo(pacoteServico, 1, "ADT", 1, 9, 150m);
            ItemCombo(pacoteServico, 1, "CHD", 0, 9, 75m);

            var servicos = new cTarifariosPacoteServico();
            // The service label is its name with the tariff period as "De dd/MM/yyyy Até
            // dd/MM/yyyy".
            Assert.Equal($"PASSEIO COMBO SERRA - De 01/01/2032 Até 31/12/2032", servicos.buscarItensCombo(pacote, "2032-04-01").Single()["dsServico"]);
            Assert.Empty(servicos.buscarItensCombo(pacote, "2033-04-01"));
            // With no date, the service is listed with no period check.
            Assert.Single(servicos.buscarItensCombo(pacote));

            var tempo = new cTarifarioPacoteItem_Tempo();
            // The package row for the date carries the ADT price (150) as the adult unit value and
            // the CHD price (75) as "MEIA".
            var linha = Linhas(tempo.BuscaPacotes(pacote, "2032-04-01", 1, false)).Single();
            Assert.Equal(new object[] { pacoteServico, "PASSEIO COMBO SERRA", 150m, 75m }, new[] { "idTarifarioPacoteServico", "dsServico", "valorUnitarioADT", "valorUnitarioMEIA" }.Select(c => linha[c]));
            // A per-sale time row for sale 12701 on the REGULAR SERRA transfer, with a price of
            // 225.
            Banco.Inserir("tarifariopacoteitem_tempo", "idTarifarioPacoteServico", pacoteServico, "idVenda", 12701, "idTipoTransfer", transfer, "valorUnitarioServico", 225m,
                "dataApresentacao", "2032-04-01", "idMoeda", 1);
            // For sale 12701, the items join the package description, transfer name, service name
            // and the 225 combo value.
            var itens = tempo.listaItensPacote(pacote, 12701, "", "", false);
            Assert.Equal(new[] { "COMBO SERRA REGULAR SERRA PASSEIO COMBO SERRA 225,00" }, itens.Select(i => $"{i["dsDescricao"]} {i["dsTipoTransfer"]} {i["Servico"]} {i["valorCombo"]}"));
            tempo.fechaTransacao();
        }
    }
}
