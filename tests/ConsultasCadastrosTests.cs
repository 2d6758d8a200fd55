/*
 * Runs the lookup and registry query classes against a live database through Banco. Most tests
 * insert their own rows and pick them out of the result by the identity Banco.Inserir returned, so
 * other rows already in the tables do not affect the checks; a few key on fixed foreign ids such
 * as reservation 8601 instead. Linhas, Ids and Linha turn a DataTable into an array of rows, into
 * the int values of one column, or into the one row with a given id, and the other test classes
 * reuse them through using static.
 */
using System;
using System.Data;
using System.Linq;
using Seguranca;
using Xunit;

namespace Tests
{
    public class ConsultasCadastrosTests
    {
        internal static DataRow[] Linhas(DataTable dt) => dt.Rows.Cast<DataRow>().ToArray();

        /// <summary>
        /// The (int) cast unboxes, so the column must hold non-null int values; DBNull or a long in
        /// the column throws InvalidCastException.
        /// </summary>
        internal static int[] Ids(DataTable dt, string coluna) => Linhas(dt).Select(r => (int)r[coluna]).ToArray();

        /// <summary>
        /// Single throws if no row or more than one row has the id, so an assertion made through
        /// Linha also fails when the query drops or repeats the row.
        /// </summary>
        internal static DataRow Linha(DataTable dt, string coluna, int id) => Linhas(dt).Single(r => (int)r[coluna] == id);

        /// <summary>Inserts a row into a table that has only its identity key.</summary>
        internal static int NovaLinha(string tabela) =>
            (int)Banco.Consultar("INSERT INTO " + tabela + " DEFAULT VALUES; SELECT CAST(SCOPE_IDENTITY() AS int) AS id").Single()["id"];

        [Fact]
        public void listaRegimes_traz_o_regime()
        {
            int id = Banco.Inserir("hof_regimes", "dsregime", "MEIA PENSAO");

            Assert.Equal("MEIA PENSAO", Linha(new cRegimes().listaRegimes(), "idregime", id)["dsregime"]);
        }

        [Fact]
        public void listaCadastroRegimeHotel_traz_o_regime()
        {
            int id = Banco.Inserir("regimehotel", "dsNome", "ALL INCLUSIVE");

            Assert.Equal("ALL INCLUSIVE", Linha(new cRegimeHotel().listaCadastroRegimeHotel(), "IdRegimeHotel", id)["dsNome"]);
        }

        [Fact]
        public void listaComodidadeHotel_lista_todas_e_marca_so_a_do_hotel()
        {
            // Two amenities exist, and the hotel's aba_comodidade holds only the PISCINA id. The
            // list without a hotel must still include SAUNA, while the per-hotel overload returns
            // both amenities with temDisponivel 1 for PISCINA and 0 for SAUNA; Convert.ToInt32
            // accepts the flag whatever numeric type the query gives it.
            int piscina = Banco.Inserir("hof_comodidadehotel", "dshotelcomo", "PISCINA");
            int sauna = Banco.Inserir("hof_comodidadehotel", "dshotelcomo", "SAUNA");
            int hotel = Banco.Inserir("hof_hotel", "aba_comodidade", piscina);

            Assert.Equal("SAUNA", Linha(new cComodidadeHotel().listaComodidadeHotel(), "idhotelcomo", sauna)["dshotelcomo"]);
            var doHotel = new cComodidadeHotel().listaComodidadeHotel(hotel);
            Assert.Equal(1, Convert.ToInt32(Linha(doHotel, "idhotelcomo", piscina)["temDisponivel"]));
            Assert.Equal(0, Convert.ToInt32(Linha(doHotel, "idhotelcomo", sauna)["temDisponivel"]));
        }

        [Fact]
        public void RegioesBrasil_lista_e_busca_pelo_id()
        {
            // NovaLinha is enough because only the identity matters: the full list must contain
            // the id, and getRegiaoPorId must return that one row and no other.
            int id = NovaLinha("RegioesBrasil");

            Assert.Contains(id, Ids(new cRegioesBrasil().carregaRegiaoBrasil(), "IdRegiaoBrasil"));
            Assert.Equal(new[] { id }, Ids(new cRegioesBrasil().getRegiaoPorId(id), "IdRegiaoBrasil"));
        }

        [Fact]
        public void RegioesEstado_as_duas_listas_trazem_a_regiao()
        {
            int id = Banco.Inserir("regioesestado", "dsnome", "LITORAL NORTE");

            Assert.Equal("LITORAL NORTE", Linha(new cRegioesEstados().listaRegioesEstado(), "idregiaoestado", id)["dsnome"]);
            Assert.Equal("LITORAL NORTE", Linha(new cRegioesEstados().carregaRegiaoEstado(), "idregiaoestado", id)["dsnome"]);
        }

