/*
 * Builds and runs read queries for bank reconciliation and cash-flow screens, plus one soft-delete
 * update, all through the inherited executaQuerySql. Each method assembles its SQL text from fixed
 * fragments and caller values. Integers are formatted in directly, while strings pass through the
 * two private helpers at the bottom: escapaTexto for quoted literals, and filtraNumeros for ids
 * and comma lists. Optional filters are appended only when their argument is set, and the methods
 * built on a UNION repeat each filter in both halves. No method reads or writes the instance
 * properties, so calls share no state beyond the connection and transaction held by the base
 * class.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;

namespace Seguranca
{
    /// <summary>
    /// Reads for bank reconciliation, grouped invoice payments and open receivables and payables;
    /// every method builds SQL text, so all string inputs go through escapaTexto or filtraNumeros.
    /// </summary>
    public class cFluxoCaixaConciliacao : cGeradorSql
    {
        public cFluxoCaixaConciliacao() : base("FluxoCaixaConciliacao") { }
        /// <summary>
        /// A non-null transaction replaces the base class's transaction and connection, so these
        /// queries see the caller's uncommitted rows; with null, the base class keeps whatever
        /// connection it set up.
        /// </summary>
        public cFluxoCaixaConciliacao(System.Data.SqlClient.SqlTransaction ttransacao) : base("FluxoCaixaConciliacao")
        {
            if (ttransacao != null)
            {
                base.trasacao = ttransacao;
                base.conexao = ttransacao.Connection;
            }
        }

        public int idFluxoCaixaConciliacao { get; set; }

        /// <summary>
        /// These properties mirror columns of FluxoCaixaConciliacao, but no method in this class
        /// reads or writes them; getFluxoCaixaConciliacao returns its rows as a DataTable instead.
        /// </summary>
        public string banco { get; set; }
        public decimal saldoInicial { get; set; }
        public decimal creditoTotal { get; set; }
        public decimal debitoTotal { get; set; }
        public decimal saldoTotal { get; set; }

        /// <summary>
        /// This is a soft delete: the row stays in place with excluido = 1, and
        /// getFluxoCaixaConciliacao leaves it out.
        /// </summary>
        public void limparImportacoes(string idFluxoCaixaConciliacao)
        {
            // After filtraNumeros the id must still contain at least one digit, otherwise nothing
            // follows the equals sign; for example, "12;" becomes 12.
            string lsql = "UPDATE FluxoCaixaConciliacao SET excluido = 1 where idFluxoCaixaConciliacao = " + filtraNumeros(idFluxoCaixaConciliacao);
            base.executaQuerySql(lsql, false);
        }

        /// <summary>
        /// statusConciliado above 0 returns only reconciled entries, 0 returns only unreconciled
        /// ones, and a negative value applies no filter.
        /// </summary>
        public System.Data.DataTable getLancamentos(int idContaContabil, string dtInicial, string dtFinal, int statusConciliado)
        {
            // idContaContabil is an int, so it goes straight into the format string; the two dates
            // are escaped, compared as quoted literals, and both bounds are inclusive.
            // vlvalorCreditoDebito keeps the sign for dsoperacao 'C' and negates any other value,
            // so an entry with dsoperacao 'D' and vlvalor 50 comes back as -50.
            string sql = string.Format(@"  select idlancamento, dscomplemento, dsoperacao, dtmovimento ,
                                    case when dsoperacao = 'C' then vlvalor else vlvalor * (-1) end as vlvalorCreditoDebito, 
                                    case when l.idFluxoCaixaConciliacaoDetalhes is not null then 1         	  
                                         else 0 
                                    end as conciliado	
                             from lancamentos l                         
                             where idreduzido = {0} 
                             and dtmovimento >= '{1}' and dtmovimento <= '{2}' ", idContaContabil, escapaTexto(dtInicial), escapaTexto(dtFinal));

            // The status filter has to be appended before the ORDER BY below, which must end the
            // statement; statusConciliado 2 adds the is not null test, and -1 adds nothing.
            if (statusConciliado > 0) {
                sql = sql + " and idFluxoCaixaConciliacaoDetalhes is not null ";
            }
            else if (statusConciliado == 0) {
                sql = sql + " and idFluxoCaixaConciliacaoDetalhes is null ";
            }
            // Reconciled entries (conciliado = 1) are sorted first.
            sql = sql + " order by conciliado desc ";
            return base.executaQuerySql(sql, false);
        }

        public System.Data.DataTable getFluxoCaixaConciliacao()
        {
            // excluido = 0 also leaves out rows where excluido is null, since a null never
            // compares equal to 0.
            string sql = @"
                      select idFluxoCaixaConciliacao, banco, saldoInicial , creditoTotal , debitoTotal , saldoInicial , dtInicial, dtFinal, arquivo
                      from FluxoCaixaConciliacao fcc where excluido = 0 ;";

            return base.executaQuerySql(sql, false);
        }


        public System.Data.DataTable getTitulosPorFatura(string nrfatura)
        {
            // Rows with nrfatura 0 are never returned even when 0 is in the list, so "0, 7" yields
            // only the titles of invoice 7; the list must keep at least one number, since an empty
            // IN () is not valid SQL.
            string sql = $@"SELECT 
                               c.nrfatura,  c.dtemissao, c.idvenda, c.idtitulo, c.vltitulo, c.vltitulomo, c.idconta
                            FROM contas c 
                            WHERE c.nrfatura <> 0 and c.nrfatura in ({filtraNumeros(nrfatura)})";

            return base.executaQuerySql(sql, false);
        }

        /// <summary>
        /// With both arguments at 0 or below, this returns the first open sale (nSituacao = 1)
        /// found in any account.
        /// </summary>
        public System.Data.DataTable getSituacaoVendaPorTituloENrFatura(int idtitulo, int nrfatura)
        {
            // The base query always carries one WHERE condition, so each optional filter can begin
            // with and; idtitulo 5 with nrfatura 0 adds only c.idtitulo = 5. With no ORDER BY, SQL
            // does not fix which of several matching rows top(1) returns.
            string sql = @"SELECT top(1) vm.nSituacao, vm.idVenda  
                            FROM contas c
                            JOIN VendaMes vm on vm.idVenda = c.idvenda 
                            WHERE vm.nSituacao = 1 ";
            if (idtitulo > 0)
            {
                sql = sql + string.Format(" and c.idtitulo = {0}", idtitulo);
            }
            if (nrfatura > 0)
            {
                sql = sql + string.Format(" and c.nrfatura = {0}", nrfatura);
            }
            return base.executaQuerySql(sql, false);
        }


        /// <summary>
        /// All amounts are signed by tpconta: 1 keeps the value and any other type negates it, so a
        /// title of 100 with tpconta 2 adds -100 to vltitulo. status and corstatus are set only for
        /// tpconta 1 and 2 and are null otherwise; statusTipoBaixa is null for any dsbaixapartot
        /// other than T or P.
        /// </summary>
        public System.Data.DataTable getFatAgrupada(string dtInicial, string dtFinal, string idpessoa, string idfatagrupada)
        {
            // The outer select wraps a union: the first part sums by invoice number, the second by
            // title; the outer filter idtitulo <> 0 keeps only the per-title rows.
            string sql = @"
                            select t.* from (
                            select  0 as idtitulo, 0 as idconta, c.nrfatura, p.Idfatagrupada, p.ddata, c.dsoperacao,c.idcreddev, ps.dsRazao,pac.DsNome as Pacote,
	                            sum(case c.tpconta when 1 then c.vltitulo ELSE c.vltitulo *-1 end) as vltitulo,
	                            sum(case c.tpconta when 1 then c.vltitulomo ELSE c.vltitulomo *-1 end) as vltituloMO,
	                            sum(case c.tpconta when 1 then p.nvalor ELSE p.nvalor *-1 end) as valorPago, 
	                            sum(case c.tpconta when 1 then p.nvalorMo ELSE p.nvalorMo *-1 end) as valorPagoMO,	
	                            case when c.tpconta = 1 then 'RECEBIDO' when c.tpconta = 2 then 'PAGO' end as status,
	                            case when p.dsbaixapartot = 'T' then 'TOTAL' when p.dsbaixapartot = 'P' then 'PARCIAL' end as statusTipoBaixa,
                                case when c.tpconta = 1 then '#7FBF7F'    	                    
                                         when c.tpconta = 2 then '#FF7373' 
                                end as corstatus, 
                                '#C6E2FF' as corPacote
                            from Pagamentos p 
                            join contas c on c.idconta = p.idconta
                            join pessoas ps on ps.idPessoa = c.idcreddev
                            LEFT JOIN VendaMes vm on vm.idVenda = c.idvenda 
	                        LEFT JOIN Pacotes pac on pac.IdPacote = vm.IdPacote 
                            where p.ddata >= '" + escapaTexto(dtInicial) + "' and p.ddata <= '" + escapaTexto(dtFinal) + "' ";


            // The person and grouped-invoice filters must be appended to both halves of the union,
            // because each half has its own WHERE.
            if (!string.IsNullOrEmpty(idpessoa)) {
                // The emptiness test is on the raw argument, so a non-empty value is filtered and
                // then appended, with "12;" becoming 12.
                sql = sql + " and c.idcreddev = " + filtraNumeros(idpessoa);
            }
            if (!string.IsNullOrEmpty(idfatagrupada)) {
                // Idfatagrupada is a Pagamentos column, so this keeps only the payments made under
                // that grouped invoice, and every sum covers just those payments.
                sql = sql + " and p.Idfatagrupada = " + filtraNumeros(idfatagrupada);
            }

            // p.ddata and p.dsbaixapartot are part of the grouping, so an invoice paid on two
            // dates, or first partly and then in full, gives one row per date and settlement type.
            sql = sql + @" group by c.nrfatura,p.Idfatagrupada, p.dsbaixapartot,p.ddata,c.dsoperacao,c.idcreddev, ps.dsRazao,c.tpconta, pac.DsNome";
            sql = sql + @" union 
                        select c.idtitulo, c.idconta, 0 as nrfatura, p.Idfatagrupada, p.ddata, c.dsoperacao, c.idcreddev, ps.dsRazao,	pac.DsNome as Pacote,		
	                        sum(case c.tpconta when 1 then c.vltitulo ELSE c.vltitulo *-1 end) as vltitulo,
	                        sum(case c.tpconta when 1 then c.vltitulomo ELSE c.vltitulomo *-1 end) as vltituloMO,
	                        sum(case c.tpconta when 1 then p.nvalor ELSE p.nvalor *-1 end) as valorPago, 
	                        sum(case c.tpconta when 1 then p.nvalorMo ELSE p.nvalorMo *-1 end) as valorPagoMO,
	                        case when c.tpconta = 1 then 'RECEBIDO' when c.tpconta = 2 then 'PAGO' end as status,
	                        case when p.dsbaixapartot = 'T' then 'TOTAL' when p.dsbaixapartot = 'P' then 'PARCIAL' end as statusTipoBaixa,
                            case when c.tpconta = 1 then '#7FBF7F'    	                    
                                 when c.tpconta = 2 then '#FF7373' 
                            end as corstatus, 
                            '#C6E2FF' as corPacote
                        from Pagamentos p 
                        join contas c on c.idconta = p.idconta
                        join pessoas ps on ps.idPessoa = c.idcreddev
                        LEFT JOIN VendaMes vm on vm.idVenda = c.idvenda 
	                    LEFT JOIN Pacotes pac on pac.IdPacote = vm.IdPacote 
                    where p.ddata >= '" + escapaTexto(dtInicial) + "' and p.ddata <= '" + escapaTexto(dtFinal) + "' ";
            if (!string.IsNullOrEmpty(idpessoa)) {
                sql = sql + " and c.idcreddev = " + filtraNumeros(idpessoa);
            }
            if (!string.IsNullOrEmpty(idfatagrupada)) {
                sql = sql + " and p.Idfatagrupada = " + filtraNumeros(idfatagrupada);
            }

            // UNION removes duplicate rows, so two identical per-title aggregates collapse into
            // one.
            sql = sql + @" group by c.idtitulo,c.idconta,p.Idfatagrupada, p.dsbaixapartot,p.ddata,c.dsoperacao,c.idcreddev, ps.dsRazao,c.tpconta, pac.DsNome) as t
                       where t.idtitulo <> 0
                       order by t.ddata ";

            return base.executaQuerySql(sql, false);
        }

        /// <summary>
        /// Both bounds of the payment date range are inclusive, one row is returned per payment,
        /// and njurosdesc comes back as 0 when the payment has none.
        /// </summary>
        public System.Data.DataTable getPagamentosFatAgrupada(int idFatAgrupada, int idtitulo,  string dtInicial, string dtFinal)
        {
            string sql = @"select c.idtitulo, p.ddata, c.idtptitulo, t.dstipotitulo, c.idmoeda, m.dssigla, p.nvalor, p.nvalorMo, p.ntaxacambio, isnull(p.njurosdesc,0) njurosdesc, p.dsobs
                            from Pagamentos p 
                            join contas c on c.idconta = p.idconta
                            join tipotitulo t on t.idtipotitulo = c.idtptitulo
                            join Moedas m on m.IdMoeda = c.idmoeda
                            where p.ddata >= '" + escapaTexto(dtInicial) + "' and p.ddata <= '" + escapaTexto(dtFinal) + "' ";
            // The filters apply only when their value is above 0; a value of 0 returns every
            // payment in the date range.
            if (idFatAgrupada > 0) {
                sql = sql + string.Format(" AND p.Idfatagrupada = {0}", idFatAgrupada);
            }
            if (idtitulo > 0) {
                sql = sql + string.Format(" AND c.idtitulo = {0}", idtitulo);
            }
            return base.executaQuerySql(sql, false);
        }

        /// <summary>
        /// Each of the six slot columns CONTA1 to CONTA6 becomes its own row; an empty slot drops
        /// out through the inner join on contascontabeis.
        /// </summary>
        public System.Data.DataTable getContasContabeisFatAgrupada(int idFatAgrupada)
        {
            // The same id fills all six placeholders. Because the literal label column differs per
            // slot, UNION removes only exact repeats within a slot and never merges two slots; a
            // row with CONTA1 and CONTA3 pointing at existing accounts gives two rows.
            string sql = string.Format(@"SELECT 'CONTA1' as titulo, fac.CONTA1 as CONTA, cc.nmcontacontabil, fac.PAGOVALCONTA1 AS PAGOVALCONTA, fac.CAMBIOCONTA1 AS CAMBIOCONTA, fac.VALORNAMOEDA1 AS VALORNAMOEDA
                            FROM FatAgrupadaContas fac 
                            JOIN contascontabeis cc on cc.idcontacontabil = fac.CONTA1
                            WHERE fac.IDFATAGRUPADA = {0}
                            UNION
                            SELECT 'CONTA2', fac.CONTA2, cc.nmcontacontabil, fac.PAGOVALCONTA2, fac.CAMBIOCONTA2, fac.VALORNAMOEDA2
                            FROM FatAgrupadaContas fac 
                            join contascontabeis cc on cc.idcontacontabil = fac.CONTA2
                            WHERE fac.IDFATAGRUPADA = {1}
                            UNION
                            SELECT 'CONTA3', fac.CONTA3, cc.nmcontacontabil, fac.PAGOVALCONTA3, fac.CAMBIOCONTA3, fac.VALORNAMOEDA3
                            FROM FatAgrupadaContas fac 
                            join contascontabeis cc on cc.idcontacontabil = fac.CONTA3
                            WHERE fac.IDFATAGRUPADA = {2}
                            UNION
                            SELECT 'CONTA4', fac.CONTA4, cc.nmcontacontabil, fac.PAGOVALCONTA4, fac.CAMBIOCONTA4, fac.VALORNAMOEDA4
                            FROM FatAgrupadaContas fac 
                            join contascontabeis cc on cc.idcontacontabil = fac.CONTA4
                            WHERE fac.IDFATAGRUPADA = {3}
                            UNION
                            SELECT 'CONTA5', fac.CONTA5, cc.nmcontacontabil, fac.PAGOVALCONTA5, fac.CAMBIOCONTA5, fac.VALORNAMOEDA5
                            FROM FatAgrupadaContas fac 
                            join contascontabeis cc on cc.idcontacontabil = fac.CONTA5
                            WHERE fac.IDFATAGRUPADA = {4}
                            UNION
                            SELECT 'CONTA6', fac.CONTA6, cc.nmcontacontabil, fac.PAGOVALCONTA6, fac.CAMBIOCONTA6, fac.VALORNAMOEDA6
                            FROM FatAgrupadaContas fac 
                            join contascontabeis cc on cc.idcontacontabil = fac.CONTA6
                            WHERE fac.IDFATAGRUPADA = {5};", idFatAgrupada, idFatAgrupada, idFatAgrupada, idFatAgrupada, idFatAgrupada, idFatAgrupada);
    

            return base.executaQuerySql(sql, false);
        }

        /// <summary>
        /// titulos is a comma list of title ids; a title with several payments returns one row per
        /// payment.
        /// </summary>
        public System.Data.DataTable getTitulosBaixados(string titulos)
        {
            // The inner join on Pagamentos means a listed title with no payment returns no row;
            // after filtering, the list needs at least one id, since an empty IN () is not valid
            // SQL.
            string sql = @"
                   select c.idconta, c.idtitulo, p.ddata, c.idtptitulo, t.dstipotitulo, 
		                    c.idmoeda, m.dssigla, c.idcreddev, p2.dsRazao,
		                    p.nvalor, p.nvalorMo, p.ntaxacambio, isnull(p.njurosdesc,0) njurosdesc, p.dsobs 
                    from contas c 
                    join Pagamentos p on p.idconta = c.idconta
                    join tipotitulo t on t.idtipotitulo = c.idtptitulo
                    join Moedas m on m.IdMoeda = c.idmoeda
                    join pessoas p2 on p2.idPessoa = c.idcreddev
                    where c.idtitulo in (" + filtraNumeros(titulos) + ");";
            return base.executaQuerySql(sql, false);
        }

        /// <summary>
        /// periodo "0" filters by issue date and "1" by due date; any other value applies no date
        /// filter.
        /// </summary>
        public System.Data.DataTable getFluxoCaixaContas(string dtInicial, string dtFinal, string tipoTitulos, string periodo, string idMoeda, int idAgrupamentoFechaFxCxa)
        {
            // The first half groups titles that have an invoice number into one row per invoice,
            // with the paid columns fixed at 0.
            string sql = @"
                    SELECT 
                        0 as idconta, 0 as idtitulo, c.nrfatura, 0 as idparcela, c.idcreddev, p.dsRazao, pac.DsNome as Pacote,
                        c.idtptitulo, t.dstipotitulo, c.idmoeda, m.dssigla,
                        case c.tpconta when 1 then sum(c.vltitulo) ELSE sum(c.vltitulo)*-1 end as vltitulo,
                        case c.tpconta when 1 then sum(c.vltitulomo) ELSE sum(c.vltitulomo)*-1 end as vltitulomo,    0 valorPago, 0 as valorPagomo,
                        case c.tpconta when 1 then sum(c.vltitulo)-sum(pgto.nvalor) ELSE (sum(c.vltitulo)-sum(pgto.nvalor))*-1 end as vlSaldo,
                        case c.tpconta when 1 then sum(c.vltitulomo)-sum(pgto.nvalormo) ELSE (sum(c.vltitulomo)-sum(pgto.nvalormo))*-1 end as vlSaldomo,                    
                        case when c.tpconta = 1 then 'A RECEBER'    	                    
                            when c.tpconta = 2 then 'A PAGAR' end as status,
                          case when c.tpconta = 1 then '#7FBF7F'    	                    
                                when c.tpconta = 2 then '#FF7373' end as corstatus, '#C6E2FF' as corPacote
                    FROM contas c
                    JOIN pessoas p on p.idPessoa = c.idcreddev
                    JOIN Moedas m on m.IdMoeda = c.idmoeda
                    JOIN tipotitulo t on t.idtipotitulo = c.idtptitulo
                    LEFT JOIN VendaMes vm on vm.idVenda = c.idvenda 
                    LEFT JOIN Pacotes pac on pac.IdPacote = vm.IdPacote 
                    CROSS APPLY (select isnull(sum(nvalor),0) nvalor, isnull(sum(nvalormo),0) nvalormo from Pagamentos where idconta = c.idconta) pgto
                    LEFT JOIN AdmCC ac on ac.idtipotitulo = t.idtipotitulo
                    WHERE c.nrfatura is not null and c.naberfech = 0 ";
            // Each filter is repeated in the second half of the union, since each half has its own
            // WHERE.
            if (periodo == "0") {
               // periodo is compared as a string, so only exactly "0" or "1" add a date range; "
               // 0" or null add none, and both bounds are inclusive.
               sql = sql + " AND c.dtemissao >= '" + escapaTexto(dtInicial) + "' and c.dtemissao <= '" + escapaTexto(dtFinal) + "' ";
            }
            if (periodo == "1") {
               sql = sql + " AND c.dtvencimento >= '" + escapaTexto(dtInicial) + "' and c.dtvencimento <= '" + escapaTexto(dtFinal) + "' ";
            }
            if (!string.IsNullOrEmpty(idMoeda)) {
                sql = sql + " AND c.idmoeda = " + filtraNumeros(idMoeda);
            }
            // Filtering on ac.idadmcc drops titles whose type has no AdmCC row, because the left
            // join leaves their idadmcc null.
            if (idAgrupamentoFechaFxCxa > 0) {
                sql = sql + string.Format(" AND ac.idadmcc = {0}", idAgrupamentoFechaFxCxa);
            }
            if (!string.IsNullOrEmpty(tipoTitulos)) {
                sql = sql + " AND c.idtptitulo in (" + filtraNumeros(tipoTitulos) + ") ";
            }
            // The CROSS APPLY above yields one row per title even without payments, and its isnull
            // turns the missing sums into 0, so vlSaldo is then the full title value; a title of
            // 300 with 100 paid and tpconta 2 gives vlSaldo -200. tpconta is in the grouping, so
            // receivables and payables on one invoice come back as separate rows.
            sql = sql + @"  GROUP BY 
                        c.nrfatura, c.idcreddev, p.dsRazao,
                        c.idtptitulo,t.dstipotitulo,c.idmoeda, m.dssigla, c.tpconta, c.naberfech, pac.DsNome  ";
            // The second half returns titles without an invoice number one by one, with their
            // nrfatura shown as 0.
            sql = sql + @"
                    UNION
                    SELECT 
                       c.idconta, c.idtitulo, isnull(c.nrfatura,0) as nrfatura, c.idparcela, c.idcreddev, p.dsRazao, pac.DsNome as Pacote,
                       c.idtptitulo, t.dstipotitulo, c.idmoeda, m.dssigla,
                       case c.tpconta when 1 then sum(c.vltitulo) ELSE sum(c.vltitulo)*-1 end as vltitulo,
                       case c.tpconta when 1 then sum(c.vltitulomo) ELSE sum(c.vltitulomo)*-1 end as vltitulomo,
                       case c.tpconta when 1 then sum(pgto.nvalor) ELSE sum(pgto.nvalor)*-1 end as valorPago,
                       case c.tpconta when 1 then sum(pgto.nvalormo) ELSE sum(pgto.nvalormo)*-1 end as valorPagomo,   
                       case c.tpconta when 1 then sum(c.vltitulo)-sum(pgto.nvalor) ELSE (sum(c.vltitulo)-sum(pgto.nvalor))*-1 end as vlSaldo,
                       case c.tpconta when 1 then sum(c.vltitulomo)-sum(pgto.nvalormo) ELSE (sum(c.vltitulomo)-sum(pgto.nvalormo))*-1 end as vlSaldomo,
                       case when c.tpconta = 1 then 'A RECEBER'    	                    
                            when c.tpconta = 2 then 'A PAGAR' end as status,
                      case when c.tpconta = 1 then '#7FBF7F'    	                    
                            when c.tpconta = 2 then '#FF7373' end as corstatus, '#C6E2FF' as corPacote
                    FROM contas c
                    JOIN pessoas p on p.idPessoa = c.idcreddev
                    JOIN Moedas m on m.IdMoeda = c.idmoeda
                    JOIN tipotitulo t on t.idtipotitulo = c.idtptitulo
                    LEFT JOIN VendaMes vm on vm.idVenda = c.idvenda 
                    LEFT JOIN Pacotes pac on pac.IdPacote = vm.IdPacote 
                    CROSS APPLY (select isnull(sum(nvalor),0) nvalor, isnull(sum(nvalormo),0) nvalormo from Pagamentos where idconta = c.idconta) pgto
                    LEFT JOIN AdmCC ac on ac.idtipotitulo = t.idtipotitulo
                    WHERE c.nrfatura is null and c.naberfech = 0  ";
            // These repeat the first half's filters one for one; a filter added to only one half
            // would make the two halves select different sets of titles.
            if (periodo == "0") {
                sql = sql + " AND c.dtemissao >= '" + escapaTexto(dtInicial) + "' and c.dtemissao <= '" + escapaTexto(dtFinal) + "' ";
            }
            if (periodo == "1") {
                sql = sql + " AND c.dtvencimento >= '" + escapaTexto(dtInicial) + "' and c.dtvencimento <= '" + escapaTexto(dtFinal) + "' ";
            }
            if (!string.IsNullOrEmpty(idMoeda)) {
                sql = sql + " AND c.idmoeda = " + filtraNumeros(idMoeda);
            }
            if (idAgrupamentoFechaFxCxa > 0) {
                sql = sql + string.Format(" AND ac.idadmcc = {0}", idAgrupamentoFechaFxCxa);
            }
            if (!string.IsNullOrEmpty(tipoTitulos)) {
                sql = sql + " AND idtptitulo in (" + filtraNumeros(tipoTitulos) + ") ";
            }
            // In a UNION the ORDER BY sorts the combined result, so invoice rows with numbers
            // above 0 come before the single titles, whose nrfatura is shown as 0.
            sql = sql + @" GROUP BY 
                        c.idconta, c.idtitulo, c.nrfatura, c.idparcela, c.idcreddev, p.dsRazao, 
                        c.idtptitulo, t.dstipotitulo, c.idmoeda, m.dssigla, c.tpconta, c.naberfech, pac.DsNome
                       ORDER BY c.nrfatura desc ";
            return base.executaQuerySql(sql, false);
        }

        /// <summary>
        /// Doubles single quotes for use inside a quoted SQL literal; null becomes empty.
        /// </summary>
        private static string escapaTexto(string valor)
        {
            // For example, a'b becomes a''b, which SQL reads back as a'b inside the quotes.
            return (valor ?? "").Replace("'", "''");
        }

        /// <summary>
        /// Keeps only digits, commas and whitespace, so "1,2;x" becomes "1,2"; null becomes empty.
        /// </summary>
        private static string filtraNumeros(string valor)
        {
            // The character class is negated, so each match is a disallowed character replaced by
            // nothing; whitespace survives, and "1, 2" keeps its space, which an IN list accepts.
            return Regex.Replace(valor ?? "", @"[^0-9,\s]", "");
        }
    }
}
