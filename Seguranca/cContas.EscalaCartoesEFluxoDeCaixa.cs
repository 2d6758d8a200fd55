/*
 * Creates accounts payable and receivable title rows and reads them back through SQL. One method
 * stages one title's fields on a cContas object with addCampo and saves it with Insert. The other
 * methods format SQL text and pass it to the inherited helpers executaEscalar,
 * executaQuerySqlListObj or executaQuerySqlListDynamic. Those reads return the earliest open due
 * date, a card entry's exchange rate or installment count, and a package statement from a stored
 * procedure. The largest one returns a daily cash-flow grid whose date columns are chosen by the
 * caller.
 */
using System;
using System.Collections.Generic;

namespace Seguranca
{
    public partial class cContas : cGeradorSql
    {
        /// <summary>
        /// Fields are staged on the contas argument, not on this instance. Each listed key of item
        /// (Venda, Sequencia, Escala, DataReserva, Servico, Unidade, Localizador, CentroCusto) must
        /// be present, or the dictionary lookup throws before Insert runs.
        /// </summary>
        public void GerarContasEscala(cContas contas, cDistribuicao distribuicao, Dictionary<string, dynamic> item, decimal valorLancamento, int fornecedor, int receber, int tipoTitulo, int categoria, string operacao, int parcela, int contaContabil, int usuario)
        {
            // A zero or negative amount returns before any field is staged, so contas keeps
            // whatever state it had.
            if (valorLancamento <= 0)
                return;
            // The sale id fills both the title id and the sale id.
            contas.addCampo("idtitulo", item["Venda"]);
            contas.addCampo("idvenda", item["Venda"]);
            contas.addCampo("idseqitens", item["Sequencia"]);
            contas.addCampo("idescala", item["Escala"]);
            contas.addCampo("idescala", item["Escala"]);
            // The reservation date is used for both emission and due date.
            contas.addCampo("dtemissao", item["DataReserva"]);
            contas.addCampo("dtvencimento", item["DataReserva"]);
            // The currency is fixed at 1, and the same valorLancamento feeds all four amount
            // fields.
            contas.addCampo("idmoeda", 1, true);
            contas.addCampo("vlfaturamo", valorLancamento, true);
            contas.addCampo("vltitulomo", valorLancamento, true);
            contas.addCampo("vlfatura", valorLancamento, true);
            contas.addCampo("vltitulo", valorLancamento, true);
            contas.addCampo("dsobservacao", distribuicao.Observacao, true);
            contas.addCampo("idcreddev", fornecedor, true);
            contas.addCampo("idservico", item["Servico"]);
            contas.addCampo("idunidade", item["Unidade"]);
            // The unit value is written as the company as well.
            contas.addCampo("idempresa", item["Unidade"]);
            // naberfech 0 is the value the queries below filter on when they select titles.
            contas.addCampo("naberfech", 0, true);
            contas.addCampo("tpconta", receber, true);
            contas.addCampo("idtptitulo", tipoTitulo, true);
            contas.addCampo("idcategoria", categoria, true);
            contas.addCampo("dsnfautorizacao", item["Localizador"]);
            contas.addCampo("dsoperacao", operacao, true);
            // parcela fills both the installment number and the installment count, so a value of 3
            // stores installment 3 of 3.
            contas.addCampo("idparcela", parcela, true);
            contas.addCampo("nrparcelas", parcela, true);
            contas.addCampo("idPartida", contaContabil, true);
            contas.addCampo("idcentrocusto", item["CentroCusto"]);

            // AllClean runs after Insert so the next call on the same contas object starts without
            // this title's fields.
            contas.Insert(usuario);
            contas.AllClean();
        }

        /// <summary>
        /// financiamento must hold the keys "Venda" and "idcreddev". The result is the earliest due
        /// date among that sale's titles for that party with naberfech 0.
        /// </summary>
        public System.DateTime BuscarVencimentoReal(Dictionary<string, object> financiamento, bool fechaConexao = false) 
        {
            string sql = string.Format(@"
                SELECT  top(1) con.dtvencimento 
                FROM    contas con 
                WHERE   con.idvenda     = {0}    AND	
                        con.idcreddev   = {1}  AND 
                        con.naberfech   = 0 
                ORDER BY con.dtvencimento asc
            ",
                financiamento["Venda"],
                financiamento["idcreddev"]
            );

            // fechaConexao is passed through unchanged to executaEscalar.
            object dt = executaEscalar(sql, fechaConexao);

            // No row, or a value that funcoes.ValidarData rejects, gives 0001-01-01 rather than an
            // exception, so callers must test for that date.
            if (dt == null || !funcoes.ValidarData(dt.ToString()))
                return Convert.ToDateTime("0001-01-01");
            else
                return Convert.ToDateTime(dt);
        }

