using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Seguranca;
using Xunit;

namespace Tests
{
    public class ContasTests
    {
        private const int Unidade = 701;
        private const int Usuario = 1;

        /// <summary>
        /// The account categories the generators look up, each with a ledger account of its own:
        /// 1 client (CLI), 5 prepayment, 6 agency commission, 8 supplier, 11 promoter, 12 card
        /// operator (CC), 13 internal seller (USUVI, title type 16).
        /// </summary>
        private static void Categorias()
        {
            foreach (var c in new[] { (1, "CLI", 0), (5, "PRE", 0), (6, "AGE", 0), (8, "FOR", 0), (11, "PRO", 0), (12, "CC", 0), (13, "USUVI", 16) })
            {
                Banco.Executar($"IF NOT EXISTS (SELECT 1 FROM tipocategoria WHERE idtpcategoria = {c.Item1}) BEGIN SET IDENTITY_INSERT tipocategoria ON; " +
                    $"INSERT INTO tipocategoria (idtpcategoria, siglatpcategoria, idcontacontabil, idtipotitulo) VALUES ({c.Item1}, '{c.Item2}', {7000 + c.Item1}, {c.Item3}); SET IDENTITY_INSERT tipocategoria OFF END");
                Banco.Executar($"IF NOT EXISTS (SELECT 1 FROM contascontabeis WHERE idcontacontabil = {7000 + c.Item1}) BEGIN SET IDENTITY_INSERT contascontabeis ON; " +
                    $"INSERT INTO contascontabeis (idcontacontabil, dscodcontabil, nmcontacontabil) VALUES ({7000 + c.Item1}, '7.{c.Item1}', 'CONTA {c.Item2}'); SET IDENTITY_INSERT contascontabeis OFF END");
            }
            Banco.Executar($"IF NOT EXISTS (SELECT 1 FROM parametroscontabeis WHERE IdUnidade = {Unidade}) INSERT INTO parametroscontabeis (IdUnidade, nForBonus, nForIRRF, nTaxasCC, nCliente, dsGerarContasPagoDinheiro) VALUES ({Unidade}, 0, 0, 7012, 7001, 1)");
        }

        private static int Pessoa(string nome, string categoria = "CLI") => Banco.Inserir("pessoas", "dsRazao", nome, "idCategoria", categoria);

        private static object[] ComPadroes(object[] colunasEValores, params object[] padroes)
        {
            var valores = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var lista in new[] { padroes, colunasEValores })
            {
                for (int i = 0; i < lista.Length; i += 2)
                {
                    valores[(string)lista[i]] = lista[i + 1];
                }
            }
            return valores.SelectMany(v => new[] { v.Key, v.Value }).ToArray();
        }

        /// <summary>An emissive sale of the unit issued on 2026-05-04 in reais.</summary>
        private static void Venda(int idVenda, int cliente, params object[] colunasEValores)
        {
            Banco.Inserir("vendames", ComPadroes(colunasEValores, "idVenda", idVenda, "idCliente", cliente, "idEmpresa", Unidade, "nSistema", 0, "nSituacao", 0,
                "dDataEmissao", new DateTime(2026, 5, 4), "dVencimentoUnico", new DateTime(2026, 5, 4), "idMoeda", 1, "idbanco", 1, "nNotaFiscal", idVenda,
                "nPagoCreditoLoja", 0m, "nValorRepasse", 0m, "DifFaturamento", 0m));
        }

