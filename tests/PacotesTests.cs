/*
 * Exercises the package queries of cPacotes, cPacotesItens and cCrmPacotes against rows seeded
 * with Banco.Inserir, reading results through the Linhas and Ids helpers of
 * ConsultasCadastrosTests. The first case posts entries on a package and checks that the closing
 * grids group them by account. The second checks the active listing, the lookup of an item by
 * localizador with its commission, and the item queries. The third checks a CRM quotation joined
 * to its package, room data and status.
 */
using System;
using System.Linq;
using Seguranca;
using Xunit;
using static Tests.ConsultasCadastrosTests;

namespace Tests
{
    public class PacotesTests
    {
        [Fact]
        public void Fechamento_do_grupo_soma_os_lancamentos_do_pacote_por_conta()
        {
            int pacote = Banco.Inserir("pacotes", "DsNome", "GRUPO FECHAMENTO", "nativo", 1, "nNacInt", 0);
            int receita = Banco.Inserir("contascontabeis", "dscodcontabil", "31010100001", "nmcontacontabil", "RECEITA GRUPO", "dstipo", "R");
            int banco = Banco.Inserir("contascontabeis", "dscodcontabil", "11010100007", "nmcontacontabil", "BANCO GRUPO", "dstipo", "A");
            Banco.Inserir("lancamentos", "idpacote", pacote, "idreduzido", receita, "dsoperacao", "C", "vlvalor", 500m, "idvenda", 12601);
            Banco.Inserir("lancamentos", "idpacote", pacote, "idreduzido", receita, "dsoperacao", "D", "vlvalor", 120m);
            Banco.Inserir("lancamentos", "idpacote", pacote, "idreduzido", banco, "dsoperacao", "D", "vlvalor", 380m);
            Banco.Inserir("lancamentos", "idpacote", pacote + 1, "idreduzido", banco, "dsoperacao", "D", "vlvalor", 9m);

            var pacotes = new cPacotes();
            // gridFecha lists the package's own entries one per row: the three above, not the one
            // posted on pacote + 1.
            Assert.Equal(3, pacotes.gridFecha(pacote).Rows.Count);
            // Mode 0 groups by account with saldo as debit minus credit: RECEITA has 120 debit and
            // 500 credit, so 120 - 500 = -380, and BANCO has 380 debit only.
            var todas = Linhas(new cPacotes().gridFechamento(pacote, 0));
            Assert.Equal(new[] { "BANCO GRUPO 380,00 0,00 380,00", "RECEITA GRUPO 120,00 500,00 -380,00" },
                todas.Select(l => $"{l["nmcontacontabil"]} {l["vlDebito"]} {l["vlCredito"]} {l["vlSaldo"]}"));
            // Mode 1 returns only the receita account.
            Assert.Equal(new[] { receita }, Ids(new cPacotes().gridFechamento(pacote, 1), "idreduzido"));
        }