        /// <summary>
        /// The four arguments are written into the call in this order: package, client, open or
        /// closed, package status.
        /// </summary>
        public List<Dictionary<string, object>> getExtratosGruposPacotesContas(object idPacote, object idCliente, object abertoFechado, object statusPacote)
        {
            string sql = "exec dbo.CTAS_EXTRATO_GRUPOS_PACOTES {0},{1},{2},{3}";
            sql = string.Format(sql, idPacote, idCliente, abertoFechado , statusPacote);
            return executaQuerySqlListObj(sql);
        }

        /// <summary>
        /// Any failure returns 0, including no matching row. Unboxing a null scalar to decimal
        /// throws, and the catch turns that into 0.
        /// </summary>
        public decimal getCambioCartoesdaVenda(int idCartoesDaVenda)
        {
            decimal res = 0.0m;

            try
            {
                // isnull turns a NULL rate into 0, so a found row with no rate also yields 0.
                string sql = " select top(1) isnull(nCambio,0) nCambio from cartoesdavenda where idlancamento = {0} ";
                sql = string.Format(sql, idCartoesDaVenda);

                res =  (decimal)executaEscalar(sql);

                return res;
            }
            catch 
            {
                return res;
            }
        }

        /// <summary>
        /// Follows the same pattern as getCambioCartoesdaVenda, but reads nNumParcelas; only the
        /// scalar is used, so the column alias has no effect.
        /// </summary>
        public int getParcelasCartoesdaVenda(int idCartoesDaVenda)
        {
            int res = 0;

            try
            {
                string sql = " select top(1) isnull(nNumParcelas,0) nCambio from cartoesdavenda where idlancamento = {0} ";
                sql = string.Format(sql, idCartoesDaVenda);

                // The unboxing succeeds only when the scalar is an int; any other type or a null
                // is caught and gives 0.
                res = (int)executaEscalar(sql);

                return res;
            }
            catch
            {
                return res;
            }
        }

