/*
 * Maps FluxoCaixaConciliacaoDetalhes rows and loads every detail line of one reconciliation id as
 * a DataTable. The transaction constructor reuses a given SqlTransaction and that transaction's
 * connection, and a null transaction leaves the base defaults in place.
 */
using System.Data;

namespace Seguranca
{
    public class cFluxoCaixaConciliacaoDetalhes : cGeradorSql
    {
        public cFluxoCaixaConciliacaoDetalhes() : base("FluxoCaixaConciliacaoDetalhes") { }
        public cFluxoCaixaConciliacaoDetalhes(System.Data.SqlClient.SqlTransaction ttransacao) : base("FluxoCaixaConciliacaoDetalhes")
        {
            if (ttransacao != null)
            {
                base.trasacao = ttransacao;
                base.conexao = ttransacao.Connection;
            }
        }

        public int idFluxoCaixaConciliacaoDetalhes { get; set; }
        public int idFluxoCaixaConciliacao { get; set; }
        public string data { get; set; }
        public string descricao { get; set; }
        public string documento { get; set; }
        public decimal creditodebito { get; set; }
        public decimal saldoParcial { get; set; }

        public System.Data.DataTable getFluxoCaixaConciliacaoDetalhes(int idFluxoCaixaConciliacao, string dtInicial, string dtFinal, int statusConciliado)
        {
            // The id is an int, so formatting it into the text yields only digits. The select also
            // returns conciliado, which has no property on this class.
            string sql =  string.Format(@"
                      SELECT idFluxoCaixaConciliacaoDetalhes, idFluxoCaixaConciliacao, data, descricao, documento, creditodebito, saldoParcial, conciliado
                      FROM FluxoCaixaConciliacaoDetalhes 
                      WHERE idFluxoCaixaConciliacao = {0}; ", idFluxoCaixaConciliacao);

            // The second argument is false here, while the sugest methods in this program pass
            // true.
            return base.executaQuerySql(sql, false);
        }
    }
}
