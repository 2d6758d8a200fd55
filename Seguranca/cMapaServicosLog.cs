/*
 * Binds the MapaServicosLog table name to cGeradorSql and adds no members. A non-null transaction
 * given to the second constructor supplies both the transaction and its connection.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public class cMapaServicosLog : cGeradorSql
    {
        public cMapaServicosLog() : base("MapaServicosLog") { }
        public cMapaServicosLog(System.Data.SqlClient.SqlTransaction ttransacao) : base("MapaServicosLog")
        {
            if (ttransacao != null)
            {
                base.trasacao = ttransacao;
                base.conexao = ttransacao.Connection;
            }
        }
    }
}
