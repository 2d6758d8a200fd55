/*
 * Tests the cash-flow and reconciliation class. Seeded imports, ledger entries, titles, payments
 * and grouped invoices are read back through its queries, and amounts are compared as text with
 * comma decimals. Each test calls fechaTransacao on its instance after the reads.
 */
using System;
using System.Linq;
using Seguranca;
using Xunit;
using static Tests.ConsultasCadastrosTests;

namespace Tests
{
    public class FluxoCaixaConciliacaoTests
    {
        /// <summary>
        /// Clears one of two imports, then splits one account's entries for a month into reconciled
        /// and open.
        /// </summary>
        [Fact]
        public void Conciliacao_some_a_importacao_limpa_e_separa_os_lancamentos_conciliados()
        {
            int limpa = Banco.Inserir("fluxocaixaconciliacao", "banco", "BANCO LIMPO", "excluido", 0, "saldoInicial", 10m);
            int fica = Banco.Inserir("fluxocaixaconciliacao", "banco", "BANCO FICA", "excluido", 0, "saldoInicial", 20m);
            int conta = Banco.Inserir("contascontabeis", "nmcontacontabil", "BANCO CONCILIADO");
            // Only this entry carries idFluxoCaixaConciliacaoDetalhes, and only it is flagged as
            // reconciled below.
            int conciliado = Banco.Inserir("lancamentos", "idreduzido", conta, "dsoperacao", "C", "vlvalor", 100m, "dtmovimento", "2032-01-10", "idFluxoCaixaConciliacaoDetalhes", 5);
            int aberto = Banco.Inserir("lancamentos", "idreduzido", conta, "dsoperacao", "D", "vlvalor", 40m, "dtmovimento", "2032-01-11");
            // An entry in the following month, outside every queried range.
            Banco.Inserir("lancamentos", "idreduzido", conta, "dsoperacao", "D", "vlvalor", 1m, "dtmovimento", "2032-02-11");

            var fluxo = new cFluxoCaixaConciliacao();
            fluxo.limparImportacoes(limpa + "'");
            var importacoes = Ids(fluxo.getFluxoCaixaConciliacao(), "idFluxoCaixaConciliacao");
            Assert.Contains(fica, importacoes);
            Assert.DoesNotContain(limpa, importacoes);

            var todos = Linhas(fluxo.getLancamentos(conta, "2032-01-01", "2032-01-31", -1));
            // Filter −1 returns both entries. Credits are signed positive and debits negative, and
            // the reconciled flag is 1 or 0.
            Assert.Equal(new[] { $"{conciliado} 100,00 1", $"{aberto} -40,00 0" }, todos.Select(l => $"{l["idlancamento"]} {l["vlvalorCreditoDebito"]} {l["conciliado"]}"));
            // Filter 1 keeps the reconciled entries and 0 the open ones.
            Assert.Equal(new[] { conciliado }, Ids(fluxo.getLancamentos(conta, "2032-01-01", "2032-01-31", 1), "idlancamento"));
            Assert.Equal(new[] { aberto }, Ids(fluxo.getLancamentos(conta, "2032-01-01", "2032-01-31", 0), "idlancamento"));
            fluxo.fechaTransacao();
        }

