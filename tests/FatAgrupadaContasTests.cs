/*
 * Exercises the grouped-invoice class against a test database. The tests seed rows with
 * Banco.Inserir, call one or more cFatAgrupadaContas methods, and check the returned tables or the
 * ledger entries written. The posting tests work in one of two ways: they run the SQL batch
 * returned by reContabilizaContasAgrupada through Banco.Executar, or they commit a cLancamentos or
 * Banco transaction with fechaTransacao, and then read lancamentos back through the local helpers.
 * The query tests compare balances traced from the seeded titles, payments and passenger rows,
 * grouped per currency, title, sale or person. The row helpers Linha, Linhas and Ids come from
 * ConsultasCadastrosTests through the static using.
 */
using System;
using System.Data;
using System.Linq;
using Seguranca;
using Xunit;
using static Tests.ConsultasCadastrosTests;

namespace Tests
{
    public class FatAgrupadaContasTests
    {
        private static int ContaContabil(string codigo, int flexterno = 0) =>
            Banco.Inserir("contascontabeis", "dscodcontabil", codigo, "nmcontacontabil", "CONTA " + codigo, "flexterno", flexterno);

        /// <summary>
        /// Projects an entry to operation, value, idreduzido, the account code stored in
        /// idcontacontabil, the external person and the complement, in that order, so one
        /// Assert.Equal compares a whole entry.
        /// </summary>
        private static object[] Lancamento(DataRow l) =>
            new object[] { l["dsoperacao"], l["vlvalor"], l["idreduzido"], l["idcontacontabil"], l["idexterno"], l["dscomplemento"] };

        /// <summary>
        /// The where text is pasted into the SQL as given. Ordering by idlancamento makes the array
        /// follow insertion order, which the positional asserts below rely on.
        /// </summary>
        private static DataRow[] Lancamentos(string where) =>
            Linhas(new Banco("lancamentos").executaQuerySql("SELECT * FROM lancamentos WHERE " + where + " ORDER BY idlancamento"));

        /// <summary>
        /// A payable of 200 in currency 2, booked as 1000, is paid under a grouped invoice at 5.2
        /// for 1040 on the bank account. Its row comes from RecontabilFatAgrupadaContas over the
        /// payment day and feeds the posting call, whose returned batch is run as SQL.
        /// </summary>
        [Fact]
        public void reContabilizaContasAgrupada_da_linha_da_recontabilizacao_lanca_a_baixa_e_a_diferenca_de_cambio()
        {
            int banco = ContaContabil("1.1.11.01");
            int fornecedores = ContaContabil("2.1.11.01", 1);
            int difCambio = ContaContabil("3.9.11.01");
            // Registers difCambio as the exchange-difference account of unit 1101, which is the
            // title's unit; the second entry is expected on that account.
            Banco.Inserir("parametroscontabeis", "IdUnidade", 1101, "nDifeCambio", difCambio);
            int hotel = Banco.Inserir("pessoas", "dsrazao", "HOTEL PRAIA");
            // CONTA1 holds the bank account id as text, in the same form as the posting call's
            // seventh argument.
            int fatura = Banco.Inserir("fatagrupadacontas", "CONTA1", banco.ToString(), "DSFATURACONFERENCIA", "11001");
            int conta = Banco.Inserir("contas", "idtitulo", 11001, "idparcela", 1, "tpconta", 2, "flprovisao", 0, "idcreddev", hotel,
                "idunidade", 1101, "idempresa", 1101, "idmoeda", 2, "vltitulo", 1000m, "vltitulomo", 200m, "idpartida", fornecedores,
                "dtemissao", "2026-03-01", "dsobservacao", "DIARIAS");
            Banco.Inserir("pagamentos", "idconta", conta, "Idfatagrupada", fatura, "ddata", "2026-03-10", "nvalor", 1040m, "nvalormo", 200m,
                "ntaxacambio", 5.2m, "nconta", banco);

            var fat = new cFatAgrupadaContas();
            // Linha picks this title's row out of the recontabilization result; its vlcambio is
            // passed back into the posting call below.
            DataRow titulo = Linha(fat.RecontabilFatAgrupadaContas("2026-03-10", "2026-03-10"), "idconta", conta);
            // The contra account is left empty: the exchange entry then records 0, as the closing entry does.
            Banco.Executar(fat.reContabilizaContasAgrupada(fatura, titulo, 1, 0, "", (decimal)titulo["vlcambio"], banco.ToString(), "1.1.11.01", "").ToString());

            var lancamentos = Lancamentos("IdFatAgrupada = " + fatura);
            // The closing entry goes on the bank account passed in, for the full local value 1000,
            // with the creditor as external person and the complement built from
            // idtitulo.idparcela.
            Assert.Equal(new object[] { "D", 1000m, banco, "1.1.11.01", hotel, "TITULO Nº 11001.1" }, Lancamento(lancamentos[0]));
            // saldo 1000 less saldomo 200 at 5.2 is -40: an exchange loss, debited on the exchange-difference account.
            Assert.Equal(new object[] { "D", 40m, difCambio, "3.9.11.01", 0, "TITULO Nº 11001.1,DIFERENCA CAMBIO" }, Lancamento(lancamentos[1]));
            // Exactly two entries: the closing one and the exchange one.
            Assert.Equal(2, lancamentos.Length);
            // Both entries carry the payment's day as movement date, although the date argument
            // was passed empty.
            Assert.All(lancamentos, l => Assert.Equal(new DateTime(2026, 3, 10), l["dtmovimento"]));
            // The title's dsobservacao reaches dscomplementoII on every entry.
            Assert.All(lancamentos, l => Assert.Equal("DIARIAS", l["dscomplementoII"]));
            // The exchange entry has contra account 0 and the title's idpartida as auxiliary
            // contra.
            Assert.Equal(new object[] { 0, fornecedores }, new[] { lancamentos[1]["idreduzidocpartida"], lancamentos[1]["idreduzidocpartidaAuxiliar"] });

            // Seeds a passenger-payment row with the rate for this invoice.
            // getFatAgrupadaContasPax then returns one row combining the invoice's fields with
            // VALORCAMBIO.
            Banco.Inserir("pagamentospax", "IdFatAgrupada", fatura, "valorcambio", 5.2m);
            var fatAgrupada = Linhas(new cFatAgrupadaContas().getFatAgrupadaContasPax(fatura.ToString())).Single();
            Assert.Equal(new object[] { "11001", banco.ToString(), 5.2m }, new[] { fatAgrupada["DSFATURACONFERENCIA"], fatAgrupada["CONTA1"], fatAgrupada["VALORCAMBIO"] });
        }

