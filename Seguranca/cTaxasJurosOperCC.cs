/*
 * Maps taxasjurosopercc, holding an operator's operation fee and advance fee as decimals; it can
 * join a caller's transaction.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Fees of the card operators by number of instalments (taxasjurosopercc).
    /// </summary>
    public class cTaxasJurosOperCC : cGeradorSql
    {
        public cTaxasJurosOperCC() : base("taxasjurosopercc", null, "")
        {
        }

        public cTaxasJurosOperCC(SqlTransaction ttransacao) : base("taxasjurosopercc")
        {
            // Without a transaction the object keeps the connection chosen by the base
            // constructor.
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        public decimal ntaxaoperacao { get; set; }
        public decimal ntaxaantecipacao { get; set; }
    }
}