        /// <summary>An item with every amount the generators read at 0, then the columns given.</summary>
        private static int Item(int idVenda, int seq, params object[] colunasEValores)
        {
            var padroes = new List<object> { "IDVENDA", idVenda, "IDSEQITENS", seq, "IDUNIDADE", Unidade, "IDMOEDA", 1, "IDMOEDACOB", 1, "NQUANTIDADE", 1, "NADT", 1, "NCHD", 0, "NCOLO", 0,
                "NPAX", 1, "NCAMBIOCLIENTE", 1m, "NCAMBIOFORNECEDOR", 1m, "TIPOVENDA", "NORMAL", "PROCESSADA", 0,
                "DDATAEMISSAOITEM", new DateTime(2026, 5, 4), "DDATARESERVA", new DateTime(2026, 5, 4), "DDATAIN", new DateTime(2026, 6, 10), "DDATAOUT", new DateTime(2026, 6, 15) };
            foreach (string c in new[] { "NADICBONUS", "NVALORIRRF", "NCOMISSAOPROMOTOR", "NCOMISSAOREPASSE", "NTOTALREPASSE", "NTOTALNET", "NTOTALITEM", "NPAGODIRETO", "NPAGOCCCREDITO",
                "NCOMISSAOEMISSOR", "NCOMISSAOCOMERCIAL", "NTOTALNETCOB", "NVALORPREPAGTOCOB", "NCOMISSAOEMPRESA", "VLGUIA", "VLESTACIONAMENTO", "VLPARADA", "VLRESGATE" })
            {
                padroes.AddRange(new object[] { c, 0m });
            }
            foreach (string c in new[] { "NADICBONUSMO", "NVALORIRRFMO", "NCOMISSAOPROMOTORMO", "NCOMISSAOREPASSEMO", "NTOTALNETMO", "NTOTALITEMMO", "NPAGODIRETOMO", "NPAGOCCCREDITOMO",
                "NCOMISSAOEMISSORMO", "NCOMISSAOCOMERCIALMO" })
            {
                padroes.AddRange(new object[] { c, 0m });
            }
            return Banco.Inserir("vendaitens", ComPadroes(colunasEValores, padroes.ToArray()));
        }

        private static List<Dictionary<string, object>> Contas(int idVenda) =>
            Banco.Consultar("SELECT * FROM contas WHERE idvenda = " + idVenda + " ORDER BY nrparcelas, idconta");

        private static cVendasEmissivo CarregarVenda(int idVenda)
        {
            var venda = new cVendasEmissivo();
            venda.addWhere("idvenda", idVenda);
            venda.CarregarObj();
            return venda;
        }

        /// <summary>Generates the sale's accounts as the sale's processing does, on the sale's transaction, and commits.</summary>
        private static void GerarContas(int idVenda, bool receptivo = false, int idseqitens = 0)
        {
            var venda = CarregarVenda(idVenda);
            new cContas(venda.trasacao).gerarContasVenda(venda, Usuario, receptivo, idseqitens);
            venda.fechaTransacao();
        }

        private static int Pagar(int idconta, decimal valor) =>
            Banco.Inserir("pagamentos", "idconta", idconta, "nvalor", valor, "nvalormo", valor, "ddata", new DateTime(2026, 5, 20), "idmoeda", 1);

        /// <summary>Sets a program setting for the length of a test (the database is shared by all tests).</summary>
        private sealed class Parametro : IDisposable
        {
            private readonly string nome;

            public Parametro(string nome, string valor)
            {
                this.nome = nome;
                Banco.Executar($"DELETE FROM parametro WHERE nmparametro = '{nome}'");
                Banco.Inserir("parametro", "nmparametro", nome, "vlparametro", valor);
            }

            public void Dispose() => Banco.Executar($"DELETE FROM parametro WHERE nmparametro = '{nome}'");
        }

        private static int Conta(int idVenda, params object[] colunasEValores) =>
            Banco.Inserir("contas", ComPadroes(colunasEValores, "idvenda", idVenda, "idtitulo", idVenda, "tpconta", 1, "naberfech", 0, "idmoeda", 1, "idunidade", Unidade, "idempresa", Unidade,
                "vltitulo", 100m, "vltitulomo", 100m, "vlfatura", 100m, "vlfaturamo", 100m, "dtemissao", new DateTime(2026, 5, 4), "dtvencimento", new DateTime(2026, 6, 4)));

        private static Dictionary<string, object> LinhaConta(int idconta) => Banco.Consultar("SELECT * FROM contas WHERE idconta = " + idconta).Single();

