/*
 * Partial cContas methods that build SQL text by formatting or concatenation and pass it to the
 * inherited query, scalar and non-query helpers. Most of them work on contas rows joined to
 * vendaitens through the sale id and item sequence, and filter by item ids and by dsoperacao codes
 * such as FATPAGARGUIA, FATPAGARESTACIONAMENTO and FATPAGARITEM. Other methods compute open
 * advance balances from lancamentos against RecebimentoAntecipado, list supplier ticket invoices,
 * and list the unpaid entries of the session user. DeletarContasMapa and
 * ZeraPgamentosTransporteComEscala change data by deleting entries, or by detaching them from an
 * idescala and reassigning the creditor. Parameters that carry lists or clauses (idItens,
 * operacoes, Itens, select, where, orderby) go into the text exactly as given, so callers must
 * pass ready SQL fragments such as 10,11 or 'FATPAGARITEM'.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Seguranca
{
    public partial class cContas : cGeradorSql
    {
        /// <summary>
        /// Returns advance postings of one ledger account and person whose remaining balance is not
        /// zero. Each posting's committed amount is the sum of the RecebimentoAntecipado rows that
        /// point back to it, or 0 when it has none. For example, vlvalor 1000 with receipts of 400
        /// and 200 gives ValorComprometido 600 and SaldoAntecipado 400, so the row is kept;
        /// receipts totalling 1000 give a balance of 0, and HAVING drops the row; an over-committed
        /// posting with a negative balance is still returned.
        /// </summary>
        public DataTable Saldo_antecipados_porvalor(int idPessoa, int idContaContabil,string dsoperacao)
        {
            // Style 103 formats dtmovimento as dd/mm/yyyy text. The same correlated subquery is
            // repeated for the committed column, the balance column and the HAVING filter, so a
            // change to one must be made in all three.
            string sqlSaldoAntecipado = @"select	idlancamento as Lancamento, vlvalor as valorantecipado, lancamentos.idexterno, idreduzido,
				convert(varchar(10),dtmovimento,103) as DataPagamento, dscomplemento as Historico,
				(
				  select 	isnull(sum(nvalor),0) 
				  from 		RecebimentoAntecipado 
				  where 	RecebimentoAntecipado.idLancamentoAntecipado = lancamentos.idlancamento
				) as ValorComprometido,
				vlvalor - (	select 	isnull(sum(nvalor),0) 
							from 		RecebimentoAntecipado 
			   				  where 	RecebimentoAntecipado.idLancamentoAntecipado = lancamentos.idlancamento
				  ) as SaldoAntecipado
from lancamentos where (idreduzido = {0}) and (lancamentos.idexterno = {1}) and  (dsoperacao = '{2}')
              group by idlancamento,vlvalor,dtmovimento,dscomplemento, lancamentos.idexterno, idreduzido
having (vlvalor - (	select 	isnull(sum(nvalor),0) 
					from 		RecebimentoAntecipado 
			     				  where 	RecebimentoAntecipado.idLancamentoAntecipado = lancamentos.idlancamento))  <> 0
order by lancamentos.idexterno, dtmovimento";

            // Placeholder order differs from parameter order: {0} (idreduzido) receives
            // idContaContabil and {1} (idexterno) receives idPessoa. A null dsoperacao becomes an
            // empty string, and single quotes are doubled so the value stays inside its quoted
            // literal.
            sqlSaldoAntecipado = string.Format(sqlSaldoAntecipado, idContaContabil, idPessoa, (dsoperacao ?? "").Replace("'", "''"));
             
            return executaQuerySql(sqlSaldoAntecipado, false);
        }

        /// <summary>
        /// Lists entries of the given items and operations that already have payments. The inner
        /// join to Pagamentos drops unpaid entries and yields one row per payment, so an entry with
        /// two payments appears twice; rows are ordered by idescala, highest first.
        /// </summary>
        public List<Dictionary<string, string>> ValidarPagamentoDeEscala(string idItens, string operacoes)
        {
            string sqlQuery = @"
                SELECT	c.idtitulo, c.dsoperacao, vi.iditem item, vi.idvenda venda, vi.idescala escala
                FROM	contas c 
				        JOIN	VendaItens	vi	ON	vi.idvenda	= c.idvenda and vi.IDSEQITENS	= c.idseqitens 
				        JOIN Pagamentos     p   ON  p.idconta   = c.idconta				
                WHERE	vi.iditem       IN (" + idItens + @") AND                
				        c.dsoperacao    IN (" + operacoes + @")		
                ORDER BY vi.idescala desc
            ";

            return executaQuerySqlList(sqlQuery, false);
        }

        /// <summary>
        /// Lists entries of the given items and operations that already carry an invoice number
        /// (nrfatura not null), with their sale, item and scale; payments are not considered here.
        /// </summary>
        public List<Dictionary<string, string>> ValidarFaturaDeEscala(string idItens, string operacoes)
        {
            string sqlQuery = @"

                SELECT	c.idtitulo, c.dsoperacao, c.nrfatura, vi.idvenda venda, vi.iditem item, vi.idescala escala
                FROM	contas c
				        JOIN    VendaItens	vi	ON	vi.idvenda = c.idvenda and vi.idseqitens = c.idseqitens
                WHERE	NOT c.nrfatura  IS NULL         AND
				        vi.iditem		IN (" + idItens + @")	AND
				        c.dsoperacao    IN (" + operacoes + @")
            ";

            return executaQuerySqlList(sqlQuery, true);
        }

        /// <summary>
        /// Next instalment number for a sale: highest idparcela plus one, or 1 when the sale has no
        /// entries, since isnull turns the empty max into 0. For example, instalments 1, 2 and 5
        /// give 6.
        /// </summary>
        public int GerarNumeroDeParcela(int idVenda)
        {
            string query = string.Format("select isnull(max(idparcela), 0) + 1 parcela from contas where idvenda = {0}", idVenda);

            return Convert.ToInt32(executaEscalar(query, false));
        }

        /// <summary>
        /// Removes the map entries of the given items. With criarEscala true, the guide, parking
        /// and item (FATPAGARITEM) entries are all deleted. With false, only guide and parking
        /// entries are deleted, and the item entries are kept but detached from their scale and
        /// credited to fornecedor. Both statements are sent as one batch.
        /// </summary>
        public void DeletarContasMapa(string Itens, int fornecedor, bool criarEscala, bool fechaConexao = true)
        {
            string operacoes    = criarEscala ? "'FATPAGARGUIA', 'FATPAGARESTACIONAMENTO', 'FATPAGARITEM'" : "'FATPAGARGUIA', 'FATPAGARESTACIONAMENTO'";

            string sqlQuery = @"
                DELETE  co
                FROM	contas 	            co
				        JOIN    vendaitens	vi	ON	vi.idvenda = co.idvenda and vi.idseqitens = co.idseqitens
                WHERE	vi.iditem 		IN (" + Itens + @") AND	
				        co.dsoperacao   IN (" + operacoes + @");

            ";

            // The UPDATE is appended after the DELETE, and the DELETE leaves FATPAGARITEM out of
            // its list in this case, so the item entries still exist when the UPDATE runs.
            if (!criarEscala)
            {
                sqlQuery += string.Format(@"

                    UPDATE co set   co.idescala     = null,
                                    co.idcreddev    = {0}
                    FROM	contas 	            co
				            JOIN    vendaitens	vi	ON	vi.idvenda = co.idvenda and vi.idseqitens = co.idseqitens
                    WHERE	vi.iditem 		IN ({1}) AND	
				            co.dsoperacao   = 'FATPAGARITEM';

                ", fornecedor, Itens);
            }
            executaNaoQuery(sqlQuery, fechaConexao);
        }

        /// <summary>
        /// Releases transport payments from a scale and gives them to idfornecedortransfer, in up
        /// to three statements run in order. The first changes only FATPAGARITEM entries whose
        /// service category is in the listed set; although Servicos is left-joined, an entry with
        /// no service has a null category and fails the IN test, so it keeps its scale.
        /// </summary>
        public void ZeraPgamentosTransporteComEscala( int idEscala, int idfornecedortransfer, bool eliminaEscala = true)
        {
            string sqlQuery = string.Format(@"
                 UPDATE  contas set idescala    = null,
                                    idcreddev  = {0}
                FROM    contas	c
				                LEFT JOIN	Servicos	s ON	s.IDSERVICO	= c.IDSERVICO
                where   c.idescala    = {1}    AND
				        c.dsoperacao  = 'FATPAGARITEM'		AND
				        s.dsCateg in ('R', 'S', 'TI', 'TO')                
            ", idfornecedortransfer, idEscala);

            executaNaoQuery(sqlQuery, false);

            // The matching postings are moved with no category filter: every FATPAGARITEM posting
            // of the scale gets idexterno set to the new supplier.
            sqlQuery = string.Format(@"
                 UPDATE  lancamentos set idescala    = null,
                                    idexterno  = {0}
                
                where   lancamentos.idescala    = {1}    AND
				        lancamentos.dsoperacaoContas  = 'FATPAGARITEM'	      
            ", idfornecedortransfer, idEscala);

            executaNaoQuery(sqlQuery, false);


            // This clears the scale from all remaining postings of any operation. It has to run
            // after the previous statement, which selects rows by idescala; run first, it would
            // leave nothing for that statement to reassign.
            if (eliminaEscala)
            {
                sqlQuery = string.Format(@"
                     UPDATE  lancamentos set idescala    = null                
                    where   lancamentos.idescala    = {0}     
                ", idEscala);

                executaNaoQuery(sqlQuery, false);
            }
        }

        /// <summary>
        /// Returns one row per passenger with ticket type 'T', with supplier invoice data and
        /// per-passenger amounts. Item totals are divided by npax, and PagamentosPax rows with a
        /// null idseqpax count as item-level payments shared by all passengers. For example, a
        /// prepayment of 300 plus 60 in item-level payments over 3 passengers gives a PrePagto of
        /// 120. nTotalPago adds the passenger's own payments to that share. When idmoedacob is not
        /// 1, nvalorMO is summed instead of nvalor, and ValorNetOrigem is multiplied by the
        /// supplier exchange rate.
        /// </summary>
        public List<Dictionary<string, object>> BuscarFaturasFornecedor(string sSearch, int iDisplayStart, int iDisplayFinish, string select, string where, string orderby)
        {
            // The select fragment is placed right after nTotalPago, so it must begin with a comma.
            // The where fragment follows the ticket-type condition, so it must begin with AND; the
            // 0=0 term lets that condition begin with AND as well. orderby is appended after
            // p.dsbilhetelocinicial, so it can only add a direction or further columns.
            string comando = @"
                    Select 	isnull(f.nFormaRecComissao,0) nFormaRecComissao, 
				            i.iditem, 
				            CASE nsituacao 
                                    WHEN 0 THEN 'PRO' 
                                    WHEN 1 THEN 'RAS' 
                                    WHEN 2 THEN 'APR' 
                                    WHEN 3 THEN 'CAN' 
                                    ELSE 'X' 
                            END AS SituacaodaVenda, 
				            p.dsfaturaconferencia as dsFaturaConferencia, 
				            p.dsFaturaFornecedor, 
				            p.dDataConferencia, 
				            m.idempresa,
				            i.dslocalizadorhotel as Localizador,
				            p.dsacompanhante as Acompanhante, 
				            i.nimportadorvenda as nImportador, 
				            p.dsbilheteLocInicial as Etickt, 
				            i.dvencimentofornecedor as vencimento,
				            i.ddatain,
				            i.ddataout,
				            p.dstipoPassagem, 
				            p.nstatusfornecedor, 
				            i.idfornecedor, 
				            f.dsrazao as NomeFornecedor, 
				            e.dsrazao as nomeemissor,
				            em.nmunidade as Filial, 
				            c.dsrazao as nomecliente, 
				            m.dssolicitante,
				            m.idvenda, 
				            i.idseqitens, 
				            p.idseqpax,  
				            i.DDATAEMISSAOITEM as DataEmissao, 
				            mc.dsSimbolo as MoedaCobr,
				            mo.dsSimbolo as NomeMoeda,  
				            CONCAT(p.dsSobrenome, '/', p.dsnome) as NomePax,
				            idVendaPax, 
				            idFatAgrupada, 
				            idFatAgrupadaComissao, 
				            ((SELECT	sum(isnull(nvalor,0)) 
					            FROM		Pagamentos pg 
									            LEFT JOIN	Contas Co on Co.IdConta = pg.IdConta 
					            where 	co.IdVenda = i.IdVenda)+(m.nTotaldaVenda-m.nPagoCreditoLoja)
				            ) /i.npax as PgtoCliente,
                            
				            CAST(CASE i.idmoedacob WHEN 1                                             
										    THEN    isnull((NVALORPREPAGTOCOB+isnull((SELECT	sum(nvalor) 
																						      FROM		PagamentosPax pp 
																						      WHERE		pp.idvenda      = i.idvenda 	AND
																										pp.idseqitens   = i.Idseqitens  AND
																										pp.idseqpax is null),0)) ,0) / npax 
									
										    ELSE	isnull((NVALORPREPAGTOCOB+isnull((SELECT	sum(nvalorMO) 
																							      FROM		PagamentosPax pp 
																							      WHERE		pp.idvenda		= i.idvenda 	AND
																										        pp.idseqitens   = i.Idseqitens	AND		
																										        pp.idseqpax is null),0)) ,0) / npax
                            end as numeric(18,2)) as PrePagto,
				            isnull(i.idmoedacob,0) as MoedaCobranca, 
				            ncambiofornecedor as CambioFornec, 
				            isnull(nCambioComprado,0) as CambioCompra,
				            isnull(ntarifaCOB,0) as Tarifa,
				            isnull(i.idmoeda,0) as MoedaLancada,
				            cast(isnull(npagodiretoCOB/npax,0) as numeric(18,2)) as PagoDireto,
				            isnull(ntarifaCOB,0) as TarifaMoeda,
				            isnull(ntaxaduCOB,0) as TaxaDu,
				            isnull(ntaxaembarqueCOB+nsegurosCOB+noutrastaxasCOB,0) as Taxas,
				            isnull(ncomissaooverCOB,0) as ComissaoOver,
				            isnull(ncomissaonormalCOB,0) as Comissao,
				            isnull(NTAXACCCFCOB,0) as TaxaAdm,
				            isnull(ncomissaoempresaCOB,0) as TotalComissao,
				            isnull(ncomissaoempresa,0) as TotalComissaoOrigem,
				            cast(isnull(ntotalnetCOB/npax,0) as numeric(18,2)) as  ValorNet,
				            CAST(CASE i.idmoedacob WHEN 1 
						    THEN	(isnull((ntotalnetCOB-NVALORPREPAGTOCOB-isnull((SELECT	SUM(nvalor) 
																							      FROM	PagamentosPax pp 
																							      WHERE	pp.idvenda		= i.idvenda 	AND
																										    pp.idseqitens	= i.Idseqitens  AND	pp.idseqpax is null),0)) ,0) / npax) -
									(isnull((SELECT SUM(nvalor) 
													 FROM	PagamentosPax pp 
																					WHERE pp.idvenda = i.idvenda AND pp.idseqitens   = i.Idseqitens	AND
																					pp.idseqpax 	= p.idseqpax),0)) 
								    ELSE	((isnull((ntotalnetCOB-NVALORPREPAGTOCOB-isnull((SELECT sum(nvalorMO) 
									                                     FROM	PagamentosPax pp 
									                                     WHERE 	pp.idvenda		= i.idvenda		AND 
													                                 		pp.idseqitens   = i.Idseqitens	AND 
													                                 		pp.idseqpax is null),0)) ,0)  / npax) -
											  isnull((SELECT    SUM(nvalorMO) 
													  FROM		PagamentosPax pp 
													  WHERE		pp.idvenda		= i.idvenda 	AND		
										    					pp.idseqitens   = i.Idseqitens	AND		
																pp.idseqpax 	= p.idseqpax),0)) * i.NCAMBIOFORNECEDOR
						    end as numeric(18,2))	as ValorNetOrigem,
				            CASE	p.nstatusfornecedor WHEN 1 THEN	(SELECT	MAX(ddatapagamento) 
																						 FROM	PagamentosPax pp 
																						 WHERE	pp.idvenda		= p.idvenda 	AND 
																		 				 		pp.idseqitens   = p.Idseqitens 	AND		
																				 				pp.idseqpax 	= p.idseqpax)
											ELSE	p.dDataConferencia 
				            END	as dDataPagto, 
				            CAST(CASE	i.idmoedacob WHEN		1 
						    THEN	(isnull((NVALORPREPAGTOCOB+isnull((SELECT	SUM(nvalor) 
																						   FROM		PagamentosPax pp 
																						   WHERE	pp.idvenda		= i.idvenda 	AND		
																										pp.idseqitens	= i.Idseqitens 	AND		
																										pp.IdSeqPax is null),0)) ,0) / npax) +
						  		    isnull((SELECT	SUM(nvalor) 
								    FROM	PagamentosPax pp 
								    WHERE	pp.idvenda		= i.idvenda 	AND		
											pp.idseqitens   = i.Idseqitens	AND 
											pp.idseqpax 	= p.idseqpax),0)
						    ELSE	(isnull((NVALORPREPAGTOCOB+isnull(( SELECT	SUM(nvalorMO) 
										                         				FROM    PagamentosPax pp 
										                         			WHERE	pp.idvenda	    = i.idvenda 	AND 
														                         		pp.idseqitens   = i.Idseqitens	AND		
														                         		pp.IdSeqPax is null),0)) ,0)  / npax) +
		 				    isnull((SELECT	SUM(nvalorMO) 
				     				  FROM		PagamentosPax pp 
				     				  WHERE		pp.idvenda		= i.idvenda     AND
								     				pp.idseqitens   = i.Idseqitens	AND		
								     				pp.idseqpax 	= p.idseqpax),0)   
				    end as numeric(18,2))	as nTotalPago
				                " + select + @"
                    FROM	vendapax p
				                LEFT JOIN vendaitens 	i 	on i.idvenda 		= p.idvenda and i.idseqitens = p.idseqitens
				                LEFT JOIN vendames 		m 	on m.Idvenda 		= i.idVenda
				                LEFT JOIN Pessoas 		e 	on e.IdPessoa 	    = m.idEmissor
				                LEFT JOIN Pessoas 		f 	on f.IdPessoa 	    = i.idfornecedor
				                LEFT JOIN Pessoas 		c 	on c.IdPessoa 	    = m.idCliente
				                LEFT JOIN Unidades 		em	on em.idunidade	    = m.idempresa
				                LEFT JOIN Servicos 		s   on s.idservico 	    = i.idservico
				                LEFT JOIN Moedas 			Mo on Mo.idmoeda    = i.idmoeda
				                LEFT JOIN Moedas	 	 	Mc on Mc.idmoeda 	= i.idmoedaCob
                    WHERE	0=0                                     AND
				            p.dsTipoPassagem = 'T'
                            " + where + @"
                    ORDER BY	p.dsbilhetelocinicial " + orderby + @"
                ";

            // Rows are returned as object dictionaries, so numeric and date columns keep their
            // database types instead of being turned into strings.
            return executaQuerySqlListObj(comando, false);
        }

        /// <summary>
        /// Lists unpaid entries whose creditor is the person linked to the session user, restricted
        /// to nSistema 1 sales that are not in situation 3 and to entries tied to an item. Amounts
        /// keep their sign when tpconta is 1 and are negated otherwise. Foreign-currency amounts
        /// divide the title value by the item's exchange rate, using 1 when that rate is 0; for
        /// example, 500 at a rate of 5 gives 100.
        /// </summary>
        public List<Dictionary<string, string>> consultaContasEmissor(string dataInicial, string dataFinal, int qualPeriodo, int tpTitulo, int idUsuarioSession)
        {
            string query = @"select  c.idcreddev,vm.idvenda, c.dsoperacao,  vi.idseqitens,vi.idescala,c.idconta,c.dtconferencia,vm.nsistema,case vm.nsituacao when 0 then 'PRO' when 1 then 'RAS' when 2 then 'AA' else 'MAN' end as nsituacao,
                                c.nrfatura, cve.dscnpjcpf, 
	                            convert(varchar(10), vi.ddatareserva, 103) as dtreserva,
	convert(varchar(10), dtvencimento, 103) as dtvencimento, vi.ntotalitem as nValorBase, 
	case when c.idseqitens is null then case c.tpconta when 1 then cast(ntotalitem / vm.nparcelasCredLoja as numeric(15, 2)) else cast(ntotalitem * -1 / vm.nparcelasCredLoja as numeric (15, 2))

    end else case c.tpconta when 1 then c.vltitulo  else c.vltitulo * -1 end end ntotalitem,  
	case when c.idseqitens is null then case c.tpconta when 1 then cast(ntotalitemmo / vm.nparcelasCredLoja as numeric(15, 2)) else cast(ntotalitemmo * -1 / vm.nparcelasCredLoja as numeric(15, 2))

    end else case c.tpconta when 1 then cast(c.vltitulo/case when vi.ncambiofornecedor = 0 then 1 else vi.ncambiofornecedor end as numeric(15, 2)) 

    else cast(c.vltitulo /case when vi.ncambiofornecedor = 0 then 1 else vi.ncambiofornecedor end *-1 as numeric(15, 2)) end end ntotalitemmo,  
	case when c.idseqitens is null then case c.tpconta when 1 then cast(ntotalitem / vm.nparcelasCredLoja as numeric(15, 2)) else cast(ntotalitem * -1 / vm.nparcelasCredLoja as numeric (15, 2))

    end else case c.tpconta when 1 then c.vltitulo  else c.vltitulo * -1 end end ntotalitem,  
	case when c.idseqitens is null then case c.tpconta when 1 then cast(ntotalitemmo / vm.nparcelasCredLoja as numeric(15, 2)) else cast(ntotalitemmo * -1 / vm.nparcelasCredLoja as numeric(15, 2))

    end else case c.tpconta when 1 then cast(c.vltitulo/case when vi.ncambiocliente = 0 then 1 else vi.ncambiocliente end as numeric(15, 2)) 

    else cast(c.vltitulo /case when vi.ncambiocliente = 0 then 1 else vi.ncambiocliente end *-1 as numeric(15, 2)) end end ntotalitemmo,  
	cve.dsrazao as NomeClientedaVenda,  c.idcreddev as idPessoa,p.dsRazao NomePessoa, vm.dssolicitante as Solicitante, 
	p.dsTelefones, p.dscelular,	p.dsEmail,  dstipotitulo TipoTitulo,
	case when c.idmoeda > 1 then m.dsSimbolo else mvi.dsSimbolo end as Moeda, 	pc.DsNome Pacote, s.dsnome as Servico,
	u.nmunidade Filial, vi.idemissorItem as idEmissor,	usu.nmfantasia as NomeEmissor,	
	vi.DSFILECLIENTE dsFileCliente, vi.DSRESERVA dsReserva,
	(select top(1) nmPax from paxReceptivo Vp where Vp.idvenda = c.idvenda and vp.flPrincipal = 'SIM') as PaxPrincipal, 
	convert(varchar(10), vi.ddatain, 103) as DataIn, 
	convert(varchar(10), vi.DATAAPRESENTACAO, 103) DataApres,
	convert(varchar(10), vi.ddataout, 103) as DataOut, 
	vi.npax as TotalPax , cast(ncomissaorepasse * nquantidade as numeric(15, 2)) as vlrepasse,
	ROW_NUMBER() OVER(order by  c.idconta) as RowNumber

    from contas c
left outer join vendames vm on vm.idvenda = c.idvenda and vm.nSistema = 1
left outer join vendaitens vi on vi.idvenda = c.idvenda  and vi.idseqitens = c.idseqitens
left outer join Pacotes pc on pc.IdPacote = vm.idpacote
left outer join servicos s on s.idservico = vi.idservico
left outer join unidades u on u.idunidade = vm.idempresa
left outer join Pessoas cve on cve.idpessoa = vm.idcliente
left outer join pessoas usu on usu.idpessoa = vi.idemissoritem
left outer join tipotitulo tp on tp.idtipotitulo = c.idtptitulo
left outer join moedas m on m.idmoeda = c.idmoeda
left outer join moedas mvi on mvi.idmoeda = vi.idmoeda
left outer join Pessoas p on p.IdPessoa = c.idcreddev
left outer join usuarios users on users.idPessoa = c.idcreddev
where vm.nsistema = 1 and c.idseqitens is not null and ((vm.nSituacao <> 3)) ";

            // A null date becomes an empty string, and single quotes are doubled because both
            // dates are placed inside quoted literals below.
            dataInicial = (dataInicial ?? "").Replace("'", "''");
            dataFinal = (dataFinal ?? "").Replace("'", "''");

            // qualPeriodo selects the date compared against the range: 0 for reservation, 1 for
            // presentation, 2 for due date. Any other value adds no date filter.
            if (qualPeriodo == 0)
            {
                query = query + " and (vi.ddatareserva >= '" + dataInicial + "' and vi.ddatareserva <= '" + dataFinal + "')";
            }
            else if (qualPeriodo == 1)
            {
                query = query + " and (vi.DATAAPRESENTACAO >= '" + dataInicial + "' and vi.DATAAPRESENTACAO <= '" + dataFinal + "')";
            }
            else if (qualPeriodo == 2)
            {
                query = query + " and (c.dtvencimento >= '" + dataInicial + "' and c.dtvencimento <= '" + dataFinal + "')";
            }

            // tpTitulo 0 selects extra receivables (RECEBEREXTRA); any other value selects issuer
            // payables (FATPAGAREMISSOR). Neither pattern has wildcards, so LIKE matches the exact
            // code.
            if (tpTitulo == 0)
            {
                query += " and(c.dsoperacao LIKE 'RECEBEREXTRA')";
            }
            else
            {
                query += " and (c.dsoperacao LIKE 'FATPAGAREMISSOR')";
            }

            //as contas acima não podem ter baixa
            query += " and not exists(select idconta from pagamentos where pagamentos.idconta = c.idconta) ";

            // The previous fragment ends with a space, so this one can start directly with "and".
            // Filtering on users.idusuario drops every row without a matching user, so the left
            // join to usuarios acts as an inner join.
            query += String.Format("and users.idusuario = {0}", idUsuarioSession);

            // Rows are ordered first by scale and then by the same date used in the filter. A
            // qualPeriodo outside 0 to 2 leaves the result without an ORDER BY.
            if (qualPeriodo == 0)
            {
                query += " order by c.idescala, vi.ddatareserva ";
            }
            else if (qualPeriodo == 1)
            {
                query += " order by c.idescala,  vi.DATAAPRESENTACAO ";
            }
            else if (qualPeriodo == 2)
            {
                query += " order by c.idescala, c.dtvencimento ";
            }


            return executaQuerySqlList(query, false);
        }

        /// <summary>
        /// Works on the cContas instance passed in, not on this one. Its payment check runs first
        /// and throws if the item has any payment, so nothing is deleted in that case. Otherwise
        /// every entry with the given sale and item sequence is deleted on behalf of the user.
        /// </summary>
        public void DeletearContas(cContas contas, int venda, int sequencia, int empresa, int usuario, int promotor, string tipoVenda)
        {
            if (contas.verificaPagamentosItem(venda, sequencia, empresa, usuario, promotor, tipoVenda).temAlgumPagamento())
            {
                throw new Exception("Existem pagamentos vinculados ao item.");
            }

            contas.addWhere("idvenda", venda);
            contas.addWhere("idSeqItens", sequencia);
            contas.Delete(usuario);
        }

        /// <summary>
        /// Returns a single row with the current totals of guide, driver (FATPAGARITEM) and parking
        /// entries for one scale. COALESCE turns an empty sum into 0, so a scale with no entries
        /// gives three zeros, not nulls.
        /// </summary>
        public List<Dictionary<string, object>> BuscarValorEscala(int escala, bool fechaConexao = true)
        {
            // The same scale id is passed three times, once for each placeholder.
            string sqlQuery = string.Format(@"
                SELECT	COALESCE((SELECT	SUM(vlfatura) FROM  contas	WHERE   idescala = {0} AND dsoperacao = 'FATPAGARGUIA'), 0) valorGuiaAtual,				
				        COALESCE((SELECT	SUM(vlfatura) FROM  contas	WHERE   idescala = {1} AND dsoperacao = 'FATPAGARITEM'), 0) valorMotoristaAtual,
				        COALESCE((SELECT	SUM(vlfatura) FROM  contas	WHERE   idescala = {2} AND dsoperacao = 'FATPAGARESTACIONAMENTO'), 0) valorEstacionamentoAtual
            ", escala, escala, escala);

            return executaQuerySqlListDynamic(sqlQuery, fechaConexao, false); ;
        }
    }

}
