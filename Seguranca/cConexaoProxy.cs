/*
 * Defines no queries of its own; it only provides a cGeradorSql instance with an empty table name,
 * optionally bound to a caller's transaction and its connection.
 */
namespace Seguranca
{
    public class cConexaoProxy : cGeradorSql
    {
        public cConexaoProxy()
            : base("")
        { 
        
        }
        public cConexaoProxy(System.Data.SqlClient.SqlTransaction ttransacao)
            : base("")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
    }
}