        [Fact]
        public void gerarContasVenda_parcelada_gera_uma_conta_a_receber_por_parcela_o_bonus_e_a_comissao_do_promotor()
        {
            Categorias();
            int cliente = Pessoa("AGENCIA PARCELADA");
            int promotor = Pessoa("PROMOTOR", "PRO");
            int bonus = Pessoa("FORNECEDOR DE BONUS", "FOR");
            Banco.Executar($"UPDATE parametroscontabeis SET nForBonus = {bonus} WHERE IdUnidade = {Unidade}");
            Venda(70101, cliente, "nPagoCreditoLoja", 1000m, "idPromotor", promotor, "dsSolicitante", "MARIA");
            Item(70101, 1, "NADICBONUS", 30m, "NCOMISSAOPROMOTOR", 10m, "NQUANTIDADE", 2);
            Item(70101, 2, "NADICBONUS", 20m);
            Banco.Inserir("parcelasdavenda", "idVenda", 70101, "dvencimento", new DateTime(2026, 6, 4), "nValor", 400m, "nValorMoeda", 400m, "VlPago", 0m);
            Banco.Inserir("parcelasdavenda", "idVenda", 70101, "dvencimento", new DateTime(2026, 7, 4), "nValor", 600m, "nValorMoeda", 600m, "VlPago", 0m);

            GerarContas(70101);

            var contas = Contas(70101);
            Assert.Equal(new object[] { "RECEBERFATURADO", "RECEBERFATURADO", "FATPAGARBONUS", "FATPAGARPROMOTOR" }, contas.Select(c => c["dsoperacao"]));
            Assert.Equal(new object[] { 1, 2, 3, 30 }, contas.Select(c => c["nrparcelas"]));
            Assert.Equal(new object[] { 400m, 600m, 50m, 20m }, contas.Select(c => c["vltitulo"]));
            Assert.Equal(new object[] { cliente, cliente, bonus, promotor }, contas.Select(c => c["idcreddev"]));
            Assert.Equal(new object[] { 1, 1, 2, 2 }, contas.Select(c => c["tpconta"]));
            Assert.Equal(new DateTime(2026, 7, 4), contas[1]["dtvencimento"]);
            Assert.Equal(1000m, contas[0]["vlfatura"]);
        }

        [Fact]
        public void fecharContaPorIdContas_abrirContaPorIdContas_e_removerContasPorIdContas_montam_o_sql_que_o_chamador_executa()
        {
            int a = Conta(70001), b = Conta(70001), c = Conta(70001);

            Banco.Executar(cContas.fecharContaPorIdContas(a + "," + b, "IN"));
            Assert.Equal(new object[] { 1, 1, 0 }, new[] { a, b, c }.Select(id => LinhaConta(id)["naberfech"]));
            Banco.Executar(cContas.abrirContaPorIdContas(b.ToString()));
            Assert.Equal(0, LinhaConta(b)["naberfech"]);
            Banco.Executar(cContas.removerContasPorIdContas(c));
            Assert.Equal(new[] { a, b }, Contas(70001).Select(l => (int)l["idconta"]));
        }

        [Fact]
        public void atualizaCaixaPorFatura_fecha_as_contas_da_fatura_so_com_contas_por_item()
        {
            int fatura = Conta(70002, "idtitulo", 970002);
            int item1 = Conta(70003, "nrfatura", 970002), item2 = Conta(70004, "nrfatura", 970002), fora = Conta(70005, "nrfatura", 970009);
            var parametros = new cParametros();

            Assert.Equal("", new cContas().atualizaCaixaPorFatura(parametros, "", 1, 0, fatura.ToString()));
            using (new Parametro("gerarcontasitensreceptivo", "1"))
            {
                Banco.Executar(new cContas().atualizaCaixaPorFatura(parametros, "", 1, 0, fatura.ToString()));
            }

            Assert.Equal(new object[] { 1, 1, 0 }, new[] { item1, item2, fora }.Select(id => LinhaConta(id)["naberfech"]));
        }

        [Fact]
        public void gerarContasVenda_recusa_parcelas_que_nao_somam_o_credito_da_venda()
        {
            Categorias();
            int cliente = Pessoa("AGENCIA DIVERGENTE");
            Venda(70102, cliente, "nPagoCreditoLoja", 1000m, "nValorRepasse", 100m);
            Item(70102, 1);
            Banco.Inserir("parcelasdavenda", "idVenda", 70102, "dvencimento", new DateTime(2026, 6, 4), "nValor", 1000m, "nValorMoeda", 1000m, "VlPago", 0m);

            var venda = CarregarVenda(70102);
            var erro = Assert.Throws<Exception>(() => new cContas(venda.trasacao).gerarContasVenda(venda, Usuario));
            venda.cancelaTransacao();

            Assert.StartsWith("#Valores Distribuidos no parcelamento da venda", erro.Message);
            Assert.Empty(Contas(70102));
        }

