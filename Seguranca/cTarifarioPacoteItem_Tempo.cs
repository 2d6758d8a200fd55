/*
 * Reads package pricing and temporary package items from the database by building raw SQL strings
 * and passing them to the inherited query helpers. Both queries are read-only, and the
 * transactional constructor makes them run on a caller's open transaction.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;



namespace Seguranca
{
    public class cTarifarioPacoteItem_Tempo : cGeradorSql
    {

        /// <summary>
        /// Uses the base default connection handling for the TarifarioPacoteItem_Tempo table.
        /// </summary>
        public cTarifarioPacoteItem_Tempo() : base("TarifarioPacoteItem_Tempo")
        {

        }

        public cTarifarioPacoteItem_Tempo(SqlTransaction ttransacao) : base("TarifarioPacoteItem_Tempo")
        {
            // A null transaction is ignored, so the instance behaves like one built with the
            // parameterless constructor.
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                // Takes the connection from the transaction, so queries join the caller's unit of
                // work instead of opening their own.
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Returns one row per package service with its transfer type and currency, plus adult and
        /// child price totals. Only transfer type 1, the given currency, and tariffs valid on
        /// dtServico are included.
        /// </summary>
        public DataTable BuscaPacotes(int idServicoPacote, string dtServico, int idMoeda, bool fechaconexao)
        {
            // Doubles single quotes because the date is placed inside quoted SQL literals below.
            dtServico = dtServico?.Replace("'", "''");
            // The twelve format slots repeat three values: {0},{4},{8} take idServicoPacote,
            // {1},{5},{9} take idMoeda, and the other six take dtServico. The subqueries reuse the
            // outer aliases but are not linked to the outer row. Every row therefore carries the
            // same package-wide ADT and CHD sums. The ADT sum is null when nothing matches, while
            // the CHD sum falls back to 0.
            string sql = string.Format(@"
              select 	tp.idTarifarioPacote, 
						t.idTarifarioPacoteServico, 
						t.idServico, 
						s.dsNome dsServico , 
						ti.idTipoTransfer,
						(	
						select 	SUM(ValorVenda) 
				      FROM 	TarifarioPacoteServico t
						left outer join Tarifario tr on tr.idTarifario = t.idTarifario
				        left outer join TarifarioPacoteItem ti on ti.idTarifarioPacoteServico = t.idTarifarioPacoteServico						
				        left outer join TarifarioPacote tp on tp.idTarifarioPacote = t.idTarifarioPacote 
				        left outer join servicos s on s.idservico = t.idServico
						 where tipopax = 'ADT' and tp.idTarifarioPacote = {0}
						  AND (idtipotransfer = 1) and (idmoeda = {1}) and
                        ('{2}'  between tp.dtDatainicial and tp.dtDataFinal and
						'{3}' between tr.dtDatainicial and tr.dtDataFinal)

				        ) as valorUnitarioADT,

				        isnull((		select 	SUM(ValorVenda) 
				      FROM 	TarifarioPacoteServico t
						left outer join Tarifario tr on tr.idTarifario = t.idTarifario
				        left outer join TarifarioPacoteItem ti on ti.idTarifarioPacoteServico = t.idTarifarioPacoteServico						
				        left outer join TarifarioPacote tp on tp.idTarifarioPacote = t.idTarifarioPacote 
				        left outer join servicos s on s.idservico = t.idServico
						 where tipopax = 'CHD' and tp.idTarifarioPacote = {4}
						  AND (idtipotransfer = 1) and (idmoeda = {5}) and
                         ('{6}'  between tp.dtDatainicial and tp.dtDataFinal and
						'{7}' between tr.dtDatainicial and tr.dtDataFinal)
						  
						  ), 0

						) as valorUnitarioMEIA,

				        ti.idMoeda
                FROM 	TarifarioPacoteServico t
						left outer join Tarifario tr on tr.idTarifario = t.idTarifario
				        left outer join TarifarioPacoteItem ti on ti.idTarifarioPacoteServico = t.idTarifarioPacoteServico						
				        left outer join TarifarioPacote tp on tp.idTarifarioPacote = t.idTarifarioPacote 
				        left outer join servicos s on s.idservico = t.idServico
                where 	(tp.idTarifarioPacote = {8}) AND (idtipotransfer = 1) and (idmoeda = {9}) and
						 ('{10}'  between tp.dtDatainicial and tp.dtDataFinal and  '{11}' between tr.dtDatainicial and tr.dtDataFinal)
                group by tr.dtVendaInicial, tr.dtVendaFinal, tp.dtDatainicial , tp.dtDataFinal, tp.idTarifarioPacote, t.idTarifarioPacoteServico, t.idServico, s.dsNome, ti.idtipotransfer, ti.idMoeda
                order by t.idtarifariopacoteservico", idServicoPacote, idMoeda, dtServico, dtServico, idServicoPacote, idMoeda, dtServico, dtServico, idServicoPacote, idMoeda, dtServico, dtServico);

            // The fechaconexao flag is passed through unchanged to the base helper.
            return executaQuerySql(sql, fechaconexao);
        }

        /// <summary>
        /// Lists the temporary items saved for one package and sale, each with its service,
        /// supplier and transfer names. valorCombo is the stored unit value.
        /// </summary>
        public List<Dictionary<string, string>> listaItensPacote(int idpacote, int idvenda, string dtServico, string hrServico, bool fechaconexao = true)
        {
            // The inner joins to pessoas and Servicos drop items with no matching supplier or
            // service. The WHERE on tp also excludes items whose package join finds nothing.
            string sql = $@"
    SELECT	
			te.idTarifarioPacoteItem_Tempo,
			tp.idTarifarioPacote,
			te.idTarifarioPacoteServico,
			te.idVenda,
			te.idTipoTransfer,
			tf.dsNome dsTipoTransfer,
			te.valorUnitarioServico as valorCombo,
			tp.dsDescricao,
			t.idServico,
			ser.dsNome Servico, 
			t.idFornecedor,			
			forn.dsRazao Fornecedor,
			te.dataApresentacao,	te.idMoeda,
		---	(select SUM(ValorVenda) from TarifarioPacoteItem tpi where tipopax = 'adt' and tpi.idTarifarioPacoteServico = te.idTarifarioPacoteServico) as valorUnitarioServico,
			ser.idcidade idCidadeServico,
			ser.dsCateg
	FROM	TarifarioPacoteItem_Tempo	te
			left outer join TarifarioPacoteServico		 t on t.idTarifarioPacoteServico = te.idTarifarioPacoteServico
			left outer join TarifarioPacote				tp on tp.idTarifarioPacote = t.idTarifarioPacote 
			JOIN	pessoas 						forn	ON forn.idPessoa 					= t.idfornecedor
			JOIN	Servicos 						ser 	ON ser.IdServico 					= t.idservico
			LEFT JOIN	TipoTransfer 			tf 		ON tf.idTipoTransfer 				= te.idtipotransfer
	WHERE	tp.idTarifarioPacote = {idpacote}
			and idVenda	={idvenda}  ";

            return executaQuerySqlList(sql, fechaconexao);
        }


    }
}
