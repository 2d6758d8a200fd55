/*
 * Drives the sales controller over HTTP against seeded rows. VendaComItem writes a sale header,
 * one item, one passenger and one card payment, giving the listing and export endpoints a complete
 * sale to read. The tests cover filtering by client and emission date, the per-integrator
 * remapping of commission columns, and the guide-assigned sale views. They also cover items posted
 * from the app, errors reported in the response body, and endpoints reachable without a token.
 * Each test uses its own sale and client ids, so one test's filters don't pick up rows seeded by
 * another.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class VendasControllerTests
    {
        /// <summary>
        /// The item's commission columns all hold different values (7, 11, 12, 3.5, 20, 21), so the
        /// FRT tests can tell which source column lands in each output field; the card's net value
        /// is tarifa minus 10, e.g. 300 gives 290.
        /// </summary>
        private static void VendaComItem(int idVenda, int idCliente, string emissao, decimal tarifa, decimal desconto)
        {
            Banco.Inserir("vendames", "idVenda", idVenda, "idCliente", idCliente, "dDataEmissao", emissao, "dDataContabil", emissao,
                "nSituacao", 1, "nTotaldaVenda", tarifa, "dsNomePax", "MARIA SILVA", "idMoeda", 1, "nCambio", 1m);
            Banco.Inserir("vendaitens", "IDVENDA", idVenda, "IDSEQITENS", 1, "DSLOCALIZADORHOTEL", "LOC" + idVenda, "NTARIFA", tarifa,
                "NVALORDESCONTO", desconto, "NVALORDESCONTOMO", desconto, "NCOMISSAOOVER", 7m, "NCOMISSAOREPASSE", 11m,
                "NCOMISSAOREPASSEMO", 12m, "NPERCOMISSAOREPASSE", 3.5m, "NCOMISSAOEMPRESA", 20m, "NCOMISSAOEMPRESAMO", 21m, "NADT", 2, "NPAX", 2);
            Banco.Inserir("vendapax", "idVenda", idVenda, "idSeqItens", 1, "idSeqPax", 1, "dsNome", "MARIA", "dsSobrenome", "SILVA");
            Banco.Inserir("cartoesdavenda", "IdVenda", idVenda, "idAgrupamentoPagamento", 4, "nNumParcelas", 3, "nValorCartao", tarifa,
                "nValorLiquido", tarifa - 10, "idMoeda", 1, "nCambio", 1m, "tpConta", 1, "nDiaVencimentoCC", 10, "dsTipo", "CC");
        }

        [Fact]
        public void ConsultarVendasBriverix_lista_as_vendas_do_cliente_desde_a_emissao()
        {
            // 7101 matches client and date, 7102 has another client, 7103 has the right client but
            // was emitted before 2026-03-01, so only 7101 is expected.
            VendaComItem(7101, 501, "2026-03-10", 100m, 0m);
            VendaComItem(7102, 502, "2026-03-10", 100m, 0m);
            VendaComItem(7103, 501, "2026-02-01", 100m, 0m);

            var vendas = Api.Json(Api.Enviar(HttpMethod.Post, "Vendas/ConsultarVendasBriverix/", new { DataEmissao = "2026-03-01", Cliente = 501 }));

            Assert.Equal(new[] { 7101 }, vendas.Select(v => (int)v["idVenda"]).ToArray());
        }

        [Fact]
        public void VendasFRTporPeriodo_para_Onasys_leva_o_repasse_para_a_comissao_e_o_desconto_para_o_over()
        {
            // Tariff 300 with discount 15 makes the over percentage checkable: 15 / 300 = 5%.
            VendaComItem(7201, 601, "2026-04-02", 300m, 15m);

            // The localizador matches the item's DSLOCALIZADORHOTEL ("LOC" + id), and the
            // integrator name selects the Onasys mapping.
            var venda = Api.Json(Api.Enviar(HttpMethod.Post, "Vendas/VendasFRTporPeriodo/",
                new { Localizador = "LOC7201", DataEmissao = "2026-04-01", Cliente = 601, Integrador = "FRT Onasys" })).Single();
            var item = venda["ItensVenda"].Single();

            Assert.Equal(7201, (int)venda["idVenda"]);
            Assert.Equal(new DateTime(2026, 4, 2), (DateTime)venda["dDataEmissao"]);
            // Traced against the seed: over takes the discount 15 instead of the stored 7,
            // NPEROVER is 5, NPERCOMISSAO takes the repasse percentage 3.5, NCOMISSAOEMPRESAMO
            // takes the repasse MO value 12 instead of 21, NCOMISSAOEMPRESA keeps 20, and repasse
            // is zeroed.
            Assert.Equal(15m, (decimal)item["NCOMISSAOOVER"]);
            Assert.Equal(5m, (decimal)item["NPEROVER"]);
            Assert.Equal(3.5m, (decimal)item["NPERCOMISSAO"]);
            Assert.Equal(12m, (decimal)item["NCOMISSAOEMPRESAMO"]);
            Assert.Equal(20m, (decimal)item["NCOMISSAOEMPRESA"]);
            Assert.Equal(0m, (decimal)item["NCOMISSAOREPASSE"]);
            // The importer code is "ONA" plus the sale id, expected on both the item and the sale.
            Assert.Equal("ONA7201", (string)item["NIMPORTADORVENDA"]);
            Assert.Equal("ONA7201", (string)venda["nImportadorVenda"]);
            Assert.Equal("MARIA", (string)venda["Pax"].Single()["dsNome"]);
            var pagamento = venda["Pagamentos"].Single();
            // 300 - 10 from the seeded card gives 290.
            Assert.Equal(290m, (decimal)pagamento["nValorLiquidoMO"]);
            Assert.Equal(0, (int)pagamento["IdOperadora"]);
        }

        [Fact]
        public void VendasFRTporPeriodo_para_outro_integrador_mantem_cada_coluna()
        {
            VendaComItem(7301, 701, "2026-04-03", 300m, 15m);

            // With another integrator and an empty localizador, the stored values pass through:
            // over stays 7, repasse 11, and NPEROVER stays 0 despite the discount of 15.
            var item = Api.Json(Api.Enviar(HttpMethod.Post, "Vendas/VendasFRTporPeriodo/",
                new { Localizador = "", DataEmissao = "2026-04-01", Cliente = 701, Integrador = "Portal" })).Single()["ItensVenda"].Single();

            Assert.Equal(7m, (decimal)item["NCOMISSAOOVER"]);
            Assert.Equal(11m, (decimal)item["NCOMISSAOREPASSE"]);
            Assert.Equal(0m, (decimal)item["NPEROVER"]);
        }

        [Fact]
        public void BuscarVendasDisponibilizadas_e_BuscarDadosVendaDisponibilizada_mostram_as_vendas_do_guia()
        {
            // Sale 7401 has two items on the same date and escala, one for guide 77 with 3 pax and
            // one for guide 78 with 1 pax; the guide-77 listing returns the sale once, while the
            // detail by id returns both services.
            int servico = Banco.Inserir("servicos", "dsNome", "CITY TOUR");
            Banco.Inserir("vendames", "idVenda", 7401, "dsNomePax", "JOAO SOUZA", "dDataEmissao", "2026-05-01");
            Banco.Inserir("vendaitens", "IDVENDA", 7401, "IDSEQITENS", 1, "IDGUIA", 77, "IDESCALA", 5, "DATAAPRESENTACAO", "2026-05-20", "IDSERVICO", servico, "NPAX", 3);
            Banco.Inserir("vendaitens", "IDVENDA", 7401, "IDSEQITENS", 2, "IDGUIA", 78, "IDESCALA", 5, "DATAAPRESENTACAO", "2026-05-20", "IDSERVICO", servico, "NPAX", 1);

            var vendas = Api.Json(Api.Enviar(HttpMethod.Post, "Vendas/BuscarVendasDisponibilizadas", new { dataApresentacao = "2026-05-20", idGuia = 77 }));
            var dados = Api.Json(Api.Enviar(HttpMethod.Get, "Vendas/BuscarDadosVendaDisponibilizada/7401"));

            Assert.Equal("JOAO SOUZA", (string)vendas.Single()["PaxPrincipal"]);
            Assert.Equal("JOAO SOUZA", (string)dados["PaxPrincipal"]);
            // Sorting before comparing keeps the assertion independent of the order the services
            // come back in.
            Assert.Equal(new[] { 3, 1 }, dados["Servicos"].Select(s => (int)s["totalPax"]).OrderByDescending(n => n).ToArray());
            Assert.Equal("CITY TOUR", (string)dados["Servicos"][0]["Servico"]);
        }

        [Fact]
        public void CadastraVenda_grava_o_servico_do_app_como_proximo_item_e_pula_os_combos()
        {
            // Item 4 already exists; of the two posted items, the one with idCombo 9 is not
            // written, so a single row above 4 is expected, at IDSEQITENS 6.
            Banco.Inserir("vendaitens", "IDVENDA", 7501, "IDSEQITENS", 4);
            var itens = new[]
            {
                new { idCombo = 9, idServico = 3, nAdt = 1, valor = 10m },
                new { idCombo = 0, idServico = 8, nAdt = 2, valor = 150.5m },
            };

            var resposta = Api.Json(Api.Enviar(HttpMethod.Post, "Vendas/CadastraVenda/", new[] { new { idVenda = 7501, idEmissor = 12, itens } }));

            // The outcome is read from StatusCode inside the JSON body, and idVenda comes back as
            // an array holding the sale id.
            Assert.Equal((int)HttpStatusCode.OK, (int)resposta["StatusCode"]);
            Assert.Equal(7501, (int)resposta["idVenda"].Single());
            var gravado = Banco.Consultar("SELECT IDSEQITENS, IDSERVICO, NPAX, NTOTALITEM, flaplicativo FROM vendaitens WHERE IDVENDA = 7501 AND IDSEQITENS > 4").Single();
            Assert.Equal(6, gravado["IDSEQITENS"]);
            Assert.Equal(8, gravado["IDSERVICO"]);
            Assert.Equal(150.5m, gravado["NTOTALITEM"]);
            Assert.Equal(1, gravado["flaplicativo"]);
        }

        [Fact]
        public void CadastraVenda_com_erro_responde_BadRequest_no_corpo()
        {
            // With null itens the HTTP status stays 200, while the body's StatusCode is 400.
            var resposta = Api.Enviar(HttpMethod.Post, "Vendas/CadastraVenda/", new[] { new { idVenda = 7502, idEmissor = 12, itens = (object)null } });

            Assert.Equal(HttpStatusCode.OK, resposta.StatusCode);
            Assert.Equal((int)HttpStatusCode.BadRequest, (int)Api.Json(resposta)["StatusCode"]);
        }

        [Fact]
        public void chavePublica_traz_a_chave_do_PagSeguro_sem_login()
        {
            // Sent without a token; only the key's prefix and a positive created_at are checked.
            var chave = Api.Json(Api.Enviar(HttpMethod.Get, "Vendas/chavePublica", autenticado: false));

            Assert.StartsWith("MII", (string)chave["public_key"]);
            Assert.True((long)chave["created_at"] > 0);
        }

        [Fact]
        public void NotificacaoBitrix_grava_o_log_sem_login()
        {
            // Unauthenticated post; the body reports "OK" in MensagemErro and 200 in a lowercase
            // statusCode, and the bitrixlog row keyed by the deal id stores contact 55 plus the
            // request JSON, parsed back here to confirm the deal id.
            var resposta = Api.Json(Api.Enviar(HttpMethod.Post, "Vendas/NotificacaoBitrix", new { idDealBitrix = 4401, idContatoBitrix = 55 }, autenticado: false));

            Assert.Equal("OK", (string)resposta["MensagemErro"]);
            Assert.Equal((int)HttpStatusCode.OK, (int)resposta["statusCode"]);
            var log = Banco.Consultar("SELECT idContato, Json FROM bitrixlog WHERE idDeal = 4401").Single();
            Assert.Equal(55, log["idContato"]);
            Assert.Equal(4401, (int)JObject.Parse((string)log["Json"])["idDealBitrix"]);
        }

        [Fact]
        public void As_acoes_com_Authorize_respondem_401_sem_o_token()
        {
            // The endpoint from the first test, called without a token, gives 401.
            Assert.Equal(HttpStatusCode.Unauthorized, Api.Enviar(HttpMethod.Post, "Vendas/ConsultarVendasBriverix/", new { Cliente = 1 }, autenticado: false).StatusCode);
        }
    }
}
