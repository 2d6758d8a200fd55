using System;
using System.Collections.Generic;
using System.Linq;
using Seguranca;
using Xunit;
using static Tests.ConsultasCadastrosTests;

namespace Tests
{
    public class ReembolsosTests
    {
        private static object[] Campos(Dictionary<string, object> linha, params string[] colunas) => colunas.Select(c => linha[c]).ToArray();

        /// <summary>A receptive sale of a client with its main passenger.</summary>
        private static int VendaReceptiva(int idVenda, string cliente)
        {
            int idCliente = Banco.Inserir("pessoas", "dsrazao", cliente);
            Banco.Inserir("vendames", "idVenda", idVenda, "idCliente", idCliente, "nSituacao", 1);
            Banco.Inserir("paxreceptivo", "idVenda", idVenda, "nmPax", "PAX DE " + cliente, "flPrincipal", "SIM");
            return idCliente;
        }

        [Fact]
        public void buscarReembolsosReceptivos_lista_os_pedidos_da_venda_com_quem_pediu_e_o_cliente()
        {
            VendaReceptiva(12301, "CLIENTE REEMBOLSO");
            int usuario = Banco.Inserir("usuarios", "nmusuario", "atendente");
            int pedido = Banco.Inserir("reembolsosreceptivos", "idvenda", 12301, "idusuariosolicitou", usuario, "status", 1, "formadevolucao", 5, "dtDataReemboso", "2032-09-15",
                "valorreembolsado", "120.00", "pagto_caixa", "1");
            Banco.Inserir("reembolsosreceptivos", "idvenda", 12301, "idusuariosolicitou", usuario, "status", 0, "dtDataReemboso", "2032-09-16");

            var rr = new cReembolsoReceptivo();
            var lista = rr.buscarReembolsosReceptivos("12301", 0, "2032-09-01", "2032-09-30");
            Assert.Equal(new object[] { pedido, "15/09/2032", "atendente", "Pix", "CLIENTE REEMBOLSO", "PAX DE CLIENTE REEMBOLSO", "1", "0", 0 },
                Campos(lista.Single(), "idreembolsosreceptivos", "dtDataReemboso", "quemSolicitou", "nomeFormaDevolucao", "cliente", "nmpax", "pagto_caixa", "pagto_pix_deposito", "idconta"));
            Assert.Empty(rr.buscarReembolsosReceptivos("12301", 2));
            Assert.Empty(rr.buscarReembolsosReceptivos("abc", 0));
            rr.fechaTransacao();
        }

        [Fact]
        public void Status_do_reembolso_so_itens_livres_se_reembolsam_validarStatus_acha_os_pedidos_e_a_atualizacao_marca_os_itens()
        {
            VendaReceptiva(12311, "CLIENTE STATUS");
            Banco.Inserir("parametro", "nmparametro", "idStatusReembolsoSolicitado", "vlparametro", "7");
            Banco.Inserir("parametro", "nmparametro", "idStatusReembolsoAprovacao", "vlparametro", "8");
            int solicitado = Banco.Inserir("vendaitens", "IDVENDA", 12311, "IDSEQITENS", 1, "IDSTATUSSERVICO", 7, "TIPOVENDA", "FATURADO");
            int livre = Banco.Inserir("vendaitens", "IDVENDA", 12311, "IDSEQITENS", 2, "TIPOVENDA", "FATURADO", "NTOTALITEM", 150m, "IDMOEDA", 1);
            int pedido = Banco.Inserir("reembolsosreceptivos", "idvenda", 12311, "status", 1);
            int noPedido = Banco.Inserir("vendaitens", "IDVENDA", 12311, "IDSEQITENS", 3, "TIPOVENDA", "EXTRA");
            Banco.Inserir("reembolsosreceptivos_itens", "iditem", noPedido, "idreembolsosreceptivos", pedido);

            var rr = new cReembolsoReceptivo();
            var livres = rr.buscarVendaItens(12311, false, false);
            Assert.Equal(new object[] { livre, "FAT", "150,00" }, Campos(livres.Single(), "idItem", "TIPOVENDA", "TOTALITEM"));
            Assert.Empty(rr.buscarVendaItens(12311, true, false));
            Assert.Equal("7", rr.validarStatus(12311, 1).Single()["vlparametro"]);
            Assert.Empty(rr.validarStatus(12311, 2));

            rr.atualizaItensDoReembolsoReceptivo(rr, 8, 1, pedido, 12311);
            Assert.Equal("8", rr.validarStatus(12311, 3).Single()["vlparametro"]);
            rr.fechaTransacao();
            Assert.Equal(new object[] { 8, 1 }, Banco.Consultar("SELECT IDSTATUSSERVICO, flcancelado FROM vendaitens WHERE IDITEM = " + noPedido).Single().Values.ToArray());
            Assert.Equal(7, Banco.Consultar("SELECT IDSTATUSSERVICO FROM vendaitens WHERE IDITEM = " + solicitado).Single()["IDSTATUSSERVICO"]);
        }

