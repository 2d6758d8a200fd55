/*
 * Reads and updates the refund records for receptive sales that are stored in table
 * reembolsosreceptivos, together with the sale items and passengers linked to them. The class
 * inherits from cGeradorSql. Its public properties mirror the refund columns, and the constructors
 * pick the table name and, when given, a transaction. Every search method builds a SQL string in
 * the same way: a fixed SELECT, then optional AND clauses that depend on which arguments are set,
 * then an ORDER BY. It hands the finished string to executaQuerySqlListObj, or to executaQuerySql
 * for a DataTable. Text lists of ids go through filtrarListaIds before they are spliced into IN
 * clauses, and text dates have their quotes doubled.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Seguranca
{
    /// <summary>
    /// Each instance is both a row holder, through its properties, and the entry point for the
    /// queries below, which read none of those properties.
    /// </summary>
    public class cReembolsoReceptivo : cGeradorSql
    {
        /// <summary>
        /// Passes the table name and null to the base constructor. No transaction or connection is
        /// assigned here.
        /// </summary>
        public cReembolsoReceptivo() : base("reembolsosreceptivos", null)
        {
        }

        /// <summary>
        /// With a non-null transaction, the instance keeps both the transaction and that
        /// transaction's own connection. Commands issued through the base class can then share
        /// both. With null, trasacao and conexao keep whatever the base constructor left.
        /// </summary>
        public cReembolsoReceptivo(SqlTransaction ttransacao): base("reembolsosreceptivos")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                // The connection is taken from the transaction rather than passed in separately,
                // so the two cannot belong to different connections.
                conexao = ttransacao.Connection;
            }
        }

        #region Propriedade publicas



        /// <summary>
        /// Atributo with IsPk set marks this property as the key column; the other properties carry
        /// no attribute.
        /// </summary>
        [Atributo(IsPk = true)]
        public int idreembolsosreceptivos { get; set; }
        /// <summary>
        /// Held as text. buscarReembolsosReceptivos returns this column through CONVERT style 103,
        /// which gives day/month/year.
        /// </summary>
        public string dtDataReemboso { get; set; }
        public int idusuariosolicitou { get; set; }
        public string valortaxas { get; set; }
        public string valorreembolsado { get; set; }
        /// <summary>
        /// The queries in this class turn the column values 1 to 5 into names: Caixa, Crédito,
        /// Cancelar Cartão, Depósito and Pix. Any other value gives a NULL name, because the CASE
        /// has no ELSE.
        /// </summary>
        public int formadevolucao { get; set; }
        public string contapix { get; set; }
        public string contaidbanco { get; set; }
        public string contaidagencia { get; set; }
        public string contaidcontacorrente { get; set; }
        public string contapoupanca { get; set; }
        public string documento { get; set; }
        public string titularconta { get; set; }
        public string motivocancelamento { get; set; }
        public string tipovenda { get; set; }
        public int idvenda { get; set; }
        /// <summary>
        /// In the queries here, 1 shows as awaiting approval and 2 as refunded.
        /// buscarReembolsosReceptivos returns only rows whose value is above 0.
        /// </summary>
        public int status { get; set; }
        public int idusuarioautorizou { get; set; }
        public string dthoradataautorizacao { get; set; }
        public int idusuariodesautorizou { get; set; }
        public string dthoradatadesautorizacao { get; set; }
        public int ADT_NEW { get; set; }
        public int CHD_NEW { get; set; }
        public int INF_NEW { get; set; }
        public int SNR_NEW { get; set; }
        public int RED_NEW { get; set; }

        /// <summary>
        /// These four payment-split values are text. The queries read them back with ISNULL(...,0),
        /// so a missing value comes out as 0.
        /// </summary>
        public string pagto_caixa { get; set; }
        public string pagto_pix_deposito { get; set; }
        public string pagto_trocar_servico { get; set; }
        public string pagto_cancelar_cartao { get; set; }
        #endregion




        /// <summary>
        /// Lists refunds with the user who requested them, the client, the unit and one passenger
        /// name. Filtering by sale, status and date range is optional. Even with no filter, rows
        /// with status 0 or below never appear, because of the fixed WHERE clause.
        /// </summary>
        public List<Dictionary<string, object>> buscarReembolsosReceptivos(
                                                string idvenda, 
                                                int status = 0, 
                                                string dtInicio = "",
                                                string dtFim = "")
        {
            // The inner joins drop any refund whose requesting user, sale or client row is
            // missing. Only unidades is a left join, so nmunidade can be NULL. The subquery for
            // nmpax uses TOP(1) with no ORDER BY and yields NULL when the sale has no paxReceptivo
            // row. nrParcela is always the constant 0.
            string query = @"SELECT rr.idreembolsosreceptivos
                            ,rr.idvenda  
	                        ,convert(varchar, dtDataReemboso, 103) as dtDataReemboso
                            ,idusuariosolicitou
                            ,u.nmusuario as quemSolicitou
                            ,valortaxas
                            ,valorreembolsado
                            ,isnull(rr.pagto_caixa,0) pagto_caixa
                            ,isnull(rr.pagto_cancelar_cartao,0) pagto_cancelar_cartao
                            ,isnull(rr.pagto_pix_deposito,0) pagto_pix_deposito
                            ,isnull(rr.pagto_trocar_servico,0) pagto_trocar_servico
                            ,formadevolucao as formadevolucao
                            ,case when formadevolucao = 1 then 'Caixa'
		                        when formadevolucao = 2 then 'Crédito'
		                        when formadevolucao = 3 then 'Cancelar Cartão'
		                        when formadevolucao = 4 then 'Depósito'
		                        when formadevolucao = 5 then 'Pix'
	                        end as nomeFormaDevolucao
                            ,contapix
                            ,contaidbanco
                            ,contaidagencia
                            ,contaidcontacorrente
                            ,contapoupanca
                            ,documento
                            ,titularconta
                            ,motivocancelamento
                            ,status                         
                            ,idusuarioautorizou
	                        ,convert(varchar, dthoradataautorizacao, 103) as dthoradataautorizacao 
                            ,idusuariodesautorizou
	                        ,convert(varchar, dthoradatadesautorizacao, 103) as dthoradatadesautorizacao,
                            vm.idcliente, cli.dsrazao as cliente,
                            (select top(1) nmPax from paxReceptivo where idvenda = rr.idvenda )  nmpax,
                            --vi.idPacoteItem idPacote,
                            --(select max(idparcela) from contas where idvenda = vm.idVenda) as nrParcela,
                            0 as nrParcela,
                            rr.tipovenda,
                            vm.idEmpresa,
                            uni.nmunidade,  
                            isnull(rr.idconta, 0) idconta		                      
                        FROM reembolsosreceptivos rr 
                        JOIN usuarios u ON u.idusuario = rr.idusuariosolicitou  
                        JOIN VendaMes vm on vm.idVenda = rr.idvenda                       
                        JOIN pessoas cli on cli.idpessoa = vm.idCliente                       
                        left outer join unidades uni on uni.idunidade = vm.idempresa
                        WHERE rr.status > 0 ";

            // The date range is applied only when both ends are present. An empty string or the
            // text 0001-01-01, which is what default(DateTime) formats to, counts as absent. If
            // only one end is given, no date filter is added at all.
            if ((!string.IsNullOrEmpty(dtInicio) && dtInicio != "0001-01-01") && (!string.IsNullOrEmpty(dtFim) && dtFim != "0001-01-01"))
            {
                // The dates are spliced in as quoted literals. Doubling each apostrophe keeps a
                // value such as O'x inside the literal, as 'O''x', so it cannot end the string.
                query += " AND rr.dtDataReemboso >= '" + dtInicio.Replace("'", "''") + "' and rr.dtDataReemboso <= '" + dtFim.Replace("'", "''") + "' ";
            }
            if (!string.IsNullOrEmpty(idvenda))
            {
                long nIdVenda;
                // The return value of TryParse is ignored. Text that does not parse leaves
                // nIdVenda at 0, so "abc" produces "rr.idvenda = 0" and usually an empty list, not
                // an unfiltered one.
                long.TryParse(idvenda.Trim(), out nIdVenda);
                query += " AND rr.idvenda = " + nIdVenda + " ";
            }
            // A status of 0, the default, adds no clause. The fixed "status > 0" still applies, so
            // both statuses 1 and 2 are returned.
            if (status > 0)
            {
                query += $" AND rr.status = {status} ";
            }
            // The closing semicolon means nothing can be appended after this point.
            query += " order by rr.dtDataReemboso; ";

            return executaQuerySqlListObj(query, false);
        }





        #region VENDAITENS

            /// <summary>
            /// Lists the sale items that can still be picked for a refund. These are items whose
            /// service status is NULL or 0, that are linked to no refund with a non-zero status,
            /// that belong to a sale with nSituacao other than 3, and that have no IDESCALA. The
            /// idvenda, tpExtras and tpFaturados arguments narrow the list further.
            /// </summary>
            public List<Dictionary<string, object>>  buscarVendaItens(
                                                        int idvenda, 
                                                        bool tpExtras, 
                                                        bool tpFaturados)
            {
            // SUBSTRING with start 0 in SQL Server returns one character fewer than the length. So
            // substring(TIPOVENDA,0,4) keeps the first 3 characters ('EXTxyz' becomes 'EXT'), the
            // supplier name keeps 19 and the seller name keeps 14. The inner join on paxReceptivo
            // with flPrincipal='SIM' drops items of sales that have no principal passenger. It
            // repeats an item once for each principal row. TOTALITEM is the function's result with
            // periods replaced by commas.
            string query = @"     SELECT       vi.idItem,
                                            vi.IDSEQITENS,
                                            vi.IDVENDA,
                                            vi.IDESCALA,
                                            CONVERT(varchar(10), vi.DATAAPRESENTACAO, 103) DATAAPRESENTACAO,
                                            vi.HORAAPRESENTACAO,
                                            vi.idEmissorItem,
                                            substring(p.dsRazao,0,20) AS nmFornecedor,
                                            substring(ven.dsRazao,0,15) as nmVendedor,
                                            substring(vi.TIPOVENDA,0,4) TIPOVENDA,
                                            vi.NPAX,                
                                             REPLACE(dbo.TotalItemPorMoedas(vi.iditem, vi.idmoeda, vi.NTOTALITEM, vi.NTOTALITEMMO), '.', ',') TOTALITEM,
                                            vi.NTARIFA,
                                            vi.NTAXADU,
                                            vi.NTARIFAMO,
                                            vi.NTARIFANETMO,               
                                            vi.NTOTALITEMMO,
                                            vi.NCAMBIOCLIENTE,
                                            vi.NCOMISSAOREPASSEMO,
                                            vi.NPAGOOUTROSMO,
                                            vm.nPagoCartaoCccf,
                                            vi.NTOTALITEM,
                                            vi.NADT,
                                            vi.NCHD,
                                            vi.NCOLO,
                                            vi.NMIDADE,
                                            vi.FREE,
                                            vi.NTARIFAMIDADE,
                                            vi.NTARIFACOLO,
                                            vi.NTARIFACHD,
                                            vi.NTARIFAADT,
                                            vi.NTARIFANETADTMO,
                                            vi.NTARIFAADTMO,
                                            vi.IDMOEDA,
                                            vi.NNRQUARTOS,
                                            vi.DSREGIME,
                                            vi.DSTIPOAPARTAMENTO,
                                            vi.DSLOCALIZADORHOTEL,
                                            vi.DSRESERVA,
                                            vi.DSFILECLIENTE,                              
                                            vi.ORIGEM,
                                            vi.NPAGOCCCREDITOMO + vi.NPAGODIRETOMO NPAGOCCCREDITOMO,
                                            vi.NPAGOCCCREDITO + vi.NPAGODIRETO NPAGOCCCREDITO,             
                                            st.dsstatusservico,
                                            st.idstatusservico,
                                            DSAUTORIZACAO, 
                                            vi.nimportadorvenda LocPortal,
                                            vi.PROCESSADA,               
			                                vi.idPacoteItem idPacote,
             	                            CASE WHEN substring(vi.TIPOVENDA,0,4) = 'FAT' THEN vm.idCliente 
					                             WHEN substring(vi.TIPOVENDA,0,4) = 'EXT' THEN pr.idPaxReceptivo
				                            END AS idPessoa,
				                            CASE WHEN substring(vi.TIPOVENDA,0,4) = 'FAT' THEN cli.dsRazao 
					                             WHEN substring(vi.TIPOVENDA,0,4) = 'EXT' THEN pr.nmPax
				                            END AS dsPessoa,   
                                            rrp.status,
                                            rrp.formadevolucao,
			                                CASE
				                                WHEN rrp.formadevolucao = 1 THEN 'Caixa'
				                                WHEN rrp.formadevolucao = 2 THEN 'Crédito'
				                                WHEN rrp.formadevolucao = 3 THEN 'Cancelar Cartão'
				                                WHEN rrp.formadevolucao = 4 THEN 'Depósito'
				                                WHEN rrp.formadevolucao = 5 THEN 'Pix'
			                                END AS nomeFormaDevolucao 
                            FROM VendaMes AS vm 
                            INNER JOIN VendaItens AS vi ON vm.idVenda = vi.IDVENDA      
                            INNER JOIN paxReceptivo pr on pr.idVenda = vi.IDVenda and pr.flPrincipal ='SIM'                            
                            LEFT JOIN reembolsosreceptivos_itens rr on  rr.iditem = vi.IDITEM
                            LEFT JOIN reembolsosreceptivos rrp on rrp.idreembolsosreceptivos = rr.idreembolsosreceptivos
                            left outer join pessoas AS p ON p.idPessoa = vi.IDFORNECEDOR
                            LEFT OUTER JOIN pessoas ven on ven.idpessoa = vi.idemissoritem      
                            LEFT OUTER JOIN pessoas cli on cli.idpessoa = vm.idCliente 
                            LEFT JOIN statusservicos st on st.idstatusservico = vi.IDSTATUSSERVICO
                            WHERE isnull(vi.idstatusservico,0) = 0 and isnull(vi.idstatusservico,0) <> 4 
                            AND isnull(rrp.status,0) = 0 
                            AND vm.nSituacao <> 3 
                            AND (vi.IDESCALA is null or vi.IDESCALA = '') ";

                // An idvenda of 0 or less adds no sale filter, so items of every sale that pass
                // the fixed conditions are returned.
                if (idvenda > 0)
                {
                    query += $" AND vi.IDVENDA ={idvenda}";
                }
                // The two type flags are ANDed. If both are true, an item would need its prefix to
                // be both 'EXT' and 'FAT', so the result is empty. If both are false, both types
                // are returned.
                if (tpExtras)
                {
                    query += " AND substring(vi.TIPOVENDA,0,4) = 'EXT'";
                }
                if (tpFaturados)
                {
                    query += " AND substring(vi.TIPOVENDA,0,4) = 'FAT'";
                }
                // DATAAPRESENTACAO is ordered as the stored column, newest first, not as the
                // dd/mm/yyyy text shown in the SELECT.
                query += " order by vi.DATAAPRESENTACAO desc ";

                return executaQuerySqlListObj(query, false);
            }

            /// <summary>
            /// Same listing as buscarVendaItens, with the same joins and filters on sale situation
            /// and IDESCALA. It drops the conditions on service status and refund status, so items
            /// already in a refund appear too. It adds the service id and name and a text for the
            /// refund status. An item linked to several refunds gives one row per link.
            /// </summary>
            public List<Dictionary<string, object>> buscarVendaItensTodosStatus(
                                                        int idvenda, 
                                                        bool tpExtras, 
                                                        bool tpFaturados)
            {
                // nStatus turns 0 or NULL into an empty string, 1 into AGUARDANDO APROVAÇÃO and 2
                // into REEMBOLSADO, and any other value into NULL. The numeric status column is
                // wrapped in ISNULL, so items with no refund report 0. Type prefixes and name
                // lengths are cut as in buscarVendaItens: 3, 19 and 14 characters.
                string query = @"     SELECT       vi.idItem,
                                            vi.IDSEQITENS,
                                            vi.IDVENDA,
                                            vi.IDESCALA,
                                            CONVERT(varchar(10), vi.DATAAPRESENTACAO, 103) DATAAPRESENTACAO,
                                            vi.HORAAPRESENTACAO,
                                            vi.idEmissorItem,
                                            substring(p.dsRazao,0,20) AS nmFornecedor,
                                            substring(ven.dsRazao,0,15) as nmVendedor,
                                            substring(vi.TIPOVENDA,0,4) TIPOVENDA,
                                            vi.NPAX,                
                                             REPLACE(dbo.TotalItemPorMoedas(vi.iditem, vi.idmoeda, vi.NTOTALITEM, vi.NTOTALITEMMO), '.', ',') TOTALITEM,
                                            vi.NTARIFA,
                                            vi.NTAXADU,
                                            vi.NTARIFAMO,
                                            vi.NTARIFANETMO,               
                                            vi.NTOTALITEMMO,
                                            vi.NCAMBIOCLIENTE,
                                            vi.NCOMISSAOREPASSEMO,
                                            vi.NPAGOOUTROSMO,
                                            vm.nPagoCartaoCccf,
                                            vi.NTOTALITEM,
                                            vi.NADT,
                                            vi.NCHD,
                                            vi.NCOLO,
                                            vi.NMIDADE,
                                            vi.FREE,
                                            vi.NTARIFAMIDADE,
                                            vi.NTARIFACOLO,
                                            vi.NTARIFACHD,
                                            vi.NTARIFAADT,
                                            vi.NTARIFANETADTMO,
                                            vi.NTARIFAADTMO,
                                            vi.IDMOEDA,
                                            vi.NNRQUARTOS,
                                            vi.DSREGIME,
                                            vi.DSTIPOAPARTAMENTO,
                                            vi.DSLOCALIZADORHOTEL,
                                            vi.DSRESERVA,
                                            vi.DSFILECLIENTE,                              
                                            vi.ORIGEM,
                                            vi.NPAGOCCCREDITOMO + vi.NPAGODIRETOMO NPAGOCCCREDITOMO,
                                            vi.NPAGOCCCREDITO + vi.NPAGODIRETO NPAGOCCCREDITO,             
                                            st.dsstatusservico,
                                            st.idstatusservico,
                                            DSAUTORIZACAO, 
                                            vi.nimportadorvenda LocPortal,
                                            vi.PROCESSADA,               
			                                vi.idPacoteItem idPacote,
                                            vi.idservico,
                                            s.dsNome as Servico,
             	                            CASE WHEN substring(vi.TIPOVENDA,0,4) = 'FAT' THEN vm.idCliente 
					                             WHEN substring(vi.TIPOVENDA,0,4) = 'EXT' THEN pr.idPaxReceptivo
				                            END AS idPessoa,
				                            CASE WHEN substring(vi.TIPOVENDA,0,4) = 'FAT' THEN cli.dsRazao 
					                             WHEN substring(vi.TIPOVENDA,0,4) = 'EXT' THEN pr.nmPax
				                            END AS dsPessoa,   
                                            case when isnull(status, 0) = 0 then ''
					                            when status = 1 then 'AGUARDANDO APROVAÇÃO'
					                            when status = 2 then 'REEMBOLSADO' 
				                            end nStatus,
                                            isnull(rrp.status, 0) as status,
                                            rrp.formadevolucao,
			                                CASE
				                                WHEN rrp.formadevolucao = 1 THEN 'Caixa'
				                                WHEN rrp.formadevolucao = 2 THEN 'Crédito'
				                                WHEN rrp.formadevolucao = 3 THEN 'Cancelar Cartão'
				                                WHEN rrp.formadevolucao = 4 THEN 'Depósito'
				                                WHEN rrp.formadevolucao = 5 THEN 'Pix'
			                                END AS nomeFormaDevolucao 
                            FROM VendaMes AS vm 
                            INNER JOIN VendaItens AS vi ON vm.idVenda = vi.IDVENDA      
                            INNER JOIN paxReceptivo pr on pr.idVenda = vi.IDVenda and pr.flPrincipal ='SIM'                            
                            LEFT JOIN reembolsosreceptivos_itens rr on  rr.iditem = vi.IDITEM
                            LEFT JOIN reembolsosreceptivos rrp on rrp.idreembolsosreceptivos = rr.idreembolsosreceptivos
                            left outer join pessoas AS p ON p.idPessoa = vi.IDFORNECEDOR
                            LEFT OUTER JOIN pessoas ven on ven.idpessoa = vi.idemissoritem      
                            LEFT OUTER JOIN pessoas cli on cli.idpessoa = vm.idCliente 
                            LEFT JOIN statusservicos st on st.idstatusservico = vi.IDSTATUSSERVICO
                            LEFT JOIN Servicos s on s.IDServico = vi.IDServico
                            WHERE 0=0
                            AND vm.nSituacao <> 3
                            AND (vi.IDESCALA is null or vi.IDESCALA = '') ";

                // The optional clauses mirror buscarVendaItens. idvenda 0 means every sale, and
                // setting both type flags returns nothing.
                if (idvenda > 0)
                {
                    query += $" AND vi.IDVENDA ={idvenda}";
                }
                if (tpExtras)
                {
                    query += " AND substring(vi.TIPOVENDA,0,4) = 'EXT'";
                }
                if (tpFaturados)
                {
                    query += " AND substring(vi.TIPOVENDA,0,4) = 'FAT'";
                }
                query += " order by vi.DATAAPRESENTACAO DESC ";

                return executaQuerySqlListObj(query, false);
            }


        #endregion
        #region ReembolsoReceptivo itens

        /// <summary>
        /// For one sale and one refund, pairs each generated item (columns ending in _NOVO) with
        /// the original item it came from (_ORIGINAL), showing totals in both currencies plus net
        /// and repasse values. The literal ITEM_NOVO and ITEM_ORIGINAL columns only label the two
        /// halves of a row.
        /// </summary>
        public List<Dictionary<string, object>> buscarItensVendaPorIDReembolsoIDVenda(
                                                                int idvenda, int idreembolsoReceptivo)
        {
            // The generated item reaches the refund through reembolsosreceptivos_itens and reaches
            // its original through reembolsosreceptivos_paxs.iditemoriginal. All joins are inner
            // joins, so a generated item with no passenger row is left out. A generated item with
            // several passenger rows is repeated once per row.
            string query = $@"SELECT 
	                        'ITEM_NOVO' as ITEM_NOVO,
	                        vi_gerado.IDITEM as IDITEM_NOVO, 
	                        vi_gerado.IDSEQITENS as IDSEQITENS_NOVO,	
	                        vi_gerado.NTOTALITEM as NTOTALITEM_NOVO ,
	                        vi_gerado.NTOTALITEMMO as NTOTALITEMMO_NOVO,
	                        vi_gerado.NTOTALNET as NTOTALNET_NOVO,
	                        vi_gerado.NTOTALNETMO as NTOTALNETMO_NOVO ,
	                        vi_gerado.NTOTALREPASSE as NTOTALREPASSE_NOVO,
	                        vi_gerado.NTOTALREPASSEMO as NTOTALREPASSEMO_NOVO,
                            vi_gerado.TIPOVENDA as TIPOVENDA_NOVO,
	                        'ITEM_ORIGINAL' as ITEM_ORIGINAL,
	                        rp.iditemoriginal as IDITEM_ORIGINAL, 
	                        rp.idseqitensoriginal as IDSEQITENS_ORIGINAL,	
	                        vi_original.NTOTALITEM as NTOTALITEM_ORIGINAL,
	                        vi_original.NTOTALITEMMO as NTOTALITEMMO_ORIGINAL,
	                        vi_original.NTOTALNET as NTOTALNET_ORIGINAL,
	                        vi_original.NTOTALNETMO as NTOTALNETMO_ORIGINAL,
	                        vi_original.NTOTALREPASSE as NTOTALREPASSE_ORIGINAL,
	                        vi_original.NTOTALREPASSEMO as NTOTALREPASSEMO_ORIGINAL,
                            vi_original.TIPOVENDA as TIPOVENDA_ORIGINAL
                        from VendaItens vi_gerado
                        join reembolsosreceptivos_itens rri on rri.iditem = vi_gerado.IDITEM 
                        JOIN reembolsosreceptivos_paxs rp on rp.iditem = vi_gerado.IDITEM 
                        join VendaItens vi_original on vi_original.IDITEM = rp.iditemoriginal
                        where vi_gerado.IDVENDA = {idvenda} and rri.idreembolsosreceptivos = {idreembolsoReceptivo} ;";

            return executaQuerySqlListObj(query, false);
        }

        /// <summary>
        /// Sets the service status and the cancel flag on every item of the given sale that is
        /// linked to the given refund. The statement is executed through the _cReembolsoReceptivo
        /// argument, not through this instance, so whatever connection that object holds is the one
        /// used. Passing null throws a NullReferenceException before anything runs.
        /// </summary>
        public void atualizaItensDoReembolsoReceptivo(
                                                        cReembolsoReceptivo _cReembolsoReceptivo,
                                                        int idStatusServReemb, 
									                    int flCancelado, 
									                    int idReembolsoRecemptivo, 
									                    int idVenda)
        {
            // This is an UPDATE ... FROM form. The join to reembolsosreceptivos_itens is expressed
            // in the WHERE clause through r.iditem = vendaitens.iditem, so only items listed for
            // that refund are touched.
            string query = $@"UPDATE vendaitens SET IDSTATUSSERVICO = {idStatusServReemb}, flcancelado = {flCancelado}
                            FROM reembolsosreceptivos_itens r
                            WHERE r.idreembolsosreceptivos = {idReembolsoRecemptivo} 
                            AND idvenda= {idVenda}
                            AND r.iditem = vendaitens.iditem";

            // executaEscalar is used for an UPDATE, so any value it returns is ignored here.
            _cReembolsoReceptivo.executaEscalar(query, false);
            
        }

        /// <summary>
        /// Checks whether one sale item, given by sale id and item sequence, currently has one of
        /// the two service statuses stored in the parameters idStatusReembolsoAprovacao and
        /// idStatusReembolsoSolicitado. At most one row comes back, holding the matching
        /// vlparametro. An empty list means the item has neither status or does not exist.
        /// </summary>
        public List<Dictionary<string, object>> validarStatus(
                                                        int idvenda, 
                                                        int idseqitem)
        {
            // The join compares the item's IDSTATUSSERVICO directly with vlparametro. TOP(1) keeps
            // a single row even if both parameters hold the same value.
            string query = $@"  select top(1) vlparametro
                            from parametro p
                            join VendaItens vi on vi.IDSTATUSSERVICO = p.vlparametro
                            where nmparametro in ('idStatusReembolsoAprovacao','idStatusReembolsoSolicitado')
                            and vi.IDVENDA = {idvenda} and vi.IDSEQITENS = {idseqitem}";
            return executaQuerySqlListObj(query, false);
        }

        /// <summary>
        /// For each original item of the sale that belongs to the refund, adds its passenger counts
        /// and totals to those of the generated item it points to. For example, 2 adults on the
        /// original and 1 on the generated item give NADT 3. NMIDADE is returned as NSNR and RED as
        /// NRED. If either side of a sum is NULL, that sum is NULL.
        /// </summary>
        public List<Dictionary<string, object>> getItensDoReembolso(int idvenda, int idreembolsoReceptivo)
        {
            // Unlike the other queries, this one matches the original item through
            // ri.idItemOriginal and the generated one through ri.iditem. NPAX is not the sum of
            // the two NPAX values: it is the original NQUANTIDADE plus the five passenger counts
            // of the generated item. With NQUANTIDADE 3 and generated counts 1,0,0,1,0, NPAX is 5.
            string query = $@"  SELECT 
                                vi.IDITEM  AS IDITEMORIGINAL , 	
                                (vi.NADT + vi2.NADT) as NADT,
                                (vi.NCHD + vi2.NCHD) as NCHD, 
                                (vi.NCOLO +  vi2.NCOLO) as NCOLO, 
                                (vi.NMIDADE + vi2.NMIDADE) as NSNR, 
                                (vi.RED + vi2.RED) as NRED, 
                                vi.NQUANTIDADE,     
                                vi2.IDITEM , 	    
                                (vi.NTOTALITEM + vi2.NTOTALITEM) as NTOTALITEM ,
                                (vi.NTOTALITEMMO + vi2.NTOTALITEMMO) AS NTOTALITEMMO ,
                                (vi.NTOTALNET + vi2.NTOTALNET) AS NTOTALNET ,
                                (vi.NTOTALNETMO + vi2.NTOTALNETMO) AS NTOTALNETMO ,
                                (vi.NTOTALREPASSE + vi2.NTOTALREPASSE) AS NTOTALREPASSE,
                                (vi.NTOTALREPASSEMO + vi2.NTOTALREPASSEMO) AS NTOTALREPASSEMO,
                                vi.NQUANTIDADE + (vi2.NADT + vi2.NCHD + vi2.NCOLO + vi2.NMIDADE + vi2.RED ) as NPAX  	
                            from VendaItens vi 
                            join reembolsosreceptivos_itens ri on ri.idItemOriginal = vi.IDITEM 
                            join VendaItens vi2 on vi2.IDITEM = ri.iditem
                            where vi.idvenda = {idvenda} and ri.idreembolsosreceptivos = {idreembolsoReceptivo};";
            return executaQuerySqlListObj(query, false);
        }

        /// <summary>
        /// Returns a DataTable rather than a list of dictionaries: the passengers recorded for the
        /// refund, each with its original item and passenger sequence and the name and sequences of
        /// its new VendaPax row.
        /// </summary>
        public DataTable getNovosPaxsDoReembolso(int idvenda, int idreembolsoReceptivo)
        {
            // Both rp.iditem and vp.IDITEM are selected, under the same name. The inner join on
            // VendaPax drops refund passengers whose idvendapax has no VendaPax row.
            string query = $@"  
                            select rp.idvenda , rp.idvendapax , rp.iditem , rp.iditemoriginal , rp.idseqitensoriginal , rp.idSeqPaxoriginal ,
                            vp.IDITEM, vp.idSeqItens, vp.idSeqPax, rp.tipopax, vp.dsNome
                            from reembolsosreceptivos_paxs rp 
                            join VendaPax vp on vp.idVendaPax = rp.idvendapax                          
                            where rp.idvenda = {idvenda} and rp.idreembolsosreceptivos = {idreembolsoReceptivo};";
            return executaQuerySql(query, false);
        }

        #endregion


        #region  Buscar pax

        /// <summary>
        /// Lists the items of sales with nSituacao other than 3 and no IDESCALA, together with the
        /// data of any refund whose item link points to them as the original item. The list can
        /// skip the item ids in ids, be limited to one sale, or be limited to EXT or FAT items.
        /// Rows include amounts, bank details and per-type fares for the refund screen.
        /// </summary>
        public List<Dictionary<string, object>> getPaxesParaReembolso(
                                                                        int idvenda,
                                                                        bool tpExtras,
                                                                        bool tpFaturados,
                                                                        string ids)
        {
            // dsStatus uses short labels: '' for none, AG. APROV. for 1 and REEMB. for 2. Refund
            // columns are NULL for items with no refund, apart from the four payment fields, which
            // ISNULL turns into 0. NTOTALITEMMO here holds the function result with commas for
            // periods, not the raw column.
            var query = @"     SELECT
	                                vi.IDVENDA,
	                                CASE
                                        WHEN isnull(status,
                                        0) = 0 then ''
                                        when status = 1 then 'AG. APROV.'
                                        WHEN status = 2 THEN 'REEMB.'
                                    END dsStatus,   
                                    rrp.status,
	                                vi.idItem,
	                                vi.IDSEQITENS,
	                                convert(varchar(10), rrp.dtDataReemboso, 103) as dtDataReemboso,
	                                CASE
		                                WHEN substring(vi.TIPOVENDA, 0, 4) = 'FAT' THEN vm.idCliente
		                                WHEN substring(vi.TIPOVENDA, 0, 4) = 'EXT' THEN pr.idPaxReceptivo
	                                END AS idPessoa,
	                                CASE
		                                WHEN substring(vi.TIPOVENDA, 0, 4) = 'FAT' THEN cli.dsRazao
		                                WHEN substring(vi.TIPOVENDA, 0, 4) = 'EXT' THEN pr.nmPax
	                                END AS dsPessoa,
	                                vi.IDFornecedor,
	                                substring(forn.dsRazao, 0, 20) AS Fornecedor,
	                                vi.idemissoritem as IDVendedor,
	                                substring(ven.dsRazao, 0, 15) as Vendedor,
	                                vi.idservico,
	                                s.dsNome as Servico,
	                                substring(vi.TIPOVENDA, 0, 4) TIPOVENDA,
	                                vi.NPAX,
	                                REPLACE(dbo.TotalItemPorMoedas(vi.iditem, vi.idmoeda, vi.NTOTALITEM, vi.NTOTALITEMMO), '.', ',') NTOTALITEMMO,
	                                vi.NADT, vi.NCHD, vi.NCOLO, vi.NMIDADE, vi.RED,
                                   -- Reembolso
	                                rrp.motivocancelamento,	rrp.idreembolsosreceptivos,	                               
	                                rrp.valortaxas, rrp.valorreembolsado, 
	                                isnull(rrp.pagto_caixa,0) pagto_caixa, 
	                                isnull(rrp.pagto_pix_deposito,0) pagto_pix_deposito, 
	                                isnull(rrp.pagto_trocar_servico,0) pagto_trocar_servico, 
	                                isnull(rrp.pagto_cancelar_cartao,0) pagto_cancelar_cartao,
	                                rrp.contapix, rrp.contaidbanco, rrp.contaidagencia, rrp.contaidcontacorrente, rrp.contapoupanca, 
	                                rrp.titularconta, rrp.documento,
                                    CONVERT(varchar(10), vi.DATAAPRESENTACAO, 103) DATAAPRESENTACAO, vi.DSAutorizacao,
                                    vi.NTARIFAADT , vi.NTARIFACHD , vi.NTARIFACOLO , vi.NTARIFAMIDADE , vi.NTARIFARED 
                                FROM VendaMes AS vm
                                INNER JOIN VendaItens AS vi ON vm.idVenda = vi.IDVENDA
                                INNER JOIN paxReceptivo pr on pr.idVenda = vi.IDVenda
	                                and pr.flPrincipal = 'SIM' 
                                LEFT JOIN reembolsosreceptivos_itens rr on rr.iditemoriginal = vi.IDITEM
                                LEFT JOIN reembolsosreceptivos rrp on rrp.idreembolsosreceptivos = rr.idreembolsosreceptivos
                                left outer join pessoas AS forn ON forn.idPessoa = vi.IDFORNECEDOR
                                LEFT OUTER JOIN pessoas ven on ven.idpessoa = vi.idemissoritem
                                LEFT OUTER JOIN pessoas cli on cli.idpessoa = vm.idCliente
                                LEFT JOIN statusservicos st on st.idstatusservico = vi.IDSTATUSSERVICO
                                LEFT JOIN Servicos s on s.IDServico = vi.IDServico
                                WHERE vm.nSituacao <> 3                                
	                            AND (vi.IDESCALA is null or vi.IDESCALA = '') ";

            if (idvenda > 0)
            {
                query += $" AND vi.IDVENDA ={idvenda}";
            }
            // ids is a comma-separated list that filtrarListaIds reduces to numbers. Input such as
            // "x" yields "NOT IN (0)", which removes nothing in practice.
            if (!string.IsNullOrEmpty(ids))
            {
                query += " AND vi.IDITEM not in (" + filtrarListaIds(ids) + ") ";
            }
            if (tpExtras)
            {
                query += " AND substring(vi.TIPOVENDA,0,4) = 'EXT'";
            }
            if (tpFaturados)
            {
                query += " AND substring(vi.TIPOVENDA,0,4) = 'FAT'";
            }
            query += " order by vi.DATAAPRESENTACAO DESC ";

            return executaQuerySqlListObj(query, false);
        }

        /// <summary>
        /// Lists the passengers of a sale, optionally limited to a comma-separated list of item
        /// sequences. Each row has a colour value set when the passenger is linked to a refund. The
        /// idreembolsosreceptivos argument is not used by the query.
        /// </summary>
        public List<Dictionary<string, object>> getPaxPorVendaItem(
                                                                        int idvenda, string idseqitem, int idreembolsosreceptivos)
        {
            // Passengers with an empty or NULL dsTipoPax are always excluded. paxReembolsados is
            // '#c0d6e4' when a refund link with an id above 0 exists and '' otherwise. A passenger
            // linked to several refunds appears once per link.
            var query = @"  select vp.idVendaPax, 
                                  vp.IDITEM, 
                                  vp.idSeqItens, 
                                  vp.dsNome, 
                                  vp.dsTipoPax, 
                                  vp.idVenda,
                                  rp.idreembolsosreceptivos,
                                  vp.idseqpax,
                                 (case when isnull(rp.idreembolsosreceptivos,0) > 0 then '#c0d6e4' else ''	end ) as paxReembolsados
                           from VendaPax vp 
                           left join reembolsosreceptivos_paxs rp on rp.idvendapax = vp.idVendaPax 
                           where isnull(vp.dsTipoPax,'') <> '' ";

            if (idvenda > 0)
            {
                query += $" and vp.idVenda = {idvenda} ";
            }
            // idseqitem goes through filtrarListaIds, so "1, '2'" becomes "1,2".
            if (!string.IsNullOrEmpty(idseqitem))
            {
                query += " and vp.idSeqItens in (" + filtrarListaIds(idseqitem) + ") ";
            }
            query += " order by vp.idSeqItens;";

            return executaQuerySqlListObj(query, false);
        }
        /// <summary>
        /// Lists the passengers tied to refunds, optionally for one sale and one refund, adding the
        /// authorisation text of the item recorded in the refund passenger row.
        /// </summary>
        public List<Dictionary<string, object>> getPaxPorReembolsoReceptivo(
                                                                        int idvenda, int idreembolsosreceptivos)
        {
            // The left join is followed by an inner join on rp.idvenda and rp.iditem. A passenger
            // with no reembolsosreceptivos_paxs row has NULLs there and is dropped, so only
            // refund-linked passengers come back.
            var query = @"  select vp.idVendaPax, 
                                  vp.IDITEM, 
                                  vp.idSeqItens, 
                                  vp.dsNome, 
                                  vp.dsTipoPax, 
                                  vp.idVenda,
                                  rp.idreembolsosreceptivos,
                                  vp.idseqpax,
                                  vi.DSAUTORIZACAO,
                                 (case when isnull(rp.idreembolsosreceptivos,0) > 0 then '#c0d6e4' else ''	end ) as paxReembolsados
                           from VendaPax vp 
                           left join reembolsosreceptivos_paxs rp on rp.idvendapax = vp.idVendaPax 
                           join VendaItens vi on vi.IDVENDA = rp.idvenda and vi.IDITEM = rp.iditem
                           where isnull(vp.dsTipoPax,'') <> '' ";

            if (idvenda > 0)
            {
                query += $" and vp.idVenda = {idvenda} ";
            }
            // With 0 or less, passengers of every refund for the sale are returned. The IN list
            // only ever holds this single number.
            if (idreembolsosreceptivos > 0)
            {
                query += $" and rp.idreembolsosreceptivos in ({idreembolsosreceptivos}) ";
            }
            query += " order by vp.idSeqItens;";

            return executaQuerySqlListObj(query, false);
        }
        /// <summary>
        /// Returns one row per sale and refund pair, with the authorisation texts of the sale's
        /// refunded items joined into one comma-separated string.
        /// </summary>
        public List<Dictionary<string, object>> getAutorizacaoVendaItens(
                                                                int idvenda, int idreembolsosreceptivos)
        {
            // FOR XML PATH('') concatenates the inner rows as ", A1, B2". STUFF(...,1,1,'') then
            // removes only the first character, so the result is " A1, B2" with a leading space.
            // Each value is cut to 10 characters. The inner list takes every item of the sale that
            // appears in reembolsosreceptivos_itens, whatever the refund, and FOR XML escapes
            // characters such as & as entities.
            string query = $@"  select distinct t1.idvenda, r.idreembolsosreceptivos,
                              STUFF(
                                     (SELECT ', ' + convert(varchar(10), t2.DSAUTORIZACAO, 120)
                                      FROM VendaItens t2
                                      join reembolsosreceptivos_itens r on r.iditem = t2.IDITEM
                                      where t1.IDVENDA  = t2.IDVENDA 
                                      FOR XML PATH (''))
                                      , 1, 1, '')  AS DSAUTORIZACAO
                            from VendaItens t1
                            join reembolsosreceptivos_itens r on r.iditem = t1.IDITEM
                            where t1.idVenda = {idvenda} 
                            and r.idreembolsosreceptivos = {idreembolsosreceptivos}; ";
            return executaQuerySqlListObj(query, false);
        }
        #endregion 

        /// <summary>
        /// Turns a comma-separated text of ids into a list of numbers only, so it can be placed
        /// inside an IN clause. Callers check for null or empty first; a null argument would throw
        /// on Split.
        /// </summary>
        private static string filtrarListaIds(string lista)
        {
            List<string> validos = new List<string>();
            foreach (string parte in lista.Split(','))
            {
                long numero;
                // Spaces and single quotes around each piece are removed before parsing, so " '34'
                // " is read as 34. Pieces that do not parse as a long, such as "abc" or an empty
                // piece from ",,", are dropped. A sign is accepted, so "-3" is kept.
                if (long.TryParse(parte.Trim().Trim('\'').Trim(), out numero))
                {
                    validos.Add(numero.ToString());
                }
            }
            // An input with no valid number gives "0", so the IN clause never becomes "IN ()",
            // which SQL Server would reject. For example, "5, '7',abc" gives "5,7".
            return validos.Count > 0 ? string.Join(",", validos) : "0";
        }

    }
}