        [Fact]
        public void gerarContasVenda_receptiva_de_um_item_gera_repasse_fornecedor_e_faturado_e_marca_o_item_processado()
        {
            Categorias();
            int cliente = Pessoa("OPERADORA CLIENTE");
            int fornecedor = Pessoa("TRANSFER LTDA", "FOR");
            int servico = Banco.Inserir("servicos", "dsNome", "TRANSFER IN", "dsCateg", "S");
            Banco.Inserir("tipotituloservico", "idservico", servico, "idtipotitulo", 14);
            Venda(70103, cliente, "nSistema", 1);
            Banco.Inserir("paxreceptivo", "idVenda", 70103, "nmPax", "ANA SOUZA", "flPrincipal", "SIM");
            Item(70103, 1, "TIPOVENDA", "FATURADO", "IDSERVICO", servico, "IDFORNECEDOR", fornecedor, "NTOTALITEM", 500m, "NTOTALNET", 300m, "NTOTALREPASSE", 40m,
                "DATAAPRESENTACAO", new DateTime(2026, 6, 11), "DSLOCALIZADORHOTEL", "LOC1");
            Item(70103, 2, "TIPOVENDA", "FATURADO", "IDSERVICO", servico, "NTOTALITEM", 90m);

            GerarContas(70103, true, 1);

            var contas = Contas(70103);
            Assert.Equal(new object[] { "FATPAGARREPASSE", "FATPAGARITEM", "RECEBERFATURADO" }, contas.Select(c => c["dsoperacao"]));
            Assert.Equal(new object[] { 40m, 300m, 500m }, contas.Select(c => c["vltitulo"]));
            Assert.Equal(new object[] { 2, 2, 1 }, contas.Select(c => c["tpconta"]));
            Assert.Equal(new object[] { cliente, fornecedor, cliente }, contas.Select(c => c["idcreddev"]));
            Assert.Equal(14, contas[1]["idtptitulo"]);
            Assert.Equal(new DateTime(2026, 6, 11), contas[1]["dtvencimento"]);
            Assert.All(contas, c => Assert.Equal("ANA SOUZA", c["dsobservacao"]));
            Assert.All(Banco.Consultar("SELECT PROCESSADA FROM vendaitens WHERE IDVENDA = 70103"), i => Assert.Equal(1, i["PROCESSADA"]));
        }

        [Fact]
        public void gerarContasPagoDinheiroVenda_gera_o_recebido_em_dinheiro_e_em_cheques_enquanto_o_cliente_nada_pagou()
        {
            Categorias();
            int cliente = Pessoa("CLIENTE A VISTA");
            Venda(70104, cliente, "nPagoDinheiro", 300m, "nPagoChequesPre", 200m, "dVencimentoUnico", new DateTime(2026, 5, 10));
            var contabeis = new cParametrosContabeis();
            contabeis.carregarParametros(Unidade);

            var venda = CarregarVenda(70104);
            int proxima = new cContas(venda.trasacao).gerarContasPagoDinheiroVenda(venda, 1, contabeis, Usuario);
            venda.fechaTransacao();

            Assert.Equal(3, proxima);
            var contas = Contas(70104);
            Assert.Equal(new object[] { 300m, 200m }, contas.Select(c => c["vltitulo"]));
            Assert.All(contas, c => Assert.Equal((6, 1, 1, new DateTime(2026, 5, 10)), ((int)c["idtptitulo"], (int)c["tpconta"], (int)c["idcategoria"], (DateTime)c["dtvencimento"])));

            Pagar((int)contas[0]["idconta"], 300m);
            venda = CarregarVenda(70104);
            Assert.Equal(1, new cContas(venda.trasacao).gerarContasPagoDinheiroVenda(venda, 1, contabeis, Usuario));
            venda.fechaTransacao();
            Assert.Equal(2, Contas(70104).Count);
        }

