/*
 * Exercises the VendaPax endpoints through the HTTP API against seeded rows. Rows are inserted
 * with Banco.Inserir, a request goes out with Api.Enviar, and the JSON reply read by Api.Json is
 * compared by passenger name.
 */
using System.Linq;
using System.Net.Http;
using Xunit;

namespace Tests
{
    public class VendaPaxControllerTests
    {
        [Fact]
        public void NomePaxPrincipal_traz_o_pax_principal_das_vendas_com_servico_no_periodo()
        {
            // Sale 8101 has a principal and a non-principal passenger and a service date inside
            // June, so only the principal name is expected back.
            Banco.Inserir("paxreceptivo", "idVenda", 8101, "nmPax", "ANA LIMA", "flPrincipal", "SIM");
            Banco.Inserir("paxreceptivo", "idVenda", 8101, "nmPax", "PEDRO LIMA", "flPrincipal", "NAO");
            Banco.Inserir("vendaitens", "IDVENDA", 8101, "IDSEQITENS", 1, "DATAAPRESENTACAO", "2026-06-10");
            // Sale 8102 also has a principal passenger, but its service date of 10/07 falls
            // outside the requested June period, so it must not appear.
            Banco.Inserir("paxreceptivo", "idVenda", 8102, "nmPax", "FORA DO PERIODO", "flPrincipal", "SIM");
            Banco.Inserir("vendaitens", "IDVENDA", 8102, "IDSEQITENS", 1, "DATAAPRESENTACAO", "2026-07-10");

            var pax = Api.Json(Api.Enviar(HttpMethod.Post, "VendaPax/NomePaxPrincipal/", new { periodoInicial = "2026-06-01", periodoFinal = "2026-06-30" }));

            Assert.Equal(new[] { "ANA LIMA" }, pax.Select(p => (string)p["nmPax"]).ToArray());
        }

        [Fact]
        public void apiViajantes_filtra_pela_data_escolhida_e_qualPeriodo_vazio_usa_a_emissao()
        {
            Banco.Inserir("vendames", "idVenda", 8201, "dDataEmissao", "2026-06-05");
            Banco.Inserir("vendaitens", "IDVENDA", 8201, "IDSEQITENS", 1, "DDATAIN", "2026-09-01");
            Banco.Inserir("vendapax", "idVenda", 8201, "idSeqItens", 1, "idSeqPax", 1, "dsNome", "CARLA");

            // The sale was emitted on 05/06 but its item enters on 01/09. An empty qualPeriodo
            // matches on emission and finds it. The choice "1" leaves it out of June. The call
            // with a query string and no body behaves like the empty choice.
            var porEmissao = Api.Json(Api.Enviar(new HttpMethod("GET"), "VendaPax/apiViajantes", new { periodoInicial = "2026-06-01", periodoFinal = "2026-06-30", qualPeriodo = "" }));
            var porEntrada = Api.Json(Api.Enviar(new HttpMethod("GET"), "VendaPax/apiViajantes", new { periodoInicial = "2026-06-01", periodoFinal = "2026-06-30", qualPeriodo = "1" }));
            var semCorpo = Api.Json(Api.Enviar(HttpMethod.Get, "VendaPax/apiViajantes?periodoInicial=2026-06-01&periodoFinal=2026-06-30"));

            Assert.Equal("CARLA", (string)porEmissao.Single()["dsNome"]);
            Assert.Equal("CARLA", (string)semCorpo.Single()["dsNome"]);
            Assert.Empty(porEntrada);
        }
    }
}
