/*
 * Checks the Ota query classes behind banners, sliders and flight and hotel suggestions. Periods
 * are set relative to DateTime.Today, so each row stays inside or outside the current period on
 * whatever day the tests run. Cidade and Hotel build the city chain and the hotel suggestion rows
 * that the two hotel tests share.
 */
using System;
using System.Linq;
using Seguranca;
using Xunit;
using static Tests.ConsultasCadastrosTests;

namespace Tests
{
    public class ConsultasOtaTests
    {
        /// <summary>
        /// Each call inserts a new country, state and city and returns the city id, so cities from
        /// different calls never share rows.
        /// </summary>
        private static int Cidade(string nome, string estado)
        {
            int pais = Banco.Inserir("paises", "dspais", "BRASIL");
            return Banco.Inserir("cidades", "dscidade", nome, "idestado", Banco.Inserir("estados", "dsestado", estado, "idpais", pais));
        }

        /// <summary>
        /// The stay lasts five days and ends diasAteOFim days from today, so a negative value puts
        /// it wholly in the past; vldiaria is text with comma decimals, e.g. 1.250,50, and sugestao
        /// may be null.
        /// </summary>
        private static int Hotel(int cidade, int? sugestao, int idhotel, string diaria, int adultos, int diasAteOFim) =>
            Banco.Inserir("otasugestaohotel", "idcidade", cidade, "idcidadehotelariasugestao", sugestao, "idhotel", idhotel, "dshotel", "HOTEL " + idhotel,
                "vldiaria", diaria, "nradt", adultos, "dtinicial", DateTime.Today.AddDays(diasAteOFim - 5), "dtfinal", DateTime.Today.AddDays(diasAteOFim));

        [Fact]
        public void listaBanner_traz_so_banner_ativo_no_periodo()
        {
            // Banners start nine days ago; an inactive one and one that ended two days ago must
            // leave the list empty, and adding an active current one makes it the only row.
            void Banner(string nome, int ativo, int diasAteOFim) => Banco.Inserir("otabanners", "dsbanner", nome, "flativo", ativo,
                "dtperidode", DateTime.Today.AddDays(-9), "dtperiodoate", DateTime.Today.AddDays(diasAteOFim));
            Banner("INATIVO", 0, 2);
            Banner("VENCIDO", 1, -2);
            Assert.Empty(new cOtaBanner().listaBanner().Rows);

            Banner("VERAO", 1, 2);
            Assert.Equal("VERAO", Linhas(new cOtaBanner().listaBanner()).Single()["dsbanner"]);
        }

        [Fact]
        public void listaSliders_traz_os_ativos_no_periodo_do_tipo_e_os_sem_tipo()
        {
            // Only the active, current HOTEL slider and the active, current one with an empty tipo
            // may answer a HOTEL request; the other type, the inactive and the expired ones may
            // not.
            int Slider(string tipo, int ativo, int diasAteOFim) => Banco.Inserir("otaslider", "dstipo", tipo, "flativo", ativo,
                "dtperiodode", DateTime.Today.AddDays(-9), "dtperiodoate", DateTime.Today.AddDays(diasAteOFim));
            int hotel = Slider("HOTEL", 1, 2);
            int todos = Slider("", 1, 2);
            Slider("AEREO", 1, 2);
            Slider("HOTEL", 0, 2);
            Slider("HOTEL", 1, -2);

            Assert.Equal(new[] { hotel, todos }, Ids(new cOtaSlider().listaSliders("HOTEL"), "idslider").OrderBy(id => id));
        }

