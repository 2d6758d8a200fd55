using System;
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

        public void contabilizacaodosReembolsos(string idsReembolsos, string dtPagamento, cLancamentos lancamentos, cReembolsoRec reembolsos, string p5, string p6, string p7, string p8, string p9, string idfornecedor, int idusuarioSession, string p12, int p13, string p14, string p15, bool p16, int p17)
        {
            throw new NotImplementedException();
        }
    }
}
