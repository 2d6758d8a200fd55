/*
 * Binds tipocategoria to cGeradorSql, either standalone or within a transaction the caller already
 * opened.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Categories of the accounts (tipocategoria).
    /// </summary>
    public class cTipoCategoria : cGeradorSql
    {
        public cTipoCategoria() : base("tipocategoria", null, "")
        {
        }

        public cTipoCategoria(SqlTransaction ttransacao) : base("tipocategoria")
        {
            if (ttransacao != null)
            {
                // The connection is taken from the transaction, so both point at the same session.
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
    }
}
