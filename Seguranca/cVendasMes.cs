/*
 * Reads sale headers from vendames for the API. It returns sales from an issue date onward,
 * optionally for one client; sale ids filtered also by hotel locator; the full header of one sale
 * with nulls replaced; and the sum of a sale's item tariffs. Each query sets named parameters with
 * addParametro before the base executor runs it. Most methods pass the caller's fechaConexao
 * through, while BuscarTotalVenda always passes false.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Sale headers (vendames) read by the API.
    /// </summary>
    public class cVendasMes : cGeradorSql
    {
        public cVendasMes() : base("vendames", null, "")
        {
        }

        public cVendasMes(SqlTransaction ttransacao) : base("vendames")
        {
            // A null transaction keeps the connection set by base("vendames").
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Sales issued on or after dataEmissao, of one client (cliente 0 gives every client),
        /// oldest first.
        /// </summary>
        public List<Dictionary<string, object>> BuscarVendasPorPeriodo(string dataEmissao, int cliente, bool fechaConexao)
        {
            // dDataEmissao is compared with the string parameter, so SQL Server's conversion of
            // dataEmissao decides the cutoff, and sales on or after it are included. The LEFT JOIN
            // keeps sales whose client has no pessoas row, with Cliente null. Sales with the same
            // issue time are ordered by idVenda.
            string sql = @"
                SELECT  vm.idVenda,
                        vm.dDataEmissao,
                        vm.idCliente,
                        p.dsrazao Cliente,
                        vm.dsNomePax,
                        vm.dsSolicitante,
                        vm.nSituacao,
                        vm.nTotaldaVenda,
                        vm.idMoeda
                FROM    vendames vm
                        LEFT JOIN pessoas p ON p.idPessoa = vm.idCliente
                WHERE   vm.dDataEmissao >= @dataEmissao AND
                        (@cliente = 0 OR vm.idCliente = @cliente)
                ORDER BY vm.dDataEmissao, vm.idVenda";
            addParametro("dataEmissao", dataEmissao);
            // A cliente of 0 makes the first half of (@cliente = 0 OR ...) true, so no client
            // filter applies; a cliente of 12, for example, keeps only sales with idCliente 12.
            addParametro("cliente", cliente);
            return executaQuerySqlListObj(sql, fechaConexao);
        }

        /// <summary>
        /// Ids of the sales issued on or after dataEmissao, of one client (0 gives every client)
        /// and, when localizador is given, with an item booked under that locator.
        /// </summary>
        public List<Dictionary<string, dynamic>> BuscarVendasOnasys(string localizador, string dataEmissao, int idCliente, bool fechaConexao)
        {
            // EXISTS tests for at least one item under the locator, so a sale with several
            // matching items still appears once; an empty locator skips that test entirely.
            string sql = @"
                SELECT  vm.idVenda
                FROM    vendames vm
                WHERE   vm.dDataEmissao >= @dataEmissao AND
                        (@cliente = 0 OR vm.idCliente = @cliente) AND
                        (@localizador = '' OR EXISTS (SELECT 1 FROM vendaitens vi
                                                      WHERE vi.IDVENDA = vm.idVenda AND vi.DSLOCALIZADORHOTEL = @localizador))
                ORDER BY vm.idVenda";
            addParametro("dataEmissao", dataEmissao);
            addParametro("cliente", idCliente);
            // A null localizador becomes an empty string, which the @localizador = '' branch
            // treats as no locator filter.
            addParametro("localizador", localizador ?? "");
            return executaQuerySqlListDynamic(sql, fechaConexao);
        }

        /// <summary>
        /// The header of one sale with NULLs as 0 or "" and the issue and accounting dates as
        /// "yyyy-MM-dd HH:mm:ss" text (empty when unset).
        /// </summary>
        public List<Dictionary<string, dynamic>> buscaCabecaVenda(int idVenda, bool fechaConexao)
        {
            // CONVERT style 120 yields 19 characters, yyyy-mm-dd hh:mi:ss, for the issue and
            // accounting dates. dVencimentoRepasse, dVencimentoUnico and dDataConferenciaFP are
            // selected as stored, without ISNULL or formatting, so they can come back null.
            string sql = @"
                SELECT
                    ISNULL(vm.idVenda, 0) idVenda,
                    CONVERT(varchar(19), vm.dDataEmissao, 120) dDataEmissao,
                    CONVERT(varchar(19), vm.dDataContabil, 120) dDataContabil,
                    ISNULL(vm.dsObservacoes1, '') dsObservacoes1,
                    ISNULL(vm.dsObservacoes2, '') dsObservacoes2,
                    ISNULL(vm.dsObservacoes3, '') dsObservacoes3,
                    ISNULL(vm.nSituacao, 0) nSituacao,
                    ISNULL(vm.nTotaldaVenda, 0) nTotaldaVenda,
                    ISNULL(vm.nPagoDinheiro, 0) nPagoDinheiro,
                    ISNULL(vm.nPagoCreditoLoja, 0) nPagoCreditoLoja,
                    ISNULL(vm.nPagoCartaoLoja, 0) nPagoCartaoLoja,
                    ISNULL(vm.nparcelasCredLoja, 0) nparcelasCredLoja,
                    ISNULL(vm.nPerAntecVenda, 0) nPerAntecVenda,
                    ISNULL(vm.idEmissor, 0) idEmissor,
                    ISNULL(vm.idCliente, 0) idCliente,
                    ISNULL(vm.idAgente, 0) idAgente,
                    ISNULL(vm.dsEmailSolicitante, '') dsEmailSolicitante,
                    ISNULL(vm.dsSolicitante, '') dsSolicitante,
                    ISNULL(vm.idPromotor, 0) idPromotor,
                    ISNULL(vm.idEmpresa, 0) idEmpresa,
                    ISNULL(vm.idfinanceira, 0) idfinanceira,
                    ISNULL(vm.dsObsCredito, '') dsObsCredito,
                    ISNULL(vm.idCentroCusto, 0) idCentroCusto,
                    ISNULL(vm.dsAutorizouPrejuizo, '') dsAutorizouPrejuizo,
                    ISNULL(vm.dsIncluiu, '') dsIncluiu,
                    ISNULL(vm.dsAlterou, '') dsAlterou,
                    ISNULL(vm.dsLiberouCredito, '') dsLiberouCredito,
                    vm.dVencimentoRepasse dVencimentoRepasse,
                    vm.dVencimentoUnico dVencimentoUnico,
                    ISNULL(vm.nDiaVencimento, 0) nDiaVencimento,
                    ISNULL(vm.idbanco, 0) idbanco,
                    ISNULL(vm.nCambio, 0) nCambio,
                    ISNULL(vm.idMoeda, 0) idMoeda,
                    vm.dDataConferenciaFP dDataConferenciaFP,
                    ISNULL(vm.dsUsuarioConferioFP, '') dsUsuarioConferioFP,
                    ISNULL(vm.idComercial, 0) idComercial,
                    ISNULL(vm.nSituacaoProcessada, 0) nsituacaoprocessada,
                    ISNULL(vm.IdPacote, 0) IdPacote,
                    ISNULL(vm.nPerDesconto, 0) nPerDesconto,
                    ISNULL(vm.vlValorPacote, 0) vlValorPacote,
                    ISNULL(vm.dsOpcaoPacote, '') dsOpcaoPacote,
                    ISNULL(vm.idOcupacaoPacote, 0) idOcupacaoPacote,
                    ISNULL(vm.idTipoQuartoPacote, 0) idTipoQuartoPacote,
                    ISNULL(vm.idMoedaPacote, 0) idMoedapacote
                FROM    vendames vm
                WHERE   vm.idVenda = @idVenda";
            // An idVenda with no matching sale gives an empty list, and callers must check Count
            // before reading the first row.
            addParametro("idVenda", idVenda);
            return executaQuerySqlListDynamic(sql, fechaConexao);
        }

        /// <summary>
        /// These settable properties are not read or written by the queries of this class.
        /// </summary>
        public int idEmpresa { get; set; }
        public int idCentroCusto { get; set; }
        public int IdPacote { get; set; }

        /// <summary>
        /// The sale's total of tariffs (TotalVenda), the sum of the item totals that
        /// cVendaItensReceptivo.BuscarTotalPorItem gives (tariff times pax per type, times the
        /// nights, 0 nights counting as one); 0 for a sale without items.
        /// </summary>
        public Dictionary<string, dynamic> BuscarTotalVenda(int idVenda)
        {
            // For example, 2 adults at 100 and 1 child at 50 over 3 nights give (200 + 50) * 3 =
            // 750; with 0 nights the CASE multiplies by 1, giving 250. If any factor of an item is
            // null, that item's product is null and SUM skips it.
            string sql = @"
                SELECT  ISNULL(SUM(
                            ((NADT * NTARIFAADT) + (NCHD * NTARIFACHD) + (NCOLO * NTARIFACOLO) + (NMIDADE * NTARIFAMIDADE) + (RED * NTARIFARED))
                            * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END
                        ), 0) TotalVenda
                FROM    VendaItens
                WHERE   IDVENDA = @idVenda";
            addParametro("idVenda", idVenda);
            // An aggregate without GROUP BY returns exactly one row even for a sale without items,
            // so index 0 is always present; false is passed for the connection flag whatever the
            // caller needs.
            return executaQuerySqlListDynamic(sql, false)[0];
        }
    }
}