        [Fact]
        public void getSugestaoAereoHome_traz_a_sugestao_futura_mais_nova_de_cada_rota()
        {
            int gru = Banco.Inserir("aeroportos", "dsaeroporto", "GUARULHOS", "dsiata", "GRU");
            int ssa = Banco.Inserir("aeroportos", "dsaeroporto", "SALVADOR", "dsiata", "SSA", "idcidade", 9001);
            int rota = NovaLinha("OtaCidadeAereoSugestao"), rotaSemFutura = NovaLinha("OtaCidadeAereoSugestao");
            // The first route has suggestions starting 10 and 20 days ahead and one already
            // started, the second route only one already started. The query must return a single
            // row, the first route's suggestion starting 20 days ahead, which is also the last
            // inserted.
            int Sugestao(int daRota, int diasAteOInicio) => Banco.Inserir("otasugestaoaereo", "idaereosugestao", daRota, "idaeroportoorigem", gru,
                "idaeroportodestino", ssa, "vltarifa", 480m, "dtinicial", DateTime.Today.AddDays(diasAteOInicio), "dtfinal", DateTime.Today.AddDays(diasAteOInicio + 7));
            Sugestao(rota, 10);
            int nova = Sugestao(rota, 20);
            Sugestao(rota, -3);
            Sugestao(rotaSemFutura, -3);

            var sugestao = Linhas(new cOtaSugestaoAereo().getSugestaoAereoHome()).Single();

            Assert.Equal(nova, sugestao["idsugestaoaereo"]);
            // Origin and destination fields come from the airport rows, including the
            // destination's idcidade.
            Assert.Equal("GRU SSA SALVADOR 9001", string.Join(" ", new[] { "iata_origem", "iata_destino", "aeroporto_destino", "idcidade" }.Select(c => sugestao[c])));
        }

        [Fact]
        public void OtaSugestaoHotel_cidade_hoteis_sem_diaria_zero_e_ultima_sugestao_da_cidade_e_do_hotel()
        {
            int cidade = Cidade("GRAMADO", "RIO GRANDE DO SUL");
            Banco.Inserir("otacidadehotelariasugestao", "idcidade", cidade, "flativo", 1, "nradt", 2);
            // Of the four rows, the 0,00 one must be missing from getListaHoteisSugestao, which
            // keeps insertion order; sugestaoCidade returns only the last row, hotel 9103, and
            // sugestaoHotel(9101) returns the later of its two rows, with 3 adults.
            int primeira = Hotel(cidade, null, 9101, "120,00", 2, 30);
            Hotel(cidade, null, 9102, "0,00", 2, 30);
            int segunda = Hotel(cidade, null, 9101, "130,00", 3, 30);
            int ultima = Hotel(cidade, null, 9103, "95,00", 4, 30);
            var sugestoes = new cOtaSugestaoHotel();

            Assert.Single(sugestoes.getCidadeSugestao().Rows);
            Assert.Equal(new[] { primeira, segunda, ultima }, Ids(sugestoes.getListaHoteisSugestao(cidade), "idhsugestaohotel"));
            Assert.Equal(9103, Linhas(sugestoes.sugestaoCidade(cidade)).Single()["idhotel"]);
            Assert.Equal(3, Linhas(sugestoes.sugestaoHotel(9101)).Single()["nradt"]);
        }

        [Fact]
        public void OtaSugestaoHotel_listas_da_home_pedem_diaria_e_pegam_a_mais_barata_em_vigor()
        {
            int comDiaria = Cidade("PORTO SEGURO", "BAHIA"), semDiaria = Cidade("ILHEUS", "BAHIA");
            int sugestao = Banco.Inserir("otacidadehotelariasugestao", "idcidade", comDiaria, "flativo", 1, "nradt", 2);
            Banco.Inserir("otacidadehotelariasugestao", "idcidade", semDiaria, "flativo", 1, "nradt", 2);
            // 9201 ended yesterday at 95,00, 9202 and 9203 are current, and ILHEUS only has a 0,00
            // rate, so only PORTO SEGURO may appear in the city list.
            Hotel(comDiaria, sugestao, 9201, "95,00", 2, -1);
            Hotel(comDiaria, sugestao, 9202, "1.250,50", 2, 30);
            Hotel(comDiaria, sugestao, 9203, "320,00", 2, 30);
            Hotel(semDiaria, null, 9204, "0,00", 2, 30);
            var sugestoes = new cOtaSugestaoHotel();

            var cidade = Linhas(sugestoes.getListaSugestaoHotel()).Single(r => (int)r["idcidade"] == comDiaria || (int)r["idcidade"] == semDiaria);
            // The city row shows 95,00, the lowest rate of the city, counting the stay that has
            // already ended.
            Assert.Equal($"{comDiaria} PORTO SEGURO BAHIA BRASIL 95,00", string.Join(" ", new[] { "idcidade", "dscidade", "dsestado", "dspais", "vldiaria" }.Select(c => cidade[c])));
            var home = Linhas(sugestoes.getSugestaoHotelHome()).Single();
            // The home pick is 9203 at 320,00: as numbers 320,00 is below 1.250,50, though
            // compared as text it would sort after it.
            Assert.Equal("9203 320,00", home["idhotel"] + " " + home["vldiaria"]);
        }
    }
}