        [Fact]
        public void dtPessoasReservaHotel_lista_os_hospedes_da_reserva_do_ultimo_ao_primeiro()
        {
            // Two guests belong to reservation 8601 and one to 8602; only the first two may come
            // back, LUIS, inserted last, before ANA.
            Banco.Inserir("reservaspessoas", "idreservahotel", 8601, "dsnomepessoa", "ANA", "dssobrenome", "LIMA", "dstipo", "ADT", "nridade", 30);
            Banco.Inserir("reservaspessoas", "idreservahotel", 8601, "dsnomepessoa", "LUIS", "dssobrenome", "LIMA", "dstipo", "CHD", "nridade", 8);
            Banco.Inserir("reservaspessoas", "idreservahotel", 8602, "dsnomepessoa", "RUI", "dssobrenome", "REIS", "dstipo", "ADT", "nridade", 40);

            // The expected text shows that nome joins first name and surname and tipo wraps the
            // type in parentheses, e.g. LUIS, LIMA and CHD give LUIS LIMA and (CHD).
            var hospedes = Linhas(new cReservasPessoas().dtPessoasReservaHotel(8601)).Select(r => $"{r["nome"]} {r["tipo"]} {r["nridade"]}");

            Assert.Equal(new[] { "LUIS LIMA (CHD) 8", "ANA LIMA (ADT) 30" }, hospedes);
        }

        [Fact]
        public void OticasIrregulares_busca_uma_lista_por_nome_e_lista_as_do_oficio()
        {
            // ZETA is inserted before ALFA, yet ListaOticas must return ALFA first, which the
            // filtered id sequence checks.
            int zeta = Banco.Inserir("oticasirregulares", "nmfantasia", "OTICA ZETA", "dsendereco", "RUA B", "dsTelefones", "1111");
            int alfa = Banco.Inserir("oticasirregulares", "nmfantasia", "OTICA ALFA", "dsendereco", "RUA A", "dsTelefones", "2222");
            // Only ZETA is linked to oficio 8701, so ListaOticasOficio must return it alone,
            // carrying the id of the oficiootica link row.
            int vinculo = Banco.Inserir("oficiootica", "idoficio", 8701, "idoticasirregulares", zeta);
            var oticas = new cOticasIrregulares();

            Assert.Equal("RUA B", Linhas(oticas.buscaOticairregular(zeta)).Single()["dsendereco"]);
            Assert.Equal(new[] { alfa, zeta }, Ids(oticas.ListaOticas(), "idoticasirregulares").Where(id => id == alfa || id == zeta));
            var doOficio = Linhas(oticas.ListaOticasOficio(8701)).Single();
            Assert.Equal(zeta, doOficio["idoticasirregulares"]);
            Assert.Equal(vinculo, doOficio["idoficiootica"]);
        }

        [Fact]
        public void GruposDeGrupoServico_sugere_com_aspas_seleciona_e_reordena()
        {
            // Both the name and the search term S D'AG hold a single quote, and the term matches
            // only in the middle of the name, so sugestGrupos must find the row by that substring
            // with the quote kept.
            int id = Banco.Inserir("gruposdegruposervico", "nomeGrupo", "PASSEIOS D'AGUA", "qtdeLinhas", 2);
            var grupos = new cGruposDeGrupoServico();

            Assert.Equal(new[] { id }, Ids(grupos.sugestGrupos("S D'AG"), "idgrupo"));
            Assert.Equal("PASSEIOS D'AGUA", grupos.SelectGrupos().Single(g => (int)g["idGrupo"] == id)["grupo"]);
            // AtualizarOrdenacao runs the SQL text it is given; here qtdeLinhas goes from 2 to 5,
            // and consultarGrupos must show the new value.
            grupos.AtualizarOrdenacao("UPDATE GruposDeGrupoServico SET qtdeLinhas = 5 WHERE idGrupo = " + id);
            Assert.Equal(5, (int)grupos.consultarGrupos().Single(g => (int)g["idGrupo"] == id)["qtdeLinhas"]);
        }

        [Fact]
        public void listaChamados_da_nome_ao_status_e_mantem_o_chamado_sem_usuario()
        {
            int usuario = Banco.Inserir("usuarios", "nmusuario", "CARLA");
            // Status codes 0, 1 and 2 must read PENDENTE, EM REVISÃO and CONCLUÍDO, and the third
            // ticket, which has no user, must still be listed.
            int pendente = Banco.Inserir("chamadossuporte", "dsAssunto", "ERRO A", "status", 0, "idusuario", usuario);
            int revisao = Banco.Inserir("chamadossuporte", "dsAssunto", "ERRO B", "status", 1, "idusuario", usuario);
            int concluido = Banco.Inserir("chamadossuporte", "dsAssunto", "ERRO C", "status", 2);

            var chamados = new cChamadosSuporte().listaChamados();
            // Status joins nomeStatus and Usuario with a space; a null or DBNull user adds nothing
            // after it, hence the trailing space in the last expectation.
            string Status(int id) => string.Join(" ", new[] { "nomeStatus", "Usuario" }.Select(c => chamados.Single(x => (int)x["idSuporte"] == id)[c]));

            Assert.Equal("PENDENTE CARLA", Status(pendente));
            Assert.Equal("EM REVISÃO CARLA", Status(revisao));
            Assert.Equal("CONCLUÍDO ", Status(concluido));
        }

