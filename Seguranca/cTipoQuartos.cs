using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Room types of the hotels (tipoquartos).
    /// </summary>
    public class cTipoQuartos : cGeradorSql
    {
        public cTipoQuartos(SqlTransaction ttransacao) : base("tipoquartos")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// The room types, by name.
        /// </summary>
        public DataTable listaCadastroTipoQuarto()
        {
            return executaQuerySql("SELECT IdTipoQuarto, dsNome FROM tipoquartos ORDER BY dsNome", false);
        }
    }
}
