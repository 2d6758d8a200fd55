using System.Data;
using System;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Commission percentages of the promoters (perpromotor).
    /// </summary>
    public class cPerPromotor : cGeradorSql
    {
        public cPerPromotor(SqlTransaction ttransacao) : base("perpromotor")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// The commission percentage registered for the promoter (column PerPromotor).
        /// </summary>
        public DataTable getPerPromotor(string idPromotor, bool fechaConexao)
        {
            addParametro("idPromotor", idPromotor);
            return executaQuerySql("SELECT idpromotor, percomissao AS PerPromotor FROM perpromotor WHERE idpromotor = @idPromotor", fechaConexao);
        }

        /// <summary>
        /// The promoter's commission at that percentage of the item total, in local currency and
        /// in the item's currency.
        /// </summary>
        public (decimal NCOMISSAOPROMOTOR, decimal NCOMISSAOPROMOTORMO) calcularComissaoPromotor(decimal percentual, decimal totalLocal, decimal totalMoeda)
        {
            return (Math.Round(totalLocal * percentual / 100, 2), Math.Round(totalMoeda * percentual / 100, 2));
        }
    }
}
