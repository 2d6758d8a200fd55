/*
 * Builds and runs SQL Server queries over VendaItens: a per-sale profitability summary, item
 * lookups from comma-separated id lists, voucher validation that marks an item as validated, a
 * month-by-month report restricted to a top-ten ranking, an affiliate reserve amount and the
 * transfer-in listing. Most text arguments are put inside quoted SQL literals after EscaparAspas
 * doubles their single quotes, and integer arguments are formatted straight into the text. The
 * queries go through the inherited executaQuerySqlList, executaEscalar and executaNaoQuery.
 * montarSqlMesaMes is the exception: it runs its ranking query itself but returns the main report
 * query as text for the caller to execute.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web.Http;

namespace Seguranca
{
    public partial class cVendaItensReceptivo: cGeradorSql
    {
        /// <summary>
        /// Doubles every single quote, so the value can sit inside a '...' SQL literal without
        /// ending it early. For example, O'Hara becomes O''Hara. A null value stays null, and
        /// string interpolation then inserts nothing between the quotes.
        /// </summary>
        private static String EscaparAspas(String valor)
        {
            return valor?.Replace("'", "''");
        }

        /// <summary>
        /// Returns one row of sale totals. With no items, the outer ISNULLs still give a single row
        /// of zeros, with itens at 0 and perrentabilidade at 0. fechatransacao is passed through as
        /// the second argument of executaQuerySqlList.
        /// </summary>
        public List<Dictionary<String, String>> CalcularRentabilidadeVendaReceptivo( object IDVENDA, Boolean fechatransacao = true)
        {
            // IDVENDA can be any object. Its string form is escaped and quoted once here and then
            // used for all six placeholders, so the id is compared as a literal.
            string venda = "'" + EscaparAspas(Convert.ToString(IDVENDA)) + "'";
            // The inner query sums the stored per-unit values times NQUANTIDADE, and the outer
            // query derives the results from those sums. perrentabilidade = (lucratividade -
            // totalemissor) * 100 / totalvenda. For example, profit 300, emissor 50 and sale 1000
            // give 25.00. totalpagodireto leaves out categories A and H, whose direct payment
            // CalcularTotaisItem already takes off the stored net. totalpagodiretoloja only counts
            // payment methods with flpgtofornecedor = 1. TOTALCARTAOEXTRA is always 0.
            string sql = string.Format(@"
                SELECT  itens,
                        totalvenda,
                        totalpagodireto,
                        totalrepasse,
                        totalfornecedor-totalpagodireto totalfornecedor,
                        totaldespesa,
                        totalemissor,
                        totalvenda - totalrepasse AS totalcliente,
                        lucratividade AS resultado,
                        lucratividade - totalemissor AS resultadoliquido,
                        totalpagodiretoloja,
                        totalpagodireto - totalpagodiretoloja AS diretoFornecedor,
                        TOTALFATURADO,
                        TOTALEXTRA,
                        TOTALCARTAOEXTRA,
                        CASE
                            WHEN totalvenda = 0 THEN 0 
                            ELSE CAST(((lucratividade- totalemissor) * 100) / totalvenda AS NUMERIC(10,2))
                        END AS perrentabilidade
                FROM    (
                            SELECT  count(idvenda) itens,
							        ISNULL(SUM(ISNULL(NLUCROVENDA*NQUANTIDADE, 0)), 0) AS lucratividade,	
                                    ISNULL(SUM(ISNULL(NTOTALITEM, 0)), 0) AS totalvenda,		
                                    ISNULL(SUM(ISNULL(NTOTALREPASSE, 0)),0) AS totalrepasse,								
                                    ISNULL(SUM(ISNULL(NTOTALNET, 0)), 0) AS totalfornecedor,
                                    ISNULL(SUM(ISNULL(NVALORIRRF, 0)) + SUM((ISNULL(NADICBONUS, 0) + ISNULL(NADICBRINDES, 0) + ISNULL(NADICDESPESA, 0) +  
                                    ISNULL(VLGUIA, 0)  + ISNULL(VLESTACIONAMENTO, 0) + ISNULL(NTAXAPROVISAO, 0) + ISNULL(VLRESGATE, 0) + ISNULL(VLPARADA, 0)) +
                                    (ISNULL(NTAXACCEMPRESA, 0) + ISNULL(NTAXAANTECCCEMPRESA, 0) + ISNULL(NCOMISSAOPROMOTOR, 0)) * ISNULL(NQUANTIDADE, 0)), 0) AS totaldespesa,
                                  
                                    ISNULL(
                                    SUM(ISNULL(NCOMISSAOEMISSOR, 0) * ISNULL(NQUANTIDADE, 0)) + SUM(ISNULL(NCOMISSAOPROMOTOR, 0) * ISNULL(NQUANTIDADE, 0)) + SUM(ISNULL(NCOMISSAOCOMERCIAL, 0) * ISNULL(NQUANTIDADE, 0))
                                    , 0) AS totalemissor,
                                    
                                    (SELECT ISNULL(SUM(ISNULL(case when s.dscateg='A' then 0 when s.dscateg='H' then 0 else NPAGODIRETO end, 0)), 0)  FROM  vendaitens vii JOIN Servicos s on s.idservico= vii.idservico 
									WHERE vii.idvenda = {0} and (0=0) ) AS totalpagodireto,
                                    (SELECT ISNULL(SUM(ISNULL(NPAGODIRETO, 0)), 0)  FROM  vendaitens vii JOIN FORMAPAGAMENTO fp on fp.idformapagamento = vii.NFORMAPAGAMENTO
                                     WHERE vii.idvenda = {1} AND fp.flpgtofornecedor = 1) AS totalpagodiretoloja,
                                    (SELECT	    ISNULL(SUM(NTOTALITEM-NPAGOCCCREDITO-NPAGODIRETO), 0)    FROM	VendaItens WHERE	TIPOVENDA = 'FATURADO'  AND idvenda = {2}) TOTALFATURADO,
                                    (SELECT 	ISNULL(SUM(NTOTALITEM-NPAGOCCCREDITO-NPAGODIRETOMO), 0)    FROM	VendaItens WHERE	TIPOVENDA = 'EXTRA'     AND idvenda = {3}) TOTALEXTRA,
                                    0 TOTALCARTAOEXTRA
                                    --(SELECT     ISNULL(sum(NPAGOCCCREDITO), 0)  FROM    VendaItens WHERE    TIPOVENDA = 'EXTRA'     AND idvenda = {4}) TOTALCARTAOEXTRA ,                                        
                            FROM    VendaItens
                            WHERE   IDVENDA     = {5}
                        ) AS calculaRentabilidade",
                venda, venda, venda, venda, venda, venda);
            // Every column comes back as a string in the single dictionary of the list.
            return this.executaQuerySqlList(sql, fechatransacao);

        }


        /// <summary>
        /// Takes a comma-separated id list, which dbo.fnSplit turns into rows whose item column is
        /// matched against IDITEM. The inner join with Servicos drops any item without a matching
        /// service, so the result can be shorter than the list.
        /// </summary>
        public List<Dictionary<String, String>> RetornarDadosDosItens( String idItem)
        {
            string sqlDadosServico = $@"
                    SELECT  vi.IDITEM, vi.IDVENDA, vi.IDSEQITENS, s.dsNome servico, s.idservico
                    FROM    VendaItens vi
                            JOIN	Servicos s	ON	s.idservico = vi.IDSERVICO
                    WHERE  	vi.IDITEM IN (select item from dbo.fnSplit('{EscaparAspas(idItem)}', ','))
                ";
            return executaQuerySqlList(sqlDadosServico, false);
        }

        /// <summary>
        /// Reports whether any item of the sale has a non-null IDESCALA. It counts rows and does
        /// not list them.
        /// </summary>
        public Boolean ItemTemEscala(Int32 idVenda)
        {
            string sql = string.Format (@"
                    SELECT 	COUNT(idvenda)
                    FROM    VendaItens
                    WHERE	idvenda = {0} AND
                            NOT IDESCALA IS NULL
                ", idVenda);

            // A count of 1 or more gives true. A sale with no items gives 0 and so false.
            return Convert.ToInt32(executaEscalar(sql, false)) > 0;
        }

        public List<Dictionary<String, String>> DadosDosItens( String itens)
        {
            // Style 103 formats dataApresentacao as dd/mm/yyyy text.
            string sqlDadosServico = $@"
                    SELECT	vi.idVenda, 
                            vi.idItem, 
                            vi.idSeqItens, 
                            convert(varchar(10), vi.dataApresentacao, 103) dataApresentacao, 
                            vi.horaApresentacao,
                            idEscala,
                            dscateg categoria,
                            vi.qrCode				 
                    FROM    (select	*	from dbo. fnSplit('{EscaparAspas(itens)}', ',') ) itens
                            JOIN	VendaItens vi ON	vi.IDITEM	= itens.item
                            JOIN	Servicos    s ON	s.IdServico = vi.IDSERVICO				
                    WHERE   s.dsCateg   = 'I' AND
                            vi.qrCode is null
                ";
            return executaQuerySqlList(sqlDadosServico, false);
        }

        /// <summary>
        /// Validates a voucher once. The row must match sale, item, schedule and sequence, and must
        /// join a principal pax (flPrincipal = 'SIM'). The given key must equal the stored guid.
        /// Only then is voucherValidado set to 1 and the validation time stamped. The arguments are
        /// formatted as idVenda, idItem, escala, idSeqItens, which is why {2} is the schedule and
        /// {3} the sequence.
        /// </summary>
        public List<Dictionary<String, String>> ValidarVoucher(Int32 idVenda, Int32 idItem, Int32 idSeqItens, Int32 escala, String chave)
        {
            string sqlDadosServico = string.Format(@"
                SELECT  vi.IDVENDA venda,				
                        vi.IDITEM voucher, 
                        vi.IDSEQITENS sequencia,  
                        vi.guid chave,
                        p.nmPax pax,
                        CASE voucherValidado
                                WHEN 0 THEN 0 ELSE	1
                        END voucherValidado
                FROM	VendaItens vi
                        JOIN	paxReceptivo	p ON p.idVenda	= vi.IDVENDA and p.flPrincipal = 'SIM'
                WHERE   vi.idvenda 	    = {0}      AND
                        vi.IDITEM		= {1}       AND
                        vi.idescala	    = {2}       AND
                        vi.IDSEQITENS   = {3}
            ",idVenda, idItem, escala, idSeqItens);

            // The CASE maps 0 to 0 and every other value to 1. A NULL voucherValidado matches no
            // WHEN and also reads as 1, so it is treated as already validated.
            List<Dictionary<String, String>> dados = executaQuerySqlList(sqlDadosServico, false);

            if (dados.Count > 0)
            {
                // Only the first row is checked. The key comparison is an exact, case-sensitive
                // string match. A wrong key and an already validated voucher both end in the same
                // exception below.
                if (chave == dados[0]["chave"] && dados[0]["voucherValidado"] == "0")
                {
                    sqlDadosServico = string.Format(@"
                        UPDATE	VendaItens 
                        SET     voucherValidado	= 1,
                                dataValidacao   = GETDATE()
                        WHERE	idvenda		= {0}	    AND
                                idItem		= {1}	    AND
                                idescala	= {2}      AND
                                IDSEQITENS	= {3}
                    ",idVenda, idItem, escala, idSeqItens);

                    // The update uses the same four keys as the lookup, so every matching row is
                    // marked. It runs without closing the connection.
                    executaNaoQuery(sqlDadosServico, false);
                }
                else
                {
                    throw new Exception("Voucher já foi utilizado");
                }
            }
            else
            {
                throw new Exception("Voucher Não foi localizado");
            }

            // The returned rows are the ones read before the update, so voucherValidado still
            // shows "0".
            return dados;
        }


        /// <summary>
        /// Assembles a monthly report query: one column pair (Campo3, Campo4) for the chosen
        /// grouping, month and year of the emission date, and a TotalRetorno sum. Rows are limited
        /// to the ten grouping keys with the highest total. The agrupar codes are 1 state and state
        /// region, 15 service, 9 client, 10 provider name, 11 supplier group, 12 emissor, 13
        /// requester and 14 commercial person.
        /// </summary>
        public string montarSqlMesaMes( string idperiodoinicial,
                                        string idperiodofinal,
                                        string idempresa,
                                        string idCliente,
                                        string idFornecedor,
                                        int idPacote,
                                        string Agrupador,
                                        int    qualPeriodo,
                                        string idEmissor,
                                        String  idServico,
                                        string   idnacint,
                                        String   nmiata,
                                        String   idCidade,
                                        String   cidadesDestinos,
                                        String   regiaoBrasil,
                                        String   regiaoEstado,
                                        String   idEstado,
                                        String   vendasPortal,
                                        String QualServico,
                                        String agrupar,
                                        string nomeGrafico
            )
        {
        // filtro is fixed at "0", so TotalRetorno always sums ntarifanet * nquantidade.
        string filtro = "0";
       
            string sqlMesaMes = " ";
            string sqlGroup = " ";
            string sqlOrderBy = " ";
            String topIDS = "";
            String whereIn = "";
            string valorTotal = "";
            string filtroPeriodo = "";
            string Quantidade = "10";
            // lTodosMeses is fixed at 1, so every query selects and groups by company, and the
            // unidades join is added further down.
            Int32 lTodosMeses = 1;
            if (lTodosMeses == 0)
            {
                sqlMesaMes = " Select 0 idEmpresa ,  cast('''' as varchar(80)) as  NomeEmpresa, ";
                sqlGroup = " Group by ";
                sqlOrderBy = " Order by ";
            }
            else
            {
                sqlMesaMes = " Select m.idEmpresa , em.nmunidade as NomeEmpresa, ";
                sqlGroup = " Group by m.idEmpresa, em.nmunidade, ";
                sqlOrderBy = " Order by m.idEmpresa, em.nmunidade, ";
            }

            if (filtro == "0")
            {
                valorTotal = " sum(ntarifanet * nquantidade) as TotalRetorno ";
            }
            else if (filtro == "1")
            {
                valorTotal = " sum(ntarifa * nquantidade) as TotalRetorno ";
            }
            else if (filtro == "2")
            {
                valorTotal = " sum(nlucrovenda * nquantidade) TotalRetorno ";
            }
            
            // qualPeriodo picks the date the period applies to: 1 is the sale emission date, 2 the
            // item check-in date and 3 the item check-out date. 4 ignores the dates and keeps
            // items without a check-out date.
            if (qualPeriodo == 1)
            {
                filtroPeriodo = "  m.ddataemissao between '" + EscaparAspas(idperiodoinicial) + "'  AND  '" + EscaparAspas(idperiodofinal) + "' ";
            }
            else if (qualPeriodo == 2)
            {
                filtroPeriodo = "  i.ddatain between '" + EscaparAspas(idperiodoinicial) + "'  AND  '" + EscaparAspas(idperiodofinal) + "' ";
            }
            else if (qualPeriodo == 3)
            {
                filtroPeriodo = "  i.ddataout between '" + EscaparAspas(idperiodoinicial) + "'  AND  '" + EscaparAspas(idperiodofinal) + "' ";
            }
            else if (qualPeriodo == 4)
            {
                filtroPeriodo = "  (i.ddataout is null and i.ddataout is null) ";
            }

            // In each branch, sqlMesaMes gets the select columns, and sqlGroup and sqlOrderBy get
            // the columns that follow their leading company columns. topIDS ranks the grouping key
            // by the same total, and whereIn holds the start of the matching IN filter. The
            // branches compare agrupar with separate ifs, but the codes differ, so at most one
            // applies.
            if (agrupar == "1")
            {
                sqlMesaMes = sqlMesaMes + "  Cast(cep.dsestado as varchar(80)) as Campo3, \r\n                cast(re.dsNome as varchar(80)) as Campo4, \r\n                cast(month(m.ddataemissao) as int) as Mes, \r\n                cast(year(m.ddataemissao) as varchar(4)) as Ano, " + valorTotal + "  ";
                sqlGroup = sqlGroup + " cep.dsEstado, re.dsNome,  year(m.ddataEmissao),month(m.ddataemissao) ";
                sqlOrderBy = sqlOrderBy + " cep.dsEstado, re.dsNome,  year(m.ddataEmissao),month(m.ddataemissao) ";
                // The ranking uses only the period filter, the exclusion of nsituacao 3 and the
                // unprocessed-sale condition. The client, supplier, service and other filters
                // added later to the main query do not change which ten keys are chosen.
                topIDS = "select top(" + Quantidade + ") cep.dsestado ids, " + valorTotal + " from vendaitens i join vendames m on \r\n                    m.idvenda = i.idvenda and m.nsituacao <> 3 and m.nsituacaoprocessada = 0 \r\n                    join pessoas cli on cli.idpessoa = m.idcliente join cepcidades cid on cid.idcepcidade = cli.idCidade join Estados cep on cep.idestado = cid.IdEstado \r\n                    where " + filtroPeriodo + " group by cep.dsestado order by 2 desc ";
                whereIn = " and cep.dsestado in ";
            }

            if (agrupar == "15")
            {
                sqlMesaMes = sqlMesaMes + "   \r\n                 Cast(i.idServico as varchar(80)) as Campo3, cast(s.dsNome as varchar(80)) as Campo4,\r\n                 cast(month(m.ddataemissao) as int) as Mes, \r\n                 cast(year(m.ddataemissao) as varchar(4)) as Ano , " + valorTotal;
                sqlGroup = sqlGroup + " i.idServico, s.dsNome, year(m.ddataemissao),month(m.ddataemissao) ";
                sqlOrderBy = sqlOrderBy + " s.dsNome, i.idServico, year(m.ddataEmissao),month(m.ddataemissao) ";
                topIDS = "select top(" + Quantidade + ") i.idServico ids, " + valorTotal + " from vendaitens i join vendames m on \r\n                    m.idvenda = i.idvenda and m.nsituacao <> 3 and m.nsituacaoprocessada = 0 \r\n                    where " + filtroPeriodo + " group by i.idservico order by 2 desc ";

                whereIn = " and i.idservico in ";
            }

            if (agrupar == "9")
            {
                sqlMesaMes = sqlMesaMes + "    \r\n                Cast(m.idCliente as varchar(80)) as Campo3, cast(cli.dsRazao as varchar(80)) as Campo4,\r\n                cast(month(m.ddataemissao) as int ) as Mes, \r\n                cast(year(m.ddataemissao) as varchar(4)) as Ano, " + valorTotal + "  ";
                sqlGroup = sqlGroup + " m.IdCliente, cli.dsRazao, year(m.ddataEmissao),month(m.ddataemissao) ";
                sqlOrderBy = sqlOrderBy + "  cli.dsRazao, year(m.ddataEmissao),month(m.ddataemissao) ";
                topIDS = "select top(" + Quantidade + ") m.idcliente ids, " + valorTotal + " from vendaitens i join vendames m on \r\n                    m.idvenda = i.idvenda and m.nsituacao <> 3 and m.nsituacaoprocessada = 0 \r\n                    where " + filtroPeriodo + " group by m.idcliente order by 2 desc ";
                whereIn = " and m.idcliente in ";
            }

            if (agrupar == "10")
            {
                sqlMesaMes = sqlMesaMes + "  \r\n                cast(0 as varchar(80)) as Campo3, Cast(i.dsnomeprestador as varchar(80)) as Campo4,\r\n                cast(month(m.ddataemissao) as int) as Mes,  cast(year(m.ddataemissao) as varchar(4)) as Ano, " + valorTotal + "  ";
                sqlGroup = sqlGroup + " i.dsnomeprestador, year(m.ddataEmissao),month(m.ddataemissao) ";
                sqlOrderBy = sqlOrderBy + " i.dsnomeprestador, year(m.ddataEmissao),month(m.ddataemissao) ";
                topIDS = "select top(" + Quantidade + ") i.dsnomeprestador ids, " + valorTotal + " from vendaitens i join vendames m on \r\n                    m.idvenda = i.idvenda and m.nsituacao <> 3 and m.nsituacaoprocessada = 0 \r\n                    where " + filtroPeriodo + " group by i.dsnomeprestador order by 2 desc ";
                whereIn = " and i.dsnomeprestador in ";
            }

            if (agrupar == "11")
            {
                // Supplier group means the pessoas row referenced by the supplier's idagrupador.
                // Both the ranking and the main query reach it through i.idfornecedor.
                sqlMesaMes = sqlMesaMes + "  \r\n                cast(red.idpessoa as varchar(80)) as Campo3,  Cast(red.dsrazao as varchar(80)) as Campo4,\r\n                cast(month(m.ddataemissao) as int) as Mes,  cast(year(m.ddataemissao) as varchar(4)) as Ano, " + valorTotal + "  ";
                sqlGroup = sqlGroup + " red.dsRazao,red.idpessoa, year(m.ddataEmissao),month(m.ddataemissao) ";
                sqlOrderBy = sqlOrderBy + " red.dsRazao,red.idpessoa ,year(m.ddataEmissao),month(m.ddataemissao)  ";
                topIDS = "select top(" + Quantidade + ") red.idpessoa ids, " + valorTotal + " from vendaitens i join vendames m on \r\n                    m.idvenda = i.idvenda and m.nsituacao <> 3 and m.nsituacaoprocessada = 0 \r\n                    join pessoas f on f.idpessoa = i.idfornecedor join pessoas red on red.idpessoa = f.idagrupador \r\n                    where " + filtroPeriodo + " group by red.idpessoa order by 2 desc ";
                whereIn = " and red.idpessoa in ";
            }

            if (agrupar == "12")
            {
                sqlMesaMes = sqlMesaMes + "  \r\n                Cast(m.idEmissor as varchar(80)) as Campo3, Cast(emi.dsRazao as varchar(80)) as Campo4,\r\n                cast(month(m.ddataemissao) as int) as Mes, \r\n                cast(year(m.ddataemissao) as varchar(4)) as Ano, " + valorTotal + " ";
                sqlGroup = sqlGroup + " m.idemissor, emi.dsRazao, year(m.ddataemissao),month(m.ddataemissao) ";
                sqlOrderBy = sqlOrderBy + "  emi.dsRazao, year(m.ddataemissao),month(m.ddataemissao) ";
                topIDS = "select top(" + Quantidade + ") m.idemissor ids, " + valorTotal + " from vendaitens i join vendames m on \r\n                    m.idvenda = i.idvenda and m.nsituacao <> 3 and m.nsituacaoprocessada = 0 \r\n                    where " + filtroPeriodo + " group by m.idemissor order by 2 desc ";
                whereIn = " and m.idemissor in ";
            }

            if (agrupar == "13")
            {
                sqlMesaMes = sqlMesaMes + "  \r\n                Cast('''' as varchar(80)) as Campo3,  cast(m.dsSolicitante as varchar(80)) as Campo4, \r\n                cast(month(m.ddataemissao) as int) as Mes,  cast(year(m.ddataemissao) as varchar(4)) as Ano, " + valorTotal;
                sqlGroup = sqlGroup + " m.dsSolicitante,  year(m.ddataEmissao),month(m.ddataemissao) ";
                sqlOrderBy = sqlOrderBy + " m.dsSolicitante,   year(m.ddataEmissao),month(m.ddataemissao) ";
                topIDS = "select top(" + Quantidade + ") m.dsSolicitante ids, " + valorTotal + " from vendaitens i join vendames m on \r\n                    m.idvenda = i.idvenda and m.nsituacao <> 3 and m.nsituacaoprocessada = 0 \r\n                    where " + filtroPeriodo + " group by m.dsSolicitante  order by 2 desc ";
                whereIn = " and m.dsSolicitante in ";
            }

            if (agrupar == "14")
            {
                // Only this grouping also returns nomeGrafico, escaped, as a constant nomeGraficos
                // column.
                sqlMesaMes = sqlMesaMes + " \r\n                Cast(com.idpessoa as varchar(80)) as Campo3,  cast(com.dsRAzao as varchar(80)) as Campo4, \r\n                cast(month(m.ddataemissao) as int) as Mes,  cast(year(m.ddataemissao) as varchar(4)) as Ano , " + valorTotal + ",\r\n                '" + EscaparAspas(nomeGrafico) + "' as nomeGraficos";
                sqlGroup = sqlGroup + " com.idpessoa, com.dsrazao, year(m.ddataEmissao),month(m.ddataemissao) ";
                sqlOrderBy = sqlOrderBy + "  com.idpessoa, com.dsrazao, year(m.ddataEmissao),month(m.ddataemissao) ";
                topIDS = @"select top(" + Quantidade + ") com.idpessoa ids, " + valorTotal + @" from vendaitens i 
                    join vendames m on  m.idvenda = i.idvenda and m.nsituacao <> 3 and m.nsituacaoprocessada = 0 
                    join pessoas cli on cli.idpessoa= m.idcliente
                    join usuarios usu on usu.idusuario = cli.idcomercial
                    left outer join pessoas com on com.idpessoa = usu.idpessoa
                    where " + filtroPeriodo + " group by com.idpessoa  order by 2 desc ";
                whereIn = " and com.idpessoa in ";

            }

            // Every join is a left outer join, so the grouping branches above can use any alias
            // (cep, re, red, emi, com, s). The query keeps the same shape whichever grouping is
            // chosen.
            sqlMesaMes = sqlMesaMes + @" from vendaitens i 
left outer join vendames m on m.idvenda = i.idvenda
left outer join pessoas cli on cli.idpessoa= m.idcliente
left outer join pessoas f on f.idpessoa = i.idfornecedor
left outer join pessoas red on red.idpessoa = f.idagrupador
left outer join pessoas emi on emi.idpessoa = m.idEmissor
left outer join usuarios usu on usu.idusuario = cli.idcomercial
left outer join pessoas com on com.idpessoa = usu.idpessoa
left outer join cepcidades cid on cid.idcepcidade= cli.idCidade
left outer join Estados est on est.idestado = cid.IdEstado
left outer join Paises pais on pais.IdPais = est.IdPais
left outer join RegioesBrasil reg on reg.IdRegiaoBrasil = est.IdRegiaoBrasil
left outer join Estados cep on cep.idestado = cid.IdEstado
left outer join regioesestado re on re.idregiaoestado = cid.idregiaoestado
left outer join cepcidades cidPre on ltrim(upper(cidPre.dsCidade)) = ltrim(upper(i.dscidadeprestador))
left outer join Estados estPre on estPre.idestado = cidPre.IdEstado
left outer join Paises paisPre on paisPre.IdPais = estPre.IdPais
left outer join RegioesBrasil regPre  on regPre.IdRegiaoBrasil = estPre.IdRegiaoBrasil
left outer join servicos s on s.idservico = i.idservico ";
            if (lTodosMeses != 0)
            {
                sqlMesaMes = sqlMesaMes + " left outer join unidades em on em.idunidade = m.idempresa ";
            }

            // filtroPeriodo goes last here, so each optional filter below is appended with its own
            // leading AND.
            sqlMesaMes = sqlMesaMes + " WHERE  M.NSITUACAO <> 3 AND M.NSITUACAOPROCESSADA = 0 AND " + filtroPeriodo;

            // For the id filters, an empty string or "0" means no filter. Any other value is
            // escaped and compared as a quoted literal.
            if (idempresa != "" && idempresa != "0")
            {
                sqlMesaMes = sqlMesaMes + "  AND M.IDEMPRESA = '" + EscaparAspas(idempresa) + "' ";
            }

            if (idCliente != "" && idCliente != "0")
            {
                sqlMesaMes = sqlMesaMes + " AND  M.IDCLIENTE = '" + EscaparAspas(idCliente) + "'";
            }

            if (idPacote > 0)
            {
                sqlMesaMes += string.Format(" AND M.IDPACOTE = {0}", idPacote);
            }

            if (idEmissor != "" && idEmissor != "0")
            {
                sqlMesaMes = sqlMesaMes + " AND M.IDEMISSOR = '" + EscaparAspas(idEmissor) + "'";
            }

            if (idFornecedor != "" && idFornecedor != "0")
            {
                sqlMesaMes = sqlMesaMes + " AND i.idfornecedor = '" + EscaparAspas(idFornecedor) + "'";
            }

            if (Agrupador != "" && Agrupador != "0")
            {
                sqlMesaMes = sqlMesaMes + " AND f.idAgrupador = '" + EscaparAspas(Agrupador) + "'";
            }

            if (idServico != "" && idServico != "0")
            {
                sqlMesaMes = sqlMesaMes + " AND i.idservico = '" + EscaparAspas(idServico) + "'";
            }
            // idnacint "2" means both national and international. Any other value filters
            // s.nNacInt.
            if (idnacint != "2")
            {
                sqlMesaMes = sqlMesaMes + " and s.nNacInt = '" + EscaparAspas(idnacint) + "' ";
            }
            if (idCidade != "" && idCidade != "0")
            {
                sqlMesaMes = sqlMesaMes + " and cli.IdCidade = '" + EscaparAspas(idCidade) + "' ";
            }

            // A lone comma counts as empty for the destination filters. Otherwise the text is
            // matched as a substring with LIKE '%...%'.
            if (cidadesDestinos != "" && cidadesDestinos != ",")
            {
                sqlMesaMes = sqlMesaMes + " and upper(i.DSDESTINOHOTEL) like '%" + EscaparAspas(cidadesDestinos) + "%'";
            }

            if (nmiata != "" && nmiata != ",")
            {
                sqlMesaMes = sqlMesaMes + " and upper(i.DSDESTINOS) like '%" + EscaparAspas(nmiata) + "%'";
            }
            if (regiaoBrasil != "" && regiaoBrasil != "0")
            {
                sqlMesaMes = sqlMesaMes + " and est.IdRegiaoBrasil = '" + EscaparAspas(regiaoBrasil) + "' ";
            }
            // QualServico 0 to 4 pick categories A, H, S, O and M. Any other value leaves the
            // category open.
            if (QualServico == "0")
            {
                sqlMesaMes += " and (s.dscateg = 'A')  ";
            }
            if (QualServico == "1")
            {
                sqlMesaMes += " and (s.dscateg = 'H')  ";
            }
            if (QualServico == "2")
            {
                sqlMesaMes += " and (s.dscateg = 'S')  ";
            }
            if (QualServico == "3")
            {
                sqlMesaMes += " and (s.dscateg = 'O')  ";
            }
            if (QualServico == "4")
            {
                sqlMesaMes += " and (s.dscateg = 'M')  ";
            }

            // vendasPortal "0" keeps items whose nImportadorVenda is '0' or null, "1" keeps those
            // where it is set, and other values keep both.
            if (vendasPortal == "0")
            {
                sqlMesaMes += "  and ((i.nImportadorVenda ='0') or (i.nImportadorVenda is null))  ";
            }
            if (vendasPortal == "1")
            {
                sqlMesaMes += "  and i.nImportadorVenda is not null  ";
            }
            // The ranking query runs on a separate instance, with false as its second argument. It
            // runs now, while the assembled main query is only returned.
            cVendaItensReceptivo o = new cVendaItensReceptivo();
            List<Dictionary<string, string>> retornoprec = o.executaQuerySqlList(topIDS, false);
            string idsRecuperadosTopTen = "";
            // Builds a quoted, comma-separated list of the ranked keys. For example, ids 7 and 12
            // become '7','12', and each key is escaped first.
            for (int k = 0; k < retornoprec.Count; k++)
            {
                idsRecuperadosTopTen += "'" + EscaparAspas(retornoprec[k]["ids"]) + "'";
                if (k < retornoprec.Count - 1)
                {
                    idsRecuperadosTopTen += ",";
                }
            }
            // With no ranked keys the filter becomes IN (NULL), which matches no row, so the
            // report comes back empty instead of failing on IN ().
            whereIn = whereIn + "(" + (idsRecuperadosTopTen == "" ? "NULL" : idsRecuperadosTopTen) + ")";
            // whereIn begins with " and", so it joins the WHERE conditions before GROUP BY and
            // ORDER BY.
            return sqlMesaMes + whereIn + sqlGroup + sqlOrderBy;
        }

        /// <summary>
        /// Returns the affiliate reserve amount for one item, or 0.
        /// </summary>
        public decimal calcularReservaValorAfiliados(string NIMPORTADORVENDA, decimal NTOTALITEM, DateTime DDATARESERVA, decimal nTaxaProvisaoRecep)
        {
            decimal NTAXAAJUSTES = 0;
            // Only importer codes containing "AF" qualify. A null or empty code gives 0.
            if (!string.IsNullOrEmpty(NIMPORTADORVENDA) && NIMPORTADORVENDA.Contains("AF"))
            {
                // Reservations made before the fixed cutoff date also give 0.
                if (DDATARESERVA >= Convert.ToDateTime("2022-07-01"))
                {
                    // The amount is total times rate over 100, rounded to 2 places. For example,
                    // total 1000 and rate 5 give 50.00.
                    NTAXAAJUSTES = Decimal.Round(((NTOTALITEM * nTaxaProvisaoRecep) / 100), 2);
                }
            }
            return NTAXAAJUSTES;
        }


        /// <summary>
        /// Busca todos os transfer IN
        /// </summary>
        public List<Dictionary<String, String>> BuscarTrasnferIN(String join, String where, String orderBy)
        {
            // Lists transfer-in (TI) items of sales where nsistema is 1 and nsituacao is below 3.
            // join, where and orderBy are inserted as raw SQL. where must start with AND, because
            // it follows fixed conditions, and orderBy must not be empty. DataApresentacao and
            // HoraApresentacao fall back to the sale's arrival date and time when the item has
            // none. StatusVeiculo is DISPONÍVEL only when the item has neither a vehicle nor a
            // driver.
            string sqlbusca = $@"
                        select	'TRANSFER IN' as Tipo, 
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
                                vm.dDataChegada as Data, 
                                vm.dsHoraChegada as Hora,
                                CASE 
                                    WHEN vi.DATAAPRESENTACAO      IS NULL THEN vm.dDataChegada  ELSE vi.DATAAPRESENTACAO  
                                end as DataApresentacao,
                                CASE 
                                    WHEN vi.HORAAPRESENTACAO IS NULL THEN vm.dsHoraChegada ELSE vi.HORAAPRESENTACAO   
                                end as HoraApresentacao, 				
                                vi.dsTransporteChegada as VooIN,				
                                CONVERT(varchar(10), vm.dDataSaida, 103) DataSaida, 
                                vm.dsHoraSaida HoraSaida, 
                                vm.dsTransporteSaida VooOut,
                                gui.dsrazao + ' - ' + isnull(gui.dsCelular, '') as Guia, 
                                vei.dsveiculo as Veiculo, 
                                vi.dsdescricao1 as Observacao, 
                                dbo.Mapa_Servicos_Trasfer_IN_OUT(vm.idvenda, vi.DATAAPRESENTACAO, 'TI') as Pacote, 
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
                                cli.dsrazao + (select top(1) + ' - ' + isnull(dsTelefone, '')  from paxreceptivo where paxreceptivo.idvenda = vm.idvenda and flprincipal ='SIM') Cliente,
                                CASE WHEN vi.IDVEICULO IS NULL AND vi.idMotorista IS NULL THEN 'DISPONÍVEL' ELSE 'OCUPADO' END as StatusVeiculo,
		                        vei.passageiros,
		                        vei.placa,
		                        vei.anomodelo,
		                        vei.marca,
		                        vei.flativo,
		                        vei.observacao
                    from		vendaitens vi
                                left outer join vendames vm 	on vm.idvenda 			= vi.idvenda
                                LEFT JOIN		pessoas cli		ON cli.idpessoa			= vm.idcliente
                                left outer join servicos ser 	on ser.idservico 		= vi.idservico 
                                left outer join pessoas hot 	on hot.idpessoa 		= vi.idhotelitem
                                left outer join idiomas idi 	on idi.ididioma 		= vm.idIdioma
                                left outer join pessoas gui 	on gui.idpessoa 		= vi.idguia 
                                left outer join veiculos vei 	on vei.idveiculo 		= vi.idveiculo
                                left outer join pessoas guia	on guia.idPessoa 		= vi.IDGUIA
                                left outer join pessoas moto	on moto.idPessoa 		= vi.idMotorista
                                LEFT JOIN statusservicos sta	ON sta.idstatusservico  = vi.IDSTATUSSERVICO
                                LEFT JOIN TipoTransfer tt		on tt.idTipoTransfer	= vi.idTipoTransfer
                                {join}
                    where		vm.nsistema = 1 
                                and ser.dsCateg = 'TI'
                                and vm.nsituacao < 3				                
                                {where}
                    ORDER BY {orderBy}
                    ";
            // Unlike most queries here, this one passes true as the second argument of
            // executaQuerySqlList.
            return executaQuerySqlList(sqlbusca, true);
        }
    }
}