        /// <summary>
        /// tpTitulo and idUnidade are comma-separated id lists placed inside IN clauses.
        /// periodoPivot is a column list used both in the outer select and in the PIVOT IN clause,
        /// so it must name the due dates as pivot columns.
        /// </summary>
        public List<Dictionary<string, object>> selectTitulosAbertosFluxoDeCaixaDiario(string periodoInicial, string periodoFinal, string qualPeriodo, string tpTitulo, string idUnidade, string periodoPivot, bool imprimeProdutos = false)
        {
            // Single quotes are doubled because the dates go into SQL string literals; null
            // becomes an empty string.
            periodoInicial = (periodoInicial ?? "").Replace("'", "''");
            periodoFinal = (periodoFinal ?? "").Replace("'", "''");
            // qualPeriodo "0" filters on emission date; any other value, such as "1", filters on
            // due date. Both bounds are inclusive.
            string whereData = qualPeriodo == "0" ? " and dtemissao >= '" + periodoInicial + "' and dtemissao <= '" + periodoFinal + "' " : " and dtvencimento >= '" + periodoInicial + "' and dtvencimento <= '" + periodoFinal + "' ";

            // Net per passenger is (total minus prepayment) divided by npax, minus paid and
            // partial amounts. The due date falls back to the item's emission date. A positive sum
            // is negated, so products count as outflow.
            string sqlProdutos = @"
        union --PRODUTOS
			select 
                0 naberfech,
				dtvencimento,
				idfornecedor idpessoa,
				0 idtptitulo,
				idmoeda,
				case when
					SUM(t.vltitulo) > 0 then
					SUM(t.vltitulo)*-1  else
					SUM(t.vltitulo)
				end vltitulo, 
				0 vlpago,

				'PRODUTOS' TC
	
			from (
					select vi.idmoedacob as idmoeda,
					mo.dsNome as nomemoeda,
					case 
						when vi.DVENCIMENTOFORNECEDOR is null
						then vi.ddataemissaoitem 
					else vi.DVENCIMENTOFORNECEDOR end dtvencimento,
					vi.idfornecedor , vi.ddataemissaoitem dtemissao,
					pe.dsrazao,
					cast((((ntotalnetCOB-NVALORPREPAGTOCOB)/npax)-vlpagocob-vlparcialcob) as numeric(15,2))  as vltitulo
				from VendaPax vp
					join VendaItens vi on vi.IDVENDA = vp.idVenda and vi.IDSEQITENS = vp.idSeqItens
					left outer join pessoas pe on pe.idPessoa = vi.IDFORNECEDOR
					left outer join Moedas mo on mo.IdMoeda = vi.IDMOEDACOB
				where vp.nStatusFornecedor <> 1
			) as t
				where vltitulo <> 0				
			" + whereData + @"
				group by idmoeda,nomemoeda, dtvencimento,idfornecedor,dsrazao ";

            // Receivables keep their sign and payables are negated. Partial payments come in as
            // vlpago with the same sign and naberfech 1, so they form rows separate from the open
            // titles. For example, a receivable of 100 with a 40 receipt gives 100 on a naberfech
            // 0 row and -40 on a naberfech 1 row. A payable of 50 with 20 paid gives -50 and +20.
            string sql = @"
            
            select 
			naberfech,
		    p.idpessoa, 
		    pe.dsrazao CredDev,
		    p.idmoeda,
		     mo.dsSimbolo Sigla,
			 mo.cultureinfo,
		    mo.dsNome Moeda,
		    tp.dstipotitulo TipoTitulo,
			TC,
                " + periodoPivot + @"
	
    FROM
	    (
		    select
			ls.naberfech,
			ls.dtvencimento,
			ls.idpessoa,
			ls.idtptitulo,
			ls.idmoeda,
			ls.TC,
		    sum(ls.vltitulo-ls.vlpago) as vlsaldo                
            from (

-- fazer separado o que tem a receber e pagar em duas linhas.. --- a receber
				select 
                    ct.naberfech,
					ct.dtvencimento, 
					idcreddev idpessoa, 
					idtptitulo,
					ct.idmoeda, 
					case ct.tpconta when 1 then	
					sum(vltitulomo)  
					ELSE SUM(vltitulomo) * -1
					END  vltitulo,
                    0 vlpago,
					case ct.tpconta when 1 then	'RECEBER'
					ELSE	'PAGAR'
					end as TC
				from contas ct
                    left outer join tipotitulo t on t.idtipotitulo = ct.idtptitulo				
					where ct.tpconta=1 
                                and ct.idtptitulo IN (" + tpTitulo + @")
								and ct.idunidade IN (" + idUnidade + @")
					    and naberfech = 0 
								 " + whereData + @"

						group by ct.naberfech, idcreddev, idtptitulo, ct.idmoeda, ct.dtvencimento, ct.tpconta            

                union  --- a pagar
                select 
                    ct.naberfech,
					ct.dtvencimento, 
					idcreddev idpessoa, 
					idtptitulo,
					ct.idmoeda, 
					case ct.tpconta when 1 then	
					sum(vltitulomo)  
					ELSE SUM(vltitulomo) * -1
					END AS vltitulo,
                    0 vlpago, 
					case ct.tpconta when 1 then	'RECEBER'
					ELSE 'PAGAR'
					end as TC
				from contas ct
                left outer join tipotitulo t on t.idtipotitulo = ct.idtptitulo
					where ct.tpconta=2
                                and ct.idtptitulo IN (" + tpTitulo + @")
								and ct.idunidade IN (" + idUnidade + @")
					    and naberfech = 0 
								 " + whereData + @"

						group by ct.naberfech, idcreddev, idtptitulo, ct.idmoeda, ct.dtvencimento, ct.tpconta       		 
			
			UNION ALL
			--PAGAMENTOS PARCIAIS
						select 
					    1 naberfech,
						ct.dtvencimento,idcreddev idpessoa,
							idtptitulo,
							ct.idmoeda, 
							0 vltitulo, 
							case ct.tpconta when 1 then	
							sum(nvalormo) 
							else
							sum(nvalormo) *-1 end
							as vlpago,
							case 
						  ct.tpconta when 1 then	'RECEBER'
								ELSE	'PAGAR'
								end as 
						 TC
							from pagamentos pg
							join contas ct on ct.idconta = pg.idconta 
					  left outer join tipotitulo t on t.idtipotitulo = ct.idtptitulo		
							where ct.idtptitulo IN (" + tpTitulo + @")
								and ct.idunidade IN (" + idUnidade + @")
								 and naberfech=0 
								 " + whereData + @"

								group by ct.naberfech, idcreddev, idtptitulo, ct.idmoeda, dtvencimento, ct.tpconta
		
			 " + ((!imprimeProdutos) ? "" : sqlProdutos) + @"		 
			            ) as ls

		                 group by			ls.naberfech, ls.dtvencimento,ls.idpessoa, ls.idtptitulo, ls.idmoeda, ls.TC


	                ) as t
	
	                PIVOT
	                ( 
		                sum(vlsaldo) for dtvencimento 
		                in(" + periodoPivot + @")

	                ) AS p

	                left outer join pessoas pe on pe.idpessoa= p.idpessoa
	                left outer join Moedas mo on mo.IdMoeda = p.idmoeda
	                left outer join tipotitulo tp on tp.idtipotitulo = p.idtptitulo
	                order by p.idmoeda, TC, pe.dsRazao  ";

            // Each dictionary is one pivot row, with one entry per requested date column.
            return executaQuerySqlListDynamic(sql, true);
        }

    }
}