        /// <summary>
        /// A local-currency provisioned payable with a 60/40 split over units 1103 and 1104 and a
        /// late fee of 15 (vltaxacobranca). It is posted with no grouped invoice (first argument 0)
        /// and a day-first date string.
        /// </summary>
        [Fact]
        public void reContabilizaContasAgrupada_de_titulo_marcado_com_rateio_e_juros_lanca_um_par_por_rateio_a_baixa_e_os_juros()
        {
            int despesa = ContaContabil("4.1.11.02");
            int fornecedores = ContaContabil("2.1.11.02", 1);
            int juros = ContaContabil("3.9.11.02");
            int difCambio = ContaContabil("3.9.11.03");
            Banco.Inserir("parametroscontabeis", "IdUnidade", 1102, "nJurosRec", juros, "nDifeCambio", difCambio);
            int guia = Banco.Inserir("pessoas", "dsrazao", "GUIA SERRA");
            int conta = Banco.Inserir("contas", "idtitulo", 11002, "idparcela", 2, "tpconta", 2, "flprovisao", 1, "idcreddev", guia,
                "idunidade", 1102, "idempresa", 1102, "idmoeda", 1, "vltitulo", 1000m, "vltitulomo", 1000m, "vltaxacobranca", 15m,
                "idpartida", fornecedores, "idcontrapartida", despesa, "dtemissao", "2026-04-01");
            // The split percentages give the values of the two debit/credit pairs below: 1000 ×
            // 60% = 600 and 1000 × 40% = 400.
            Banco.Inserir("rateioscontas", "idconta", conta, "idunidade", 1103, "vlPercentual", 60m);
            Banco.Inserir("rateioscontas", "idconta", conta, "idunidade", 1104, "vlPercentual", 40m);

            var fat = new cFatAgrupadaContas();
            // The id list also holds an id with no title, so Single checks that only existing
            // titles come back.
            DataRow titulo = Linhas(fat.getSaldoPorConta(conta + ",999999", false)).Single();
            // The fourth argument, 11002, is the same value asserted as idpagamento on every
            // entry; the rate is 0 and the account "0".
            Banco.Executar(fat.reContabilizaContasAgrupada(0, titulo, 1, 11002, "15/04/2026", 0, "0", "", "").ToString());

            var lancamentos = Lancamentos("idconta = " + conta);
            Assert.Equal(new[]
            {
                new object[] { "D", 600m, despesa, "4.1.11.02", 0, "TITULO Nº 11002.2 GUIA SERRA" },
                new object[] { "C", 600m, fornecedores, "2.1.11.02", guia, "TITULO Nº 11002.2 GUIA SERRA" },
                new object[] { "D", 400m, despesa, "4.1.11.02", 0, "TITULO Nº 11002.2 GUIA SERRA" },
                new object[] { "C", 400m, fornecedores, "2.1.11.02", guia, "TITULO Nº 11002.2 GUIA SERRA" },
                // The closing entry takes the account the last split left: the title's own (idpartida).
                new object[] { "D", 1000m, fornecedores, "2.1.11.02", guia, "TITULO Nº 11002.2" },
                // The late fee replaces the exchange entry, on the late-fee account.
                new object[] { "D", 15m, juros, "3.9.11.02", 0, "TITULO Nº 11002.2,JUROS DE MORA" },
            }, lancamentos.Select(Lancamento));
            // Each split pair is posted on the split's unit, while the closing and late-fee
            // entries go on the title's unit 1102.
            Assert.Equal(new object[] { 1103, 1103, 1104, 1104, 1102, 1102 }, lancamentos.Select(l => l["idunidade"]));
            Assert.All(lancamentos, l => Assert.Equal(11002, l["idpagamento"]));
            // The day-first date argument becomes the movement date of every entry.
            Assert.All(lancamentos, l => Assert.Equal(new DateTime(2026, 4, 15), l["dtmovimento"]));
        }

        /// <summary>
        /// The last argument is a dotted account code, where the other posting calls pass an empty
        /// string. The call has to throw FormatException rather than hand back a batch to run.
        /// </summary>
        [Fact]
        public void reContabilizaContasAgrupada_recusa_conta_nao_numerica_sem_devolver_lote()
        {
            Banco.Inserir("parametroscontabeis", "IdUnidade", 1105, "nDifeCambio", ContaContabil("3.9.11.06"));
            int conta = Banco.Inserir("contas", "idtitulo", 11003, "idparcela", 1, "tpconta", 1, "flprovisao", 0, "idunidade", 1105,
                "idempresa", 1105, "idmoeda", 2, "vltitulo", 520m, "vltitulomo", 100m, "dtemissao", "2026-04-01");
            var fat = new cFatAgrupadaContas();
            DataRow titulo = Linhas(fat.getSaldoPorConta(conta.ToString(), false)).Single();

            Assert.Throws<FormatException>(() => fat.reContabilizaContasAgrupada(11003, titulo, 1, 0, "2026-04-20", 5m, "0", "", "1.1.01"));
        }

