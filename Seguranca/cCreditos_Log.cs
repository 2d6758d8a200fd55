/*
 * Models one credit log row, with idCreditos_Log marked as the key, and reads back the latest
 * inclusion entry of a title. The constructors pass the log name to the base and can adopt a
 * caller's transaction; buscarLogInclusao then queries through the inherited executor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cCreditos_Log : cGeradorSql
    {
        [Atributo(IsPk = true)]
        public int idCreditos_Log { get; set; }
            public int idCliente { get; set; }
            public int idAgente { get; set; }
            public int idOperadora { get; set; }
            public int idEmissor { get; set; }
            public int idPacote { get; set; }
            public string vlvalor { get; set; }
            public string nParcelas { get; set; }
            public DateTime? dtEmissao { get; set; }
            public DateTime? dtVencimento { get; set; }
            public int nDiaVencimentoCC { get; set; }
            public int idTitulo { get; set; }
            public string nNumeroCartao { get; set; }
            public string dsAutorizacao { get; set; }
            public DateTime? dtHora { get; set; }
            public int idUsuario { get; set; }
            public string Operacao { get; set; }

        public cCreditos_Log()
            : base("Creditos_Log")
        {

        }

        /// <summary>
        /// Adopts the given transaction and its connection when not null, so the lookup below runs
        /// on that connection.
        /// </summary>
        public cCreditos_Log(SqlTransaction ttransacao) : base("Creditos_log")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public List<Dictionary<string, object>> buscarLogInclusao(int idtitulo)
        {
            // Takes the newest INCLUSAO row of the title and returns DATEDIFF(hour, now, dtHora),
            // which is negative for past entries: a row logged five hours ago gives -5.
            String sql = 
                String.Format(" select top(1) DATEDIFF(hour, GETDATE(), dtHora) as totalHoras\r\n" +
                            "                            from Creditos_Log where Operacao = 'INCLUSAO' and idTitulo = {0} \r\n" +
                            "                            order by dtHora desc", idtitulo);

            return executaQuerySqlListObj(sql, false);
        }
    }
}