        [Fact]
        public void Itens_e_paxs_do_reembolso_somam_o_item_novo_ao_original_e_marcam_os_paxs_reembolsados()
        {
            VendaReceptiva(12321, "CLIENTE ITENS");
            int original = Banco.Inserir("vendaitens", "IDVENDA", 12321, "IDSEQITENS", 1, "NADT", 2, "NCHD", 1, "NCOLO", 0, "NMIDADE", 0, "RED", 0, "NQUANTIDADE", 3,
                "NTOTALITEM", 300m, "NTOTALITEMMO", 300m, "NTOTALNET", 200m, "NTOTALNETMO", 200m, "NTOTALREPASSE", 0m, "NTOTALREPASSEMO", 0m, "TIPOVENDA", "FATURADO", "DSAUTORIZACAO", "A1");
            int novo = Banco.Inserir("vendaitens", "IDVENDA", 12321, "IDSEQITENS", 2, "NADT", -1, "NCHD", 0, "NCOLO", 0, "NMIDADE", 0, "RED", 0, "NQUANTIDADE", 1,
                "NTOTALITEM", -100m, "NTOTALITEMMO", -100m, "NTOTALNET", -60m, "NTOTALNETMO", -60m, "NTOTALREPASSE", 0m, "NTOTALREPASSEMO", 0m, "TIPOVENDA", "FATURADO", "DSAUTORIZACAO", "B2");
            int pedido = Banco.Inserir("reembolsosreceptivos", "idvenda", 12321, "status", 2, "dtDataReemboso", "2032-10-01");
            Banco.Inserir("reembolsosreceptivos_itens", "iditem", novo, "idreembolsosreceptivos", pedido, "idItemOriginal", original);
            int paxFica = Banco.Inserir("vendapax", "idVenda", 12321, "IDITEM", original, "idSeqItens", 1, "idSeqPax", 1, "dsNome", "ANA", "dsTipoPax", "ADT");
            int paxSai = Banco.Inserir("vendapax", "idVenda", 12321, "IDITEM", original, "idSeqItens", 1, "idSeqPax", 2, "dsNome", "RUI", "dsTipoPax", "ADT");
            Banco.Inserir("reembolsosreceptivos_paxs", "idreembolsosreceptivos", pedido, "idvenda", 12321, "idvendapax", paxSai, "iditem", novo, "iditemoriginal", original,
                "idseqitensoriginal", 1, "idSeqPaxoriginal", 2, "tipopax", "ADT");

            var rr = new cReembolsoReceptivo();
            var soma = rr.getItensDoReembolso(12321, pedido).Single();
            Assert.Equal(new object[] { original, novo, 1, 200m, 140m, 2 }, Campos(soma, "IDITEMORIGINAL", "IDITEM", "NADT", "NTOTALITEM", "NTOTALNET", "NPAX"));
            var par = rr.buscarItensVendaPorIDReembolsoIDVenda(12321, pedido).Single();
            Assert.Equal(new object[] { novo, original, -100m, 300m }, Campos(par, "IDITEM_NOVO", "IDITEM_ORIGINAL", "NTOTALITEM_NOVO", "NTOTALITEM_ORIGINAL"));
            Assert.Equal(new[] { "ANA:", "RUI:#c0d6e4" }, rr.getPaxPorVendaItem(12321, "1, 'x'", pedido).Select(p => $"{p["dsNome"]}:{p["paxReembolsados"]}").OrderBy(s => s));
            Assert.Equal(new object[] { paxSai, "B2" }, Campos(rr.getPaxPorReembolsoReceptivo(12321, pedido).Single(), "idVendaPax", "DSAUTORIZACAO"));
            Assert.Equal("RUI", Linhas(rr.getNovosPaxsDoReembolso(12321, pedido)).Single()["dsNome"]);
            Assert.Equal(" B2", rr.getAutorizacaoVendaItens(12321, pedido).Single()["DSAUTORIZACAO"]);
            var comReembolso = rr.getPaxesParaReembolso(12321, false, true, "");
            Assert.Equal(new[] { "1:REEMB.:01/10/2032", "2::" }, comReembolso.Select(i => $"{i["IDSEQITENS"]}:{i["dsStatus"]}:{i["dtDataReemboso"]}").OrderBy(s => s));
            Assert.Equal(new[] { 2 }, rr.getPaxesParaReembolso(12321, false, false, original.ToString()).Select(i => (int)i["IDSEQITENS"]));
            Assert.Equal(new[] { "1:", "2:REEMBOLSADO" }, rr.buscarVendaItensTodosStatus(12321, false, true).Select(i => $"{i["IDSEQITENS"]}:{i["nStatus"]}").OrderBy(s => s));
            rr.fechaTransacao();
        }
    }
}
