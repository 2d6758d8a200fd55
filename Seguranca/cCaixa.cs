using System;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Cash and accounting periods closed per ledger account (fechamentocontabil).
    /// </summary>
    public class cCaixa : cGeradorSql
    {
        public cCaixa(SqlTransaction ttransacao) : base("fechamentocontabil")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// 1 when the ledger account's cash (or, with idUnidade, the unit's) is closed on that
        /// date, 0 when it is open.
        /// </summary>
        public int fncfechaMovimentoContabil(DateTime data, int idContaContabil, int idUnidade)
        {
            addParametro("data", data.Date);
            addParametro("idContaContabil", idContaContabil);
            addParametro("idUnidade", idUnidade);
            return Convert.ToInt32(executaEscalar("SELECT COUNT(*) FROM fechamentocontabil WHERE idcontacontabil = @idContaContabil AND (idunidade = @idUnidade OR @idUnidade = 0) AND @data BETWEEN dtinicial AND dtfinal", false)) > 0 ? 1 : 0;
        }
    }
}
