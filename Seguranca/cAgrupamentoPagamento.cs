/*
 * Binds the agrupamentopagamento table to cGeradorSql, optionally inside a caller's transaction.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Payment groupings: cash, card, invoiced… (agrupamentopagamento).
    /// </summary>
    public class cAgrupamentoPagamento : cGeradorSql
    {
        public cAgrupamentoPagamento(SqlTransaction ttransacao) : base("agrupamentopagamento")
        {
            // With a null transaction, conexao stays as the base constructor set it.
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        public string tpCategoria { get; set; }
    }
}
