/*
 * Reads one user's permission row from usuariospermissoes: carregarPermissoes filters by idusuario
 * and loads, and then the two flags are read back as integers.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Permissions of each user (usuariospermissoes).
    /// </summary>
    public class cUsuarioPermissoes : cGeradorSql
    {
        public cUsuarioPermissoes() : base("usuariospermissoes", null, "")
        {
        }

        public cUsuarioPermissoes(SqlTransaction ttransacao) : base("usuariospermissoes")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Loads the permissions of the user.
        /// </summary>
        public void carregarPermissoes(int idUsuario)
        {
            // The idusuario filter is added after AllClean and before Carregar, so the load runs
            // with it.
            AllClean();
            addWhere("idusuario", idUsuario);
            Carregar();
        }

        /// <summary>
        /// Read by column name through getValorAsInt; it runs no query of its own.
        /// </summary>
        public int concededescontos
        {
            get { return getValorAsInt("concededescontos"); }
        }

        public int contabilizavenda
        {
            get { return getValorAsInt("contabilizavenda"); }
        }
    }
}
