/*
 * Checks financial queries and the sequence number generators against the database. Query tests
 * insert rows and find them by the returned ids with the helpers from ConsultasCadastrosTests;
 * generator tests open a Banco, pass its trasacao to each generator, call fechaTransacao before
 * the using block ends, and only then read the tables.
 */
using System;
using System.Linq;
using Seguranca;
using Xunit;
using static Tests.ConsultasCadastrosTests;

namespace Tests
{
    public class ConsultasFinanceiroTests
    {
        /// <summary>
        /// Expects exactly one row with exactly one column and returns that value; Single throws on
        /// anything else.
        /// </summary>
        private static object Valor(string sql) => Banco.Consultar(sql).Single().Values.Single();

        [Fact]
        public void getFluxoCaixaConciliacaoDetalhes_traz_as_linhas_da_conciliacao_sem_olhar_datas_nem_status()
        {
            // Both 9301 rows lie outside the date range passed below, yet must come back, while
            // the 9302 row must not, so only the conciliation id filters; debito keeps its
            // saldoParcial of 110.
            int credito = Banco.Inserir("fluxocaixaconciliacaodetalhes", "idFluxoCaixaConciliacao", 9301, "data", "01/08/2026", "descricao", "TED", "creditodebito", 150m, "saldoParcial", 150m);
            int debito = Banco.Inserir("fluxocaixaconciliacaodetalhes", "idFluxoCaixaConciliacao", 9301, "data", "02/08/2026", "descricao", "TARIFA", "creditodebito", -40m, "saldoParcial", 110m);
            Banco.Inserir("fluxocaixaconciliacaodetalhes", "idFluxoCaixaConciliacao", 9302, "data", "01/08/2026", "creditodebito", 5m);

            var linhas = new cFluxoCaixaConciliacaoDetalhes().getFluxoCaixaConciliacaoDetalhes(9301, "2000-01-01", "2000-01-02", 1);

            Assert.Equal(new[] { credito, debito }, Ids(linhas, "idFluxoCaixaConciliacaoDetalhes").OrderBy(id => id));
            Assert.Equal(110m, Linha(linhas, "idFluxoCaixaConciliacaoDetalhes", debito)["saldoParcial"]);
        }

        [Fact]
        public void getLayouts_da_nome_ao_tipo()
        {
            // tipo 1 must read BANCO and 2 CARTÃO; any other value, 3 here, comes back as a C#
            // null rather than text or DBNull.
            int banco = Banco.Inserir("fluxocaixalayout", "nome", "ITAU CNAB", "tipo", 1);
            int cartao = Banco.Inserir("fluxocaixalayout", "nome", "CIELO EDI", "tipo", 2);
            int outro = Banco.Inserir("fluxocaixalayout", "nome", "PLANILHA", "tipo", 3);

            var layouts = new cFluxoCaixaLayout().getLayouts();
            object Tipo(int id) => layouts.Single(l => (int)l["idFluxoCaixaLayout"] == id)["tipo"];

            Assert.Equal("BANCO", Tipo(banco));
            Assert.Equal("CARTÃO", Tipo(cartao));
            Assert.Null(Tipo(outro));
        }

        [Fact]
        public void sugestLayout_acha_pelo_nome_ou_pelo_id()
        {
            int id = Banco.Inserir("fluxocaixalayout", "nome", "SICREDI OFX", "tipo", 1);

            // The label is the name, a space, a dash, two spaces, then ID: and the id; CREDI O
            // matches inside the name, and the id's own text must match through idexterno.
            Assert.Equal($"SICREDI OFX -  ID:{id}", Linhas(new cFluxoCaixaLayout().sugestLayout("CREDI O")).Single()["label"]);
            Assert.Contains(id, Ids(new cFluxoCaixaLayout().sugestLayout(id.ToString()), "idexterno"));
        }

