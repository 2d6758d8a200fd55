/*
 * Builds the home-page flight suggestions. For each OtaCidadeAereoSugestao row it picks one
 * OtaSugestaoAereo entry and returns its fare, dates and origin and destination airports.
 */
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cOtaSugestaoAereo : cGeradorSql
    {
        public cOtaSugestaoAereo() : base("OtaSugestaoAereo") { } 
    
        public cOtaSugestaoAereo(SqlTransaction ttransacao) : base("OtaSugestaoAereo")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }


        /// <summary>
        /// The derived table takes, for each row of OtaCidadeAereoSugestao, the highest
        /// idsugestaoaereo among its suggestions whose dtinicial is still in the future. Groups
        /// with no such suggestion yield NULL there, and the inner join then drops them.
        /// </summary>
        public DataTable getSugestaoAereoHome()
        {
            // aeroportos is joined twice: the alias aeroportos_1 resolves the origin airport and
            // the unaliased table the destination, which is why the two dsaeroporto and dsiata
            // columns carry different names.
            string _sql = @"
                            SELECT
                                idaereosugestao,
	                            tmp.idsugestaoaereo,
	                            OtaSugestaoAereo.vltarifa,
	                            OtaSugestaoAereo.dtinicial,
	                            OtaSugestaoAereo.dtfinal,
	                            aeroportos_1.dsaeroporto AS aereroporto_origem,
	                            aeroportos.dsaeroporto AS aeroporto_destino,
	                            aeroportos_1.dsiata AS iata_origem,
	                            aeroportos.idcidade,
	                            aeroportos.dsiata AS iata_destino
                            FROM
	                            (
		                            SELECT
			                            TOP (100) PERCENT (
				                            SELECT
					                            TOP (1) idsugestaoaereo
				                            FROM
					                            OtaSugestaoAereo AS a
				                            WHERE
					                            (
						                            idaereosugestao = b.idaereosugestao
					                            )
				                            AND (dtinicial > GETDATE())
				                            ORDER BY
					                            idsugestaoaereo DESC
			                            ) AS idsugestaoaereo
		                            FROM
			                            OtaCidadeAereoSugestao AS b
		                            ORDER BY
			                            NEWID()
	                            ) AS tmp
                            INNER JOIN OtaSugestaoAereo ON tmp.idsugestaoaereo = OtaSugestaoAereo.idsugestaoaereo
                            INNER JOIN aeroportos AS aeroportos_1 ON OtaSugestaoAereo.idaeroportoorigem = aeroportos_1.idaeroporto
                            INNER JOIN aeroportos ON OtaSugestaoAereo.idaeroportodestino = aeroportos.idaeroporto
             ";

            return this.executaQuerySql(_sql); ;
        }
    }
}
