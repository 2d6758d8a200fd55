using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Accounting settings of each card operator or payment grouping (parametroscontabeis_financeira).
    /// </summary>
    public class cParametrosContabeisFinanceiro : cGeradorSql
    {
        public cParametrosContabeisFinanceiro() : base("parametroscontabeis_financeira", null, "")
        {
        }

        public cParametrosContabeisFinanceiro(SqlTransaction ttransacao) : base("parametroscontabeis_financeira")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// "S" when the operator's card instalments are booked net of its fee.
        /// </summary>
        public string dsGeraValorLiquido
        {
            get { return getValorAsString("dsGeraValorLiquido"); }
        }
    }
}
