using System;
using System.Collections.Generic;
using System.Data;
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
        /// The payments of one sale. The operator, dates and interest may be NULL; every other
        /// column comes as 0 or "" when unset.
        /// </summary>
        public DataTable getDadosCartoesVenda(int idVenda, bool fechaConexao = true)
        {
            string sql = @"
                SELECT  ISNULL(cv.idAgrupamentoPagamento, 0) idAgrupamentoPagamento,
                        cv.IdOperadora,
                        ISNULL(cv.tpCategoria, '') tpCategoria,
                        ISNULL(cv.nNumParcelas, 0) nNumParcelas,
                        ISNULL(cv.nTaxaCC, 0) nTaxaCC,
                        ISNULL(cv.nTaxaAntecip, 0) nTaxaAntecip,
                        ISNULL(cv.nValorCartao, 0) nValorCartao,
                        ISNULL(cv.nValorLiquido, 0) nValorLiquido,
                        ISNULL(cv.dsTipo, '') dsTipo,
                        cv.dDataEmissao,
                        cv.dPrimeiroVcto,
                        ISNULL(cv.nNumeroCartao, '') nNumeroCartao,
                        ISNULL(cv.dsAutorizacao, '') dsAutorizacao,
                        ISNULL(cv.idMoeda, 0) idMoeda,
                        ISNULL(cv.nCambio, 0) nCambio,
                        ISNULL(cv.tpConta, 0) tpConta,
                        ISNULL(cv.dsnome, '') dsnome,
                        ISNULL(cv.nDiaVencimentoCC, 0) nDiaVencimentoCC,
                        ISNULL(cv.localizador, '') localizador,
                        cv.juros
                FROM    cartoesdavenda cv
                WHERE   cv.idvenda = @idVenda
                ORDER BY cv.IdLancamento";
            addParametro("idVenda", idVenda);
            return executaQuerySql(sql, fechaConexao);
        }

        public string ListaPagamentoConferenciaAuto(int idVenda)
        {
            throw new NotImplementedException();
        }

        public string ListaPagamentoSemConferencia(int idVenda)
        {
            throw new NotImplementedException();
        }

        public decimal PagamentoAvista(int idVenda)
        {
            throw new NotImplementedException();
        }

        public decimal PagamentoParcelado(int idVenda)
        {
            throw new NotImplementedException();
        }

        public DataTable ValorTotalPgto(int idVenda)
        {
            throw new NotImplementedException();
        }

        public void recalcularValores(int idVenda, int idMoedaCartao, decimal nCambioCartao, int idUsuarioSession)
        {
            throw new NotImplementedException();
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