        /// <summary>
        /// This routine receives a cLancamentos owned by the test, which commits it with
        /// fechaTransacao before the entries are read back by invoice.
        /// </summary>
        [Fact]
        public void reContabiliza_bkp21112021_grava_a_baixa_na_conta_da_categoria()
        {
            int receita = ContaContabil("3.1.11.04");
            // The expected settlement account is the category's ledger account, not one set on the
            // title.
            int categoria = Banco.Inserir("tipocategoria", "idcontacontabil", receita, "siglatpcategoria", "REC");
            int cliente = Banco.Inserir("pessoas", "dsrazao", "AGENCIA CENTRO");
            int conta = Banco.Inserir("contas", "idtitulo", 11004, "idparcela", 1, "tpconta", 1, "flprovisao", 0, "idcreddev", cliente,
                "idunidade", 1106, "idempresa", 1106, "idmoeda", 1, "vltitulo", 350m, "vltitulomo", 350m, "idcategoria", categoria,
                "idvenda", 11004, "dtemissao", "2026-04-01", "dsobservacao", "SALDO DA VENDA");
            // This invoice has no CONTA1, and the single entry still lands on the category
            // account.
            int fatura = Banco.Inserir("fatagrupadacontas", "DSFATURACONFERENCIA", "11004");
            var fat = new cFatAgrupadaContas();
            DataRow titulo = Linhas(fat.getSaldoPorConta(conta.ToString(), false)).Single();

            var lancamentos = new cLancamentos();
            fat.reContabiliza_bkp21112021(lancamentos, fatura, titulo, 1, 0, "2026-04-22", 1m);
            lancamentos.fechaTransacao();

            var lancamento = Lancamentos("IdFatAgrupada = " + fatura).Single();
            // One credit for the full 350 on the category account, with the client as external
            // person, and no other entry for this invoice.
            Assert.Equal(new object[] { "C", 350m, receita, "3.1.11.04", cliente, "TITULO Nº 11004.1" }, Lancamento(lancamento));
            // idvenda and the observation come from the title, and the movement date from the date
            // argument.
            Assert.Equal(new object[] { 11004, "SALDO DA VENDA", new DateTime(2026, 4, 22) }, new[] { lancamento["idvenda"], lancamento["dscomplementoII"], lancamento["dtmovimento"] });
        }
        /// <summary>
        /// Inserts a minimal title with parcel 1, no provision, a fixed emission day and the unit
        /// used as company too; returns its idconta.
        /// </summary>
        private static int Titulo(int idtitulo, int tpconta, int idmoeda, decimal vltitulo, decimal vltitulomo, int idunidade) =>
            Banco.Inserir("contas", "idtitulo", idtitulo, "idparcela", 1, "tpconta", tpconta, "flprovisao", 0, "idmoeda", idmoeda,
                "vltitulo", vltitulo, "vltitulomo", vltitulomo, "idunidade", idunidade, "idempresa", idunidade, "dtemissao", "2026-05-01");

        /// <summary>
        /// Balances are vltitulo and vltitulomo less payments. The totals add receivables (tpconta
        /// 1) and subtract payables (tpconta 2), separately for each currency.
        /// </summary>
        [Fact]
        public void total_marcado_soma_por_moeda_os_saldos_dos_titulos_marcados_a_receber_positivos_e_a_pagar_negativos()
        {
            int receber = Titulo(11021, 1, 1, 500m, 500m, 1107);
            // Partial payment: 500 − 200 leaves 300 on both balances.
            Banco.Inserir("pagamentos", "idconta", receber, "ddata", "2026-05-02", "nvalor", 200m, "nvalormo", 200m);
            int pagar = Titulo(11022, 2, 1, 120m, 120m, 1107);
            int dolar = Titulo(11023, 2, 2, 520m, 100m, 1107);
            // Unmarked title: its 999 must not reach any total.
            Titulo(11024, 1, 1, 999m, 999m, 1107);
            // The list mixes ", " and "," between ids, so both separators have to be accepted.
            string marcados = receber + ", " + pagar + "," + dolar;
            var fat = new cFatAgrupadaContas();

            var porConta = fat.getSaldoPorConta(marcados, false);
            // One row per marked title, in idconta order.
            Assert.Equal(new[] { receber, pagar, dolar }, Ids(porConta, "idconta"));
            Assert.Equal(new object[] { 300m, 300m }, new[] { Linha(porConta, "idconta", receber)["saldo"], Linha(porConta, "idconta", receber)["saldomo"] });
            // The unpaid dollar payable keeps 520 and 100, unsigned at the per-title level.
            Assert.Equal(new object[] { 520m, 100m }, new[] { Linha(porConta, "idconta", dolar)["saldo"], Linha(porConta, "idconta", dolar)["saldomo"] });

            var totais = Linhas(fat.getSaldoContasContas(marcados));
            // One total per currency, ordered by idmoeda.
            Assert.Equal(new[] { 1, 2 }, totais.Select(t => (int)t["idmoeda"]));
            // Currency 1: 300 receivable − 120 payable = 180, over two titles.
            Assert.Equal(new object[] { 2, 180m, 180m }, new[] { totais[0]["qtdtitulos"], totais[0]["saldo"], totais[0]["saldomo"] });
            // Currency 2: the payable alone, negated to −520 and −100.
            Assert.Equal(new object[] { 1, -520m, -100m }, new[] { totais[1]["qtdtitulos"], totais[1]["saldo"], totais[1]["saldomo"] });
        }

