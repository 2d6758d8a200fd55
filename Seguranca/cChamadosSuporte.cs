/*
 * Lists support tickets: it binds to "chamadosSuporte" through the base, can join an open
 * transaction, and listaChamados returns every ticket with its user's name and a status label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cChamadosSuporte : cGeradorSql
    {

        public string dsAssunto { get; set; }
        public string dsObservacoes_HTML { get; set; }
        public string Servidor { get; set; }
        public string DataHora { get; set; }
        public string Screenshots { get; set; }

        public cChamadosSuporte()
            : base("chamadosSuporte")
        {

        }

        /// <summary>
        /// A non-null transaction and its connection go into inherited fields so queries share it;
        /// null leaves them unset here.
        /// </summary>
        public cChamadosSuporte(SqlTransaction ttransacao) : base("chamadosSuporte")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public List<Dictionary<string, object>> listaChamados()
        {
            // Status '0' reads PENDENTE, '1' EM REVISÃO, and anything else, null included,
            // CONCLUÍDO; the left join keeps tickets without a matching user, with Usuario null.
            String sql = "select idSuporte, dsAssunto, Servidor, DataHora, status, u.nmusuario Usuario, case when cs.status = '0' THEN 'PENDENTE' " +
                        "when cs.status = '1' then 'EM REVISÃO' else  'CONCLUÍDO' end nomeStatus from chamadosSuporte cs " +
                        "LEFT OUTER JOIN usuarios AS u ON u.idusuario = cs.idusuario";
            return executaQuerySqlListDynamic(sql, true, false);
        }

    }
}
