/*
 * Read queries over receptive sale items (VendaItens) joined to their sale header (vendames) and
 * lookup tables, for schedule boards, totals, currency listings, pricing copies and import checks.
 * Each method builds its SQL text and hands it to an inherited runner from cGeradorSql:
 * executaQuerySqlList, executaQuerySqlListDynamic or executaEscalar. Rows come back as
 * dictionaries keyed by the column aliases. Several methods splice caller-supplied SQL fragments
 * (where, orderBy, join, select, itens) straight into the text. SelecionaReservasNaoImportadas is
 * the one method that needs its statements run in a fixed order. The methods keep no shared state.
 */
using System;
using System.Collections.Generic;

namespace Seguranca
{
    public partial class cVendaItensReceptivo : cGeradorSql
    {
        /// <summary>
        /// Returns one row per item whose service category is 'TO', labelled 'TRANSFER OUT'. The
        /// where fragment goes after the fixed conditions, so it must be empty or start with "and".
        /// orderBy must hold at least one sort expression, because ORDER BY is always emitted. The
        /// join argument is not used in the SQL text.
        /// </summary>
        public List<Dictionary<string, string>> BuscarTrasnferOUT(string join, string where, string orderBy)
        {
            // The header and service joins are LEFT JOINs, but the filters on vm.nsistema,
            // vm.nsituacao and ser.dsCateg drop any item without a matching header or service.
            // QtdPax adds all six counts: 2 adults, 1 child and 1 free gives 4. DataApresentacao
            // and HoraApresentacao fall back to the header's departure date and time when the item
            // has none. Pax and the Cliente phone suffix use top(1) without ORDER BY, so if
            // several pax are flagged principal, any one of them may be used. Cliente concatenates
            // a subquery result, so under default SQL Server settings it is NULL when there is no
            // principal pax.
            string sql = @"
                select	'TRANSFER OUT' as Tipo,
                        ser.dsCateg Categoria,
                        ser.dsnome as Servico,
                        ser.corservico CorServico,
                        vm.idvenda Venda, 
                        vi.iditem Item, 
                        vi.idEscala Escala,
                        hot.dsrazao as Hotel,
                        (select top(1) nmpax from paxreceptivo where paxreceptivo.idvenda = vm.idvenda and flprincipal ='SIM') as Pax,
                        idi.dsNome as Idioma,
                        (vi.nAdt + vi.nChd + vi.nColo + vi.nMidade + vi.RED + vi.free) as QtdPax,
                        vm.dDataSaida as Data, 
                        vm.dsHoraSaida as Hora,
                        CASE 
                            WHEN vi.DATAAPRESENTACAO      IS NULL THEN vm.dDataSaida  ELSE vi.DATAAPRESENTACAO  
                        end as DataApresentacao,
                        CASE 
                            WHEN vi.HORAAPRESENTACAO IS NULL THEN vm.dsHoraSaida ELSE vi.HORAAPRESENTACAO  
                        end as HoraApresentacao,
                        vi.dstransporteSaida as VooOut,
                        CONVERT(varchar(10), vm.dDataSaida, 103) DataSaida,
                        vm.dsHoraSaida HoraSaida,
                        gui.dsrazao + ' - ' + isnull(gui.dsCelular, '')  as Guia,
                        vei.dsveiculo as Veiculo,
                        vi.dsdescricao1 as Observacao,
                        dbo.Mapa_Servicos_Trasfer_IN_OUT(vm.idvenda, vi.DATAAPRESENTACAO, 'TO') as Pacote, 
                        '' as Vinculos,
                        tt.dsNome TipoTransfer,
                        vi.idMotorista,
                        vi.idveiculo, 
                        vi.idguia, 
                        vm.idhotel, 
                        vm.ididioma,
                        vm.idlocalchegada,
                        vm.idlocalsaida,
                        moto.dsRazao + ' - ' + isnull(moto.dsCelular, '') Motorista,
                        sta.idstatusservico idstatus,
                        sta.dsstatusservico status,
                        sta.corstatus,
                        cli.dsrazao + (select top(1) ' - ' + isnull(dsTelefone, '') from paxreceptivo where paxreceptivo.idvenda = vm.idvenda and flprincipal ='SIM')  Cliente,
                        CASE WHEN vi.IDVEICULO IS NULL AND vi.idMotorista IS NULL THEN 'DISPONÍVEL' ELSE 'OCUPADO' END as StatusVeiculo,
		                vei.passageiros,
		                vei.placa,
		                vei.anomodelo,
		                vei.marca,
		                vei.flativo,
		                vei.observacao
                from		vendaitens vi
                        left JOIN   vendames vm 					ON vm.idvenda 			= vi.idvenda
                        LEFT JOIN   pessoas cli						ON cli.idpessoa			= vm.idcliente
                        left JOIN   servicos ser 					ON ser.idservico 		= vi.idservico
                        left JOIN   pessoas hot 					ON hot.idpessoa 		= vi.idhotelitem
                        left JOIN   idiomas idi 					ON idi.ididioma 		= vm.idIdioma
                        left JOIN   pessoas gui 					ON gui.idpessoa 		= vi.idguia 
                        left JOIN   veiculos vei 					ON vei.idveiculo 		= vi.idveiculo
                        left JOIN   pessoas guia					ON guia.idPessoa 		= vi.IDGUIA
                        left JOIN   pessoas moto					ON moto.idPessoa 		= vi.idMotorista
                        LEFT JOIN   statusservicos sta				ON sta.idstatusservico  = vi.IDSTATUSSERVICO
                        LEFT JOIN   TipoTransfer tt				on tt.idTipoTransfer		= vi.idTipoTransfer
                where	vm.nsistema 		= 1 
                        and vm.nsituacao    < 3
                        and ser.dsCateg 	= 'TO'				
                        " + where + @"
                ORDER BY    " + orderBy + @"

            ";

            // The second argument is passed as true, as in BuscarServicos and the manual branch of
            // SelecionaReservasNaoImportadas.
            return this.executaQuerySqlList(sql, true);
        }