        [Fact]
        public void gerarContasVenda_paga_com_cartao_e_em_dinheiro_gera_as_parcelas_do_cartao_e_o_dinheiro_e_refazer_guarda_as_do_cartao_pago()
        {
            Categorias();
            int cliente = Pessoa("CLIENTE DO CARTAO");
            int operadora = Pessoa("CIELO", "CC-FIN");
            int admcc = Banco.Inserir("admcc", "dsnome", "CIELO", "idtipotitulo", 15);
            Banco.Inserir("parametroscontabeis_financeira", "idpessoa", operadora, "idempresa", Unidade, "idadmcc", admcc, "dsGeraValorLiquido", "S");
            int agrupamentoCartao = Banco.Inserir("agrupamentopagamento", "dsAgrupamento", "CARTAO", "tpCategoria", "OPE");
            int agrupamentoDinheiro = Banco.Inserir("agrupamentopagamento", "dsAgrupamento", "DINHEIRO", "tpCategoria", "CLI");
            Venda(70105, cliente);
            Item(70105, 1);
            int cartao = Banco.Inserir("cartoesdavenda", "IdVenda", 70105, "IdOperadora", operadora, "idAgrupamentoPagamento", agrupamentoCartao, "nNumParcelas", 3, "nValorCartao", 1000m,
                "nValorLiquido", 965m, "nTaxaCC", 3.5m, "dDataEmissao", new DateTime(2026, 5, 4), "dPrimeiroVcto", new DateTime(2026, 6, 3), "tpConta", 1, "idMoeda", 1, "dsAutorizacao", "AUT1", "nDiaVencimentoCC", 3);
            int dinheiro = Banco.Inserir("cartoesdavenda", "IdVenda", 70105, "idAgrupamentoPagamento", agrupamentoDinheiro, "nNumParcelas", 1, "nValorCartao", 200m, "nValorLiquido", 200m,
                "nTaxaCC", 0m, "dDataEmissao", new DateTime(2026, 5, 4), "dPrimeiroVcto", new DateTime(2026, 5, 4), "tpConta", 1, "idMoeda", 1, "dsAutorizacao", "DINHEIRO", "nDiaVencimentoCC", 0);

            GerarContas(70105);

            var contas = Contas(70105);
            Assert.Equal(new object[] { cartao, cartao, cartao, dinheiro }, contas.Select(c => c["idCartoesDaVenda"]));
            Assert.Equal(new object[] { 30, 31, 32, 33 }, contas.Select(c => c["nrparcelas"]));
            // 1000.00 in three, the last with the cent left over, each less the 3.5% fee the operator keeps.
            Assert.Equal(new object[] { 321.66m, 321.66m, 321.67m, 200m }, contas.Select(c => c["vltitulo"]));
            Assert.Equal(new object[] { new DateTime(2026, 6, 3), new DateTime(2026, 7, 3), new DateTime(2026, 8, 2), new DateTime(2026, 5, 4) }, contas.Select(c => c["dtvencimento"]));
            Assert.Equal(new object[] { operadora, operadora, operadora, cliente }, contas.Select(c => c["idcreddev"]));
            Assert.Equal(new object[] { 7012, 7012, 7012, 7001 }, contas.Select(c => c["idpartida"]));
            Assert.Equal(new object[] { 15, 15, 15 }, contas.Take(3).Select(c => c["idtptitulo"]));
            Assert.Equal(965m, contas[0]["vlfatura"]);
            Assert.Equal(new[] { 333.33m, 333.33m, 333.34m }, Banco.Consultar("SELECT nValorParcela FROM cartoesdavendavencimento WHERE idLancamento = " + cartao + " ORDER BY dVencimento").Select(p => (decimal)p["nValorParcela"]));

            Pagar((int)contas[0]["idconta"], 321.66m);
            Banco.Executar("UPDATE cartoesdavenda SET nTaxaCC = 0 WHERE IdLancamento = " + cartao);
            Banco.Executar("UPDATE cartoesdavendavencimento SET nValorParcela = 260 WHERE idLancamento = " + dinheiro);
            GerarContas(70105);

            var refeitas = Contas(70105);
            Assert.Equal(contas.Take(3).Select(c => c["idconta"]), refeitas.Take(3).Select(c => c["idconta"]));
            Assert.Equal(new object[] { 321.66m, 321.66m, 321.67m, 260m }, refeitas.Select(c => c["vltitulo"]));
            Assert.NotEqual(contas[3]["idconta"], refeitas[3]["idconta"]);
        }

