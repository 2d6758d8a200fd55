/*
 * Tests the supplier closing queries of cFornecedor against seeded sales. Most tests build one
 * sale with VendaDoFornecedor, whose first passenger is open with a partial payment and whose
 * second is paid. Each test then compares what a query returns for those passengers: amounts due,
 * status text, ticket number and the effect of its search filters. Ids, Linhas and Linha come in
 * through the static using and pick ids or rows out of the queries that return tables.
 */
using System;
using System.Linq;
using Seguranca;
using Xunit;
using static Tests.ConsultasCadastrosTests;

namespace Tests
{
    public class FornecedorTests
    {
        /// <summary>
        /// The fixed surname and the name ANA plus the sequence come first, and the given pairs are
        /// appended after them. Names such as SILVA / ANA1 in the assertions depend on this.
        /// </summary>
        private static int Pax(int idVenda, int idSeqItens, int idSeqPax, params object[] colunasEValores) =>
            Banco.Inserir("vendapax", new object[] { "idVenda", idVenda, "idSeqItens", idSeqItens, "idSeqPax", idSeqPax, "dsSobrenome", "SILVA", "dsNome", "ANA" + idSeqPax }
                .Concat(colunasEValores).ToArray());

        /// <summary>A sale of one item of the supplier (net 1000 in reais for two passengers) and its two passengers: the first
        /// open with 100 paid in part, the second paid.</summary>
        private static int[] VendaDoFornecedor(int idVenda, int fornecedor, string filial = "FILIAL CENTRO")
        {
            int unidade = Banco.Inserir("unidades", "nmunidade", filial);
            Banco.Inserir("vendames", "idVenda", idVenda, "idEmpresa", unidade, "nSituacao", 2, "nSistema", 0);
            // One item of two passengers. The assertions read NTOTALNETCOB 1000 as 500 a
            // passenger, and the commission 40 as what a paid passenger still owes.
            int item = Banco.Inserir("vendaitens", "IDVENDA", idVenda, "IDSEQITENS", 1, "IDFORNECEDOR", fornecedor, "IDMOEDACOB", 1, "NTOTALNETCOB", 1000m,
                "NPAX", 2, "NQUANTIDADE", 2, "NVALORPREPAGTOCOB", 0m, "NTARIFACOB", 900m, "NCOMISSAOEMPRESACOB", 40m, "NCOMISSAOEMPRESA", 40m, "DDATAEMISSAOITEM", "2026-09-05",
                "DSLOCALIZADORHOTEL", "LOC" + idVenda, "NIMPORTADORVENDA", "IMP" + idVenda);
            // The ids are returned in insertion order, so callers use index 0 for the open
            // passenger and index 1 for the paid one.
            return new[]
            {
                Pax(idVenda, 1, 1, "IDITEM", item, "dsBilheteLocInicial", "047-1234567890", "VLPARCIALCOB", 100m, "nStatusFornecedor", 0, "nStatusFornecedorComissao", 0),
                Pax(idVenda, 1, 2, "IDITEM", item, "dsBilheteLocInicial", "047-9999999999", "VLPAGOCOB", 500m, "nStatusFornecedor", 1, "nStatusFornecedorComissao", 0,
                    "dtPagamento", "2026-09-20")
            };
        }

