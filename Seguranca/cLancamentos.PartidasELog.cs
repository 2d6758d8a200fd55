/*
 * Writes and audits double-entry ledger rows. The log queries page and count lancamentohistorico,
 * and for EXCLUSAO operations they show the _ant columns. LancamentoDebito and LancamentoCredito
 * each fill an entry object with one side, swapping account and counterpart, and
 * LancamentoContraPartida then links the debit row to the credit key, because each key exists only
 * after its Insert; CancelaLancamentos drives this sequence to post reversals per origin entry.
 * LancamentoPagamentoParcial chooses the debit and credit accounts of a partial or
 * exchange-difference payment and writes and cross-links them through the private Lancamentos
 * helper, while LancamentosImpostos and LancamentosVeiculos each fill and insert a single row.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Web;
using System.Linq;
using System.Web.UI;
using Newtonsoft;

namespace Seguranca
{
    public partial class cLancamentos : cGeradorSql
    {

        #region Metodos

        /// <summary>
        /// Returns a page of the entry log. For a row whose operacao is EXCLUSAO, the values, IPs,
        /// user name and inclusion date shown come from the _ant columns; for other operations they
        /// come from the current columns. The idusuario output holds the user name from the
        /// matching USUARIOS join, not the id. conta, dscomp, dtmovimento2 and operacao fill {2} to
        /// {5} as raw fragments.
        /// </summary>
        public DataTable pesquisaLancamentoLog(string dsfiltro, int iDisplayStart, int iDisplayLength,
                                                         object conta, object dscomp, object dtmovimento2, string operacao)
        {
            //Pesquisa com paginacao
            string sql = @"
                select *
                from (
                    SELECT  idlancamento,   idempresa,    dscomplementoII,
                            idcentrocusto, idcontacontabil, idhistorico, 
                            case operacao when 'EXCLUSAO' then idreduzidocpartida_ant else idreduzidocpartida end idreduzidocpartida,
							case operacao when 'EXCLUSAO' then idexternocpartida_ant else idexternocpartida end idexternocpartida,
							case operacao when 'EXCLUSAO' then idunidadecpartida_ant else idunidadecpartida end idunidadecpartida,
							case operacao when 'EXCLUSAO' then dtmovimento_ant else dtmovimento end dtmovimento,
							case operacao when 'EXCLUSAO' then dtcompetencia_ant else dtcompetencia end dtcompetencia,
							case operacao when 'EXCLUSAO' then idreduzido_ant else idreduzido end idreduzido,
							case operacao when 'EXCLUSAO' then idexterno_ant else idexterno end idexterno,
							case operacao when 'EXCLUSAO' then vlvalor_ant else vlvalor end vlvalor,
							case operacao when 'EXCLUSAO' then l.idunidade_ant else l.idunidade end idunidade,
case operacao when 'EXCLUSAO' then ipinterno_ant else ipinterno end ipinterno,
case operacao when 'EXCLUSAO' then ipexterno_ant else ipexterno end ipexterno,
case operacao when 'EXCLUSAO' then ua.nmusuario else u.nmusuario end idusuario,
case operacao when 'EXCLUSAO' then l.dscomplemento_ant else l.dscomplemento end dscomplemento,
case operacao when 'EXCLUSAO' then dtinclusao_ant else dtinclusao end dtinclusao,
						    dsoperacao, idlancamentocpartida, idcontacontabilcpartida, idservico,
                            dssistemagerou, idunidade_ant, dtmovimento_ant, dtcompetencia_ant,  dscomplementoII_ant,
                            vlvalor_ant, idcentrocusto_ant,  idreduzido_ant, idexterno_ant,
                            idreduzidocpartida_ant, idexternocpartida_ant, idunidadecpartida_ant, 
                            operacao,                           
                            ROW_NUMBER() OVER (order by  l.idlancamento) as RowNumber
                    FROM    lancamentohistorico l
                    LEFT OUTER JOIN USUARIOS U ON U.IDUSUARIO = l.idusuario
                    LEFT OUTER JOIN USUARIOS UA ON UA.IDUSUARIO = idusuario_ant
                    WHERE   1=1 {2} {3} {4} {5}
                ";
            // The filter also searches the _ant columns, the IPs, the user id and operacao. Quotes
            // and braces are doubled because string.Format runs afterwards.
            if (dsfiltro != "")
            {
                dsfiltro = (dsfiltro ?? "").Replace("'", "''").Replace("{", "{{").Replace("}", "}}");
                sql = sql + " AND (l.dtmovimento LIKE '%" + dsfiltro + "%'";                
                sql = sql + " OR l.idunidade LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.idempresa LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.dscomplemento LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.dscomplementoII LIKE '%" + dsfiltro + "%'";               
                sql = sql + " OR l.idcentrocusto LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.idcontacontabil LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.idreduzido LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.idexterno LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.dsoperacao LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.idlancamentocpartida LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.idreduzidocpartida LIKE '%" + dsfiltro + "%'";                
                sql = sql + " OR l.idservico LIKE '%" + dsfiltro + "%'";
             sql = sql + " OR l.idcontacontabil LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.ipinterno LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.ipexterno LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.idusuario LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.dtinclusao LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.idunidade_ant LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.idunidadecpartida_ant LIKE '%" + dsfiltro + "%'";               
                sql = sql + " OR l.dtmovimento_ant LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.vlvalor_ant LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.dscomplemento_ant LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.dscomplementoII_ant LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.idcentrocusto_ant LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.idreduzido_ant LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.idexterno_ant LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.idexternocpartida_ant LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.ipinterno_ant LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.ipexterno_ant LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.idusuario_ant LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.dtinclusao_ant LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.operacao LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.idreduzidocpartida_ant LIKE '%" + dsfiltro + "%')";
            }
            // Paging follows ROW_NUMBER over idlancamento, and the page is then sorted by
            // idlancamento, operacao and dtmovimento. With start 40 and length 20, log rows 41 to
            // 60 come back.
            sql = sql + ") Derived where RowNumber between {0} + 1 and {0} + {1}";
            sql += " order by  idlancamento,operacao,dtmovimento asc";
            sql = string.Format(sql, iDisplayStart, iDisplayLength, conta, dscomp, dtmovimento2, operacao);
            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// Counts log rows for the same fragments in {0} to {3} by returning Rows.Count of the
        /// unpaged result. dsfiltro is read with ToString, so it must not be null.
        /// </summary>
        public int countPesquisaLancamentoLog(object dsfiltro, object conta, object dscomp, object dtmovimento2, string operacao)
        {
            //Pesquisa Count	
            string sql = @"
                      SELECT    idlancamento, 
                                ROW_NUMBER() OVER (order by  l.idlancamentohistorico) as RowNumber
                      FROM     lancamentohistorico l
                      WHERE    1=1  {0} {1} {2} {3}
";
            if (dsfiltro.ToString() != "")
            {
                dsfiltro = dsfiltro.ToString().Replace("'", "''").Replace("{", "{{").Replace("}", "}}");
                sql = sql + " AND (l.dtmovimento LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.idunidade LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.idempresa LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.dscomplemento LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.dscomplementoII LIKE '%" + dsfiltro + "%'";               
                sql = sql + " OR l.idcentrocusto LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.idcontacontabil LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.idreduzido LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.idexterno LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.dsoperacao LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.idlancamentocpartida LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.idreduzidocpartida LIKE '%" + dsfiltro + "%'";                
                sql = sql + " OR l.idservico LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.idcontacontabil LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.ipinterno LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.ipexterno LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.idusuario LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.dtinclusao LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.idunidade_ant LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.idunidadecpartida_ant LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.dscomplemento_ant LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.dscomplementoII_ant LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.idcentrocusto_ant LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.idreduzido_ant LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.idexterno_ant LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.idexternocpartida_ant LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.operacao LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR l.idreduzidocpartida_ant LIKE '%" + dsfiltro + "%')";
            }
            sql = string.Format(sql, conta, dscomp, dtmovimento2, operacao);
            return executaQuerySql(sql, true).Rows.Count;
        }

        /// <summary>
        /// Fills objL, not this instance, with the debit side and inserts it. The row's account is
        /// idreduzido/idcontacontabil, its counterpart is
        /// idreduzidocpartida/idcontacontabilcpartida, idpessoa goes to idexterno, and idunidade
        /// fills both the unit and the counterpart unit. After Insert, callers use objL.chave as
        /// this row's id.
        /// </summary>
        public void LancamentoDebito(cLancamentos objL, object idreduzido, object idcontacontabil, object idreduzidocpartida, object idempresa, object idcontacontabilcpartida, object idpessoa, object idunidade, object complemento, object valorTotal, object idusuario, object idlancorigem=null, object idconta=null, object nrparcela=null, object idvenda=null, object idpacote=null, object complementoII=null,object idpagamento=null)
        {
            objL.addCampo("idexterno", idpessoa, true);
            objL.addCampo("idreduzido", idreduzido, true);
            objL.addCampo("idcontacontabil", idcontacontabil, true);
            objL.addCampo("idreduzidocpartida", idreduzidocpartida, true);
            objL.addCampo("idcontacontabilcpartida", idcontacontabilcpartida, true);

            objL.addCampo("idunidade", idunidade, true);
            objL.addCampo("idempresa", idempresa, true);
            // Both dates come from the local clock at the moment of the call, not from the data
            // being cancelled or paid.
            objL.addCampo("dtmovimento", DateTime.Now, true);
            objL.addCampo("dtcompetencia", DateTime.Now, true);
            objL.addCampo("dscomplemento", complemento, true);
            objL.addCampo("dscomplementoII", complementoII, true);
            // Under a culture with a decimal comma, a decimal ToString gives '150,75', which is
            // stored as '150.75'. A null valorTotal throws here.
            objL.addCampo("vlvalor", valorTotal.ToString().Replace(",", "."), true);
            objL.addCampo("dsoperacao", "D", true);
            objL.addCampo("idunidadecpartida", idunidade, true);
            objL.addCampo("dssistemagerou", "S", true);
            objL.addCampo("idlancorigem", idlancorigem, true);
            objL.addCampo("idconta", idconta, true);
            objL.addCampo("nrparcela", nrparcela, true);
            objL.addCampo("idvenda", idvenda, true);
            objL.addCampo("idpacote", idpacote, true);
            objL.addCampo("idpagamento", idpagamento, true);
            // idusuario goes through Convert.ToInt32, so it must be numeric. Callers reuse objL
            // for another row only after camposClean, as CancelaLancamentos does.
            objL.Insert(Convert.ToInt32(idusuario));
        }

        /// <summary>
        /// Credit counterpart of LancamentoDebito, taking the same account arguments and swapping
        /// them. This row's account is the debit's counterpart, its counterpart is the debit's
        /// account, and idpessoa goes to idexternocpartida. idlancamento is the debit row's key,
        /// available because the debit is inserted first.
        /// </summary>
        public void LancamentoCredito(cLancamentos objL2, object idreduzido, object idcontacontabil, object idreduzidocpartida, object idempresa, object idcontacontabilcpartida, object idpessoa, object idunidade, object complemento, object valorTotal, object idlancamento, object idusuario, object idlancorigem = null, object idconta = null, object nrparcela = null, object idvenda = null, object idpacote = null, object complementoII = null,object idpagamento=null)
        {
            objL2.addCampo("idexternocpartida", idpessoa, true);
            objL2.addCampo("idreduzido", idreduzidocpartida, true);
            objL2.addCampo("idcontacontabil", idcontacontabilcpartida, true);
            objL2.addCampo("idreduzidocpartida", idreduzido, true);
            objL2.addCampo("idcontacontabilcpartida", idcontacontabil, true);

            objL2.addCampo("idempresa", idempresa, true);
            objL2.addCampo("idunidade", idunidade, true);
            objL2.addCampo("dtmovimento", DateTime.Now, true);
            objL2.addCampo("dtcompetencia", DateTime.Now, true);
            objL2.addCampo("dscomplemento", complemento, true);
            objL2.addCampo("dscomplementoII", complementoII, true);
            objL2.addCampo("vlvalor", valorTotal.ToString().Replace(",", "."), true);
            objL2.addCampo("dsoperacao", "C", true);
            // DBNull.Value gives empty text and skips the link, while a null reference throws on
            // ToString.
            if (!string.IsNullOrEmpty(idlancamento.ToString()))
            {
                objL2.addCampo("idlancamentocpartida", idlancamento, true);
            }
            objL2.addCampo("idunidadecpartida", idunidade, true);
            objL2.addCampo("dssistemagerou", "S", true);
            objL2.addCampo("idconta", idconta, true);
            objL2.addCampo("nrparcela", nrparcela, true);
            objL2.addCampo("idvenda", idvenda, true); 
            objL2.addCampo("idpacote", idpacote, true);
            objL2.addCampo("idpagamento",idpagamento,true);
            objL2.Insert(Convert.ToInt32(idusuario));
        }

        //metodo responsavel por atualizar a contra partida ja que as duas partidas nao podem ser lancadas sem ter
        // o id das duas partidas so atualiza com o id das duas partidas no banco depois de gravo os dois primeiros registros
        public void LancamentoContraPartida(cLancamentos objL3, object idLancamentoCParctida, object idLancamento, object idusuario)
        {
            // Points the debit row at the credit key, and the where on idlancamento limits the
            // update to that row. CancelaLancamentos clears objL3's fields and where conditions
            // after each call, so the next pair does not inherit old ones.
            objL3.addCampo("idlancamentocpartida", idLancamentoCParctida, true);
            objL3.addWhere("idlancamento", idLancamento);
            objL3.Update(Convert.ToInt32(idusuario));
        }

        /// <summary>
        /// Posts reversal pairs for the parcels in dt, grouped by idlancorigem. dt needs at least
        /// one row and the columns idunidade, idlancorigem (int), vlparcela, idbanco and idpessoa.
        /// The first row's unit picks the accounting parameters and the banks, and the helper
        /// objects are created on objL's transaction.
        /// </summary>
        public void CancelaLancamentos(cLancamentos objL, cLancamentos objL2, cLancamentos objL3, DataTable dt, object idusuario, object idempresa)
        {
            cParametrosContabeis objParam = new cParametrosContabeis(objL.trasacao);         
            cContaContabeis objCC = new cContaContabeis(objL.trasacao);
            cBancos objB = new cBancos(objL.trasacao);

            string NparC = "";
            string NFpgto = "";
            
            // A unit with no accounting parameter row leaves paramContabeis empty, so Rows[0]
            // throws further down.
            objParam.addWhere("idunidade", dt.Rows[0]["idunidade"]);
            DataTable paramContabeis = objParam.getTodosRegistros(false);
            objParam.WhereClean();
            objParam.camposClean();           


            objB.addWhere("idunidade", dt.Rows[0]["idunidade"]);
            DataTable banco = objB.getTodosRegistros(false);

            // NFpgto becomes the accounting code (dscodcontabil) of the unit's cancellation
            // account, and it is passed as the debit's idcontacontabil in every pair.
            objCC.addWhere("idcontacontabil", paramContabeis.Rows[0]["idcancelamento"]);
            objCC.Carregar();
            NFpgto = objCC.getValor("dscodcontabil").ToString();
            // Clearing fields and where conditions lets objCC be reloaded for each bank account in
            // the loop.
            objCC.camposClean();
            objCC.WhereClean();

            // Keeps only rows that have an origin, sorted by idlancorigem so that equal origins
            // sit next to each other. The Any check avoids CopyToDataTable, which throws on an
            // empty sequence, and uses an empty table instead, in which case nothing is posted.
            DataTable dtCopy = (from dtr in dt.AsEnumerable()
                                where dtr.Field<int?>("idlancorigem") != null
                                orderby dtr.Field<int>("idlancorigem")
                                select dtr).Any() ? (from dtr in dt.AsEnumerable()
                                                     where dtr.Field<int?>("idlancorigem") != null
                                                     orderby dtr.Field<int>("idlancorigem")

                                                     select dtr).CopyToDataTable() : new DataTable(); 

            decimal vlSoma = 0;

            if (dtCopy.Rows.Count > 0)
            {
                string idLanctoOrigem = dtCopy.Rows[0]["idlancorigem"].ToString();
                DataRow drOrigem = dtCopy.Rows[0];
                // Example: origins 7, 7, 9 with vlparcela 100, 50 and 30. The first two rows sum
                // to 150; at the third row the origin changes, so a pair of 150 is posted for
                // origin 7 with the first row's bank and person, and the sum restarts at 30. The
                // pair for origin 9 is posted after the loop.
                foreach (DataRow dr in dtCopy.Rows)
                {
                    if (!string.IsNullOrEmpty(dr["idlancorigem"].ToString()))
                    {
                        if (idLanctoOrigem.Equals(dr["idlancorigem"].ToString()))
                        {
                            vlSoma = vlSoma + Convert.ToDecimal(dr["vlparcela"]);
                        }
                        else if (!idLanctoOrigem.Equals(dr["idlancorigem"].ToString()))
                        {

                            // The group's bank comes from its first row, drOrigem. An idbanco
                            // absent from the unit's banks leaves the array empty, and bancos[0]
                            // throws.
                            DataRow[] bancos = banco.Select("idbanco = " + drOrigem["idbanco"]);
                            objCC.addWhere("idcontacontabil", bancos[0]["idcontacontabil"]);
                            objCC.Carregar();
                            // NparC becomes the bank account's code and is passed as the pair's
                            // counterpart code.
                            NparC = objCC.getValor("dscodcontabil").ToString();
                            objCC.camposClean();
                            objCC.WhereClean();

                            // The debit is inserted first so that objL.chave exists for the
                            // credit, and the link update needs both keys.
                            objL.LancamentoDebito(objL, paramContabeis.Rows[0]["idcancelamento"], NFpgto, bancos[0]["idcontacontabil"], idempresa, NparC, drOrigem["idpessoa"], drOrigem["idunidade"], "CANCELAMENTO DE LANCAMENTO - MANUTENÇÃO DE PARCELA", vlSoma, idusuario,idLanctoOrigem);
                            objL2.LancamentoCredito(objL2, paramContabeis.Rows[0]["idcancelamento"], NFpgto, bancos[0]["idcontacontabil"], idempresa, NparC, drOrigem["idpessoa"], drOrigem["idunidade"], "CANCELAMENTO DE LANCAMENTO - MANUTENÇÃO DE PARCELA", vlSoma, objL.chave, idusuario,idLanctoOrigem);
                            objL3.LancamentoContraPartida(objL3, objL2.chave, objL.chave, idusuario);

                            // Starts the next group with the current row as its origin and its
                            // parcel as the opening sum.
                            idLanctoOrigem = dr["idlancorigem"].ToString();
                            drOrigem = dr;
                            vlSoma = Convert.ToDecimal(dr["vlparcela"]);
                            // Clearing the fields lets the same three objects be reused for the
                            // next group's inserts and update.
                            objL.camposClean();
                            objL2.camposClean();
                            objL3.camposClean(); objL3.WhereClean();
                        }
                    }
                }

                //ULTIMA PARCELA
                DataRow[] _bancos = banco.Select("idbanco = " + dtCopy.Rows[dtCopy.Rows.Count - 1]["idbanco"]);
                // Because of the sorting, the table's last row belongs to the last group, so its
                // idbanco picks that group's bank.
                objCC.addWhere("idcontacontabil", _bancos[0]["idcontacontabil"]);
                objCC.Carregar();
                NparC = objCC.getValor("dscodcontabil").ToString();
                objCC.camposClean();
                objCC.WhereClean();
                // Posts the final group, which the loop never posts because no later change of
                // origin triggers it.
                objL.LancamentoDebito(objL, paramContabeis.Rows[0]["idcancelamento"], NFpgto, _bancos[0]["idcontacontabil"], idempresa, NparC, drOrigem["idpessoa"], drOrigem["idunidade"], "CANCELAMENTO DE LANCAMENTO - MANUTENÇÃO DE PARCELA", vlSoma, idusuario, idLanctoOrigem);
                objL2.LancamentoCredito(objL2, paramContabeis.Rows[0]["idcancelamento"], NFpgto, _bancos[0]["idcontacontabil"], idempresa, NparC, drOrigem["idpessoa"], drOrigem["idunidade"], "CANCELAMENTO DE LANCAMENTO - MANUTENÇÃO DE PARCELA", vlSoma, objL.chave, idusuario, idLanctoOrigem);
                objL3.LancamentoContraPartida(objL3, objL2.chave, objL.chave, idusuario);

                objL.camposClean();
                objL2.camposClean();
                objL3.camposClean(); objL3.WhereClean();
            }
        }

        /// <summary>
        /// Lancamento de pagamentos feito através de pagamento parcial
        /// </summary>
        public void LancamentoPagamentoParcial(SqlTransaction transacao, cVendasMes vendas, cVendaItensEmissivo itens, cParametrosContabeis param,
                                               int idPagamento, string dscomplemento, string dscomplementoII, DateTime dtmovimento,
                                               decimal vlvalor, decimal vlvalormo, decimal vlcambio, int idusuario, int idconta, bool flcambio, decimal vldiferencacambio, int idcontrapartida,decimal valornetcambeado)
        {
            // An account left at 0 means that side is not written. The sign of vlvalor picks the
            // direction, and a negative amount is then made positive.
            int contaD = 0, idreduzidoC = 0, idexternoD = 0, idexternoC = 0, idreduzidocpartida = 0, idreduzidocparC = 0;
            // A zero rate becomes 1, so the division of valornetcambeado by vlcambio below cannot
            // divide by zero.
            if (vlcambio == 0)
                vlcambio = 1;
            // For an exchange difference, a positive vlvalor writes only a debit to
            // param.nDifeCambio and a negative one writes only a credit to it, each with
            // idcontrapartida as the counterpart. For example, -35 credits nDifeCambio with 35.
            if (flcambio)
            {
                if (vlvalor > 0)
                {
                    contaD = param.nDifeCambio;

                    idreduzidocpartida = idcontrapartida;
                    idreduzidocparC = idcontrapartida;
                }
                else
                {
                    idreduzidoC = param.nDifeCambio;

                    idreduzidocpartida = idcontrapartida;
                    idreduzidocparC = idcontrapartida;
                    vlvalor = vlvalor * -1;
                }
            }
            else
            {
                // For an ordinary payment, a positive amount debits the supplier account
                // param.nFornece, with the item's supplier as external party, and credits idconta.
                // A negative amount swaps them: -200 debits idconta with 200 and credits nFornece
                // with 200, with the supplier on the credit side. Each row's counterpart is the
                // other side's account.
                if (vlvalor > 0)
                {
                    contaD = param.nFornece;
                    idexternoD = itens.IDFORNECEDOR;

                    idreduzidoC = idconta;

                    idreduzidocpartida = idreduzidoC;
                    idreduzidocparC = contaD;
                }
                else
                {
                    contaD = idconta;

                    idreduzidoC = param.nFornece;
                    idexternoC = itens.IDFORNECEDOR;

                    vlvalor = vlvalor * -1;

                    idreduzidocparC = contaD;
                    idreduzidocpartida = idreduzidoC;
                }
            }

            // Loads the debit account so that its dscodcontabil can be written with the row.
            cContaContabeis objCC = new cContaContabeis(transacao);
            objCC.addWhere("idcontacontabil", contaD);
            objCC.CarregarObj();
            cLancamentos objL1 = new cLancamentos(transacao);
            int chaveDebito = 0, chaveCredito = 0;

            if (contaD > 0)
            {
                // On the supplier side of an ordinary payment, the amount is replaced by
                // valornetcambeado and the foreign amount is derived from it, so a net of 520 at
                // rate 5.2 gives 100. Any other account keeps vlvalor and vlvalormo.
                decimal vlvalor2 = vlvalor;
                decimal vlvalormo2 = vlvalormo;
                //Valores líquidos de cambio
                if (contaD == param.nFornece && !flcambio)
                {
                    vlvalor2 = valornetcambeado;
                    vlvalormo2 = valornetcambeado / vlcambio;

                }
                // The row is marked 'S' and typed 'D', and its counterpart column receives
                // idreduzidocpartida as text.
                Lancamentos(objL1, idPagamento, itens.IDVENDA, vendas.idEmpresa, dtmovimento, "S", vendas.idCentroCusto,
                                 dscomplemento, dscomplementoII, vlvalor2, objCC.dscodcontabil, contaD, idexternoD, vendas.IdPacote,
                                 vlvalormo2, vlcambio, "D", idusuario, idreduzidocpartida.ToString());
                // The debit row's key is kept in chaveCredito, and it becomes the credit row's
                // link below.
                chaveCredito = objL1.chave;

            }
            // AllClean drops the debit account's conditions and values so that the credit account
            // can be loaded on the same object.
            objCC.AllClean();
            objCC.addWhere("idcontacontabil", idreduzidoC);
            objCC.CarregarObj();

            cLancamentos objL2 = new cLancamentos(transacao);
            if (idreduzidoC > 0)
            {
                decimal vlvalor2 = vlvalor;
                decimal vlvalormo2 = vlvalormo;
                //Valores líquidos de cambio
                if (idreduzidoC == param.nFornece && !flcambio)
                {
                    vlvalor2 = valornetcambeado;
                    vlvalormo2 = valornetcambeado / vlcambio;

                }
                Lancamentos(objL2, idPagamento, itens.IDVENDA, vendas.idEmpresa, dtmovimento, "S", vendas.idCentroCusto,
                                  dscomplemento, dscomplementoII, vlvalor2, objCC.dscodcontabil, idreduzidoC, idexternoC, vendas.IdPacote,
                                  vlvalormo2, vlcambio, "C", idusuario, idreduzidocparC.ToString());
                // The credit row's key goes into chaveDebito, and the credit row is linked to the
                // debit key, which stays 0 when no debit row was written.
                chaveDebito = objL2.chave;
                objL2.addCampo("idlancamentocpartida", chaveCredito, true);
                objL2.addWhere("idlancamento", chaveDebito);
                objL2.Update(idusuario);
            }

            // Links the debit row (chaveCredito) to the credit row (chaveDebito). This runs even
            // when one side was skipped, and the missing key is then 0.
            cLancamentos objL3 = new cLancamentos(transacao);
            objL3.addCampo("idlancamentocpartida", chaveDebito, true);
            objL3.addWhere("idlancamento", chaveCredito);
            objL3.Update(idusuario);

            // AllClean empties the caller's vendas, itens and param objects, so the caller must
            // not read them after this call. Setting them to null only changes the local
            // parameters.
            vendas.AllClean();
            vendas = null;
            itens.AllClean();
            itens = null;
            param.AllClean();
            param = null;
            objCC.AllClean();
            objCC = null;
        }
        
        /// <summary>
        /// Fills and inserts one row of a partial payment. The payment id goes to idpagamentopax,
        /// idempresa fills both idunidade and idempresa, dtPagamento fills both dates as
        /// yyyy-MM-dd, and servico (the sale's IdPacote at the call sites) goes to idservico.
        /// Amounts are passed as decimals rather than text, so no comma replacement is done.
        /// Callers read lanc.chave afterwards as the new row's id.
        /// </summary>
        private void Lancamentos(cLancamentos lanc, int idPagamento, int idvenda, int idempresa, DateTime dtPagamento, string sistema, int centrocusto, string complemento, string complementoII,
                                 decimal valor, object contacontabil, object idreduzido, int externo, int servico, decimal valormo, decimal vlcambio, string operacao, int idusuario, string idcontrapartida)
        {
            lanc.addCampo("idvenda",idvenda,true);
            lanc.addCampo("idpagamentopax", idPagamento, true);
            lanc.addCampo("idunidade", idempresa, true);
            lanc.addCampo("idempresa", idempresa, true);
            lanc.addCampo("dtmovimento", dtPagamento.ToString("yyyy-MM-dd"), true);
            lanc.addCampo("dtCompetencia", dtPagamento.ToString("yyyy-MM-dd"), true);
            lanc.addCampo("dssistemagerou", sistema, true);
            lanc.addCampo("idcentrocusto", centrocusto, true);
            lanc.addCampo("dscomplemento", complemento, true);
            lanc.addCampo("dscomplementoII", complementoII, true);
            lanc.addCampo("vlvalor", valor, true);
            lanc.addCampo("idcontacontabil", contacontabil, true);
            lanc.addCampo("idreduzido", idreduzido, true);
            lanc.addCampo("idexterno", externo, true);
            lanc.addCampo("idservico", servico, true);
            lanc.addCampo("vlvalormo", valormo, true);
            lanc.addCampo("vlcambio", vlcambio, true);
            lanc.addCampo("dsoperacao", operacao, true);
            lanc.addCampo("idreduzidocpartida", idcontrapartida, true);
            lanc.Insert(idusuario);

        }
        
        /// <summary>
        /// Lancamento Auxiliar de Impostos
        /// </summary>
        public void LancamentosImpostos(cLancamentos lanc, int idempresa, DateTime dtData, string complemento, string complementoII,
                                        double valor, object contacontabil, object idreduzido, int externo, int pacote, double valormo,
                                        decimal vlcambio, string operacao, int idusuario, int idtitulo, int flrateio, double vloutrosrateios, string idcontrapartida)
        {
            // idempresa fills both unit columns and dtData fills both dates. The amounts are
            // doubles passed as numbers, so no comma replacement is made, and idtitulo, flrateio
            // and vloutrosrateios are written as given.
            lanc.addCampo("idunidade", idempresa, true);
            lanc.addCampo("idempresa", idempresa, true);
            lanc.addCampo("dtmovimento", dtData.ToString("yyyy-MM-dd"), true);
            lanc.addCampo("dtCompetencia", dtData.ToString("yyyy-MM-dd"), true);
            lanc.addCampo("dscomplemento", complemento, true);
            lanc.addCampo("dscomplementoII", complementoII, true);
            lanc.addCampo("vlvalor", valor, true);
            lanc.addCampo("idcontacontabil", contacontabil, true);
            lanc.addCampo("idreduzido", idreduzido, true);
            lanc.addCampo("idexterno", externo, true);
            lanc.addCampo("idpacote", pacote, true);
            lanc.addCampo("vlvalormo", valormo, true);
            lanc.addCampo("vlcambio", vlcambio, true);
            lanc.addCampo("dsoperacao", operacao, true);
            lanc.addCampo("dssistemagerou", "S", true);
            lanc.addCampo("idtitulo", idtitulo, true);
            lanc.addCampo("flrateio", flrateio, true);
            lanc.addCampo("vloutrosrateios", vloutrosrateios, true);
            lanc.addCampo("idreduzidocpartida", idcontrapartida, true);
            lanc.Insert(idusuario);
        }
        
        /// <summary>
        /// Uses the same row layout as LancamentosImpostos, but the amounts come as text, so
        /// vlvalor and vlvalormo have the decimal comma turned into a dot ('89,90' becomes
        /// '89.90'). vloutrosrateios is stored as given.
        /// </summary>
        public void LancamentosVeiculos(cLancamentos lanc, int idempresa, DateTime dtData, string complemento, string complementoII,
                                       string valor, object contacontabil, object idreduzido, int externo, int pacote, string valormo, 
                                       decimal vlcambio, string operacao, int idusuario, int idtitulo, int flrateio, string vloutrosrateios, string idcontrapartida)
        {
            lanc.addCampo("idunidade", idempresa, true);
            lanc.addCampo("idempresa", idempresa, true);
            lanc.addCampo("dtmovimento", dtData.ToString("yyyy-MM-dd"), true);
            lanc.addCampo("dtCompetencia", dtData.ToString("yyyy-MM-dd"), true);
            lanc.addCampo("dscomplemento", complemento, true);
            lanc.addCampo("dscomplementoII", complementoII, true);
            lanc.addCampo("vlvalor", valor.Replace(",", "."), true);
            lanc.addCampo("idcontacontabil", contacontabil, true);
            lanc.addCampo("idreduzido", idreduzido, true);
            lanc.addCampo("idexterno", externo, true);
            lanc.addCampo("idpacote", pacote, true);
            lanc.addCampo("vlvalormo", valormo.Replace(",", "."), true);
            lanc.addCampo("vlcambio", vlcambio, true);
            lanc.addCampo("dsoperacao", operacao, true);
            lanc.addCampo("dssistemagerou", "S", true);
            lanc.addCampo("idtitulo", idtitulo, true);
            lanc.addCampo("flrateio", flrateio, true);
            lanc.addCampo("vloutrosrateios", vloutrosrateios, true);
            lanc.addCampo("idreduzidocpartida", idcontrapartida, true);
            lanc.Insert(idusuario);
        }
        #endregion
    }
}
