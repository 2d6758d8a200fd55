/*
 * Reads supplier closing data (fechamento de fornecedor) from SQL Server and turns each row into a
 * DadosFechamentoFornecedor record, alongside a few supplier lookups and invoice checks. Most
 * loaders either call the FECHAMENTOFORNECEDOR stored procedure with values formatted into a text
 * batch, or build a SELECT by joining clause strings, and then run it through the inherited
 * executaQuerySql. Procedure results go through montarListaDadosFechamentos, which maps columns,
 * adds commission to amounts due under one commission mode and reshapes ticket and locator text
 * per company layout. The hand-built query maps its own rows inline with the same status labels.
 * String inputs pass through escaparSql before being placed inside quotes, and a transaction given
 * to the constructor is stored in inherited fields together with its connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Seguranca
{
    /// <summary>
    /// Supplier data access built on cGeradorSql; every query here runs through the inherited
    /// executaQuerySql, executaQuerySqlList or executaQuerySqlListDynamic helpers.
    /// </summary>
    public class cFornecedor : cGeradorSql
    {
        /// <summary>
        /// One flattened closing row for a single passenger of a sale item; decimals default to 0,
        /// and strings end up empty or null depending on which loader fills them.
        /// </summary>
        public class DadosFechamentoFornecedor
        {
            /// <summary>
            /// Composite key "idvenda-idseqitens-idseqpax", so 1520, 2 and 1 give "1520-2-1"; a
            /// DBNull part becomes an empty segment because DBNull.ToString returns an empty
            /// string.
            /// </summary>
            public string idVendaIdSeqIdPax;
            public string Filial;
            public decimal idempresa;
            public string Localizador;
            public string Etickt;
            /// <summary>
            /// Filled only by montarListaDadosFechamentos, from the procedure's dstipoPassagem
            /// column.
            /// </summary>
            public string dstipoPassagem;
            /// <summary>
            /// Drives dsStatusFornecedor: 0 Não conferido, 1 Pago, 2 Conferido, 3 Comissão
            /// pendente; any other value leaves the label empty.
            /// </summary>
            public int nstatusfornecedor;
            public decimal idfornecedor;
            public string NomeFornecedor;
            public decimal idPrestador;
            public string dsnomePrestador;
            public decimal idvenda;
            public decimal idseqitens;
            public decimal idseqpax;
            /// <summary>
            /// Typed as Object, but the loaders store a dd/MM/yyyy string here, or an empty string
            /// when the column is DBNull.
            /// </summary>
            public Object DataEmissao;
            public string NomeMoeda;
            public string NomePax;
            public int idVendaPax;
            /// <summary>
            /// idFatAgrupada, idFatAgrupadaComissao and PgtoCliente are filled only from procedure
            /// results; the hand-built query leaves them at 0.
            /// </summary>
            public decimal idFatAgrupada;
            public decimal idFatAgrupadaComissao;
            public decimal PgtoCliente;
            public decimal PagoDireto;
            public decimal CambioFornec;
            public decimal TarifaMoeda;
            public decimal Tarifa;
            public decimal TaxaDu;
            public decimal Taxas;
            public decimal ComissaoOver;
            public decimal Comissao;
            public decimal TaxaAdm;
            public decimal TotalComissao;
            public decimal ValorNet;
            public decimal nTotalPago;
            /// <summary>
            /// Holds the raw database value of dDataPagto, or an empty string when DBNull; unlike
            /// the other dates it is not formatted.
            /// </summary>
            public Object dDataPagto;
            public decimal PrePagto;
            /// <summary>
            /// Amount still due; montarListaDadosFechamentos adds TotalComissao under commission
            /// mode 1 for unpaid rows, and the hand-built loader switches to the conferred value
            /// once the status is neither 0 nor 1.
            /// </summary>
            public decimal Apagar;
            public string dsFaturaConferencia;
            /// <summary>
            /// dd/MM/yyyy text of dDataConferencia, or empty when that column is DBNull.
            /// </summary>
            public string dtConferencia;
            public decimal ValorNetOrigem;
            public string SituacaodaVenda;
            public string Vencimento;
            public string DataIn;
            public string DataOut;
            public string Acompanhante;
            public string nImportador;
            public int iditem;
            public decimal TotalComissaoOrigem;
            public string dsFaturaFornecedor;
            public decimal ApagarOrigem;
            public string dsStatusFornecedor;
            public string confetidoPor;
            public string desconferidoPor;
            public decimal vlconferido;
            public decimal CambioCompra;
            /// <summary>
            /// Filled only by montarListaDadosFechamentos, from ApagarRecalculado plus
            /// TotalComissaoOrigem under commission mode 1.
            /// </summary>
            public decimal ApagarRecalculado;
        }


        /// <summary>
        /// Column-mapped properties of a fornecedores row.
        /// </summary>
        public int idfornecedor { get; set; }
        
        public string nmfornecedor { get; set; }

        public string dsemail { get; set; }

        public string nrtelefone { get; set; }

        public string nrfax { get; set; }

        public int idcidade { get; set; }

        public string dsendereco { get; set; }

        public string dsnumero { get; set; }

        public string dsbairro { get; set; }

        public string dssite { get; set; }

        /// <summary>
        /// Default constructor targets the fornecedores table with no transaction, leaving
        /// connection handling to the base class.
        /// </summary>
        public cFornecedor() : base("fornecedores", null, "")
        {
        }

        /// <summary>
        /// Lets the queries of this instance run inside a transaction the caller already opened.
        /// </summary>
        public cFornecedor(SqlTransaction ttransacao) : base("fornecedores")
        {
            if (ttransacao != null)
            {
                // Both inherited fields are set together so the transaction and the connection
                // match; a null transaction keeps whatever the base constructor set up.
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted T-SQL literal, e.g.
        /// D'Avila becomes D''Avila; null stays null, and string.Format then renders it as an empty
        /// string.
        /// </summary>
        private static string escaparSql(string valor)
        {
            return valor?.Replace("'", "''");
        }

        /// <summary>
        /// Runs FECHAMENTOFORNECEDOR with nearly every filter exposed and maps the rows through
        /// montarListaDadosFechamentos; Bsp, TipoPassagem, PagtoIVCC and AtualizarValores are fixed
        /// in the text.
        /// </summary>
        public List<DadosFechamentoFornecedor> carregarFechamentos(string dtInicial, string dtFinal, int idFornecedor, int idServico = 0, int idVenda = 0, int idpac_eve = 0, int idFilial = 0, int idMoeda = 0, int aberFech = 0, int qualperiodo = 0, decimal cambio = 0, int NdigBilhete = 0, int nFormaRecComissao = 0, string dsFatura = "", int ordem = 0, string leyoutEmpresa = "", string QualLocalizador = "")
        {
            // The batch starts with the procedure name, which SQL Server runs as an implicit EXEC
            // only because it is the first statement; each yyyy-mm-dd note is a T-SQL comment
            // ending at its line break, so it does not swallow the next parameter.
            string query = @"
                        FECHAMENTOFORNECEDOR
                        @DataInicial = N'{0}',--yyyy-mm-dd
                        @DataFinal = N'{1}',--yyyy-mm-dd
                        @Fornecedor = {2},
                        @Servico = {3},
                        @Venda = {4},
                        @Pacote = {5},
                        @Filial = {6},
                        @Moeda = {7},
                        @AberFech = {8},
                        @Bsp = 2,
                        @TipoPassagem = N'T',
                        @QualPeriodo = {9},
                        @PagtoIVCC = 2,
                        @Cambio = {10},
                        @NdigBilhete = {11},
                        @ComissaoDepois = {12},
                        @AtualizarValores = 0,
                        @FaturaConferencia = '{13}',
                        @QualOrdem = {14}";
            // Arguments fill the placeholders in order; cambio prints with the current culture and
            // any comma becomes a point, so 5,25 under a Brazilian culture is sent as 5.25. Only
            // the dates and the fatura are escaped, as only they sit inside quotes.
            query = string.Format(query, escaparSql(dtInicial), escaparSql(dtFinal), idFornecedor, idServico, idVenda, idpac_eve, idFilial, idMoeda, aberFech, qualperiodo, cambio.ToString().Replace(",", "."), NdigBilhete, nFormaRecComissao, escaparSql(dsFatura), ordem);
            var result = executaQuerySql(query, false);
            // nFormaRecComissao is used twice: as @ComissaoDepois for the procedure and again
            // while mapping, to add commission to the amounts due.
            return montarListaDadosFechamentos(result, leyoutEmpresa, idFornecedor, QualLocalizador, nFormaRecComissao); 
        }

        /// <summary>
        /// Narrower overload of the same procedure call: Venda, Filial, Cambio and NdigBilhete are
        /// sent as 0, and the placeholder numbers follow this overload's argument order rather than
        /// the SQL parameter order.
        /// </summary>
        public List<DadosFechamentoFornecedor> carregarFechamentos(string dtInicial, string dtFinal, int idFornecedor, string dsFatura = "", int aberFech = 0, int idServico = 0, int qualperiodo = 0, int ordem = 0, int idMoeda = 0, int idpac_eve = 0, int nFormaRecComissao = 0, string leyoutEmpresa = "", string QualLocalizador = "")
        {
            string query = @"
                        FECHAMENTOFORNECEDOR
                        @DataInicial = N'{0}',--yyyy-mm-dd
                        @DataFinal = N'{1}',--yyyy-mm-dd
                        @Fornecedor = {2},
                        @Servico = {5},
                        @Venda = 0,
                        @Pacote = {9},
                        @Filial = 0,
                        @Moeda = {8},
                        @AberFech = {4},
                        @Bsp = 2,
                        @TipoPassagem = N'T',
                        @QualPeriodo = {6},
                        @PagtoIVCC = 2,
                        @Cambio = 0,
                        @NdigBilhete = 0,
                        @ComissaoDepois = {10},
                        @AtualizarValores = 0,
                        @FaturaConferencia = '{3}',
                        @QualOrdem = {7}";
            // Example of the shuffled mapping: argument 3, the escaped fatura, fills
            // @FaturaConferencia, while argument 5, idServico, fills @Servico.
            query = string.Format(query, escaparSql(dtInicial), escaparSql(dtFinal), idFornecedor, escaparSql(dsFatura), aberFech, idServico, qualperiodo, ordem, idMoeda, idpac_eve, nFormaRecComissao);
            var result = executaQuerySql(query, false);
            return montarListaDadosFechamentos(result, leyoutEmpresa, idFornecedor, QualLocalizador, nFormaRecComissao);
        }

        /// <summary>
        /// Builds the closing query in C# instead of calling the procedure, filtering by period,
        /// fatura, supplier, service, package, branch, currency, ticket type, payment kind and free
        /// text, then maps rows inline. aberFech picks the source: 0 open passengers, 2, 4 and 6
        /// conference rows, 3 passenger rows, while 1 replaces the whole statement with a payments
        /// query.
        /// </summary>
        public List<DadosFechamentoFornecedor> carregarFechamentosporPesquisarTabConferencia_reservar19_04_2025(string dtInicial, string dtFinal, int idFornecedor, string dsFatura = "", int aberFech = 0, int idServico = 0, int qualperiodo = 0, int ordem = 0, int idMoeda = 0, int idpac_eve = 0, int nFormaRecComissao = 0, string dsPesquisar = "", string radioPesquisar = "", int idFilial = 0, string TipoPassagem = "T", int PagtoIVCC = 2)
        {
            // Inputs are escaped once up front because they are concatenated into quoted literals
            // in several clauses below.
            dtInicial = escaparSql(dtInicial);
            dtFinal = escaparSql(dtFinal);
            dsFatura = escaparSql(dsFatura);
            dsPesquisar = escaparSql(dsPesquisar);
            TipoPassagem = escaparSql(TipoPassagem);
            var stm = "@";
            string sql1, PesqOpFat, PesqOpTra, where2, sql2, ordenacao;
            int idvenda = 0;
            int PesqOpHot;
            int PesqAbeFec = 2;
            string campoOrdem = "";
            // ordem 0 to 7 picks the sort: even values ascending, odd descending, over ticket,
            // locator, passenger name and sale id in pairs; any other value leaves campoOrdem
            // empty.
            if (ordem == 0)
            {
                campoOrdem = "  dsbilhetelocinicial ";
            }
            else if (ordem == 1)
            {
                campoOrdem = "  dsbilhetelocinicial desc";
            }
            else if (ordem == 2)
            {
                campoOrdem = " Localizador  ";
            }
            else if (ordem == 3)
            {
                campoOrdem = " Localizador desc";
            }
            else if (ordem == 4)
            {
                campoOrdem = " NomePax ";
            }
            else if (ordem == 5)
            {
                campoOrdem = " NomePax desc ";
            }
            else if (ordem == 6)
            {
                campoOrdem = " idvenda ";
            }
            else if (ordem == 7)
            {
                campoOrdem = " idvenda desc ";
            }
            PesqOpHot = 0;
            string cat = "";
            if (PesqAbeFec == 0)
            {
                cat = "-FAB-";
            }
            // Column list shared by every source; nsituacao codes 0 to 3 become PRO, RAS, APR and
            // CAN, anything else X.
            sql1 = @" Select isnull(f.nFormaRecComissao,0) nFormaRecComissao, i.iditem, case nsituacao when 0 then 'PRO' when 1 then 'RAS' when 2 then 'APR' when 3 then 'CAN' else 'X' end as SituacaodaVenda, p.dsfaturaconferencia as dsFaturaConferencia, cast(p.dsFaturaFornecedor as varchar(50)) dsFaturaFornecedor, p.dDataConferencia, m.idempresa,i.dslocalizadorhotel as Localizador, " + "  i.nimportadorvenda as nImportador, p.dsbilheteLocInicial as Etickt, " + @"i.dvencimentofornecedor as vencimento,i.ddatain,i.ddataout, p.nstatusfornecedor, i.idfornecedor, f.dsrazao as NomeFornecedor, ";
            if (PesqOpHot == 0)
            {
                sql1 = sql1 + @"i.idPrestador, i.dsnomePrestador, ";
            }
            else
            {
                sql1 = sql1 + @"i.idfornecedor as idPrestador, f.dsrazao as dsnomePrestador, ";
            }
            // Passenger name is built as sobrenome / nome, the same order the nomepax search
            // splits on.
            sql1 = sql1 + " e.dsrazao as nomeemissor,em.nmunidade as Filial, c.dsrazao as nomecliente, m.dssolicitante,m.idvenda, i.idseqitens, p.idseqpax,  i.DDATAEMISSAOITEM as DataEmissao, mc.dsSimbolo as MoedaCobr,\r\nmo.dsSimbolo as NomeMoeda,  p.dsSobrenome + ' / ' + p.dsnome as NomePax,p.idVendaPax,   ";
            // Money columns use the charged-currency (COB) values; PagoDireto and ValorNet are
            // divided by npax to give one passenger's share.
            sql1 = sql1 + @" isnull(i.idmoedacob,0) as MoedaCobranca, ncambiofornecedor as CambioFornec, 0 as CambioCompra,
 isnull(ntarifaCOB, 0) as Tarifa, isnull(i.idmoeda, 0) as MoedaLancada, cast(isnull(npagodiretoCOB / npax, 0) as numeric(18, 2)) as PagoDireto,
 isnull(ntarifaCOB, 0) as TarifaMoeda, isnull(ntaxaduCOB, 0) as TaxaDu, isnull(ntaxaembarqueCOB + nsegurosCOB + noutrastaxasCOB, 0) as Taxas,
 isnull(ncomissaooverCOB, 0) as ComissaoOver, isnull(ncomissaonormalCOB, 0) as Comissao, isnull(NTAXACCCFCOB, 0) as TaxaAdm,
 isnull(ncomissaoempresaCOB, 0) as TotalComissao,  isnull(ncomissaoempresa, 0) as TotalComissaoOrigem, cast(isnull(ntotalnetCOB / npax, 0) as numeric(18, 2)) as ValorNet, 0 ValorNetOrigem ,  
 0 nTotalPago,  usuc.nmusuario usuarioC,  usud.nmusuario usuarioD,p.dsbilhetelocinicial, ";
            // dDataPagto shows the payment date for paid rows (status 1) and the conference date
            // otherwise.
            sql1 = sql1 + @" 0 ApagarOrigem,  cast((NVALORPREPAGTOCOB/NPAX) + VLPARCIALCOB as numeric(15, 2)) as PrePagto, case when p.nstatusfornecedor = 1 then p.dtPagamento else  p.dDataConferencia end as dDataPagto, ";
            // vlconferidocob is what row mapping shows as Apagar once status is neither 0 nor 1;
            // under aberFech 3 it is the company commission, otherwise the conferred amount for
            // status 2 rows and 0 for the rest.
            if (aberFech == 3)
            {
                sql1 = sql1 + " i.NCOMISSAOEMPRESACOB vlconferidocob,   ";
            }
            else
            {
                sql1 = sql1 + @"case when p.nstatusfornecedor = 2 then p.nvalor  else 0 end as vlconferidocob,   ";
            }
            // apagar is the per-passenger net after pre-payment, minus partial, paid and
            // paid-commission amounts; mode 1 adds the company commission back. Example: net 1000,
            // pre-payment 200, npax 2 gives 400; partial 50 leaves 350, and commission 30 under
            // mode 1 makes 380.
            if (nFormaRecComissao == 1)
            {
                sql1 = sql1 + " cast( ( (ntotalnetCOB-NVALORPREPAGTOCOB)/NPAX)-VLPARCIALCOB-VLPAGOCOB-VLPAGOCOMISSAOCOB+NCOMISSAOEMPRESACOB as numeric(15,2))  as apagar, ";
            }
            else
            {
                sql1 = sql1 + " cast( ( (ntotalnetCOB-NVALORPREPAGTOCOB)/NPAX)-VLPARCIALCOB-VLPAGOCOB-VLPAGOCOMISSAOCOB as numeric(15,2)) as apagar, ";
            }
            // The amount already paid is computed only for aberFech 1 and 3; the other sources
            // report 0.
            if (aberFech == 1 | aberFech == 3)
            {
                sql1 = sql1 + " cast((NVALORPREPAGTOCOB / NPAX) + VLPARCIALCOB + VLPAGOCOB + VLPAGOCOMISSAOCOB as numeric(15, 2)) as vlpago, ";
            }
            else
            {
                sql1 = sql1 + " 0 vlpago, ";
            }
            // 0 as aj closes the column list, since every fragment above ends with a comma.
            sql1 = sql1 + " 0 as aj ";
            PesqOpFat = "";
            if (aberFech == 1 | aberFech == 3)
            {
                PesqOpTra = " from vendapax p ";
            }
            else if (aberFech == 0)
            {
                PesqOpTra = " from vendapax_abertas p  ";
            }
            else if (aberFech == 2 | aberFech == 4 | aberFech == 6)
            {
                PesqOpTra = " from ConferenciaPax p  ";
            }
            // Conference rows reach their item through sale and item sequence, while passenger
            // rows use iditem directly.
            if (aberFech == 1 | aberFech == 3)
            {
                PesqOpFat += " left outer join vendaitens i on i.iditem = p.iditem ";
            }
            else if (aberFech == 0)
            {
                PesqOpFat += " left outer join vendaitens i on i.iditem = p.iditem ";
            }
            else if (aberFech == 2 | aberFech == 4 | aberFech == 6)
            {
                PesqOpFat += " left outer join vendaitens i on i.idvenda = p.idvenda and i.idseqitens = p.idseqitens ";
            }
            // All joins are outer so a passenger row survives missing lookups; the base filter
            // keeps rows whose sale is not from system 1 unless the service category is A or H.
            PesqOpFat += @" left outer join vendames m on m.Idvenda = i.idVenda
left outer join Pessoas e on e.IdPessoa = m.idEmissor
left outer join Pessoas f on f.IdPessoa = i.idfornecedor
left outer join Pessoas c on c.IdPessoa = m.idCliente
left outer join Unidades em on em.idunidade = m.idempresa
left outer join Servicos s on s.idservico = i.idservico
left outer join Moedas Mo on Mo.idmoeda = i.idmoeda
left outer join Moedas Mc on Mc.idmoeda = i.idmoedaCob
LEFT JOIN usuarios usuc on usuc.idusuario = p.idusuarioconferiu 
LEFT JOIN usuarios usud on usud.idusuario = p.idusuariodesconferiu
where (m.nsistema <> 1 or s.dscateg = 'A' or s.dscateg ='H') ";
            // aberFech 6 keeps only situations 1 and 2; every other mode keeps everything except
            // cancelled (3).
            if (aberFech == 6)
            {
                where2 = " and ((m.nSituacao = 1) or (m.nSituacao=2))  ";
            }
            else
            {
                where2 = "and (m.nSituacao<>3)  ";
            }
            // Without a fatura the date range applies to the column chosen by qualperiodo: 0 issue
            // date, 1 supplier due date, 2 check-in, 3 check-out; other values add no date filter.
            // Both bounds are inclusive and are quoted text that SQL Server converts for the
            // comparison.
            if (dsFatura == "" && idvenda == 0)
            {
                if (qualperiodo == 0)
                {
                    where2 = where2 + " and (i.ddataemissaoitem >= '" + dtInicial + "' and i.ddataemissaoitem <= '" + dtFinal + "') ";
                }
                else if (qualperiodo == 1)
                {
                    where2 = where2 + " and (i.dVencimentoFornecedor >= '" + dtInicial + "' and i.dVencimentoFornecedor <= '" + dtFinal + "')";
                }
                else if (qualperiodo == 2)
                {
                    where2 = where2 + " and (i.ddatain >='" + dtInicial + "' and i.ddatain <= '" + dtFinal + "')";
                }
                else if (qualperiodo == 3)
                {
                    where2 = where2 + " and (i.ddataout >= '" + dtInicial + "' and i.ddataout <= '" + dtFinal + "')";
                }
            }
            // In mode 4 a fatura widens the set: rows already on that fatura come back alongside
            // rows whose fatura is null, and the date range still applies.
            if (dsFatura != "" && aberFech == 4)
            {
                where2 = where2 + " and ((p.dsfaturaconferencia = '" + dsFatura + "') or (p.dsfaturaconferencia = '''' or p.dsfaturaconferencia is null)) ";
                if (qualperiodo == 0)
                {
                    where2 = where2 + " and (i.ddataemissaoitem >= '" + dtInicial + "' and i.ddataemissaoitem <= '" + dtFinal + "')";
                }
                else if (qualperiodo == 1)
                {
                    where2 = where2 + " and (i.dVencimentoFornecedor >= '" + dtInicial + "' and i.dVencimentoFornecedor <= '" + dtFinal + "')";
                }
                else if (qualperiodo == 2)
                {
                    where2 = where2 + " and (i.ddatain >= '" + dtInicial + "'  and i.ddatain <= '" + dtFinal + "')";
                }
                else if (qualperiodo == 3)
                {
                    where2 = where2 + " and (i.ddataout >= '" + dtInicial + "'  and i.ddataout <='" + dtFinal + "')";
                }
            }
            // In every other mode a fatura restricts rows to exactly that fatura and no date range
            // is added.
            if (dsFatura != "" && aberFech != 4)
            {
                where2 = where2 + " and (p.dsfaturaconferencia = '" + dsFatura + "') ";
            }
            // Each id filter below is added only for values above zero, so 0 means all.
            if (idFornecedor > 0)
            {
                where2 = where2 + string.Format(" and (i.idFornecedor = '{0}') ", idFornecedor);
            }
            if (idServico > 0)
            {
                where2 = where2 + string.Format(" and (i.idServico = '{0} ') ", idServico);
            }
            if (idpac_eve > 0)
            {
                where2 = where2 + string.Format(" and (m.idPacote = '{0} ') ", idpac_eve);
            }
            if (idFilial > 0)
            {
                where2 = where2 + string.Format(" and (m.idempresa = '{0} ') ", idFilial);
            }
            if (PesqAbeFec == 0)
            {
                where2 = where2 + "  and (f.idcategoria like  '''%'" + cat + "%'''') ";
            }
            if (PesqAbeFec == 1)
            {
                where2 = where2 + "  and (f.idcategoria NOT like  '''%'" + cat + "%'''') ";
            }
            if (idMoeda > 0)
            {
                where2 = where2 + string.Format(" and ((i.idmoedacob = ' {0}')) ", idMoeda);
            }
            if (idvenda > 0)
            {
                where2 = where2 + string.Format(" and (m.idvenda =  '{0}') ", idvenda);
            }

            // sql2 holds the status conditions per mode: 0 needs supplier and commission status
            // both 0, 2 needs both 2, 4 and 6 need either to be 2, and 3 needs supplier status 1
            // with commission 2 when a fatura is given, or commission other than 1 when not.
            sql2 = "";
            if (aberFech == 0)
            {
                sql2 = sql2 + " and ((p.nStatusFornecedor = 0) and (p.nStatusFornecedorComissao = 0)) ";
            }
            if (aberFech == 2)
            {
                sql2 = sql2 + " and ((p.nStatusFornecedor = 2) and (p.nStatusFornecedorComissao = 2)) ";
            }
            if (aberFech == 3 && dsFatura != "")
            {
                sql2 = sql2 + " and ((p.nStatusFornecedor = 1) and (p.nStatusFornecedorComissao = 2)) ";
            }
            if (aberFech == 3 && dsFatura == "")
            {
                sql2 = sql2 + " and ((p.nStatusFornecedor = 1) and (p.nStatusFornecedorComissao <> 1)) ";
            }
            if (aberFech == 4)
            {
                sql2 = sql2 + " and ((p.nStatusFornecedor= 2) or (p.nStatusFornecedorComissao = 2)) ";
            }
            if (aberFech == 6)
            {
                sql2 = sql2 + " and ((p.nStatusFornecedor = 2) or (p.nStatusFornecedorComissao = 2)) ";
            }
            // The ticket-type filter applies only to open passengers (mode 0) and only when a type
            // other than T is asked for.
            if ((TipoPassagem) != "T" & (aberFech == 0))
            {
                where2 = where2 + " and (p.dsTipoPassagem = Cast('" + TipoPassagem + "' as varchar(1))) ";
            }
            // PagtoIVCC 0 keeps items with a direct payment, 1 keeps items paid by other means,
            // and the default 2 adds no filter.
            if (PagtoIVCC == 0)
            {
                where2 = where2 + " and (i.npagoDireto > 0) ";
            }
            if (PagtoIVCC == 1)
            {
                where2 = where2 + " and (i.npagoOutros > 0) ";
            }
            // Each search branch opens two parentheses and closes at most one; the last is added
            // below only if a clause was appended, so a non-numeric idvenda search, which appends
            // nothing, leaves the WHERE as it was.
            if ((dsPesquisar) != "")
            {
                string where2SemPesquisa = where2;
                if (radioPesquisar == "nomepax")
                {
                    // "SURNAME/NAME" splits into surname and first name, both trimmed and both
                    // required; without a slash the text may match either column. The column side
                    // is wrapped in UPPER while the search text goes in as typed.
                    string[] nomesPax = dsPesquisar.Split('/');
                    if (nomesPax.Length > 1)
                    {
                        where2 = where2 + " AND ((UPPER(p.dsNome) LIKE '%" + nomesPax[1].Trim() + "%' AND UPPER(p.dsSobrenome) LIKE '%" + nomesPax[0].Trim() + "%')";
                    }
                    else
                    {
                        where2 = where2 + "AND ((UPPER(p.dsNome) LIKE '%" + dsPesquisar.Trim() + "%' or UPPER(p.dsSobrenome) LIKE '%" + dsPesquisar + "%')";
                    }
                }
                else if (radioPesquisar == "loc")
                {
                    // loc, etick and integrador each do a substring match on locator, ticket and
                    // importer number respectively.
                    where2 = where2 + " and ((i.dsLocalizadorhotel like '%" + dsPesquisar + "%')";
                }
                else if (radioPesquisar == "etick")
                {
                    where2 = where2 + " and  ((p.dsbilhetelocinicial like '%" + dsPesquisar + "%')";
                }
                else if (radioPesquisar == "integrador")
                {
                    where2 = where2 + " and ((i.nimportadorvenda like '%" + dsPesquisar + "%')";
                }
                else if (radioPesquisar == "idvenda")
                {
                    int getIdNrVenda = 0;
                    // The sale-id search is added only when the text parses as an int.
                    if (int.TryParse(dsPesquisar, out getIdNrVenda))
                    {
                        where2 = where2 + " and ((p.idvenda = '" + dsPesquisar + "')";
                    }
                }
                if (where2 != where2SemPesquisa)
                    where2 = where2 + ")";
            }

            // montagem do order by

            ordenacao = "order by ";
            // Mode 4 sorts newest fatura first; otherwise rows are grouped by service provider
            // before campoOrdem applies.
            if (aberFech == 4)
            {
                ordenacao = ordenacao + " dsfaturaconferencia desc," + campoOrdem + " "; //passar coluna por ordem crescente ou decrescente
            }
            else if (PesqOpHot == 0)
            {
                ordenacao = ordenacao + "  idprestador,  dsnomeprestador, " + campoOrdem;
            }
            else
            {
                ordenacao = ordenacao + campoOrdem + " ";
            }

            PesqOpTra = "";
            if (aberFech == 1 | aberFech == 3)
            {
                PesqOpTra = " from vendapax p ";
            }
            else if (aberFech == 0)
            {
                PesqOpTra = " from vendapax_abertas p  ";
            }
            else if (aberFech == 2 | aberFech == 4 | aberFech == 6)
            {
                PesqOpTra = " from ConferenciaPax p  ";
            }

            // Mode 4 returns conference rows plus open passengers: the first half uses the
            // conference filters, then sql2 and the source switch to open-status vendapax_abertas
            // rows with the same columns, joins and WHERE, combined by UNION ALL so no rows are
            // merged.
            if (aberFech == 4)
            {
                string sql7 = sql1 + PesqOpTra + PesqOpFat + where2 + sql2;

                sql2 = " and ((p.nStatusFornecedor = 0) and (p.nStatusFornecedorComissao = 0)) ";
                PesqOpTra = " from vendapax_abertas p ";

                // Wrapping the union in derived table T lets a single ORDER BY sort both halves by
                // their aliased column names.
                stm = "select * from (" + sql7 + " union all " + sql1 + PesqOpTra + PesqOpFat + where2 + sql2 + ") as T " + ordenacao;
            }
            else
            {
                stm = "select * from (" + sql1 + PesqOpTra + PesqOpFat + where2 + sql2 + ") as T " + ordenacao;
            }

            // Payments query for mode 1: one row per PagamentosPax entry, passenger data taken
            // from VendaPax by idvendapax, status fixed at 1. Apagar takes the net after
            // pre-payment and item-level payments (idseqpax null), splits it by npax and subtracts
            // this passenger's payments, e.g. 1000, 200, 100 and npax 2 give 350, and own payments
            // 50 leave 300. where 0 = 0 lets where2, which starts with and, be appended unchanged.
            sql1 = @"  Select isnull(f.nFormaRecComissao,0) nFormaRecComissao, i.iditem, case nsituacao when 0 then 'PRO' when 1 then 'RAS' when 2 then 'APR' when 3 then 'CAN'
else 'X' end as SituacaodaVenda, p.dsfaturaconferencia as dsFaturaConferencia,
''  dsFaturaFornecedor,  p.dDataPagamento dDataConferencia, m.idempresa,i.dslocalizadorhotel as Localizador,   
i.nimportadorvenda as nImportador, '' as Etickt, i.dvencimentofornecedor as vencimento,i.ddatain,i.ddataout, 
1 nstatusfornecedor, i.idfornecedor, f.dsrazao as NomeFornecedor, i.idPrestador, i.dsnomePrestador,
case i.idmoedacob when 1 then nvalor else nvalormo end PrePagto,  p.ddatapagamento dDataPagto,  e.dsrazao as nomeemissor,em.nmunidade as Filial, c.dsrazao as nomecliente, m.dssolicitante,m.idvenda, i.idseqitens, p.idseqpax,  i.DDATAEMISSAOITEM as DataEmissao, mc.dsSimbolo as MoedaCobr,
mo.dsSimbolo as NomeMoeda,  vp.dsSobrenome + ' / ' + vp.dsnome as NomePax,p.idVendaPax,    isnull(i.idmoedacob,0) as MoedaCobranca, ncambiofornecedor as CambioFornec, 0 as CambioCompra,
 isnull(ntarifaCOB, 0) as Tarifa, isnull(i.idmoeda, 0) as MoedaLancada, cast(isnull(npagodiretoCOB / npax, 0) as numeric(18, 2)) as PagoDireto,
 isnull(ntarifaCOB, 0) as TarifaMoeda, isnull(ntaxaduCOB, 0) as TaxaDu, isnull(ntaxaembarqueCOB + nsegurosCOB + noutrastaxasCOB, 0) as Taxas,
 isnull(ncomissaooverCOB, 0) as ComissaoOver, isnull(ncomissaonormalCOB, 0) as Comissao, isnull(NTAXACCCFCOB, 0) as TaxaAdm,
 isnull(ncomissaoempresaCOB, 0) as TotalComissao,  isnull(ncomissaoempresa, 0) as TotalComissaoOrigem, cast(isnull(ntotalnetCOB / npax, 0) as numeric(18, 2)) as ValorNet, 0 ValorNetOrigem ,  
 0 nTotalPago,  usuc.nmusuario usuarioC,  '' usuarioD,vp.dsbilhetelocinicial,  cast(case i.idmoedacob when 1 then
   isnull(((ntotalnetCOB-NVALORPREPAGTOCOB-isnull((select sum(nvalor) from PagamentosPax pp where pp.idvenda
    = i.idvenda and pp.idseqitens = i.Idseqitens and pp.idseqpax is null),0)) / npax) -
    isnull((select sum(nvalor) from PagamentosPax pp where pp.idvenda
    = i.idvenda and pp.idseqitens = i.Idseqitens and pp.idseqpax = p.idseqpax),0),0) 
   else
    isnull(((ntotalnetCOB-NVALORPREPAGTOCOB-isnull((select sum(nvalorMO) from PagamentosPax pp where pp.idvenda
    = i.idvenda and pp.idseqitens = i.Idseqitens and pp.idseqpax is null),0)) / npax)  -
	isnull((select sum(nvalorMO) from PagamentosPax pp where pp.idvenda
    = i.idvenda and pp.idseqitens = i.Idseqitens and pp.idseqpax = p.idseqpax),0) ,0) 
   end as numeric(18,2))
   as Apagar,0 ApagarOrigem  from PagamentosPax p   
   left outer join vendaitens i on i.IDSEQITENS = p.IdSeqItens and i.IDVENDA = p.IdVenda
   left outer join VendaPax vp on vp.idvendapax= p.idvendapax
   left outer join vendames m on m.Idvenda = i.idVenda   
LEFT JOIN usuarios usuc on usuc.idusuario = vp.idusuarioconferiu 
left outer join Pessoas e on e.IdPessoa = m.idEmissor
left outer join Pessoas f on f.IdPessoa = i.idfornecedor
left outer join Pessoas c on c.IdPessoa = m.idCliente
left outer join Unidades em on em.idunidade = m.idempresa
left outer join Servicos s on s.idservico = i.idservico
left outer join Moedas Mo on Mo.idmoeda = i.idmoeda
left outer join Moedas Mc on Mc.idmoeda = i.idmoedaCob 
where 0 = 0 ";
            // Mode 1 discards the statement built above and reuses only where2 and the ordering,
            // so the status conditions in sql2 do not apply; idprestador, dsnomeprestador and the
            // campoOrdem columns all exist in this column list.
            if (aberFech == 1)
            {
                stm = "select * from (" + sql1 + where2 + ") as T " + ordenacao;
            }

            var dt = new DataTable();
            dt = executaQuerySql(stm, false);
            var listaretorno = new List<DadosFechamentoFornecedor>();
            decimal d;
            // Row mapping mirrors montarListaDadosFechamentos without layout rules or commission
            // adjustment; text columns map DBNull to an empty string because DBNull.ToString
            // returns empty.
            foreach (DataRow dr in dt.Rows)
            {
                var dados = new DadosFechamentoFornecedor
                {
                    idVendaIdSeqIdPax = dr["idvenda"].ToString() + "-" + dr["idseqitens"].ToString() + "-" + dr["idseqpax"].ToString(),
                    Filial = dr["Filial"]?.ToString() ?? "",
                    idempresa = ((dr["idempresa"] != DBNull.Value) ? Convert.ToInt32(dr["idempresa"]) : 0),
                    Localizador = dr["Localizador"]?.ToString() ?? "",
                    Etickt = dr["Etickt"]?.ToString() ?? "",
                    nstatusfornecedor = ((dr["nstatusfornecedor"] != DBNull.Value) ? Convert.ToInt32(dr["nstatusfornecedor"]) : 0),
                    idfornecedor = ((dr["idfornecedor"] != DBNull.Value) ? Convert.ToInt32(dr["idfornecedor"]) : 0),
                    NomeFornecedor = dr["NomeFornecedor"]?.ToString() ?? "",
                    idPrestador = ((dr["idPrestador"] != DBNull.Value) ? Convert.ToInt32(dr["idPrestador"]) : 0),
                    dsnomePrestador = dr["dsnomePrestador"]?.ToString() ?? "",
                    idvenda = ((dr["idvenda"] != DBNull.Value) ? Convert.ToInt32(dr["idvenda"]) : 0),
                    idseqitens = ((dr["idseqitens"] != DBNull.Value) ? Convert.ToInt32(dr["idseqitens"]) : 0),
                    idseqpax = ((dr["idseqpax"] != DBNull.Value) ? Convert.ToInt32(dr["idseqpax"]) : 0),
                    DataEmissao = ((dr["DataEmissao"] != DBNull.Value) ? Convert.ToDateTime(dr["DataEmissao"]).ToString("dd/MM/yyyy") : ""),
                    NomeMoeda = dr["NomeMoeda"]?.ToString() ?? "",
                    NomePax = dr["NomePax"]?.ToString() ?? "",
                    idVendaPax = ((dr["idVendaPax"] != DBNull.Value) ? Convert.ToInt32(dr["idVendaPax"]) : 0),
                    PagoDireto = ((dr["PagoDireto"] != DBNull.Value) ? Convert.ToDecimal(dr["PagoDireto"]) : 0m),
                    CambioFornec = ((dr["CambioFornec"] != DBNull.Value) ? Convert.ToDecimal(dr["CambioFornec"]) : 0m),
                    TarifaMoeda = ((dr["TarifaMoeda"] != DBNull.Value) ? Convert.ToDecimal(dr["TarifaMoeda"]) : 0m),
                    Tarifa = ((dr["Tarifa"] != DBNull.Value) ? Convert.ToDecimal(dr["Tarifa"]) : 0m),
                    TaxaDu = ((dr["TaxaDu"] != DBNull.Value) ? Convert.ToDecimal(dr["TaxaDu"]) : 0m),
                    Taxas = ((dr["Taxas"] != DBNull.Value) ? Convert.ToDecimal(dr["Taxas"]) : 0m),
                    ComissaoOver = ((dr["ComissaoOver"] != DBNull.Value) ? Convert.ToDecimal(dr["ComissaoOver"]) : 0m),
                    Comissao = ((dr["Comissao"] != DBNull.Value) ? Convert.ToDecimal(dr["Comissao"]) : 0m),
                    TaxaAdm = ((dr["TaxaAdm"] != DBNull.Value) ? Convert.ToDecimal(dr["TaxaAdm"]) : 0m),
                    TotalComissao = ((dr["TotalComissao"] != DBNull.Value) ? Convert.ToDecimal(dr["TotalComissao"]) : 0m),
                    ValorNet = ((dr["ValorNet"] != DBNull.Value) ? Convert.ToDecimal(dr["ValorNet"]) : 0m),
                    nTotalPago = ((dr["nTotalPago"] != DBNull.Value) ? Convert.ToDecimal(dr["nTotalPago"]) : 0m),
                    dDataPagto = ((dr["dDataPagto"] != DBNull.Value) ? dr["dDataPagto"] : ""),
                    PrePagto = ((dr["PrePagto"] != DBNull.Value) ? Convert.ToDecimal(dr["PrePagto"]) : 0m),
                };
                // Unconferred (0) and paid (1) rows show the computed apagar; other statuses show
                // vlconferidocob. Mode 1 rows always carry status 1, so that query never needs a
                // vlconferidocob column.
                if (dr["nstatusfornecedor"].ToString() == "0" || dr["nstatusfornecedor"].ToString() == "1")
                {
                    d = ((dr["apagar"] != DBNull.Value) ? Convert.ToDecimal(dr["apagar"]) : 0m);
                }
                else
                {
                    d = ((dr["vlconferidocob"] != DBNull.Value) ? Convert.ToDecimal(dr["vlconferidocob"]) : 0m);
                }
                dados.Apagar = d;
                // An empty or DBNull fatura becomes null rather than an empty string; nImportador
                // and dsFaturaFornecedor follow the same rule.
                dados.dsFaturaConferencia = (string.IsNullOrEmpty(dr["dsfaturaconferencia"].ToString()) ? null : dr["dsfaturaconferencia"]?.ToString() ?? "");

                // In mode 1 this column is the payment date, aliased as dDataConferencia in the
                // payments query.
                dados.dtConferencia = (((dr["dDataConferencia"] != DBNull.Value) ? Convert.ToDateTime(dr["dDataConferencia"]).ToString("dd/MM/yyyy") : ""));

                dados.ValorNetOrigem = ((dr["ValorNetOrigem"] != DBNull.Value) ? Convert.ToDecimal(dr["ValorNetOrigem"]) : 0m);
                dados.SituacaodaVenda = dr["SituacaodaVenda"].ToString();
                dados.Vencimento = ((dr["vencimento"] != DBNull.Value) ? Convert.ToDateTime(dr["vencimento"]).ToString("dd/MM/yyyy") : "");
                dados.DataIn = ((dr["ddatain"] != DBNull.Value) ? Convert.ToDateTime(dr["ddatain"]).ToString("dd/MM/yyyy") : "");
                dados.DataOut = ((dr["ddataout"] != DBNull.Value) ? Convert.ToDateTime(dr["ddataout"]).ToString("dd/MM/yyyy") : "");
                dados.nImportador = (string.IsNullOrEmpty(dr["nImportador"].ToString()) ? null : dr["nImportador"]?.ToString() ?? "");
                dados.iditem = ((dr["iditem"] != DBNull.Value) ? Convert.ToInt32(dr["iditem"]) : 0);
                dados.TotalComissaoOrigem = ((dr["TotalComissaoOrigem"] != DBNull.Value) ? Convert.ToDecimal(dr["TotalComissaoOrigem"]) : 0m);
                dados.ApagarOrigem = ((dr["ApagarOrigem"] != DBNull.Value) ? Convert.ToDecimal(dr["ApagarOrigem"]) : 0m);
                dados.confetidoPor = ((dr["usuarioC"] != DBNull.Value) ? dr["usuarioC"].ToString() : "");
                dados.desconferidoPor = ((dr["usuarioD"] != DBNull.Value) ? dr["usuarioD"].ToString() : "");
                dados.dsFaturaFornecedor = (string.IsNullOrEmpty(dr["dsFaturaFornecedor"].ToString()) ? null : dr["dsFaturaFornecedor"]?.ToString() ?? "");
                dados.dsStatusFornecedor = "";
                // Status values other than 0 to 3 keep the empty label set just above.
                if (dados.nstatusfornecedor == 0)
                {
                    dados.dsStatusFornecedor = "Não conferido";
                }
                else if (dados.nstatusfornecedor == 1)
                {
                    dados.dsStatusFornecedor = "Pago";
                }
                else if (dados.nstatusfornecedor == 2)
                {
                    dados.dsStatusFornecedor = "Conferido";
                }
                else if (dados.nstatusfornecedor == 3)
                {
                    dados.dsStatusFornecedor = "Comissão pendente";
                }
                listaretorno.Add(dados);
            }
            return listaretorno;

        }

        public List<DadosFechamentoFornecedor> carregarFechamentosGetFaturaFornecedor(string dtInicial, string dtFinal, int idFornecedor, string dsFatura = "", int aberFech = 0, int idServico = 0, int qualperiodo = 0, int ordem = 0, int idMoeda = 0, int idpac_eve = 0, int nFormaRecComissao = 0, string dsPesquisar = "", string radioPesquisar = "", int idFilial = 0, string TipoPassagem = "T", int PagtoIVCC = 2)
        {
            var result = new DataTable();
            var tipoPassagem = "";
            var qualPesq = 0;
            // Without search text the ticket type is T; with text it becomes "4:" followed by the
            // trimmed text.
            if (dsPesquisar == "")
            {
                tipoPassagem = "T";
            }
            else
            {
                tipoPassagem = "4:" + dsPesquisar.ToString().Trim();
            }
            if (dsPesquisar != "")
            {
                var nomesPax = dsPesquisar.Split('/');
                // When the text has a slash, its 1-based position is inserted as two digits:
                // "ABC/DEF" has the slash at index 3, giving "04" and the value "4:04:ABC/DEF".
                // Positions of 10 or more are not padded, and text without a slash keeps the plain
                // "4:" form.
                int indiceBarra = dsPesquisar.ToString().IndexOf("/");
                var posicao = (indiceBarra + 1).ToString();
                if (Convert.ToInt32(posicao) < 10)
                {
                    var vezes0 = "0";
                    indiceBarra = Convert.ToInt32(posicao);
                    posicao = vezes0 + indiceBarra.ToString();
                }
                if (nomesPax.Length > 1)
                {
                    tipoPassagem = "4:" + posicao.ToString() + ":" + dsPesquisar.ToString().Trim();
                }

                // qualPesq codes: 1 surname/name with slash, 2 name without slash, 3 locator, 4
                // ticket, 5 importer, 6 numeric sale id, 10 non-numeric sale id; it stays 0 when
                // there is no search or the kind is unknown.
                if (radioPesquisar == "nomepax" && nomesPax.Length > 1)
                {
                    qualPesq = 1;
                }

                else if (radioPesquisar == "nomepax")
                {
                    qualPesq = 2;
                }
                else if (radioPesquisar == "loc")
                {
                    qualPesq = 3;
                }
                else if (radioPesquisar == "etick")
                {
                    qualPesq = 4;
                }
                else if (radioPesquisar == "integrador")
                {
                    qualPesq = 5;
                }
                else if (radioPesquisar == "idvenda")
                {
                    int getIdNrVenda = 0;
                    if (int.TryParse(dsPesquisar, out getIdNrVenda))
                    {
                        qualPesq = 6;
                    }
                    else
                    {
                        qualPesq = 10;
                    }
                }
            }
            // Placeholders follow the Format call's argument order, so {10} is the packed search
            // text and {11} the search kind.
            string query = @" FECHAMENTOFORNECEDOR
                     @DataInicial = N'{0}',--yyyy - mm - dd
                        @DataFinal = N'{1}',--yyyy - mm - dd
                        @Fornecedor = {2},
                        @Servico = {5},
                        @Venda = 0,
                        @Pacote = {8},
                        @Filial = 0,
                        @Moeda = {7},
                        @AberFech = {4},
                        @Bsp = 2,
                        @TipoPassagem = '{10}',
                        @QualPeriodo = {6},
                        @PagtoIVCC = 2,
                        @Cambio = 0,
                        @NdigBilhete = {11},
                        @ComissaoDepois = {9},
                        @AtualizarValores = 0,
                        @FaturaConferencia = '{3}',
                        @QualOrdem = 0";
            query = string.Format(query, escaparSql(dtInicial), escaparSql(dtFinal), idFornecedor, escaparSql(dsFatura), aberFech, idServico, qualperiodo, idMoeda, idpac_eve, nFormaRecComissao, escaparSql(tipoPassagem), qualPesq);
            var rresult = executaQuerySql(query, false);

            return montarListaDadosFechamentos(rresult, "OUTROS", idFornecedor, "", nFormaRecComissao);
        }
        /// <summary>
        /// Maps procedure rows into records and applies the commission and layout rules. It reads
        /// columns such as dstipoPassagem, idFatAgrupada, PgtoCliente, Acompanhante,
        /// ApagarRecalculado and CambioCompra, and DataRow throws ArgumentException for a missing
        /// column, so every result passed in must contain them.
        /// </summary>
        private List<DadosFechamentoFornecedor> montarListaDadosFechamentos(DataTable dt, string leyoutEmpresa, int idFornecedor, string QualLocalizador, int nFormaRecComissao)
        {
            var listaretorno = new List<DadosFechamentoFornecedor>();
            cIntegrador ci = new cIntegrador();
            // Looks up the supplier's IATA code once per call; with no matching integrador row
            // codigoIata stays "0", which never equals a three-character prefix, so the BSP rule
            // then only truncates.
            string queryCodigoIata = string.Format("select top(1) CodigonoIata  from integrador where CodigoBriverixInter = {0} ", idFornecedor);
            var lstRetorno = ci.executaQuerySqlListDynamic(queryCodigoIata);
            string codigoIata = "0";
            if (lstRetorno.Count > 0)
            {
                codigoIata = lstRetorno[0]["CodigonoIata"];
            }
            foreach (DataRow dr in dt.Rows)
            {
                var dados = new DadosFechamentoFornecedor
                {
                    idVendaIdSeqIdPax = dr["idvenda"].ToString() + "-" + dr["idseqitens"].ToString() + "-" + dr["idseqpax"].ToString(),
                    Filial = dr["Filial"]?.ToString() ?? "",
                    idempresa = ((dr["idempresa"] != DBNull.Value) ? Convert.ToInt32(dr["idempresa"]) : 0),
                    Localizador = dr["Localizador"]?.ToString() ?? "",
                    dstipoPassagem = dr["dstipoPassagem"]?.ToString() ?? "",
                    nstatusfornecedor = ((dr["nstatusfornecedor"] != DBNull.Value) ? Convert.ToInt32(dr["nstatusfornecedor"]) : 0),
                    idfornecedor = ((dr["idfornecedor"] != DBNull.Value) ? Convert.ToInt32(dr["idfornecedor"]) : 0),
                    NomeFornecedor = dr["NomeFornecedor"]?.ToString() ?? "",
                    idPrestador = ((dr["idPrestador"] != DBNull.Value) ? Convert.ToInt32(dr["idPrestador"]) : 0),
                    dsnomePrestador = dr["dsnomePrestador"]?.ToString() ?? "",
                    idvenda = ((dr["idvenda"] != DBNull.Value) ? Convert.ToInt32(dr["idvenda"]) : 0),
                    idseqitens = ((dr["idseqitens"] != DBNull.Value) ? Convert.ToInt32(dr["idseqitens"]) : 0),
                    idseqpax = ((dr["idseqpax"] != DBNull.Value) ? Convert.ToInt32(dr["idseqpax"]) : 0),
                    DataEmissao = ((dr["DataEmissao"] != DBNull.Value) ? Convert.ToDateTime(dr["DataEmissao"]).ToString("dd/MM/yyyy") : ""),
                    NomeMoeda = dr["NomeMoeda"]?.ToString() ?? "",
                    NomePax = dr["NomePax"]?.ToString() ?? "",
                    idVendaPax = ((dr["idVendaPax"] != DBNull.Value) ? Convert.ToInt32(dr["idVendaPax"]) : 0),
                    idFatAgrupada = ((dr["idFatAgrupada"] != DBNull.Value) ? Convert.ToInt32(dr["idFatAgrupada"]) : 0),
                    idFatAgrupadaComissao = ((dr["idFatAgrupadaComissao"] != DBNull.Value) ? Convert.ToInt32(dr["idFatAgrupadaComissao"]) : 0),
                    PgtoCliente = ((dr["PgtoCliente"] != DBNull.Value) ? Convert.ToDecimal(dr["PgtoCliente"]) : 0m),
                    PagoDireto = ((dr["PagoDireto"] != DBNull.Value) ? Convert.ToDecimal(dr["PagoDireto"]) : 0m),
                    CambioFornec = ((dr["CambioFornec"] != DBNull.Value) ? Convert.ToDecimal(dr["CambioFornec"]) : 0m),
                    TarifaMoeda = ((dr["TarifaMoeda"] != DBNull.Value) ? Convert.ToDecimal(dr["TarifaMoeda"]) : 0m),
                    Tarifa = ((dr["Tarifa"] != DBNull.Value) ? Convert.ToDecimal(dr["Tarifa"]) : 0m),
                    TaxaDu = ((dr["TaxaDu"] != DBNull.Value) ? Convert.ToDecimal(dr["TaxaDu"]) : 0m),
                    Taxas = ((dr["Taxas"] != DBNull.Value) ? Convert.ToDecimal(dr["Taxas"]) : 0m),
                    ComissaoOver = ((dr["ComissaoOver"] != DBNull.Value) ? Convert.ToDecimal(dr["ComissaoOver"]) : 0m),
                    Comissao = ((dr["Comissao"] != DBNull.Value) ? Convert.ToDecimal(dr["Comissao"]) : 0m),
                    TaxaAdm = ((dr["TaxaAdm"] != DBNull.Value) ? Convert.ToDecimal(dr["TaxaAdm"]) : 0m),
                    TotalComissao = ((dr["TotalComissao"] != DBNull.Value) ? Convert.ToDecimal(dr["TotalComissao"]) : 0m),
                    TotalComissaoOrigem = ((dr["TotalComissaoOrigem"] != DBNull.Value) ? Convert.ToDecimal(dr["TotalComissaoOrigem"]) : 0m),
                    ValorNet = ((dr["ValorNet"] != DBNull.Value) ? Convert.ToDecimal(dr["ValorNet"]) : 0m),
                    nTotalPago = ((dr["nTotalPago"] != DBNull.Value) ? Convert.ToDecimal(dr["nTotalPago"]) : 0m),
                    dDataPagto = ((dr["dDataPagto"] != DBNull.Value) ? dr["dDataPagto"] : ""),
                    PrePagto = ((dr["PrePagto"] != DBNull.Value) ? Convert.ToDecimal(dr["PrePagto"]) : 0m),
                };

                // Under commission mode 1, rows not paid add commission to the amounts due: Apagar
                // 800 with TotalComissao 120 becomes 920, while ApagarOrigem and ApagarRecalculado
                // add TotalComissaoOrigem. A DBNull amount yields 0 without the commission, and
                // paid rows (status 1) keep the values returned.
                if (nFormaRecComissao == 1 && dr["nstatusfornecedor"].ToString() != "1")
                {
                    dados.Apagar = ((dr["Apagar"] != DBNull.Value) ? Convert.ToDecimal(dr["Apagar"]) + dados.TotalComissao : 0m);
                    dados.ApagarOrigem = ((dr["ApagarOrigem"] != DBNull.Value) ? Convert.ToDecimal(dr["ApagarOrigem"]) + dados.TotalComissaoOrigem : 0m);
                    dados.ApagarRecalculado = ((dr["ApagarRecalculado"] != DBNull.Value) ? Convert.ToDecimal(dr["ApagarRecalculado"]) + dados.TotalComissaoOrigem : 0m);
                }
                else
                {
                    dados.Apagar = ((dr["Apagar"] != DBNull.Value) ? Convert.ToDecimal(dr["Apagar"]) : 0m);
                    dados.ApagarOrigem = ((dr["ApagarOrigem"] != DBNull.Value) ? Convert.ToDecimal(dr["ApagarOrigem"]) : 0m);
                    dados.ApagarRecalculado = ((dr["ApagarRecalculado"] != DBNull.Value) ? Convert.ToDecimal(dr["ApagarRecalculado"]) : 0m);
                }

                dados.CambioCompra = ((dr["CambioCompra"] != DBNull.Value) ? Convert.ToDecimal(dr["CambioCompra"]) : 0m);
                dados.dsFaturaConferencia = (string.IsNullOrEmpty(dr["dsfaturaconferencia"].ToString()) ? null : dr["dsfaturaconferencia"]?.ToString() ?? "");
                dados.dtConferencia = ((dr["dDataConferencia"] != DBNull.Value) ? Convert.ToDateTime(dr["dDataConferencia"]).ToString("dd/MM/yyyy") : "");
                dados.ValorNetOrigem = ((dr["ValorNetOrigem"] != DBNull.Value) ? Convert.ToDecimal(dr["ValorNetOrigem"]) : 0m);
                dados.SituacaodaVenda = dr["SituacaodaVenda"].ToString();
                dados.Vencimento = ((dr["vencimento"] != DBNull.Value) ? Convert.ToDateTime(dr["vencimento"]).ToString("dd/MM/yyyy") : "");
                dados.DataIn = ((dr["ddatain"] != DBNull.Value) ? Convert.ToDateTime(dr["ddatain"]).ToString("dd/MM/yyyy") : "");
                dados.DataOut = ((dr["ddataout"] != DBNull.Value) ? Convert.ToDateTime(dr["ddataout"]).ToString("dd/MM/yyyy") : "");
                // An empty or DBNull companion becomes null.
                dados.Acompanhante = (string.IsNullOrEmpty(dr["Acompanhante"].ToString()) ? null : dr["Acompanhante"]?.ToString() ?? "");
                dados.nImportador = (string.IsNullOrEmpty(dr["nImportador"].ToString()) ? null : dr["nImportador"]?.ToString() ?? "");
                dados.iditem = ((dr["iditem"] != DBNull.Value) ? Convert.ToInt32(dr["iditem"]) : 0);
                dados.dsFaturaFornecedor = (string.IsNullOrEmpty(dr["dsFaturaFornecedor"].ToString()) ? null : dr["dsFaturaFornecedor"]?.ToString() ?? "");
                // The ticket is cleaned before the layout rules, so they all work on the cleaned
                // text.
                dados.Etickt = funcoes.RemoveCaracterEspeciais(dr["Etickt"].ToString(), true, true, true, false, false, false);
                // Layout rules run in this order and can chain: under AD a non-empty locator
                // becomes the ticket; NETTOUR or a locPortal choice replaces the locator with the
                // importer number, which may be null; OUTROS with Etick copies the ticket into the
                // locator.
                if (leyoutEmpresa == "AD" && dados.Localizador != "")
                {
                    dados.Etickt = dados.Localizador;
                }
                if (leyoutEmpresa == "NETTOUR" || QualLocalizador == "locPortal")
                {
                    dados.Localizador = dados.nImportador;
                }
                if (leyoutEmpresa == "OUTROS" && QualLocalizador == "Etick")
                {
                    dados.Localizador = dados.Etickt;
                }
                // JJ drops a leading 957 and keeps at most 10 characters, so a 13-character ticket
                // starting with it ends as its last 10 characters; the length check keeps
                // Substring(0, 3) from failing on short tickets.
                if (leyoutEmpresa == "JJ" && dados.Etickt.Length >= 3)
                {
                    if (dados.Etickt.Substring(0, 3) == "957")
                    {
                        dados.Etickt = dados.Etickt.Substring(3, dados.Etickt.Length - 3);
                    }
                    if (dados.Etickt.Length > 10)
                    {
                        dados.Etickt = dados.Etickt.Substring(0, 10);
                    }
                }
                // BSP does the same with the supplier's IATA code as the prefix to drop.
                if (leyoutEmpresa == "BSP" && dados.Etickt.Length >= 3)
                {
                    if (dados.Etickt.Substring(0, 3) == codigoIata.ToString())
                    {
                        dados.Etickt = dados.Etickt.Substring(3, dados.Etickt.Length - 3);
                    }
                    if (dados.Etickt.Length > 10)
                    {
                        dados.Etickt = dados.Etickt.Substring(0, 10);
                    }
                }
                dados.dsStatusFornecedor = "";
                if (dados.nstatusfornecedor == 0)
                {
                    dados.dsStatusFornecedor = "Não conferido";
                }
                else if (dados.nstatusfornecedor == 1)
                {
                    dados.dsStatusFornecedor = "Pago";
                }
                else if (dados.nstatusfornecedor == 2)
                {
                    dados.dsStatusFornecedor = "Conferido";
                }
                else if (dados.nstatusfornecedor == 3)
                {
                    dados.dsStatusFornecedor = "Comissão pendente";
                }
                listaretorno.Add(dados);
            }
            return listaretorno;
        }
        /// <summary>
        /// Lists suppliers with country, state and city names; the inner joins drop any supplier
        /// whose city, state or country row is missing.
        /// </summary>
        public DataTable listaFornecedores()
        {
            DataTable dados = new DataTable();
            string sql = @"
                SELECT fornecedores.idfornecedor, fornecedores.nmfornecedor, paises.dspais, estados.dsestado, cidades.dscidade
                FROM fornecedores 
                INNER JOIN cidades ON fornecedores.idCidade = cidades.idcidade
                INNER JOIN estados ON cidades.idestado = estados.idestado 
                INNER JOIN paises ON estados.idpais = paises.idpais
            ";

            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// Autocomplete source matching the text against the id or the name, returning label and
        /// idexterno pairs; a name N with id 42 gives the label "N -  ID:42".
        /// </summary>
        public DataTable autoCompleteFornecedor(string idfornecedor)
        {
            string sql = @"SELECT   nmfornecedor + ' - ' +' ID:' +CAST(idfornecedor AS varchar(20)) as label,
                                    idfornecedor as idexterno                                    
                          FROM      fornecedores
                          WHERE     idfornecedor LIKE '%{0}%' OR nmfornecedor LIKE '%{0}%'

                         ";

            sql = string.Format(sql, escaparSql(idfornecedor));
            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// Positional call to dbo.FECHAMENTOFORNECEDOR with 19 arguments in the procedure's order;
        /// only the two dates, the ticket type and the fatura are quoted and escaped, the rest go
        /// in as their ToString form, so each must already print as a valid SQL literal.
        /// </summary>
        public DataTable FechamentoFornecedor(object dtInicial, object dtFinal, object idfornecedor, object idservico, object idpac_eve, object idempresa, object idmoeda, object FFsituacao, object FFfornecedor, object FFpassagem, object FFperiodo, object FFpagamento, object vlcambio, object digBilhete, object FFcomissao, object FFatualiza, object fatura, object idvenda, object ordem)
        {
            var sql = string.Format("dbo.FECHAMENTOFORNECEDOR '{0}', '{1}', {2}, {3}, {4}, {5}, {6}, \r\n\t\t\t\t\t\t{7}, {8}, '{9}', {10}, {11}, {12}, {13}, {14}, \r\n\t\t\t\t\t\t{15}, '{16}', {17},{18}", escaparSql(Convert.ToString(dtInicial)), escaparSql(Convert.ToString(dtFinal)), idfornecedor, idservico, idpac_eve, idempresa, idmoeda, FFsituacao, FFfornecedor, escaparSql(Convert.ToString(FFpassagem)), FFperiodo, FFpagamento, vlcambio, digBilhete, FFcomissao, FFatualiza, escaparSql(Convert.ToString(fatura)), idvenda, ordem);
            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// Same pattern for Fechamento_ContasAbertas_Produtos_Fornecedor with 14 positional
        /// arguments; the dates and the fatura are the quoted ones.
        /// </summary>
        public DataTable FechamentoContasAbertasProdutosFornecedor(object dtInicial, object dtFinal, object idfornecedor, object idservico, object idpac_eve, object idempresa, object idmoeda, object FFsituacao, object FFfornecedor, object FFperiodo, object FFpagamento, object FFcomissao, object fatura, object idvenda)
        {
            var sql = string.Format("[dbo].[Fechamento_ContasAbertas_Produtos_Fornecedor] '{0}', '{1}', {2}, {3}, {4}, {5}, {6}, \r\n\t\t\t\t\t\t{7}, {8}, {9}, {10}, {11}, '{12}', {13} ", escaparSql(Convert.ToString(dtInicial)), escaparSql(Convert.ToString(dtFinal)), idfornecedor, idservico, idpac_eve, idempresa, idmoeda, FFsituacao, FFfornecedor, FFperiodo, FFpagamento, FFcomissao, escaparSql(Convert.ToString(fatura)), idvenda);
            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// Throws when a fatura mixes suppliers or belongs to a different supplier; returns quietly
        /// when the fatura has no rows or only the given supplier.
        /// </summary>
        public void VerificaFornecedorFatura(string fatura, int idfornecedor)
        {
            string sql = string.Format(@"
                    select  DISTINCT vi.idfornecedor, p.dsrazao
                    from    VendaMes vm
                            join VendaPax vp on vp.idvenda = vm.idVenda
                            join VendaItens vi on vi.idvenda = vm.idVenda and vi.IDSEQITENS = vp.idSeqItens
                            join pessoas p on p.idpessoa = vi.idfornecedor
                    where   dsfaturaconferencia = '{0}'", escaparSql(fatura));
            DataTable dt = executaQuerySql(sql, false);
            if (dt.Rows.Count >= 2)
            {
                // Names are joined as "A, B, " and the last two characters removed, giving "A, B"
                // in the message.
                string listaforncedor = dt.Rows.Cast<DataRow>().Aggregate("", (atual, dtr) => atual + dtr["dsrazao"] + ", ");
                listaforncedor = listaforncedor.Substring(0, listaforncedor.Length - 2);
                throw new Exception("Existe mais de um fornecedor na fatura [" + fatura + "]: [" + listaforncedor + "]");
            }
            // A single supplier that differs from idfornecedor is rejected with a message naming
            // the supplier found on the fatura.
            if (dt.Rows.Count.Equals(1) && !dt.Rows[0]["idfornecedor"].Equals(idfornecedor))
            {
                throw new Exception(string.Format("Informe o fornecedor [{0}] na fatura [{1}]", dt.Rows[0]["dsrazao"], fatura));
            }
        }

        /// <summary>
        /// Returns the supplier invoice number, conference date and due date for a fatura from one
        /// matching passenger row; top(1) caps the result at one row.
        /// </summary>
        public List<Dictionary<string, string>> carregarOutrosFatura(string fatura)
        {
            string sql1 = " select top(1) dsFaturaFornecedor,dDataConferencia,dDataVencimento from vendapax  where dsfaturaconferencia =  '" + escaparSql(fatura) + "'";
            return executaQuerySqlList(sql1);
        }

        /// <summary>
        /// Loads one passenger's item with the amounts needed to edit its closing; amounts shared
        /// by the item are divided by nquantidade to give a per-unit value.
        /// </summary>
        public DataTable getItemById(int idVendaPax)
        {
            // NTOTALNETORIGEM removes pre-payment and item-level payments from the net, splits by
            // npax and subtracts this passenger's payments, using nvalor when the charge currency
            // is 1, else nvalorMO converted by NCAMBIOFORNECEDOR; 1000, 200, 100, npax 2 and own
            // 50 give 300, or 1500 at rate 5. TOTALPAGOCLIENTE sums client payments on item-less
            // accounts of the sale for the first configured client partida, and FATURACLIENTE
            // falls back to 1.
            var sql = @" select i.NDEFLATOR, I.NDEFLATORREPASSE,  i.dslocalizadorhotel, p.dsbilhetelocinicial as dsbilhete, p.dssobrenome+'/'+p.dsnome as pax, p.DSFATURAFORNECEDOR, i.iditem,dDataemissaoItem,                i.idmoeda, i.IDMOEDACOB, i.idservico, m.dsnome as NomeMoeda, ncambiofornecedor, 
                            ntotalitemMO, ntarifaMO, ntarifa,  ntarifanetMO, ntarifanet, ntaxaduMO, ntaxaembarqueMO, nsegurosMO, noutrastaxasMO,
                            nperover,nperover2, ncomissaooverMO, npercomissao, ncomissaonormalMO,
                            npertaxacccf,ntaxacccfMO, cast((npagodiretoMO/nquantidade) as numeric(15,2)) npagodiretoMO, cast((NTOTALNETMO/nquantidade) as numeric(15,2)) NTOTALNETMO, npagooutrosMO, ncomissaoempresaMO, nPax, nNoites ,
                            NVALORDESCONTOMO,NADICDESPESAMO,NADICLUCROMO,NDIFERENCACAMBIOMO,NADICBONUSMO,NADICBRINDESMO,NVALORIRRFMO,NRAVMO,i.IDVENDA,NCOMISSAOREPASSEMO,
                            NTARIFACOB, NTAXADUCOB, NTAXAEMBARQUECOB,NSEGUROSCOB, NOUTRASTAXASCOB, NCOMISSAOEMPRESACOB, NTAXACCCFCOB,  
                            cast((NPAGODIRETOCOB/nquantidade) as numeric(15,2)) NPAGODIRETOCOB,NCOMISSAOOVERCOB,NCOMISSAONORMALCOB,
                            cast((NTOTALNETCOB/nquantidade) as numeric(15,2)) NTOTALNETCOB, cast((NVALORPREPAGTOCOB/nquantidade) as numeric(15,2)) NVALORPREPAGTOCOB,
                            (NTAXAEMBARQUECOB+NSEGUROSCOB+NOUTRASTAXASCOB) as NTOTALTAXASCOB,
                            cast(((NTOTALNETCOB-NVALORPREPAGTOCOB)/nquantidade) as numeric(15,2)) NTOTALAPAGAR,
                      cast(case i.idmoedacob when 1 then
   (isnull((ntotalnetCOB-NVALORPREPAGTOCOB-isnull((select sum(nvalor) from PagamentosPax pp where pp.idvenda
    = i.idvenda and pp.idseqitens = i.Idseqitens and pp.idseqpax is null),0)) ,0) / npax) -
    isnull((select sum(nvalor) from PagamentosPax pp where pp.idvenda
    = i.idvenda and pp.idseqitens = i.Idseqitens and pp.idseqpax = p.idseqpax),0) 
   else
    (((isnull((ntotalnetCOB-NVALORPREPAGTOCOB-isnull((select sum(nvalorMO) from PagamentosPax pp where pp.idvenda
    = i.idvenda and pp.idseqitens = i.Idseqitens and pp.idseqpax is null),0)) ,0)  / npax) -
    isnull((select sum(nvalorMO) from PagamentosPax pp where pp.idvenda
    = i.idvenda and pp.idseqitens = i.Idseqitens and pp.idseqpax = p.idseqpax),0))) * i.NCAMBIOFORNECEDOR
   end as numeric(18,2))
   as NTOTALNETORIGEM ,NPEROVERREPASSE,NCOMISSAOOVERREPASSEMO,NPERCOMISSAOREPASSE,NCOMISSAONORMALREPASSEMO ,NCOMISSAOREMARCREPASSEMO, NETCLIENTEMO, isnull((select sum(nvalor) from pagamentos left outer join contas on contas.idconta = pagamentos.idconta 
   where contas.idvenda = p.idvenda and contas.idcreddev = vm.idcliente and contas.idseqitens is null and contas.idpartida = (select top(1) ncliente from parametroscontabeis)),0)
   as TOTALPAGOCLIENTE, ISNULL(vm.nrfatura,1) as FATURACLIENTE, vm.idcliente, cli.dsrazao as dscliente
                            from vendapax p 
                            left outer join vendaitens i on i.iditem = p.iditem
                            left outer join moedas m on m.idmoeda = i.idmoeda
                            left outer join servicos s on s.idservico = i.idservico      
                            left outer join vendames vm on vm.idvenda = p.idvenda
                            left outer join pessoas cli on cli.idpessoa = vm.idcliente
                            where p.idVendaPax = '{0}'";
            sql = string.Format(sql, idVendaPax);
            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// Lists generated conference faturas (supplier status 2 with a fatura number), optionally
        /// filtered by part of the supplier name; GROUP BY collapses passengers into one row per
        /// fatura, due date, supplier invoice and supplier, newest fatura first, with the due date
        /// as dd/mm/yyyy through style 103.
        /// </summary>
        public List<Dictionary<string, object>> buscaFaturasGeradas(string dsFornecedor)
        {
            var stm = @"SELECT VI.IDFORNECEDOR, PE.dsRazao AS NOMEFORNECEDOR,DSFATURACONFERENCIA, 
convert(varchar(10), dDataVencimento,103) DataVencimento, dsFaturaFornecedor  FROM VENDAPAX VP
LEFT OUTER JOIN VENDAITENS VI ON VI.IDITEM = VP.IDITEM
LEFT OUTER JOIN PESSOAS PE ON PE.IDPESSOA = VI.IDFORNECEDOR
WHERE VP.nStatusFornecedor = 2 AND DSFATURACONFERENCIA IS NOT NULL ";
            if (dsFornecedor != "")
            {
                stm = stm + "AND PE.dsRazao like '%" + escaparSql(dsFornecedor) + "%' ";
            }
            stm = stm + @"GROUP  BY DSFATURACONFERENCIA, dDataVencimento, dsFaturaFornecedor, VI.IDFORNECEDOR, PE.dsRazao
                            ORDER BY dsfaturaconferencia desc";


            return executaQuerySqlListDynamic(stm);
        }
    }
}
