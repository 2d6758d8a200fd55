/*
 * Maps the TarifarioPacoteServico table, which links a package to a tariff, service and supplier,
 * and lists a package's services for display. A single query joins tariff dates, service and
 * supplier names, and can optionally be limited to tariffs valid on a given date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using Newtonsoft.Json;

namespace Seguranca
{
    public class cTarifariosPacoteServico : cGeradorSql
    {

        /// <summary>
        /// Flagged with IsPk for the cGeradorSql base.
        /// </summary>
        [Atributo(IsPk = true)]
        public int idTarifarioPacoteServico { get; set; }
        public int idTarifarioPacote { get; set; }
        public int idTarifario { get; set; }
        public int idServico { get; set; }
        public int idFornecedor { get; set; }

        public cTarifariosPacoteServico() : base("TarifarioPacoteServico")
        {

        }

        public cTarifariosPacoteServico(SqlTransaction ttransacao) : base("TarifarioPacoteServico")
        {
            // A null transaction leaves the base default connection in place.
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// dsServico is built as the service name followed by the tariff validity range in
        /// dd/mm/yyyy, SQL Server style 103.
        /// </summary>
        public List<Dictionary<string, object>> buscarItensCombo(int idCombo, string DataAtividade = "")
        {
            string sql = $@"
select t.idTarifario, idTarifarioPacoteServico, idTarifarioPacote, 
s.idServico, CONCAT(s.DsNome, ' - De ', convert(varchar(10),t.dtDatainicial,103), ' Até ', convert(varchar(10),t.dtDataFinal,103)) dsServico, tp.idFornecedor, forn.dsRazao dsFornecedor,
s.dsCateg
from TarifarioPacoteServico tp
left outer join tarifario t on t.idTarifario = tp.idTarifario
left outer join servicos s on s.IdServico = tp.idServico
left outer join pessoas forn on forn.idPessoa = tp.idFornecedor
where idTarifarioPacote = {idCombo}";
            // An empty or null DataAtividade returns every service in the combo regardless of
            // tariff dates.
            if (!string.IsNullOrEmpty(DataAtividade))
            {
                // Quotes are doubled so the date fits inside the SQL literal.
                sql += " and '" + DataAtividade?.Replace("'", "''") + "' between t.dtDatainicial and t.dtDataFinal ";
            }

            return executaQuerySqlListObj(sql, false);
        }
    }


}
