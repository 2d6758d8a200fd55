/*
 * Maps the reembolsos_outros table (other refunds), whose rows have supplier, client, company,
 * accounting account, grouped invoice, amounts in local and charged currency, and a debit or
 * credit operation. getListaReembolsos builds a filtered listing by appending one condition per
 * filter that is set, then runs it through the inherited executaQuerySql. A transaction passed to
 * the constructor is shared by later calls.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Seguranca
{
    public class cReembolsosOutros : cGeradorSql
    {
        public cReembolsosOutros()
            : base("reembolsos_outros", (SqlTransaction)null, "")
        {
        }

        /// <summary>
        /// A supplied transaction and its connection replace the inherited trasacao and conexao.
        /// With null, the object keeps the base constructor's settings.
        /// </summary>
        public cReembolsosOutros(SqlTransaction ttransacao) : base("reembolsos_outros")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Atributo marks the key and the foreign-key columns for cGeradorSql.
        /// </summary>
        [Atributo(IsPk = true)]
        public int idoutrosreembolsos { get; set; }
        [Atributo(IsFk = true)]
        public int idcontacontabil { get; set; }
        [Atributo(IsFk = true)]
        public int idempresa { get; set; }
        [Atributo(IsFk = true)]
        public int idfatagrupada { get; set; }
        [Atributo(IsFk = true)]
        public int idfornecedor { get; set; }
        public DateTime ddata { get; set; }
        public string dsfaturafornecedor { get; set; }
        public string dsfaturaconferencia { get; set; }
        public string dsobservacao { get; set; }
        public string dsoperacao { get; set; }
        /// <summary>
        /// nvalor is the amount and nvalormo the amount in the currency given by idmoedacob, as the
        /// listing pairs nvalormo with that currency's symbol.
        /// </summary>
        public decimal nvalor { get; set; }
        public decimal nvalormo { get; set; }
        public int idmoedacob { get; set; }
        public int idpacote { get; set; }
        public int idconta { get; set; }
        public int idcliente { get; set; }

        /// <summary>
        /// Lists other refunds with supplier, client, account, company and currency names, filtered
        /// by any of the given arguments. Zero ids, an empty invoice text and null dates mean no
        /// filter.
        /// </summary>
        public DataTable getListaReembolsos(int idUnidade, int idFornecedor, int idContaContabil, string dsFaturaConferencia, object dtInicio, object dtFim, int idcliente)
        {
            // Display formatting happens in SQL: the supplier and account are prefixed with their
            // id in parentheses, the date is dd/mm/yyyy (style 103), D shows as Pagar and C as
            // Receber (other codes become NULL), and CR LF in observations becomes a space. The
            // constant origem is 0. Every join is outer, so a refund keeps its row even when a
            // lookup is missing.
            string csql = @"SELECT
	                        r.idoutrosreembolsos,
	                        '(' + CAST(p.idPessoa AS VARCHAR) + ') ' + p.dsRazao dsRazao,
	                        CONVERT(VARCHAR, r.ddata, 103) ddata,
	                        r.dsfaturafornecedor,
                            r.dsfaturaconferencia,
	                        r.nvalor,
                            r.idcontacontabil,
                            r.idfatagrupada,
	                        CASE r.dsoperacao WHEN 'D' THEN 'Pagar' WHEN 'C' THEN 'Receber' END dsoperacao,
	                        '(' + CAST(cc.idcontacontabil AS VARCHAR) + ') ' + nmcontacontabil nmcontacontabil,
	                        REPLACE(r.dsobservacao, CHAR(13) + CHAR(10), ' ') dsobservacao,
	                        r.idfatagrupada,
                            uni.nmunidade, 0 origem,
                            r.idmoedacob,
                            r.nvalormo,
                            mo.dssimbolo as dsmoedacob,
                            r.idcliente , cli.dsRazao as cliente,
                            r.idconta, c.idtitulo
                        FROM
	                        reembolsos_outros AS r 
                            LEFT OUTER JOIN contas c on c.idconta  = r.idconta 
                            LEFT OUTER JOIN pessoas AS p ON r.idfornecedor = p.idPessoa 
                            LEFT OUTER JOIN pessoas AS cli ON cli.idPessoa = r.idcliente 
                            LEFT OUTER JOIN contascontabeis AS cc ON r.idcontacontabil = cc.idcontacontabil
                            LEFT OUTER JOIN unidades uni on uni.idunidade = r.idempresa
                            LEFT OUTER JOIN moedas mo on mo.idmoeda = r.idmoedacob
                        WHERE (1 = 1)";

            // The integer ids are concatenated as numbers, so a unit of 3 adds AND (r.idempresa =
            // 3).
            if (idUnidade != 0)
            {
                csql += " AND (r.idempresa = " + idUnidade + ")";
            }

            if (idFornecedor != 0)
            {
                csql += " AND (p.idPessoa = " + idFornecedor + ")";
            }

            if (idContaContabil != 0)
            {
                csql += " AND (cc.idcontacontabil = " + idContaContabil + ")";
            }

            if (idcliente != 0)
            {
                csql += " AND (r.idcliente = " + idcliente + ")";
            }

            // Matches the conference invoice as a substring, with single quotes doubled inside the
            // literal.
            if (!String.IsNullOrEmpty(dsFaturaConferencia))
            {
                csql += " AND (r.dsfaturaconferencia LIKE '%" + dsFaturaConferencia.Replace("'", "''") + "%')";
            }

            // The object must hold a DateTime, or the cast throws InvalidCastException. It is
            // written as yyyy-MM-dd, so 5 March 2024 becomes '2024-03-05' and the comparison is
            // inclusive.
            if (dtInicio != null)
            {
                csql += " AND (r.ddata >= '" + ((DateTime)dtInicio).ToString("yyyy-MM-dd") + "')";
            }

            // Same cast and format as the start date, giving an inclusive upper bound on r.ddata.
            if (dtFim != null)
            {
                csql += " AND (r.ddata <= '" + ((DateTime)dtFim).ToString("yyyy-MM-dd") + "')";
            }
            // Sorting comes after all filters, so that the ORDER BY closes the statement.
            csql += " ORDER BY r.ddata, p.dsRazao, cc.nmcontacontabil";

            return this.executaQuerySql(csql, true);
        }
    }
}