        /// <summary>
        /// Three titles of one client. Two are settled under an invoice paid in an earlier year,
        /// and one under a recent invoice.
        /// </summary>
        [Fact]
        public void ListaTitulo_e_getBaixas_trazem_os_titulos_e_as_baixas_das_faturas_agrupadas()
        {
            int cliente = Banco.Inserir("pessoas", "dsrazao", "CLIENTE 2014");
            int antiga = Banco.Inserir("fatagrupadacontas", "DSFATURACONFERENCIA", "11031");
            int nova = Banco.Inserir("fatagrupadacontas", "DSFATURACONFERENCIA", "11032");
            int a = Titulo(11031, 1, 1, 100m, 100m, 1108), b = Titulo(11032, 1, 1, 80m, 80m, 1108), c = Titulo(11033, 1, 1, 60m, 60m, 1108);
            Banco.Executar("UPDATE contas SET idcreddev = " + cliente + " WHERE idconta IN (" + a + "," + b + "," + c + ")");
            Banco.Inserir("pagamentos", "idconta", a, "Idfatagrupada", antiga, "ddata", "2014-05-10", "nvalor", 100m, "nvalormo", 100m);
            Banco.Inserir("pagamentos", "idconta", b, "Idfatagrupada", antiga, "ddata", "2014-05-10", "nvalor", 80m, "nvalormo", 80m);
            Banco.Inserir("pagamentos", "idconta", c, "Idfatagrupada", nova, "ddata", "2026-05-10", "nvalor", 60m, "nvalormo", 60m);
            var fat = new cFatAgrupadaContas();

            // Returns the ids of the titles paid under the invoice, comma-joined without spaces;
            // an invoice with no payments gives an empty string.
            Assert.Equal(a + "," + b, fat.ListaTitulo(antiga));
            Assert.Equal("", fat.ListaTitulo(999999));
            // The first argument "0" leaves the invoice unfiltered, and the range covers only the
            // earlier year.
            var baixas = new cFatAgrupadaContas().getBaixas("0", cliente.ToString(), "2014-01-01", "2014-12-31");
            var baixa = Linha(baixas, "IdFatAgrupada", antiga);
            // The older invoice shows a count of 2 and vlpago 100 + 80 = 180.
            Assert.Equal(new object[] { "11031", cliente, 2, 180m }, new[] { baixa["DSFATURACONFERENCIA"], baixa["idpessoa"], baixa["qtdtitulos"], baixa["vlpago"] });
            // The recent invoice's payment falls outside the range.
            Assert.DoesNotContain(nova, Ids(baixas, "IdFatAgrupada"));
            // Naming the invoice and widening the range returns that invoice alone.
            Assert.Equal(new[] { nova }, Ids(new cFatAgrupadaContas().getBaixas(nova.ToString(), cliente.ToString(), "2014-01-01", "2026-12-31"), "IdFatAgrupada"));
        }

        /// <summary>
        /// Inserts a passenger row with a fixed surname and a first name ending in the pax
        /// sequence, then appends any extra column/value pairs to the insert.
        /// </summary>
        private static int Pax(int idVenda, int idSeqItens, int idSeqPax, params object[] colunasEValores) =>
            Banco.Inserir("vendapax", new object[] { "idVenda", idVenda, "idSeqItens", idSeqItens, "idSeqPax", idSeqPax, "dsSobrenome", "SILVA", "dsNome", "ANA" + idSeqPax }
                .Concat(colunasEValores).ToArray());

        /// <summary>
        /// Item 1 is in currency 2 (net 400 for 2 pax, supplier rate 5, commission 30), item 2 in
        /// currency 1 (net 300 for 1 pax, prepaid 100). p2 already has 50 paid, and p1 is tied to
        /// supplier invoice 11041.
        /// </summary>
        [Fact]
        public void TOTAL_MARCADO_FATAGRUPADA_PAX_soma_o_a_pagar_dos_passageiros_marcados_por_moeda_com_a_comissao_quando_recebida_depois()
        {
            int hotel = Banco.Inserir("pessoas", "dsrazao", "RESORT LAGO");
            Banco.Inserir("vendames", "idVenda", 11041, "idEmpresa", 1109, "nSituacao", 2);
            Banco.Inserir("vendaitens", "IDVENDA", 11041, "IDSEQITENS", 1, "IDFORNECEDOR", hotel, "IDMOEDACOB", 2, "NTOTALNETCOB", 400m, "NPAX", 2,
                "NCOMISSAOEMPRESACOB", 30m, "NCAMBIOFORNECEDOR", 5m);
            Banco.Inserir("vendaitens", "IDVENDA", 11041, "IDSEQITENS", 2, "IDFORNECEDOR", hotel, "IDMOEDACOB", 1, "NTOTALNETCOB", 300m, "NPAX", 1,
                "NVALORPREPAGTOCOB", 100m);
            int p1 = Pax(11041, 1, 1, "idcontafatura", 11041), p2 = Pax(11041, 1, 2, "VLPARCIALCOB", 50m), p3 = Pax(11041, 2, 1);
            string marcados = p1 + "," + p2 + "," + p3;
            var fat = new cFatAgrupadaContas();

            var totais = Linhas(fat.getSaldoContaPax(marcados, 0, 0, false));
            // Currency 1: p3 owes 300 − 100 prepaid = 200, the same in original terms.
            Assert.Equal(new object[] { 1, 1, 200m, 200m }, new[] { totais[0]["MoedaCobranca"], totais[0]["QtdePax"], totais[0]["Apagar"], totais[0]["ApagarOriginal"] });
            // Currency 2: p1 owes 400 / 2 = 200 and p2 owes 200 − 50 = 150, for a total of 350; at
            // the supplier rate, 350 × 5 = 1750.
            Assert.Equal(new object[] { 2, 2, 350m, 1750m }, new[] { totais[1]["MoedaCobranca"], totais[1]["QtdePax"], totais[1]["Apagar"], totais[1]["ApagarOriginal"] });
            // With the third argument 1 and currency 2, Apagar rises from 350 to 410, which is 60
            // more across the two passengers.
            var emDolar = Linhas(fat.getSaldoContaPax(marcados, 1, 2, false)).Single();
            Assert.Equal(new object[] { 2, 410m }, new[] { emDolar["QtdePax"], emDolar["Apagar"] });

            // Without an invoice filter, all three marked passengers come back.
            Assert.Equal(new[] { p1, p2, p3 }, Ids(fat.getTitulosMarcadosFatAgrupadaPax(marcados, 0, false, 0), "idVendaPax"));
            // Filtering by invoice 11041 keeps only p1: 200 plus the 30 commission gives 230, and
            // 230 × 5 = 1150.
            var daFatura = Linhas(fat.getTitulosMarcadosFatAgrupadaPax(marcados, 1, false, 11041)).Single();
            Assert.Equal(new object[] { p1, 230m, 1150m, hotel }, new[] { daFatura["idVendaPax"], daFatura["Apagar"], daFatura["ApagarOriginal"], daFatura["idfornecedor"] });
        }

