using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Distribution of the services of a day among guides and vehicles (distribuicao).
    /// </summary>
    public class cDistribuicao : cGeradorSql
    {
        public cDistribuicao(SqlTransaction ttransacao) : base("distribuicao")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Where the distribution comes from: "ESCALA" when it is made from a schedule.
        /// </summary>
        public string Origem { get; set; }

        /// <summary>
        /// Note written on the accounts the distribution generates.
        /// </summary>
        public string Observacao { get; set; }
    }
}
