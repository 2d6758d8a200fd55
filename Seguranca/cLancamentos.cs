/*
 * Maps a row of the "lancamentos" table onto properties, flagging the key and foreign-key columns
 * with Atributo for the base cGeradorSql, and adds two raw SQL lookups. One constructor uses the
 * default base arguments, and the other binds the object to an existing transaction and its
 * connection so later queries run inside it. exportarLancamentos builds an EXEC of a stored
 * procedure from six string filters. confereexisteciafatura returns a supplier id matching a given
 * dsfaturaconferencia. Both pass their text values through textoSql before splicing them into the
 * SQL text.
 */
using System;
using System.Data.SqlClient;
using System.Linq;

namespace Seguranca
{
    public partial class cLancamentos : cGeradorSql
    {
        /// <summary>
        /// The only property flagged IsPk; the id properties below carry IsFk instead.
        /// </summary>
        [Atributo(IsPk = true)]
        public int idlancamento { get; set; }

        [Atributo(IsFk = true)]
        public int idcentrocusto { get; set; }

        [Atributo(IsFk = true)]
        public int idconta { get; set; }

        /// <summary>
        /// Unlike the other foreign keys, this one and idcontacontabilcpartida are strings, not
        /// ints.
        /// </summary>
        [Atributo(IsFk = true)]
        public string idcontacontabil { get; set; }


        [Atributo(IsFk = true)]
        public string idcontacontabilcpartida { get; set; }

        [Atributo(IsFk = true)]
        public int idcontrolelancamento { get; set; }

        [Atributo(IsFk = true)]
        public int idempresa { get; set; }

        [Atributo(IsFk = true)]
        public int idescala { get; set; }

        [Atributo(IsFk = true)]
        public int idexterno { get; set; }

        [Atributo(IsFk = true)]
        public int idexternocpartida { get; set; }

        [Atributo(IsFk = true)]
        public int IdFatAgrupada { get; set; }

        [Atributo(IsFk = true)]
        public int idhistorico { get; set; }

        [Atributo(IsFk = true)]
        public int idItem { get; set; }

        [Atributo(IsFk = true)]
        public int idlancamentocpartida { get; set; }

        [Atributo(IsFk = true)]
        public int idlancamentodavenda { get; set; }

        [Atributo(IsFk = true)]
        public int idlancorigem { get; set; }

        [Atributo(IsFk = true)]
        public int idmoeda { get; set; }

        [Atributo(IsFk = true)]
        public int idpacote { get; set; }

        [Atributo(IsFk = true)]
        public int idpagamento { get; set; }

        [Atributo(IsFk = true)]
        public int idpagamentopax { get; set; }

        [Atributo(IsFk = true)]
        public int idreduzido { get; set; }

        [Atributo(IsFk = true)]
        public int idreduzidocpartida { get; set; }

        [Atributo(IsFk = true)]
        public int idreembolsolucro { get; set; }

        [Atributo(IsFk = true)]
        public int idreembolsopago { get; set; }

        [Atributo(IsFk = true)]
        public int idreembolsorecebido { get; set; }

        [Atributo(IsFk = true)]
        public int idservico { get; set; }

        [Atributo(IsFk = true)]
        public int idtitulo { get; set; }

        [Atributo(IsFk = true)]
        public int idunidade { get; set; }

        [Atributo(IsFk = true)]
        public int idunidadecpartida { get; set; }

        [Atributo(IsFk = true)]
        public int idusuario { get; set; }

        [Atributo(IsFk = true)]
        public int idvenda { get; set; }
        /// <summary>
        /// Properties from here on carry no Atributo flag and are plain columns.
        /// </summary>
        public string dscomplemento { get; set; }
        public string dscomplementoII { get; set; }
        public string dsoperacao { get; set; }
        public string dsoperacaocontas { get; set; }
        public string dssistemagerou { get; set; }
        public DateTime dtCompetencia { get; set; }
        public DateTime dtinclusao { get; set; }
        public DateTime dtmovimento { get; set; }
        public DateTime dtvencimento { get; set; }
        public DateTime dtvenvimento { get; set; }
        public int flstatusconfirmacao { get; set; }
        public string ipexterno { get; set; }
        public string ipinterno { get; set; }
        public int nClassificacaoUsuario { get; set; }
        public int nrparcela { get; set; }
        public decimal vlcambio { get; set; }
        public decimal vlvalor { get; set; }
        public decimal vlvalormo { get; set; }
        public decimal vlvalormoeda { get; set; }


        /// <summary>
        /// Passes the table name plus a null and an empty string to the base, leaving the
        /// connection to whatever the base sets up.
        /// </summary>
        public cLancamentos() : base("lancamentos", null, "")
        { }

        public cLancamentos(SqlTransaction ttransacao) : base("lancamentos")
        {
            // With a null transaction nothing is overridden, so the object behaves like one built
            // by the parameterless constructor.
            if (ttransacao != null)
            {
                // Transaction and connection are set together because a command enlisted in a
                // transaction must run on that transaction's own connection.
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
        public System.Data.DataTable exportarLancamentos(string dtInicio, string dtFinal, string conta, string dscomp, string valor, string idFatAgrupada)
        {
            // Every argument is quoted, so a null filter becomes an empty literal '' and a conta
            // of O'Brien is sent as 'O''Brien'.
            string query = " EXEC dbo.Pesquisa_LancamentoContabil '" + textoSql(dtInicio) + "','" + textoSql(dtFinal) + "', '" + textoSql(conta) + "', '" + textoSql(dscomp) + "', '" + textoSql(valor) + "', '" + textoSql(idFatAgrupada) + "' ";
            return this.executaQuerySql(query, true);
        }

        private static string textoSql(string valor)
        {
            // Null passes through unchanged; string concatenation then renders it as empty text.
            return valor == null ? null : valor.Replace("'", "''");
        }

        public int confereexisteciafatura(string dsfaturaconferencia, int idfornecedordebito, int idfornecedorcredito, SqlTransaction transacao)
        {
            // The instance is used only as a query runner bound to the caller's transaction.
            cFatAgrupadaContas f = new cFatAgrupadaContas(transacao);
            // Only the text value needs escaping; the two supplier ids are ints and are formatted
            // directly. top(1) returns one match even if both suppliers qualify.
            string query = string.Format(@"select top(1) idfornecedor from vendapax p left outer join vendames m on m.idvenda= p.idvenda
                   left outer join vendaitens i on i.idvenda = p.idvenda and i.idseqitens = p.idseqitens
                   where m.nsituacao <> 3 and dsfaturaconferencia = '{0}' and (i.idfornecedor = {1} or i.idfornecedor = {2})",
                   textoSql(dsfaturaconferencia), idfornecedordebito, idfornecedorcredito);
            System.Data.DataTable lancamentos = new System.Data.DataTable();
            lancamentos = f.executaQuerySql(query, false);
            if (lancamentos.Rows.Count > 0)
            {
                // The WHERE clause requires idfornecedor to equal one of the ids, so the value
                // read here is not DBNull.
                return Convert.ToInt32(lancamentos.Rows[0]["idfornecedor"]);

            }
            // Returns 0 when no row matches, so a real supplier id of 0 would look the same as no
            // match.
            return 0;
        }

    }
}