        [Fact]
        public void carregarFechamentos_monta_os_dados_do_fechamento_com_a_comissao_a_receber_depois_e_o_bilhete_sem_o_codigo_iata()
        {
            int aerea = Banco.Inserir("pessoas", "dsrazao", "AEREA SUL");
            // The integrador row links the supplier's id, as text, to the prefix 047. The closing
            // strips that prefix from 047-1234567890 and shows 1234567890 as Etickt.
            Banco.Inserir("integrador", "dsintegrador", "AEREA SUL", "CodigoBriverixInter", aerea.ToString(), "CodigonoIata", "047");
            int[] pax = VendaDoFornecedor(11201, aerea);

            var fechamento = new cFornecedor().carregarFechamentos("2026-09-01", "2026-09-30", aerea, 0, aberFech: 5,
                nFormaRecComissao: 1, leyoutEmpresa: "BSP", cambio: 5.25m);

            // Both passengers come back, open and paid, in the order they were inserted.
            Assert.Equal(pax, fechamento.Select(f => f.idVendaPax));
            var aberto = fechamento[0];
            Assert.Equal(new object[] { "11201-1-1", "FILIAL CENTRO", "LOC11201", "AEREA SUL", "SILVA / ANA1", "05/09/2026", "1234567890", "Não conferido" },
                new object[] { aberto.idVendaIdSeqIdPax, aberto.Filial, aberto.Localizador, aberto.NomeFornecedor, aberto.NomePax, aberto.DataEmissao, aberto.Etickt, aberto.dsStatusFornecedor });
            // Net 500 a passenger less the 100 paid in part, plus the commission the supplier is paid later.
            Assert.Equal(new[] { 440m, 100m, 100m, 40m, 900m, 500m }, new[] { aberto.Apagar, aberto.PrePagto, aberto.nTotalPago, aberto.TotalComissao, aberto.Tarifa, aberto.ValorNet });
            var pago = fechamento[1];
            // The paid passenger is reported with status 3 and the pending-commission text, and
            // owes only the 40 commission. Its ticket loses the prefix the same way.
            Assert.Equal(new object[] { 3, "Comissão pendente", 40m, "9999999999" }, new object[] { pago.nstatusfornecedor, pago.dsStatusFornecedor, pago.Apagar, pago.Etickt });
        }

        [Fact]
        public void carregarFechamentosGetFaturaFornecedor_pesquisa_pelo_passageiro_ou_pela_venda_e_carregarFechamentos_traz_os_abertos()
        {
            int fornecedor = Banco.Inserir("pessoas", "dsrazao", "OPERADORA NORTE");
            int[] pax = VendaDoFornecedor(11202, fornecedor);
            var fornecedores = new cFornecedor();

            // The name search matches surname and name joined by a slash without spaces, so only
            // the second passenger is found, and its status reads as paid.
            var porNome = fornecedores.carregarFechamentosGetFaturaFornecedor("2026-09-01", "2026-09-30", fornecedor, aberFech: 5, dsPesquisar: "SILVA/ANA2", radioPesquisar: "nomepax");
            Assert.Equal(new[] { pax[1] }, porNome.Select(f => f.idVendaPax));
            Assert.Equal("Pago", porNome[0].dsStatusFornecedor);
            Assert.Equal(pax, fornecedores.carregarFechamentosGetFaturaFornecedor("2026-09-01", "2026-09-30", fornecedor, aberFech: 5, dsPesquisar: "11202", radioPesquisar: "idvenda").Select(f => f.idVendaPax));
            // A sale number with a letter in it finds nothing here, unlike the conference search
            // further down, where it drops the filter instead.
            Assert.Empty(fornecedores.carregarFechamentosGetFaturaFornecedor("2026-09-01", "2026-09-30", fornecedor, aberFech: 5, dsPesquisar: "11202A", radioPesquisar: "idvenda"));
            // With no search text, carregarFechamentos returns the open passenger only.
            Assert.Equal(new[] { pax[0] }, fornecedores.carregarFechamentos("2026-09-01", "2026-09-30", fornecedor, "", 0).Select(f => f.idVendaPax));
        }

