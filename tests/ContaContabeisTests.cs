/*
 * Checks the chart of accounts queries of cContaContabeis. The first test builds the accounts
 * analitica and sintetica in a new unit and runs the export and each listing over them; the second
 * gives one account entries before, inside and after a period and reads its statement with the
 * opening and running balances.
 */
using System;
using System.Linq;
using Seguranca;
using Xunit;
using static Tests.ConsultasCadastrosTests;

namespace Tests
{
    public class ContaContabeisTests
    {
        [Fact]
        public void Plano_de_contas_exporta_o_codigo_pontuado_e_lista_por_nivel_grupo_e_recebimento()
        {
            int unidade = Banco.Inserir("unidades", "nmunidade", "FILIAL PLANO");
            int moeda = Banco.Inserir("moedas", "dsNome", "EURO PLANO", "dsSimbolo", "€");
            // The export dots the 11-digit code in groups of 1, 1, 2, 2 and 5, e.g. 91010100001
            // becomes 9.1.01.01.00001, shows dstipo R as T, and lists sintetica before analitica.
            int analitica = Banco.Inserir("contascontabeis", "dscodcontabil", "91010100001", "nmcontacontabil", "CAIXA PLANO", "idnivel", 5, "dstipo", "A",
                "idunidade", unidade, "flexterno", 1, "nrecebenavenda", 1, "idmoeda", moeda);
            int sintetica = Banco.Inserir("contascontabeis", "dscodcontabil", "91010000000", "nmcontacontabil", "DISPONIVEL PLANO", "idnivel", 4, "dstipo", "R", "idunidade", unidade);
            // This user row of the unit is what supplies NomePessoa, which only the analitica line
            // shows in selecionarcontasdogrupo.
            Banco.Inserir("pessoas", "dsrazao", "USUARIO PLANO", "idCategoria", "USU", "IDUNIDADE", unidade);

            var plano = new cContaContabeis();
            var exportadas = Linhas(plano.exportarContasTxt()).Where(l => (int)l["idcontacontabil"] == analitica || (int)l["idcontacontabil"] == sintetica);
            Assert.Equal(new[] { "T 9.1.01.00.00000", "A 9.1.01.01.00001" }, exportadas.Select(l => $"{l["tipoconta"]} {l["dscodcontabil"]}"));
            Assert.Contains(analitica, Ids(new cContaContabeis().listaContasContabeisPorNivel(5), "idcontacontabil"));
            Assert.DoesNotContain(sintetica, Ids(new cContaContabeis().listaContasContabeisPorNivel(5), "idcontacontabil"));
            Assert.Equal(new[] { "CAIXA PLANO USUARIO PLANO", "DISPONIVEL PLANO " },
                Linhas(new cContaContabeis().selecionarcontasdogrupo("9101", unidade)).Select(l => $"{l["nmcontacontabil"]} {l["NomePessoa"]}").OrderBy(s => s));
            // selecionarcontasdogrupo needs a digits-only prefix; the dotted form throws
            // FormatException.
            Assert.Throws<FormatException>(() => new cContaContabeis().selecionarcontasdogrupo("91.01", unidade));
            Assert.Equal("€", Linha(new cContaContabeis().getListaContas(), "idcontacontabil", analitica)["dsSimbolo"]);
            Assert.Contains(analitica, Ids(new cContaContabeis().getBotoesExtratos(), "idcontacontabil"));
            // For dstipo R the grid label follows the language code, so es and pt give different
            // texts.
            Assert.Equal("Gastos/Ingresos", Linha(new cContaContabeis().getContasContabeisGrid("es"), "idcontacontabil", sintetica)["dstipo"]);
            Assert.Equal("Despesa/Receitas", Linha(new cContaContabeis().getContasContabeisGrid("pt"), "idcontacontabil", sintetica)["dstipo"]);
            Assert.Equal("91010100001", Linhas(new cContaContabeis().selecionaContas(analitica)).Single()["dscodcontabil"]);
        }

        [Fact]
        public void getExtratos_traz_o_saldo_anterior_e_cada_lancamento_com_o_saldo_corrido()
        {
            int conta = Banco.Inserir("contascontabeis", "dscodcontabil", "92010100001", "nmcontacontabil", "BANCO RAZAO", "idnivel", 5);
            int contrapartida = Banco.Inserir("contascontabeis", "dscodcontabil", "92020100001", "nmcontacontabil", "CLIENTES RAZAO", "idnivel", 5);
            // The account has a 100 debit before the period, a 30 credit and a 50 debit inside it,
            // and a 7 debit after it; the statement opens with SALDO ANTERIOR 100,00 and runs 100
            // − 30 = 70, then 70 + 50 = 120, leaving the later entry out.
            Banco.Inserir("lancamentos", "idreduzido", conta, "dsoperacao", "D", "vlvalor", 100m, "dtmovimento", "2032-02-20");
            int credito = Banco.Inserir("lancamentos", "idreduzido", conta, "idreduzidocpartida", contrapartida, "dsoperacao", "C", "vlvalor", 30m, "dtmovimento", "2032-03-02",
                "dscomplemento", "PAGO");
            int debito = Banco.Inserir("lancamentos", "idreduzido", conta, "dsoperacao", "D", "vlvalor", 50m, "vlvalormo", 10m, "dtmovimento", "2032-03-05", "dscomplemento", "RECEBIDO");
            Banco.Inserir("lancamentos", "idreduzido", conta, "dsoperacao", "D", "vlvalor", 7m, "dtmovimento", "2032-04-01");

            var razao = Linhas(new cContaContabeis().getExtratos("2032-03-01", "2032-03-31", conta, 1, 0, 0, 1, 0, 0));
            Assert.Equal(new[] { "SALDO ANTERIOR 100,00 0,00 100,00", "PAGO 0,00 30,00 70,00", "RECEBIDO 50,00 0,00 120,00" },
                razao.Select(l => $"{l["dscomplemento"]} {l["vlDebito"]} {l["vlCredito"]} {l["vlSaldo"]}"));
            // The opening line has no idlancamento, and the credit row names its counter account.
            Assert.Equal(new object[] { DBNull.Value, credito, debito }, razao.Select(l => l["idlancamento"]));
            Assert.Equal("CLIENTES RAZAO", razao[1]["nmcontacpartida"]);
            // With 2 as the fourth argument the final balance is 10, the vlvalormo of the one
            // debit that was given it, since no other entry has one.
            Assert.Equal(10m, Linhas(new cContaContabeis().getExtratos("2032-03-01", "2032-03-31", conta, 2, 0, 0, 1, 0, 0)).Last()["vlSaldo"]);
        }
    }
}