        /// <summary>
        /// Pays the passengers of conference invoice 11051 inside one transaction. The two at
        /// supplier status 2 are settled and the one already at status 1 is left alone. The pay
        /// rate of 5.2 against supplier rate 5 produces an exchange entry.
        /// </summary>
        [Fact]
        public void incluiPagamentoPaxPagamentoFatura_baixa_os_passageiros_conferidos_da_fatura_grava_o_pagamento_e_o_lancamento()
        {
            int fornecedores = ContaContabil("2.1.11.05", 1);
            int difCambio = ContaContabil("3.9.11.05");
            // Unit 1110 supplies the supplier account (nFornece) and the exchange account that the
            // entries are expected on.
            Banco.Inserir("parametroscontabeis", "IdUnidade", 1110, "idempresa", 1110, "nFornece", fornecedores, "nDifeCambio", difCambio);
            int hotel = Banco.Inserir("pessoas", "dsrazao", "POUSADA MAR");
            Banco.Inserir("vendames", "idVenda", 11051, "idEmpresa", 1110, "idCentroCusto", 3, "IdPacote", 7, "nSituacao", 2);
            Banco.Inserir("vendaitens", "IDVENDA", 11051, "IDSEQITENS", 1, "IDFORNECEDOR", hotel, "IDMOEDACOB", 2, "NTOTALNETCOB", 200m, "NPAX", 1,
                "NCAMBIOFORNECEDOR", 5m);
            Banco.Inserir("vendaitens", "IDVENDA", 11051, "IDSEQITENS", 2, "IDFORNECEDOR", hotel, "IDMOEDACOB", 1, "NTOTALNETCOB", 300m, "NPAX", 1);
            int dolar = Pax(11051, 1, 1, "dsfaturaconferencia", "11051", "nStatusFornecedor", 2, "nStatusFornecedorComissao", 2);
            // Already tied to grouped invoice 999: the payment keeps that id and sets only the
            // commission invoice.
            int real = Pax(11051, 2, 1, "dsfaturaconferencia", "11051", "nStatusFornecedor", 2, "nStatusFornecedorComissao", 2, "idFatAgrupada", 999);
            // Already paid and linked to invoice 11052; it is expected untouched and without a
            // pagamentospax row.
            int pago = Pax(11051, 2, 2, "dsfaturaconferencia", "11051", "nStatusFornecedor", 1, "idcontafatura", 11052, "idcontafaturacomissao", 11052);
            int fatura = Banco.Inserir("fatagrupadacontas", "DSFATURACONFERENCIA", "11051");

            using (var banco = new Banco("vendapax"))
            {
                // The same transaction is passed to every call, so the commission checks below run
                // on its writes before fechaTransacao commits them.
                var t = banco.trasacao;
                new cFatAgrupadaContas(t).incluiPagamentoPaxPagamentoFatura(t, "", 0, "11051", 0, 5.2m, fatura, 1, "2026-05-05", 0, 11051);
                Assert.Equal(1, new cFatAgrupadaContas(t).buscarfaturacomissaoPagamentoFatura(t, 11051));
                Assert.Equal(0, new cFatAgrupadaContas(t).buscarfaturacomissaoPagamentoFatura(t, 11052));
                banco.fechaTransacao();
            }

            var pax = Banco.Consultar("SELECT idVendaPax, nStatusFornecedor, nStatusFornecedorComissao, nCambioBaixado, idFatAgrupada, idFatAgrupadaComissao FROM vendapax WHERE idVenda = 11051 ORDER BY idVendaPax");
            // Dollar passenger: both statuses set to 1, rate 5.2 recorded, and both invoice ids
            // set to the new grouped invoice.
            Assert.Equal(new object[] { dolar, 1, 1, 5.2m, fatura, fatura }, pax[0].Values);
            Assert.Equal(new object[] { real, 1, 1, 5.2m, 999, fatura }, pax[1].Values);
            Assert.Equal(new object[] { pago, 1, null, null, null, null }, pax[2].Values);

            var pagamentos = Banco.Consultar("SELECT idVendaPax, nvalor, Apagar, ApagarOriginal, ncambio, ValorNetCambeado, nDiferencaCambio, IdFatAgrupada, idPagamento, dsfaturaconferencia FROM pagamentospax WHERE idvenda = 11051 ORDER BY idVendaPax");
            // At the supplier rate 5, 200 is 1000; at 5.2 it is 1040. The difference of 40 is
            // stored here and posted below.
            Assert.Equal(new object[] { dolar, 200m, 200m, 1000m, 5.2m, 1040m, 40m, fatura, 11051, "11051" }, pagamentos[0].Values);
            // Currency 1 has no rate, a netted value of 300 and no difference.
            Assert.Equal(new object[] { real, 300m, 300m, 300m, 0m, 300m, 0m, fatura, 11051, "11051" }, pagamentos[1].Values);
            // Exactly two payment rows: the already paid passenger gets none.
            Assert.Equal(2, pagamentos.Count);

            var lancamentos = Lancamentos("idvenda = 11051");
            // The dollar passenger's supplier debit at the original 1000 plus 40 on the exchange
            // account make up the 1040 paid; the real passenger has 300 on the supplier account
            // only. Complements join sale.item.pax, the conference invoice and surname / first
            // name.
            Assert.Equal(new[]
            {
                new object[] { "D", 1000m, fornecedores, "2.1.11.05", hotel, "PAGTO VENDA Nº 11051.1.1//11051 SILVA / ANA1" },
                new object[] { "D", 40m, difCambio, "3.9.11.05", 0, "PAGTO VENDA Nº 11051.1.1//11051 SILVA / ANA1" },
                new object[] { "D", 300m, fornecedores, "2.1.11.05", hotel, "PAGTO VENDA Nº 11051.2.1//11051 SILVA / ANA1" },
            }, lancamentos.Select(Lancamento));
            // The operation codes tell the balance entries apart from the exchange entry.
            Assert.Equal(new object[] { "BAIXAAGRUPADAPAXSALDO", "BAIXAAGRUPADAPAXDIFCAMBIO", "BAIXAAGRUPADAPAXSALDO" }, lancamentos.Select(l => l["dsoperacaocontas"]));
            Assert.All(lancamentos, l => Assert.Equal(11051, l["idpagamento"]));
        }
        /// <summary>
        /// Seeds three titles: an open receivable of 300 with 100 paid; a payable of 100 in
        /// currency 11 booked at 520 (rate 5.2) with 20 paid for 110 at 5.5; and a receivable of 50
        /// paid in full.
        /// </summary>
        [Fact]
        public void pesquisas_de_titulos_trazem_os_abertos_as_baixas_e_a_diferenca_de_cambio_do_periodo()
        {
            int escola = Banco.Inserir("pessoas", "dsrazao", "ESCOLA NORTE");
            int parcial = Banco.Inserir("contas", "idtitulo", 11061, "idparcela", 1, "tpconta", 1, "idcreddev", escola, "idempresa", 1120,
                "idmoeda", 1, "vltitulo", 300m, "vltitulomo", 300m, "idtptitulo", 1120, "dtemissao", "2026-06-01", "dtvencimento", "2026-06-30");
            int dolar = Banco.Inserir("contas", "idtitulo", 11062, "idparcela", 1, "tpconta", 2, "idcreddev", escola, "idempresa", 1120,
                "idmoeda", 11, "vltitulo", 520m, "vltitulomo", 100m, "idtptitulo", 1120, "dtemissao", "2026-06-01", "dtvencimento", "2026-06-20");
            int quitado = Banco.Inserir("contas", "idtitulo", 11063, "idparcela", 1, "tpconta", 1, "idcreddev", escola, "idempresa", 1120,
                "idmoeda", 1, "vltitulo", 50m, "vltitulomo", 50m, "idtptitulo", 1120, "dtemissao", "2026-06-01", "dtvencimento", "2026-06-10");
            Banco.Inserir("pagamentos", "idconta", parcial, "ddata", "2026-06-10", "nvalor", 100m, "nvalormo", 100m, "dsbaixapartot", "P");
            Banco.Inserir("pagamentos", "idconta", dolar, "ddata", "2026-06-15", "nvalor", 110m, "nvalormo", 20m, "ntaxacambio", 5.5m, "dsbaixapartot", "P");
            Banco.Inserir("pagamentos", "idconta", quitado, "ddata", "2026-06-12", "nvalor", 50m, "nvalormo", 50m, "dsbaixapartot", "T");
            var fat = new cFatAgrupadaContas();

            // Open titles by due date, the foreign balance also valued at the last rate of its currency (5.5).
            var abertos = fat.pesqAbertosResumidos("2026-06-01", "2026-06-30", escola, "", "", 1120, "", "", "", "", 1, 0, "", "", 1, "2026-06-30", "", "", "");
            // The settled title is left out, and the payable, due earlier, comes first.
            Assert.Equal(new[] { dolar, parcial }, Ids(abertos, "idconta"));
            Assert.Equal(new object[] { 200m, 200m }, new[] { Linha(abertos, "idconta", parcial)["saldo"], Linha(abertos, "idconta", parcial)["saldoatualizado"] });
            // Payable: 520 − 110 = 410 and 100 − 20 = 80, and 80 × 5.5 = 440 as the updated
            // balance.
            Assert.Equal(new object[] { 410m, 80m, 440m }, new[] { Linha(abertos, "idconta", dolar)["saldo"], Linha(abertos, "idconta", dolar)["saldomo"], Linha(abertos, "idconta", dolar)["saldoatualizado"] });

            var baixas = fat.pesqContasBaixadas("2026-06-01", "2026-06-30", escola, "", "", 1120, "", "", "", 2, "", "", "", "", "");
            // Every title with a payment in the period is listed, in the order of the payment
            // days.
            Assert.Equal(new[] { parcial, quitado, dolar }, Ids(baixas, "idconta"));
            var totais = fat.contasBaixadasExcel("2026-06-01", "2026-06-30", "", escola, "", "", "", 1120, "", "", "", "", 2, 1, "", "", "", "", "");
            // With these filters, only the title settled in full ("T") is listed.
            Assert.Equal(new[] { quitado }, Ids(totais, "idconta"));

            // At month end the settled title has no balance and is left out.
            Assert.Equal(new[] { dolar, parcial }, Ids(fat.SP_Contas_SaldoRetroativoPorTitulo("2026-06-30", "1120", 1), "idconta"));
            // On a day before its settling payment, the title is still open. The company list may
            // hold several ids separated by ", ".
            Assert.Equal(new[] { quitado, dolar, parcial }, Ids(fat.SP_Contas_SaldoRetroativoPorTitulo("2026-06-11", "1119, 1120", 0), "idconta"));

            // 20 paid at 5.5 on a title booked at 5.2: 110 against 104.
            var diferenca = Linhas(fat.DiferencaCambio("2026-06-01", "2026-06-30")).Single(d => (int)d["idconta"] == dolar);
            Assert.Equal(new object[] { "TITULO", 104m, 110m, 6m }, new[] { diferenca["Origem"], diferenca["vlOrigem"], diferenca["vlPago"], diferenca["vlDiferenca"] });
        }

