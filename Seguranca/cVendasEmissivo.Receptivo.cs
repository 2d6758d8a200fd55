/*
 * Builds and runs SQL Server queries over sales (vendames/VendaMes), their items and lead items,
 * and returns the rows for listing, header and payment screens. It also checks a sale for payments
 * and copies a sale. The two listing methods build a SELECT, a FROM with left joins and a chain of
 * " AND ..." filters as strings. User search text goes through escapaTextoSql before it is
 * concatenated. The finished text goes to the inherited executaQuerySqlList, with fecharconexao
 * passed straight through. The single-sale readers interpolate the numeric idVenda and return a
 * DataTable from executaQuerySql, while verificaPagamentosVenda and copiarVendainsert hand the
 * caller's SqlTransaction to every helper object they create.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;

namespace Seguranca
{
    public partial class cVendasEmissivo : cGeradorSql
    {
        /// <summary>
        /// Traz a lista com as vendas do emissivo
        /// </summary>
        /// <param name="verVendasTodosEmissores">Veririficacao pra ver se tem 
        /// acesso de visualizar vendas de outros emissores ou n - usar do disponibilidade null pra resolver.</param>
        /// <param name="txtPesquisa">Texto que o usuario usa pra pesquisar.</param>
        /// <param name="tpFiltro"> Escolhe os filtros (note: TPFILTRO) que tu QUER </param>
        /// <param name="dtEmissaoInicial"> Pega a DtEmissao pra aplicar filtro somente de alguns dias</param>
        /// <param name="dstabela"> Pra qual tabela que tu ta chamando a query </param>
        /// <param name="tpImportacao">Oque tu quer vizualizar :Se for Null é todos</param>
        /// <param name="FLRECEPTIVO">Tipo Ainda nao foi aplicado</param>
        /// <returns></returns>
        public List<Dictionary<string, string>> consultaVendasReceptivo(bool verVendasTodosEmissores, string txtPesquisa, string tpFiltro, string tpSituacao, string dtEmissaoInicial, int idusuarioSession, string dstabela, string tpImportacao, int FLRECEPTIVO, Boolean fecharconexao)
        {
            // Users without the see-all right get only rows where the item's issuer or the sale's
            // issuer maps to their own user id. With the right, the string is empty and no
            // restriction is added.
            string filtroEmissor = verVendasTodosEmissores ? "" : $" AND (u.idusuario = {idusuarioSession} or ures.idusuario = {idusuarioSession} )  ";
            // Dates come out as dd/mm/yyyy text (style 103), and a null shows as 01/01/0001. The
            // service date uses the check-in date and falls back to the check-out date. SUBSTRING
            // starting at 0 yields at most the first nine characters of supplier, service and
            // seller names. NDESCONTOS sums each passenger category's discount times its quantity,
            // and NTOTALBRUTO adds that to NTOTALITEM. For example, an adult discount of 10 for 2
            // adults with an item total of 180 gives 20 and 200. FLRECEPTIVO reads 'OLD' when null
            // or 0, otherwise 'NEW'.
            string dsComando = @"
                SELECT  vm.idVenda,
                        idItem,
                        ISNULL(vi.IDSEQITENS, 0) AS IDSEQITENS,
                        ISNULL(vi.ORIGEM, '') AS ORIGEM,
                        vm.nSituacao,
                        CONVERT(varchar, COALESCE(vm.dDataEmissao, '0001-01-01'), 103) AS dDataEmissao,
                        CONVERT(varchar, COALESCE(vi.ddatareserva, '0001-01-01'), 103) AS dDataReserva,
                        CONVERT(varchar, COALESCE(vi.DATAAPRESENTACAO, '0001-01-01'), 103) AS dDataApresentacao,
                        CONVERT(varchar, case when ddatain is null then COALESCE(vi.DDATAOUT, '0001-01-01') else COALESCE(vi.ddatain, '0001-01-01') END, 103) AS dDataServico, 	
                        uni.nmunidade,
                        cliente.dsRazao AS nmCliente,
                        pax.nmPax dsNomePax,
                        substring(forn.dsRazao,0,10) AS nmFornecedor,
                        substring(serv.dsNome,0,10) AS dsServico,
                        vi.DSLOCALIZADORHOTEL,
                        vi.NTARIFAMO,
                        vi.NCAMBIOFORNECEDOR,
                        vi.NTARIFA,
                        vi.NTAXADUMO,
                        vi.NSEGUROSMO + vi.NOUTRASTAXASMO + vi.NTAXAEMBARQUEMO AS OUTRASTAXAS,
                        vi.NCOMISSAOEMPRESAMO,
                        vi.NTOTALNETMO, 
                        substring(ven.DSRAZAO,0,10) AS nmVendedor,
                        vi.NTOTALITEM, vi.DSFILECLIENTE,vi.DSRESERVA,
                        pdv.dsdescricao STATUSLEADS,
                        nSituacaoProcessada ,
                        vi.nImportadorTurpag,
                         imp.nmusuario as UsuarioImpressao, vi.dtHoraImpressao, 
CAST(((VLADTDESCONTO*QTDADTDESCONTO)+
 (VLCHDDESCONTO*QTDCHDDESCONTO)+
 (VLCOLODESCONTO*QTDCOLODESCONTO)+
 (VLMIDESCONTO*QTDMIDESCONTO)) AS NUMERIC(15,2)) AS NDESCONTOS,
CAST(NTOTALITEM + ((VLADTDESCONTO*QTDADTDESCONTO)+
 (VLCHDDESCONTO*QTDCHDDESCONTO)+
 (VLCOLODESCONTO*QTDCOLODESCONTO)+
 (VLMIDESCONTO*QTDMIDESCONTO)) AS NUMERIC(15,2)) AS NTOTALBRUTO, imp.nmusuario as usuarioimpressao,
 vi.nImportadorVenda LocPortal, case when vm.FLRECEPTIVO IS NULL THEN 'OLD' when vm.FLRECEPTIVO = 0 then 'OLD' else  'NEW' end FLRECEPTIVO

   ";
            // dstabela picks the driving table. "VendaItens" starts from the sales and left-joins
            // their items. Any other value starts from VendaitensLeads and left-joins the sale, so
            // the same column list is read from the leads table under the alias vi.
            if (dstabela == "VendaItens") {
                dsComando = dsComando + @" FROM  vendames vm  
                        left outer join VendaItens vi on vm.idVenda= vi.idVenda LEFT OUTER JOIN ";               
            }
            else {
                dsComando = dsComando + @" FROM    VendaitensLeads vi
                        left outer join vendames vm on vm.idVenda= vi.idVenda LEFT OUTER JOIN ";
            }

            // The WHERE drops sales in situation 3 and keeps only nSistema = 1, so a null nSistema
            // counts as 0 and is excluded. Every later filter is appended as " AND ...", so this
            // WHERE must close the joins before anything else is added.
            dsComando = dsComando + $@" unidades AS uni ON vm.idEmpresa = uni.idunidade LEFT OUTER JOIN
                        pessoas AS cliente ON vm.idCliente = cliente.idPessoa LEFT OUTER JOIN 
                        pessoas AS forn ON vi.IDFORNECEDOR = forn.idPessoa LEFT OUTER JOIN
                        paxReceptivo pax ON vm.idVenda = pax.idVenda AND pax.flPrincipal = 'SIM' LEFT OUTER JOIN
                        Servicos AS serv ON vi.IDSERVICO = serv.IdServico
                        left outer join pessoas ven on ven.idpessoa = vi.idEmissorItem
                        LEFT OUTER JOIN LeadsPdv pdv on pdv.idLeadsPdv = vi.IDLEADSPDV
                        LEFT JOIN usuarios u on u.idpessoa = vi.idEmissorItem
                        LEFT JOIN usuarios ures on ures.idpessoa =vm.idemissor
                        LEFT JOIN usuarios imp on imp.idusuario = vi.idUsuarioImpressao
                WHERE   vm.nsituacao <> 3 AND  
                        ISNULL(vm.nSistema, 0) = 1  
                        {filtroEmissor}";


            // "doDia" limits the list to items reserved today by comparing date parts only. It
            // then skips both the start-date filter and the situation filter.
            if (tpSituacao == "doDia") {
                dsComando += @" AND CAST(VI.DDATARESERVA AS DATE) = CAST(GETDATE() AS DATE)";
            }
            else {
                // The start date is parsed with the current culture and rewritten as yyyy-MM-dd,
                // so under pt-BR "05/03/2024" becomes '2024-03-05'. An empty string adds no date
                // limit.
                if (dtEmissaoInicial.ToString() != "") {
                    dsComando = dsComando + " AND VI.DDATARESERVA >= '" + Convert.ToDateTime(dtEmissaoInicial).ToString("yyyy-MM-dd") + "'";
                }

                // The situation filter applies only to the sales-items table, so leads listings
                // ignore tpSituacao apart from "doDia".
                if (tpSituacao != "todas" && dstabela == "VendaItens") {
                    dsComando += " AND vm.nSituacao = ";
                    switch (tpSituacao) {
                        case "rascunho": dsComando += RASCUNHO;
                            break;
                        case "processada": dsComando += PROCESSADA;
                            break;
                        case "aguardando": dsComando += AGUARDANDO_APROVACAO;
                            break;
                        // An unrecognized situation produces "vm.nSituacao = vm.nSituacao", which
                        // keeps every row whose situation is not null and so adds no real limit.
                        default: dsComando += "vm.nSituacao";
                            break;
                    }
                }                
            }

            // Search text is trimmed, its quotes are doubled, and it is matched as a substring
            // with LIKE '%...%' on the column chosen by tpFiltro. An unknown tpFiltro adds
            // nothing. For "venda" the id is matched as text, so "12" also finds sales 112 or
            // 1203.
            if (txtPesquisa.Trim() != "") {
                string pesquisa = escapaTextoSql(txtPesquisa.Trim());
                switch (tpFiltro) {
                    case "nomePax":
                        dsComando = dsComando + " AND (UPPER(vm.dsNomePax) LIKE '%" + pesquisa + "%')";
                        break;
                    case "fileCliente":
                        dsComando = dsComando + " AND (vi.dsFileCliente LIKE '%" + pesquisa + "%')";
                        break;
                    case "localizador":
                        dsComando = dsComando + " AND (UPPER(vi.DSLOCALIZADORHOTEL) LIKE '%" + pesquisa + "%')";
                        break;                   
                    case "fornecedor":
                        dsComando = dsComando + " AND (UPPER(forn.dsRazao) LIKE '%" + pesquisa + "%')";
                        break;
                    case "cliente":
                        dsComando = dsComando + " AND (UPPER(cliente.dsRazao) LIKE '%" + pesquisa + "%') ";
                        break;
                    case "venda":
                        dsComando = dsComando + " AND (vi.idvenda LIKE '%" + pesquisa + "%') ";
                        break;
                    case "locportal":
                        dsComando = dsComando + " AND (vi.nimportadorvenda LIKE '%" + pesquisa + "%') ";
                        break;
                }
            }
            //pra ver se é turpag ou afiliados
            if (tpImportacao == "cbAfiliados") {
                // "cbAfiliados" keeps items whose portal import code starts with AF, and
                // "cbTurpag" keeps items whose Turpag import code starts with TURPAG. Any other
                // value, including null, applies neither filter.
                dsComando += @" AND (vi.nimportadorvenda LIKE 'AF%')";
            }
            else if (tpImportacao == "cbTurpag") {
                dsComando += @" AND (vi.nImportadorTurpag LIKE 'TURPAG%')";
            }

            return executaQuerySqlList(dsComando, fecharconexao);
            


        }

        /// <summary>
        /// This lighter listing returns one row per sale, because items are joined only through
        /// sequence 1 and that first item supplies the item columns. Filters collect in
        /// descomando_consulta and the FROM in descomando_selectfrom, and both are appended to the
        /// SELECT at the end. This order matters because some search types replace the whole FROM.
        /// </summary>
        public List<Dictionary<string, string>> consultaVendasReceptivoLite(bool verVendasTodosEmissores, int flclassificacao, string txtPesquisa, string tpFiltro, string tpSituacao, string dtEmissaoInicial, int idusuarioSession, string dstabela, string tpImportacao, int FLRECEPTIVO, Boolean fecharconexao)
        {
            string descomando_consulta = "";

            //filtro situacao
            if (tpSituacao == "doDia") {
                // Unlike the full listing, this branch adds no exclusion of situation 3, so
                // today's canceled sales appear too.
                descomando_consulta += @" AND CAST(VI.DDATARESERVA AS DATE) = CAST(GETDATE() AS DATE)";
            }
            else {
                // The date is parsed and reformatted as in the full listing, and an empty string
                // adds no date limit.
                if (dtEmissaoInicial != "")
                    descomando_consulta = descomando_consulta + " AND VI.DDATARESERVA >= '" + Convert.ToDateTime(dtEmissaoInicial).ToString("yyyy-MM-dd") + "'";

                // Any situation other than "rascunho" or "processada", including "aguardando" and
                // unknown values, falls through to AGUARDANDO_APROVACAO. "todas" adds neither a
                // situation filter nor the cancel exclusion, so canceled sales are listed too.
                if (tpSituacao != "todas" && tpSituacao != "cancelada" && dstabela == "VendaItens")
                    descomando_consulta += " AND vm.nsituacao <> 3 AND vm.nSituacao = " + (tpSituacao== "rascunho" ? RASCUNHO : (tpSituacao == "processada" ? PROCESSADA : AGUARDANDO_APROVACAO));
                // "cancelada" shows only sales in situation 3, which the specific situation
                // filters above exclude.
                if (tpSituacao == "cancelada") {
                    descomando_consulta += "AND vm.nSituacao = 3";
                }
            }

            //Filtro txtpesquisa
            string descomando_selectfrom = @"
            FROM  	vendames                vm  
            LEFT JOIN VendaItens 	vi 		ON vm.idVenda		= vi.idVenda and vi.idseqitens = 1
	        LEFT JOIN unidades 		uni 	ON vm.idEmpresa 	= uni.idunidade 
	        LEFT JOIN pessoas  		cliente ON vm.idCliente 	= cliente.idPessoa 
	        LEFT JOIN pessoas  		forn 	ON vi.IDFORNECEDOR  = forn.idPessoa 
	        LEFT JOIN paxReceptivo 	pax 	ON vm.idVenda 		= pax.idVenda AND pax.flPrincipal = 'SIM' 
	        LEFT JOIN Servicos 		serv 	ON vi.IDSERVICO 	= serv.IdServico
            LEFT JOIN pessoas 		ven 	ON ven.idpessoa 	= vm.idEmissor
            LEFT JOIN usuarios      ures    ON ures.idpessoa    = vm.idemissor
		    LEFT JOIN TipoTurismo cnt ON cnt.idTipoTurismo = vm.idTipoTurismo
		    LEFT JOIN pessoas hot ON hot.idPessoa = vm.idHotel
            WHERE   ISNULL(vm.nSistema, 0) = 1 
                ";
            // The search needs both non-blank text and a non-null tpFiltro. Without either, no
            // search condition is added.
            if (txtPesquisa.Trim()!="" && tpFiltro !=null) {
                string pesquisa = escapaTextoSql(txtPesquisa.Trim());
                switch (tpFiltro) {
                    case "nomePax":
                        // The Latin1_General_CI_AI collation makes the match ignore case and
                        // accents, so "JOSE" finds "José".
                        descomando_consulta = descomando_consulta + " AND (UPPER(vm.dsNomePax) LIKE '%" + pesquisa + "%' collate Latin1_General_CI_AI)";
                        break;
                    case "fileCliente":
                        descomando_consulta = descomando_consulta + " AND (vi.dsFileCliente LIKE '%" + pesquisa + "%')";
                        break;
                    case "localizador":
                        descomando_consulta = descomando_consulta + " AND (UPPER(vi.DSLOCALIZADORHOTEL) LIKE '%" + pesquisa + "%')";
                        break;
                    case "fornecedor":
                        // Supplier search swaps in a FROM whose item join drops the sequence-1
                        // condition, so any item's supplier can match. A sale can then return one
                        // row for each matching item.
                        descomando_selectfrom = @"
            FROM  	vendames                vm  
            LEFT JOIN VendaItens 	vi 		ON vm.idVenda		= vi.idVenda
	        LEFT JOIN unidades 		uni 	ON vm.idEmpresa 	= uni.idunidade 
	        LEFT JOIN pessoas  		cliente ON vm.idCliente 	= cliente.idPessoa 
	        LEFT JOIN pessoas  		forn 	ON vi.IDFORNECEDOR  = forn.idPessoa 
	        LEFT JOIN paxReceptivo 	pax 	ON vm.idVenda 		= pax.idVenda AND pax.flPrincipal = 'SIM' 
	        LEFT JOIN Servicos 		serv 	ON vi.IDSERVICO 	= serv.IdServico
            LEFT JOIN pessoas 		ven 	ON ven.idpessoa 	= vm.idEmissor
            LEFT JOIN usuarios      ures    ON ures.idpessoa    = vm.idemissor
		    LEFT JOIN TipoTurismo cnt ON cnt.idTipoTurismo = vm.idTipoTurismo
		    LEFT JOIN pessoas hot ON hot.idPessoa = vm.idHotel
            WHERE   ISNULL(vm.nSistema, 0) = 1 ";
                        descomando_consulta = descomando_consulta + " AND (UPPER(forn.dsRazao) LIKE '%" + pesquisa + "%' collate Latin1_General_CI_AI)";
                        break;
                    case "cliente":
                        descomando_consulta = descomando_consulta + " AND (UPPER(cliente.dsRazao) LIKE '%" + pesquisa + "%' collate Latin1_General_CI_AI) ";
                        break;
                    case "venda":
                        // The sale id is matched with LIKE but without wildcards, so only that
                        // exact id matches unless the user types % or _. The full listing behaves
                        // differently here and matches substrings.
                        descomando_consulta = descomando_consulta + " AND (vm.idvenda LIKE '" + pesquisa + "') ";
                        break;
                    case "locportal":
                        descomando_consulta = descomando_consulta + " AND (vi.nimportadorvenda LIKE '%" + pesquisa + "%') ";
                        break;
                    case "voucher":
                        // Voucher search uses the same all-items FROM as the supplier search, so
                        // the idItem of any item of the sale can match, not only the first item's.
                        descomando_selectfrom = @"
            FROM  	vendames                vm  
            LEFT JOIN VendaItens 	vi 		ON vm.idVenda		= vi.idVenda
	        LEFT JOIN unidades 		uni 	ON vm.idEmpresa 	= uni.idunidade 
	        LEFT JOIN pessoas  		cliente ON vm.idCliente 	= cliente.idPessoa 
	        LEFT JOIN pessoas  		forn 	ON vi.IDFORNECEDOR  = forn.idPessoa 
	        LEFT JOIN paxReceptivo 	pax 	ON vm.idVenda 		= pax.idVenda AND pax.flPrincipal = 'SIM' 
	        LEFT JOIN Servicos 		serv 	ON vi.IDSERVICO 	= serv.IdServico
            LEFT JOIN pessoas 		ven 	ON ven.idpessoa 	= vm.idEmissor
            LEFT JOIN usuarios      ures    ON ures.idpessoa    = vm.idemissor
		    LEFT JOIN TipoTurismo cnt ON cnt.idTipoTurismo = vm.idTipoTurismo
		    LEFT JOIN pessoas hot ON hot.idPessoa = vm.idHotel
            WHERE   ISNULL(vm.nSistema, 0) = 1 ";
                        descomando_consulta = descomando_consulta + " AND (vi.idItem LIKE '" + pesquisa + "') ";
                        break;
                }
            }

            // Dates are prefixed by a hidden span holding the yyyymmdd form (style 112) and then
            // shown as dd/mm/yyyy, so sorting the cell text orders rows by date. dataIN and
            // dataOUT are the earliest and latest presentation dates across all items of the sale,
            // whatever the vi join. VlFaltaSobra is nPagoCreditoLoja with null shown as 0.
            // nomeHotel is the hotel's fantasy name, or its corporate name when that is null or
            // blank.
            string sqlSelect =  @"
               SELECT  vm.idVenda,
	        idItem,
	        ISNULL(vi.IDSEQITENS, 0) AS IDSEQITENS,
	        ISNULL(vi.ORIGEM, '') AS ORIGEM,
	        vm.nSituacao,  
	        concat('<span class=''hideData''>',convert(varchar(8), vm.dDataEmissao, 112), '</span>', convert(varchar(10), vm.dDataEmissao, 103)) dDataEmissao,
            convert(varchar(10),(select top(1) DATAAPRESENTACAO from VendaItens where idvenda = vm.idvenda order by DATAAPRESENTACAO desc),103) dataOUT,
	        convert(varchar(10),(select top(1) DATAAPRESENTACAO from VendaItens where idvenda = vm.idvenda order by DATAAPRESENTACAO asc),103) dataIN,
	        concat('<span class=''hideData''>',convert(varchar(8), case when ddatain is null then COALESCE(vi.DDATAOUT, '0001-01-01') else COALESCE(vi.ddatain, '0001-01-01') END, 112), '</span>', 
							   convert(varchar(10), case when ddatain is null then COALESCE(vi.DDATAOUT, '0001-01-01') else COALESCE(vi.ddatain, '0001-01-01') END, 103)) dDataServico,
	        uni.nmunidade,
	        cliente.dsRazao AS nmCliente,
	        pax.nmPax dsNomePax,
	        substring(forn.dsRazao,0,10) AS nmFornecedor,
	        substring(serv.dsNome,0,10) AS dsServico,
			pax.dsTelefone,
			vm.dsemail,
	        vi.DSLOCALIZADORHOTEL,
	        vi.NTARIFAMO,
	        vi.NCAMBIOFORNECEDOR,
	        vi.NTARIFA,
	        vi.NTAXADUMO,
	        vi.NSEGUROSMO + vi.NOUTRASTAXASMO + vi.NTAXAEMBARQUEMO AS OUTRASTAXAS,
	        vi.NCOMISSAOEMPRESAMO,
	        vi.NTOTALNETMO, 
	        substring(ven.DSRAZAO,0,10) AS nmVendedor,
	      	        vm.nTotaldaVenda,  
            isnull(vm.npagocreditoloja,0) as VlFaltaSobra,
	        vi.DSFILECLIENTE,
	        vi.DSRESERVA,
	        nSituacaoProcessada ,
	        vi.nImportadorVenda LocPortal, 
	        CASE 
			    WHEN 	vm.FLRECEPTIVO IS NULL	THEN 'OLD' 
			    WHEN	vm.FLRECEPTIVO = 0  	THEN 'OLD' ELSE 'NEW' 
	        END FLRECEPTIVO, 
            cnt.dsNome ContatoVendas, 
            vm.referenciaContato,
            vm.nPagoCreditoLoja, 
			CASE 
				WHEN hot.nmfantasia is null or hot.nmfantasia = '' 
				then hot.dsRazao
				else hot.nmfantasia
			END nomeHotel
                        " + descomando_selectfrom + @"
                        " + descomando_consulta + @"
            ";



            // The FROM and filters are joined after the column list here, so every filter fragment
            // built above must start with AND.
            return executaQuerySqlList(sqlSelect, fecharconexao);
        }

        /// <summary>
        /// Doubles each single quote so the text can sit inside a SQL string literal, turning
        /// O'Brien into O''Brien. Null is returned unchanged.
        /// </summary>
        private static string escapaTextoSql(string valor)
        {
            return valor == null ? valor : valor.Replace("'", "''");
        }

        /// <summary>
        /// Traz os dados referente ao orçamerto | Cabeçalho
        /// </summary>
        /// <param name="idVenda">Coloca o ID da venda</param>
        /// <returns></returns>
        public DataTable getDadosVendaReceptivo(int idVenda, int FLRECEPTIVO)
        {
            // This header query reads a single sale. The client join is INNER, so a sale whose
            // idCliente matches no person returns an empty table, while passenger, hotel,
            // transports and package are optional. quantidadeEscalas counts the sale's items that
            // have an IDESCALA. dsCelular is '+', DDI, DDD and number joined with spaces, and
            // CONCAT treats null parts as empty strings. Only sales with nSistema = 1 are
            // returned.
            string sql_dadosgeraisvenda = $@"
                SELECT    
                        venda.idVenda,
                        venda.dsIncluiu,
                        venda.dsAlterou,
                        venda.dsLiberouCredito,
                        venda.dDataEmissao,
                        venda.dDataContabil,
                        venda.nFileCliente,
                        venda.idEmpresa,
                        venda.idEmissor,
                        venda.idTipoReserva,
                        venda.idTipoTurismo,
                        venda.idCliente,
                        cliente.dsRazao AS nmCliente,
                        venda.idIdioma,
                        venda.idHotel,
                        hotel.nmfantasia AS nmHotel,
                        venda.dDataChegada,
                        venda.dsHoraChegada,
                        venda.idLocalChegada,
                        venda.idTransporteChegada,
                        venda.aeroportoChegadaVenda,
                        venda.aeroportoSaidaVenda,
                        transpChegada.dsNome dsTransporteChegada,                        
                        venda.dsTransporteChegada dsTransporteChegadaVenda,
                        venda.dDataSaida,
                        venda.dsHoraSaida,
                        venda.idLocalSaida,
                        venda.idTransporteSaida,
                        transpSaida.dsNome dsTransporteSaida,
                        venda.dsTransporteSaida dsTransporteSaidaVenda,
                        venda.nAdt,
                        venda.nChd,
                        venda.nColo,
                        venda.nMidade,               
                        venda.RED,
                        venda.FREE,
                        venda.dsNomePax,
                        venda.dsObservacoes1,
						venda.dsObservacoes2,
						venda.dsObservacoes3,
                        venda.nSituacao,
                        nmpax,                        
                        pr.dsTelefone,
                        CONCAT('+',cliente.DDI,' ', cliente.DDD, ' ',cliente.dsCelular) as dsCelular,
						pr.dsTelefone,
                        venda.flprospectar,
                        venda.idLeadsPdvGeral,
                        venda.dsemail,
                        (SELECT	COUNT(idescala) FROM VendaItens WHERE idvenda = {idVenda} AND  NOT IDESCALA IS NULL) quantidadeEscalas,					
                        Pacotes.idPacote,
                        Pacotes.DsNome dsgrupo,
                        venda.FLRECEPTIVO,
                        venda.referenciaContato,
                        venda.idDealBitrix,
                        venda.idContatoBitrix,
                        venda.DDI
                FROM    VendaMes AS venda
                        LEFT JOIN paxReceptivo pr on pr.idVenda = venda.idvenda and flPrincipal = 'SIM'
                        INNER JOIN pessoas AS cliente ON venda.idCliente = cliente.idPessoa 
                        LEFT  JOIN pessoas AS hotel ON venda.idHotel = hotel.idPessoa
                        LEFT  JOIN transporte AS transpChegada ON venda.idTransporteChegada = transpChegada.idTransporte
                        LEFT  JOIN transporte AS transpSaida ON venda.idTransporteSaida = transpSaida.idTransporte
						LEFT JOIN Pacotes on venda.IdPacote = Pacotes.IdPacote
                        
                WHERE   venda.idVenda   = {idVenda} and                        
                        venda.nSistema  = 1";



            // Zero rows in the returned table means no sale matched the id and system.
            return executaQuerySql(sql_dadosgeraisvenda);

        }

        public DataTable getDadosPagamentoVendaReceptivo(int idVenda)
        {
            // An nparcelasCredLoja of 0 is reported as 1 installment, and other values, including
            // null, pass through unchanged.
            string sql_dadosgeraisvenda = @"
                SELECT  idVenda,
                        dsUsuarioConferioFP,
                        dDataConferenciaFP,
                        dPrimeiroProcessamento,
                        nNotaFiscal,
                        nPerImposto,
                        nValorImposto,
                        dVencimentoRepasse,
                        nPagoCreditoLoja,
                        TOTALEXTRA,
                        CASE nparcelasCredLoja
                            WHEN 0 THEN 1		ELSE nparcelasCredLoja
                        END nparcelasCredLoja,
                        dVencimentoUnico,
                        idbanco,
                        nCambio,
                        idMoeda,
                        nPerAntecVenda,
                        dsObsCredito,
                        TOTALEXTRA,
                        vencimentoExtra
                FROM    VendaMes AS venda
                WHERE   venda.idVenda = " + idVenda;

            return executaQuerySql(sql_dadosgeraisvenda);

        }
        
         ///<summary>
         /// Verificar se existe pagamentos da venda      
         ///</summary> 
        public string verificaPagamentosVenda(int idVenda, int idSeqItens, int idPromotor, SqlTransaction transacao)
        {
            // The method builds a comma-separated list of the kinds of payment found, always in
            // the order Cliente, Fornecedor, Operadora, Promotor. Each kind is included only when
            // its count is above zero.
            string retorno = "";

            // Each helper is built with the caller's transaction, and opContas is reused for the
            // client, card and promoter checks.
            cContas opContas = new cContas(transacao);
            if (opContas.getPagamentosCliente(idVenda, 0, 1) > 0)
                retorno += "Cliente";

            cPagamentosPax cpax = new cPagamentosPax(transacao);
            if (cpax.getPagamentosAoFornecedor(idVenda, 0) > 0) {
                if (retorno != "")
                    retorno += ", ";

                retorno += "Fornecedor";

            }
            if (opContas.getPagamentosCartaoDaVenda(idVenda, 0, false) > 0) {
                if (retorno != "")
                    retorno += ", ";

                retorno += "Operadora";

            }
            if (opContas.getPagamentosPromotor(idVenda,idSeqItens, idPromotor) > 0) {
                if (retorno != "")
                    retorno += ", ";

                retorno += "Promotor";

            }
            // With client and card payments the result is "#A venda possui pagamentos de Cliente,
            // Operadora". With none it stays an empty string.
            if (retorno != "")
                retorno = "#A venda possui pagamentos de " + retorno;

            return retorno;
        }

        /// <summary>
        /// Copies a sale through the Copiar_Venda stored procedure. It returns the id of the log
        /// record created for the copy, not the id of a new sale.
        /// </summary>
        public int copiarVendainsert(int idVenda, int idUsuarioLogado, SqlTransaction trasacao, int idForn, int idEmis, int idClie,int idPax)
        {
            cUsuario opUsuario = new cUsuario(trasacao);

            //Insert na mesma tabela de Log que é usada quando troca de comissão, assim pode ser usado o Log de forma ordenada, mesmo listand somente uma tabela
            cSequenciaControle opLog = new cSequenciaControle(opUsuario.trasacao);
            // The log row must be inserted before the procedure runs, because its key becomes
            // idLog and is passed to the procedure.
            opLog.addCampo("dsprocedimento", "VENDA COPIADA DE ", true);
            opLog.InsertObj(idUsuarioLogado, true);
            int idLog = Convert.ToInt32(opLog.chave.ToString());
            // DataHoje is the current date and time in the current culture's format, followed by
            // the "mnusuario" value of the user loaded by idusuario.
            string DataHoje = System.Convert.ToString(DateTime.Now);
            opUsuario.addWhere("idusuario", idUsuarioLogado);
            opUsuario.Carregar();
            DataHoje += " " + opUsuario.getValor("mnusuario").ToString();

            // Only the user id and the date text are quoted, and only the date text is escaped.
            // The remaining ids are formatted in place as numbers.
            string _query = "exec Copiar_Venda {0}, '{1}', '{2}', {3}, {4}, {5}, {6}, {7}";
            _query = string.Format(_query, idVenda, idUsuarioLogado, escapaTextoSql(DataHoje), idLog,idForn,idEmis,idClie,idPax);
            // The procedure runs through opLog, which was built on the same transaction as
            // opUsuario, so the log insert and the copy share it.
            opLog.executaQuerySql(_query);
           

            return idLog;
        }
    }
}