        /// <summary>
        /// Invoice 12501 has two titles of 100 and 50, and there is a loose payable of 30. 60 of
        /// the first title is paid under grouped invoice 12502, and 10 of the payable is paid on
        /// its own.
        /// </summary>
        [Fact]
        public void Titulos_das_faturas_e_das_faturas_agrupadas_com_suas_baixas_e_o_fluxo_de_caixa_em_aberto()
        {
            int cliente = Banco.Inserir("pessoas", "dsrazao", "CLIENTE FLUXO");
            int moeda = Banco.Inserir("moedas", "dsNome", "REAL FLUXO", "dssigla", "RF");
            int tipo = Banco.Inserir("tipotitulo", "dstipotitulo", "FATURA FLUXO");
            int pacote = Banco.Inserir("pacotes", "DsNome", "GRUPO FLUXO");
            Banco.Inserir("vendames", "idVenda", 12501, "IdPacote", pacote, "nSituacao", 1);
            int fatura1 = Banco.Inserir("contas", "nrfatura", 12501, "idtitulo", 501, "idvenda", 12501, "tpconta", 1, "vltitulo", 100m, "vltitulomo", 100m, "idcreddev", cliente,
                "idmoeda", moeda, "idtptitulo", tipo, "naberfech", 0, "dtemissao", "2032-01-05");
            Banco.Inserir("contas", "nrfatura", 12501, "idtitulo", 502, "idvenda", 12501, "tpconta", 1, "vltitulo", 50m, "vltitulomo", 50m, "idcreddev", cliente, "idmoeda", moeda, "idtptitulo", tipo,
                "naberfech", 0, "dtemissao", "2032-01-06");
            int avulsa = Banco.Inserir("contas", "idtitulo", 503, "idparcela", 1, "tpconta", 2, "vltitulo", 30m, "vltitulomo", 30m, "idcreddev", cliente, "idmoeda", moeda,
                "idtptitulo", tipo, "naberfech", 0, "dtemissao", "2032-01-07");
            Banco.Inserir("pagamentos", "idconta", fatura1, "nvalor", 60m, "nvalormo", 60m, "ddata", "2032-01-20", "Idfatagrupada", 12502, "dsbaixapartot", "P");
            Banco.Inserir("pagamentos", "idconta", avulsa, "nvalor", 10m, "nvalormo", 10m, "ddata", "2032-01-21", "dsbaixapartot", "P");
            int caixa = Banco.Inserir("contascontabeis", "nmcontacontabil", "CAIXA AGRUPADA");
            // Only CONTA1 is filled; the empty CONTA2 yields no row in
            // getContasContabeisFatAgrupada.
            Banco.Inserir("fatagrupadacontas", "IDFATAGRUPADA", 12502, "CONTA1", caixa.ToString(), "PAGOVALCONTA1", "60", "CONTA2", "");

            var fluxo = new cFluxoCaixaConciliacao();
            // The result's order isn't part of the check, so the ids are sorted before comparing.
            Assert.Equal(new[] { 501, 502 }, Ids(fluxo.getTitulosPorFatura("12501, 0;"), "idtitulo").OrderBy(i => i));
            Assert.Equal(12501, Linhas(fluxo.getSituacaoVendaPorTituloENrFatura(501, 12501)).Single()["idVenda"]);
            var agrupada = Linhas(fluxo.getFatAgrupada("2032-01-01", "2032-01-31", cliente.ToString(), "12502")).Single();
            // The payment of 60 on 100 is reported as received and partial, with the package name
            // of the title's sale.
            Assert.Equal(new object[] { 501, 100m, 60m, "RECEBIDO", "PARCIAL", "GRUPO FLUXO" },
                new[] { "idtitulo", "vltitulo", "valorPago", "status", "statusTipoBaixa", "Pacote" }.Select(c => agrupada[c]));
            Assert.Equal("RF", Linhas(fluxo.getPagamentosFatAgrupada(12502, 0, "2032-01-01", "2032-01-31")).Single()["dssigla"]);
            Assert.Equal(new[] { "CONTA1 CAIXA AGRUPADA 60" }, Linhas(fluxo.getContasContabeisFatAgrupada(12502)).Select(l => $"{l["titulo"]} {l["nmcontacontabil"]} {l["PAGOVALCONTA"]}"));
            // Baixas per title: 60 on title 501 and 10 on title 503.
            Assert.Equal(new object[] { 60m, 10m }, Linhas(fluxo.getTitulosBaixados("501,503")).OrderBy(l => (int)l["idtitulo"]).Select(l => l["nvalor"]));

            var emAberto = Linhas(fluxo.getFluxoCaixaContas("2032-01-01", "2032-01-31", tipo.ToString(), "0", moeda.ToString(), 0));
            // Titles are grouped by invoice: 100 + 50 = 150 less 60 paid leaves 90 to receive. The
            // loose payable is negated to −30, with −20 left after its payment of 10.
            Assert.Equal(new[] { "12501 0 150,00 90,00 A RECEBER", "0 503 -30,00 -20,00 A PAGAR" },
                emAberto.Select(l => $"{l["nrfatura"]} {l["idtitulo"]} {l["vltitulo"]} {l["vlSaldo"]} {l["status"]}"));
            fluxo.fechaTransacao();
        }

        /// <summary>
        /// Two payments on one title must not double its value: 300 stays 300 and 150 + 150 clear
        /// it to 0. A title with no payment keeps its full −60.
        /// </summary>
        [Fact]
        public void getFluxoCaixaContas_conta_o_titulo_uma_vez_por_mais_baixas_que_tenha_e_o_sem_baixa_fica_em_aberto()
        {
            int cliente = Banco.Inserir("pessoas", "dsrazao", "CLIENTE FLUXO 12511");
            int moeda = Banco.Inserir("moedas", "dsNome", "MOEDA FLUXO 12511", "dssigla", "MF");
            int tipo = Banco.Inserir("tipotitulo", "dstipotitulo", "FATURA FLUXO 12511");
            // Merges the given columns with shared defaults for client, currency, type, open flag
            // and emission day.
            object[] Titulo(params object[] c) => Banco.ComPadroes(c, "idcreddev", cliente, "idmoeda", moeda, "idtptitulo", tipo, "naberfech", 0, "dtemissao", "2032-02-05");
            int fatura = Banco.Inserir("contas", Titulo("nrfatura", 12511, "idtitulo", 511, "tpconta", 1, "vltitulo", 300m, "vltitulomo", 300m));
            Banco.Inserir("contas", Titulo("idtitulo", 512, "tpconta", 2, "vltitulo", 60m, "vltitulomo", 60m));
            // Both payments are inserted without a day and still count against the balance.
            Banco.Executar($"INSERT INTO pagamentos (idconta, nvalor, nvalormo) VALUES ({fatura}, 150, 150), ({fatura}, 150, 150)");

            var fluxo = new cFluxoCaixaConciliacao();
            Assert.Equal(new[] { "12511 300,00 0,00", "0 -60,00 -60,00" }, Linhas(fluxo.getFluxoCaixaContas("2032-02-01", "2032-02-28", tipo.ToString(), "0", moeda.ToString(), 0))
                .Select(l => $"{l["nrfatura"]} {l["vltitulo"]} {l["vlSaldo"]}"));
            fluxo.fechaTransacao();
        }
    }
}
