using System.Collections.Generic;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Travellers of the receptive sales (paxreceptivo); flPrincipal 'SIM' marks the main one.
    /// </summary>
    public class cPaxReceptivo : cGeradorSql
    {
        public cPaxReceptivo() : base("paxreceptivo", null, "")
        {
        }

        public cPaxReceptivo(SqlTransaction ttransacao) : base("paxreceptivo")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// The period an API caller asks for.
        /// </summary>
        public class ParametrosManuaisAPI
        {
            public string periodoInicial { get; set; }
            public string periodoFinal { get; set; }
        }

        /// <summary>
        /// The main traveller of each sale that has a service presented between primeiroDia and
        /// ultimoDia, one row per sale.
        /// </summary>
        public List<Dictionary<string, object>> consultaPaxPrincipalPeriodo(string primeiroDia, string ultimoDia)
        {
            string sql = @"
                SELECT  p.idVenda,
                        p.nmPax,
                        p.email,
                        p.dsTelefone,
                        MIN(vi.DATAAPRESENTACAO) DataApresentacao
                FROM    paxreceptivo p
                        JOIN vendaitens vi ON vi.IDVENDA = p.idVenda
                WHERE   p.flPrincipal = 'SIM' AND
                        vi.DATAAPRESENTACAO BETWEEN @primeiroDia AND @ultimoDia
                GROUP BY p.idVenda, p.nmPax, p.email, p.dsTelefone
                ORDER BY p.idVenda";
            addParametro("primeiroDia", primeiroDia);
            addParametro("ultimoDia", ultimoDia);
            return executaQuerySqlListObj(sql, true);
        }

        public int idVenda { get; set; }
        public string nmPax { get; set; }
        public string tpPax { get; set; }
        public string flPrincipal { get; set; }
        public string dsTelefone { get; set; }
    }
}