        [Fact]
        public void gerarContasVenda_refeita_guarda_as_parcelas_ja_pagas_e_o_bonus_pago_e_refaz_a_comissao_nao_paga()
        {
            Categorias();
            int cliente = Pessoa("AGENCIA REFEITA");
            int promotor = Pessoa("PROMOTOR REFEITO", "PRO");
            int bonus = Pessoa("BONUS REFEITO", "FOR");
            Banco.Executar($"UPDATE parametroscontabeis SET nForBonus = {bonus} WHERE IdUnidade = {Unidade}");
            Venda(70106, cliente, "nPagoCreditoLoja", 900m, "idPromotor", promotor);
            int item = Item(70106, 1, "NADICBONUS", 40m, "NCOMISSAOPROMOTOR", 15m);
            int parcela1 = Banco.Inserir("parcelasdavenda", "idVenda", 70106, "dvencimento", new DateTime(2026, 6, 4), "nValor", 300m, "nValorMoeda", 300m, "VlPago", 0m);
            Banco.Inserir("parcelasdavenda", "idVenda", 70106, "dvencimento", new DateTime(2026, 7, 4), "nValor", 600m, "nValorMoeda", 600m, "VlPago", 0m);
            GerarContas(70106);
            var contas = Contas(70106);
            Pagar((int)contas[0]["idconta"], 300m);
            Pagar((int)contas[2]["idconta"], 40m);

            Banco.Executar($"UPDATE parcelasdavenda SET nValor = 450, nValorMoeda = 450 WHERE idVenda = 70106");
            Banco.Executar($"UPDATE vendaitens SET NADICBONUS = 70, NCOMISSAOPROMOTOR = 25 WHERE IDITEM = {item}");
            GerarContas(70106);

            var refeitas = Contas(70106);
            Assert.Equal(new object[] { "RECEBERFATURADO", "RECEBERFATURADO", "FATPAGARBONUS", "FATPAGARPROMOTOR" }, refeitas.Select(c => c["dsoperacao"]));
            Assert.Equal(contas.Take(3).Select(c => c["idconta"]), refeitas.Take(3).Select(c => c["idconta"]));
            Assert.Equal(new object[] { 300m, 600m, 40m, 25m }, refeitas.Select(c => c["vltitulo"]));
            Assert.NotEqual(contas[3]["idconta"], refeitas[3]["idconta"]);
        }

        [Fact]
        public void as_guardas_de_pagamento_contam_o_pago_e_a_fatura_como_pago_e_deletearContas_recusa_item_pago()
        {
            Categorias();
            int cliente = Pessoa("CLIENTE GUARDAS");
            int hotel = Banco.Inserir("servicos", "dsNome", "HOTEL PRAIA", "dsCateg", "H");
            Venda(70107, cliente, "nSistema", 1);
            Item(70107, 1, "IDSERVICO", hotel);
            Item(70107, 2, "IDSERVICO", hotel);
            Conta(70107, "idcategoria", 1, "idseqitens", 1, "nrfatura", 555);
            int repasse = Conta(70107, "idseqitens", 2, "dsoperacao", "FATPAGARREPASSE", "tpconta", 2);
            Banco.Inserir("vendapax", "idVenda", 70107, "idSeqItens", 1, "dsfaturaconferencia", "FAT-9", "nStatusFornecedor", 2);
            Pagar(repasse, 12.5m);
            var contas = new cContas();

            Assert.Equal(1m, contas.getPagamentosCliente(70107));
            Assert.Equal(0m, contas.getPagamentosCliente(70107, 0, 0));
            Assert.Equal(1m, contas.getPagamentoItemReceptivoFornecedor(70107, 1));
            Assert.Equal(0m, contas.getPagamentoItemReceptivoFornecedor(70107, 2));
            Assert.Equal(12.5m, contas.GetPagamentoRepasse(70107, 2));
            Assert.Equal(0m, contas.getPagamentosPromotor(70107, 1, 0));
            var item1 = contas.verificaPagamentosItem(70107, 1, Unidade, Usuario, 0, "Receptivo");
            Assert.True(item1.pagamentoFornecedor && item1.pagamentoCliente && item1.fornecedorConferido && item1.geraContaDinheiro);
            Assert.False(item1.pagamentoRepasse);
            Assert.True(contas.verificaPagamentosItem(70107, 2, Unidade, Usuario, 0, "Receptivo").pagamentoRepasse);
            contas.fechaTransacao();

            var excluir = new cContas();
            Assert.Equal("Existem pagamentos vinculados ao item.", Assert.Throws<Exception>(() => excluir.DeletearContas(excluir, 70107, 2, Unidade, Usuario, 0, "Receptivo")).Message);
            excluir.cancelaTransacao();
            Assert.Equal(2, Contas(70107).Count);
        }

        [Fact]
        public void getPagamentosCartaoOperadora_conta_o_pago_do_cartao_e_a_fatura_so_da_venda()
        {
            int operadora = Pessoa("REDE", "CC");
            int conta = Conta(70108, "idcategoria", 2, "idcreddev", operadora, "idCartoesDaVenda", 808);
            Conta(70109, "idcategoria", 2, "idcreddev", operadora, "idCartoesDaVenda", 809, "nrfatura", 77);
            var contas = new cContas();

            Assert.Equal(0m, contas.getPagamentosCartaoOperadora(70108, operadora, 0, false));
            Assert.Equal(1m, contas.getPagamentosCartaoOperadora(70109, operadora, 0, false));
            Pagar(conta, 80m);
            Assert.Equal(80m, contas.getPagamentosCartaoOperadora(70108, operadora, 808, false));
            contas.fechaTransacao();
        }

