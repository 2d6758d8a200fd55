using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Card and other payments of a sale (cartoesdavenda).
    /// </summary>
    public class cCartoesDaVenda : cGeradorSql
    {
        public cCartoesDaVenda() : base("cartoesdavenda", null, "")
        {
        }

        public cCartoesDaVenda(SqlTransaction ttransacao) : base("cartoesdavenda")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// The payments of one sale, with the operator's name (dsRazao), the payment grouping's
        /// category (tpCategoria), tpRelacionamento "pessoas" for a payment through an operator and
        /// "contas" for one into a ledger account, the operator's financial parameters in the sale's
        /// company (idParametro, idadmcc, and the card administrator's title type idtptitulo) and the
        /// currency's inverse factor. Operator, category, parameters, dates and interest may be NULL;
        /// the amounts, counts and texts come as 0 or "" when unset.
        /// </summary>
        public DataTable getDadosCartoesVenda(int idVenda, bool fechaConexao = true)
        {
            string sql = @"
                SELECT  cv.IdLancamento,
                        ISNULL(cv.idAgrupamentoPagamento, 0) idAgrupamentoPagamento,
                        cv.IdOperadora,
                        ope.dsrazao dsRazao,
                        ap.tpCategoria,
                        CASE WHEN cv.IdOperadora IS NULL THEN 'contas' ELSE 'pessoas' END tpRelacionamento,
                        pf.idpessoa idParametro,
                        pf.idadmcc,
                        adm.idtipotitulo idtptitulo,
                        cv.flcontabiliza,
                        cv.idcontacontabil,
                        cv.idcontareembolsos,
                        ISNULL(cv.nNumParcelas, 0) nNumParcelas,
                        ISNULL(cv.nTaxaCC, 0) nTaxaCC,
                        ISNULL(cv.nTaxaAntecip, 0) nTaxaAntecip,
                        ISNULL(cv.nValorCartao, 0) nValorCartao,
                        ISNULL(cv.nValorLiquido, 0) nValorLiquido,
                        ISNULL(cv.nValorCartaoMO, 0) nValorCartaoMO,
                        ISNULL(cv.nValorLiquidoMO, 0) nValorLiquidoMO,
                        ISNULL(cv.dsTipo, '') dsTipo,
                        cv.dDataEmissao,
                        cv.dPrimeiroVcto,
                        ISNULL(cv.nNumeroCartao, '') nNumeroCartao,
                        ISNULL(cv.dsAutorizacao, '') dsAutorizacao,
                        ISNULL(cv.dscpfcnpj, '') dscpfcnpj,
                        ISNULL(cv.idMoeda, 0) idMoeda,
                        m.dsfatorconversaoinverso,
                        ISNULL(cv.nCambio, 0) nCambio,
                        ISNULL(cv.tpConta, 0) tpConta,
                        ISNULL(cv.dsnome, '') dsnome,
                        ISNULL(cv.nDiaVencimentoCC, 0) nDiaVencimentoCC,
                        ISNULL(cv.localizador, '') localizador,
                        cv.juros
                FROM    cartoesdavenda cv
                        LEFT JOIN vendames vm ON vm.idVenda = cv.IdVenda
                        LEFT JOIN pessoas ope ON ope.idpessoa = cv.IdOperadora
                        LEFT JOIN agrupamentopagamento ap ON ap.idAgrupamentoPagamento = cv.idAgrupamentoPagamento
                        LEFT JOIN parametroscontabeis_financeira pf ON pf.idpessoa = cv.IdOperadora AND pf.idempresa = vm.idEmpresa
                        LEFT JOIN admcc adm ON adm.idadmcc = pf.idadmcc
                        LEFT JOIN moedas m ON m.IdMoeda = cv.idMoeda
                WHERE   cv.idvenda = @idVenda
                ORDER BY cv.IdLancamento";
            addParametro("idVenda", idVenda);
            return executaQuerySql(sql, fechaConexao);
        }

        /// <summary>
        /// The payments of the sale not yet checked that need no checking, as a list of IdLancamento
        /// such as "12,15" ("" when none): what the sale pays out (tpConta 2 and 3), a credit of a
        /// refund the client spends (idcontareembolsos) and what is billed to the client himself
        /// (the operator is the sale's client).
        /// </summary>
        public string ListaPagamentoConferenciaAuto(int idVenda)
        {
            return ListaPagamentos(idVenda, @"
                AND (ISNULL(cv.tpConta, 1) <> 1 OR ISNULL(cv.idcontareembolsos, 0) > 0 OR cv.IdOperadora = vm.idCliente)");
        }

        /// <summary>
        /// The payments of the sale not yet checked (no dDataConferencia), as a list of IdLancamento
        /// such as "12,15" ("" when none).
        /// </summary>
        public string ListaPagamentoSemConferencia(int idVenda)
        {
            return ListaPagamentos(idVenda, "");
        }

        private string ListaPagamentos(int idVenda, string condicao)
        {
            addParametro("idVenda", idVenda);
            DataTable dt = executaQuerySql(@"
                SELECT  cv.IdLancamento
                FROM    cartoesdavenda cv
                        JOIN vendames vm ON vm.idVenda = cv.IdVenda
                WHERE   cv.IdVenda = @idVenda AND cv.dDataConferencia IS NULL" + condicao + @"
                ORDER BY cv.IdLancamento");
            return string.Join(",", dt.Rows.Cast<DataRow>().Select(r => r["IdLancamento"].ToString()));
        }

        /// <summary>
        /// What the client pays the sale at once: the received payments (tpConta 1) in one instalment.
        /// </summary>
        public decimal PagamentoAvista(int idVenda)
        {
            return TotalRecebido(idVenda, "<= 1");
        }

        /// <summary>
        /// What the client pays the sale in instalments: the received payments (tpConta 1) in more
        /// than one.
        /// </summary>
        public decimal PagamentoParcelado(int idVenda)
        {
            return TotalRecebido(idVenda, "> 1");
        }

        private decimal TotalRecebido(int idVenda, string parcelas)
        {
            addParametro("idVenda", idVenda);
            return Convert.ToDecimal(executaEscalar("SELECT ISNULL(SUM(nValorCartao), 0) FROM cartoesdavenda WHERE IdVenda = @idVenda AND tpConta = 1 AND ISNULL(nNumParcelas, 0) " + parcelas));
        }

        /// <summary>
        /// One row of the sale's payment totals: TotalReceber, what the payments received (tpConta 1)
        /// less what is paid back to the client (tpConta 3); TotalJuros, the interest the received
        /// payments carry; totalPgtos, TotalReceber less that interest; operFornecedorLoja, the cards
        /// the agency pays suppliers with (tpConta 2); diretoFornecedor, what the client pays
        /// suppliers directly (NPAGODIRETO of the items whose payment form is not the agency's,
        /// refunds and purchases left out); totalFornecedor, the sum of those two.
        /// </summary>
        public DataTable ValorTotalPgto(int idVenda)
        {
            addParametro("idVenda", idVenda);
            return executaQuerySql(@"
                SELECT  TotalReceber,
                        TotalJuros,
                        TotalReceber - TotalJuros AS totalPgtos,
                        operFornecedorLoja,
                        diretoFornecedor,
                        operFornecedorLoja + diretoFornecedor AS totalFornecedor
                FROM    (SELECT ISNULL((SELECT SUM(CASE WHEN tpConta = 3 THEN -nValorCartao ELSE nValorCartao END) FROM cartoesdavenda
                                        WHERE IdVenda = @idVenda AND tpConta IN (1, 3)), 0) AS TotalReceber,
                                ISNULL((SELECT SUM(juros) FROM cartoesdavenda WHERE IdVenda = @idVenda AND tpConta = 1), 0) AS TotalJuros,
                                ISNULL((SELECT SUM(nValorCartao) FROM cartoesdavenda WHERE IdVenda = @idVenda AND tpConta = 2), 0) AS operFornecedorLoja,
                                ISNULL((SELECT SUM(vi.NPAGODIRETO) FROM vendaitens vi LEFT JOIN formapagamento fp ON fp.idformapagamento = vi.NFORMAPAGAMENTO
                                        WHERE vi.IDVENDA = @idVenda AND ISNULL(fp.flpgtofornecedor, 0) <> 1
                                              AND ISNULL(vi.TIPOVENDA, '') NOT IN ('REEMBOLSO', 'PRODUTO_COMPRA')), 0) AS diretoFornecedor) totais");
        }

        /// <summary>
        /// Brings the sale's payment amounts up to date before they are read: a payment in the card
        /// currency idMoedaCartao (a foreign one) takes the rate nCambioCartao and its local value
        /// from its foreign one; a local payment's foreign value is its local one; and each net
        /// value is the value less the operator's fee (nTaxaCC %).
        /// </summary>
        public void recalcularValores(int idVenda, int idMoedaCartao, decimal nCambioCartao, int idUsuarioSession)
        {
            addParametro("idVenda", idVenda);
            addParametro("idMoeda", idMoedaCartao);
            addParametro("cambio", nCambioCartao);
            executaNaoQuery(@"
                UPDATE  cartoesdavenda
                SET     nCambio = @cambio,
                        nValorCartao = ROUND(CASE WHEN (SELECT dsFatorConversao FROM moedas WHERE IdMoeda = @idMoeda) = '/'
                                                  THEN nValorCartaoMO / @cambio ELSE nValorCartaoMO * @cambio END, 2)
                WHERE   IdVenda = @idVenda AND idMoeda = @idMoeda AND @idMoeda > 1 AND @cambio > 0;
                UPDATE  cartoesdavenda
                SET     nValorCartaoMO = nValorCartao
                WHERE   IdVenda = @idVenda AND ISNULL(idMoeda, 1) = 1;
                UPDATE  cartoesdavenda
                SET     nValorLiquido = nValorCartao - ROUND(nValorCartao * ISNULL(nTaxaCC, 0) / 100, 2),
                        nValorLiquidoMO = nValorCartaoMO - ROUND(nValorCartaoMO * ISNULL(nTaxaCC, 0) / 100, 2)
                WHERE   IdVenda = @idVenda");
        }

        /// <summary>
        /// The Turpag transactions of the batch that no payment of a sale holds yet. The batch
        /// fills #temp_pagamentos (autorizacao, nsu); a transaction is taken as recorded when a
        /// payment has its authorization and NSU. Each row gives autorizacao and nsu.
        /// </summary>
        public List<Dictionary<string, string>> SelecionaPagamentosTurpagNaoImportadas(string pagamentos, string tipoImportacao)
        {
            executaNaoQuery("CREATE TABLE #temp_pagamentos (autorizacao varchar(255), nsu varchar(255))", false);
            executaNaoQuery(pagamentos, false);
            var lista = executaQuerySqlList(@"
                SELECT  t.autorizacao, t.nsu
                FROM    #temp_pagamentos t
                WHERE   NOT EXISTS (SELECT 1 FROM cartoesdavenda cv WHERE cv.dsAutorizacao = t.autorizacao AND cv.nsu = t.nsu)
                GROUP BY t.autorizacao, t.nsu
                ORDER BY t.autorizacao", false);
            executaNaoQuery("DROP TABLE #temp_pagamentos", true);
            return lista;
        }

        public int idAgrupamentoPagamento { get; set; }
        public int IdOperadora { get; set; }
        public int IdVenda { get; set; }
        public int idMoeda { get; set; }
        public decimal nCambio { get; set; }
        public DateTime dDataEmissao { get; set; }
        public DateTime dPrimeiroVcto { get; set; }
        public string nNumeroCartao { get; set; }
        public string dsAutorizacao { get; set; }
        public string nsu { get; set; }
        public string dsTipo { get; set; }
        public int nNumParcelas { get; set; }
        public decimal nTaxaAntecip { get; set; }
        public decimal nTaxaCC { get; set; }
        public decimal nValorCartao { get; set; }
        public decimal nValorCartaoMO { get; set; }
        public decimal nValorLiquido { get; set; }
        public decimal nValorLiquidoMO { get; set; }
        public string Operacao { get; set; }
        public int tpConta { get; set; }
    }
}