        [Fact]
        public void Pacote_ativo_seus_dados_e_o_item_pelo_localizador_com_a_comissao()
        {
            int pacote = Banco.Inserir("pacotes", "DsNome", "EXCURSAO ATIVA", "nativo", 1, "nNacInt", 1, "descricaoCompleta", "ROTEIRO");
            // Inactive (nativo 0), so listaPacotesAtivos must leave it out even though its name
            // also matches.
            Banco.Inserir("pacotes", "DsNome", "EXCURSAO PARADA", "nativo", 0);
            int fornecedor = Banco.Inserir("pessoas", "dsrazao", "HOTEL PACOTE", "idCategoria", "HOT", "nmfantasia", "HP");
            int servico = Banco.Inserir("servicos", "dsNome", "HOSPEDAGEM PACOTE", "dsCateg", "H");
            int cidade = Banco.Inserir("cepcidades", "dscidade", "GRAMADO");
            int promotor = Banco.Inserir("pessoas", "dsrazao", "PROMOTOR PACOTE");
            Banco.Inserir("perpromotor", "idpromotor", promotor, "percomissao", 4m);
            int item = Banco.Inserir("pacotes_itens", "idPacote", pacote, "idServico", servico, "idFornecedor", fornecedor, "dsLocalizador", "Loc-1", "nTarifa", 200m,
                "nTarifaNet", 150m, "idDestino", cidade, "nEmitirNaInclusao", 1, "dsOpcao", "A");
            // Inserted in reverse order, so getTarifasItens is seen to sort by nOrdemPrecos.
            Banco.Inserir("pacotes_tarifahotel", "idPacoteBloqHotel", pacote, "nOrdemPrecos", 2);
            Banco.Inserir("pacotes_tarifahotel", "idPacoteBloqHotel", pacote, "nOrdemPrecos", 1);

            // The search text is lowercase while the names are stored in capitals, so the match
            // ignores case.
            Assert.Equal(new[] { pacote }, Ids(new cPacotes().listaPacotesAtivos("excursao"), "IdPacote"));
            Assert.Equal("EXCURSAO ATIVA", Linhas(new cPacotes().getPacote(pacote)).Single()["DsNome"]);
            Assert.Equal(new[] { 1, 2 }, Linhas(new cPacotes().getTarifasItens(pacote)).Select(l => (int)l["nOrdemPrecos"]));
            // The localizador is asked as LOC-1 though stored as Loc-1, so case is ignored here
            // too.
            var dados = Linhas(new cPacotes().getDadosPacoteItem(pacote, "LOC-1", promotor)).Single();
            // vlcomissao is tarifa minus net, 200 - 150 = 50; percomissao is that over the tarifa,
            // 50 / 200 = 25 percent; nperPromotorConsiderar is the promotor's 4 from perpromotor.
            Assert.Equal(new object[] { "HOTEL PACOTE", 50m, 25m, 4m, "GRAMADO" }, new[] { "dsRazao", "vlcomissao", "percomissao", "nperPromotorConsiderar", "dscidade" }.Select(c => dados[c]));
            Assert.Empty(Linhas(new cPacotes().getDadosPacoteItem(pacote, "LOC-2", promotor)));
            Assert.Equal("ROTEIRO", Linhas(new cPacotes().listaDescritivosPorPacotes(pacote)).Single()["descricaoCompleta"]);
            // nNacInt 1 is shown as Internacional and nativo 1 as Sim.
            Assert.Equal("Internacional Sim", Linhas(new cPacotes().encheGridEventosDadosGerais()).Where(l => (int)l["IdPacote"] == pacote).Select(l => $"{l["nNacInt"]} {l["nativo"]}").Single());

            // The package's items (PA02).
            var itens = new cPacotesItens();
            // The item row carries its id as idChave with the service name, the supplier's razao
            // and the destination city.
            Assert.Equal(new object[] { item, "HOSPEDAGEM PACOTE", "HOTEL PACOTE", "GRAMADO" },
                new[] { "idChave", "dsNome", "dsRazao", "destino" }.Select(c => Linhas(itens.listaItensPorPacotes(pacote)).Single()[c]));
            Assert.Equal("HOSPEDAGEM PACOTE", Linhas(new cPacotesItens().listaEventosServico(pacote)).Single()["DescServicos"]);
            Assert.Equal(new object[] { "EXCURSAO ATIVA", "H", "HOTEL PACOTE" }, new[] { "DsNome", "dsCateg", "dsFornecedor" }.Select(c => Linhas(new cPacotesItens().getItem(item)).Single()[c]));
            Assert.Equal(new[] { item }, Ids(new cPacotesItens().getItensPacote(pacote), "idChave"));
            Assert.Equal("Loc-1", Linhas(new cPacotesItens().ListaLocalizador(pacote, servico, fornecedor)).Single()["dslocalizador"]);
            // The accented term hotél still finds the hotel supplier, and the label joins razao,
            // fantasia and id.
            Assert.Equal($"HOTEL PACOTE | HP - ID: {fornecedor}", new cPacotesItens().ListaFornecedores("hotél", pacote).Single()["label"]);
            // getItem given text that is not a number throws FormatException instead of returning
            // rows.
            Assert.Throws<FormatException>(() => new cPacotesItens().getItem("1 or 1=1"));
        }

        [Fact]
        public void listaCrmAtendimentoPacote_traz_a_cotacao_com_pacote_ocupacao_quarto_e_status()
        {
            int pacote = Banco.Inserir("pacotes", "DsNome", "GRUPO CRM");
            int ocupacao = Banco.Inserir("ocupacaoquartos", "dsDescricao", "DUPLO");
            int quarto = Banco.Inserir("tipoquartos", "dsNome", "STANDARD");
            int status = Banco.Inserir("crm_statusatendimento", "dsstatusatendimento", "EM NEGOCIACAO");
            int pessoa = Banco.Inserir("pessoas", "dsrazao", "INTERESSADA", "dsCelular", "5199", "dsEmail", "a@b.c", "tppessoa", "F");
            Banco.Inserir("crm_pacotes", "idatendimento_pacote", 12611, "idpac_eve", pacote, "dsGrupoOpcao", "A", "idGrupoOcupacao", ocupacao, "idGrupoTipoQuarto", quarto,
                "idPessoa", pessoa, "nomePessoa", "INTERESSADA", "validade", "2032-05-30", "qtdeAdultos", 2);
            Banco.Inserir("crm_atendimentostatus_pacote", "idatendimento_pacote", 12611, "idstatusatendimento", status);

            var crm = new cCrmPacotes();
            // The status row is linked through idatendimento_pacote 12611, the same key as the
            // quotation.
            var cotacao = crm.listaCrmAtendimentoPacote(12611).Single();
            // No sale value was stored, so GrupovlVenda reads 0; validade comes back as
            // day/month/year.
            Assert.Equal(new object[] { "GRUPO CRM", "DUPLO", "STANDARD", 0m, "30/05/2032", "EM NEGOCIACAO" },
                new[] { "Pacote", "GrupoOcupacao", "GrupoTipoQuarto", "GrupovlVenda", "validade", "dsstatusatendimento" }.Select(c => cotacao[c]));
            Assert.Equal("5199", crm.buscarPessoasAtendimento(pessoa).Single()["dsCelular"]);
            // An unknown person id gives an empty result, not an error.
            Assert.Empty(crm.buscarPessoasAtendimento(-1));
            crm.fechaTransacao();
        }
    }
}
