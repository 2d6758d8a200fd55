/*
 * Builds and runs SQL over sale items (VendaItens), accounts (contas), services and people for
 * schedule (escala), distribution and sale screens. Results come back through the executors
 * inherited from cGeradorSql: executaQuerySqlListDynamic, executaQuerySqlList, executaQuerySql and
 * executaEscalar. Integer arguments are interpolated straight into the SQL text. String arguments
 * pass through SomenteNumerosEVirgulas, or have their quotes doubled, before they are spliced in.
 * AtualizarValorDoItem is the only writer: it loads one item inside the distribution's
 * transaction, sets cost columns by operation code, updates, calls CalcularTotaisItem, reloads the
 * item and returns what is left of its total.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;

namespace Seguranca
{
    public partial class cVendaItensReceptivo : cGeradorSql
    {
        /// <summary>
        /// Builds one UNION branch per operation code: FATPAGARITEM, FATPAGARESTACIONAMENTO,
        /// FATPAGARGUIA, FATPAGARPARADA and FATPAGARRESGATE. Each branch writes the account's
        /// vlfatura into its own value column and the literal '0,00' into the other four, so a row
        /// shows only the amount of its own operation. REPLACE turns the numbers into text with a
        /// decimal comma, so 150.00 becomes '150,00'. UNION also removes rows that are identical in
        /// every column.
        /// </summary>
        public List<Dictionary<String, Object>> CarregarTabelaItensDistribuidos(int escala, bool fechaConexao = true)
        {
            string sql = $@"
                SELECT  cs.idvenda Venda, 
					        vi.iditem Voucher, 				  
					        se.dsNome Servico, 
					        pe.dsrazao Fornecedor,				        
					        REPLACE(cs.vlfatura, '.', ',')   ValorTransporte,
					        '0,00' ValorEstacionamento,				
					        '0,00' ValorGuia,
                            '0,00' ValorParada,
					        '0,00' ValorResgate,
                            cs.nrfatura Fatura,
					        cs.dsoperacao,
							REPLACE(vi.NTOTALITEM , '.', ',') valorItem

                FROM	contas cs
				        JOIN    Servicos 	se 	ON	se.IdServico    = cs.idservico
				        JOIN    vendaitens  vi	ON 	vi.idvenda 	    = cs.idvenda        AND vi.idseqitens   = cs.idseqitens
				        JOIN    pessoas		pe	ON	pe.idpessoa	    = cs.idcreddev	
                WHERE	cs.IDESCALA		    = {escala}	AND
						cs.dsoperacao       = 'FATPAGARITEM'
								
                UNION

                SELECT	cs.idvenda Venda, 
					        vi.iditem Voucher, 				  
					        se.dsNome Servico, 
					        pe.dsrazao Fornecedor,
					        '0,00'  ValorTransporte,
					        REPLACE(cs.vlfatura, '.', ',')  ValorEstacionamento,
					        '0,00'	ValorGuia,
                            '0,00' ValorParada,
					        '0,00' ValorResgate,
					        cs.nrfatura Fatura,
					        cs.dsoperacao,
							REPLACE(vi.NTOTALITEM , '.', ',') valorItem

                FROM	contas cs
				        JOIN	Servicos 	se 	ON	se.IdServico 	= cs.idservico
				        JOIN    vendaitens  vi	ON 	vi.idvenda 		= cs.idvenda        AND vi.idseqitens   = cs.idseqitens
				        JOIN	pessoas		pe	ON	pe.idpessoa		= cs.idcreddev	
                WHERE	cs.IDESCALA		= {escala}	AND
						cs.dsoperacao   = 'FATPAGARESTACIONAMENTO'
								
                UNION

                SELECT	cs.idvenda Venda, 
					        vi.iditem Voucher, 				  
					        se.dsNome Servico, 
					        pe.dsrazao Fornecedor,
					        '0,00'  ValorTransporte,
					        '0,00' ValorEstacionamento,		
					        REPLACE(cs.vlfatura, '.', ',') ValorGuia,
                            '0,00' ValorParada,
					        '0,00' ValorResgate,
					        cs.nrfatura Fatura,
					        cs.dsoperacao,
							REPLACE(vi.NTOTALITEM , '.', ',') valorItem

                FROM	contas cs
				        JOIN	Servicos 	se 	ON	se.IdServico 	= cs.idservico
				        JOIN    vendaitens  vi	ON 	vi.idvenda 		= cs.idvenda    AND vi.idseqitens   = cs.idseqitens
				        JOIN	pessoas		pe	ON	pe.idpessoa		= cs.idcreddev	
                WHERE   cs.IDESCALA		= {escala}	AND
						cs.dsoperacao   = 'FATPAGARGUIA'

                UNION

                SELECT	cs.idvenda Venda, 
                        vi.iditem Voucher, 				  
                        se.dsNome Servico, 
                        pe.dsrazao Fornecedor,
                        '0,00' ValorTransporte,
                        '0,00' ValorEstacionamento,
                        '0,00' ValorGuia,        
                        REPLACE(cs.vlfatura, '.', ',') ValorParada,
                        '0,00' ValorResgate,
                        cs.nrfatura Fatura,
                        cs.dsoperacao,
						REPLACE(vi.NTOTALITEM , '.', ',') valorItem

                FROM	contas cs
                        JOIN	Servicos 	se 	ON	se.IdServico 	= cs.idservico
                        JOIN    vendaitens  vi	ON 	vi.idvenda 		= cs.idvenda    AND vi.idseqitens   = cs.idseqitens
                        JOIN	pessoas		pe	ON	pe.idpessoa		= cs.idcreddev	
                WHERE   cs.IDESCALA		= {escala}	AND
                        cs.dsoperacao   = 'FATPAGARPARADA'

                UNION

                SELECT	cs.idvenda Venda, 
                        vi.iditem Voucher, 				  
                        se.dsNome Servico, 
                        pe.dsrazao Fornecedor,
                        '0,00' ValorTransporte,
                        '0,00' ValorEstacionamento,
                        '0,00' ValorGuia,        
                        '0,00' ValorParada,
                        REPLACE(cs.vlfatura, '.', ',') ValorResgate,
                        cs.nrfatura Fatura,
                        cs.dsoperacao,
						REPLACE(vi.NTOTALITEM , '.', ',') valorItem

                FROM	contas cs
                        JOIN	Servicos 	se 	ON	se.IdServico 	= cs.idservico
                        JOIN    vendaitens  vi	ON 	vi.idvenda 		= cs.idvenda    AND vi.idseqitens   = cs.idseqitens
                        JOIN	pessoas		pe	ON	pe.idpessoa		= cs.idcreddev	
                WHERE   cs.IDESCALA		= {escala}	AND
                        cs.dsoperacao   = 'FATPAGARRESGATE'
				                
                ORDER BY ValorTransporte desc, ValorEstacionamento desc, ValorGuia desc, cs.dsoperacao desc, cs.idvenda asc, vi.iditem asc;
            ";

            // Each row becomes one dictionary keyed by the column aliases above.
            return executaQuerySqlListDynamic(sql, fechaConexao);
        }

        /// <summary>
        /// Lists every item of the schedule with its service colour, supplier name and guide name.
        /// The guide join is LEFT, so items without a guide still appear with a null Guia. The
        /// supplier join is inner, so an item whose IDFORNECEDOR has no pessoas row is left out.
        /// The itens column repeats the Itens text of the given distribuicao row on every row, and
        /// is '' when no row has that id.
        /// </summary>
        public List<Dictionary<String, Object>> CarregarItensDaEscala(int escala, int distribuicao, bool fechaConexao = true)
        {
            string sql = $@"
                SELECT	vi.iditem Item,
				        vi.idvenda Venda,
				        se.dsnome Servico,
                        vi.idMotorista IdFornecedor,
				        fn.dsRazao Fornecedor,
                        vi.idguia IdGuia,
				        gu.dsRazao Guia,
                        se.corservico Cor,
                        COALESCE((SELECT Itens FROM	distribuicao WHERE	id = {distribuicao}), '') itens
                FROM	VendaItens	vi
				        JOIN	servicos        se ON	se.idservico    = vi.IDSERVICO
				        LEFT    JOIN    pessoas gu ON	gu.idPessoa	    = vi.IDGUIA
				        JOIN	pessoas         fn ON	fn.idPessoa	    = vi.IDFORNECEDOR
                WHERE	vi.idescala = {escala} 
            ";

            return executaQuerySqlListDynamic(sql, fechaConexao);
        }

        /// <summary>
        /// Loads the listed items with their currency conversion factors and cost centre. TotalPax
        /// is the sum of npax over all listed items and is repeated on every row.
        /// </summary>
        public List<Dictionary<String, Object>> ListaItensSelecionados(string itens, bool fechaConexao = true)
        {
            // Keeps only digits and commas, so "12, 15" reaches both IN lists as "12,15".
            itens = SomenteNumerosEVirgulas(itens);

            string sql = @"
                    SELECT  vi.idvenda Venda,
					            vi.iditem Item,
					            vi.IDSEQITENS Sequencia,
					            vi.npax QtdPax,
					            vi.DDATARESERVA DataReserva,
					            vi.DATAAPRESENTACAO DataApresentacao,
					            vi.idescala Escala,
					            vi.NCAMBIOFORNECEDOR Cambio,
					            vi.idmoedanet Moeda,
					            vi.idguia Guia,
					            vi.idMotorista Motorista,
					            vi.IDSERVICO Servico,
					            vi.IDUNIDADE Unidade,
					            vi.DSLOCALIZADORHOTEL Localizador,
					            vm.idCentroCusto CentroCusto,
					            mo.dsFatorConversao FatorConversao,
					            mo.dsfatorconversaoinverso FatorConversaoInverso,
					            (SELECT SUM(npax) FROM vendaitens WHERE	iditem IN (" + itens + @")) TotalPax
                    FROM	vendaitens	vi 	
					            JOIN  vendames    vm ON vm.idvenda    = vi.idvenda  
					            JOIN	Moedas      mo ON mo.idmoeda	= vi.idmoeda
                    WHERE	vi.iditem in (" + itens + @")
            ";

            return executaQuerySqlListDynamic(sql, fechaConexao);
        }

        /// <summary>
        /// For the four surcharge operations the same sum goes into the base column and its MO
        /// column. For example, TotaPorServico 100 plus valorPorItem 25 stores 125 in both VLGUIA
        /// and VLGUIAMO. Any operation string not handled by the switch changes no field. Totals
        /// are recalculated in every case.
        /// </summary>
        public decimal AtualizarValorDoItem(cDistribuicao distribuicao, string operacao, int item, decimal TotaPorServico, decimal valorPorPax, decimal valorPorItem, int usuario, int fornecedor)
        {
            decimal valorMDAtualizacao = 0;
            bool update = false;

            // A separate instance is bound to the distribution's transaction, so the load, update,
            // recalculation and reload all run in that one transaction.
            cVendaItensReceptivo objVendaItemReceptivo = new cVendaItensReceptivo(distribuicao.trasacao);
            objVendaItemReceptivo.addWhere("iditem", item);
            objVendaItemReceptivo.CarregarObj();

            switch (operacao)
            {
                case "FATPAGARGUIA":
                    objVendaItemReceptivo.addCampo("VLGUIA", TotaPorServico + valorPorItem);
                    objVendaItemReceptivo.addCampo("VLGUIAMO", TotaPorServico + valorPorItem);

                    update = true;
                    break;
                case "FATPAGARPARADA":
                    objVendaItemReceptivo.addCampo("VLPARADA", TotaPorServico + valorPorItem);
                    objVendaItemReceptivo.addCampo("VLPARADAMO", TotaPorServico + valorPorItem);

                    update = true;
                    break;
                case "FATPAGARRESGATE":
                    objVendaItemReceptivo.addCampo("VLRESGATE", TotaPorServico + valorPorItem);
                    objVendaItemReceptivo.addCampo("VLRESGATEMO", TotaPorServico + valorPorItem);

                    update = true;
                    break;
                case "FATPAGARESTACIONAMENTO":
                    objVendaItemReceptivo.addCampo("VLESTACIONAMENTO", TotaPorServico + valorPorItem);
                    objVendaItemReceptivo.addCampo("VLESTACIONAMENTOMO", TotaPorServico + valorPorItem);

                    update = true;
                    break;
                case "FATPAGARITEM":
                    // Item costs are written only when the distribution comes from a schedule, or
                    // when the item's current supplier already equals fornecedor. Otherwise
                    // nothing is updated for this operation.
                    if (distribuicao.Origem == "ESCALA" || objVendaItemReceptivo.IDFORNECEDOR == fornecedor)
                    {
                        cMoeda objMoeda = new cMoeda(distribuicao.trasacao);
                        objMoeda.addWhere("idmoeda", objVendaItemReceptivo.IDMOEDANET);
                        objMoeda.CarregarObj();

                        // Only schedule-origin distributions reassign the item: the supplier and
                        // the driver are both set to fornecedor.
                        if (distribuicao.Origem == "ESCALA")
                        {
                            objVendaItemReceptivo.addCampo("idfornecedor", fornecedor);
                            objVendaItemReceptivo.addCampo("idmotorista", fornecedor);
                        }

                        // When the net currency id is 1, the per-pax value is stored as it is. Any
                        // other currency is turned into the net currency by its inverse conversion at
                        // the supplier exchange rate.
                        valorMDAtualizacao = objVendaItemReceptivo.IDMOEDANET == 1 ? valorPorPax : objMoeda.calcularCambioInverso(valorPorPax, objVendaItemReceptivo.NCAMBIOFORNECEDOR, 3);

                        // The same per-pax value goes into the net tariff for all six passenger
                        // types.
                        objVendaItemReceptivo.addCampo("NTARIFANETADT", valorPorPax);
                        objVendaItemReceptivo.addCampo("NTARIFANETCHD", valorPorPax);
                        objVendaItemReceptivo.addCampo("NTARIFANETCOLO", valorPorPax);
                        objVendaItemReceptivo.addCampo("NTARIFANETMIDADE", valorPorPax);
                        objVendaItemReceptivo.addCampo("NTARIFANETRED", valorPorPax);
                        objVendaItemReceptivo.addCampo("NTARIFANETFREE", valorPorPax);

                        // The MO columns receive the value after the currency branch above.
                        objVendaItemReceptivo.addCampo("NTARIFANETADTMO", valorMDAtualizacao);
                        objVendaItemReceptivo.addCampo("NTARIFANETCHDMO", valorMDAtualizacao);
                        objVendaItemReceptivo.addCampo("NTARIFANETCOLOMO", valorMDAtualizacao);
                        objVendaItemReceptivo.addCampo("NTARIFANETMIDADEMO", valorMDAtualizacao);
                        objVendaItemReceptivo.addCampo("NTARIFANETREDMO", valorMDAtualizacao);
                        objVendaItemReceptivo.addCampo("NTARIFANETFREEMO", valorMDAtualizacao);


                        update = true;
                    }
                    break;
            }

            // Update runs only when a switch case added fields, so an unmatched or skipped
            // operation writes nothing here.
            if (update)
            {
                objVendaItemReceptivo.Update(usuario);
            }

            // This runs even when no update happened, so the totals are rebuilt from whatever the
            // item currently stores.
            CalcularTotaisItem(distribuicao.trasacao, item, usuario, 0, 0, false);

            // The object is cleared and filtered by the item again, so the reload reads the totals
            // that CalcularTotaisItem has just written.
            objVendaItemReceptivo.AllClean();
            objVendaItemReceptivo.addWhere("iditem", item);
            objVendaItemReceptivo.CarregarObj();

            // The balance is the total minus the net cost and the four surcharges, rounded to 2
            // places. For example, 500 − (300 + 125 + 0 + 0 + 20) = 55. A negative result means
            // the distributed costs exceed the item total.
            decimal balanco = Math.Round(objVendaItemReceptivo.NTOTALITEM - (objVendaItemReceptivo.NTOTALNET + objVendaItemReceptivo.VLGUIA + objVendaItemReceptivo.VLPARADA + objVendaItemReceptivo.VLRESGATE + objVendaItemReceptivo.VLESTACIONAMENTO), 2);

            objVendaItemReceptivo.AllClean();

            return balanco;
        }

        /// <summary>
        /// Sums the vlfatura of the accounts that link to this item through sale and sequence, for
        /// the given schedule and operation code. COALESCE turns "no rows" into 0, so
        /// Convert.ToDecimal receives 0 rather than a null value.
        /// </summary>
        public decimal TotalDistribuidoPorServico(int item, int escala, string servico, bool fechaConexao = true)
        {
            // Single quotes are doubled so the value fits inside the quoted SQL literal below; for
            // example, O'X becomes O''X.
            string servicoSeguro = servico?.Replace("'", "''");

            string sql = $@"
                SELECT	COALESCE(SUM(vlfatura), 0) totaServico
                FROM    contas c
                        JOIN vendaitens	vi	ON	vi.idvenda = c.idvenda and vi.idseqitens	= c.idseqitens
                WHERE	vi.iditem       = 	({item})       AND
                        c.idescala 		=   {escala}        AND
                        c.dsoperacao 	=   '{servicoSeguro}';
            ";

            return Convert.ToDecimal(executaEscalar(sql, fechaConexao));
        }
        /// <summary>
        /// Returns one row per transfer or tour item (categories TI, TO and R) in the schedule.
        /// ItemServico depends on origem. For "MAPA" it lists the items sharing the schedule, the
        /// service and the same VerificarHotelNacional result. For any other origin it lists every
        /// item in the schedule.
        /// </summary>
        public List<Dictionary<String, Object>> BuscarItensDaEscala(int escala, string origem, bool fechaConexao = true)
        {
            string agrupar = origem == "MAPA"
                ? @"STUFF((
						            SELECT  ',' + CONVERT(varchar(10), viii.IDITEM)
						            FROM	VendaItens	viii
						            WHERE	viii.idescala = vi.idescala and 
					                        viii.idservico = vi.idservico 
					                        and dbo.VerificarHotelNacional(viii.IDHOTELITEM) = dbo.VerificarHotelNacional(vi.IDHOTELITEM)
				                FOR XML PATH('')), 1, 1, '') ItemServico"
                : @"STUFF((
						                SELECT  ',' + CONVERT(varchar(10), viii.IDITEM)
						                FROM	VendaItens	viii
						                WHERE	viii.idescala = vi.idescala 
				                FOR XML PATH('')), 1, 1, '') ItemServico";

            string sql = $@"
                    SELECT  vi.idservico Servico,
                            vi.idItem Item,
					        vi.idMoeda Moeda, 
					        vi.IDMOEDANET MoedaNet, 
					        vi.dataapresentacao Apresentacao, 
                            CASE 
								WHEN vi.idguia IS NOT NULL AND VI.IDGUIA > 0 THEN 1 ELSE 0 
                            END TemGuia,
					        {agrupar},
					        (SELECT	SUM(npax) total from vendaitens where idescala = {escala}) TotalPax,
					        dbo.VerificarHotelNacional(vi.IDHOTELITEM) Nacional, 
					        vi.NCAMBIOFORNECEDOR Cambio,
					        mo.dsFatorConversao Operador,
					        vi.idescala Escala,
                            vi.idguia Guia,
					        vi.idfornecedor Transporte,
                            vi.idTipoTransfer TipoTransfer,
                            vi.IDTIPOTARIFARIO TipoTarifario,
                            vi.CapacidadeTotal,
                            vi.idveiculo,
                            vi.NADT ADT,
                            vi.NCHD CHD,
                            vi.NCOLO INF,
                            vi.NMIDADE SNR,
                            vi.RED RED,
                            vi.FREE FREE,
                            se.dscateg Categoria,
                            ve.Passageiros,
                            STUFF((
                                SELECT  ',' + CONVERT(varchar(10), vem.ididioma)
                                FROM	  VendaItens	viii
                                        JOIN vendames vem ON  vem.idvenda = viii.idvenda
                                WHERE	viii.idescala = {escala}
                            FOR XML PATH('')), 1, 1, '') Idiomas
                    FROM	vendaitens          vi
                            JOIN        Moedas      mo  ON mo.idmoeda   = vi.IDMOEDANET
                            JOIN        servicos    se  ON se.idservico = vi.idservico
                            LEFT JOIN   veiculos    ve  ON ve.idveiculo = vi.idveiculo
                    WHERE	vi.idescala = {escala} AND
                            se.dsCateg IN ('TI', 'TO', 'R')
                    GROUP BY 	vi.idservico, vi.idItem, vi.idMoeda, vi.dataapresentacao, vi.idescala,  mo.dsFatorConversao,
                                vi.idservico, dbo.VerificarHotelNacional(vi.IDHOTELITEM), vi.NCAMBIOFORNECEDOR,
                                vi.idescala, vi.idguia, vi.idfornecedor, vi.idTipoTransfer, vi.IDTIPOTARIFARIO,
                                vi.NADT, vi.NCHD, vi.NCOLO, vi.NMIDADE, vi.RED, vi.FREE, vi.IDMOEDANET,
                                vi.CapacidadeTotal, vi.idveiculo, se.dscateg,ve.Passageiros
            ";

            return executaQuerySqlListDynamic(sql, fechaConexao);
        }

        /// <summary>
        /// Returns the detail of each item in a sale. The name and phone come from the principal
        /// passenger, the row with flPrincipal = 'SIM'. The LEFT joins keep items that have no
        /// matching passenger, service, supplier, hotel or package row. The pax count columns carry
        /// a 2 suffix in their aliases.
        /// </summary>
        public List<Dictionary<string, string>> dadosPagador(string idVenda)
        {
            idVenda = SomenteNumerosEVirgulas(idVenda);

            string qry =
@"
 SELECT  vi.DDATAEMISSAOITEM,
 vi.DDATAIN,
 vi.DDATAOUT,            
 ser.dsnome DSSERVICO,
 vi.IDFORNECEDOR,
 vi.idEmissorItem,       
 vi.IDMOEDA,
 vi.IDMOEDACOB,
 vi.IDPRESTADOR,
 vi.IDSEQITENS,
 vi.IDSERVICO,                
 vi.NADT NADT2,
 vi.NCHD NCHD2,
 vi.NCOLO NCOLO2,                        
 vi.NMIDADE NMIDADE2,
 vi.FREE FREE2,
 vi.RED RED2,
 vi.NPAX,    
 vi.NTARIFA,
 vi.NTARIFAMO,        
 vi.NTOTALITEM,
 vi.NTOTALITEMMO,       
 forn.dsRazao AS DSFORNECEDOR, vm.dDataEmissao, nmpax, dsTelefone
 FROM    VendaItens     vi
 JOIN    vendames       vm      ON vm.idvenda       = vi.idvenda
		 LEFT JOIN paxReceptivo pr      ON pr.idVenda       = vi.idvenda and flPrincipal = 'SIM'
 LEFT JOIN   SERVICOS   ser     ON ser.idservico    = vi.idservico
 LEFT JOIN   pessoas    forn    ON vi.IDFORNECEDOR  = forn.idPessoa
 LEFT JOIN   pessoas    hotitem ON hotitem.idpessoa = vi.IDHOTELITEM
 LEFT JOIN TarifaServicosPacotes as tp on tp.idtarifapacotes     = vi.idPacoteItem
 WHERE   vi.IDVENDA = " + idVenda;

            return executaQuerySqlList(qry, true);
        }

        /// <summary>
        /// Returns the sale's items as a DataTable for display. The date is formatted with SQL
        /// Server style 103 (dd/mm/yyyy). A null description, observation, time or hotel becomes
        /// ''.
        /// </summary>
        public System.Data.DataTable itensCarrinho(string idVenda)
        {
            idVenda = SomenteNumerosEVirgulas(idVenda);

            string qry = @"         
select IDSEQITENS item, s.dsNome dsServico, vi.ntotalitem, vi.NPAX, 
 isnull(vi.DSDESCRICAO1, '')  dsDescricao, isnull(vi.DSDESCRICAO2, '')  dsObservacao, isnull(vi.HORAAPRESENTACAO, '') Hora, convert(varchar(10),vi.DATAAPRESENTACAO,103) as dataServico,
 isnull(hot.dsRazao, '') Hotel
from vendaitens VI
 LEFT OUTER JOIN SERVICOS S on S.IDSERVICO = VI.IDSERVICO
LEFT OUTER JOIN PESSOAS hot on hot.idPessoa = vi.IDHOTELITEM
 where vi.IDVENDA = " + idVenda;
            return executaQuerySql(qry, true);
        }

        /// <summary>
        /// The outer query adds up two kinds of row. The first branch gives the net total, the base
        /// total and the pax count, summed over all the listed items. The second branch, TOP(1)
        /// ordered by valor descending, takes the highest TarifarioGuia value among the listed
        /// items that have a guide. When no item has a guide, that branch yields no row and
        /// TotalGuia stays 0. Grouping by the two list texts reduces the result to one row.
        /// </summary>
        public List<Dictionary<String, Object>> CalcularTarifa(object itens, bool fechaConexao = true)
        {
            // itens may be any object; its string form is reduced to digits and commas before it
            // goes into the IN lists and the TransporteItens literal.
            string listaItens = SomenteNumerosEVirgulas(Convert.ToString(itens));

            string sql = $@"
                SELECT  SUM(TotalNet) TotalNet, SUM(TotalNetBase) TotalNetBase, TransporteItens, SUM(TotalGuia) TotalGuia, GuiaItens, SUM(Pax) Pax
                FROM    (
					        SELECT	SUM((NTARIFANETADT      * NADT) +  (NTARIFANETCHD       * NCHD) + (NTARIFANETCOLO       * NCOLO) + (NTARIFANETMIDADE    * NMIDADE) + (NTARIFANETRED     * RED) + (NTARIFANETFREE * FREE)) TotalNet,
                                    SUM((NTARIFANETADTBASE  * NADT) +  (NTARIFANETCHDBASE   * NCHD) + (NTARIFANETCOLOBASE   * NCOLO) + (NTARIFANETMIBASE    * NMIDADE) + (NTARIFANETREDBASE * RED) + (NTARIFANETFREE * FREE)) TotalNetBase,    
							        '{listaItens}' TransporteItens,
                                    SUM(NADT + NCHD + NCOLO + NMIDADE + RED + FREE) Pax,
									0 TotalGuia,
                                    (SELECT	STUFF((
										        SELECT	',' +  CAST(iditem AS varchar)										
										        FROM		VendaItens
										        WHERE		iditem in ({listaItens})									
										        FOR XML PATH('')
					                        ), 1, 1, '')
                                    ) GuiaItens
					        FROM 	vendaitens 
					        WHERE 	iditem in ({listaItens})
				                
					        UNION
				                
					        SELECT * FROM (SELECT	TOP(1)
                                    0 TotalNet,
                                    0 TotalNetBase,
                                    '{listaItens}' TransporteItens,
                                    0 Pax, 
                                    COALESCE(tg.valor, 0) TotalGuia,
                                    (SELECT	STUFF((
										        SELECT	',' +  CAST(iditem AS varchar)										
										        FROM		VendaItens
										        WHERE		iditem in ({listaItens})									
										        FOR XML PATH('')
					                        ), 1, 1, '')
                                    ) GuiaItens
					        FROM    VendaItens vi
							        JOIN    vendames        vm ON vm.idvenda  = vi.idvenda
							        JOIN    TarifarioGuia   tg ON tg.ididioma = vm.ididioma
					        WHERE   vi.iditem in ({listaItens}) AND
                                    vi.IDGUIA IS NOT NULL
                            ORDER BY tg.valor desc) g 
				        ) total
                GROUP BY TransporteItens, GuiaItens

            ";

            return executaQuerySqlListDynamic(sql, fechaConexao);
        }

        /// <summary>
        /// Gives each item's sale total as the sum, over five passenger types, of count times
        /// tariff, multiplied by NNOITES. NNOITES 0 counts as 1. For example, 2 ADT at 100 gives
        /// 600 with NNOITES 3 and 200 with NNOITES 0. FREE passengers are not part of this total.
        /// </summary>
        public List<Dictionary<string, Object>> BuscarTotalPorItem(int venda, bool fechaConexao = true)
        {
            string sql = $@"
                SELECT	iditem Item,
                        NPAX,
				        (
                            SUM((NADT       * NTARIFAADT)       * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END) + 
                            SUM((NCHD       * NTARIFACHD)       * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END) + 
                            SUM((NCOLO      * NTARIFACOLO)      * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END) + 
                            SUM((NMIDADE    * NTARIFAMIDADE)    * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END) + 
                            SUM((RED        * NTARIFARED)       * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END)
                        ) TotalItem
                FROM    VendaItens
                WHERE	idvenda	= {venda}
                GROUP BY iditem, NPAX
            ";

            return executaQuerySqlListDynamic(sql, fechaConexao);
        }
        /// <summary>
        /// Counts the sale's items with idescala greater than 0; a null idescala fails the
        /// comparison and is not counted. A result of 0 means no item of the sale is in a schedule.
        /// </summary>
        public int VerificarEscalaNaVenda(int idVenda, bool fecharConexao = true)
        {
            string sql = $@"
                SELECT 	COUNT(*) Escalas
                FROM	VendaItens
                WHERE	idvenda     = {idVenda}	AND
						        idescala  > 0
            ";

            return Convert.ToInt32(executaEscalar(sql, fecharConexao));
        }

        /// <summary>
        /// Gives, per item in sequence order, the same nights-weighted tariff total as
        /// BuscarTotalPorItem, plus the stored discount and the stored item total. It also adds an
        /// empty Botoes column.
        /// </summary>
        public List<Dictionary<string, Object>> CarregarDescontoItens(int venda, bool fechaConexao = true)
        {
            string sql = $@"
                SELECT  vi.iditem Item,
				        vi.idseqitens Sequencia,
				        se.dsNome Servico,
				        (
                            SUM((NADT       * NTARIFAADT)       * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END) + 
							SUM((NCHD       * NTARIFACHD)       * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END) + 
							SUM((NCOLO      * NTARIFACOLO)      * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END) + 
							SUM((NMIDADE    * NTARIFAMIDADE)    * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END) + 
							SUM((RED        * NTARIFARED)       * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END)
                        ) Total,				
				        vi.NTOTALDESCONTO Desconto,
				        vi.NTOTALITEM TotalDesconto,
                        '' Botoes
                FROM	VendaItens vi
				        JOIN Servicos	se	ON	se.IdServico	= vi.IDSERVICO				
                WHERE	IDVENDA = {venda}
                GROUP BY vi.iditem, vi.idseqitens, se.dsNome, vi.NTOTALDESCONTO, vi.NTOTALITEM
                ORDER BY vi.IDSEQITENS
            ";

            return executaQuerySqlListDynamic(sql, fechaConexao);
        }

        /// <summary>
        /// Computes the same nights-weighted total for a single item, along with its pax count and
        /// sale. When the item does not exist, an empty dictionary is returned instead of null, so
        /// callers must check for keys rather than for null.
        /// </summary>
        public Dictionary<string, Object> BuscarTotalItem(int item, bool fechaConecao = true)
        {
            string sql = $@"
                SELECT	(
							SUM((NADT       * NTARIFAADT)       * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END) + 
							SUM((NCHD       * NTARIFACHD)       * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END) + 
							SUM((NCOLO      * NTARIFACOLO)      * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END) + 
							SUM((NMIDADE    * NTARIFAMIDADE)    * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END) + 
							SUM((RED        * NTARIFARED)       * CASE NNOITES WHEN 0 THEN 1 ELSE NNOITES END)
				        ) TotalItem,
				        NPAX TotalPax,
				        idvenda Venda
                FROM    VendaItens
                WHERE	iditem	= {item}
                GROUP BY NPAX, idVenda
            ";

            var dados = executaQuerySqlListDynamic(sql, fechaConecao);

            if (!dados.Any())
            {
                return new Dictionary<string, Object>();
            }

            return dados[0];
        }

        /// <summary>
        /// Returns null or empty input unchanged. Otherwise it keeps only ASCII digits and commas,
        /// so "12, 13" becomes "12,13". Other separators simply disappear, so "12;13" becomes
        /// "1213".
        /// </summary>
        private static string SomenteNumerosEVirgulas(string valor)
        {
            if (string.IsNullOrEmpty(valor))
            {
                return valor;
            }

            return new string(valor.Where(c => (c >= '0' && c <= '9') || c == ',').ToArray());
        }
    }
}
