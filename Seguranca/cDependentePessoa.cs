/*
 * Binds the dependentespessoa table to cGeradorSql's generated SQL and adds no members of its own.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Dependants of a person (dependentespessoa).
    /// </summary>
    public class cDependentePessoa : cGeradorSql
    {
        public cDependentePessoa(SqlTransaction ttransacao) : base("dependentespessoa")
        {
            // With a null transaction, the base opens its own connection and transaction at the
            // first command.
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
    }
}