        [Fact]
        public void carregarFechamentosporPesquisarTabConferencia_filtra_o_tipo_de_passagem_e_ordena_pelo_localizador_e_pelo_nome()
        {
            int fornecedor = Banco.Inserir("pessoas", "dsrazao", "CIA LESTE");
            Banco.Inserir("vendames", "idVenda", 11203, "nSituacao", 2, "nSistema", 0);
            // Two items of one sale with locators BBB and AAA, inserted out of alphabetical order
            // so that any sorting shows in the result.
            int bbb = Banco.Inserir("vendaitens", "IDVENDA", 11203, "IDSEQITENS", 1, "IDFORNECEDOR", fornecedor, "NTOTALNETCOB", 300m, "NVALORPREPAGTOCOB", 0m,
                "NPAX", 1, "DDATAEMISSAOITEM", "2026-09-10", "DSLOCALIZADORHOTEL", "BBB");
            int aaa = Banco.Inserir("vendaitens", "IDVENDA", 11203, "IDSEQITENS", 2, "IDFORNECEDOR", fornecedor, "NTOTALNETCOB", 200m, "NVALORPREPAGTOCOB", 0m,
                "NPAX", 2, "DDATAEMISSAOITEM", "2026-09-10", "DSLOCALIZADORHOTEL", "AAA");
            int PaxAberto(int idItem, int idSeqItens, int idSeqPax, string nome, string tipo) => Banco.Inserir("vendapax", "idVenda", 11203, "idSeqItens", idSeqItens,
                "idSeqPax", idSeqPax, "IDITEM", idItem, "dsSobrenome", "SOUZA", "dsNome", nome, "dsTipoPassagem", tipo, "VLPARCIALCOB", 0m, "VLPAGOCOB", 0m, "VLPAGOCOMISSAOCOB", 0m);
            int zeca = PaxAberto(bbb, 1, 1, "ZECA", "I");
            int ana = PaxAberto(aaa, 2, 1, "ANA", "I");
            PaxAberto(aaa, 2, 2, "BIA", "N");
            var fornecedores = new cFornecedor();
            int[] Ordenados(int ordem) => fornecedores.carregarFechamentosporPesquisarTabConferencia_reservar19_04_2025("2026-09-01", "2026-09-30", fornecedor,
                ordem: ordem, TipoPassagem: "I").Select(f => f.idVendaPax).ToArray();

            // Orders 2 and 4 put ANA on AAA first and order 3 reverses that. Since ANA also comes
            // before ZECA by name, these assertions cannot tell a locator sort from a name sort.
            Assert.Equal(new[] { ana, zeca }, Ordenados(2));
            Assert.Equal(new[] { zeca, ana }, Ordenados(3));
            Assert.Equal(new[] { ana, zeca }, Ordenados(4));
            var aberto = fornecedores.carregarFechamentosporPesquisarTabConferencia_reservar19_04_2025("2026-09-01", "2026-09-30", fornecedor, TipoPassagem: "I")
                .Single(f => f.idVendaPax == ana);
            // Apagar 100 matches the item's net 200 over its NPAX of 2, with nothing paid.
            Assert.Equal(new object[] { "AAA", 100m, "Não conferido" }, new object[] { aberto.Localizador, aberto.Apagar, aberto.dsStatusFornecedor });
            // A sale number that is no number filters nothing.
            Assert.Equal(2, fornecedores.carregarFechamentosporPesquisarTabConferencia_reservar19_04_2025("2026-09-01", "2026-09-30", fornecedor, dsPesquisar: "11203A",
                radioPesquisar: "idvenda", TipoPassagem: "I").Count);
        }

        [Fact]
        public void FechamentoFornecedor_e_os_produtos_em_aberto_recebem_os_filtros_na_ordem_dos_procedimentos()
        {
            int fornecedor = Banco.Inserir("pessoas", "dsrazao", "TRASLADOS OESTE");
            int[] pax = VendaDoFornecedor(11204, fornecedor);
            var fornecedores = new cFornecedor();

            // Only the open passenger is returned. Its 400 due matches its 500 share less the 100
            // paid in part, without the commission that carregarFechamentos adds.
            var fechamento = fornecedores.FechamentoFornecedor("2026-09-01", "2026-09-30", fornecedor, 0, 0, 0, 0, 0, 2, "T", 0, 2, 0, 0, 0, 0, "", 0, 0);
            Assert.Equal(new[] { pax[0] }, Ids(fechamento, "idVendaPax"));
            Assert.Equal(400m, Linhas(fechamento).Single()["Apagar"]);

            var produtos = Linhas(new cFornecedor().FechamentoContasAbertasProdutosFornecedor("2026-09-01", "2026-09-30", fornecedor, 0, 0, 0, 0, 5, 2, 0, 2, 1, "", 11204)).Single();
            // One row per item: 2 passengers and the whole net 1000, with 480 expected as due.
            Assert.Equal(new object[] { 2, 1000m, 480m }, new[] { produtos["QtdePax"], produtos["ValorNet"], produtos["Apagar"] });
        }

