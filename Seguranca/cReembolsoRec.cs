/*
 * Posts refunds as ledger entries. contabilizacaodosReembolsos reads the chosen rows of reembolsos
 * and of cReembolsosOutros. For each row it works out the account, value, currency and debit or
 * credit side. It hands these to lancaReembolso, which fills one row of the given cLancamentos and
 * inserts it. The reembolsos argument is reused for its own query, and its transaction is passed
 * to the chart-of-accounts and cReembolsosOutros readers. A null or empty id list skips its block.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Refunds from suppliers (reembolsos).
    /// </summary>
    public class cReembolsoRec : cGeradorSql
    {
        public cReembolsoRec(SqlTransaction ttransacao) : base("reembolsos")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Posts the refunds settled with a grouped supplier bill or a payment, one entry each
        /// (dsoperacaocontas FATREEMBOLSOS) against the account the bill is settled through
        /// (idcontabaixa): a supplier refund (reembolsos, ids in idsReembolsos) is credited to the
        /// customer account nCliente with its client as auxiliary; another refund
        /// (reembolsos_outros, ids in idsReembolsosOutros) goes to its own ledger account, or to
        /// the supplier's (nfornece) when it has none, debited when it is paid (dsoperacao D) and
        /// credited when received (C), a foreign-currency one (idmoedacob above 1) converted at
        /// valorcambio.
        /// </summary>
        public void contabilizacaodosReembolsos(string idsReembolsos, string idsReembolsosOutros, cLancamentos lancamentos, cReembolsoRec reembolsos, string dtPagamento, string idfatagrupada, string textofaturaconfere, string nfornece, string dscodcontabilfornece, string idfornecedor, int idusuarioSession, string valorcambio, int idpagamento, string dsfaturaconferencia, string idcontabaixa, bool fechaConexao, int nCliente)
        {
            // Empty text gives 0, meaning no grouped bill, but text that is not a whole number
            // throws here, before any entry is written.
            int fatagrupada = string.IsNullOrEmpty(idfatagrupada) ? 0 : Convert.ToInt32(idfatagrupada);
            // An empty rate gives 0, which later keeps every other refund in local currency even
            // when its currency id is above 1.
            decimal cambio = string.IsNullOrEmpty(valorcambio) ? 0 : Convert.ToDecimal(valorcambio);
            // The suffix starts with "/": idfatagrupada "12" and text " X" give "/12 X"; with no
            // grouped bill, "/ X".
            string complemento = "/" + (fatagrupada > 0 ? idfatagrupada : "") + textofaturaconfere;
            cPlanoContabil planocontabil = new cPlanoContabil(reembolsos.trasacao);

            if (!string.IsNullOrEmpty(idsReembolsos))
            {
                // The customer account is loaded once, and every supplier refund uses its
                // dscodcontabil, nCliente as reduced account and the row's client as external id.
                planocontabil.addWhere("idcontacontabil", nCliente);
                planocontabil.Carregar();
                reembolsos.AllClean();
                reembolsos.addWhere("idreembolso", idsReembolsos, "IN");
                foreach (DataRow r in reembolsos.getTodosRegistros(fechaConexao).Rows)
                {
                    // Supplier refunds are always credits, with the same nvalor as local and
                    // currency value, currency 1 and rate 0.
                    lancaReembolso(lancamentos, "REEMBOLSO Nº " + r["idreembolso"] + complemento, r["idempresa"], r["idvenda"], "C", r["nvalor"], r["nvalor"], 0, 1,
                        planocontabil.getValor("dscodcontabil"), nCliente, r["idcliente"], dtPagamento, dsfaturaconferencia, idcontabaixa, fatagrupada, idpagamento, idusuarioSession);
                }
            }

            if (!string.IsNullOrEmpty(idsReembolsosOutros))
            {
                cReembolsosOutros outros = new cReembolsosOutros(reembolsos.trasacao);
                outros.addWhere("idoutrosreembolsos", idsReembolsosOutros, "IN");
                foreach (DataRow r in outros.getTodosRegistros(fechaConexao).Rows)
                {
                    // These are the defaults: the supplier's account, code and id, used when the
                    // row names no ledger account of its own.
                    object conta = nfornece, codigo = dscodcontabilfornece, externo = idfornecedor;
                    if (!(r["idcontacontabil"] is DBNull) && Convert.ToInt32(r["idcontacontabil"]) > 0)
                    {
                        // AllClean resets the planocontabil filter, which may still hold nCliente
                        // or an earlier row's account, before it loads this row's account.
                        planocontabil.AllClean();
                        planocontabil.addWhere("idcontacontabil", r["idcontacontabil"]);
                        planocontabil.Carregar();
                        conta = r["idcontacontabil"];
                        codigo = planocontabil.getValor("dscodcontabil");
                        externo = r["idcliente"];
                    }
                    object valor = r["nvalor"], moeda = 1;
                    decimal taxa = 0;
                    // Conversion happens only when the currency id is above 1 and the rate is
                    // positive. For example, nvalormo 100 at 5.2 gives 520, that currency and rate
                    // 5.2.
                    if (!(r["idmoedacob"] is DBNull) && Convert.ToInt32(r["idmoedacob"]) > 1 && cambio > 0)
                    {
                        valor = Convert.ToDecimal(r["nvalormo"]) * cambio;
                        moeda = r["idmoedacob"];
                        taxa = cambio;
                    }
                    // These entries carry no sale, and they take their debit or credit side from
                    // the row's dsoperacao.
                    lancaReembolso(lancamentos, "REEMBOLSO Nº " + r["idoutrosreembolsos"] + complemento, r["idempresa"], null, r["dsoperacao"], valor, r["nvalormo"], taxa, moeda,
                        codigo, conta, externo, dtPagamento, dsfaturaconferencia, idcontabaixa, fatagrupada, idpagamento, idusuarioSession);
                }
            }
        }

        private static void lancaReembolso(cLancamentos lancamentos, string complemento, object idempresa, object idvenda, object operacao, object valor, object valormo, decimal cambio, object idmoeda,
            object idcontacontabil, object idreduzido, object idexterno, string dtPagamento, string dsfaturaconferencia, string idcontabaixa, int fatagrupada, int idpagamento, int idusuarioSession)
        {
            // One parsed payment date serves as both movement and competence date; text that
            // cannot be parsed throws before any field is set.
            DateTime data = Convert.ToDateTime(dtPagamento);
            lancamentos.AllClean();
            lancamentos.addCampo("idunidade", idempresa);
            lancamentos.addCampo("idempresa", idempresa);
            lancamentos.addCampo("idvenda", idvenda);
            lancamentos.addCampo("dtmovimento", data);
            lancamentos.addCampo("dtCompetencia", data);
            // The complement is cut to its first 60 characters, so a long grouped-bill text loses
            // its tail.
            lancamentos.addCampo("dscomplemento", complemento.Length > 60 ? complemento.Substring(0, 60) : complemento);
            lancamentos.addCampo("dscomplementoII", dsfaturaconferencia);
            lancamentos.addCampo("vlvalor", valor);
            lancamentos.addCampo("vlvalormo", valormo);
            lancamentos.addCampo("vlcambio", cambio);
            lancamentos.addCampo("idmoeda", idmoeda);
            lancamentos.addCampo("dsoperacao", operacao);
            lancamentos.addCampo("idcontacontabil", idcontacontabil);
            lancamentos.addCampo("idreduzido", idreduzido);
            lancamentos.addCampo("idexterno", idexterno);
            // An empty settlement account is stored as null, not as an empty string.
            lancamentos.addCampo("idreduzidocpartida", string.IsNullOrEmpty(idcontabaixa) ? null : idcontabaixa);
            lancamentos.addCampo("dssistemagerou", "S");
            lancamentos.addCampo("dsoperacaocontas", "FATREEMBOLSOS");
            // IdFatAgrupada and idpagamento are set only when positive, so entries without them
            // leave those fields out.
            if (fatagrupada > 0)
            {
                lancamentos.addCampo("IdFatAgrupada", fatagrupada);
            }
            if (idpagamento > 0)
            {
                lancamentos.addCampo("idpagamento", idpagamento);
            }
            lancamentos.Insert(idusuarioSession);
            // Clearing after the insert leaves the shared cLancamentos instance empty for the next
            // refund or caller.
            lancamentos.AllClean();
        }
    }
}
