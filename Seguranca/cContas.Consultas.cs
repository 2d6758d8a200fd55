/*
 * Reads accounts-payable and accounts-receivable titles (`contas`), their payments and related
 * sale data from SQL Server, and hands the results back as DataTables or single values. Every
 * method builds a SQL string and runs it through `executaQuerySql` or `executaEscalar`, which come
 * from the base class `cGeradorSql`. Text arguments go through `escapaSql` before they are placed
 * inside quoted literals. The `getPagamentos*` methods share one pattern: they sum
 * `Pagamentos.nvalor` for the matching `contas` rows, and if that sum is zero they look for an
 * invoice number (`nrfatura`) and, when one is found, return a non-zero marker, so callers can
 * test "paid or invoiced" by checking for a non-zero result.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Seguranca
{
    public partial class cContas : cGeradorSql
    {
        /// <summary>
        /// Doubles every single quote so the value stays inside the surrounding '...' literal, for
        /// example O'Brien becomes O''Brien. A null input comes back as null, so the literal it is
        /// placed in ends up empty.
        /// </summary>
        private static string escapaSql(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }
        /// <summary>
        /// Loads one title row by `idconta`, joined with the person, unit, title type, accounting
        /// accounts, currency, sale and tax tables. Every join is LEFT OUTER, so the row is
        /// returned even when those related records are missing. The `fechaconexao` flag is passed
        /// straight through to `executaQuerySql`.
        /// </summary>
        public DataTable getTituloByIDConta(string idconta, Boolean fechaconexao = true)
        {
            DataTable mDados = new DataTable();
            // `vlpago` is the sum of all payments for the title, and `saldo` is `vltitulo` minus
            // that sum. For example, `vltitulo` 100 with payments of 30 and 20 gives `vlpago` 50
            // and `saldo` 50. The three `top(1)` subqueries take the account of the payment with
            // the highest `idpagamento`. The `...Mo` columns use local-currency fields when
            // `idmoeda` is 1 and the MO fields otherwise. `idmoedacaixa` falls back to 1 when no
            // cash account is configured, and `fltituloprovisionado` falls back to 2 when
            // `flprovisao` is null.
            string mSql = @"
			SELECT contas.idcreddev as idpessoa,
                contas.idseqitens,
                contas.idcategoria,
                VendaMes.nsistema,
				CASE tpconta
					WHEN 1 THEN 'receber'
					ELSE 'pagar'
				END AS dstpconta,
                case when contas.idvenda > 0 then 
				    VendaMes.idpacote 
				else
				    contas.idservico 
				end as idpacote,
				contas.*,
				GETDATE() AS dtdehoje,
				unidades.nmunidade,
				pessoas.dsRazao,
                pessoas.idPessoa idpessoa,
				tipotitulo.dstipotitulo,
				contascontabeis.dscodcontabil,
				contascontabeis.nmcontacontabil,
				ISNULL((SELECT SUM(nvalor) FROM Pagamentos AS pag WHERE (idconta = contas.idconta)), 0) AS vlpago,
				contas.vltitulo - ISNULL((SELECT SUM(nvalor) FROM Pagamentos AS pag WHERE (idconta = contas.idconta)), 0) AS saldo,
	           (select top(1) ctb.idmoeda from pagamentos 
				 join contascontabeis ctb on ctb.idcontacontabil = pagamentos.nconta 
				 where pagamentos.idconta = contas.idconta order by pagamentos.idpagamento desc) as idmoedacontarec,
				 (select top(1) ctb.idcontacontabil from pagamentos 
	 			join contascontabeis ctb on ctb.idcontacontabil = pagamentos.nconta where pagamentos.idconta = contas.idconta order by pagamentos.idpagamento desc ) as  idcontarec, 
				(select top(1) ctb.nmcontacontabil from pagamentos 
	 			join contascontabeis ctb on ctb.idcontacontabil = pagamentos.nconta where pagamentos.idconta = contas.idconta order by pagamentos.idpagamento desc ) as  contarec, 
                case contas.idmoeda when 1 then
				 ISNULL((SELECT SUM(nvalor) FROM Pagamentos AS pag WHERE (idconta = contas.idconta)), 0)  
				else
				 ISNULL((SELECT SUM(nvalorMO) FROM Pagamentos AS pag WHERE (idconta = contas.idconta)), 0) 			
				end
				AS vlpagoMo,	
				case contas.idmoeda when 1 then
				 contas.vltitulo - ISNULL((SELECT SUM(nvalor) FROM Pagamentos AS pag WHERE (idconta = contas.idconta)), 0) 
				else
				 contas.vltituloMO - ISNULL((SELECT SUM(nvalorMO) FROM Pagamentos AS pag WHERE (idconta = contas.idconta)), 0) 
				end
				AS saldoMo,
                isnull((select top(1) ncambiocliente from vendaitens where idvenda = contas.idvenda),0) as vlcotacao,
				contcaixa.nmcontacontabil AS nmcontacontabilcaixa,
				contcaixa.dscodcontabil AS dscodcontabilcaixa,
				contcaixa.idcontacontabil AS idcontabilcaixa,
                case when contcaixa.idmoeda is null then 1 else contcaixa.idmoeda end AS idmoedacaixa ,
				contcaixa.flexterno AS flexternocaixa,
				contjurosrec.nmcontacontabil AS nmcontacontabiljurosrec,
				contjurosrec.dscodcontabil AS dscodcontabiljurosrec,
				contjurosrec.idcontacontabil AS idcontabiljurosrec,
				contjurosrec.flexterno AS flexternojurosrec,
				contjurospag.nmcontacontabil AS nmcontacontabiljurospag,
				contjurospag.dscodcontabil AS dscodcontabiljurospag,
				contjurospag.idcontacontabil AS idcontabiljurospag,
				contjurospag.flexterno AS flexternojurospag,
				contdescconce.nmcontacontabil AS nmcontacontabildescconce,
				contdescconce.dscodcontabil AS dscodcontabildescconce,
				contdescconce.idcontacontabil AS idcontabildescconce,
				contdescconce.flexterno AS flexternodescconce,
				contrapartida.nmcontacontabil AS nmcontacontabilcontrapartida,
				contrapartida.dscodcontabil AS dscodcontabildescontrapartida,
				contrapartida.idcontacontabil AS idcontabildescontrapartida,
				partida.dscodcontabil AS dscodcontabilpartida,
                contas.idCartoesDaVenda,
				upper(Moedas.dsNome) dsSimbolo,
				(SELECT upper(dsNome) FROM Moedas WHERE IdMoeda = 1) as dsSimboloMoedaPadrao,
                '' as vlsaldoantecipado,
                VendaMes.nsituacao,
                VendaMes.nSituacaoProcessada,
                VendaMes.nSistema,
                contas.vlfaturamo, contas.vlfatura,
 				vlimpostoIR,vlimpostoPIS,vlimpostoCOFINS,vlimpostoCS,vlimpostoINSS,flprovisao,isnull(contas.flprovisao,2) fltituloprovisionado, dsoperacao
			FROM
				contas LEFT OUTER JOIN
				pessoas ON contas.idcreddev = pessoas.idPessoa LEFT OUTER JOIN
				unidades ON unidades.idunidade = contas.idunidade LEFT OUTER JOIN
				tipotitulo ON contas.idtptitulo = tipotitulo.idtipotitulo LEFT OUTER JOIN
				contascontabeis ON contas.idcontrapartida = contascontabeis.idcontacontabil LEFT OUTER JOIN
				parametroscontabeis ON parametroscontabeis.IdUnidade = contas.idunidade LEFT OUTER JOIN
				contascontabeis AS contcaixa ON contcaixa.idcontacontabil = parametroscontabeis.nCaixa LEFT OUTER JOIN
				contascontabeis AS contjurosrec ON contjurosrec.idcontacontabil = parametroscontabeis.nJurosRec LEFT OUTER JOIN
				contascontabeis AS contjurospag ON contjurospag.idcontacontabil = parametroscontabeis.nJurosPag LEFT OUTER JOIN
				contascontabeis AS contdescrece ON contdescrece.idcontacontabil = parametroscontabeis.nDescRece LEFT OUTER JOIN
				contascontabeis AS contdescconce ON contdescconce.idcontacontabil = parametroscontabeis.nDescConce LEFT OUTER JOIN
				contascontabeis AS contrapartida ON contrapartida.idcontacontabil = contas.idcontrapartida LEFT OUTER JOIN
				contascontabeis AS partida ON partida.idcontacontabil = contas.idpartida left outer JOIN
				Moedas ON contas.idmoeda = Moedas.IdMoeda left outer JOIN
                VendaMes on contas.idvenda = VendaMes.idVenda left outer join
				impostosContas on impostosContas.idtitulo = contas.idtitulo
			WHERE contas.idconta = '" + escapaSql(idconta) + "'";
            return executaQuerySql(mSql,fechaconexao);
        }
        /// <summary>
        /// Returns the header data of a title taken from its highest-numbered parcel, using the
        /// `max(idparcela)` subquery over the same `idtitulo`. Both occurrences of the id are
        /// escaped separately.
        /// </summary>
        public DataTable getTituloByIDTitulo(string idTitulo, Boolean fechaconexao = true)
        {
            // Style 105 in CONVERT formats `dtemissao` and `dtvencimento` as dd-mm-yyyy text.
            // `idvenda` is forced to 0 when null, while `vlcotacao` stays null when the sale has
            // no items.
            string mSql = @"	select 
	                            c.idconta, 
	                            c.idtitulo, 
	                            c.idparcela,
	                            c.tpconta,
                                c.idmoeda,
	                            p.idPessoa,
	                            p.dsRazao as NomePessoa,
	                            c.dsnfautorizacao,
	                            convert(varchar(10), c.dtemissao, 105) dtemissao,
	                            convert(varchar(10), c.dtvencimento, 105) dtvencimento,
	                            c.idtptitulo,
                                tt.dstipotitulo,
	                            c.flprovisao,
	                            c.idunidade,
	                            c.idcontrapartida as iddespesas,
                                cc.dscodcontabil,
	                            cc.nmcontacontabil,
	                            c.idservico,
	                            pc.DsNome as nmPacote,
	                            c.dsnumeroboleto,
	                            imp.vlimpostoIR,
	                            imp.vlimpostoPIS,
	                            imp.vlimpostoCOFINS,
	                            imp.vlimpostoCS,
	                            imp.vlimpostoINSS,
	                            c.vlfatura,
	                            c.vlfaturamo,
	                            c.idbanco,
	                            b.dsbanco,
	                            p.idcategoria,
                                isnull(c.idcategoria,0) categoriaConta,
                                '' Categoria,
                                c.dsoperacao,
                                isnull(c.idvenda,0) idvenda,
                                (select top(1) ncambiocliente from vendaitens where idvenda = c.idvenda) as vlcotacao
                            from contas c
                            LEFT OUTER JOIN pessoas p ON c.idcreddev = p.idPessoa
                            LEFT OUTER JOIN contascontabeis cc ON cc.idcontacontabil = c.idcontrapartida
                            LEFT OUTER JOIN tipotitulo tt on tt.idtipotitulo = c.idtptitulo
                            LEFT OUTER JOIN Pacotes pc on pc.IdPacote = c.idservico
                            LEFT OUTER JOIN impostosContas imp on imp.idtitulo = c.idtitulo
                            LEFT OUTER JOIN bancos b on b.idbanco = c.idbanco
                            where c.idtitulo = '" + escapaSql(idTitulo) + @"'
                         and c.idparcela = (select max(idparcela) as idparcela from contas where idtitulo = '" + escapaSql(idTitulo) + "')";
           return executaQuerySql(mSql, fechaconexao);
        }
        /// <summary>
        /// Returns the highest `idtitulo` in `contas`, or 0 when the table has no rows, because
        /// ISNULL turns the null MAX into 0.
        /// </summary>
        public int buscaUltimoTitulo()
        {
            string mSql = @"SELECT    ISNULL(MAX(idtitulo),0) AS idtitulo
						  FROM      contas
						 ";
            return Convert.ToInt32(executaEscalar(mSql,false));
        }
        /// <summary>
        /// Lists the parcels of a title. An empty `nrparcela` matches every parcel through the
        /// `'{1}' = ''` test. A specific value restricts the result to that parcel.
        /// </summary>
        public DataTable listatitulo(string idtitulo, string nrparcela)
        {
            // These are inner JOINs, so a parcel without a matching person, category type or
            // accounting account is left out of the result.
            string mSql = @"
						SELECT  CON.tpconta, PE.dsrazao, PE.idcategoria, CON.dsnfautorizacao,
									CON.dtemissao, CON.dtvencimento, CON.idtptitulo, CON.idunidade,
									(CC.nmcontacontabil + '   ID: ' + CAST(CON.idcontrapartida AS varchar(20))) AS dsdespesas,
									CON.idcontrapartida, CC.dscodcontabil, CON.vltitulo, CON.idmoeda,
									CON.vltitulomo, CON.idbanco, CON.dsobservacao, CON.flprovisao, CON.vlpagamento
							FROM    contas AS CON JOIN pessoas AS PE ON CON.idcreddev = PE.idpessoa
									JOIN tipocategoria AS TPC ON CON.tpcategoria = TPC.idtpcategoria
									JOIN contascontabeis AS CC ON CON.idcontrapartida = CC.idcontacontabil				
							WHERE   CON.idtitulo = '{0}' AND (CON.idparcela = '{1}' or '{1}' = '')
						 ";
            mSql = string.Format(mSql, escapaSql(idtitulo), escapaSql(nrparcela));
            return executaQuerySql(mSql, true);      
        }
        /// <summary>
        /// Lists titles with optional filters. Each filter is appended only when its argument is
        /// not empty. `string.Format` always receives both values, and it ignores a placeholder
        /// that was never appended.
        /// </summary>
        public DataTable listaContasPagarReceber(string dtvencimento, string flbaixada)
        {
            string mSql = @"
SELECT
	CP.idconta,
	CP.idtitulo,
	CP.dtemissao,
	CP.dtvencimento,
	CP.vlfatura,
	CP.vltitulo,
	CP.dsobservacao,
	CP.idparcela,
	CASE flbaixaparcela
		WHEN 0 THEN 'Não'
		ELSE 'Sim'
	END AS flbaixada,
	US.nmusuario,
	CP.dtpagamento,
	CC.nmcontacontabil AS Despesas
FROM
	contas AS CP LEFT OUTER JOIN
	usuarios AS US ON CP.idcreddev = US.idusuario LEFT OUTER JOIN
	contascontabeis AS CC ON CP.idcontrapartida = CC.idcontacontabil
WHERE
	(1 = 1)
";
            // Style 103 expects the date text as dd/mm/yyyy. The comparison keeps titles due on or
            // after that date.
            if (dtvencimento != "")
            {
                mSql += " AND (CP.dtvencimento >= CONVERT(date, '{0}', 103))";
            }
            // For example, `dtvencimento` "" with `flbaixada` "1" adds only `flbaixaparcela =
            // '1'`, so due dates are not filtered at all.
            if (flbaixada != "")
            {
                mSql += " AND flbaixaparcela = '{1}'";
            }
            mSql += @"
ORDER BY CP.dtemissao, CP.dtvencimento, US.nmusuario";
            mSql = string.Format(mSql, escapaSql(dtvencimento), escapaSql(flbaixada));
            return executaQuerySql(mSql, true);
        }
        /// <summary>
        /// Returns one page of contracts, numbered by `idcontrato` through ROW_NUMBER. Only
        /// `dsfiltro`, `iDisplayStart` and `iDisplayLength` shape the SQL, because the remaining
        /// arguments match no placeholder.
        /// </summary>
        public DataTable listaContrato(string dsfiltro, int iDisplayStart, int iDisplayLength, string nrcontrato, string nmtitular, string dsendereco, string nrcpf, string idunidade, string fltpcontrato, object idvendedor)
        {
            string mSql = @"
					select *
					from (
						  SELECT contratos.*, unidades.nmunidade,
						  ROW_NUMBER() OVER (order by contratos.idcontrato) as RowNumber
						  FROM contratos
						  LEFT OUTER JOIN unidades ON contratos.idunidade = unidades.idunidade
						  WHERE 1=1
						  ";
            // The escaped filter is matched as a substring against six columns, combined with OR
            // inside one parenthesised AND group.
            if (dsfiltro != "")
            {
                dsfiltro = escapaSql(dsfiltro);
                mSql = mSql + " AND (contratos.dsrazao LIKE '%" + dsfiltro + "%'";
                mSql = mSql + " OR contratos.idcontrato LIKE '%" + dsfiltro + "%'";
                mSql = mSql + " OR contratos.dsstatus LIKE '%" + dsfiltro + "%'";
                mSql = mSql + " OR contratos.nrcontrato LIKE '%" + dsfiltro + "%'";
                mSql = mSql + " OR unidades.nmunidade LIKE '%" + dsfiltro + "%'";
                mSql = mSql + " OR contratos.idvendedor LIKE '%" + dsfiltro + "%')";
            }
            // Paging is 0-based on input and 1-based in RowNumber: `iDisplayStart` 20 with
            // `iDisplayLength` 10 selects rows 21 to 30.
            mSql += ") Derived where RowNumber between {0} + 1 and {0} + {1}";
            mSql = String.Format(mSql, iDisplayStart, iDisplayLength, nrcontrato, nmtitular, dsendereco, nrcpf, idunidade, fltpcontrato, idvendedor);
            return executaQuerySql(mSql, true);
        }
        /// <summary>
        /// Same pattern as `buscaUltimoTitulo`, but it reads the highest `idtitulo` from
        /// `contasareceber`, returning 0 when that table is empty.
        /// </summary>
        public int buscaTitulo()
        {
            string mSql = @"SELECT    ISNULL(MAX(idtitulo),0) AS idtitulo
						  FROM      contasareceber
						 ";
            return Convert.ToInt32(executaEscalar(mSql,false));
        }
        /// <summary>
        /// Builds the instalment schedule of a sale. The first source is its RECEIVERFATURADO
        /// titles in `contas`. When there are none, it falls back to the planned parcels in
        /// `parcelasdavenda`.
        /// </summary>
        public DataTable getListaParcelasePagamento(int idVenda)
        {
            // When `tpconta` is 1 the amounts keep their sign; any other type is negated. `nDias`
            // counts the days from emission to due date, so an emission 30 days before the due
            // date gives 30. `VlPago` sums foreign-currency payments and defaults to 0.
            string msql = @"SELECT ct.IdVenda, ct.dtvencimento dVencimento,  
            case ct.tpconta when 1 then
            ct.vltitulo else
            ct.vltitulo * -1 end nValor, 
            case ct.tpconta when 1 then
            ct.vltitulomo else
            ct.vltitulomo * -1 end nValorMoeda,
            nDias = DATEDIFF(Day,ct.dtemissao,ct.dtvencimento), 0 nPercentual,
            ct.idconta, 
            isnull((select sum(nvalormo) from pagamentos where pagamentos.idconta = ct.idconta),0) as VlPago
            FROM  contas ct WHERE  (IdVenda = {0})  and  dsoperacao='RECEBERFATURADO'";
            msql = string.Format(msql, idVenda);
            DataTable dados = new DataTable();
            dados = executaQuerySql(msql, false);
            // The fallback returns the same column names, with `idconta` and `VlPago` fixed at 0,
            // so callers can read both result shapes the same way.
            if (dados.Rows.Count == 0)
            {
                msql = @"SELECT ct.IdVenda, ct.dvencimento dVencimento,  
                nValor nValor, 
                nValorMoeda nValorMoeda, nDias , 0 nPercentual, 0 idconta,  0 as VlPago
                FROM  parcelasdavenda ct WHERE  (ct.IdVenda = {0})  ";
                msql = string.Format(msql, idVenda);
                dados = executaQuerySql(msql, false);
            }
            
            return dados;
        }

        /// <summary>
        /// Returns the total paid against all parcels of a title. When nothing is paid but some
        /// parcel carries an invoice number other than "" or "0", it returns 1 so the title still
        /// counts as settled.
        /// </summary>
        public decimal getPagamentosCreditosCliente(string idTitulo)
        {
            // 0.1 is the value returned if the first query throws. If the first query succeeds
            // with 0 and the invoice lookup then throws, the catch returns 0 instead.
            decimal retorno = 0.1M;
            try
            {
                string mSql = @"
                SELECT
	                ISNULL(SUM(Pg.nvalor), 0) AS Pgto   
                FROM
	                Pagamentos AS Pg LEFT OUTER JOIN
	                contas AS c ON c.idconta = Pg.idconta
                WHERE
                (c.idtitulo = '{0}') ";
                mSql = string.Format(mSql, escapaSql(idTitulo));
                retorno = (decimal)executaEscalar(mSql,false);
                
                if (retorno == 0)
                {
                    mSql = " select top 1 cast(nrfatura as varchar(10)) nrfatura from contas c where (c.nrfatura is not null) and (c.idtitulo = '{0}') ";
                    mSql = string.Format(mSql, escapaSql(idTitulo));
                    string numeroFatura = "";
                    numeroFatura = (string)executaEscalar(mSql, false);
                    // The cast to string accepts a null scalar, and the null test then keeps
                    // `retorno` at 0.
                    if (numeroFatura != "" && numeroFatura != "0" && numeroFatura != null)
                    {
                        retorno = 1;
                    }
                }
                return retorno;
            }
            catch
            {
                return retorno;
            }
        }

        /// <summary>
        /// Sums customer payments (`idcategoria` 1) for a sale, leaving out titles tied to a card
        /// (`idCartoesDaVenda` not null). When `idSeqitens` is greater than 0, only that item's
        /// RECEBERFATURADO titles or titles with no operation are counted.
        /// </summary>
        public decimal getPagamentosCliente(int idVenda, int idSeqitens = 0, int flconferirfaturamento = 1)
        {
            decimal retorno = 0.1M;
            try
            {
                string mSql = @"
                SELECT
	                ISNULL(SUM(Pg.nvalor), 0) AS Pgto   
                FROM
	                Pagamentos AS Pg LEFT OUTER JOIN
	                contas AS c ON c.idconta = Pg.idconta
                WHERE
	                (c.idvenda = {0}) AND (c.idcategoria = 1) and c.idCartoesDaVenda is null ";
                    // The `{1}` placeholder exists only when this clause is appended.
                    // `string.Format` receives `idSeqitens` either way, and the unused argument is
                    // ignored.
                    if (idSeqitens > 0)
                    {
                        mSql += " and (dsOperacao = 'RECEBERFATURADO' or dsOperacao is null) and  (c.idseqitens = {1} ) ";
                    }
                mSql = string.Format(mSql, idVenda, idSeqitens);
                retorno = (decimal)executaEscalar(mSql, false);
                // Passing `flconferirfaturamento` other than 1 skips the invoice check, so a zero
                // payment sum comes back as 0 instead of the marker 1.
                if (retorno == 0 && flconferirfaturamento == 1)
                {
                    //verifica se existe algum fatura para a reserva, se existir é considerado como pagamento
                    mSql = " select top 1 cast(nrfatura as varchar(10)) nrfatura from contas c where (c.nrfatura is not null) and (c.idvenda = {0}) AND (c.idcategoria = 1) and c.idCartoesDaVenda is null ";
                    if (idSeqitens > 0)
                    {
                        mSql += " and (dsOperacao = 'RECEBERFATURADO' or dsoperacao is null) and  (c.idseqitens = {1} ) ";
                    }
                    mSql = string.Format(mSql, idVenda, idSeqitens);
                    string numeroFatura = "";
                    numeroFatura = (string)executaEscalar(mSql, false);
                    if (numeroFatura != "" && numeroFatura != "0" && numeroFatura != null)
                    {
                        retorno = 1;
                    }
                    
                }
                return retorno;
            }
            catch
            {
                return retorno;
            }
        }
        /// <summary>
        /// Sums all payments for a numeric title id without the invoice fallback, so unpaid titles
        /// return 0.
        /// </summary>
        public decimal getPagamentosFatura(int idtitulo)
        {
            string mSql = @"
SELECT
	ISNULL(SUM(Pg.nvalor), 0) AS Pgto
FROM
	Pagamentos AS Pg LEFT OUTER JOIN
	contas AS c ON c.idconta = Pg.idconta
WHERE (c.idtitulo = {0}) ";
            mSql = string.Format(mSql,idtitulo);     
            return (decimal)executaEscalar(mSql, false);      
        }
        /// <summary>
        /// Sums payments on card-operator titles (`idcategoria` 2) of a sale, with no try/catch, so
        /// query errors reach the caller. A zero `idOperadora` or `idCartoesDaVenda` leaves that
        /// filter out.
        /// </summary>
        public decimal getPagamentosCartaoOperadora(int idVenda, int idOperadora, int idCartoesDaVenda, bool fecharConexao = true)
        {
            decimal retorno = 0.1M;
            string mSql = @"
            SELECT
				ISNULL(SUM(Pg.nvalor), 0) AS Pgto
			FROM
				Pagamentos AS Pg LEFT OUTER JOIN
				contas AS c ON c.idconta = Pg.idconta
			WHERE
				(c.idvenda = {0}) AND (c.idcategoria = 2)";
                // The optional filters are formatted into the text first. They add only digits, so
                // the later Format call still finds `{0}` as its only placeholder.
                if (idOperadora != 0)
                {
                    mSql += string.Format(" AND (c.idcreddev = {0})", idOperadora);
                }
                if (idCartoesDaVenda != 0)
                {
                    mSql += string.Format(" AND (c.idCartoesDaVenda = {0})", idCartoesDaVenda);
                }
                mSql = string.Format(mSql,idVenda);
                retorno = (decimal)executaEscalar(mSql, fecharConexao);
                // The fallback reads the invoice number with `nrfatura > 0`, converts it to an
                // int, and sets 1 when it is positive. The same `fecharConexao` flag is passed to
                // both queries.
                if (retorno == 0)
                {
                    mSql = " SELECT NRFATURA FROM CONTAS c WHERE c.idvenda = {0} AND c.nrfatura > 0 ";
                    if (idOperadora != 0)
                    {
                        mSql += string.Format(" AND (c.idcreddev = {0})", idOperadora);
                    }
                    if (idCartoesDaVenda != 0)
                    {
                        mSql += string.Format(" AND (c.idCartoesDaVenda = {0})", idCartoesDaVenda);
                    }
                    mSql = string.Format(mSql, idVenda);
                    if (Convert.ToInt32(executaEscalar(mSql,fecharConexao)) > 0)
                    {
                        retorno = 1;
                    }
                    
                }
                return retorno;
        }
        /// <summary>
        /// Sums promoter payments (`idcategoria` 11) for one sale item, then applies the same
        /// invoice fallback as the customer methods. A zero `idPromotor` returns 0 at once without
        /// running any query.
        /// </summary>
        public decimal getPagamentosPromotor(int idVenda, int idSeqItens, int idPromotor)
        {
            if(idPromotor == 0)
            {
                return 0;
            }
            decimal retorno = 0.1M;
            string mSql = string.Format(@"
            SELECT
	            ISNULL(SUM(Pg.nvalor), 0) AS Pgto
            FROM
	            Pagamentos AS Pg LEFT OUTER JOIN
	            contas AS c ON c.idconta = Pg.idconta
            WHERE (c.idcategoria = 11) and 
	            (c.idvenda = '{0}') AND (c.idseqitens = {1}) ", idVenda, idSeqItens);
            retorno = (decimal)executaEscalar(mSql, false);
            if (retorno == 0)
            {
                string numeroFatura = "";
                // ISNULL turns a null invoice into the text "0", which the following test treats
                // as having no invoice.
                mSql = string.Format(@" select top 1 cast(isnull(nrfatura,0) as varchar(10)) nrfatura from contas c
                    WHERE (c.idcategoria = 11) and 
	                     (c.idvenda = '{0}') AND (c.idseqitens = {1}) ", idVenda, idSeqItens);
                numeroFatura = (string)executaEscalar(mSql, false);
                if (numeroFatura != "" && numeroFatura != "0" && numeroFatura != null)
                {
                    retorno = 1;
                }
            }
            return retorno;
        }
        /// <summary>
        /// Sums promoter payments (`idcategoria` 11) across the whole sale. It has no invoice
        /// fallback, and a zero `idPromotor` again returns 0 without querying.
        /// </summary>
        public decimal getPagamentosPromotor(int idVenda, int idPromotor)
        {
            if (idPromotor == 0)
            {
                return 0;
            }
            string mSql =  string.Format(@"
				SELECT
					ISNULL(SUM(Pg.nvalor), 0) AS Pgto
				FROM
					Pagamentos AS Pg LEFT OUTER JOIN
					contas AS c ON c.idconta = Pg.idconta
				WHERE (idcategoria = 11) and 
					(c.idvenda = {0}) ", idVenda);
            return (decimal)executaEscalar(mSql, false);
        }
        /// <summary>
        /// Sums payments on bonus titles. A title counts as a bonus title when its `idcreddev`
        /// equals the `nForBonus` supplier in the accounting parameters of the sale's unit. A
        /// positive `idSeqItens` narrows the sum to that item's FATPAGARBONUS titles.
        /// </summary>
        public decimal getPagamentosBonus(int idVenda, int idSeqItens)
        {
            string mSql = string.Format(@" SELECT 	ISNULL(SUM(Pg.nvalor), 0) AS Pgto FROM 	VendaMes AS vm INNER JOIN
	                parametroscontabeis AS pc ON vm.idEmpresa = pc.IdUnidade INNER JOIN
	                contas AS c ON vm.idVenda = c.idvenda AND pc.nForBonus = c.idcreddev LEFT OUTER JOIN
	                Pagamentos AS Pg ON c.idconta = Pg.idconta 
                    WHERE (c.idvenda = {0})", idVenda);
            if (idSeqItens > 0)
            {
                mSql += string.Format(@" and (c.idseqitens = {0}  and dsoperacao = 'FATPAGARBONUS') ", idSeqItens);
            }
            // `Convert.ToDecimal` is used here instead of a cast, and it turns a null scalar into
            // 0.
            decimal retorno = Convert.ToDecimal(executaEscalar(mSql,false));
            // When nothing is paid, the result becomes the invoice number itself, or 0 when it is
            // null. So a non-zero value here means "invoiced" rather than being an amount.
            if (retorno == 0)
            {
                mSql = string.Format(@"   SELECT  top(1) isnull(c.nrfatura, 0) AS Pgto
                            FROM    VendaMes            AS vm
                            JOIN    parametroscontabeis AS pc ON vm.idEmpresa   = pc.IdUnidade  
                            JOIN    contas              AS c  ON vm.idVenda     = c.idvenda     AND pc.nForBonus = c.idcreddev
                            LEFT JOIN Pagamentos      AS Pg ON c.idconta      = Pg.idconta
                            WHERE(c.idvenda = {0}) ", idVenda);
                if (idSeqItens > 0)
                {
                    mSql += string.Format(@" and (c.idseqitens = {0}  and dsoperacao = 'FATPAGARBONUS') ", idSeqItens);
                }
                retorno = Convert.ToDecimal(executaEscalar(mSql, false));
            }
            return retorno;
        }
        /// <summary>
        /// Sums payments on IRRF tax titles, matched through `nForIRRF` in the unit's accounting
        /// parameters, for one sale item and a given operation name.
        /// </summary>
        public decimal getPagamentosImposto(int idVenda, int idSeqItem, string dsOperacao)
        {
            string mSql = @"
SELECT
	ISNULL(SUM(Pg.nvalor), 0) AS Pgto
FROM
	VendaMes AS vm INNER JOIN
	parametroscontabeis AS pc ON vm.idEmpresa = pc.IdUnidade INNER JOIN
	contas AS c ON vm.idVenda = c.idvenda AND pc.nForIRRF = c.idcreddev LEFT OUTER JOIN
	Pagamentos AS Pg ON c.idconta = Pg.idconta
WHERE
	(c.idvenda = {0}) AND (c.idseqitens = {1}) AND (c.dsoperacao = '{2}') ";
            mSql = string.Format(mSql, idVenda, idSeqItem, escapaSql(dsOperacao));       
            return (decimal)executaEscalar(mSql, false);
        }
        /// <summary>
        /// Returns the reimbursement account id of one card record of the sale that has a positive
        /// `idcontareembolsos`, or 0 when none exists. A null or DBNull result is checked before
        /// the unboxing cast.
        /// </summary>
        public int getPagamentosReembolsoCartoesVenda(int idVenda)
        {
            var mSql = @"select top(1) cdv.idcontareembolsos from CartoesDaVenda cdv where cdv.idcontareembolsos > 0 and cdv.IdVenda = {0}; ";
            mSql = string.Format(mSql, idVenda);
            var result = executaEscalar(mSql, false);
            if (result == null || result == DBNull.Value)
                return 0;
            return (int)result;
        }
        /// <summary>
        /// Returns the id, title and parcel of one account. `Convert.ToString` turns a null
        /// argument into an empty string before it is escaped.
        /// </summary>
        public DataTable getManutencao(object idconta)
        {
            string mSql = @"
					select idconta, idtitulo, idparcela
					from contas
					where idconta = '{0}'
						  ";
            mSql = string.Format(mSql, escapaSql(Convert.ToString(idconta)));
            return executaQuerySql(mSql, true);
        }
        /// <summary>
        /// Returns one page of accounts, ordered by `idconta`, with the same RowNumber paging
        /// arithmetic as `listaContrato`. `dtvenclista`, `flbaixaparcela` and `idunidadeM` are
        /// inserted as they are at `{2} {3} {4}`, so each must be empty or a complete condition
        /// starting with AND.
        /// </summary>
        public DataTable listaBuscaConta(string dsfiltro, int iDisplayStart, int iDisplayLength, string dtvenclista, string flbaixaparcela, string idunidadeM)
        {
            string mSql = @"
				   SELECT *
				   FROM (
				   SELECT C.idconta, C.idtitulo, C.dtemissao, C.dtvencimento, C.vlfatura,
						  C.vltitulo, C.dsobservacao, C.idparcela,
						  CASE C.flbaixaparcela
						  WHEN 0 THEN 'Não'
						  ELSE 'Sim'
						  END AS flbaixaparcela, U.nmusuario, C.dtpagamento, CC.nmcontacontabil AS Despesas, C.idunidade,
						  ROW_NUMBER() OVER (order by  C.idconta) as RowNumber
						  FROM contas AS C
						  LEFT OUTER JOIN	usuarios AS U ON C.idcreddev = U.idusuario
						  LEFT OUTER JOIN contascontabeis AS CC ON C.idcontrapartida = CC.idcontacontabil
						  WHERE 1=1
						  {2} {3} {4}
						  ";          
            // The escaped filter is matched as a substring against twelve columns. Text columns
            // use the Latin1_General_CI_AI collation, which ignores case and accents, so "nao"
            // matches "Não".
            if (dsfiltro != "")
            {
                dsfiltro = escapaSql(dsfiltro);
                mSql = mSql + " AND (C.idconta LIKE '%" + dsfiltro + "%'";
                mSql = mSql + " OR C.idtitulo LIKE '%" + dsfiltro + "%'";
                mSql = mSql + " OR C.dtemissao LIKE '%" + dsfiltro + "%'";
                mSql = mSql + " OR C.dtvencimento LIKE '%" + dsfiltro + "%'";
                mSql = mSql + " OR C.vlfatura LIKE '%" + dsfiltro + "%'";
                mSql = mSql + " OR C.vltitulo LIKE '%" + dsfiltro + "%'";
                mSql = mSql + " OR C.dsobservacao LIKE '%" + dsfiltro + "%' COLLATE Latin1_General_CI_AI ";
                mSql = mSql + " OR C.idparcela LIKE '%" + dsfiltro + "%'";
                mSql = mSql + " OR C.flbaixaparcela LIKE '%" + dsfiltro + "%' COLLATE Latin1_General_CI_AI ";
                mSql = mSql + " OR U.nmusuario LIKE '%" + dsfiltro + "%' COLLATE Latin1_General_CI_AI ";
                mSql = mSql + " OR C.dtpagamento LIKE '%" + dsfiltro + "%'";
                mSql = mSql + " OR CC.nmcontacontabil LIKE '%" + dsfiltro + "%' COLLATE Latin1_General_CI_AI )";
            }
            // The GROUP BY is appended after the optional filter, so it lands inside the derived
            // table before the closing parenthesis that the next line adds.
            mSql = mSql + @"GROUP BY C.idconta, C.idtitulo, C.dtemissao, C.dtvencimento, C.vlfatura,
						  C.vltitulo, C.dsobservacao, C.idparcela, flbaixaparcela, U.nmusuario, C.dtpagamento, CC.nmcontacontabil, C.idunidade";
            mSql += ") Derived where RowNumber between {0} + 1 and {0} + {1}";

            mSql = String.Format(mSql, iDisplayStart, iDisplayLength ,dtvenclista, flbaixaparcela, idunidadeM);
            return executaQuerySql(mSql, true);
        }
    }
}