        [Fact]
        public void VerificaFornecedorFatura_recusa_fatura_de_outro_fornecedor_ou_de_mais_de_um()
        {
            int hotel = Banco.Inserir("pessoas", "dsrazao", "HOTEL NORTE");
            int pousada = Banco.Inserir("pessoas", "dsrazao", "POUSADA NORTE");
            int[] pax = VendaDoFornecedor(11205, hotel);
            // Marking every passenger of the sale with conference invoice 11205 ties that invoice
            // to the hotel alone.
            Banco.Executar("UPDATE vendapax SET dsfaturaconferencia = '11205', nStatusFornecedor = 2, dsFaturaFornecedor = 'NF 77', dDataConferencia = '2026-09-30' WHERE idVenda = 11205");
            var fornecedores = new cFornecedor();

            fornecedores.VerificaFornecedorFatura("11205", hotel);
            // Checking the same invoice against another supplier throws a message that names the
            // supplier the invoice does have.
            Assert.Equal("Informe o fornecedor [HOTEL NORTE] na fatura [11205]", Assert.Throws<Exception>(() => fornecedores.VerificaFornecedorFatura("11205", pousada)).Message);
            Assert.Equal("NF 77", fornecedores.carregarOutrosFatura("11205").Single()["dsFaturaFornecedor"]);
            var faturas = new cFornecedor().buscaFaturasGeradas("HOTEL NORTE").Single();
            Assert.Equal(new object[] { hotel, "11205", "NF 77" }, new[] { faturas["IDFORNECEDOR"], faturas["DSFATURACONFERENCIA"], faturas["dsFaturaFornecedor"] });
            Banco.Inserir("vendaitens", "IDVENDA", 11205, "IDSEQITENS", 2, "IDFORNECEDOR", pousada);
            // Adding an item of the second supplier, with a passenger on the same invoice, makes
            // the check fail even for the hotel.
            Pax(11205, 2, 1, "dsfaturaconferencia", "11205");
            Assert.StartsWith("Existe mais de um fornecedor na fatura [11205]: [", Assert.Throws<Exception>(() => fornecedores.VerificaFornecedorFatura("11205", hotel)).Message);

            // The 100 paid through pagamentospax matches the difference between the 500 and the
            // 400 that the item reports.
            Banco.Inserir("pagamentospax", "idvenda", 11205, "idseqitens", 1, "idseqpax", 1, "nvalor", 100m);
            var item = Linhas(new cFornecedor().getItemById(pax[0])).Single();
            Assert.Equal(new object[] { "LOC11205", "SILVA/ANA1", 500m, 400m }, new[] { item["dslocalizadorhotel"], item["pax"], item["NTOTALAPAGAR"], item["NTOTALNETORIGEM"] });
        }

        [Fact]
        public void listaFornecedores_e_autoCompleteFornecedor_trazem_o_fornecedor_com_seu_lugar()
        {
            int pais = Banco.Inserir("paises", "dspais", "PORTUGAL");
            int estado = Banco.Inserir("estados", "dsestado", "DOURO", "idpais", pais);
            int cidade = Banco.Inserir("cidades", "dscidade", "PORTO", "idestado", estado);
            int id = Banco.Inserir("fornecedores", "nmfornecedor", "VINHOS DO CAIS", "idcidade", cidade);

            var fornecedor = Linha(new cFornecedor().listaFornecedores(), "idfornecedor", id);
            Assert.Equal(new object[] { "VINHOS DO CAIS", "PORTUGAL", "DOURO", "PORTO" }, new[] { fornecedor["nmfornecedor"], fornecedor["dspais"], fornecedor["dsestado"], fornecedor["dscidade"] });
            // The search text is lower case while the name is stored in upper case, so the match
            // does not depend on case. The label joins name and id with two spaces before ID.
            Assert.Equal("VINHOS DO CAIS -  ID:" + id, Linha(new cFornecedor().autoCompleteFornecedor("do cais"), "idexterno", id)["label"]);
            // The id given as text finds the same supplier.
            Assert.Contains(id, Ids(new cFornecedor().autoCompleteFornecedor(id.ToString()), "idexterno"));
        }
    }
}
