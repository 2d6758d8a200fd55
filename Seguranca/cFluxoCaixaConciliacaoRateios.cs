/*
 * Binds the FluxoCaixaConciliacaoRateios table name to cGeradorSql and adds no members. The second
 * constructor adopts a non-null transaction and its connection.
 */
namespace Seguranca
{
    public class cFluxoCaixaConciliacaoRateios : cGeradorSql
    {
        public cFluxoCaixaConciliacaoRateios() : base("FluxoCaixaConciliacaoRateios") { }
        public cFluxoCaixaConciliacaoRateios(System.Data.SqlClient.SqlTransaction ttransacao) : base("FluxoCaixaConciliacaoRateios")
        {
            if (ttransacao != null)
            {
                base.trasacao = ttransacao;
                base.conexao = ttransacao.Connection;
            }
        }
    }
}