        /// <summary>
        /// Lists items in every category except 'TI', 'TO', 'A', 'H' and 'I', using the same column
        /// set as the transfer query so the two result sets can be shown side by side. The caller's
        /// select fragment becomes the Servico column expression. Some aliases differ from
        /// BuscarTrasnferOUT: QtdePax instead of QtdPax, and uppercase DATAAPRESENTACAO and
        /// HORAAPRESENTACAO. Code that reads both result sets must use each query's own keys.
        /// </summary>
        public List<Dictionary<string, string>> BuscarServicos(string select, string join, string where, string orderBy)
        {
            // The join fragment is inserted right after the hotel join, so it can refer to vi, vm,
            // ser, cli and hot. Here the header and service use inner joins. Data and the
            // presentation fallbacks come from the item's own ddatain and dsHorain, not from the
            // header's departure. idlocalchegada and idlocalsaida are the constant 0 so that the
            // columns line up with the transfer rows.
            string sql = @"SELECT 'SERVICOS' as Tipo,  
                                ser.dsCateg Categoria,
                                " + select + @" Servico,                                
                                ser.corservico CorServico,
                                vm.idvenda Venda,
                                vi.iditem Item,
                                vi.idEscala Escala,
                                vi.IDHOTELITEM,
                                hot.dsrazao as Hotel,
                                (select top(1) nmpax  from paxreceptivo where paxreceptivo.idvenda = vm.idvenda and flprincipal ='SIM') as Pax,
                                idi.dsNome as Idioma,
                                (vi.nAdt + vi.nChd + vi.nColo + vi.nMidade + vi.RED + vi.free) as QtdePax,
                                vi.ddatain as Data, 
                                vi.dsHorain as Hora,
                                CASE 
                                    WHEN vi.DATAAPRESENTACAO      IS NULL THEN vi.ddatain  ELSE vi.DATAAPRESENTACAO  
                                end as DATAAPRESENTACAO,
                                CASE 
                                    WHEN vi.HORAAPRESENTACAO IS NULL THEN vi.dsHorain ELSE vi.HORAAPRESENTACAO  
                                end as HORAAPRESENTACAO,
                                CONVERT(varchar(10), vm.dDataSaida, 103) as DataSaida,
                                vm.dsHoraSaida HoraSaida, 
                                vm.dstransporteSaida VooOut,
                                gui.dsrazao + ' - ' + isnull(gui.dsCelular, '') as Guia,
                                vei.dsveiculo as Veiculo,
                                vi.dsdescricao1 as Observacao,
                                tt.dsNome TipoTransfer,
                                vi.idMotorista, 
                                vi.idveiculo, 
                                vi.idguia, 
                                vm.idhotel, 
                                vm.ididioma,
                                0 idlocalchegada, 
                                0 idlocalsaida,				
                                moto.dsRazao + ' - ' + isnull(moto.dsCelular, '') Motorista,
                                sta.idstatusservico idstatus,
                                sta.dsstatusservico status,
                                sta.corstatus,                               
                                cli.dsrazao + (select top(1) ' - ' + isnull(dsTelefone, '')  from paxreceptivo where paxreceptivo.idvenda = vm.idvenda and flprincipal ='SIM') Cliente,
                                CASE WHEN vi.IDVEICULO IS NULL AND vi.idMotorista IS NULL THEN 'DISPONÍVEL' ELSE 'OCUPADO' END as StatusVeiculo,
		                        vei.passageiros,
		                        vei.placa,
		                        vei.anomodelo,
		                        vei.marca,
		                        vei.flativo,
		                        vei.observacao
                     from 	    vendaitens vi
                                join        vendames vm  				on vm.idvenda 			= vi.idvenda
                                join 		servicos ser 				on ser.idservico 		= vi.idservico		
                                LEFT JOIN	pessoas cli					ON cli.idpessoa         = vm.idcliente
                                left outer  join pessoas hot 			on hot.idpessoa 		= vi.IDHOTELITEM 			
                                " + join + @"
                                left join   idiomas idi 				on idi.ididioma 		= vm.idIdioma
                                left join   pessoas gui 				on gui.idpessoa 		= vi.idguia 
                                left join   veiculos vei				on vei.idveiculo 		= vi.idveiculo  
                                left join   pessoas guia				on guia.idPessoa 		= vi.IDGUIA
                                left join   pessoas moto				on moto.idPessoa		= vi.idMotorista
                                LEFT JOIN   statusservicos sta			ON sta.idstatusservico  = vi.IDSTATUSSERVICO
                                LEFT JOIN   TipoTransfer tt				on tt.idTipoTransfer	= vi.idTipoTransfer
                     where 	    vm.nsistema = 1 
                                and (ser.dsCateg  NOT IN ('TI', 'TO', 'A', 'H', 'I'))
                                and vm.nsituacao < 3                               
                                " + where + @"
                     order by " + orderBy;

            return executaQuerySqlList(sql, true);

        }