        [Fact]
        public void gerarContasVenda_gera_o_prepagamento_convertido_o_irrf_e_o_iof_e_exige_o_tipo_de_titulo_do_iof()
        {
            Categorias();
            int receita = Pessoa("RECEITA FEDERAL", "FOR");
            Banco.Executar($"IF NOT EXISTS (SELECT 1 FROM parametroscontabeis WHERE IdUnidade = 702) INSERT INTO parametroscontabeis (IdUnidade, nForBonus, nForIRRF) VALUES (702, 0, {receita})");
            Banco.Executar("IF NOT EXISTS (SELECT 1 FROM moedas WHERE IdMoeda = 7010) BEGIN SET IDENTITY_INSERT moedas ON; INSERT INTO moedas (IdMoeda, dssigla, dsFatorConversao) VALUES (7010, 'USD', '*'); SET IDENTITY_INSERT moedas OFF END");
            int cliente = Pessoa("CLIENTE INTERNACIONAL");
            int hotel = Pessoa("HOTEL MIAMI", "FOR");
            Venda(70110, cliente, "idEmpresa", 702);
            Item(70110, 1, "NVALORIRRF", 15m, "NVALORIOF", 6.38m, "NVALORPREPAGTO", 100m, "IDMOEDAPREPAGTO", 7010, "NCAMBIOFORNECEDOR", 5.2m, "DDATAPREPAGTO", new DateTime(2026, 5, 8),
                "IDFORNECEDOR", hotel, "DSNOMEPRESTADOR", "HOTEL MIAMI BEACH");

            var venda = CarregarVenda(70110);
            var erro = Assert.Throws<Exception>(() => new cContas(venda.trasacao).gerarContasVenda(venda, Usuario));
            venda.cancelaTransacao();
            Assert.Equal("Não foi possível encontrar o parametro do tipo de titulo IOF", erro.Message);

            using (new Parametro("tptituloIOF", "12"))
            {
                GerarContas(70110);
            }

            var contas = Contas(70110);
            Assert.Equal(new object[] { "FATPAGARIRRF", "FATPAGARIOF", "PREPAGAMENTO" }, contas.Select(c => c["dsoperacao"]));
            Assert.Equal(new object[] { 15m, 6.38m, 520m }, contas.Select(c => c["vltitulo"]));
            Assert.Equal(new object[] { 15m, 6.38m, 100m }, contas.Select(c => c["vltitulomo"]));
            Assert.Equal(new object[] { 4, 12, 7 }, contas.Select(c => c["idtptitulo"]));
            Assert.Equal(new object[] { receita, receita, hotel }, contas.Select(c => c["idcreddev"]));
            Assert.Equal((7010, 5, new DateTime(2026, 5, 8), "HOTEL MIAMI BEACH"), ((int)contas[2]["idmoeda"], (int)contas[2]["idcategoria"], (DateTime)contas[2]["dtvencimento"], (string)contas[2]["PrestadorServico"]));
        }

        [Fact]
        public void gerarContasVenda_receptiva_inteira_gera_a_comissao_do_emissor_e_o_extra_a_receber_do_vendedor()
        {
            Categorias();
            int cliente = Pessoa("CLIENTE BALCAO");
            int interno = Pessoa("VENDEDOR DA CASA", "USUVI");
            int externo = Pessoa("VENDEDOR EXTERNO", "USUVE");
            Venda(70111, cliente, "nSistema", 1);
            Item(70111, 1, "IDEMISSORITEM", interno, "NCOMISSAOEMISSOR", 8m, "NQUANTIDADE", 2, "DDATARESERVA", new DateTime(2026, 5, 2));
            Item(70111, 2, "IDEMISSORITEM", externo, "TIPOVENDA", "EXTRA", "NTOTALITEM", 120m, "NPAGOCCCREDITO", 20m, "DATAAPRESENTACAO", new DateTime(2026, 6, 20));

            GerarContas(70111, true);

            var contas = Contas(70111);
            Assert.Equal(new object[] { "FATPAGAREMISSOR", "RECEBEREXTRA" }, contas.Select(c => c["dsoperacao"]));
            Assert.Equal(new object[] { 16m, 100m }, contas.Select(c => c["vltitulo"]));
            Assert.Equal(new object[] { interno, externo }, contas.Select(c => c["idcreddev"]));
            Assert.Equal(new object[] { 2, 1 }, contas.Select(c => c["tpconta"]));
            Assert.Equal(new object[] { 16, 16 }, contas.Select(c => c["idtptitulo"]));
            Assert.Equal(new object[] { new DateTime(2026, 5, 2), new DateTime(2026, 6, 20) }, contas.Select(c => c["dtvencimento"]));
        }

