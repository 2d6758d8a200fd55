/*
 * Binds the generic SQL builder to table ocupacaoquartos; when a caller's transaction is given,
 * the instance takes it and its connection as its own.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Room occupancies (ocupacaoquartos).
    /// </summary>
    public class cOcupacaoQuartos : cGeradorSql
    {
        public cOcupacaoQuartos(SqlTransaction ttransacao) : base("ocupacaoquartos")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
    }
}
