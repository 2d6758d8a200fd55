/*
 * Checks that ImportacaoReceptivo.IsValidEmail accepts only a bare address; a missing at sign, an
 * empty string or a display-name form all give false.
 */
using API.Model;
using Xunit;

namespace Tests
{
    public class ImportacaoReceptivoTests
    {
        [Theory]
        [InlineData("cliente@agencia.com.br", true)]
        [InlineData("cliente.agencia.com.br", false)]
        [InlineData("", false)]
        [InlineData("Nome <cliente@agencia.com.br>", false)]
        public void IsValidEmail_aceita_so_o_endereco_puro(string email, bool esperado)
        {
            Assert.Equal(esperado, ImportacaoReceptivo.IsValidEmail(email));
        }
    }
}
