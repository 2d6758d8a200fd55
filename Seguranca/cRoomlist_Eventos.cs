/*
 * Binds cGeradorSql to the roomlist_eventos table, with or without a caller's transaction and its
 * connection.
 */
using System.Web;
using System.Data.SqlClient;

namespace Seguranca
{
    public  class cRoomlist_Eventos : cGeradorSql
    {
        public cRoomlist_Eventos() : base("roomlist_eventos", null, "")
        {
        }

        public cRoomlist_Eventos(SqlTransaction ttransacao) : base("roomlist_eventos")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
    }
}
