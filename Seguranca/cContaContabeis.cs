/*
 * Queries the chart of accounts in ContasContabeis for lists, lookups, grid display, text export
 * and ledger extracts. Each method builds SQL text, fills its placeholders with string.Format and
 * returns the inherited executaQuerySql result as a DataTable. Free text goes through EscapaAspas
 * and ids through NumeroSql, private helpers matching those in cComissoesGeradas. The properties
 * are marked with Atributo as primary or foreign keys.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cContaContabeis : cGeradorSql
    {
        [Atributo(IsPk = true)]
        public int idcontacontabil { get; set; }
        [Atributo(IsFk = true)]
        public int idAgrupamentoPagamento { get; set; }
        [Atributo(IsFk = true)]
        public string idCategoria { get; set; }
        [Atributo(IsFk = true)]
        public int idcontacontabilpai { get; set; }
        [Atributo(IsFk = true)]
        public int idmoeda { get; set; }
        [Atributo(IsFk = true)]
        public int idnivel { get; set; }
        [Atributo(IsFk = true)]
        public int idunidade { get; set; }

        public string dscodcontabil { get; set; }
        public string dstipo { get; set; }
        public int flcaixa { get; set; }
        public int flexterno { get; set; }
        public string nmcontacontabil { get; set; }
        public int nrecebenavenda { get; set; }

        public cContaContabeis()
            : base("ContasContabeis")
        { 
        }
        public cContaContabeis(System.Data.SqlClient.SqlTransaction ttransacao)
            : base("ContasContabeis")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Doubles single quotes so the value fits inside a T-SQL literal; null gives an empty
        /// string.
        /// </summary>
        private static string EscapaAspas(object valor)
        {
            return Convert.ToString(valor).Replace("'", "''");
        }

        /// <summary>
        /// Applies the same integer normalisation as in cComissoesGeradas: non-integer text throws
        /// FormatException and null becomes 0.
        /// </summary>
        private static string NumeroSql(object valor)
        {
            return Convert.ToInt64(valor, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        public DataTable exportarContasTxt()
        {
            // Level 5 accounts are marked 'A' and the rest 'T'. The code is split into 1, 1, 2, 2
            // and 5 characters joined by points, so "12030400001" is exported as
            // "1.2.03.04.00001"; accounts without a code are left out.
            string query = @"
                            select case when idnivel = 5 then 'A' else 'T' end as tipoconta,
                            substring(contascontabeis.dscodcontabil,1,1)+'.'+
                            substring(contascontabeis.dscodcontabil,2,1)+'.'+
                            substring(contascontabeis.dscodcontabil,3,2)+'.'+
                            substring(contascontabeis.dscodcontabil,5,2)+'.'+
                            substring(contascontabeis.dscodcontabil,7,5) as dscodcontabil,nmcontacontabil,idcontacontabil, dstipo, idnivel
                            from contascontabeis where dscodcontabil is not null
                            order by dscodcontabil
                          ";
            query = string.Format(query);
            return this.executaQuerySql(query);
        }

        //Método que retorna a tabela de contascontabeis de acordo com o nível passado
        public DataTable listaContasContabeisPorNivel(int nivel)
        {
            string query = @"
                           SELECT idcontacontabil, dscodcontabil, nmcontacontabil
                           FROM contascontabeis
                           WHERE (idnivel = {0})
                           ORDER BY idcontacontabil
                          ";
            query = string.Format(query, nivel);
            return this.executaQuerySql(query);
        }

        public DataTable selecionarcontasdogrupo(Object dsgrupocontabil, Object idunidade)
        {
            int nrdsgrupocontabil = 0;
            // The prefix length is taken from the argument's original text, before NumeroSql drops
            // leading zeros, so "0103" compares the first four characters of the code with 103.
            nrdsgrupocontabil = dsgrupocontabil.ToString().Length;

            // Each account is paired with every person whose category contains USU and whose unit
            // matches. An account therefore appears once per such person and is dropped if there
            // is none; the person's name is shown only for accounts with flexterno = 1.
            string query = @"
                
                SELECT idcontacontabil, nmcontacontabil,
case flexterno when 1 THEN
 p.dsrazao 
else
 cast('' as varchar(50))
end
as NomePessoa                        
FROM contascontabeis c
left outer join pessoas p on p.idcategoria like '%USU%'
where (substring(dscodcontabil,1,{0}) = {1}) and
p.idunidade  = {2}
and c.idunidade = {2} order by p.dsrazao ";
            
            query = string.Format(query, nrdsgrupocontabil, NumeroSql(dsgrupocontabil), NumeroSql(idunidade));

            return this.executaQuerySql(query);
        }

        public DataTable selecionaContas(Object idbancocontabil)
        {

            string query = @"
                            SELECT dscodcontabil, nmcontacontabil
                            FROM contascontabeis
                            WHERE idcontacontabil = {0}
                          ";
            query = string.Format(query, NumeroSql(idbancocontabil));

            return this.executaQuerySql(query);
        }

        //Método que retorna a lista de contascontabeis que recebe na venda
        public DataTable getListaContas()
        {
            // The left join keeps accounts whose idmoeda has no Moedas row, returning null IdMoeda
            // and dsSimbolo for them.
            string sql = @"SELECT
	cc.nmcontacontabil,
	cc.idcontacontabil,
	cc.flexterno,
	cc.dscodcontabil,
	m.IdMoeda,
	m.dsSimbolo
FROM
	contascontabeis AS cc LEFT OUTER JOIN
	Moedas AS m ON m.IdMoeda = cc.idmoeda
WHERE
	(cc.idnivel = 5) AND (cc.nrecebenavenda = 1)
ORDER BY cc.nmcontacontabil";

            return this.executaQuerySql(sql, false);
        }

        //Método que retorna a lista de contascontabeis do tipo 'A'
        public DataTable getBotoesExtratos()
        {
            
            string sql = @"Select idcontacontabil, idmoeda, nmcontacontabil From contascontabeis where dstipo = 'A' order by nmcontacontabil";

            return this.executaQuerySql(sql, true);
        }

        //Querys para buscas no Extrato
        public DataTable getExtratos(Object datai, Object dataf, Object idreduzido, Object idmoeda, Object idexterno, Object idEmpresa, Object qualData, Object qualLancamento, Object idPacote)
        {
            // The cost centre and the account range are fixed, so only the placeholders vary.
            // Their order differs from the method's parameter order: {4} is idexterno, {5}
            // idPacote, {6} qualLancamento, {7} qualData and {8} idmoeda.
            string query = @"EXEC	[dbo].[SP_RAZAOCONTABIL]
                            @DATAI = N'{0}',
		                    @DATAF = N'{1}',
		                    @NREDUZIDO = {2},
		                    @IDEMPRESA = {3},
		                    @IDCENTROCUSTO = 0,
		                    @NEXTERNO = {4},
		                    @IDPACOTE = {5},
		                    @CONTAI = '10000000000',
		                    @CONTAF ='99999999999',
		                    @QUALLANCAMENTO = {6},
		                    @QUALDATA = {7},
		                    @QUALMOEDA = {8}";
            // Dates stay escaped quoted text. Every other argument must be integer-convertible, or
            // NumeroSql throws before the procedure is called.
            query = string.Format(query, EscapaAspas(datai), EscapaAspas(dataf), NumeroSql(idreduzido), NumeroSql(idEmpresa), NumeroSql(idexterno), NumeroSql(idPacote), NumeroSql(qualLancamento), NumeroSql(qualData), NumeroSql(idmoeda));
            return this.executaQuerySql(query, true);
        }
        

        //Método que retorna todo o valor da tabela de contascontabeis
        public DataTable listaContasContabeis()
        {
            string query = @"SELECT * FROM contascontabeis";

            return this.executaQuerySql(query);
        }

        //Método que retorna dados da contascontabeis pelo id passado
        public DataTable getContaById(int id)
        {
            // The left join keeps accounts with no result group, returning null for
            // dsGrupoResultado.
            string query = @"SELECT idcontacontabil, nmcontacontabil, cc.dstipo, idunidade, flcaixa, flexterno, idmoeda, cc.idGrupoResultado, 
                                        gr.dsNome dsGrupoResultado FROM contasContabeis cc
                                        LEFT OUTER JOIN GrupoResultado gr on gr.IdGrupoResultado = cc.idGrupoResultado
                                        WHERE idcontacontabil = {0}";
            query = string.Format(query, id);

            return this.executaQuerySql(query);
        }
        
        public DataTable getContasContabeisGrid(string idioma)
        {
            string query = "";
            // Only "es" picks Spanish labels; any other value, null included, gets Portuguese.
            // Codes A, R, O and X map to labels, anything else to an empty string, and the raw
            // code is not returned.
            if (idioma == "es")
            {
                query = " select case when cc.dstipo ='A' then 'Conta Efetivo'\r\n when cc.dstipo ='R' then 'Gastos/Ingresos'\r\n when cc.dstipo ='O' then 'otros'\r\n when cc.dstipo ='X' then 'Privados'\r\n else  '' end dstipo, ";
            }
            else
            {
                query = " select case when cc.dstipo ='A' then 'Conta Efetivo'\r\n when cc.dstipo ='R' then 'Despesa/Receitas'\r\n when cc.dstipo ='O' then 'outros'\r\n when cc.dstipo ='X' then 'Particulares'\r\n else  '' end dstipo, ";
            }

            // Continues the select list started by the label expression, which ends in a comma, so
            // the two parts must be joined in this order. No filter is applied, so every account
            // is returned.
            query = query + "idcontacontabil, idcontacontabilpai, dscodcontabil,nmcontacontabil, \r\nidunidade, idnivel, flcaixa, flexterno, cc.idmoeda, mo.dsnome as nomemoeda, nrecebenavenda, nconsiderafluxo, idAgrupamentoPagamento, idCategoria,\r\n\r\nnPedirCpf, nGerarFatura, cc.idGrupoResultado, gr.dsNome nmGrupoResultado from contascontabeis cc\r\nleft outer join GrupoResultado gr on gr.IdGrupoResultado = cc.idGrupoResultado \r\nleft outer join moedas mo on mo.idmoeda = cc.idmoeda ";

            return this.executaQuerySql(query);
        }
    }
}
