/*
 * Builds and runs the SQL behind ledger entries (lancamentos). It holds a private writer that
 * turns a sale into one entry row, paged list and search queries each paired with a count query,
 * lookups for one entry, a currency and a historico, a delete of system-generated entries, and a
 * reset of everything tied to a commission invoice. Every statement is assembled as text, by
 * concatenation or string.Format, and handed to executaQuerySql from cGeradorSql. Each page query
 * numbers rows with ROW_NUMBER over idlancamento and keeps rows start+1 through start+length,
 * while its count partner applies the same fragments without paging and returns Rows.Count, so a
 * caller passes both the same filters. Free-text filters have single quotes doubled, and braces
 * doubled wherever string.Format runs after the filter is appended.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public partial class cLancamentos : cGeradorSql
    {

        /// <summary>
        /// Writes one entry for the sale held in objvendames. Amount strings may use a decimal
        /// comma, and the three date strings are parsed with Convert.ToDateTime and stored as
        /// yyyy-MM-dd. Rows written here carry dssistemagerou 'S' and idlancamentodavenda equal to
        /// the sale id, which are the columns deletaLancamento filters on.
        /// </summary>
        private void incluilancamento(cVendasMes objvendames, string idmoeda, string dsoperacao, string dscomplemento, string dscomplementoII, string vlvalor, string idcontacontabil, string idreduzido, string idexterno, string vlvalormo, string vlcambio, int idusuario, string idpacote, SqlTransaction transacao, string dtlancamento = "", string dtcompetencia = "", int idUnidadeItem = 0, int idItem= 0, string dsoperacaocontas = "", string idescala = null, string idcontrapartida = null, string idcartoesdavenda="" )
        {

            // A separate entry object created on the caller's transaction keeps this row's fields
            // apart from the current instance while taking part in the same transaction.
            cLancamentos ilanc = new cLancamentos(transacao);
            // The complement is cut to its first 60 characters, so a 75-character text keeps
            // characters 0 to 59. A null dscomplemento throws here on Length.
            if (dscomplemento.Length > 60)
            {
                dscomplemento = dscomplemento.Substring(0, 60);
            }
            ilanc.addCampo("idvenda", objvendames.getValor("idVenda"), true);
            // addCampo is called for idItem only when it is positive, so the default 0 adds no
            // item id.
            if (idItem > 0)
            {
                ilanc.addCampo("idItem", idItem.ToString(), true);
            }
            // With no item unit (0), both idunidade and idempresa take the sale's idEmpresa;
            // otherwise both take idUnidadeItem. Either way the two columns hold the same value in
            // rows from this method.
            if (idUnidadeItem == 0)
            {
                ilanc.addCampo("idunidade", objvendames.getValor("idEmpresa"), true);
                ilanc.addCampo("idempresa", objvendames.getValor("idEmpresa"), true);
            }
            else
            {
                ilanc.addCampo("idunidade", idUnidadeItem.ToString(), true);
                ilanc.addCampo("idempresa", idUnidadeItem.ToString(), true);
            }

            // With no dtlancamento, the movement date comes from the sale's dDataEmissao and the
            // competence date from dDataContabil. With dtlancamento, the movement date is
            // dtlancamento and the competence date is dtcompetencia, or dtlancamento again when
            // dtcompetencia is empty, so both columns then get the same day.
            if (dtlancamento == "")
            {
                // The getValor results go through Convert.ToDateTime, so an unparsable sale date
                // throws before Insert is reached.
                ilanc.addCampo("dtmovimento", Convert.ToDateTime(objvendames.getValor("dDataEmissao")).ToString("yyyy-MM-dd"), true);
                ilanc.addCampo("dtCompetencia", Convert.ToDateTime(objvendames.getValor("dDataContabil")).ToString("yyyy-MM-dd"), true);
            }
            else
            {
                ilanc.addCampo("dtmovimento", Convert.ToDateTime(dtlancamento).ToString("yyyy-MM-dd"), true);
                if (dtcompetencia == "")
                {
                    ilanc.addCampo("dtCompetencia", Convert.ToDateTime(dtlancamento).ToString("yyyy-MM-dd"), true);
                }
                else
                {
                    ilanc.addCampo("dtCompetencia", Convert.ToDateTime(dtcompetencia).ToString("yyyy-MM-dd"), true);
                }

            }

            // Marks the row as system generated with the char 'S'. deletaLancamento only removes
            // rows marked 'S', and listaLancamentos shows such rows only when one of the
            // reimbursement ids is set.
            ilanc.addCampo("dssistemagerou", 'S', true);
            
            ilanc.addCampo("idcentrocusto", objvendames.getValor("idCentroCusto"), true);
            ilanc.addCampo("dscomplemento", dscomplemento, true);
            ilanc.addCampo("dscomplementoII", dscomplementoII, true);
            // Amounts arrive as text, and replacing the comma with a dot turns '1234,56' into
            // '1234.56'. vlvalormo and vlvalormo's exchange rate, vlcambio, get the same
            // treatment.
            ilanc.addCampo("vlvalor", vlvalor.Replace(",", "."), true);
            ilanc.addCampo("idcontacontabil", idcontacontabil, true);
            ilanc.addCampo("idreduzido", idreduzido, true);
            ilanc.addCampo("idexterno", idexterno, true);
            ilanc.addCampo("idpacote", idpacote, true);
            ilanc.addCampo("vlvalormo", vlvalormo.Replace(",", "."), true);
            ilanc.addCampo("vlcambio", vlcambio.Replace(",", "."), true);
            ilanc.addCampo("dsoperacao", dsoperacao, true);
            // The sale id is written both as idvenda and as idlancamentodavenda, and
            // deletaLancamento looks rows up by the second.
            ilanc.addCampo("idlancamentodavenda", objvendames.getValor("idVenda"), true);
            ilanc.addCampo("idmoeda", idmoeda, true);
            ilanc.addCampo("dsoperacaocontas", dsoperacaocontas, true);
            ilanc.addCampo("idescala", idescala, true);
            ilanc.addCampo("idreduzidocpartida", idcontrapartida, true);
            ilanc.addCampo("idcartoesdavenda", idcartoesdavenda, true);

            // Insert receives the acting user's id. The method returns nothing and ilanc is local,
            // so the caller cannot read the new key from here.
            ilanc.Insert(idusuario);

        }
        /// <summary>
        /// Returns one page of entries that were typed by hand (dssistemagerou 'N') or that carry a
        /// received, paid or profit reimbursement id, joined to their account, the account's
        /// currency symbol (moeda) and the user. dtmovimento2 and idconta are pasted into the WHERE
        /// clause unchanged, so each must be empty or a complete condition starting with AND.
        /// </summary>
        public DataTable listaLancamentos(string dsfiltro, int iDisplayStart, int iDisplayLength, string dtmovimento2, string idconta) {
               string sql = @"
                select *
                from (
                SELECT  idlancamento, lancamentos.idunidade, idempresa, dtmovimento, dtcompetencia, lancamentos.dscomplemento, dscomplementoII,
                vlvalor, idcentrocusto, lancamentos.idcontacontabil, idhistorico, idreduzido, idexterno, dsoperacao, idlancamentocpartida,
                idreduzidocpartida, idexternocpartida, idcontacontabilcpartida, idunidadecpartida,
                dssistemagerou, ROW_NUMBER() OVER (order by  lancamentos.idlancamento) as RowNumber,
                idservico,vlvalormoeda,vlcambio,moedas.dsSimbolo as moeda
                FROM    lancamentos 
                        left outer join contascontabeis on contascontabeis.idcontacontabil = lancamentos.idreduzido
						left outer join moedas on moedas.IdMoeda = contascontabeis.idmoeda
                        left outer join usuarios usu on usu.idusuario = lancamentos.idusuario
                WHERE   1=1 and (dssistemagerou = 'N'  or  not idreembolsorecebido is null or not idreembolsopago is null  or not idreembolsolucro is null)
                " + dtmovimento2 +" "+  idconta  +@"
 ";
            
            // An empty filter adds nothing. Otherwise the filter ORs LIKE '%text%' tests over the
            // entry's columns, date and numeric ones included, which SQL Server compares through
            // their text form. A null filter passes this test and becomes an empty pattern, LIKE
            // '%%'.
            if (dsfiltro != "") {
                    // Doubling single quotes keeps the text inside the SQL string literal, so
                    // d'agua is searched as d''agua. Braces need no doubling, because the format
                    // string below is separate from sql.
                    dsfiltro = (dsfiltro ?? "").Replace("'", "''");
                    sql += " AND (lancamentos.dtmovimento LIKE '%" + dsfiltro + "%'";
                    sql += " OR lancamentos.idunidade LIKE '%" + dsfiltro + "%'";
                    sql += " OR lancamentos.idempresa LIKE '%" + dsfiltro + "%'";
                    sql += " OR lancamentos.dscomplemento LIKE '%" + dsfiltro + "%'";
                    sql += " OR lancamentos.dscomplementoII LIKE '%" + dsfiltro + "%'";
                    sql += " OR lancamentos.idcentrocusto LIKE '%" + dsfiltro + "%'";
                    sql += " OR lancamentos.idcontacontabil LIKE '%" + dsfiltro + "%'";
                    sql += " OR lancamentos.idreduzido LIKE '%" + dsfiltro + "%'";
                    sql += " OR lancamentos.idexterno LIKE '%" + dsfiltro + "%'";
                    sql += " OR lancamentos.dsoperacao LIKE '%" + dsfiltro + "%'";
                    sql += " OR lancamentos.idlancamentocpartida LIKE '%" + dsfiltro + "%'";
                    sql += " OR lancamentos.idreduzidocpartida LIKE '%" + dsfiltro + "%'";
                    sql += " OR lancamentos.vlvalor LIKE '%" + dsfiltro + "%'";
                    sql += " OR lancamentos.idservico LIKE '%" + dsfiltro + "%'";
                    sql += " OR lancamentos.idcontacontabil LIKE '%" + dsfiltro + "%')"; 
            }
            // Closes the derived table and keeps the requested page. With iDisplayStart 20 and
            // iDisplayLength 10 the condition reads RowNumber between 20 + 1 and 20 + 10, which
            // gives rows 21 to 30 in idlancamento order.
            sql += string.Format(") Derived where RowNumber between {0} + 1 and {0} + {1}", iDisplayStart, iDisplayLength);
               
            return executaQuerySql(sql);
        }

        /// <summary>
        /// Counts the rows listaLancamentos pages through, with the same dssistemagerou and
        /// reimbursement condition, by loading every matching idlancamento. dtmovimento2 and
        /// idconta fill {0} and {1} before the filter is appended, so braces typed in the filter
        /// never reach string.Format.
        /// </summary>
        public int countLancamentos(object dsfiltro, object dtmovimento2, string idconta)
        {
            string sql = string.Format(@"
                  SELECT   idlancamento, ROW_NUMBER() OVER (order by  lancamentos.idlancamento) as RowNumber,
                idservico
                  FROM     lancamentos
                  WHERE    1=1 and (dssistemagerou = 'N'  or  not idreembolsorecebido is null or not idreembolsopago is null  or not idreembolsolucro is null)  {0} {1}
", dtmovimento2, idconta);
            
            if (dsfiltro != (object)"") {
                    // Convert.ToString turns a null filter into an empty string before the quotes
                    // are doubled, which leaves a LIKE '%%' test.
                    dsfiltro = Convert.ToString(dsfiltro).Replace("'", "''");
                    sql = sql + " AND (lancamentos.dtmovimento LIKE '%" + dsfiltro + "%'";
                    sql = sql + " OR lancamentos.idunidade LIKE '%" + dsfiltro + "%'";
                    sql = sql + " OR lancamentos.idempresa LIKE '%" + dsfiltro + "%'";
                    sql = sql + " OR lancamentos.dscomplemento LIKE '%" + dsfiltro + "%'";
                    sql = sql + " OR lancamentos.dscomplementoII LIKE '%" + dsfiltro + "%'";
                    sql = sql + " OR lancamentos.idcentrocusto LIKE '%" + dsfiltro + "%'";
                    sql = sql + " OR lancamentos.idcontacontabil LIKE '%" + dsfiltro + "%'";
                    sql = sql + " OR lancamentos.idreduzido LIKE '%" + dsfiltro + "%'";
                    sql = sql + " OR lancamentos.idexterno LIKE '%" + dsfiltro + "%'";
                    sql = sql + " OR lancamentos.dsoperacao LIKE '%" + dsfiltro + "%'";
                    sql = sql + " OR lancamentos.idlancamentocpartida LIKE '%" + dsfiltro + "%'";
                    sql = sql + " OR lancamentos.idreduzidocpartida LIKE '%" + dsfiltro + "%'";
                    sql = sql + " OR lancamentos.vlvalor LIKE '%" + dsfiltro + "%'";
                    sql = sql + " OR lancamentos.idservico LIKE '%" + dsfiltro + "%'";
                    sql = sql + " OR lancamentos.idcontacontabil LIKE '%" + dsfiltro + "%')";
                }
               
           // The count is the size of the fetched table, so every matching row is transferred just
           // to be counted.
           return executaQuerySql(sql).Rows.Count;
        }

        /// <summary>
        /// Loads one entry with both sides resolved: the debit account (ccd, through idreduzido)
        /// and the credit account (ccc, through idreduzidocpartida), each with its currency, plus
        /// the external person on each side. id is formatted straight into the WHERE clause, so it
        /// must be a number or numeric text. All joins are LEFT, so a missing account or person
        /// yields nulls rather than a missing row, and an unknown id yields an empty table.
        /// </summary>
        public DataTable getLancamentoCambio(object id) {
            // vlcambio is cast to decimal(6,4), which holds values up to 99.9999 and rounds to
            // four decimal places, so 5.123456 comes back as 5.1235 in vlcotacao.
            string sql = @"
                      SELECT  l.idlancamento, l.idlancamentocpartida, Uni.idunidade AS idunidadedebito, l.idunidadecpartida AS idunidadecredito, l.idvenda,
                    l.vlvalor, l.vlvalormo AS vlvalormo,cast(l.vlcambio as decimal(6,4)) AS vlcotacao, l.idhistorico, l.dscomplemento, l.dscomplementoII,
                    l.dtcompetencia AS dtcompetencia, l.idservico, l.idpacote, l.idcentrocusto, l.dtmovimento AS dtmovimento,
                    ccd.idcontacontabil AS iddebito, ccd.dscodcontabil AS dscodcontabildebito, ccd.idmoeda AS idmoedadebito, M.dsSimbolo AS dssimbolodebito, M.dsFatorConversao AS fatorconversao,
                    ccd.nmcontacontabil+' '+' - '+' Reduzido: ' + CAST(ccd.idcontacontabil AS varchar(30)) AS dsdebito, M.dssigla dssigladebito,
                    ccc.idcontacontabil AS idcredito, ccc.dscodcontabil AS dscodcontabilcredito, ccc.idmoeda AS idmoedaexterno, Mo.dsSimbolo AS dssimboloexterno, Mo.dsFatorConversao AS fatorconversaoexterno,                 
                    ccc.nmcontacontabil+' - '+' Reduzido: ' + CAST(ccc.idcontacontabil AS varchar(30)) AS dscredito, Mo.dssigla dssiglacredito,
                    l.idexterno AS idexternodebito, ccd.flexterno, ccc.flexterno flexternocpartida,
                    P.dsRazao+ ' - ' + ' ID:' +CAST(P.idPessoa AS varchar(20)) AS dsdebitoexterno,
                    l.idexternocpartida AS idexternocredito,
                    Pe.dsRazao+ ' - ' + ' ID:' +CAST(Pe.idPessoa AS varchar(20)) AS dscreditoexterno
                    FROM    lancamentos AS l
                    LEFT JOIN contascontabeis AS ccd ON l.idreduzido = ccd.idcontacontabil
                    LEFT JOIN Moedas AS M ON ccd.idmoeda = M.IdMoeda
                    LEFT JOIN contascontabeis AS ccc ON l.idreduzidocpartida = ccc.idcontacontabil
                    LEFT JOIN Moedas AS Mo ON ccc.idmoeda = Mo.IdMoeda
                    LEFT JOIN unidades AS Uni ON l.idunidade = Uni.idunidade   
                    LEFT JOIN pessoas AS P ON l.idexterno = P.idPessoa
                    LEFT JOIN pessoas AS Pe ON l.idexternocpartida = Pe.idPessoa             
                    WHERE   l.idlancamento = {0}
                    ";
            
            // id replaces {0}, and the template contains no other braces.
            sql = string.Format(sql, id);
            return executaQuerySql(sql);
        }

        /// <summary>
        /// Runs the same lookup as getLancamentoCambio, with these differences: vlcambio is not
        /// rounded, account labels read 'name (id)', the credit currency is also exposed under the
        /// *credito aliases, and the package name comes back as dspacote through idpacote.
        /// </summary>
        public DataTable getLancamento(object id) {
            string sql = @"
                      SELECT  l.idlancamento, l.idlancamentocpartida, Uni.idunidade AS idunidadedebito, l.idunidadecpartida AS idunidadecredito, l.idvenda,
                    l.vlvalor, l.vlvalormo AS vlvalormo, l.vlcambio AS vlcotacao, l.idhistorico, l.dscomplemento, l.dscomplementoII,
                    l.dtcompetencia AS dtcompetencia, l.idservico, l.idpacote, l.idcentrocusto, l.dtmovimento AS dtmovimento,
                    ccd.idcontacontabil AS iddebito, ccd.dscodcontabil AS dscodcontabildebito, ccd.idmoeda AS idmoedadebito, M.dsSimbolo AS dssimbolodebito, M.dsFatorConversao AS fatorconversao,
                    ccd.nmcontacontabil+' ('+CAST(ccd.idcontacontabil AS varchar(30))+')' AS dsdebito, M.dssigla dssigladebito,
                    ccc.idcontacontabil AS idcredito, ccc.dscodcontabil AS dscodcontabilcredito, ccc.idmoeda AS idmoedaexterno, ccc.idmoeda AS idmoedacredito, 
                    Mo.dsSimbolo AS dssimboloexterno, Mo.dsFatorConversao AS fatorconversaoexterno,                 
                    Mo.dsSimbolo AS dssimbolocredito, Mo.dsFatorConversao AS fatorconversacredito,   
                    ccc.nmcontacontabil+' ('+ CAST(ccc.idcontacontabil AS varchar(30))+')' AS dscredito, Mo.dssigla dssiglacredito,
                    l.idexterno AS idexternodebito, ccd.flexterno, ccc.flexterno flexternocpartida,
                    P.dsRazao+ ' - ' + ' ID:' +CAST(P.idPessoa AS varchar(20)) AS dsdebitoexterno,
                    l.idexternocpartida AS idexternocredito,
                    Pe.dsRazao+ ' - ' + ' ID:' +CAST(Pe.idPessoa AS varchar(20)) AS dscreditoexterno,
                    pac.dsNome as dspacote
                    FROM    lancamentos AS l
                    LEFT JOIN contascontabeis AS ccd ON l.idreduzido = ccd.idcontacontabil
                    LEFT JOIN Moedas AS M ON ccd.idmoeda = M.IdMoeda
                    LEFT JOIN contascontabeis AS ccc ON l.idreduzidocpartida = ccc.idcontacontabil
                    LEFT JOIN Moedas AS Mo ON ccc.idmoeda = Mo.IdMoeda
                    LEFT JOIN unidades AS Uni ON l.idunidade = Uni.idunidade   
                    LEFT JOIN pessoas AS P ON l.idexterno = P.idPessoa
                    LEFT JOIN pessoas AS Pe ON l.idexternocpartida = Pe.idPessoa          
                    LEFT JOIN pacotes as pac on pac.idpacote = l.idpacote
                    WHERE   l.idlancamento = {0}
                    ";
            
            sql = string.Format(sql, id);
            return executaQuerySql(sql);
        }

        /// <summary>
        /// Returns the id and symbol of the currency whose idMoeda is 1.
        /// </summary>
        public DataTable insereSimbolo()
        {
            string sql = @"
SELECT idmoeda AS id, dssimbolo AS simbolo
FROM   Moedas
WHERE  idMoeda = 1
";
            // string.Format with no arguments returns the text unchanged, because the template has
            // no braces.
            sql = string.Format(sql);
            return executaQuerySql(sql);
        }

        /// <summary>
        /// Returns the id and conversion factor of the currency whose idMoeda is 1, in the same way
        /// as insereSimbolo.
        /// </summary>
        public DataTable insereConversao()
        {
            string sql = @"
SELECT idmoeda AS id, dsFatorConversao AS conversao
FROM   Moedas
WHERE  idMoeda = 1
";
            sql = string.Format(sql);
            return executaQuerySql(sql);
        }

        /// <summary>
        /// Resolves a historico into its debit and credit accounts. Accounts and their currencies
        /// are inner joins, so a historico whose account or currency is missing returns no row. The
        /// external people (extdebito, extcredito) are left joins and may be null, and their
        /// idunidade fills idunidadedebito and idunidadecredito.
        /// </summary>
        public DataTable getHistorico(object idhistorico) {
            string sql = @"
SELECT  C.idcontacontabil AS idcontadebito, C.dscodcontabil AS codcontabildebito,
           C.nmcontacontabil + ' (' +CAST(C.idcontacontabil AS varchar(20)) + ')' AS dscontadebito, C.flexterno AS flexternodebito,
           h.extdebito iddebitoexterno, p.dsRazao dsdebitoexterno, C.idmoeda AS idmoedadebito, p.idunidade idunidadedebito, m.dssigla dssigladebito,
           CC.idcontacontabil AS idcontacredito, CC.dscodcontabil AS codcontabilcredito,
           CC.nmcontacontabil + ' (' + CAST(CC.idcontacontabil AS varchar(20)) +')' AS dscontacredito, CC.flexterno AS flexternocredito,
           h.extcredito idcreditoexterno,pp.dsRazao dscreditoexterno, pp.idunidade idunidadecredito, CC.idmoeda AS idmoedacredito, mm.dssigla dssiglacredito
                    FROM    historicos AS H
           JOIN contascontabeis AS C ON H.contadebito = C.idcontacontabil
           JOIN Moedas m ON m.idmoeda = c.idmoeda
           LEFT JOIN pessoas p on p.idPessoa = h.extdebito
           JOIN contascontabeis AS CC ON H.contacredito = CC.idcontacontabil
           JOIN Moedas mm on mm.idmoeda = cc.idmoeda
           LEFT JOIN pessoas pp on pp.idPessoa = h.extcredito
                    WHERE   H.idhistorico = {0}
";
            sql = string.Format(sql, idhistorico);
            return executaQuerySql(sql);
        }
        
        /// <summary>
        /// Search page in which {0} and {1} are the paging bounds, and conta, dscomp, dtmovimento2,
        /// valor and idvenda fill {2} to {6} as raw SQL fragments, each empty or a full AND
        /// condition. Unlike listaLancamentos, it does not filter on dssistemagerou, so generated
        /// entries are included, and it also returns idfatagrupada.
        /// </summary>
        public DataTable pesquisaLancamento(string dsfiltro, int iDisplayStart, int iDisplayLength, object conta, object dscomp, object dtmovimento2, object valor, object idvenda)
        {
            string sql = @"
                select *
                from (
                    SELECT  idlancamento, lancamentos.idunidade, idempresa, dtmovimento, dtcompetencia, dscomplemento, dscomplementoII,
                            vlvalor, idcentrocusto, lancamentos.idcontacontabil, idhistorico, idreduzido, idexterno, dsoperacao, idlancamentocpartida,
                            idreduzidocpartida, idexternocpartida, idcontacontabilcpartida, idunidadecpartida,
                            dssistemagerou, ROW_NUMBER() OVER (order by  lancamentos.idlancamento) as RowNumber,
                            idservico,vlvalormoeda,vlcambio,moedas.dsSimbolo as moeda, idfatagrupada
                        FROM    lancamentos left outer join contascontabeis on contascontabeis.idcontacontabil = lancamentos.idreduzido
						left outer join moedas on moedas.IdMoeda = contascontabeis.idmoeda
                    WHERE   1=1 {2} {3} {4} {5} {6}
                ";
            
            if (dsfiltro != "") {
                // Braces are doubled as well, because string.Format runs after the filter is
                // appended. A single { in the text would otherwise be read as a placeholder and
                // make Format throw a FormatException.
                dsfiltro = (dsfiltro ?? "").Replace("'", "''").Replace("{", "{{").Replace("}", "}}");
                sql = sql + " AND (lancamentos.dtmovimento LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR lancamentos.idunidade LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR lancamentos.idempresa LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR lancamentos.dscomplemento LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR lancamentos.dscomplementoII LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR lancamentos.idcentrocusto LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR lancamentos.idcontacontabil LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR lancamentos.idreduzido LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR lancamentos.idexterno LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR lancamentos.dsoperacao LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR lancamentos.idlancamentocpartida LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR lancamentos.idreduzidocpartida LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR lancamentos.idservico LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR lancamentos.vlvalor LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR lancamentos.idcontacontabil LIKE '%" + dsfiltro + "%')"; 
            }
            // Paging picks rows by idlancamento order and only then sorts that page by
            // dtmovimento. With start 0 and length 10, the ten lowest ids come back ordered by
            // date.
            sql += @") Derived where RowNumber between {0} + 1 and {0} + {1}  order by dtmovimento ";
            sql = string.Format(sql,new Object[] { iDisplayStart, iDisplayLength, conta, dscomp, dtmovimento2, valor, idvenda });
            
            return executaQuerySql(sql);
        }

        /// <summary>
        /// Count for pesquisaLancamento, with the same five fragments in {0} to {4}. dsfiltro is
        /// read through ToString, so it must not be null.
        /// </summary>
        public int countPesquisaLancamento(object dsfiltro, object conta, object dscomp, object dtmovimento2, object valor, object idvenda) {
            const string sql0 = @"
                      SELECT   idlancamento, idunidade, idempresa, dtmovimento, dtcompetencia, dscomplemento, dscomplementoII,
                                vlvalor, idcentrocusto, idcontacontabil, idhistorico, idreduzido, idexterno, dsoperacao, idlancamentocpartida,
                                idreduzidocpartida, idexternocpartida, idcontacontabilcpartida, idunidadecpartida, idhistorico,
                                dssistemagerou, ROW_NUMBER() OVER (order by  lancamentos.idlancamento) as RowNumber,
                                idservico
                      FROM     lancamentos
                      WHERE    1=1  {0} {1} {2} {3} {4}
";
            // Works on a copy of the constant template. The filter is appended before Format,
            // which is why the braces in it are doubled.
            string sql = sql0;
            if (dsfiltro.ToString() != "") {
                dsfiltro = dsfiltro.ToString().Replace("'", "''").Replace("{", "{{").Replace("}", "}}");
                sql = sql + " AND (lancamentos.dtmovimento LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR lancamentos.idunidade LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR lancamentos.idempresa LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR lancamentos.dscomplemento LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR lancamentos.dscomplementoII LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR lancamentos.idcentrocusto LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR lancamentos.idcontacontabil LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR lancamentos.idreduzido LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR lancamentos.idexterno LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR lancamentos.dsoperacao LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR lancamentos.idlancamentocpartida LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR lancamentos.idreduzidocpartida LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR lancamentos.idservico LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR lancamentos.vlvalor LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR lancamentos.idcontacontabil LIKE '%" + dsfiltro + "%')"; 
            }
            sql = string.Format(sql, conta, dscomp, dtmovimento2, valor, idvenda);

            // Returns the number of fetched rows, each one loaded just to be counted.
            return executaQuerySql(sql).Rows.Count;
        }

        /// <summary>
        /// fechaconexao is passed on unchanged as executaQuerySql's second argument.
        /// </summary>
        public void deletaLancamento(Object idvenda, bool fechaconexao = true, int iditem=0)
        {
            // Only rows this program generated ('S') and not yet attached to a title, a grouped
            // invoice or a payment are deleted. Entries typed by hand, and attached ones, stay.
            string sql = @"DELETE FROM lancamentos 
                      where idlancamentodavenda = {0} AND dssistemagerou = 'S' and idtitulo is null and idfatagrupada is null and idpagamento is null ";
            // With iditem above 0, only that item's entries are deleted; otherwise every eligible
            // entry of the sale is. string.Format receives iditem either way and ignores it when
            // {1} is absent.
            if(iditem > 0)
            {
                sql = sql + " and iditem  = {1} ";
            }
            sql = string.Format(sql, idvenda, iditem);
            executaQuerySql(sql, fechaconexao);
        }

        /// <summary>
        /// Undoes everything linked to the commission invoice idfatagrupada, in seven statements,
        /// each run with false as executaQuerySql's second argument.
        /// </summary>
        public void atualizaGridComissoesFaturas(Object idfatagrupada) 
        {
            // The per-sale generated commissions are deleted first, then the generated commission
            // rows of the invoice.
            string sql = " delete from ComissoesGeradas_vendas where idFatura = {0} ";

            sql = string.Format(sql, idfatagrupada);
            executaQuerySql(sql, false);

             sql =  "delete from comissoesgeradas where idFatura = {0}";

            sql = string.Format(sql, idfatagrupada);
            executaQuerySql(sql, false);

            // This update must run before the next one. Its subquery finds the sales through
            // vendaitens.idfatcomissao, which the next statement sets to null, so with the order
            // reversed no sale would match.
            sql = "update vendames set dDataPagamentoEmissor = null where idvenda in (select idvenda from vendaitens where idfatcomissao = {0} group by idvenda) ";

            sql = string.Format(sql, idfatagrupada);
            executaQuerySql(sql,false);

            // Resets the issuer commission on every item billed on this invoice: amounts and
            // percentage go to 0, and the goal links go to null.
            sql = "update vendaitens set idfatcomissao = null ,ncomissaoemissor = 0,ncomissaoemissormo = 0, idmeta = null,permeta = null, NPEREMISSOR = 0 where idfatcomissao = {0}";

            sql = string.Format(sql, idfatagrupada);
            executaQuerySql(sql, false);


            // Items whose cancelled commission was billed on this invoice get their cancelled
            // commission columns reset to null and 0.
            sql = "update vendaitens set IDFATCOMISSAOCANCELADA   = null ,NCOMISSAOEMISSORCANCELADAMO  = 0,NCOMISSAOEMISSORCANCELADA   = 0  where IDFATCOMISSAOCANCELADA = {0}";

            sql = string.Format(sql, idfatagrupada);
            executaQuerySql(sql, false);

            // Resets the manager commission on this invoice's items in the same way as the issuer
            // commission.
            sql = "update vendaitens set idfatcomissaogerente=null ,NCOMISSAOGERENTE=0,NCOMISSAOGERENTEMO=0, idmetagerente=null,permetagerente=null, npergerente= 0 where idfatcomissaogerente = {0}";

            sql = string.Format(sql, idfatagrupada);
            executaQuerySql(sql, false);


            // Finally deletes the contas rows created for this commission invoice.
            sql = "delete from contas where idFatComissao = {0}";

            sql = string.Format(sql, idfatagrupada);
            executaQuerySql(sql, false);

        }
    }
}