        /// <summary>
        /// Counts items per service name and colour under the same header filters as the board
        /// queries, with the caller's where fragment appended. COUNT(ser.corservico) skips NULLs,
        /// so items whose service has no colour add nothing to qtde.
        /// </summary>
        public List<Dictionary<string, string>> RetornaTotaisServicos(string where, string orderBy)
        {
            string sql = @"select ser.dsNome as Servico, ser.corservico, COUNT(ser.corservico) as qtde
                        from VendaItens vi
                        join        vendames vm  				on vm.idvenda 			= vi.idvenda
                        join 		servicos ser 				on ser.idservico 		= vi.idservico		
                        where 	    vm.nsistema = 1                                
                                and vm.nsituacao < 3
                               " + where + @"
                        group by ser.dsNome, ser.corservico ";

            // orderBy works as a code, not as SQL: "1" sorts by service name, "2" sorts by count
            // ascending, and any other value, null included, leaves the result unsorted.
            if (orderBy == "1")
            {
                sql += " order by ser.dsNome ";
            }

            if (orderBy == "2")
            {
                sql += " order by qtde ";
            }

            return executaQuerySqlList(sql);

        }

        /// <summary>
        /// Returns the sequence numbers of one sale's items in ascending order. A sale with no
        /// items gives an empty list.
        /// </summary>
        public List<Dictionary<string, string>> ListaSequenciaItem(int idVenda)
        {
            string sql = string.Format(@"
                SELECT  IDSEQITENS
                FROM	VendaItens
                WHERE	idvenda	= {0}
                ORDER BY	IDSEQITENS                    
                ", idVenda);

            return executaQuerySqlList(sql);
        }

        /// <summary>
        /// Lists the items assigned to one schedule together with their vehicle capacity. A missing
        /// driver becomes 0, and a missing vehicle gives passageiros 0. qtdePax here adds nAdt,
        /// nChd, nColo, nMidade and free; counts of 2, 1, 0, 0 and 1 give 4.
        /// </summary>
        public List<Dictionary<string, string>> ListaItensPorEscala(int idEscala)
        {
            string sql = string.Format(@"
                SELECT vi.IDITEM, vi.IDVENDA, vi.IDESCALA, vi.IDGUIA, COALESCE(vi.idMotorista,0) as idMotorista, vi.IDVEICULO, 
                (vi.nAdt + vi.nChd + vi.nColo + vi.nMidade +vi.free) as qtdePax,
                coalesce(v.passageiros,0) as passageiros, v.idpessoa 
                FROM VendaItens vi 
                LEFT JOIN Veiculos v ON v.idVeiculo = vi.IDVEICULO 
                WHERE IDESCALA = {0}
                ORDER BY	vi.IDITEM                    
                ", idEscala);

            return executaQuerySqlList(sql);
        }

        /// <summary>
        /// itens must be a comma-separated list of item ids that is valid inside IN (...). An empty
        /// string produces invalid SQL.
        /// </summary>
        public List<Dictionary<string, string>> ListaItensEscala(string itens)
        {
            // totalPax is the same value on every row. It groups by (npax, idvenda) before
            // summing, so items of the same sale with equal npax count once. For example, two
            // items of sale 10 with npax 4 and one item of sale 11 with npax 2 give 4 + 2 = 6. The
            // subquery takes categories 'TO', 'TI' and 'R', while the outer rows also include 'S'.
            // Sorting idescala descending puts items with no schedule last, since SQL Server
            // orders NULL lowest.
            string sql = @"
                    SELECT	(
                                SELECT	COALESCE(SUM(npax), 0)
                                FROM    (
                                            SELECT 	npax, idvenda
                                            FROM	VendaItens  vi
                                                    JOIN	Servicos s	ON	s.IdServico = vi.IDSERVICO
                                            WHERE	vi.iditem in (" + itens + @") AND
                                                    s.dsCateg in ('TO', 'TI', 'R')
                                            GROUP BY npax, idvenda
                                        ) paxs

                            ) totalPax,  
                            vi.iditem item, 
                            vi.IDVENDA venda,
                            vi.IDSEQITENS sequencia,
                            vi.idescala,
                            vi.idfornecedor,
                            vi.IDSERVICO idServico, 
                            s.dsnome servico, 
                            s.dsCateg categoria, 
                            vi.idTipoTransfer tipoTransfer, 
                            t.dsnome transfer,
                            vi.idMotorista motorista, 
                            vi.IDGUIA guia, 
                            vi.IDVEICULO idVeiculo,  
                            v.dsveiculo veiculo,                          
                            vm.idEmpresa unidade,
                            COALESCE(v.passageiros, 0) passageiros
                    FROM    VendaItens vi	
                            JOIN VendaMes vm on vm.idVenda = vi.IDVENDA 
                            JOIN   Servicos	    s	ON	s.IDSERVICO         = vi.IDSERVICO
                            LEFT JOIN   Veiculos	    v	ON	v.IDVEICULO         = vi.idveiculo
                            LEFT JOIN   TipoTransfer    t	ON	t.idTipoTransfer    = vi.idtipotransfer
                    WHERE	vi.iditem	IN (" + itens + @")	AND
                            s.dsCateg	IN ('TO', 'TI','R', 'S')
                    GROUP BY    vi.iditem, vi.IDVENDA, vi.idescala, vi.IDSERVICO, s.dsnome, s.dsCateg, vi.idTipoTransfer, 
                                t.dsnome, vi.idMotorista, vi.IDGUIA, vi.IDVEICULO, v.dsveiculo, v.passageiros,
                                vi.IDSEQITENS, vi.idfornecedor, vm.idEmpresa 
                    ORDER BY	vi.idescala desc
                ";

            return executaQuerySqlList(sql);

        }

        /// <summary>
        /// Lists a sale's items with their currency sign, service date and values. VALOR divides
        /// NTOTALITEM by the header's NCAMBIO and rounds to two decimals. A rate of 5 turns 500
        /// into 100.00. A rate of 0 is replaced by 1, so 500 stays 500.00. A NULL rate gives a NULL
        /// VALOR.
        /// </summary>
        public List<Dictionary<string, string>> listaItensNotaDebitoMoeda(int idVenda)
        {
            string sql = string.Format(@"
                  SELECT i.IDSEQITENS, mo.dssigla as MOEDA, 	I.DDATAIN AS DATASERVICO,S.DSNOME AS SERVICO,
    CAST(NTOTALITEM / CASE M.NCAMBIO WHEN 0 THEN 1 ELSE NCAMBIO END AS NUMERIC(15,2)) AS VALOR , i.NTOTALITEMMO VALORMO, i.idmoeda,   i.NTOTALREPASSE VALORREPASSE, i.NTOTALREPASSEMO VALORREPASSEMO
    FROM VendaItens I
    LEFT OUTER JOIN Moedas MO ON MO.IdMoeda = I.IDMOEDA
    LEFT OUTER JOIN Servicos S ON S.IdServico = I.IDSERVICO	
    left outer join vendames m on m.idvenda = i.idvenda
    WHERE i.IDVENDA = {0}
    ORDER BY I.IDSEQITENS
                ", idVenda);

            return executaQuerySqlList(sql);

        }

        /// <summary>
        /// Finds the item id for a given sale and sequence number. MAX without GROUP BY always
        /// returns one row, and ISNULL turns "no match" into 0. The Convert.ToInt32 call therefore
        /// receives 0 instead of NULL, and callers can test for 0.
        /// </summary>
        public int BuscarIdItem(int idVenda, int idSequeItem)
        {
            string sql = string.Format(
                @"
                SELECT  ISNULL(MAX(IDITEM), 0) idItem
                FROM    VendaItens 
                WHERE   idvenda 	= {0}	AND
                        IDSEQITENS  = {1}
                ", idVenda, idSequeItem);

            return Convert.ToInt32(executaEscalar(sql));
        }

        /// <summary>
        /// Checks which reservations have not yet been imported. The tipoImportacao value must
        /// match the literal exactly, or the manual path runs. Both paths return rows with reserva
        /// and situacao keys.
        /// </summary>
        public List<Dictionary<string, string>> SelecionaReservasNaoImportadas(string reservaIds, string tipoImportacao)
        {
            string sql = "";
            if (tipoImportacao == "Importação Automática")
            {
                // The temporary table column has an explicit case-insensitive collation, and that
                // collation governs its comparison with vi.nimportadorvenda. The index supports
                // that join.
                var sqlcriaTabela = @"
                    CREATE TABLE #temp_reservas (reserva varchar(50) COLLATE Latin1_General_CI_AS not null);
                    CREATE INDEX reser on #temp_reservas (reserva);
                ";

                // The order matters. The table must exist before reservaIds runs, and reservaIds
                // is executed as SQL that is expected to fill #temp_reservas. A #-prefixed table
                // is visible only within its own session, so the select below sees those rows only
                // if all three statements run on the same connection.
                executaNaoQuery(sqlcriaTabela);

                executaNaoQuery(reservaIds);

                // This is an anti-join: the left join plus "is null" keeps reservations that no
                // item references, and GROUP BY collapses duplicate ids. The newest ids are listed
                // first.
                sql = @"               
                    SELECT  temps.reserva reserva, null situacao
                    FROM    #temp_reservas temps
                            LEFT JOIN	VendaItens	vi ON	 vi.nimportadorvenda  = temps.reserva		        
                    WHERE	vi.nimportadorvenda  is null
                    GROUP BY    temps.reserva
                    ORDER BY    temps.reserva desc;

                ";

                return executaQuerySqlList(sql, true);
            }
            else
            {
                // Prefixes the reservation with 'AF' and doubles any single quotes. Since no
                // wildcard is added, LIKE behaves as an exact match unless reservaIds contains %
                // or _. For example, "123" matches 'AF123'. Sales with nSituacao 3 are ignored.
                sql = @"
                    SELECT 	vi.nimportadorvenda reserva, vm.idvenda venda, vm.nSituacao situacao
                    FROM 	vendaitens vi
                            join vendames vm ON vm.idvenda = vi.idvenda 
                    WHERE 	vm.nSituacao <> '3' and 
                            vi.nimportadorvenda like 'AF" + (reservaIds ?? "").Replace("'", "''") + @"'
                    GROUP BY vi.nimportadorvenda,  vm.idvenda , vm.nSituacao

                ";

                var listaRetorno = executaQuerySqlList(sql, true);

                // If nothing matches, it returns one row shaped like the automatic path, holding
                // the unprefixed reservaIds and a null situacao.
                if (listaRetorno.Count == 0)
                {
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("reserva", reservaIds);
                    dic.Add("situacao", null);

                    listaRetorno.Add(dic);
                }
                else
                {
                    // If a match is found, it throws instead of returning. The message starts with
                    // '#' and names the first matching sale.
                    throw new Exception("#Reserva Importada para venda " + listaRetorno[0]["venda"]);
                }

                return listaRetorno;
            }

        }

        /// <summary>
        /// Returns a single row for the item. TotalItem is ntotalitem minus the directly paid
        /// amount; 1000 minus 200 gives 800. TotalDistribuido is a correlated subquery over
        /// PagamentosDistribuidos, with 0 when there are none. Because of that, the extra rows
        /// produced by the payment and card joins do not inflate it, and GROUP BY collapses those
        /// rows back to one.
        /// </summary>
        public List<Dictionary<string, object>> BuscarValoresDoItem(int item, bool fechaconexao = false)
        {
            string sql = string.Format(@"

                SELECT  vi.IDSEQITENS, 
                        vi.IDITEM Voucher, 
                        vi.ntotalitem - vi.NPAGODIRETO TotalItem,
				        (SELECT	COALESCE(SUM(valor), 0 ) FROM	PagamentosDistribuidos WHERE	item = vi.iditem) TotalDistribuido
                FROM	VendaItens vi				
				        JOIN	servicos s ON	s.idservico = vi.idservico
				        LEFT JOIN	PagamentosDistribuidos pd ON	 pd.Item = vi.IDITEM
				        LEFT JOIN	CartoesDaVenda cd ON	cd.IdLancamento = pd.Pagamento
                WHERE	Vi.iditem = {0}
                GROUP BY vi.IDSEQITENS, vi.IDITEM, vi.ntotalitem, vi.NPAGODIRETO
                ORDER BY vi.IDITEM ", item);

            return this.executaQuerySqlListDynamic(sql, fechaconexao);
        }

        /// <summary>
        /// The same idGuia is matched against both the guide and the driver columns, so a person
        /// appears whether assigned as guide or as driver. dataApresentacao is inserted as a quoted
        /// literal with quotes doubled, so its text must be in a date format the database accepts.
        /// The "idescala &gt; 0" condition drops headers with no item, which makes the left join
        /// act as an inner join.
        /// </summary>
        public List<Dictionary<string, object>> BuscarVendasDisponibilizadas(int idGuia, string dataApresentacao, bool fechaconexao = false)
        {
            string sql = string.Format(@"

            select vi.idvenda idVenda, vm.dsnomepax PaxPrincipal,  vi.DATAAPRESENTACAO DataApresentacao
            from vendames vm
            left outer join vendaitens vi on vi.idvenda = vm.idvenda
            where (vi.idguia = {0} or vi.idMotorista = {1})
            and DATAAPRESENTACAO = '{2}' and idescala > 0 ", idGuia, idGuia, (dataApresentacao ?? "").Replace("'", "''"));

            return this.executaQuerySqlListDynamic(sql, fechaconexao);
        }

        /// <summary>
        /// Returns one row per item of the sale, with the principal pax name from the header
        /// repeated on each row.
        /// </summary>
        public List<Dictionary<string, object>> BuscaDadosVendaDisponibilizadas(int idVenda, bool fechaconexao = false)
        {
            string sql = string.Format(@"

            select	vm.dsNomePax PaxPrincipal, ser.dsNome Servico, vi.NPAX  TotalPax
from vendaitens vi
left outer join vendames vm on vm.idvenda = vi.idvenda
left outer join servicos ser on ser.IdServico = vi.IDSERVICO
where vi.idvenda = {0}", idVenda);

            return this.executaQuerySqlListDynamic(sql, fechaconexao);
        }

        /// <summary>
        /// Returns one row per item in sequence order. Each passenger type appears as a count and
        /// tariff pair: nADT and valorADT, nCHD and valorCHD, nINF and valorINF, nSEN and valorSEN,
        /// and nRED and valorRED. FREE has a count only, and totalitem is the currency total.
        /// </summary>
        public List<Dictionary<string, object>> BuscaDadosItens(int idVenda, bool fechaconexao = false)
        {
            string sql = string.Format(@"
                                select    vi.idVenda,
                                vi.idSeqItens,
                                ser.dsNome Servico,
                                hot.dsrazao hotel,
                                ttf.dsnome tipoTransfer,
								vi.npax TotalPax,
                                vi.NADT nADT,
								vi.NTARIFAADTMO valorADT, 
                                vi.NCHD nCHD,
								vi.NTARIFACHDMO valorCHD,
                                vi.NCOLO nINF,
								vi.NTARIFACOLOMO valorINF,
                                vi.NMIDADE nSEN,
								vi.NTARIFAMIDADEMO valorSEN,
								vi.RED nRED,
								vi.NTARIFAREDMO valorRED,
                                vi.FREE nFREE,
								vi.NTOTALITEMMO totalitem
								
								
								FROM	VendaItens	vi
                                LEFT JOIN Servicos		ser	ON	ser.IdServico		=   vi.IDSERVICO
                                LEFT JOIN pessoas		frn	ON	frn.idpessoa		=	vi.IDFORNECEDOR
                                LEFT JOIN pessoas		hot	ON	hot.idpessoa		=	vi.IDHOTELITEM
                                LEFT JOIN pessoas		gui	ON	gui.idpessoa		=	vi.IDGUIA
                                LEFT JOIN pessoas		mot	ON	mot.idpessoa		=	vi.idMotorista
                                LEFT JOIN Veiculos      vei	ON	vei.IDVEICULO		=	vi.IDVEICULO
                                LEFT JOIN TipoTransfer	ttf	ON	ttf.idTipoTransfer  =   vi.idTipoTransfer
                                WHERE	IDVENDA = {0}
                                order by idseqitens asc


            ", idVenda);

            return executaQuerySqlListDynamic(sql, fechaconexao);
        }

        /// <summary>
        /// Reads the six entry-type columns and the six justification columns of a single item. An
        /// unknown id gives an empty list.
        /// </summary>
        public List<Dictionary<string, object>> BuscarJustificativaItem(int item, bool fechaConexao = false)
        {
            string sql = string.Format(@"
                    SELECT	tipoEntradaADT,
				            tipoEntradaCHD,
				            tipoEntradaINF,
				            tipoEntradaSNR,
				            tipoEntradaRED,
				            tipoEntradaFREE,
				            justificativaADT,
				            justificativaCHD,
				            justificativaINF,
				            justificativaSNR,
				            justificativaRED,
				            justificativaFREE
                    FROM	VendaItens 
                    WHERE	iditem = {0}
            ", item);

            return executaQuerySqlListDynamic(sql, fechaConexao);
        }

        /// <summary>
        /// Recomputes a sale's net pricing so that discounted adults become a separate RED group.
        /// As an example, take 3 adults with 1 discounted at a net adult rate of 100, and 2
        /// children at net 50 with a discount of 10. NRED is 1 and NOVOADT is 2. NOVOTOTALNET is
        /// (50 − 10) × 2 + 100 × (3 − 1) = 80 + 200 = 280. The NOVONTARIFA* columns are each tariff
        /// minus its discount. The RED net rate is the adult net rate minus the adult discount.
        /// When NADT is 0, the adult term and NOVOADT are both 0.
        /// </summary>
        public List<Dictionary<string, object>> CopiaVendaNovoLayout(int idVenda, bool fechaConexao = false) 
        {
            string sql = string.Format(@"
SELECT VM.FLRECEPTIVO, VI.IDVENDA,IDSEQITENS,IDSERVICO,VI.FREE,VI.NADT,VI.NCHD,VI.NCOLO,VI.NMIDADE,
QTDADTDESCONTO,QTDCHDDESCONTO,QTDMIDESCONTO,QTDCOLODESCONTO,
NTOTALITEM,
NTOTALNET,
NTARIFANETADT, 
NTARIFANETCHD,
NTARIFANETMIDADE,
NTARIFANETCOLO,
NTARIFANETREDBASE,
VLREDVENDABASEMO,
VLNETCHDDESCONTO,
VLNETCOLODESCONTO,
VLNETMIDESCONTO,

NOVOTOTALNET = ((
((NTARIFANETCHD-VLNETCHDDESCONTO)* VI.NCHD)+
((NTARIFANETCOLO-VLNETCOLODESCONTO)* VI.NCOLO)+
((NTARIFANETMIDADE-VLNETMIDESCONTO)* VI.NMIDADE)))
+
CASE WHEN VI.NADT = 0 THEN 0 ELSE 
(NTARIFANETADT*(VI.NADT-QTDADTDESCONTO)) END,

NRED=QTDADTDESCONTO,
NOVOADT= CASE WHEN VI.NADT = 0 THEN 0 ELSE (VI.NADT-QTDADTDESCONTO) END,
NOVONTARIFANETRED = (NTARIFANETADT-VLNETADTDESCONTO), 
NOVONTARIFANETCHD=NTARIFANETCHD-VLNETCHDDESCONTO,
NOVONTARIFANETMIDADE=NTARIFANETMIDADE-VLNETMIDESCONTO,
NOVONTARIFANETCOLO=NTARIFANETCOLO-VLNETCOLODESCONTO,

NOVONTARIFAVENDARED = (NTARIFAADT-VLADTDESCONTO),
NOVONTARIFAVENDACHD=NTARIFACHD-VLCHDDESCONTO,
NOVONTARIFAVENDAMIDADE=NTARIFAMIDADE-VLMIDESCONTO,
NOVONTARIFAVENDACOLO=NTARIFACOLO-VLCOLODESCONTO


FROM VENDAITENS VI
JOIN VENDAMES VM ON VM.IDVENDA = VI.IDVENDA
WHERE  VI.IDVENDA = {0}
ORDER BY IDVENDA DESC, IDSEQITENS ", idVenda);

            // fechaConexao is not forwarded here; the runner is called with the SQL alone.
            return executaQuerySqlListDynamic(sql);
        }

        /// <summary>
        /// Reports whether any item linked to the pax through VendaPax already has a schedule.
        /// COUNT of idescala with the IS NOT NULL filter gives 0 when none do, so the result is
        /// false. An unknown pax also yields false.
        /// </summary>
        public bool ValidarPaxTemEscala(int idpaxreceptivo)
        {
            string sql = string.Format(@"
                    SELECT	COUNT(vi.idescala) escala 
                    FROM 	VendaItens vi
				            JOIN VendaPax vp ON vp.iditem = vi.iditem
                    WHERE 	vp.idPaxReceptivo = {0}	AND
				            vi.IDESCALA IS NOT NULL
                ", idpaxreceptivo);

            return Convert.ToInt32(executaEscalar(sql)) > 0;
        }
    }
}