        [Fact]
        public void gerarContasRepasseReembolsoReceptivo_refaz_o_repasse_pago_do_item_reembolsado_com_seu_lancamento()
        {
            Categorias();
            int cliente = Pessoa("CLIENTE REEMBOLSO");
            Banco.Executar("IF NOT EXISTS (SELECT 1 FROM parametroscontabeis WHERE IdUnidade = 703) INSERT INTO parametroscontabeis (IdUnidade, nComRepasse) VALUES (703, 7001)");
            Venda(70112, cliente, "nSistema", 1, "idEmpresa", 703);
            int item = Item(70112, 1, "IDUNIDADE", 703, "NTOTALREPASSE", 45m, "NCOMISSAOREPASSE", 45m, "DATAAPRESENTACAO", new DateTime(2026, 6, 1));
            Item(70112, 2, "IDUNIDADE", 703, "NTOTALREPASSE", 30m);
            Pagar(Conta(70112, "idseqitens", 1, "dsoperacao", "FATPAGARREPASSE", "tpconta", 2, "vltitulo", 45m), 45m);
            int reembolso = 7112;
            Banco.Inserir("reembolsosreceptivos_itens", "iditem", item, "idreembolsosreceptivos", reembolso);

            var venda = CarregarVenda(70112);
            var contas = new cContas(venda.trasacao);
            var itens = contas.executaQuerySql("SELECT * FROM vendaitens WHERE IDVENDA = 70112 ORDER BY IDSEQITENS", false);
            int proxima = contas.gerarContasRepasseReembolsoReceptivo(venda, 1, itens, Usuario, 1, "0", 0, "", "2026-06-05", reembolso);
            venda.fechaTransacao();

            var estorno = Contas(70112).Single(c => c["idreembolsosreceptivos"] != null);
            Assert.Equal((1, 45m, new DateTime(2026, 6, 5), 1), ((int)estorno["tpconta"], (decimal)estorno["vltitulo"], (DateTime)estorno["dtvencimento"], (int)estorno["nrparcelas"]));
            Assert.Equal(2, proxima);
            var lancamento = Banco.Consultar("SELECT * FROM lancamentos WHERE idreembolsopago = " + reembolso).Single();
            Assert.Equal(("C", 45m, (int)estorno["idconta"], "FATPAGARREPASSE"), ((string)lancamento["dsoperacao"], (decimal)lancamento["vlvalor"], (int)lancamento["idconta"], (string)lancamento["dsoperacaocontas"]));
            Assert.Equal(7001, lancamento["idreduzido"]);
        }

        [Fact]
        public void gerarUpdateUnidadesItens_leva_a_unidade_do_emissor_aos_itens_suas_contas_e_lancamentos()
        {
            int emissor = Banco.Inserir("pessoas", "dsRazao", "EMISSOR FILIAL", "IDUNIDADE", 709);
            int item = Item(70113, 1, "IDEMISSORITEM", emissor);
            int conta = Conta(70113, "idseqitens", 1);
            int outra = Conta(70113, "idseqitens", 2);
            int lancamento = Banco.Inserir("lancamentos", "idvenda", 70113, "idItem", item, "idunidade", Unidade);

            var contas = new cContas();
            contas.gerarUpdateUnidadesItens(70113);
            contas.fechaTransacao();

            Assert.Equal(709, Banco.Consultar("SELECT IDUNIDADE FROM vendaitens WHERE IDITEM = " + item).Single()["IDUNIDADE"]);
            Assert.Equal((709, 709), ((int)LinhaConta(conta)["idunidade"], (int)LinhaConta(conta)["idempresa"]));
            Assert.Equal(Unidade, LinhaConta(outra)["idunidade"]);
            Assert.Equal(709, Banco.Consultar("SELECT idunidade FROM lancamentos WHERE idlancamento = " + lancamento).Single()["idunidade"]);
        }
    }
}