        [Fact]
        public void buscarLogInclusao_da_as_horas_ate_a_ultima_inclusao_do_titulo()
        {
            // Title 9401 has inclusions 30 hours ago and 5 hours ahead and an alteration 9 hours
            // ahead, and 9402 has one 7 hours ahead; a totalHoras of 5 shows the latest INCLUSAO
            // of the title is taken, other operations and titles ignored, counted in hours from
            // now.
            Banco.Executar("INSERT INTO Creditos_Log (idTitulo, Operacao, dtHora) VALUES (9401, 'INCLUSAO', DATEADD(hour, -30, GETDATE())), " +
                "(9401, 'INCLUSAO', DATEADD(hour, 5, GETDATE())), (9401, 'ALTERACAO', DATEADD(hour, 9, GETDATE())), (9402, 'INCLUSAO', DATEADD(hour, 7, GETDATE()))");

            Assert.Equal(5, Convert.ToInt32(new cCreditos_Log().buscarLogInclusao(9401).Single()["totalHoras"]));
            // A title with no log rows yields no row rather than a zero.
            Assert.Empty(new cCreditos_Log().buscarLogInclusao(9403));
        }

        [Fact]
        public void SequenciaControle_os_geradores_dao_numeros_seguidos_de_uma_serie_e_gravam_sua_marca()
        {
            int[] numeros;
            using (var banco = new Banco("sequenciacontrole"))
            {
                var t = banco.trasacao;
                // All seven generators number from SequenciaControle, so in one transaction they
                // must give consecutive numbers, e.g. 500 to 506, each writing its own
                // dsprocedimento mark; the commission generator returns a string, hence int.Parse.
                numeros = new[] { cSequenciaControle.gerarSeqVenda(t, 1), cSequenciaControle.gerarSeqInclusaoTitulo(t, 1),
                    cSequenciaControle.gerarSeqInclusaoTitulo(t, 1, "Conferencia"), cSequenciaControle.gerarSeqAtendimento(t, 1),
                    cSequenciaControle.gerarSeqFaturaConferencia(t, 1), cSequenciaControle.geraSeqBoleto(t, 1),
                    int.Parse(cSequenciaControle.gerarSeqInclusaoFaturaComissao(t, 1)) };
                banco.fechaTransacao();
            }

            Assert.Equal(Enumerable.Range(numeros[0], 7), numeros);
            var marcas = Banco.Consultar("SELECT dsprocedimento FROM SequenciaControle WHERE idSequenciaControle >= " + numeros[0] + " ORDER BY idSequenciaControle");
            // The Conferencia mark shows that the optional third argument of
            // gerarSeqInclusaoTitulo replaces its default mark.
            Assert.Equal(new[] { "Venda", "Inclusão titulo", "Conferencia", "Atendimento", "Fatura Conferencia", "Boleto", "Fatura comissao" },
                marcas.Select(m => (string)m["dsprocedimento"]));
        }

        [Fact]
        public void gerarSeqNotaFiscal_numera_na_tabela_propria_com_o_cliente()
        {
            int primeira, segunda;
            using (var banco = new Banco("sequenciacontrole_nf"))
            {
                // SequenciaControle_NF numbers on its own, and dsprocedimento stores the customer
                // text passed in, CLIENTE B for the second number.
                primeira = cSequenciaControle_NF.gerarSeqNotaFiscal(banco.trasacao, 1, "CLIENTE A");
                segunda = cSequenciaControle_NF.gerarSeqNotaFiscal(banco.trasacao, 1, "CLIENTE B");
                banco.fechaTransacao();
            }

            Assert.True(segunda > primeira);
            Assert.Equal("CLIENTE B", Valor("SELECT dsprocedimento FROM SequenciaControle_NF WHERE idSequenciaControle_NF = " + segunda));
        }

        [Fact]
        public void GeraSequenciaEscala_da_numeros_crescentes_com_o_usuario()
        {
            int primeira, segunda;
            using (var banco = new Banco("sequenciaescala"))
            {
                // Each call gives a larger idEscala and stores user 7 in idUsuario.
                primeira = new cSequenciaEscala().GeraSequenciaEscala(banco.trasacao, 7);
                segunda = new cSequenciaEscala().GeraSequenciaEscala(banco.trasacao, 7);
                banco.fechaTransacao();
            }

            Assert.True(segunda > primeira);
            Assert.Equal(7, Valor("SELECT idUsuario FROM SequenciaEscala WHERE idEscala = " + segunda));
        }
    }
}
