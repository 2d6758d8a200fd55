/*
 * Queries vendapax, the travellers of sale items, for the API. It returns every traveller of one
 * sale, travellers joined to their sale and item within a date window, and the supplier status of
 * one item's travellers. Each method registers its named parameters with addParametro and then
 * runs its SQL through a cGeradorSql executor, so the parameters must be added before the execute
 * call.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Travellers of the sale items (vendapax).
    /// </summary>
    public class cVendaPax : cGeradorSql
    {
        public cVendaPax() : base("vendapax", null, "")
        {
        }

        public cVendaPax(SqlTransaction ttransacao) : base("vendapax")
        {
            // A null transaction leaves the base constructor's connection in place.
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// The travellers of one sale, in item and traveller order.
        /// </summary>
        public List<Dictionary<string, dynamic>> listaPaxAPI(int idVenda, bool fechaConexao)
        {
            // ISNULL turns missing sequence numbers into 0 and missing names or tickets into an
            // empty string, so each row carries all five keys with non-null values.
            string sql = @"
                SELECT  ISNULL(vp.idSeqItens, 0) idseqitens,
                        ISNULL(vp.idSeqPax, 0) idseqpax,
                        ISNULL(vp.dsNome, '') dsnome,
                        ISNULL(vp.dsSobrenome, '') dssobrenome,
                        ISNULL(vp.dsBilheteLocInicial, '') dsBilheteLocInicial
                FROM    vendapax vp
                WHERE   vp.idVenda = @idVenda
                ORDER BY vp.idSeqItens, vp.idSeqPax";
            // The query text is built first; the parameter only has to be registered before
            // executaQuerySqlListDynamic runs.
            addParametro("idVenda", idVenda);
            return executaQuerySqlListDynamic(sql, fechaConexao);
        }

        /// <summary>
        /// Travellers whose sale (qualPeriodo 0), item check-in (1) or item check-out (2) date
        /// lies between periodoInicial and periodoFinal, with their sale, service and dates.
        /// </summary>
        public List<Dictionary<string, object>> apiViajantes(string periodoInicial, string periodoFinal, int qualPeriodo)
        {
            // The LEFT JOINs keep a traveller whose item or service row is missing, with those
            // columns null; under qualPeriodo 1 or 2 such a row drops out, because a null date
            // fails BETWEEN.
            string sql = @"
                SELECT  vm.idVenda,
                        vm.dDataEmissao,
                        vp.idSeqItens,
                        vp.idSeqPax,
                        vp.dsNome,
                        vp.dsSobrenome,
                        vp.dsEmail,
                        vp.dsTelefone,
                        vp.dsTipoPax,
                        vi.IDSERVICO,
                        s.dsNome Servico,
                        vi.DDATAIN,
                        vi.DDATAOUT
                FROM    vendapax vp
                        JOIN vendames vm ON vm.idVenda = vp.idVenda
                        LEFT JOIN vendaitens vi ON vi.IDVENDA = vp.idVenda AND vi.IDSEQITENS = vp.idSeqItens
                        LEFT JOIN servicos s ON s.IdServico = vi.IDSERVICO
                WHERE   CASE @qualPeriodo WHEN 1 THEN vi.DDATAIN WHEN 2 THEN vi.DDATAOUT ELSE vm.dDataEmissao END
                            BETWEEN @periodoInicial AND @periodoFinal
                ORDER BY vm.idVenda, vp.idSeqItens, vp.idSeqPax";
            addParametro("periodoInicial", periodoInicial);
            addParametro("periodoFinal", periodoFinal);
            // Any qualPeriodo other than 1 or 2, say 5, falls to the ELSE branch and filters on
            // the sale's issue date.
            addParametro("qualPeriodo", qualPeriodo);
            return executaQuerySqlListObj(sql, true);
        }

        /// <summary>
        /// The supplier conference status of the travellers of one sale item (1 pending,
        /// 2 confirmed), for the fare and for the commission.
        /// </summary>
        public DataTable verificaSituacaoFornecedor(int idVenda, int idSeqItens)
        {
            addParametro("idVenda", idVenda);
            addParametro("idSeqItens", idSeqItens);
            // Gives one row per vendapax row of that sale and item, and an empty table when there
            // are none.
            return executaQuerySql("SELECT idVendaPax, nStatusFornecedor, nStatusFornecedorComissao FROM vendapax WHERE idVenda = @idVenda AND idSeqItens = @idSeqItens", false);
        }

        /// <summary>
        /// The queries in this class return dictionaries or tables and do not set these properties.
        /// </summary>
        public int idVenda { get; set; }
        public int IDITEM { get; set; }
        public int idSeqItens { get; set; }
        public int idSeqPax { get; set; }
        public int idPaxReceptivo { get; set; }
        public string dsNome { get; set; }
        public string dsSobrenome { get; set; }
        public string dsTipoPax { get; set; }
        public string dsBilheteLocInicial { get; set; }
        public string nimportadorvenda { get; set; }
        public string EntradaEvento { get; set; }
        public string tipoPaxAnterior { get; set; }
    }
}