        /// <summary>
        /// A receivable of 1000 and a payable of 300 fall in one month, and a receivable of 200 on
        /// another sale falls in the next. 400 and 600 are received across the two months, and the
        /// payable is paid in the second.
        /// </summary>
        [Fact]
        public void saldo_em_aberto_numa_data_e_o_saldo_final_do_retroativo_que_termina_nela()
        {
            int partida = ContaContabil("1.1.21.01");
            int consulado = Banco.Inserir("pessoas", "dsrazao", "CONSULADO SUL");
            int receber = Banco.Inserir("contas", "idtitulo", 11071, "idparcela", 1, "tpconta", 1, "idcreddev", consulado, "idempresa", 1121,
                "idpartida", partida, "idmoeda", 1, "vltitulo", 1000m, "vltitulomo", 1000m, "idvenda", 11071, "dtemissao", "2026-07-01");
            int pagar = Banco.Inserir("contas", "idtitulo", 11072, "idparcela", 1, "tpconta", 2, "idcreddev", consulado, "idempresa", 1121,
                "idpartida", partida, "idmoeda", 1, "vltitulo", 300m, "vltitulomo", 300m, "idvenda", 11071, "dtemissao", "2026-07-15");
            Banco.Inserir("contas", "idtitulo", 11073, "idparcela", 1, "tpconta", 1, "idcreddev", consulado, "idempresa", 1121,
                "idpartida", partida, "idmoeda", 1, "vltitulo", 200m, "vltitulomo", 200m, "idvenda", 11072, "dtemissao", "2026-08-02");
            Banco.Inserir("pagamentos", "idconta", receber, "ddata", "2026-07-20", "nvalor", 400m, "nvalormo", 400m);
            Banco.Inserir("pagamentos", "idconta", receber, "ddata", "2026-08-05", "nvalor", 600m, "nvalormo", 600m);
            Banco.Inserir("pagamentos", "idconta", pagar, "ddata", "2026-08-10", "nvalor", 300m, "nvalormo", 300m);
            var fat = new cFatAgrupadaContas();
            object Saldo(DataTable dt) => Linhas(dt).Single(r => (int)r["idcreddev"] == consulado)["saldo"];
            object[] Retroativo(DataTable dt) => Linhas(dt).Single().ItemArray.Skip(6).ToArray();

            // End of the first month: 600 receivable still open less 300 payable open = 300.
            Assert.Equal(300m, Saldo(fat.abertosNadata("2026-07-31", "1121")));
            // First month: opening 0, movement 1000 − 300 = 700, received 400, closing 300.
            Assert.Equal(new object[] { 0m, 700m, 400m, 300m }, Retroativo(fat.FechamentoPessoaNaData("2026-07-01", "2026-07-31", partida.ToString(), consulado)));
            // Second month: opening 300, new 200, net paid 600 − 300 = 300, closing 200, which
            // equals the open balance at that month's end.
            Assert.Equal(new object[] { 300m, 200m, 300m, 200m }, Retroativo(fat.FechamentoPessoaNaData("2026-08-01", "2026-08-31", partida.ToString(), consulado)));
            Assert.Equal(200m, Saldo(fat.abertosNadata("2026-08-31", "1121")));
            // Per sale at the first month's end, only the first sale appears: 700 less 400.
            var porVenda = Linhas(fat.abertosNadataPorVenda("2026-07-31", consulado.ToString(), partida.ToString())).Single();
            Assert.Equal(new object[] { 11071, 700m, 400m, 300m }, new[] { porVenda["idvenda"], porVenda["vltitulo"], porVenda["vlpago"], porVenda["saldo"] });

            int receptivo = Banco.Inserir("pessoas", "dsrazao", "RECEPTIVO ILHA");
            // Seeds a sale of company 1122 with one item from the receptive supplier and one
            // passenger row per pax; the situation is 2 unless given.
            void Venda(int idVenda, string emissao, decimal net, int pax, int situacao = 2, string cancelamento = null)
            {
                Banco.Inserir("vendames", "idVenda", idVenda, "idEmpresa", 1122, "nSituacao", situacao, "dDataCancelamento", cancelamento);
                Banco.Inserir("vendaitens", "IDVENDA", idVenda, "IDSEQITENS", 1, "IDFORNECEDOR", receptivo, "IDMOEDACOB", 1, "NTOTALNETCOB", net,
                    "NPAX", pax, "DDATAEMISSAOITEM", emissao);
                for (int i = 1; i <= pax; i++) Pax(idVenda, 1, i);
            }
            Venda(11073, "2026-07-10", 600m, 2);
            Venda(11074, "2026-08-03", 150m, 1);
            // A sale issued in the first month and cancelled in the second, seeded with situation
            // 3 and a cancellation day.
            Venda(11075, "2026-07-12", 90m, 1, 3, "2026-08-20");
            // Each passenger of the first sale is paid 300, one in each month.
            Banco.Inserir("pagamentospax", "idvenda", 11073, "idseqitens", 1, "idseqpax", 1, "nvalor", 300m, "dDataPagamento", "2026-07-25");
            Banco.Inserir("pagamentospax", "idvenda", 11073, "idseqitens", 1, "idseqpax", 2, "nvalor", 300m, "dDataPagamento", "2026-08-15");
            object[] Aberto(DataTable dt) { var r = Linhas(dt).Single(); return new[] { r["QtdePax"], r["ValorDevido"], r["vlPago"], r["Saldo"] }; }
            object[] RetroativoFornecedor(DataTable dt) => Linhas(dt).Single().ItemArray.Skip(4).ToArray();

            // The sale cancelled on 20/08 was still open on 31/07.
            Assert.Equal(new object[] { 2, 390m, 0m, 390m }, Aberto(fat.FechamentoFonecedorAbertosNaData("2026-07-31", "1122")));
            // Movement 600 + 90 = 690, paid 300, closing 390.
            Assert.Equal(new object[] { 0m, 690m, 300m, 390m }, RetroativoFornecedor(fat.FechamentoFonecedorNaData("2026-07-01", "2026-07-31", receptivo)));
            // Opening 300, not 390: the 90 of the sale cancelled in this month is not carried.
            // Then 300 + 150 − 300 = 150.
            Assert.Equal(new object[] { 300m, 150m, 300m, 150m }, RetroativoFornecedor(fat.FechamentoFonecedorNaData("2026-08-01", "2026-08-31", receptivo)));
            // Only the sale issued in the second month remains: 1 pax, 150.
            Assert.Equal(new object[] { 1, 150m, 0m, 150m }, Aberto(fat.FechamentoFonecedorAbertosNaData("2026-08-31", "1122")));
            // Sales open at the first month's end, the cancelled one included.
            Assert.Equal(new[] { 11073, 11075 }, Ids(fat.FechamentoFonecedorAbertosNaDataPorVenda("2026-07-31", receptivo.ToString()), "idvenda"));
            Assert.Equal(new[] { 11074 }, Ids(fat.FechamentoFornecedor_SaldoRetroativoPorVenda("2026-08-31", receptivo, 0, 0), "idvenda"));
        }

