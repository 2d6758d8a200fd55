/*
 * Drives the integration endpoints over HTTP and checks what they write to the database. Each test
 * first registers with Servir what the partner service must answer. It then seeds the ws row, the
 * payment types and the registrations with WebService, TipoPagamento and Cadastros. Next it calls
 * the endpoint through Api.Enviar and reads vendames, vendaitens, vendapax, contas or
 * cartoesdavenda back through Banco. The endpoint reads the partner while it runs, so Servir must
 * come before the call that needs the data. Repeated calls show how an already imported booking or
 * payment is treated.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using API.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The partner integrations against the partners' stand-in (stubs/Partners, started by test.sh
    /// at PartnersUrl for the user "api", password "segredo", client "api-teste" and hash
    /// "hash-teste"), each test handing it the bookings and payments it serves.
    /// </summary>
    public class IntegradorControllerTests
    {
        /// <summary>
        /// Base address of the partner service, read from the test configuration; every Servir call
        /// and every ws URL is built on it.
        /// </summary>
        private static readonly string Parceiros = ConfigurationManager.AppSettings["PartnersUrl"];

        private static void Servir(string parceiro, string chave, object json)
        {
            using (var cliente = new HttpClient())
            {
                // The JSON is posted under the partner's admin path, keyed by chave, a booking
                // code or an access code. Any status other than 204 fails the test at once, so a
                // later assertion is not blamed.
                var resposta = cliente.PostAsync(Parceiros + "/admin/" + parceiro + "/" + chave,
                    new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json")).Result;
                Assert.Equal(HttpStatusCode.NoContent, resposta.StatusCode);
            }
        }

        private static void WebService(string dsws, string dsurl, string dsurl2, string sigla = null, string codigoAcesso = null)
        {
            // Deleting by dsws first leaves a single ws row for that integration, so a row from an
            // earlier test cannot be picked instead. The sigla and access code stay null unless
            // given.
            Banco.Executar("DELETE FROM ws WHERE dsws = '" + dsws + "'");
            Banco.Inserir("ws", "dsws", dsws, "dssigla", sigla, "flativo", 1, "dsurl", dsurl, "dsurl2", dsurl2, "dsuser", "api", "dssenha", "segredo",
                "client_id", "api-teste", "codintegrador", "77", "CodigoAcesso", codigoAcesso, "Token", "hash-teste");
        }

        private static void TipoPagamento(string nome, int operadora, int agrupamento, decimal taxa = 0)
        {
            // The type is replaced by name, so it keeps one integrador row across tests.
            Banco.Executar("DELETE FROM integrador WHERE dsintegrador = '" + nome + "'");
            Banco.Inserir("integrador", "dsintegrador", nome, "onasys", operadora, "agrupamento", agrupamento);
            // Fee rows are written only for a positive fee, one each for instalments 1 and 2 with
            // the same operation fee. Types without a fee, such as the invoiced one, get none.
            if (taxa > 0)
            {
                Banco.Executar("DELETE FROM taxasjurosopercc WHERE idoperadora = " + operadora);
                Banco.Inserir("taxasjurosopercc", "idoperadora", operadora, "idparcela", 1, "ntaxaoperacao", taxa, "ntaxaantecipacao", 1.5m);
                Banco.Inserir("taxasjurosopercc", "idoperadora", operadora, "idparcela", 2, "ntaxaoperacao", taxa, "ntaxaantecipacao", 1.5m);
            }
        }

        private static JToken Pagamento(int id, string tipo, string status, string condicao, double valor, double juros = 0, object cartoes = null, object pixs = null)
        {
            // Null card and Pix lists become empty arrays, so the JSON carries each list even when
            // the caller gives none. The payer, condition and creation data are fixed.
            return JToken.FromObject(new
            {
                Id = id, TipoDesc = tipo, StatusDesc = status, Valor = valor, Juros = juros, Taxas = 0,
                CondicaoPagamento = new { Descricao = condicao, Parcelas = 1, FormaPagamento = new { Descricao = condicao } },
                PaxPagante = new { Nome = "MARIA", Sobrenome = "SILVA", Email = "maria@exemplo.com", Celular = "84999990000", Telefone = "8433330000", CPF = "123.456.789-09" },
                Alteracoes = new { CriadoEm = "2026-06-01T09:00:00" },
                Cartoes = cartoes ?? new object[0], Financiamentos = new object[0], Boletos = new object[0], PagamentoPixs = pixs ?? new object[0]
            });
        }

        /// <summary>
        /// A Portal booking of two adults, worth 1000: a room at the hotel (600, net 500) and a
        /// city tour of the service (400), paid by the payments given.
        /// </summary>
        private static object Reserva(int id, (int cliente, int hotel, int receptivo, int servico) cadastros, params JToken[] pagamentos)
        {
            // An anonymous object that Servir serializes. The tuple's ERP ids link the agency, the
            // hotel and the service to the seeded rows; receptivo is not read here.
            return new
            {
                Id = id, ValorTotal = 1000, ValorOver = 0, DataPagamento = "2026-06-01T00:00:00",
                Agencia = new { CodigoERP = cadastros.cliente }, Consultor = new { Email = "consultor@agencia.com" }, Agente = new { Nome = "ANA", Sobrenome = "COSTA" },
                Pessoas = new[]
                {
                    new { Id = 1, Nome = "MARIA", Sobrenome = "SILVA", TipoDesc = "ADT", Quarto = 1, Sequencia = 1, Telefone = "84999990000" },
                    new { Id = 2, Nome = "JOAO", Sobrenome = "SILVA", TipoDesc = "ADT", Quarto = 1, Sequencia = 2, Telefone = (string)null }
                },
                Hoteis = new[]
                {
                    new
                    {
                        // The locators carry the booking id, so two bookings in one test keep
                        // distinct locators.
                        Nome = "HOTEL PONTA NEGRA", ERPId = cadastros.hotel, Checkin = "2026-07-10T00:00:00", Checkout = "2026-07-13T00:00:00", Cidade = new { Nome = "NATAL" },
                        Quartos = new[] { new { Adultos = 2, Criancas = 0, ValorVenda = 600, ValorNet = 500, Descricao = "DUPLO", DescricaoPensao = "CAFE DA MANHA", Localizador = "HPN-" + id } }
                    }
                },
                Servicos = new[]
                {
                    new { Titulo = "CITY TOUR", ERPId = cadastros.servico, Fornecedor = "RECEPTIVO NATAL", De = "2026-07-11T08:00:00", Ate = "2026-07-11T12:00:00", Adt = 2, Chd = 0, ValorVenda = 400, ValorNet = 300, Localizador = "CT-" + id }
                },
                Aereos = new object[0], Contratos = new object[0], PacoteReservas = new object[0],
                Pagamentos = pagamentos
            };
        }

        /// <summary>
        /// The Portal's ws row, the ledger categories the receivables need, the agency (client),
        /// the hotel and the city tour with its tariff (net 150 an adult, from the receptive
        /// supplier).
        /// </summary>
        private static (int cliente, int hotel, int receptivo, int servico) Cadastros()
        {
            WebService("Portal", Parceiros + "/portal/token", Parceiros + "/portal/");
            foreach (var categoria in new[] { (1, 2101, "REP"), (8, 2102, "FOR"), (11, 2103, "PRO") })
            {
                Banco.Categoria(categoria.Item1, categoria.Item2, categoria.Item3);
            }
            int cliente = Banco.Inserir("pessoas", "dsrazao", "AGENCIA NATAL", "tppessoa", "J");
            int hotel = Banco.Inserir("pessoas", "dsrazao", "HOTEL PONTA NEGRA", "tppessoa", "J");
            int receptivo = Banco.Inserir("pessoas", "dsrazao", "RECEPTIVO NATAL", "tppessoa", "J");
            int servico = Banco.Inserir("servicos", "dsNome", "CITY TOUR", "dsCateg", "T");
            // The tariff covers the booking's service date inside a wide sale window, with net 150
            // an adult. The child test adds a CHD line of 75 to it.
            int tarifario = Banco.Inserir("tarifario", "TipoTarifario", 0, "idServico", servico, "idForncedor", receptivo, "dtDatainicial", "2026-01-01",
                "dtDataFinal", "2026-12-31", "dtVendaInicial", "2020-01-01", "dtVendaFinal", "2099-12-31", "capacidadeTotal", 20);
            Banco.Inserir("tarifarioitem", "idTarifario", tarifario, "idTipoTransfer", 1, "TipoPax", "ADT", "QuantideMinima", 1, "QuantidadeMax", 10,
                "idMoeda", 1, "ValorNet", 150m, "ValorNetBase", 150m, "valorVenda", 200m);
            return (cliente, hotel, receptivo, servico);
        }

        private static HttpResponseMessage Importar(int reserva, int venda = 0)
        {
            // Unit 1 and emitter 9 are what the first import test reads back as idEmpresa and
            // idEmissor. Venda 0 asks for a new sale, while an existing sale number makes the
            // import add to that sale.
            return Api.Enviar(HttpMethod.Post, "Integrador/ImportarReserva/", new { Reserva = reserva, Venda = venda, Unidade = 1, Emissor = 9, Integrador = "Portal" });
        }

        private static string[] Pax(int venda, int item)
        {
            // Returns one name-and-ticket string per passenger of an item, in insertion order. A
            // null ticket leaves the name followed by a single space.
            return Banco.Consultar("SELECT dsNome, dsBilheteLocInicial FROM vendapax WHERE idVenda = " + venda + " AND idSeqItens = " + item + " ORDER BY idVendaPax").Select(p => p["dsNome"] + " " + p["dsBilheteLocInicial"]).ToArray();
        }

        private static int VendaImportada(HttpResponseMessage resposta)
        {
            // The response body becomes the failure message, so a failed import shows the
            // endpoint's own text. The sale number is then read from Venda.
            var retorno = Api.Json(resposta);
            Assert.True(resposta.StatusCode == HttpStatusCode.OK, retorno.ToString());
            return (int)retorno["Venda"];
        }

        [Fact]
        public void BuscarReservasTravelCompositor_confere_o_localizador_no_parceiro_e_o_lista()
        {
            WebService("Travel Compositor", Parceiros + "/travelcompositor/token", Parceiros + "/travelcompositor");
            // The served booking exists and is confirmed. TC-999 is never served, so the partner
            // does not know it.
            Servir("travelcompositor", "TC-100", new { bookingReference = "TC-100", status = "BOOKED" });

            var resposta = Api.Enviar(HttpMethod.Post, "Integrador/BuscarReservasTravelCompositor/", new { Integrador = "Travel Compositor", Localizador = "TC-100", TipoImportacao = "IMP.MANUAL" });
            var desconhecida = Api.Enviar(HttpMethod.Post, "Integrador/BuscarReservasTravelCompositor/", new { Integrador = "Travel Compositor", Localizador = "TC-999", TipoImportacao = "IMP.MANUAL" });

            // Single requires the listing to hold just the served booking.
            var reserva = Api.Json(resposta).Single();
            Assert.Equal("TC-100", (string)reserva["reserva"]);
            // A null venda marks the booking as listed but not yet imported.
            Assert.Equal(JTokenType.Null, reserva["venda"].Type);
            Assert.Equal(HttpStatusCode.BadRequest, desconhecida.StatusCode);
            // The error for an unknown code carries both a Portuguese and an English text.
            Assert.Equal("#Reserva TC-999 não foi localizada. </br> Booking TC-999 not found", (string)Api.Json(desconhecida)["error_messages"][0]["description"]);
            // An empty locator is answered with the message asking to check the booking status,
            // not with a lookup.
            var semLocalizador = Api.Enviar(HttpMethod.Post, "Integrador/BuscarReservasTravelCompositor/", new { Integrador = "Travel Compositor", Localizador = "", TipoImportacao = "IMP.MANUAL" });
            Assert.Equal("#Verifique o status da reserva se está confirmada.", (string)Api.Json(semLocalizador)["error_messages"][0]["description"]);
        }

        [Fact]
        public void ImportarReserva_grava_a_venda_com_itens_pax_pagamento_e_contas()
        {
            var cadastros = Cadastros();
            TipoPagamento("FATURADO | BOLETO", 0, 3);
            // One confirmed invoiced payment covers the whole 1000 of the booking.
            Servir("portal", "5001", Reserva(5001, cadastros, Pagamento(11, "FATURADO", "CONFIRMADO", "Faturado | Boleto", 1000)));

            int venda = VendaImportada(Importar(5001));

            var cabeca = Banco.Consultar("SELECT idCliente, idEmpresa, idEmissor, NIMPORTADORVENDA, dsNomePax FROM vendames WHERE idVenda = " + venda).Single();
            // The head row keeps the agency from Agencia.CodigoERP, the unit and emitter sent by
            // Importar, the booking id and the first person's full name.
            Assert.Equal(new object[] { cadastros.cliente, 1, 9, 5001, "MARIA SILVA" }, cabeca.Values.ToArray());
            var itens = Banco.Consultar("SELECT IDSEQITENS, IDFORNECEDOR, NTOTALITEM, NTOTALNET, nimportadorvenda FROM vendaitens WHERE IDVENDA = " + venda + " ORDER BY IDSEQITENS");
            Assert.Equal(new object[] { 1, cadastros.hotel, 600m, 500m, "5001" }, itens[0].Values.ToArray());
            Assert.Equal(300m, itens[1]["NTOTALNET"]);
            // The join requires every passenger of both items to have a paxreceptivo row, with
            // only the first person on the first item marked as principal.
            var pax = Banco.Consultar("SELECT vp.idSeqItens, vp.dsNome, pr.flPrincipal FROM vendapax vp JOIN paxreceptivo pr ON pr.idPaxReceptivo = vp.idPaxReceptivo WHERE vp.idVenda = " + venda + " ORDER BY vp.idVendaPax");
            Assert.Equal(new[] { "1 MARIA SILVA SIM", "1 JOAO SILVA NAO", "2 MARIA SILVA NAO", "2 JOAO SILVA NAO" }, pax.Select(p => p["idSeqItens"] + " " + p["dsNome"] + " " + p["flPrincipal"]).ToArray());
            var pagamento = Banco.Consultar("SELECT nValorCartao, idAgrupamentoPagamento, IdOperadora FROM cartoesdavenda WHERE IdVenda = " + venda).Single();
            // The payment keeps the whole 1000 under agrupamento 3, with the agency as the
            // operator.
            Assert.Equal(new object[] { 1000m, 3, cadastros.cliente }, pagamento.Values.ToArray());
            var contas = Banco.Consultar("SELECT idseqitens, dsoperacao, vltitulo, idcreddev FROM contas WHERE idvenda = " + venda + " ORDER BY dsoperacao, idseqitens");
            // Each item gets one payable to its supplier at its net and one receivable from the
            // agency at its sale value. That gives 500 and 300 payable and 600 and 400 receivable,
            // the receivables summing to the booking's 1000.
            Assert.Equal(new[]
            {
                "1 FATPAGARITEM 500.00 " + cadastros.hotel, "2 FATPAGARITEM 300.00 " + cadastros.receptivo,
                "1 RECEBERFATURADO 600.00 " + cadastros.cliente, "2 RECEBERFATURADO 400.00 " + cadastros.cliente
            }, contas.Select(c => string.Join(" ", c.Values.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)))).ToArray());
        }

        [Fact]
        public void ImportarReserva_numa_venda_existente_segue_os_itens_e_mantem_as_contas_da_venda()
        {
            var cadastros = Cadastros();
            TipoPagamento("FATURADO | BOLETO", 0, 3);
            Servir("portal", "5301", Reserva(5301, cadastros, Pagamento(31, "FATURADO", "CONFIRMADO", "Faturado | Boleto", 1000)));
            Servir("portal", "5302", Reserva(5302, cadastros, Pagamento(32, "FATURADO", "CONFIRMADO", "Faturado | Boleto", 1000)));
            int venda = VendaImportada(Importar(5301));

            // Passing the existing sale returns the same sale number rather than a new one.
            Assert.Equal(venda, VendaImportada(Importar(5302, venda)));

            // The second booking's items continue the sequence at 3 and 4 and keep their own
            // booking id.
            Assert.Equal(new[] { "1 5301", "2 5301", "3 5302", "4 5302" }, Banco.Consultar("SELECT IDSEQITENS, nimportadorvenda FROM vendaitens WHERE IDVENDA = " + venda + " ORDER BY IDSEQITENS").Select(i => i["IDSEQITENS"] + " " + i["nimportadorvenda"]));
            // The eight contas are the first booking's four plus the second's four, two per item
            // as in the first import test, so the earlier ones were kept.
            Assert.Equal(8, Banco.Consultar("SELECT COUNT(*) n FROM contas WHERE idvenda = " + venda)[0]["n"]);
        }

        [Fact]
        public void ImportarReserva_grava_um_pax_por_viajante_no_aereo_com_crianca()
        {
            var cadastros = Cadastros();
            TipoPagamento("FATURADO | BOLETO", 0, 3);
            // The airline named below and the insurer both resolve to this integrador row, which
            // points at the hotel's registration, so both items get a supplier.
            Banco.Inserir("integrador", "dsintegrador", "CIA 5401", "CodigoBriverixInter", cadastros.hotel.ToString());
            // The booking is edited as JSON: a child in room 2 with ticket T3 joins the people and
            // the city tour.
            var reserva = JObject.FromObject(Reserva(5401, cadastros, Pagamento(41, "FATURADO", "CONFIRMADO", "Faturado | Boleto", 1000)));
            ((JArray)reserva["Pessoas"]).Add(JObject.FromObject(new { Id = 3, Nome = "LUCAS", Sobrenome = "SILVA", TipoDesc = "CHD", Quarto = 2, Sequencia = 3, Idade = 8, BilheteAereo = "T3" }));
            reserva["Servicos"][0]["Chd"] = 1;
            // A CHD tariff line of 75 is added to the city tour's tariff so the child can be
            // priced.
            Banco.Executar("INSERT INTO tarifarioitem (idTarifario, idTipoTransfer, TipoPax, QuantideMinima, QuantidadeMax, idMoeda, ValorNet, ValorNetBase, valorVenda) " +
                "SELECT idTarifario, 1, 'CHD', 0, 10, 1, 75, 75, 100 FROM tarifario WHERE idServico = " + cadastros.servico);
            // One air segment for 2 adults and a child, with the airline seeded above as
            // validating carrier.
            reserva["Aereos"] = JArray.FromObject(new[] { new { Adt = 2, Chd = 1, CiaValidadora = "CIA 5401", LocalizadorAereo = "LOC5401", ValorVenda = 3000, ValorNet = 2800,
                Seguimentos = new[] { new { AeroportoPartida = "GRU", AeroportoChegada = "LIS", DataPartida = "2026-07-01T22:00:00", DataChegada = "2026-07-02T11:00:00" } } } });
            reserva["Seguros"] = JArray.FromObject(new[] { new { Nome = "SEGURO", Fornecedor = "CIA 5401", Partida = "2026-07-01", Retorno = "2026-07-13", Adt = 2, Chd = 1, ValorVenda = 90, ValorNet = 60, Vouchers = "V1 V2 V3" } });
            Servir("portal", "5401", reserva);

            int venda = VendaImportada(Importar(5401));

            // On the air item only the child carries a ticket, since the adults have no
            // BilheteAereo.
            Assert.Equal(new[] { "MARIA ", "JOAO ", "LUCAS T3" }, Pax(venda, 2));
            var ligacoes = Banco.Consultar("SELECT vp.idSeqItens, pr.nmPax, pr.idPaxReceptivo FROM vendapax vp JOIN paxreceptivo pr ON pr.idPaxReceptivo = vp.idPaxReceptivo WHERE vp.idVenda = " + venda + " ORDER BY vp.idVendaPax");
            // The hotel item keeps the two adults, while items 2 to 4 each list all three
            // travellers; only the first word of nmPax is compared.
            Assert.Equal(new[] { "1 MARIA", "1 JOAO", "2 MARIA", "2 JOAO", "2 LUCAS", "3 MARIA", "3 JOAO", "3 LUCAS", "4 MARIA", "4 JOAO", "4 LUCAS" }, ligacoes.Select(p => p["idSeqItens"] + " " + ((string)p["nmPax"]).Split(' ')[0]));
            // Each vendapax row has its own paxreceptivo row: the distinct count must equal the
            // row count.
            Assert.Equal(ligacoes.Count, ligacoes.Select(p => p["idPaxReceptivo"]).Distinct().Count());
            Assert.Equal(new[] { "ADT", "ADT", "CHD" }, Banco.Consultar("SELECT dsTipoPax FROM vendapax WHERE idVenda = " + venda + " AND idSeqItens = 2 ORDER BY idVendaPax").Select(p => p["dsTipoPax"]));
            // The city tour's net: 2 adults at 150 and the child at 75.
            Assert.Equal(375m, Banco.Consultar("SELECT NTOTALNET FROM vendaitens WHERE IDVENDA = " + venda + " AND IDSEQITENS = 4").Single()["NTOTALNET"]);
        }

        [Fact]
        public void ImportarReserva_le_como_vazia_a_lista_que_a_reserva_omite()
        {
            var cadastros = Cadastros();
            TipoPagamento("FATURADO | BOLETO", 0, 3);
            var reserva = JObject.FromObject(Reserva(5501, cadastros, Pagamento(51, "FATURADO", "CONFIRMADO", "Faturado | Boleto", 1000)));
            // Both lists are removed from the JSON rather than emptied, and the hotel is
            // duplicated so two items remain.
            reserva.Remove("Aereos");
            reserva.Remove("Servicos");
            ((JArray)reserva["Hoteis"]).Add(reserva["Hoteis"][0].DeepClone());
            Servir("portal", "5501", reserva);

            int venda = VendaImportada(Importar(5501));

            Assert.Equal(2, Banco.Consultar("SELECT COUNT(*) n FROM vendaitens WHERE IDVENDA = " + venda)[0]["n"]);
            // Each hotel item gets its own travellers.
            Assert.Equal(Pax(venda, 1), Pax(venda, 2));
            Assert.Equal(new[] { "MARIA SILVA ", "JOAO SILVA " }, Pax(venda, 1));
        }

        [Fact]
        public void ImportarReserva_grava_o_seguro_com_seus_vouchers_e_os_servicos_do_combo_com_sua_tarifa()
        {
            var cadastros = Cadastros();
            TipoPagamento("FATURADO | BOLETO", 0, 3);
            Banco.Inserir("integrador", "dsintegrador", "SEGURADORA 5601", "CodigoBriverixInter", cadastros.receptivo.ToString());
            int servico = Banco.Inserir("servicos", "dsNome", "PASSEIO COMBO", "dsCateg", "T");
            int tarifario = Banco.Inserir("tarifario", "idServico", servico, "dtDatainicial", "2026-01-01", "dtDataFinal", "2026-12-31", "dtVendaInicial", "2020-01-01", "dtVendaFinal", "2099-12-31");
            int combo = Banco.Inserir("tarifariopacote", "dsDescricao", "COMBO 5601");
            int pacoteServico = Banco.Inserir("tarifariopacoteservico", "idTarifarioPacote", combo, "idTarifario", tarifario, "idServico", servico, "idFornecedor", cadastros.receptivo);
            Banco.Inserir("tarifariopacoteitem", "idTarifarioPacoteServico", pacoteServico, "idtipotransfer", 1, "TipoPax", "ADT", "QuantidadeMinima", 1, "QuantidadeMax", 9, "ValorNet", 90m, "ValorVenda", 120m, "idmoeda", 1);
            var reserva = JObject.FromObject(Reserva(5601, cadastros, Pagamento(61, "FATURADO", "CONFIRMADO", "Faturado | Boleto", 1000)));
            reserva["Seguros"] = JArray.FromObject(new[] { new { Nome = "SEGURO", Fornecedor = "SEGURADORA 5601", Partida = "2026-07-10", Retorno = "2026-07-13", Adt = 2, ValorVenda = 100, ValorNet = 80, Vouchers = "V1 V2" } });
            // The package booking refers to the tariff package by its id as CodigoTarifa, and to
            // the service by its ERP id.
            reserva["PacoteReservas"] = JArray.FromObject(new[] { new { CodigoTarifa = combo, Servicos = new[] { new { Titulo = "PASSEIO COMBO", ERPId = servico, De = "2026-07-12T08:00:00", Ate = "2026-07-12T17:00:00", Adt = 2, ValorVenda = 250 } } } });
            Servir("portal", "5601", reserva);

            int venda = VendaImportada(Importar(5601));

            // Item 2 is the insurance: the vouchers string is split on spaces and handed to the
            // passengers in order.
            Assert.Equal(new[] { "MARIA V1", "JOAO V2" }, Pax(venda, 2));
            var itens = Banco.Consultar("SELECT IDSEQITENS, IDFORNECEDOR, NTOTALNET, idPacoteItem FROM vendaitens WHERE IDVENDA = " + venda + " AND IDSEQITENS > 2 ORDER BY IDSEQITENS");
            // Item 4's net of 180 matches 2 adults at the package's 90; items 3 and 4 both carry
            // the package id.
            Assert.Equal(new[] { $"3 {cadastros.receptivo} 300.00 {combo}", $"4 {cadastros.receptivo} 180.00 {combo}" }, itens.Select(i => string.Join(" ", i.Values.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)))));
            Assert.Equal(new[] { "MARIA SILVA ", "JOAO SILVA " }, Pax(venda, 4));
        }

        [Fact]
        public void Reserva_ja_importada_nao_entra_de_novo_na_importacao_do_Portal_nem_na_lista_do_Travel_Compositor()
        {
            var cadastros = Cadastros();
            TipoPagamento("FATURADO | BOLETO", 0, 3);
            Servir("portal", "5101", Reserva(5101, cadastros, Pagamento(12, "FATURADO", "CONFIRMADO", "Faturado | Boleto", 1000)));
            int venda = VendaImportada(Importar(5101));
            WebService("Travel Compositor", Parceiros + "/travelcompositor/token", Parceiros + "/travelcompositor");
            // The listing partner is served the same code 5101 that was already imported as a
            // sale.
            Servir("travelcompositor", "5101", new { bookingReference = "5101" });

            var portal = Importar(5101);
            var manual = Api.Enviar(HttpMethod.Post, "Integrador/BuscarReservasTravelCompositor/", new { Integrador = "Travel Compositor", Localizador = "5101", TipoImportacao = "IMP.MANUAL" });
            var automatica = Api.Enviar(HttpMethod.Post, "Integrador/BuscarReservasTravelCompositor/", new { Integrador = "Travel Compositor", Localizador = "5101", TipoImportacao = "Importação Automática" });

            // A repeated import of 5101 is refused with 400, and no second vendames row is
            // written.
            Assert.Equal(HttpStatusCode.BadRequest, portal.StatusCode);
            Assert.Equal("#Inserir Venda - #Reserva Importada.", (string)Api.Json(portal)["Menssagem"]);
            Assert.Equal(1, Banco.Consultar("SELECT COUNT(*) n FROM vendames WHERE NIMPORTADORVENDA = 5101")[0]["n"]);
            // The manual listing reports the sale the code was imported to, while the automatic
            // listing skips the code and is left with nothing.
            Assert.Equal("#Reserva 5101 Importada para venda " + venda, (string)Api.Json(manual)["error_messages"][0]["description"]);
            Assert.Equal("#Não tem reservas para importar BadRequest", (string)Api.Json(automatica)["error_messages"][0]["description"]);
        }

        [Fact]
        public void GerarPagamento_leva_cada_tipo_de_pagamento_aprovado_ao_seu_agrupamento_operadora_e_taxa()
        {
            var cadastros = Cadastros();
            TipoPagamento("FATURADO | BOLETO", 0, 3);
            // The card type carries a 3% fee, which sets its net value; the Pix type has none.
            TipoPagamento("MASTERCARD", 4101, 5, 3m);
            TipoPagamento("PIX", 4102, 6);
            var cartao = new[] { new { Bandeira = "MASTERCARD", WebServiceDesc = "Rede", Numero = "5555********4444", Nome = "MARIA SILVA", ExtrasIntegrador = "AUT9/123", DateTransacao = "2026-06-02T10:00:00" } };
            var pix = new[] { new { Txid = "TX77", Chave = "pix@agencia.com", ValorOriginal = "100.50", DevedorNome = "JOAO SILVA", DevedorCpf = "987.654.321-00" } };
            // Five payments: invoiced, an approved card with interest, a refused card, a pending
            // Pix and an approved Pix transfer.
            Servir("portal", "5201", Reserva(5201, cadastros,
                Pagamento(21, "FATURADO", "CONFIRMADO", "Faturado | Boleto", 300),
                Pagamento(22, "Cartão de Crédito", "APROVADO", "Cartão 1x", 400, juros: 20, cartoes: cartao),
                Pagamento(23, "Cartão de Crédito", "RECUSADO", "Cartão 1x", 999, cartoes: cartao),
                Pagamento(24, "PIX", "PENDENTE", "Pix", 199.5),
                Pagamento(25, "Transferência Pix", "APROVADO", "Pix", 100.5, pixs: pix)));
            // This booking's approved card payment has no card list, and the test expects the
            // import to answer 402 for a payment type it cannot find.
            Servir("portal", "5202", Reserva(5202, cadastros, Pagamento(26, "Cartão de Crédito", "APROVADO", "Cartão 1x", 1000)));

            int venda = VendaImportada(Importar(5201));
            var semTipo = Importar(5202);

            var pagamentos = Banco.Consultar("SELECT idAgrupamentoPagamento, IdOperadora, idcontacontabil, nValorCartao, nValorLiquido, nTaxaCC, dsTipo, nNumeroCartao, dsAutorizacao FROM cartoesdavenda WHERE IdVenda = " + venda + " ORDER BY IdLancamento");
            // Four rows come back, and the refused card has none. The card's 420 is the 400 plus
            // 20 interest, and 407.40 matches 420 less 3%. Its authorization keeps only the part
            // before the slash, and the transfer keeps its txid and key. Null columns print as
            // empty text, hence the double spaces.
            Assert.Equal(new[]
            {
                $"3 {cadastros.cliente} 0 300.00 300.00 0.0000   ",
                "5 4101 0 420.00 407.40 3.0000 C 5555********4444 AUT9",
                "6  4102 199.50 199.50 0.0000 C  ",
                "6  4102 100.50 100.50 0.0000 C TX77 pix@agencia.com"
            }, pagamentos.Select(p => string.Join(" ", p.Values.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)))).ToArray());
            Assert.Equal(HttpStatusCode.PaymentRequired, semTipo.StatusCode);
            Assert.Equal("#Não foi encontrado o tipo do pagamento", (string)Api.Json(semTipo)["Menssagem"]);
        }

        [Fact]
        public void ValidarToken_reaproveita_o_token_valido_e_renova_o_vencido()
        {
            WebService("Portal", Parceiros + "/portal/token", Parceiros + "/portal/");
            Banco.Executar("DELETE FROM token WHERE integrador = 'Portal'");

            var primeiro = new Token();
            // ValidarToken fills the instance passed by ref. The second call must reuse the stored
            // token instead of fetching a new one.
            primeiro.ValidarToken("Portal", ref primeiro);
            var segundo = new Token();
            segundo.ValidarToken("Portal", ref segundo);
            // Back-dating the stored validity makes the next call fetch and store a new token.
            Banco.Executar("UPDATE token SET validade = '2001-01-01' WHERE integrador = 'Portal'");
            var renovado = new Token();
            renovado.ValidarToken("Portal", ref renovado);

            Assert.Equal(primeiro.token, segundo.token);
            Assert.NotEqual(primeiro.token, renovado.token);
            var gravado = Banco.Consultar("SELECT token, token_type, validade FROM token WHERE integrador = 'Portal'").Single();
            Assert.Equal(renovado.token, gravado["token"]);
            Assert.Equal("bearer", gravado["token_type"]);
            // The new validity must lie more than 50 minutes ahead of the test's clock.
            Assert.True((DateTime)gravado["validade"] > DateTime.Now.AddMinutes(50));
        }

        /// <summary>
        /// A sale of the Turpag code given, an operator for HIPERCARD with its fee and the Turpag ws
        /// row of the access code, whose page of payments the partner serves.
        /// </summary>
        private static void Turpag(int idVenda, string codigo, string acesso, params object[] pagamentos)
        {
            // The sale starts at situation 0, and the item's DSFILECLIENTE carries the code the
            // payments are matched to.
            Banco.Inserir("vendames", "idVenda", idVenda, "nSituacao", 0, "dDataEmissao", "2026-06-01");
            Banco.Inserir("vendaitens", "IDVENDA", idVenda, "IDSEQITENS", 1, "DSFILECLIENTE", codigo);
            TipoPagamento("HIPERCARD", 4201, 7, 2.5m);
            // Any earlier row with this sigla is removed first. The ws URL ends in the code query
            // string and has no second URL.
            Banco.Executar("DELETE FROM ws WHERE dssigla = 'Turpag'");
            WebService("Turpag", Parceiros + "/turpag/pagamentos?codigo=", null, "Turpag", acesso);
            // A single page holds all payments, so total_registers is their count.
            Servir("turpag", acesso, new { status = "success", total_registers = pagamentos.Length, per_page = 50, pages = 1, data = pagamentos });
        }

        /// <summary>
        /// The order number, NSU and authorization all derive from the authorization argument, so
        /// each payment's fields can be traced in cartoesdavenda.
        /// </summary>
        private static object PagamentoTurpag(string codigo, string situacao, string autorizacao, string valor)
        {
            return new
            {
                ped_npedido = "P-" + autorizacao, data = "2026-06-02", ped_situacao_descr = situacao, cod_decolar = codigo,
                transacoes = new[] { new { data = "2026-06-02T10:30:00", ban_titulo = "HIPERCARD", tra_cartao_numero = "4111********1111", tra_valor = valor, tra_parcela = "2", tra_nsu = "NSU-" + autorizacao, tra_autorizacao_arp = autorizacao } }
            };
        }

        [Fact]
        public void ConsultaPagamentosTurpag_grava_os_pagamentos_aprovados_na_venda_uma_vez()
        {
            // An approved 150 and a cancelled 80 for the same code; only the approved one is
            // expected to be stored.
            Turpag(13601, "DEC-13601", "ACESSO-13601", PagamentoTurpag("DEC-13601", "APROVADO", "A13601", "150.00"), PagamentoTurpag("DEC-13601", "CANCELADO", "B13601", "80.00"));
            var parametros = new { TipoImportacao = "Importação Automática" };

            var primeira = Api.Enviar(HttpMethod.Post, "Integrador/ConsultaPagamentosTurpag/", parametros);
            var segunda = Api.Enviar(HttpMethod.Post, "Integrador/ConsultaPagamentosTurpag/", parametros);

            // The endpoint's answer lists the code it processed.
            Assert.Equal("DEC-13601", (string)Api.Json(primeira).Single()["cod_decolar"]);
            var cartao = Banco.Consultar("SELECT IdOperadora, idAgrupamentoPagamento, nNumParcelas, nValorCartao, nValorLiquido, nTaxaCC, dsAutorizacao, nsu FROM cartoesdavenda WHERE IdVenda = 13601").Single();
            // The card row takes the operator and agrupamento seeded for the brand and 2
            // instalments, with a net of 150 less 2.5% = 146.25.
            Assert.Equal(new object[] { 4201, 7, 2, 150m, 146.25m, 2.5m, "A13601", "NSU-A13601" }, cartao.Values.ToArray());
            var venda = Banco.Consultar("SELECT nSituacao, dsAlterou FROM vendames WHERE idVenda = 13601").Single();
            Assert.Equal(1, venda["nSituacao"]);
            // The sale moves to situation 1, and dsAlterou ends with the import mark.
            Assert.EndsWith(" IMP. TURPAG", (string)venda["dsAlterou"]);
            Assert.Equal("TURPAGDEC-13601", Banco.Consultar("SELECT nImportadorTurpag FROM vendaitens WHERE IDVENDA = 13601").Single()["nImportadorTurpag"]);
            // The second automatic run finds nothing new, so the payment is stored only once.
            Assert.Equal(HttpStatusCode.BadRequest, segunda.StatusCode);
            Assert.Equal("#Não tem pagamentos Turpag para importar BadRequest", (string)Api.Json(segunda)["error_messages"][0]["description"]);
        }

        [Fact]
        public void ConsultaPagamentosTurpag_manual_nao_grava_de_novo_os_pagamentos_da_venda()
        {
            Turpag(13603, "DEC-13603", "ACESSO-13603", PagamentoTurpag("DEC-13603", "APROVADO", "A13603", "70.00"));
            var parametros = new { TipoImportacao = "IMP.MANUAL", Localizador = "DEC-13603" };

            Api.Enviar(HttpMethod.Post, "Integrador/ConsultaPagamentosTurpag/", parametros);
            // Two manual runs for the same code still leave one card row.
            Api.Enviar(HttpMethod.Post, "Integrador/ConsultaPagamentosTurpag/", parametros);

            Assert.Equal(1, Banco.Consultar("SELECT COUNT(*) n FROM cartoesdavenda WHERE IdVenda = 13603")[0]["n"]);
        }

        [Fact]
        public void SalvarPagamentoTurpag_sem_venda_do_codigo_nao_grava_e_avisa_por_email()
        {
            string pasta = ConfigurationManager.AppSettings["EmailPasta"];
            Directory.CreateDirectory(pasta);
            // The mail folder is emptied first so that the single file read below is this test's
            // mail.
            foreach (string arquivo in Directory.GetFiles(pasta))
            {
                File.Delete(arquivo);
            }
            Turpag(13602, "DEC-13602", "ACESSO-13602", PagamentoTurpag("DEC-SEM-VENDA", "APROVADO", "A13602", "90.00"));

            // The served payment's code has no sale, while sale 13602 holds a different code.
            var resposta = Api.Enviar(HttpMethod.Post, "Integrador/ConsultaPagamentosTurpag/", new { TipoImportacao = "IMP.MANUAL", Localizador = "DEC-SEM-VENDA" });

            Assert.Equal(HttpStatusCode.OK, resposta.StatusCode);
            Assert.Equal(0, Banco.Consultar("SELECT COUNT(*) n FROM cartoesdavenda WHERE dsAutorizacao = 'A13602'")[0]["n"]);
            // The headers end at the first blank line, and the body after it is read as base64
            // UTF-8 text.
            string[] email = File.ReadAllText(Directory.GetFiles(pasta).Single()).Split(new[] { "\r\n\r\n" }, 2, StringSplitOptions.None);
            Assert.Contains("To: " + ConfigurationManager.AppSettings["EmailAvisoErros"], email[0]);
            // The mail goes to the configured error address, and its body opens with the code and
            // the exception for the missing sale.
            Assert.StartsWith("Cod Decolar: DEC-SEM-VENDA - System.Exception: Venda não localizada. Cod: DEC-SEM-VENDA", Encoding.UTF8.GetString(Convert.FromBase64String(email[1])));
        }
    }
}
