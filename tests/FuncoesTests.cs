/*
 * Checks that BuscarTipoPagamento returns nothing before any rows exist, matches a brand
 * case-insensitively, and sends unknown brands to the fornecedordecartaonaolocalizado row.
 */
using Seguranca;
using Xunit;

namespace Tests
{
    public class FuncoesTests
    {
        [Fact]
        public void BuscarTipoPagamento_usa_o_tipo_ou_o_fornecedor_de_cartao_nao_localizado()
        {
            Assert.Empty(funcoes.BuscarTipoPagamento("ELO"));

            Banco.Inserir("integrador", "dsintegrador", "VISA", "onasys", 31, "agrupamento", 2);
            Banco.Inserir("integrador", "dsintegrador", "fornecedordecartaonaolocalizado", "onasys", 99);

            Assert.Equal("31", funcoes.BuscarTipoPagamento("visa")["onasys"]);
            var naoLocalizado = funcoes.BuscarTipoPagamento("ELO");
            Assert.Equal("99", naoLocalizado["onasys"]);
            // The fallback row sets no agrupamento, so that key reads as an empty string.
            Assert.Equal("", naoLocalizado["agrupamento"]);
        }
    }
}
