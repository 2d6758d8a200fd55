/*
 * Builds and runs the ledger work for the lancamentos table: posting a passenger payment, reading
 * entries, delegating reimbursement postings and removing or detaching item entries. The two
 * ContabilizaPax variants post the same pair of entries. ContabilizaPax_pi only returns INSERT
 * text, for the caller to run later. ContabilizaPax fills this class's field collection and calls
 * Insert at once. Both first post the net amount in reais and then, only if the exchanged amount
 * differs, a second entry to the exchange-difference account. That account is read from the
 * company's accounting parameters through param and contabil.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Seguranca
{
    public partial class cLancamentos : cGeradorSql
    {
        /// <summary>
        /// Returns one or two INSERT statements as text and runs nothing. The first row books the
        /// net amount against the row's partida and reduced account. The second row is added only
        /// when there is an exchange difference and uses dsoperacaocontas BAIXAAGRUPADAPAXDIFCAMBIO
        /// in place of BAIXAAGRUPADAPAXSALDO.
        /// </summary>
        public StringBuilder ContabilizaPax_pi(cLancamentos lancamento, DataRow dtr, DateTime dtpagametno, decimal ValorNetReais, int idFatAgrupada, decimal ValorNetCambeado, cParametrosContabeis param, cPlanoContabil contabil, Int32 idusuario, String textofaturaconfere, int idPagamento, int idcontrapartida )
        {


            StringBuilder strInsert = new StringBuilder();

            String sIdFatAgrupada = idFatAgrupada.ToString();

            // Description example: venda 10, item 2, pax 1 and grouped invoice 55 give "PAGTO
            // VENDA Nº 10.2.1/55" followed by textofaturaconfere, a space and the passenger name;
            // with idFatAgrupada 0 the text after the slash starts directly with
            // textofaturaconfere.
            String sComplemento = "PAGTO VENDA Nº " + dtr["idVenda"].ToString() + "." + dtr["idSeqItens"].ToString() + "." + dtr["idSeqPax"].ToString() + "/";
            if (idFatAgrupada > 0)
            {
                sComplemento += idFatAgrupada.ToString();
            }
            sComplemento = sComplemento + textofaturaconfere + " " + dtr["NomePax"].ToString();

                decimal vlvalor;
                String dsOperacao="";
            // The sign picks the side, and the amount is always stored positive: -150.00 becomes
            // 150.00 with "C", while 150.00 stays with "D". Zero falls into the debit branch with
            // value 0.
            if (ValorNetReais < 0)
                {



                vlvalor = ValorNetReais * -1;
                dsOperacao = "C";

            }
            else
            {

                vlvalor = ValorNetReais;
                dsOperacao = "D";

            }

            string strinsert = @"insert into lancamentos 
(idunidade,idempresa,dtmovimento,dtcompetencia,dscomplemento,dscomplementoII,
vlvalor,vlvalormo,dsoperacao,idcentrocusto,idcontacontabil, idreduzido,idexterno,idmoeda,dssistemagerou,
idservico,idvenda,";
            // The link column depends on idFatAgrupada: a positive id ties the entry to the
            // grouped invoice, otherwise to idPagamento. The VALUES tail below picks the same way,
            // so columns and values stay aligned.
            if (idFatAgrupada > 0)
            {
                strinsert += " idFatAgrupada, idreduzidocpartida,dsoperacaocontas ) ";
            }
            else
            {
                strinsert += " idPagamento, idreduzidocpartida ,dsoperacaocontas) ";
            }



            // Dates go out as yyyy-MM-dd and decimals with the invariant culture, so 150.5 is
            // written as 150.5 whatever the thread culture is. Single quotes in the description
            // are doubled to keep it inside its literal. vlvalormo repeats vlvalor here.
            strinsert += string.Format(@"values({0},{1}, 
'{2}','{3}','{4}','',
{5},
{6},
'{7}','{8}','{9}',{10},{11},{12},
'S','{13}',{14}, ", dtr["idempresa"], dtr["idempresa"], dtpagametno.ToString("yyyy-MM-dd"), dtpagametno.ToString("yyyy-MM-dd"), sComplemento.Replace("'", "''")
                                     , vlvalor.ToString(CultureInfo.InvariantCulture), vlvalor.ToString(CultureInfo.InvariantCulture), dsOperacao, dtr["idcentrocusto"].ToString(), dtr["dsPartida"]
                                     , dtr["idcontacontabil"], dtr["idfornecedor"], dtr["MoedaCobranca"], dtr["idpacote"].ToString(), dtr["idVenda"]);

            if (idFatAgrupada > 0)
            {
                strinsert += string.Format(@"{0}, {1},'BAIXAAGRUPADAPAXSALDO'); ", idFatAgrupada, idcontrapartida);
            }
            else
            {
                strinsert += string.Format(@"{0}, {1},'BAIXAAGRUPADAPAXSALDO'); ", idPagamento, idcontrapartida);
            }

            strInsert.Append( strinsert);


            // Exchange difference example: cambeado 520 and reais 500 give 20, a debit of 20;
            // cambeado 480 gives -20, written as a credit of 20. An equal pair adds no second
            // statement.
            decimal difcambio = ValorNetCambeado - ValorNetReais;
            if (difcambio != 0)
            {
                if (difcambio < 0)
                {
                    vlvalor = difcambio * -1;
                    dsOperacao = "C";
                }
                else
                {
                    vlvalor = difcambio;
                    dsOperacao = "D";
                }


                // The parameter object is reset before loading, so filters or fields from an
                // earlier use do not leak into this per-company lookup. Its nDifeCambio then
                // selects the plan account whose dscodcontabil goes into idcontacontabil.
                param.camposClean();
                param.WhereClean();
                param.valoresClean();
                param.addWhere("idempresa", dtr["idempresa"]);
                param.Carregar();
                contabil.addWhere("idcontacontabil", param.nDifeCambio);
                contabil.Carregar();

                strinsert = @"insert into lancamentos 
(idunidade,idempresa,dtmovimento,dtcompetencia,dscomplemento,dscomplementoII,
vlvalor,vlvalormo,dsoperacao,idcentrocusto,idcontacontabil, idreduzido,idexterno,idmoeda,dssistemagerou,
idservico,idvenda, ";
                if (idFatAgrupada > 0)
                {
                    strinsert += " idFatAgrupada, idreduzidocpartida,dsoperacaocontas) ";
                }
                else
                {
                    strinsert += " idpagamento, idreduzidocpartida,dsoperacaocontas) ";
                }
                // Here idexterno is written as the literal 0 rather than the supplier, and the
                // reduced account is the parameter's nDifeCambio.
                strinsert += string.Format(@"values({0},{1}, 
'{2}','{3}','{4}','',
{5},
{6},
'{7}','{8}','{9}',{10},0,{11},
'S','{12}',{13},", dtr["idempresa"], dtr["idempresa"], dtpagametno.ToString("yyyy-MM-dd"), dtpagametno.ToString("yyyy-MM-dd"), sComplemento.Replace("'", "''")
                                     , vlvalor.ToString(CultureInfo.InvariantCulture), vlvalor.ToString(CultureInfo.InvariantCulture), dsOperacao, dtr["idcentrocusto"].ToString(), contabil.getValor("dscodcontabil")
                                     , param.getValor("nDifeCambio"), dtr["MoedaCobranca"], dtr["idpacote"].ToString(), dtr["idVenda"]);
                if (idFatAgrupada > 0)
                {
                    strinsert += string.Format(@"{0},{1},'BAIXAAGRUPADAPAXDIFCAMBIO') ;", idFatAgrupada, idcontrapartida);
                }
                else
                {
                    strinsert += string.Format(@"{0},{1},'BAIXAAGRUPADAPAXDIFCAMBIO'); ", idPagamento, idcontrapartida);
                }
                strInsert = strInsert.Append(strinsert);

            }

            return strInsert;

        }


        /// <summary>
        /// Posts the same entries as ContabilizaPax_pi but executes each one directly through
        /// lancamento.Insert under idusuario. A null idFatAgrupada leaves the description without
        /// an invoice number after the slash. idPagamento is set only when it is positive.
        /// </summary>
        public void ContabilizaPax(cLancamentos lancamento, DataRow dtr, DateTime dtpagametno, decimal ValorNetReais, Object idFatAgrupada, decimal ValorNetCambeado, cParametrosContabeis param, cPlanoContabil contabil, Int32 idusuario, String textofaturaconfere, int idPagamento)
        {


            // The three clean calls reset fields, filter and values, so nothing from the caller's
            // earlier use of this object is inserted.
            lancamento.camposClean();
            lancamento.WhereClean();
            lancamento.valoresClean();

            lancamento.addCampo("idunidade", dtr["idempresa"]);
            lancamento.addCampo("idempresa", dtr["idempresa"]);
            lancamento.addCampo("dtmovimento", dtpagametno);
            lancamento.addCampo("dtCompetencia", dtpagametno);
            String sComplemento = "PAGTO VENDA Nº " + dtr["idVenda"].ToString() + "." + dtr["idSeqItens"].ToString() + "." + dtr["idSeqPax"].ToString() + "/";
            if (idFatAgrupada != null)
                sComplemento += idFatAgrupada.ToString();

            sComplemento = sComplemento + textofaturaconfere + " " + dtr["NomePax"].ToString();
            lancamento.addCampo("dscomplemento", sComplemento);
            lancamento.addCampo("idvenda", dtr["idvenda"]);

            if (ValorNetReais < 0)
            {

                lancamento.addCampo("vlvalor", ValorNetReais * -1);
                lancamento.addCampo("dsoperacao", "C");

            }
            else
            {

                lancamento.addCampo("vlvalor", ValorNetReais);
                lancamento.addCampo("dsoperacao", "D");

            }

            lancamento.addCampo("idcentrocusto", dtr["idCentroCusto"]);
            lancamento.addCampo("idcontacontabil", dtr["dsPartida"]);
            lancamento.addCampo("idreduzido", dtr["idcontacontabil"]);
            lancamento.addCampo("idexterno", dtr["idfornecedor"]);
            lancamento.addCampo("dssistemagerou", "S");
            lancamento.addCampo("idservico", dtr["idpacote"]);
            // vlvalormo receives the absolute value, so it matches vlvalor in both branches above.
            lancamento.addCampo("vlvalormo", Math.Abs(ValorNetReais));
            lancamento.addCampo("idvenda", dtr["idVenda"]);
            lancamento.addCampo("idfatagrupada", idFatAgrupada);
            if (idPagamento > 0)
                lancamento.addCampo("idPagamento", idPagamento);
            lancamento.addCampo("idmoeda", dtr["MoedaCobranca"]);



            // The first insert has to run before the object is cleared again below, or the
            // net-amount fields would be lost.
            lancamento.Insert(idusuario);



            // Same difference rule as in ContabilizaPax_pi: ValorNetCambeado minus ValorNetReais,
            // with the sign choosing C or D. The object is cleared and refilled for a separate
            // second insert.
            decimal difcambio = ValorNetCambeado - ValorNetReais;
            if (difcambio != 0)
            {
                lancamento.WhereClean();
                lancamento.camposClean();
                lancamento.valoresClean();

                lancamento.addCampo("idunidade", dtr["idempresa"]);
                lancamento.addCampo("idempresa", dtr["idempresa"]);
                lancamento.addCampo("dtmovimento", dtpagametno);
                lancamento.addCampo("dtCompetencia", dtpagametno);
                lancamento.addCampo("dscomplemento", sComplemento);

                if (difcambio < 0)
                {
                    lancamento.addCampo("vlvalor", (difcambio * -1));
                    lancamento.addCampo("dsoperacao", "C");
                    lancamento.addCampo("vlvalormo", (difcambio * -1));

                }
                else
                {
                    lancamento.addCampo("vlvalor", difcambio);
                    lancamento.addCampo("dsoperacao", "D");
                    lancamento.addCampo("vlvalormo", difcambio);
                }


                // Loads the company's accounting parameters, then the plan account given by
                // nDifeCambio, to get the exchange-difference account code.
                param.camposClean();
                param.WhereClean();
                param.valoresClean();
                param.addWhere("idempresa", dtr["idempresa"]);
                param.Carregar();
                contabil.addWhere("idcontacontabil", param.nDifeCambio);
                contabil.Carregar();

                lancamento.addCampo("idcontacontabil", contabil.getValor("dscodcontabil"));
                lancamento.addCampo("idreduzido", param.getValor("nDifeCambio"));
                lancamento.addCampo("idexterno", 0);
                lancamento.addCampo("dssistemagerou", "S");
                lancamento.addCampo("vlcambio", 0);
                lancamento.addCampo("idvenda", dtr["idVenda"]);
                lancamento.addCampo("idfatagrupada", idFatAgrupada);
                if (idPagamento > 0)
                    lancamento.addCampo("idPagamento", idPagamento);
                lancamento.addCampo("idmoeda", dtr["MoedaCobranca"]);


                lancamento.Insert(idusuario);

            }
        }

        /// <summary>
        /// Runs the stored procedure Lancamentos_ListaCaixa with the two dates passed as text.
        /// Single quotes are doubled so each value stays inside its N'...' literal. A null date is
        /// formatted as an empty string.
        /// </summary>
        public DataTable getLancamentos(String dataInicial, String dataFinal)
        {

            String valores = @"EXEC	Lancamentos_ListaCaixa @DataInicial = N'{0}', @DataFinal = N'{1}'";

            valores = String.Format(valores, dataInicial?.Replace("'", "''"), dataFinal?.Replace("'", "''"));

            return executaQuerySql(valores, true);

        }

        /// <summary>
        /// Returns the entry with the given id, left-joined so it still comes back when unit,
        /// account, person, currency or package rows are absent. With no account currency, Moeda
        /// falls back to 'R$' and idmoeda to 1. Conta and ContacPartida use the account name, or
        /// else the person's dsrazao.
        /// </summary>
        public DataTable getLancamentoById(int id)
        {
            String sqlSelect = @"select l.idexterno, l.idexternocpartida,l.idlancamento, l.dsoperacao, l.idunidade,u.nmunidade, 
                            l.dtmovimento, l.dtvencimento, l.idreduzido, l.idreduzidocpartida,
                            CASE WHEN ct.idmoeda IS NULL THEN 'R$'
                                 ELSE mo.dsSimbolo
                             END Moeda ,
                            CASE WHEN ct.idmoeda IS NULL THEN  1
                                 ELSE ct.idmoeda
                            END idmoeda,
                            l.vlvalormo, 
                            l.vlvalor, 
                            l.dscomplemento, 
                            l.vlcambio,
                            l.dscomplementoII,
                            l.flstatusconfirmacao,
                            CASE WHEN ct.nmcontacontabil IS NULL THEN 
                             p.dsrazao 
                            ELSE 
                             ct.nmcontacontabil 
                            END Conta,
                             CASE WHEN ctc.nmcontacontabil IS NULL THEN   
                              pc.dsrazao  
                             ELSE 
                             ctc.nmcontacontabil 
                             END ContacPartida,
                             l.idpacote,
							 pct.DsNome as pacote
                             from lancamentos l
                            left outer join unidades u on u.idunidade = l.idunidade
                            left outer join contascontabeis ct on ct.idcontacontabil = l.idreduzido
                            left outer join contascontabeis ctc on ctc.idcontacontabil = l.idreduzidocpartida
                            left outer join pessoas p on p.idpessoa = l.idexterno
                            left outer join pessoas pc on pc.idpessoa = l.idexternocpartida
                            left outer join moedas mo on mo.idmoeda = ct.idmoeda
                            left outer join Pacotes pct on pct.IdPacote = l.idpacote
                            where l.idlancamento = {0}";
            sqlSelect = String.Format(sqlSelect, id);

            return executaQuerySql(sqlSelect, true);


        }


        /// <summary>
        /// Creates the reimbursement, ledger and grouped-invoice helpers on the caller's
        /// transaction, so their work commits or rolls back with it. All posting is delegated to
        /// cReembolsoRec.contabilizacaodosReembolsos.
        /// </summary>
        public void contabilizaReembolsoPagamentoFatura(SqlTransaction transacao, String idsReembolsosOutros, String idsReembolsosFornecedor, String dtPagamento, String idfatagrupada, String textofaturaconfere, decimal valorcambio, int nfornece, String idfornecedor,
            int utilcambiocomprado, int idusuarioSession, int idpagamento, String dsfaturaconferencia, String dscodcontabilfornece, String idcontabaixa
            )
        {

            DataTable dt;
            DataTable dtfaturagrupada;
            dt = new DataTable();
            dtfaturagrupada = new DataTable();




            cReembolsoRec reembolsosoutros = new cReembolsoRec(transacao);
            cLancamentos lancamentos = new cLancamentos(transacao);
            cFatAgrupadaContas fatagrupadacontas = new cFatAgrupadaContas(transacao);

            cParametrosContabeis parametroscontabeis = new cParametrosContabeis(transacao);
            // Parameters are loaded with key 1, and their nCliente is passed on as the unit id for
            // the reimbursement entries.
            parametroscontabeis.carregarParametros(1);
            int idunidadecontabeis = parametroscontabeis.nCliente;

            // The supplier id list is passed before the others list, which is the reverse of this
            // method's own parameter order.
            reembolsosoutros.contabilizacaodosReembolsos(idsReembolsosFornecedor, idsReembolsosOutros, lancamentos, reembolsosoutros, dtPagamento, idfatagrupada.ToString(), textofaturaconfere, nfornece.ToString(), dscodcontabilfornece, idfornecedor, idusuarioSession, valorcambio.ToString(), idpagamento, dsfaturaconferencia,  idcontabaixa, false, idunidadecontabeis);

        }


        /// <summary>
        /// Lists the debit entries of one reduced account that were not system-generated, each with
        /// its foreign-currency balance. Example: vlvalormo 1000 with uses of 300 and 200 in
        /// PagamentosComMoeda gives vlvalorutilizado 500 and a balance of 500.
        /// </summary>
        public DataTable getLancamentosSaldoCambio(int idContaReduzido)
        {

            // The left join and isnull keep entries with no usage, reporting 0 used and the full
            // vlvalormo. vlSaldoMoedaEditavel holds the same value as vlSaldoMoeda in its own
            // column.
            String valores = @"select 
                            l.idreduzido, 
                            l.idlancamento,
                            l.dtmovimento,	
                            l.vlvalor, 
                            l.vlcambio, 
                            l.vlvalormo as vlValorMoeda,
	                        case when isnull(sum(pm.vlvalorutilizado),0) > 0 then
		                        (l.vlvalormo - sum(pm.vlvalorutilizado))
	                        else
		                        l.vlvalormo end as vlSaldoMoeda,
	                        case when isnull(sum(pm.vlvalorutilizado),0) > 0 then
		                        (l.vlvalormo - sum(pm.vlvalorutilizado)) 
	                        else
		                        l.vlvalormo end as vlSaldoMoedaEditavel,
	                        isnull(sum(pm.vlvalorutilizado),0) as vlvalorutilizado,
	                        l.dscomplemento
                        from lancamentos l
                        left join PagamentosComMoeda pm on pm.idlancamentocontabil = l.idlancamento
                        where idreduzido = {0}
                        and dssistemagerou <> 'S' and dsoperacao ='D'                    
                        group by  l.idreduzido, 
	                        l.idlancamento,
	                        l.dtmovimento,
                            l.vlvalor, 
	                        l.vlcambio, 
	                        l.vlvalormo,
	                        l.dscomplemento";

            valores = String.Format(valores, idContaReduzido);
            return executaQuerySql(valores, true);
        }





        /// <summary>
        /// Removes guide and parking payable entries and commission entries for the listed items.
        /// With criarEscala, FATPAGARITEM entries are deleted too. Without it they are kept,
        /// detached from their escala and reassigned to the given supplier. All statements go to
        /// executaNaoQuery as one batch, and fechaConexao is passed through unchanged.
        /// </summary>
        public void DeletarLancamentosMapa(String Itens, int fornecedor, Boolean criarEscala, Boolean fechaConexao = true)
        {
            // The item list is rebuilt from parsed numbers before it is concatenated into the IN
            // clauses below.
            Itens = ListaIds(Itens);

            string opcionalDescala = criarEscala ? "'FATPAGARGUIA', 'FATPAGARESTACIONAMENTO', 'FATPAGARITEM'" : "'FATPAGARGUIA', 'FATPAGARESTACIONAMENTO'";

            string sqlDelete = @"
                DELETE
                FROM    lancamentos
                WHERE	iditem in (" + Itens + @") AND
				        dsoperacaocontas in (" + opcionalDescala + @");



                
                DELETE  l   
                FROM    lancamentos l
                WHERE   l.dsoperacaocontas  = 'FATCOMISSAOITEM' AND
				        l.iditem			IN (" + Itens + @");      


            ";

            if (!criarEscala) //Com escalas, os itens são excluídos.
            {
                sqlDelete = sqlDelete + String.Format(@"

                    UPDATE  lancamentos 
                    SET     idescala    = null,
                            idexterno   = {0}
                    WHERE	iditem 		IN ({1}) AND	
				            dsoperacaocontas   = 'FATPAGARITEM';

                ",  fornecedor, Itens);
            }

            executaNaoQuery(sqlDelete, fechaConexao);
        }

        /// <summary>
        /// Splits on commas, trims each piece, drops empty pieces and reformats each one as an
        /// invariant-culture long. For example, " 12, ,007" becomes "12,7". A piece that is not an
        /// integer makes long.Parse throw FormatException, or OverflowException if out of range.
        /// Null or blank input yields an empty string.
        /// </summary>
        private static String ListaIds(String valores)
        {
            return String.Join(",", (valores ?? String.Empty).Split(',')
                .Select(v => v.Trim())
                .Where(v => v.Length > 0)
                .Select(v => long.Parse(v, NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)));
        }
    }
}
