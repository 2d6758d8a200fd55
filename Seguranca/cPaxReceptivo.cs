using System;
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

        /// <summary>
        /// Of the last quantidade travellers put in the sale, those of the type tpPax, oldest first:
        /// those an import has just inserted for one item.
        /// </summary>
        public List<Dictionary<string, dynamic>> BuscarPaxReceptivoPorQuantidadeETipo(int idVenda, string tpPax, int quantidade, bool fechaConexao)
        {
            string sql = @"
                SELECT  p.idPaxReceptivo, p.nmPax, p.tpPax
                FROM    (
                            SELECT  TOP (@quantidade) idPaxReceptivo, nmPax, tpPax
                            FROM    paxreceptivo
                            WHERE   idVenda = @idVenda
                            ORDER BY idPaxReceptivo DESC
                        ) p
                WHERE   p.tpPax = @tpPax
                ORDER BY p.idPaxReceptivo";
            addParametro("idVenda", idVenda);
            addParametro("tpPax", tpPax);
            addParametro("quantidade", quantidade);
            return executaQuerySqlListDynamic(sql, fechaConexao);
        }

        /// <summary>
        /// The travellers of the sale named nmPax (the main traveller of a Portal booking), in the
        /// order they were put in.
        /// </summary>
        public List<Dictionary<string, dynamic>> buscaIdPaxReceptivoPaxPrincipalPortal(int idVenda, string nmPax)
        {
            addParametro("idVenda", idVenda);
            addParametro("nmPax", nmPax);
            return executaQuerySqlListDynamic("SELECT idPaxReceptivo, nmPax FROM paxreceptivo WHERE idVenda = @idVenda AND nmPax = @nmPax ORDER BY idPaxReceptivo", false);
        }
    }
}
