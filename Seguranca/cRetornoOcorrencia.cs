/*
 * Maps the retornoocorrencia table, which holds bank return occurrences with bank, motive,
 * occurrence, date and file name. It turns stored occurrence dates into HTML option markup for a
 * date picker, and lists the occurrences of one date and bank. That date is the yyyy-MM-dd value
 * produced by ListaDataOcorrencias, and it goes into ListaOcorrencias as its dtocorrencia
 * argument. Queries run through the inherited executaQuerySql, inside the constructor's
 * transaction when one is given.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Seguranca
{
    public class cRetornoOcorrencia : cGeradorSql
    {
        public cRetornoOcorrencia() : base("retornoocorrencia", (SqlTransaction)null, "")
        {
        }

        public cRetornoOcorrencia(SqlTransaction ttransacao) : base("retornoocorrencia")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        [Atributo(IsPk = true)]
        public int idretornoerro { get; set; }
        [Atributo(IsFk = true)]
        public int idbanco { get; set; }
        public string dsmotivo { get; set; }
        public string dsocorrencia { get; set; }
        public DateTime dtocorrencia { get; set; }
        public string nmarquivo { get; set; }

        /// <summary>
        /// Builds option tags for the distinct occurrence dates of a bank within a range, newest
        /// first.
        /// </summary>
        public string ListaDataOcorrencias(string idbanco, string dtInicio, string dtFim)
        {
            // Null arguments become empty strings, and quotes are doubled. BETWEEN includes both
            // ends of the range.
            String csql = @"select  distinct dtocorrencia, CONVERT(varchar(10), dtocorrencia, 103) data
                    FROM	retornoocorrencia
                    where 	idbanco = '" + (idbanco ?? "").Replace("'", "''") + "' AND dtocorrencia BETWEEN '" + (dtInicio ?? "").Replace("'", "''") + "' AND '" + (dtFim ?? "").Replace("'", "''") + @"'
                    ORDER BY dtocorrencia DESC";
            DataTable dt = this.executaQuerySql(csql, true);

            // The leading empty-valued Selecione option is always present, so an empty result
            // still yields a one-option list.
            string cbOptions = "<option value=''>Selecione</option>";
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // The value is the ISO date and the text is the dd/mm/yyyy form from style 103.
                // For example, 2024-03-05 is shown as 05/03/2024.
                cbOptions += string.Format(@"<option value='{0}'>{1}</option>", Convert.ToDateTime(dt.Rows[i]["dtocorrencia"]).ToString("yyyy-MM-dd"), dt.Rows[i]["data"]);
            }
            return cbOptions;
        }

        /// <summary>
        /// Lists the contracts, customers, occurrence descriptions, motives and due dates for one
        /// bank on one occurrence date, ordered by contract and due date.
        /// </summary>
        public DataTable ListaOcorrencias(string dtocorrencia, object idbanco)
        {
            // Inner joins keep only occurrences whose contract, person, remittance record,
            // occurrence and motive all exist. Rows with motive '0' and installment 1 are
            // excluded. Convert.ToString turns a null idbanco into an empty string.
            string csql = string.Format(
                @"
                select  distinct c.nrcontrato, p.dsRazao, o.dsdescricao ,om.dsmotivo, P.nrcep, 
                        CONVERT(VARCHAR(10), ar.dtvencimento, 103) vencimento, ar.nrparcela, ar.dtvencimento
                from    retornoocorrencia r
                        join contratos c on c.idcontrato = r.idcontrato
                        join pessoas p on p.idpessoa = c.idpessoa
                        join arquivoremessa ar on ar.nrnsnumero = r.nrnsnumero and ar.idbanco = r.idbanco
                        join ocorrencias o on o.idocorrencia = r.ocorrencia
                        join ocorrenciasmotivo om on om.idocorrenciamotivo = r.idmotivo
                where   dtocorrencia = '{0}' AND om.idmotivo != '0' 
                        and r.idbanco = '{1}' and nrparcela != 1
                ORDER BY nrcontrato, dtvencimento
                ", (dtocorrencia ?? "").Replace("'", "''"), Convert.ToString(idbanco).Replace("'", "''"));

            return this.executaQuerySql(csql, true);
        }
    }
}
