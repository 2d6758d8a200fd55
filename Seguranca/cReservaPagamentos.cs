/*
 * Binds cGeradorSql to the reservapagamentos table, with or without a caller's transaction and its
 * connection.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public class cReservaPagamentos : cGeradorSql
    {
        public cReservaPagamentos() : base("reservapagamentos", null, "")
        {
        }

        public cReservaPagamentos(SqlTransaction ttransacao) : base("reservapagamentos")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
    }
}
