/*
 * Reads and deletes rows of the contas, vendaitens and lancamentos tables, mostly filtered by an
 * escala id. Each method builds its SQL with string.Format and hands it to an executor inherited
 * from cGeradorSql: executaQuerySqlListDynamic, executaEscalar, executaNaoQuery or
 * executaQuerySql. The fechaConexao flag is passed to those executors so a caller can run several
 * of these methods on one connection and close it on the last call. The where argument of
 * BuscarQuantidadeTotalPax and BuscarDadosConta is pasted after an AND, so it must be a complete,
 * non-empty predicate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace Seguranca
{
    public partial class cContas: cGeradorSql
    {
        /// <summary>
        /// Returns one row per sale item and invoice of the escala. The three subqueries sum
        /// vlfatura per operation code, and COALESCE turns a missing sum into 0. The subqueries do
        /// not filter by nrfatura, so an item billed on two invoices shows the same totals on both
        /// rows.
        /// </summary>
        public List<Dictionary<string, Object>> BuscarListaDistribuida(int escala)
        {
            string sql = string.Format(@"
                SELECT	c.idvenda Venda, vi.iditem Voucher, c.IDESCALA Escala,  s.dsNome Servico, c.nrfatura Fatura,
						COALESCE((SELECT	SUM(vlfatura) FROM  contas	WHERE   idvenda = c.idvenda and idseqitens = c.idseqitens	and	idescala = c.IDESCALA AND dsoperacao = 'FATPAGARGUIA'), 0) valorGuiaAtual,				
				        COALESCE((SELECT	SUM(vlfatura) FROM  contas	WHERE   idvenda = c.idvenda and idseqitens = c.idseqitens	and	idescala = c.IDESCALA AND dsoperacao = 'FATPAGARITEM'), 0) valorMotoristaAtual,
				        COALESCE((SELECT	SUM(vlfatura) FROM  contas	WHERE   idvenda = c.idvenda and idseqitens = c.idseqitens	and	idescala = c.IDESCALA AND dsoperacao = 'FATPAGARESTACIONAMENTO'), 0) valorEstacionamentoAtual
                FROM	contas c
				        JOIN	Servicos s ON	s.IdServico = c.idservico
                        JOIN    vendaitens vi ON vi.idvenda = c.idvenda and vi.idseqitens = c.idseqitens
                WHERE	c.IDESCALA	= {0}
                GROUP BY c.idseqitens, c.idvenda, vi.iditem, c.IDESCALA,  s.dsNome, c.nrfatura
                ORDER BY c.idvenda, vi.iditem;
            ", escala);

            return base.executaQuerySqlListDynamic(sql);
        }

        public string BuscaItensDasEscalas(int escala, decimal vlGuia, decimal vlMotorista, decimal vlEstacionamento, out string _operacoes, Boolean fechaConexao = true)
        {

            // Builds a quoted list of operation codes for the values that are positive, then
            // removes the trailing comma. For example, vlGuia=10, vlMotorista=0 and
            // vlEstacionamento=5 give 'FATPAGARGUIA','FATPAGARESTACIONAMENTO'.
            _operacoes = (vlGuia > 0 ? "'FATPAGARGUIA'," : "");
            _operacoes += (vlMotorista > 0 ? "'FATPAGARITEM'," : "");
            _operacoes += (vlEstacionamento > 0 ? "'FATPAGARESTACIONAMENTO'," : "");
            _operacoes = funcoes.RemoverUltimosCaracteres(_operacoes, 1);

            // Keeps items that have a guide assigned when vlGuia is positive, or a driver assigned
            // when the driver or parking value is positive. The two tests are joined with OR, so
            // with both kinds requested the filter is AND ( NOT vi.idguia IS NULL OR NOT
            // vi.idMotorista IS NULL ).
            string _existItens = "";
            _existItens = vlGuia > 0 ? " NOT vi.idguia IS NULL " : "";
            _existItens += ((vlMotorista > 0 || vlEstacionamento > 0) && vlGuia > 0 ? " OR " : "");
            _existItens += (vlMotorista > 0 || vlEstacionamento > 0 ? " NOT	vi.idMotorista IS NULL " : "");
            _existItens = " AND (" + _existItens + ")";

            // FOR XML PATH('') joins the distinct item ids, each prefixed with a comma, into one
            // string, and STUFF removes the first character. Three items give "12,15,20". Only
            // services in categories TO, TI, R and S count.
            string sql = string.Format(@"
            SELECT	STUFF((	SELECT	DISTINCT concat(',' , iditem)								
				            FROM	vendaitens vi
				                	JOIN	Servicos s ON	s.IdServico = vi.idservico
				            WHERE	vi.idescala = {0}		AND	
				                	s.dsCateg	IN ('TO', 'TI','R', 'S') 
                                    {1}
				            FOR XML PATH('')),1 ,1, '') AS itens", escala, _existItens);

            List<Dictionary<string, dynamic>> data = executaQuerySqlListDynamic(sql, fechaConexao);
            // The query yields a single row, and its itens column is the comma-separated id list
            // that DeletarContasMapaPorTipoFornecedor accepts.
            return data.Count > 0 ? data[0]["itens"] : "";
        }

        /// <summary>
        /// Sums npax over the escala's items that match the predicate, and COALESCE returns 0 when
        /// no item matches.
        /// </summary>
        public int BuscarQuantidadeTotalPax(int escala, string where, Boolean fechaConexao = true)
        {
            string sql = string.Format(@"
                SELECT	COALESCE(SUM(vi.npax), 0) qtdTotalPax
                FROM	vendaitens vi
                WHERE	IDESCALA    = {0} AND
			            {1}
                ", escala, where);
            return (int)this.executaEscalar(sql, fechaConexao);
        }

        /// <summary>
        /// Inner joins to vendames and Moedas supply the cost centre and the conversion factors,
        /// and they drop items with no matching row in either table. Rows come back with the
        /// largest passenger count first.
        /// </summary>
        public List<Dictionary<string, Object>> BuscarDadosConta(int escala, string where, Boolean fechaConexao = true)
        {
            string sql = string.Format(@"
                    SELECT	vi.idvenda, 
				            vi.iditem, 
				            vi.IDSEQITENS,
				            vi.npax,
				            vi.DATAAPRESENTACAO,
				            vi.DDATARESERVA,
				            vi.idescala,				
				            vi.NCAMBIOFORNECEDOR,
				            vi.idmoedanet,
				            vi.idguia,
                            vi.idMotorista,
				            vi.IDSERVICO,
				            vi.IDUNIDADE,
				            vi.DSLOCALIZADORHOTEL,
                            vm.idCentroCusto,
				            mo.dsFatorConversao,
				            mo.dsfatorconversaoinverso
                    FROM	vendaitens	vi 	
                            JOIN    vendames    vm ON vm.idvenda    = vi.idvenda  
				            JOIN	Moedas      mo ON mo.idmoeda	= vi.idmoeda
                    WHERE	IDESCALA      = {0} AND
				            {1}
                    ORDER BY vi.npax desc


", escala, where);

            return base.executaQuerySqlListDynamic(sql, fechaConexao);
        }

        public DataTable BuscarSaldoDevido(int idPessoa)
        {
            string sql = @" DECLARE	@return_value int

                                    EXEC	@return_value = [dbo].[saldo_devedorclienteWeb]
		                                        @cliente = {0}";

            sql = string.Format(sql, idPessoa);
            return this.executaQuerySql(sql);
        }

        /// <summary>
        /// The inner query groups the client's contas per invoice, due date, status and currency.
        /// It adds amounts and payments when tpconta is 1 and subtracts them otherwise. The outer
        /// query derives Saldo, labels negative totals as Credito, and formats the date as
        /// dd/mm/yyyy with style 103. For example, a title of 100 with 40 paid gives Saldo 60,
        /// Debito. Rows with nsituacaovenda 3 are excluded, and only the 50 earliest due invoices
        /// are returned.
        /// </summary>
        public List<Dictionary<string, Object>> buscarFaturasClientes(int idPessoa, Boolean fechaConexao)
        {
            string sql = string.Format(@"           
select top(50) nrfatura as Fatura, convert(varchar(10),dtvencimento,103)  as Vencimento, vltitulo as ValorFatura, vlpago as ValorPago,
vltitulo-vlpago as Saldo, 
case when vltitulo < 0 then 'Credito' else 'Debito' end as Operacao, case naberfech when 1 then 'Liquidado' else 'Pendente' end as Situacao, nomeMoeda from (
select nrfatura,  dtvencimento, sum(case tpconta when 1 then vltitulo else vltitulo *-1 end) as vltitulo,
isnull(sum(case ct.tpconta when 1 then pg.nvalor else pg.nvalor *-1 end),0) as vlpago,
naberfech, ct.idmoeda, m.dsNome nomeMoeda
from contas ct
left outer join pagamentos pg on pg.idconta = ct.idconta
left outer join moedas m on m.IdMoeda = ct.idmoeda
where idcreddev={0} and  nrfatura is not null and nsituacaovenda <> 3
group by nrfatura,dtvencimento, naberfech, ct.idmoeda, m.dsNome
) as t
order by dtvencimento
                ", idPessoa);
            return this.executaQuerySqlListDynamic(sql, fechaConexao);
        }

        /// <summary>
        /// Lists every contas row of one title, with each installment number exposed as parcela.
        /// </summary>
        public DataTable BuscarPagamentosPorTitulo(int idTitulo)
        {
            string sql = @" select idparcela as parcela, 	                          
	                           vltitulo, 
	                           vltitulomo, 
	                           dtvencimento as dtvencimentomo, 
                               dsnfautorizacao as nrnotafiscal, 
	                           idconta, 
	                           idtitulo
                         from contas 
                         where idtitulo = {0}";
            sql = string.Format(sql, idTitulo);

            return this.executaQuerySql(sql);
        }

        public Dictionary<string, Object> ListaContasReceptivo(string origem, Boolean fechaConexao)
        {
            // For origem "MAPA" the unit id is read from the unidadereceptivo parameter; any other
            // origem uses unit 1.
            string unidadeFiltro = origem == "MAPA" ? "(SELECT vlparametro FROM parametro WHERE nmparametro = 'unidadereceptivo')" : "1";
            string sql = @"
                SELECT  pc.contaReceitaReceptivo  idReceitaReceptivo, --idconta_rec,
				        crec.dscodcontabil  receitaReceptivo,
				        nDespesaGuia  idContaGuia,
				        cguia.dscodcontabil  contaGuia,
				        nDespesaEstac idContaEstaciomaneto,
				        cesta.dscodcontabil  contaEstacionamento,
				        cforn.idcontacontabil idContaFornecedor, --idconta_fornece,
				        cforn.dscodcontabil	contaFornecedor, --dsconta_fornece,
                        pc.tituloTransfer,
				        pc.tituloEstacionamento,
				        pc.tituloGuia,
				        pc.tituloResgate,
				        pc.tituloParada,
				        pc.categoriaTransporte,
				        pc.categoriaEstacionamento,
				        pc.categoriaGuia,
 				        tpTran.idcontacontabil contabilTransporte,
				        tpEsta.idcontacontabil contabilEstacionamento,
				        tpGuia.idcontacontabil contabilguia
                FROM 	parametroscontabeis     pc
				        JOIN contascontabeis	cguia 	ON	 cguia.idcontacontabil	= pc.nDespesaGuia
				        JOIN contascontabeis	cesta  	ON	 cesta.idcontacontabil	= pc.nDespesaEstac
				        JOIN contascontabeis	crec    ON	 crec.idcontacontabil 	= pc.contaReceitaReceptivo
				        JOIN contascontabeis	cforn 	ON	 cforn.idcontacontabil 	= pc.contaFornecedorReceptivo
                        JOIN tipoCategoria	    tpTran 	ON	 tpTran.idtpcategoria 	= pc.categoriaTransporte
                        JOIN tipoCategoria	    tpEsta 	ON	 tpEsta.idtpcategoria 	= pc.categoriaEstacionamento
                        JOIN tipoCategoria	    tpGuia 	ON	 tpGuia.idtpcategoria 	= pc.categoriaGuia
                WHERE 	pc.idunidade = " + unidadeFiltro +@"
            ";

            // Returns the first row, or an empty dictionary when the unit has no row or a joined
            // account or category is missing, so callers must check for keys before reading them.
            Dictionary<string, Object> rowReceptivo = new Dictionary<string, Object>();
            List<Dictionary<string, Object>> data = this.executaQuerySqlListDynamic(sql, fechaConexao);
            if (data.Any())
            {
                rowReceptivo = data[0];
            }

            return rowReceptivo;
        }

        public void DeletarContasMapaPorTipoFornecedor(string itens, int escala, int fornecedor, string servico, Boolean fechaConexao=true)
        {
            string sql = "";

            // For every operation except FATPAGARITEM, this zeroes one value column on all items
            // of the escala, whatever itens holds. FATPAGARGUIA maps to VLGUIA and FATPAGARPARADA
            // to VLPARADA; any other value, including null, maps to VLRESGATE. The update passes
            // false so the connection stays open for the deletes that follow.
            if (servico != "FATPAGARITEM")
            {
                string campo = servico == "FATPAGARGUIA" ? "VLGUIA" :
                                servico == "FATPAGARPARADA" ? "VLPARADA" : "VLRESGATE";
                sql = string.Format(@"
                    UPDATE vendaitens set {0} = 0
                    WHERE idescala = ({1});
                ", campo, escala);
                this.executaNaoQuery(sql, false);
            }

            // With no items, only the column reset above has run.
            if (string.IsNullOrEmpty(itens))
            {
                return;
            }

            // Strips everything except digits and commas before the list is pasted into IN (...).
            // For example, "12, 15" becomes "12,15".
            itens = new string(itens.Where(ch => char.IsDigit(ch) || ch == ',').ToArray());
            // Doubles apostrophes so the operation code can sit inside a quoted SQL literal, and a
            // null code becomes an empty string.
            string servicoSql = (servico ?? "").Replace("'", "''");

            // Deletes the listed items' contas rows for this escala, supplier and operation,
            // reaching iditem through the join to vendaitens.
            sql = string.Format(@"
                    DELETE  c
                    FROM    contas c
				            JOIN vendaitens	vi	ON	vi.idvenda = c.idvenda and vi.idseqitens	= c.idseqitens
                    WHERE	vi.iditem       IN  ({0})       AND
				            c.idescala 		=   {1}        AND
				            c.idcreddev 	=   {2}    AND
				            c.dsoperacao 	=   '{3}';
                ", itens, escala, fornecedor, servicoSql);
            this.executaNaoQuery(sql, false);

            // Removes the matching lancamentos entries, where idexterno holds the supplier id.
            sql = string.Format(@"
                    DELETE  l   
                    FROM    lancamentos l
                    WHERE  	l.idescala			= {0}      AND				
				            l.idexterno 		= {1}	AND
				            l.dsoperacaocontas  = '{2}' 	AND
				            l.iditem			IN ({3});

                ", escala, fornecedor, servicoSql, itens);
            this.executaNaoQuery(sql, false);

            // Commission entries of the listed items are removed regardless of escala or supplier.
            sql = @"
                    DELETE  l   
                    FROM    lancamentos l
				    WHERE   l.dsoperacaocontas  = 'FATCOMISSAOITEM' AND
				            l.iditem			IN (" + itens + @");                
            ";
            
            // Only this last statement receives the caller's fechaConexao; the earlier statements
            // pass false to keep the connection open.
            this.executaNaoQuery(sql, fechaConexao);
        }
    }
}