        [Fact]
        public void getContasVeiculosByIDTitulo_traz_os_gastos_do_titulo_com_o_pagamento()
        {
            int veiculo = Banco.Inserir("pessoas", "dsrazao", "VAN 01");
            // Title 8810 has two costs, one whose idConta 8801 has a payment and one without; the
            // 8811 cost must be left out, and the unpaid one still comes back with idpagamento as
            // DBNull.
            int pago = Banco.Inserir("contasveiculos", "idConta", 8801, "idtitulo", 8810, "idVeiculoPessoa", veiculo, "qtdeLitros", 40, "valor", 250m);
            int aberto = Banco.Inserir("contasveiculos", "idConta", 8802, "idtitulo", 8810, "idVeiculoPessoa", veiculo, "valor", 90m);
            Banco.Inserir("contasveiculos", "idConta", 8803, "idtitulo", 8811, "idVeiculoPessoa", veiculo, "valor", 10m);
            int pagamento = Banco.Inserir("pagamentos", "idconta", 8801, "nvalor", 250m);

            var gastos = Linhas(new cContasVeiculos().getContasVeiculosByIDTitulo("8810")).OrderBy(r => (int)r["idContaVeiculo"]).ToArray();

            Assert.Equal(new[] { pago, aberto }, gastos.Select(r => (int)r["idContaVeiculo"]));
            Assert.Equal("VAN 01", gastos[0]["dsRazao"]);
            Assert.Equal(pagamento, gastos[0]["idpagamento"]);
            Assert.Equal(DBNull.Value, gastos[1]["idpagamento"]);
        }

        [Fact]
        public void RetornoOcorrencia_lista_as_datas_do_banco_e_as_ocorrencias_do_dia_sem_motivo_0_nem_primeira_parcela()
        {
            int pessoa = Banco.Inserir("pessoas", "dsrazao", "JOSE PRADO", "nrcep", 88010000);
            int contrato = Banco.Inserir("contratos", "nrcontrato", "CT-8901", "idpessoa", pessoa);
            int ocorrencia = Banco.Inserir("ocorrencias", "dsdescricao", "LIQUIDACAO");
            int pago = Banco.Inserir("ocorrenciasmotivo", "dsmotivo", "PAGO", "idmotivo", 6);
            int semMotivo = Banco.Inserir("ocorrenciasmotivo", "dsmotivo", "NENHUM", "idmotivo", 0);
            foreach (var (numero, parcela) in new[] { ("NS1", 2), ("NS2", 1), ("NS3", 3) })
            {
                Banco.Inserir("arquivoremessa", "idbanco", 41, "nrnsnumero", numero, "nrparcela", parcela, "dtvencimento", new DateTime(2026, 7, 10));
            }
            void Retorno(int banco, string data, string numero, int motivo) => Banco.Inserir("retornoocorrencia", "idbanco", banco, "dtocorrencia", data,
                "idcontrato", contrato, "nrnsnumero", numero, "ocorrencia", ocorrencia, "idmotivo", motivo);
            // Three returns share one day: NS1 and NS2 with the PAGO motive and NS3 with the
            // motive whose idmotivo is 0. Two more NS1 returns fall later, one of them outside the
            // range queried below, and one return belongs to bank 33.
            Retorno(41, "2026-07-15", "NS1", pago);
            Retorno(41, "2026-07-15", "NS2", pago);
            Retorno(41, "2026-07-15", "NS3", semMotivo);
            Retorno(41, "2026-07-20", "NS1", pago);
            Retorno(41, "2026-08-05", "NS1", pago);
            Retorno(33, "2026-07-16", "NS1", pago);
            var retorno = new cRetornoOcorrencia();

            // ListaDataOcorrencias must list each distinct return day of bank 41 within the range
            // once, newest first, as option tags with a year-month-day value and a day/month/year
            // label, after an empty-valued Selecione option; the out-of-range day and bank 33's
            // day are left out.
            Assert.Equal("<option value=''>Selecione</option><option value='2026-07-20'>20/07/2026</option><option value='2026-07-15'>15/07/2026</option>",
                retorno.ListaDataOcorrencias("41", "2026-07-01", "2026-07-31"));
            // Of the three returns on that day only NS1 survives: NS2 is installment 1 and NS3 has
            // the motive with idmotivo 0.
            var linha = Linhas(retorno.ListaOcorrencias("2026-07-15", 41)).Single();
            // The row also brings the contract number, the person's name and nrcep, the occurrence
            // and motive texts, and the remittance due day formatted day/month/year.
            Assert.Equal("CT-8901 JOSE PRADO LIQUIDACAO PAGO 88010000 10/07/2026 2",
                string.Join(" ", new[] { "nrcontrato", "dsRazao", "dsdescricao", "dsmotivo", "nrcep", "vencimento", "nrparcela" }.Select(c => linha[c])));
        }
    }
}