        /// <summary>
        /// Screen lookups: active packages, banks, and the supplier or client of an invoice, with
        /// currencies rendered as id|symbol|factor|culture.
        /// </summary>
        [Fact]
        public void consultas_da_tela_trazem_pacotes_ativos_bancos_e_o_fornecedor_e_a_pessoa_da_fatura()
        {
            int ativo = Banco.Inserir("pacotes", "DsNome", "PACOTE SERRA 11", "nativo", 1);
            int inativo = Banco.Inserir("pacotes", "DsNome", "PACOTE PRAIA 11", "nativo", 0);
            int banco = Banco.Inserir("bancos", "dsbanco", "BANCO DO PORTO");
            int dolar = Banco.Inserir("moedas", "dsSimbolo", "US$", "dsFatorConversao", "*", "cultureinfo", "en-US");
            int hotel = Banco.Inserir("pessoas", "dsrazao", "HOTEL CAIS", "nFormaRecComissao", 1);
            Banco.Inserir("vendaitens", "IDVENDA", 11081, "IDSEQITENS", 1, "IDFORNECEDOR", hotel, "IDMOEDACOB", dolar);
            Pax(11081, 1, 1, "dsfaturaconferencia", "11081");
            int agencia = Banco.Inserir("pessoas", "dsrazao", "AGENCIA CAIS");
            Banco.Inserir("contas", "nrfatura", 11082, "idcreddev", agencia, "idmoeda", dolar, "dtconferencia", "2026-06-30");
            Banco.Inserir("faturacliente", "nrfatura", 11082, "dtinicial", "2026-06-01", "dtfinal", "2026-06-30", "vltotaldevido", 800m);
            var fat = new cFatAgrupadaContas();

            Assert.Contains(ativo, Ids(fat.carregaPacotes(), "IdPacote"));
            // The package with nativo 0 is excluded.
            Assert.DoesNotContain(inativo, Ids(new cFatAgrupadaContas().carregaPacotes(), "IdPacote"));
            Assert.Equal("BANCO DO PORTO", Linha(new cFatAgrupadaContas().carregaBancos(), "idbanco", banco)["dsbanco"]);

            var fornecedor = new cFatAgrupadaContas().SelecionaFornecedorFatura(11081).Single();
            // ddlcomissaodepois carries the supplier's nFormaRecComissao as text.
            Assert.Equal(new[] { "11081", hotel.ToString(), "HOTEL CAIS", "1", dolar + "|US$|*|en-US" },
                new[] { fornecedor["dsfaturaconferencia"], fornecedor["idfornecedor"], fornecedor["dsfornecedor"], fornecedor["ddlcomissaodepois"], fornecedor["idmoedacob"] });
            var pessoa = new cFatAgrupadaContas().SelecionaPessoaFaturaContas(11082).Single();
            // Dates come back as day/month/year text, and the amount with a comma decimal and two
            // places.
            Assert.Equal(new[] { agencia.ToString(), "AGENCIA CAIS", dolar + "|US$|*|en-US", "01/06/2026", "30/06/2026", "800,00" },
                new[] { pessoa["idpessoa"], pessoa["dsnomepessoa"], pessoa["idmoeda"], pessoa["dtinicial"], pessoa["dtfinal"], pessoa["vltotaldevido"] });
        }
    }
}
