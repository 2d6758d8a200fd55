/*
 * Exercises the voucher-validation endpoint over HTTP against seeded rows. Voucher writes a
 * principal passenger and a sale item, then builds the dotted code the endpoint parses, and
 * Validar posts that code. One test checks that a voucher is accepted once and refused afterwards.
 * The other maps an unknown sale, a wrong key and a malformed code to 404, 406 and 500.
 */
using System.Net;
using System.Net.Http;
using Xunit;

namespace Tests
{
    public class VendaItensReceptivoControllerTests
    {
        /// <summary>
        /// The code is idVenda.item.3.1.guid, where 3 and 1 repeat the IDSEQITENS and IDESCALA
        /// inserted and item is the id Banco.Inserir returns, e.g. 9101.&lt;item id&gt;.3.1.7f3a;
        /// voucherValidado starts at 0 so the first call can consume it.
        /// </summary>
        private static string Voucher(int idVenda, string guid)
        {
            Banco.Inserir("paxreceptivo", "idVenda", idVenda, "nmPax", "LUIZA", "flPrincipal", "SIM");
            int item = Banco.Inserir("vendaitens", "IDVENDA", idVenda, "IDSEQITENS", 3, "IDESCALA", 1, "guid", guid, "voucherValidado", 0);
            return idVenda + "." + item + ".3.1." + guid;
        }

        private static HttpResponseMessage Validar(string codigo)
        {
            return Api.Enviar(HttpMethod.Post, "VendaItensReceptivo/ValidarVoucher/", new { qrCode = codigo });
        }

        [Fact]
        public void ValidarVoucher_consome_o_voucher_uma_vez()
        {
            string codigo = Voucher(9101, "7f3a");

            // Both calls run before any assertion, so the second one sees the row as the first
            // left it.
            var primeira = Validar(codigo);
            var segunda = Validar(codigo);

            Assert.Equal(HttpStatusCode.OK, primeira.StatusCode);
            var dados = Api.Json(primeira)[0];
            Assert.Equal("LUIZA", (string)dados["pax"]);
            // The response echoes the flag as read, "0", while the stored row afterwards holds 1,
            // which is why the second call gets 406.
            Assert.Equal("0", (string)dados["voucherValidado"]);
            Assert.Equal(1, Banco.Consultar("SELECT voucherValidado FROM vendaitens WHERE IDVENDA = 9101")[0]["voucherValidado"]);
            Assert.Equal(HttpStatusCode.NotAcceptable, segunda.StatusCode);
        }

        [Fact]
        public void ValidarVoucher_responde_404_406_e_500_para_voucher_desconhecido_chave_errada_e_codigo_malformado()
        {
            string codigo = Voucher(9102, "c0de");

            // Sale 9999 has no rows (404, with the message checked below); swapping only the guid
            // keeps the ids, so the row is found but the key mismatches (406); "9102.1" has just
            // two parts (500).
            Assert.Equal(HttpStatusCode.NotFound, Validar("9999.1.3.1.x").StatusCode);
            Assert.Equal(HttpStatusCode.NotAcceptable, Validar(codigo.Replace("c0de", "errada")).StatusCode);
            Assert.Equal(HttpStatusCode.InternalServerError, Validar("9102.1").StatusCode);
            Assert.Contains("Voucher Não foi localizado", Validar("9999.1.3.1.x").Content.ReadAsStringAsync().Result);
        }
    }
}
