using System;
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
    }
}
