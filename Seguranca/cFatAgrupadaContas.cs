/*
 * Builds the accounting entries for paid titles on grouped invoices, settles passenger titles, and
 * wraps the stored procedures and queries that list titles, balances and open or settled accounts.
 * reContabilizaContasAgrupada reads one title row and returns a batch of INSERT statements for
 * lancamentos without running it, while reContabiliza_bkp21112021 writes the same kind of entries
 * one by one through a cLancamentos object. incluiPagamentoPaxPagamentoFatura updates each
 * passenger row, inserts its payment row and collects accounting SQL, all on one caller-supplied
 * transaction, then runs the collected batch once. Every value placed in SQL text first passes
 * through EscapaSql, which doubles quotes, or NumeroSql, which rejects non-numeric text.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Seguranca
{
    /// <summary>
    /// Inherits the query helpers used throughout (executaQuerySql, executaQuerySqlList,
    /// executaNaoQuery) and the trasacao and conexao fields from cGeradorSql, bound to the
    /// FatAgrupadaContas table name.
    /// </summary>
    public class cFatAgrupadaContas : cGeradorSql
    {
        /// <summary>
        /// Passes the table name, null and an empty string to the three-argument base constructor;
        /// no transaction is attached here.
        /// </summary>
        public cFatAgrupadaContas() : base("FatAgrupadaContas", null, "")
        {

        }

        /// <summary>
        /// Uses the one-argument base constructor, then, when a transaction is supplied, points the
        /// inherited trasacao and conexao fields at that transaction and its own connection.
        /// </summary>
        public cFatAgrupadaContas(SqlTransaction ttransacao) : base("FatAgrupadaContas")
        {
            // A null transaction skips both assignments instead of throwing, so the object keeps
            // whatever the base constructor set.
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Turns any value into text with Convert.ToString and doubles every single quote so the
        /// text can sit inside a quoted SQL literal; for example it's becomes it''s. A null or
        /// DBNull value becomes an empty string, so the literal ends up as ''.
        /// </summary>
        private static string EscapaSql(object valor)
        {
            return Convert.ToString(valor).Replace("'", "''");
        }

        /// <summary>
        /// Checks that a value written into SQL without quotes is a plain number. The text is
        /// parsed as a decimal in the invariant culture, allowing surrounding spaces, a leading
        /// sign and a dot as decimal point, but no thousands separator and no comma decimal, so
        /// "1,5" throws while "-12.5" passes.
        /// </summary>
        private static string NumeroSql(object valor)
        {
            string texto = Convert.ToString(valor);
            decimal numero;
            // The length test lets an empty string through with no check at all, so a null or
            // DBNull value comes back as empty text.
            if (texto.Length > 0 && !decimal.TryParse(texto, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out numero))
            {
                // Throwing here stops the whole statement from being built; in
                // reContabilizaContasAgrupada this happens before the StringBuilder is returned,
                // so the caller gets no batch.
                throw new FormatException("Valor numérico inválido.");
            }
            // Returns the original text, not the parsed number, so spaces and a leading plus sign
            // stay in the SQL exactly as they arrived.
            return texto;
        }

        /// <summary>
        /// Builds the accounting entries for one paid title row as a batch of INSERT statements,
        /// each ending in ";", and returns them without running them. The caller decides when and
        /// on which connection the batch runs. The row must carry every column read here. A missing
        /// column throws before anything is returned, so no partial batch is produced.
        /// </summary>
        public StringBuilder reContabilizaContasAgrupada(int idFatAgrupada, DataRow dtr, int idusuario, int IdPagamento, string dtPagamento, decimal vlcambio, string idreduzido, string idcontacontabil, string idcontrapartida)
        {
            string dsComplemento = ""; string Query = "";

            // An empty dtPagamento falls back to the row's DataPagamento. Either way the date
            // becomes a yyyy-MM-dd literal, so the database reads it the same way under any server
            // language setting.
            string datMovimento = string.IsNullOrEmpty(dtPagamento) ? Convert.ToDateTime(dtr["DataPagamento"]).ToString("yyyy-MM-dd") : Convert.ToDateTime(dtPagamento).ToString("yyyy-MM-dd");
            // Collects every statement of the batch, each appended with a trailing ";", and is
            // what the method returns.
            StringBuilder Query1 = new StringBuilder();
            // One account lookup object is reused for every contra entry in the split loops, which
            // is why each use starts with AllClean.
            cContaContabeis Cont = new cContaContabeis();
            decimal valor = 0;
            string dscOperacao = "";
            // Holds the value written to idexterno; "0" means no creditor or debtor is linked to
            // the entry.
            string flexterno = "0";
            string dsComplementoII = "";
            // Dif and JurosMora are only computed after the closing entry and decide whether the
            // extra exchange or late-fee entry is written.
            decimal Dif = 0, JurosMora = 0;
            // Ends up holding the account id for the extra entry at the end of the method; it
            // stays "0" when that entry is not written.
            string percAluguel = "0";
            //Rateio Despesa
            if (dtr["flprovisao"].ToString() == "1")
            {
                // Loads the cost-share rows for the title's account; getTodosRegistros(true)
                // returns them as a DataTable.
                cRateio objClasse = new cRateio();
                objClasse.addWhere("idconta", dtr["idconta"]);
                DataTable dtb = new DataTable();
                dtb = objClasse.getTodosRegistros(true);
                // The vehicle rows are loaded as well, even though they are only used when the
                // cost-share table turns out to be empty.
                cContasVeiculos ObjClasse1 = new cContasVeiculos();
                ObjClasse1.addWhere("idconta", dtr["idconta"]);
                DataTable dt1 = new DataTable();
                dt1 = ObjClasse1.getTodosRegistros(true);
                // The branches are tried in order: cost-share rows first, vehicle rows only when
                // there are no cost-share rows, and a single full-balance pair when neither has
                // rows.
                if (dtb.Rows.Count > 0)
                {
                    // Each cost-share row produces two statements, the main entry and its contra
                    // entry, so n rows give 2n statements before the closing entry.
                    foreach (DataRow dr2 in dtb.Rows)
                    {
                        // This is the share of the title balance for this cost-share line.
                        // Example: saldo 1000 and vlPercentual 25 give 1000 * 0.25 = 250.
                        decimal vlvalor = Convert.ToDecimal(dtr["saldo"]) * (Convert.ToDecimal(dr2["vlPercentual"]) / 100);
                        #region Recontabiliza
                        int vloutrosrateios = 0;
                        // tpconta "1" puts the main entry on the credit side; any other value,
                        // including empty, puts it on the debit side.
                        dscOperacao = dtr["tpconta"].ToString() == "1" ? "C" : "D";
                        // The description joins title number, installment and party name; for
                        // example title 45, installment 2 and a party named ACME give "TITULO Nº
                        // 45.2 ACME".
                        dsComplemento = "TITULO Nº " + dtr["idtitulo"] + "." + dtr["idparcela"] + " " + dtr["dsrazao"];
                        // A negative balance gives a negative share, so the sign is flipped and
                        // the posted amount is always positive. Example: saldo -1000 at 25% gives
                        // -250, which is stored as 250. The debit or credit side carries the
                        // direction.
                        valor = (Convert.ToDecimal(dtr["saldo"]) < 0) ? vlvalor * -1 : vlvalor;
                        // vloutrosrateios is always 0 here, so the sign flip and the addition that
                        // follows leave valor unchanged.
                        vloutrosrateios = (Convert.ToDecimal(dtr["saldo"]) < 0) ? vloutrosrateios * -1 : vloutrosrateios;
                        valor = valor + vloutrosrateios;
                        // The observation is copied in full here, without the 60-character cut
                        // applied to the closing entry.
                        dsComplementoII = dtr["dsobservacao"].ToString();
                        // These assignments overwrite the idreduzido and idcontacontabil
                        // parameters. Whatever they hold after the last split is what the closing
                        // entry after this block uses.
                        idreduzido = dtr["idcontrapartida"].ToString();
                        idcontacontabil = dtr["dscontrapartida"].ToString();
                        // The main split entry always gets idexterno 0, whatever the row's
                        // idcreddev is.
                        flexterno = "0";
                        // The column list and the values format must stay in the same order and
                        // count. The last column is filled in by the idFatAgrupada/IdPagamento
                        // branch below, which also closes the parenthesis.
                        Query = "insert into lancamentos \r\n(vloutrosrateios,flrateio,idunidade,idempresa,dtmovimento,dtcompetencia,dscomplemento,dscomplementoII,\r\nvlvalor,vlvalormo,dsoperacao,idcentrocusto,idcontacontabil, idreduzido,idexterno,idmoeda,dssistemagerou,\r\nidservico,idtitulo,nrparcela,idconta, idreduzidocpartida, ";
                        if (idFatAgrupada > 0)
                        {
                            Query += "idfatagrupada)";
                        }
                        else
                        {
                            Query += "idPagamento)";
                        }
                        // Values are placed by position: {0} is vloutrosrateios, then a literal
                        // flrateio of 1, and idunidade and idempresa both take the cost-share
                        // row's idunidade. The two dates are quoted, vlvalor and vlvalormo get the
                        // same converted amount, and idcentrocusto and idservico are quoted text
                        // while the ids pass NumeroSql unquoted. The amount conversion drops dots
                        // and turns commas into dots, matching a culture that writes 250,00, which
                        // becomes 250.00. The last value here is idpartida, stored as
                        // idreduzidocpartida.
                        Query += string.Format("values({0},1,{1},{2},\r\n'{3}','{4}','{5}','{6}',\r\n{7},\r\n{8},\r\n'{9}','{10}','{11}',{12},{13},{14},\r\n'S','{15}',{16},{17},{18}, {19},", new object[]
                        {
                            vloutrosrateios.ToString().Replace(".", "").Replace(",", "."), NumeroSql(dr2["idunidade"]), NumeroSql(dr2["idunidade"]), datMovimento, datMovimento,
                            EscapaSql(dsComplemento), EscapaSql(dsComplementoII), valor.ToString().Replace(".", "").Replace(",", "."), valor.ToString().Replace(".", "").Replace(",", "."), dscOperacao,
                            EscapaSql(dtr["idcentrocusto"]), EscapaSql(idcontacontabil), NumeroSql(idreduzido), NumeroSql(flexterno), NumeroSql(dtr["idmoeda"]),
                            EscapaSql(dtr["idservico"]), NumeroSql(dtr["idtitulo"]), NumeroSql(dtr["idparcela"]), NumeroSql(dtr["idconta"]), NumeroSql(dtr["idpartida"])
                        });
                        // Supplies the final value and closes the VALUES list; a non-positive
                        // idFatAgrupada makes the payment id fill the idPagamento column.
                        if (idFatAgrupada > 0)
                        {
                            Query += string.Format("{0})", idFatAgrupada);
                        }
                        else
                        {
                            Query += string.Format("{0})", IdPagamento);
                        }
                        // Only appends; nothing runs here, so a later exception in the method
                        // leaves the caller with no batch at all.
                        Query1.Append(Query + ";");
                        #endregion
                        #region Contrapartida
                        // The contra entry posts the same amount on the opposite side. With
                        // tpconta = 1 the main entry is C and this one is D. The account code is
                        // looked up from idpartida.
                        idreduzido = dtr["idpartida"].ToString();
                        dscOperacao = dtr["tpconta"].ToString() == "1" ? "D" : "C";
                        // AllClean resets the shared lookup object. Without it, the filter from
                        // the previous iteration would pile up and change which account is loaded.
                        Cont.AllClean();
                        // The filter uses the account id in idpartida, and the loaded row gives
                        // the accounting code written to idcontacontabil.
                        Cont.addWhere("idcontacontabil", idreduzido);
                        Cont.Carregar();
                        // If no account matches, what getValor returns decides what this line
                        // does; the result becomes the idcontacontabil text of the contra entry.
                        idcontacontabil = Cont.getValor("dscodcontabil").ToString();
                        // Unlike the main split entry, the contra entry links the title's creditor
                        // or debtor through idexterno.
                        flexterno = dtr["idcreddev"].ToString();
                        // This column list has no vloutrosrateios column, so the values start with
                        // the literal flrateio of 1, and idreduzidocpartida here takes
                        // idcontrapartida, the reverse of the main entry.
                        Query = "insert into lancamentos \r\n(flrateio,idunidade,idempresa,dtmovimento,dtcompetencia,dscomplemento,dscomplementoII,\r\nvlvalor,vlvalormo,dsoperacao,idcentrocusto,idcontacontabil, idreduzido,idexterno,idmoeda,dssistemagerou,\r\nidservico,idtitulo,nrparcela,idconta, idreduzidocpartida, ";
                        if (idFatAgrupada > 0)
                        {
                            Query += "idfatagrupada)";
                        }
                        else
                        {
                            Query += "idPagamento)";
                        }
                        // Same placement as the main entry minus vloutrosrateios: idunidade and
                        // idempresa from the cost-share row, the same converted amount twice, and
                        // idcontrapartida as the last value before the invoice or payment id.
                        Query += string.Format("values(1,{0},{1},\r\n'{2}','{3}','{4}','{5}',\r\n{6},\r\n{7},\r\n'{8}','{9}','{10}',{11},{12},{13},\r\n'S','{14}',{15},{16},{17},{18},", new object[]
                        {
                            NumeroSql(dr2["idunidade"]), NumeroSql(dr2["idunidade"]), datMovimento, datMovimento, EscapaSql(dsComplemento), EscapaSql(dsComplementoII),
                            valor.ToString().Replace(".", "").Replace(",", "."), valor.ToString().Replace(".", "").Replace(",", "."),
                            dscOperacao, EscapaSql(dtr["idcentrocusto"]), EscapaSql(idcontacontabil), NumeroSql(idreduzido), NumeroSql(flexterno),
                            NumeroSql(dtr["idmoeda"]), EscapaSql(dtr["idservico"]), NumeroSql(dtr["idtitulo"]), NumeroSql(dtr["idparcela"]), NumeroSql(dtr["idconta"]), NumeroSql(dtr["idcontrapartida"])
                        });
                        if (idFatAgrupada > 0)
                        {
                            Query += string.Format("{0})", idFatAgrupada);
                        }
                        else
                        {
                            Query += string.Format("{0})", IdPagamento);
                        }
                        Query1.Append(Query + ";");
                        #endregion
                    }
                }
                else if (dt1.Rows.Count > 0)
                {
                    // Each vehicle row also produces a main and a contra statement, so n vehicle
                    // rows give 2n statements.
                    foreach (DataRow dr2 in dt1.Rows)
                    {
                        decimal Percentual = 0;
                        // The vehicle share is the title's open foreign-currency balance as a
                        // fraction of the invoice total. When vlfaturamo is zero, the fraction
                        // stays 0, which avoids a division by zero and makes every vehicle amount
                        // 0.
                        if (Convert.ToDecimal(dtr["vlfaturamo"]) != 0)
                        {
                            Percentual = Convert.ToDecimal(dtr["saldomo"]) / Convert.ToDecimal(dtr["vlfaturamo"]);
                        }
                        // Example: saldomo 500 and vlfaturamo 2000 give 0.25. A vehicle valor of
                        // 400 then posts 100.
                        decimal vlvalor = Convert.ToDecimal(dr2["valor"]) * Percentual;
                        #region Recontabiliza

                        dscOperacao = dtr["tpconta"].ToString() == "1" ? "C" : "D";
                        dsComplemento = "TITULO Nº " + dtr["idtitulo"] + "." + dtr["idparcela"] + " " + dtr["dsrazao"];
                        // The sign test reads saldo, not the computed share. Example: saldo -100,
                        // saldomo -500 and vlfaturamo 2000 give Percentual -0.25; a vehicle valor
                        // of 400 gives -100, which is posted as 100.
                        valor = (Convert.ToDecimal(dtr["saldo"]) < 0) ? vlvalor * -1 : vlvalor;
                        dsComplementoII = dtr["dsobservacao"].ToString();
                        idreduzido = dtr["idcontrapartida"].ToString();
                        idcontacontabil = dtr["dscontrapartida"].ToString();
                        // For vehicle splits, idexterno holds the vehicle link (idVeiculoPessoa)
                        // instead of the creditor or debtor.
                        flexterno = dr2["idVeiculoPessoa"].ToString(); ;
                        // Vehicle entries carry neither flrateio nor vloutrosrateios, and unlike
                        // the cost-share entries their idunidade and idempresa both come from the
                        // title row's idempresa.
                        Query = "insert into lancamentos \r\n(idunidade,idempresa,dtmovimento,dtcompetencia,dscomplemento,dscomplementoII,\r\nvlvalor,vlvalormo,dsoperacao,idcentrocusto,idcontacontabil, idreduzido,idexterno,idmoeda,dssistemagerou,\r\nidservico,idtitulo,nrparcela,idconta, idreduzidocpartida, ";
                        if (idFatAgrupada > 0)
                        {
                            Query += "idfatagrupada)";
                        }
                        else
                        {
                            Query += "idPagamento)";
                        }
                        // {12} is the vehicle link set in flexterno above, and the last value,
                        // idpartida, becomes idreduzidocpartida.
                        Query += string.Format("values({0},{1},\r\n'{2}','{3}','{4}','{5}',\r\n{6},\r\n{7},\r\n'{8}','{9}','{10}',{11},{12},{13},\r\n'S','{14}',{15},{16},{17}, {18},", new object[]
                        {
                            NumeroSql(dtr["idempresa"]), NumeroSql(dtr["idempresa"]), datMovimento, datMovimento, EscapaSql(dsComplemento), EscapaSql(dsComplementoII),
                            valor.ToString().Replace(".", "").Replace(",", "."), valor.ToString().Replace(".", "").Replace(",", "."),
                            dscOperacao, EscapaSql(dtr["idcentrocusto"]), EscapaSql(idcontacontabil), NumeroSql(idreduzido), NumeroSql(flexterno),
                            NumeroSql(dtr["idmoeda"]), EscapaSql(dtr["idservico"]), NumeroSql(dtr["idtitulo"]), NumeroSql(dtr["idparcela"]), NumeroSql(dtr["idconta"]),
                            NumeroSql(dtr["idpartida"])
                        });
                        if (idFatAgrupada > 0)
                        {
                            Query += string.Format("{0})", idFatAgrupada);
                        }
                        else
                        {
                            Query += string.Format("{0})", IdPagamento);
                        }
                        Query1.Append(Query + ";");
                        #endregion
                        #region Contrapartida
                        // The contra entry for a vehicle mirrors the cost-share contra: account
                        // from idpartida, opposite side and the same amount.
                        idreduzido = dtr["idpartida"].ToString();
                        dscOperacao = dtr["tpconta"].ToString() == "1" ? "D" : "C";
                        Cont.AllClean();
                        Cont.addWhere("idcontacontabil", idreduzido);
                        Cont.Carregar();
                        idcontacontabil = Cont.getValor("dscodcontabil").ToString();
                        // This replaces the vehicle link used in the main entry, so the contra
                        // entry carries the creditor or debtor instead.
                        flexterno = dtr["idcreddev"].ToString();
                        // Same column list as the vehicle main entry; only the side, accounts,
                        // idexterno and the contra account id (idcontrapartida) differ.
                        Query = "insert into lancamentos \r\n(idunidade,idempresa,dtmovimento,dtcompetencia,dscomplemento,dscomplementoII,\r\nvlvalor,vlvalormo,dsoperacao,idcentrocusto,idcontacontabil, idreduzido,idexterno,idmoeda,dssistemagerou,\r\nidservico,idtitulo,nrparcela,idconta, idreduzidocpartida, ";
                        if (idFatAgrupada > 0)
                        {
                            Query += "idfatagrupada)";
                        }
                        else
                        {
                            Query += "idPagamento)";
                        }
                        // idcontrapartida goes last, into idreduzidocpartida.
                        Query += string.Format("values({0},{1},\r\n'{2}','{3}','{4}','{5}',\r\n{6},\r\n{7},\r\n'{8}','{9}','{10}',{11},{12},{13},\r\n'S','{14}',{15},{16},{17},{18},", new object[]
                        {
                            NumeroSql(dtr["idempresa"]), NumeroSql(dtr["idempresa"]), datMovimento, datMovimento, EscapaSql(dsComplemento), EscapaSql(dsComplementoII),
                            valor.ToString().Replace(".", "").Replace(",", "."), valor.ToString().Replace(".", "").Replace(",", "."),
                            dscOperacao, EscapaSql(dtr["idcentrocusto"]), EscapaSql(idcontacontabil), NumeroSql(idreduzido), NumeroSql(flexterno), NumeroSql(dtr["idmoeda"]),
                            EscapaSql(dtr["idservico"]), NumeroSql(dtr["idtitulo"]), NumeroSql(dtr["idparcela"]), NumeroSql(dtr["idconta"]), NumeroSql(dtr["idcontrapartida"])
                        });
                        if (idFatAgrupada > 0)
                        {
                            Query += string.Format("{0})", idFatAgrupada);
                        }
                        else
                        {
                            Query += string.Format("{0})", IdPagamento);
                        }
                        Query1.Append(Query + ";");
                        #endregion
                    }
                }
                else
                {
                    // With no split rows, one pair is posted for the full balance. The first entry
                    // goes to the contrapartida account. The second goes to the account tied to
                    // the title's category.
                    cContaContabeis Cont1 = new cContaContabeis();
                    // The contrapartida account is loaded first because both its code and its
                    // flexterno flag feed the first entry of the pair.
                    Cont1.AllClean();
                    Cont1.addWhere("idcontacontabil", dtr["idcontrapartida"].ToString());
                    Cont1.Carregar();
                    #region Recontabiliza
                    dsComplemento = "TITULO Nº " + dtr["idtitulo"] + "." + dtr["idparcela"] + " " + dtr["dsrazao"];
                    // The accounting code comes from the loaded account, while idreduzido keeps
                    // the raw contrapartida id from the row.
                    idcontacontabil = Cont1.getValor("dscodcontabil").ToString();
                    idreduzido = dtr["idcontrapartida"].ToString();
                    // idexterno gets the creditor or debtor only when the contrapartida account is
                    // flagged as external (flexterno other than "0"). Otherwise it is 0.
                    flexterno = (Cont1.getValor("flexterno").ToString() == "0") ? "0" : dtr["idcreddev"].ToString();
                    // The balance is always posted as its absolute value. Example: -350 is posted
                    // as 350.
                    valor = (Convert.ToDecimal(dtr["saldo"]) < 0) ? Convert.ToDecimal(dtr["saldo"]) * -1 : Convert.ToDecimal(dtr["saldo"]);
                    dsComplementoII = dtr["dsobservacao"].ToString();
                    dscOperacao = dtr["tpconta"].ToString() == "1" ? "C" : "D";
                    // This pair has no idreduzidocpartida column, unlike the split entries, so its
                    // value list has one item fewer.
                    Query = "insert into lancamentos \r\n(idunidade,idempresa,dtmovimento,dtcompetencia,dscomplemento,dscomplementoII,\r\nvlvalor,vlvalormo,dsoperacao,idcentrocusto,idcontacontabil, idreduzido,idexterno,idmoeda,dssistemagerou,\r\nidservico,idtitulo,nrparcela,idconta, ";
                    if (idFatAgrupada > 0)
                    {
                        Query += "idfatagrupada)";
                    }
                    else
                    {
                        Query += "idPagamento)";
                    }
                    // Values run from idempresa (twice) to idconta, then the invoice or payment id
                    // is appended below.
                    Query += string.Format("values({0},{1},\r\n'{2}','{3}','{4}','{5}',\r\n{6},\r\n{7},\r\n'{8}','{9}','{10}',{11},{12},{13},\r\n'S','{14}',{15},{16},{17},", new object[]
                    {NumeroSql(dtr["idempresa"]), NumeroSql(dtr["idempresa"]), datMovimento, datMovimento,
                        EscapaSql(dsComplemento),EscapaSql(dsComplementoII),valor.ToString().Replace(".", "").Replace(",", "."),
                        valor.ToString().Replace(".", "").Replace(",", "."), dscOperacao, EscapaSql(dtr["idcentrocusto"]),
                        EscapaSql(idcontacontabil), NumeroSql(idreduzido), NumeroSql(flexterno), NumeroSql(dtr["idmoeda"]),EscapaSql(dtr["idservico"]),
                        NumeroSql(dtr["idtitulo"]),NumeroSql(dtr["idparcela"]),NumeroSql(dtr["idconta"])
                    });
                    if (idFatAgrupada > 0)
                    {
                        Query += string.Format("{0})", idFatAgrupada);
                    }
                    else
                    {
                        Query += string.Format("{0})", IdPagamento);
                    }
                    Query1.Append(Query + ";");
                    #endregion
                    // The category's idcontacontabil supplies the reduced code for the contra
                    // entry, and its dscodcontabil supplies the account code.
                    cTipoCategoria ocategoria = new cTipoCategoria();
                    ocategoria.AllClean();
                    ocategoria.addWhere("idtpcategoria", dtr["idcategoria"].ToString());
                    ocategoria.Carregar();
                    cContaContabeis OPC1 = new cContaContabeis();
                    // Three separate clean calls are used on this new lookup object before its
                    // filter is set.
                    OPC1.WhereClean();
                    OPC1.valoresClean();
                    OPC1.camposClean();
                    // The account is looked up by the idcontacontabil stored on the category
                    // loaded just above.
                    OPC1.addWhere("idcontacontabil", ocategoria.getValor("idcontacontabil").ToString());
                    OPC1.Carregar();
                    idcontacontabil = OPC1.getValor("dscodcontabil").ToString();
                    // idreduzido takes the category's account id, so it matches the account just
                    // loaded into OPC1.
                    idreduzido = ocategoria.getValor("idcontacontabil").ToString();
                    flexterno = dtr["idcreddev"].ToString();
                    idcontacontabil = OPC1.getValor("dscodcontabil").ToString();
                    // Unlike the first entry of the pair, this description leaves out the party
                    // name (dsrazao).
                    dsComplemento = "TITULO Nº " + dtr["idtitulo"] + "." + dtr["idparcela"];
                    // The contra entry posts the same absolute balance as the first entry, only on
                    // the opposite side.
                    valor = (Convert.ToDecimal(dtr["saldo"]) < 0) ? Convert.ToDecimal(dtr["saldo"]) * -1 : Convert.ToDecimal(dtr["saldo"]);
                    dscOperacao = dtr["tpconta"].ToString() == "1" ? "D" : "C";
                    // Same column list as the first entry of the pair, without idreduzidocpartida.
                    Query = "insert into lancamentos \r\n(idunidade,idempresa,dtmovimento,dtcompetencia,dscomplemento,dscomplementoII,\r\nvlvalor,vlvalormo,dsoperacao,idcentrocusto,idcontacontabil, idreduzido,idexterno,idmoeda,dssistemagerou,\r\nidservico,idtitulo,nrparcela,idconta, ";
                    if (idFatAgrupada > 0)
                    {
                        Query += "idfatagrupada)";
                    }
                    else
                    {
                        Query += "idPagamento)";
                    }
                    Query += string.Format("values({0},{1},\r\n'{2}','{3}','{4}','{5}',\r\n{6},\r\n{7},\r\n'{8}','{9}','{10}',{11},{12},{13},\r\n'S','{14}',{15},{16},{17},", new object[]
                    {
                        NumeroSql(dtr["idempresa"]), NumeroSql(dtr["idempresa"]), datMovimento, datMovimento, EscapaSql(dsComplemento),
                        EscapaSql(dsComplementoII),valor.ToString().Replace(".", "").Replace(",", "."),valor.ToString().Replace(".", "").Replace(",", "."),
                        dscOperacao, EscapaSql(dtr["idcentrocusto"]), EscapaSql(idcontacontabil), NumeroSql(idreduzido), NumeroSql(flexterno),NumeroSql(dtr["idmoeda"]),
                        EscapaSql(dtr["idservico"]), NumeroSql(dtr["idtitulo"]), NumeroSql(dtr["idparcela"]), NumeroSql(dtr["idconta"])
                    });
                    if (idFatAgrupada > 0)
                    {
                        Query += string.Format("{0})", idFatAgrupada);
                    }
                    else
                    {
                        Query += string.Format("{0})", IdPagamento);
                    }
                    // With no split rows the provisioned title gets exactly two statements here
                    // before the closing entry.
                    Query1.Append(Query + ";");
                }
            }
            // This closing entry is written for every title, provisioned or not. Its account
            // fields are whatever idcontacontabil and idreduzido hold at this point: the caller's
            // arguments, or the last values set in the split block above.
            flexterno = dtr["idcreddev"].ToString();
            // No party name here, unlike the split and full-balance main entries.
            dsComplemento = "TITULO Nº " + dtr["idtitulo"] + "." + dtr["idparcela"];
            dsComplementoII = null;
            // The observation is cut to 60 characters. An empty observation leaves dscomplementoII
            // null, and EscapaSql then turns null into an empty string inside quotes.
            if (!string.IsNullOrEmpty(dtr["dsobservacao"].ToString()))
            {
                // Example: an 75-character observation keeps only its first 60 characters; one of
                // 40 characters is kept whole.
                dsComplementoII = (dtr["dsobservacao"].ToString().Length > 60) ? dtr["dsobservacao"].ToString().Substring(0, 60) : dtr["dsobservacao"].ToString();
            }
            valor = (Convert.ToDecimal(dtr["saldo"]) < 0) ? Convert.ToDecimal(dtr["saldo"]) * -1 : Convert.ToDecimal(dtr["saldo"]);
            // The closing entry sits on the same side as the split main entries: C when tpconta is
            // "1", otherwise D.
            dscOperacao = dtr["tpconta"].ToString() == "1" ? "C" : "D";
            // This list starts with idreduzidocpartida and idvenda, which the earlier entries do
            // not write.
            Query = "insert into lancamentos \r\n(idreduzidocpartida,idvenda,idunidade,idempresa,dtmovimento,dtcompetencia,dscomplemento,dscomplementoII,\r\nvlvalor,vlvalormo,dsoperacao,idcentrocusto,idcontacontabil, idreduzido,idexterno,idmoeda,dssistemagerou,\r\nidservico,idtitulo,nrparcela,idconta, ";
            if (idFatAgrupada > 0)
            {
                Query += "idfatagrupada)";
            }
            else
            {
                Query += "idPagamento)";
            }
            // Every value in this statement, numeric ones included, is written as a quoted string,
            // and each one goes through EscapaSql. The amount is still converted from a comma
            // decimal to a dot decimal first.
            Query += string.Format("values('{0}','{1}','{2}','{3}',\r\n'{4}','{5}','{6}','{7}',\r\n'{8}',\r\n'{9}',\r\n'{10}','{11}','{12}','{13}','{14}','{15}',\r\n'S','{16}','{17}','{18}','{19}',", new object[]
            {
                EscapaSql(idcontrapartida), EscapaSql(dtr["idvenda"]), EscapaSql(dtr["idempresa"]), EscapaSql(dtr["idempresa"]), datMovimento,
                datMovimento, EscapaSql(dsComplemento), EscapaSql(dsComplementoII), valor.ToString().Replace(".", "").Replace(",", "."),
                valor.ToString().Replace(".", "").Replace(",", "."), dscOperacao, EscapaSql(dtr["idcentrocusto"]), EscapaSql(idcontacontabil),
                EscapaSql(idreduzido), EscapaSql(flexterno), EscapaSql(dtr["idmoeda"]), EscapaSql(dtr["idservico"]), EscapaSql(dtr["idtitulo"]), EscapaSql(dtr["idparcela"]), EscapaSql(dtr["idconta"])
            });
            if (idFatAgrupada > 0)
            {
                Query += string.Format("{0})", idFatAgrupada);
            }
            else
            {
                Query += string.Format("{0})", IdPagamento);
            }
            Query1.Append(Query + ";");

            // The exchange difference is the local balance minus the foreign balance at the
            // payment rate. Example: saldo 5200, saldomo 1000 and vlcambio 5.1 give 5200 - 5100 =
            // 100. With vlcambio 0, Dif equals saldo.
            Dif = Convert.ToDecimal(dtr["saldo"]) - (Convert.ToDecimal(dtr["saldomo"]) * vlcambio);
            // A null vltaxacobranca counts as no late fee.
            JurosMora = dtr["vltaxacobranca"] == DBNull.Value ? 0 : (decimal)dtr["vltaxacobranca"];
            // The extra entry is written for a non-zero difference on a currency other than
            // idmoeda 1, or for any positive late fee. Only one entry is written even when both
            // apply.
            if ((Dif != 0 && dtr["idmoeda"].ToString() != "1") || JurosMora > 0)
            {
                //CONTA DIFERENCA CAMBIO
                percAluguel = dtr["nDifeCambio"].ToString();
                // When there is a late fee, the account looked up below changes to the row's
                // late-fee account. Otherwise it is the row's exchange-difference account.
                if (JurosMora != 0)
                {
                    percAluguel = dtr["njurosrec"].ToString();
                }
                #region Recontabiliza
                // A fresh lookup object is used for this account, so no filter from the split
                // loops carries over.
                cContaContabeis cConta = new cContaContabeis();
                cConta.addWhere("idcontacontabil", percAluguel);
                cConta.Carregar();
                // Reset so the external flag of the loaded account alone decides idexterno for
                // this entry.
                flexterno = "0";
                // idexterno carries the creditor or debtor only for accounts flagged as external.
                // Otherwise it is 0.
                if (cConta.getValor("flexterno").ToString() == "1")
                {
                    flexterno = dtr["idcreddev"].ToString();
                }
                // This label stays only when there is no late fee; a fee below replaces it.
                dsComplemento = "TITULO Nº " + dtr["idtitulo"] + "." + dtr["idparcela"] + ",DIFERENCA CAMBIO";
                idcontacontabil = cConta.getValor("dscodcontabil").ToString();
                // Reset so the observation is applied fresh, cut to 60 characters as in the
                // closing entry.
                dsComplementoII = null;
                if (!string.IsNullOrEmpty(dtr["dsobservacao"].ToString()))
                {
                    dsComplementoII = (dtr["dsobservacao"].ToString().Length > 60) ? dtr["dsobservacao"].ToString().Substring(0, 60) : dtr["dsobservacao"].ToString();
                }
                // A positive difference posts on the side opposite the main entry (D when tpconta =
                // 1). A negative one is flipped to a positive amount on the main entry's side.
                if (Dif > 0)
                {
                    // Example: saldo 5200, saldomo 1000 and vlcambio 5.1 give Dif 100, posted as
                    // 100 on D when tpconta is "1".
                    valor = Dif;
                    dscOperacao = dtr["tpconta"].ToString() == "1" ? "D" : "C";
                }
                else if (Dif < 0)
                {
                    valor = Dif * -1;
                    dscOperacao = dtr["tpconta"].ToString() == "1" ? "C" : "D";
                }
                // A late fee overrides the description, amount and side set for the difference
                // just above. Example: Dif 100 with JurosMora 30 posts a single entry of 30
                // labelled JUROS DE MORA.
                if (JurosMora > 0)
                {
                    dsComplemento = "TITULO Nº " + dtr["idtitulo"] + "." + dtr["idparcela"] + ",JUROS DE MORA";
                    valor = JurosMora;
                    dscOperacao = dtr["tpconta"].ToString() == "1" ? "C" : "D";
                }
                else if (JurosMora < 0)
                {
                    dsComplemento = "TITULO Nº " + dtr["idtitulo"] + "." + dtr["idparcela"] + ",JUROS DE MORA";
                    valor = JurosMora * -1;
                    dscOperacao = dtr["tpconta"].ToString() == "1" ? "D" : "C";
                }
                // This entry records both idcontrapartida and idpartida as contra accounts. Its
                // idreduzido column is percAluguel, the account looked up above.
                Query = "insert into lancamentos \r\n(idreduzidocpartida,idreduzidocpartidaAuxiliar,idvenda,idunidade,idempresa,dtmovimento,dtcompetencia,dscomplemento,dscomplementoII,\r\nvlvalor,vlvalormo,dsoperacao,idcentrocusto,idcontacontabil, idreduzido,idexterno,idmoeda,dssistemagerou,\r\nidservico,idtitulo,nrparcela,idconta, ";
                if (idFatAgrupada > 0)
                {
                    Query += "idfatagrupada)";
                }
                else
                {
                    Query += "idPagamento)";
                }
                // {0}, {2}, {3} and {4} are quoted while {1}, the idpartida value, is not; {14} is
                // percAluguel written as idreduzido, and {15} is the external link set above.
                Query += string.Format("values('{0}',{1},'{2}','{3}','{4}',\r\n'{5}','{6}','{7}','{8}',\r\n{9},\r\n{10},\r\n'{11}','{12}','{13}',{14},{15},{16},\r\n'S','{17}',{18},{19},{20},", new object[]
                {
                    NumeroSql(idcontrapartida), NumeroSql(dtr["idpartida"]), EscapaSql(dtr["idvenda"]), EscapaSql(dtr["idempresa"]), EscapaSql(dtr["idempresa"]),
                    datMovimento, datMovimento, EscapaSql(dsComplemento), EscapaSql(dsComplementoII), valor.ToString().Replace(".", "").Replace(",", "."),
                    valor.ToString().Replace(".", "").Replace(",", "."), dscOperacao, EscapaSql(dtr["idcentrocusto"]), EscapaSql(idcontacontabil), NumeroSql(percAluguel), NumeroSql(flexterno),
                    NumeroSql(dtr["idmoeda"]), EscapaSql(dtr["idservico"]), NumeroSql(dtr["idtitulo"]), NumeroSql(dtr["idparcela"]), NumeroSql(dtr["idconta"])
                });
                if (idFatAgrupada > 0)
                {
                    Query += string.Format("{0})", idFatAgrupada);
                }
                else
                {
                    Query += string.Format("{0})", IdPagamento);
                }
                Query1.Append(Query + ";");
                #endregion
            }
            // The batch always holds the closing entry. A title without provision gives one or two
            // statements; a provisioned one adds 2n for n split rows, or 2 when there are none,
            // plus the optional extra entry.
            return Query1;
        }

        /// <summary>
        /// This variant writes each entry right away through cLancamentos.Insert instead of
        /// returning SQL, so each entry is saved as soon as it is built. The main entry for split
        /// rows is always tagged with idfatagrupada, even when it is 0.
        /// </summary>
        public void reContabiliza_bkp21112021(cLancamentos olancamentos, int idFatAgrupada, DataRow dtr, int idusuario, int IdPagamento, string dtPagamento = "", decimal vlcambio = 0)
        {

            // The whole description is kept here and cut to 60 characters when each field is
            // added.
            string dsComplemento = "";

            // The same yyyy-MM-dd conversion as in reContabilizaContasAgrupada, with the row's
            // DataPagamento as fallback when dtPagamento is empty.
            string datMovimento = string.IsNullOrEmpty(dtPagamento) ? Convert.ToDateTime(dtr["DataPagamento"]).ToString("yyyy-MM-dd") : Convert.ToDateTime(dtPagamento).ToString("yyyy-MM-dd");

            //Rateio Despesa
            if (dtr["flprovisao"].ToString() == "1")
            {
                // Only cost-share rows are read; vehicle splits are not handled in this variant.
                cRateio objClasse = new cRateio();
                objClasse.addWhere("idconta", dtr["idconta"]);
                DataTable dtb = new DataTable();
                dtb = objClasse.getTodosRegistros(true);
                if (dtb.Rows.Count > 0)
                {

                    foreach (DataRow dr2 in dtb.Rows)
                    {
                        // Example: saldo 1000 with vlPercentual 40 gives a share of 400.
                        decimal vlvalor = Convert.ToDecimal(dtr["saldo"]) * (Convert.ToDecimal(dr2["vlPercentual"]) / 100);

                        // Each cost-share row starts from a cleared object, so fields from the
                        // previous iteration's contra entry do not carry over.
                        olancamentos.AllClean();
                        olancamentos.addCampo("idunidade", dr2["idunidade"], true);
                        olancamentos.addCampo("idempresa", dr2["idunidade"], true);
                        olancamentos.addCampo("dtmovimento", datMovimento, true);
                        olancamentos.addCampo("dtCompetencia", datMovimento, true);
                        dsComplemento = "TITULO Nº " + dtr["idtitulo"] + "." + dtr["idparcela"] + " " + dtr["dsrazao"];
                        // Descriptions are cut to 60 characters before they are stored.
                        olancamentos.addCampo("dscomplemento", (dsComplemento.Length > 60) ? dsComplemento.Substring(0, 60) : dsComplemento, true);
                        if (!string.IsNullOrEmpty(dtr["dsobservacao"].ToString()))
                        {
                            olancamentos.addCampo("dscomplementoII", (dtr["dsobservacao"].ToString().Length > 60) ? dtr["dsobservacao"].ToString().Substring(0, 60) : dtr["dsobservacao"].ToString(), true);
                        }
                        if (Convert.ToDecimal(dtr["saldo"]) < 0)
                        {
                            // A negative balance gives a negative share, which is flipped here so
                            // vlvalor is positive.
                            olancamentos.addCampo("vlvalor", ((vlvalor * -1).ToString().Replace(".", "").Replace(",", ".")), true);
                        }
                        else
                        {
                            olancamentos.addCampo("vlvalor", vlvalor.ToString().Replace(".", "").Replace(",", "."), true);
                        }
                        olancamentos.addCampo("dsoperacao", ((dtr["tpconta"].ToString() == "1") ? "C" : "D"), true);
                        olancamentos.addCampo("idcentrocusto", dtr["idcentrocusto"], true);
                        olancamentos.addCampo("idcontacontabil", dtr["dscontrapartida"], true);
                        olancamentos.addCampo("idreduzido", dtr["idcontrapartida"], true);
                        // The main split entry gets no creditor or debtor link, as in the
                        // SQL-building variant.
                        olancamentos.addCampo("idexterno", 0, true);
                        olancamentos.addCampo("idmoeda", dtr["idmoeda"], true);
                        olancamentos.addCampo("dssistemagerou", "S", true);
                        olancamentos.addCampo("idservico", dtr["idservico"], true);
                        // Unlike vlvalor, vlvalormo here is not sign-adjusted, so a negative
                        // balance stores a negative share in this column.
                        olancamentos.addCampo("vlvalormo", vlvalor.ToString().Replace(".", "").Replace(",", "."), true);
                        olancamentos.addCampo("idtitulo", dtr["idtitulo"], true);
                        olancamentos.addCampo("nrparcela", dtr["idparcela"], true);
                        olancamentos.addCampo("idconta", dtr["idconta"], true);
                        olancamentos.addCampo("idfatagrupada", idFatAgrupada, true);
                        // Each Insert writes the row immediately with idusuario, so the main entry
                        // is stored before the contra entry is built.
                        olancamentos.Insert(idusuario);

                        //Contrapartida
                        olancamentos.WhereClean();
                        olancamentos.valoresClean();
                        olancamentos.camposClean();
                        olancamentos.addCampo("idunidade", dr2["idunidade"], true);
                        olancamentos.addCampo("idempresa", dr2["idunidade"], true);
                        olancamentos.addCampo("dtmovimento", datMovimento, true);
                        olancamentos.addCampo("dtCompetencia", datMovimento, true);
                        // The contra description leaves out the party name.
                        dsComplemento = "TITULO Nº " + dtr["idtitulo"] + "." + dtr["idparcela"];
                        olancamentos.addCampo("dscomplemento", (dsComplemento.Length > 60) ? dsComplemento.Substring(0, 60) : dsComplemento, true);
                        if (!string.IsNullOrEmpty(dtr["dsobservacao"].ToString()))
                        {
                            olancamentos.addCampo("dscomplementoII", (dtr["dsobservacao"].ToString().Length > 60) ? dtr["dsobservacao"].ToString().Substring(0, 60) : dtr["dsobservacao"].ToString(), true);
                        }
                        if (Convert.ToDecimal(dtr["saldo"]) < 0)
                        {
                            olancamentos.addCampo("vlvalor", ((vlvalor * -1).ToString().Replace(".", "").Replace(",", ".")), true);
                        }
                        else
                        {
                            olancamentos.addCampo("vlvalor", vlvalor.ToString().Replace(".", "").Replace(",", "."), true);
                        }
                        olancamentos.addCampo("dsoperacao", ((dtr["tpconta"].ToString() == "1") ? "D" : "C"), true);
                        olancamentos.addCampo("idcentrocusto", dtr["idcentrocusto"], true);

                        // The category is loaded inside the loop, once for every cost-share row.
                        cTipoCategoria ocategoria = new cTipoCategoria();
                        ocategoria.AllClean();
                        ocategoria.valoresClean();
                        ocategoria.camposClean();
                        ocategoria.addWhere("idtpcategoria", dtr["idcategoria"].ToString());
                        ocategoria.Carregar();

                        olancamentos.addCampo("idreduzido", ocategoria.getValor("idcontacontabil").ToString(), true);

                        cContaContabeis OPC1 = new cContaContabeis();
                        OPC1.AllClean();
                        OPC1.addWhere("idcontacontabil", ocategoria.getValor("idcontacontabil").ToString());
                        OPC1.Carregar();
                        olancamentos.addCampo("idcontacontabil", OPC1.getValor("dscodcontabil").ToString(), true);
                        olancamentos.addCampo("idreduzido", ocategoria.getValor("idcontacontabil").ToString(), true);//reduzido contabil
                        // The contra entry links the title's creditor or debtor.
                        olancamentos.addCampo("idexterno", dtr["idcreddev"], true);
                        olancamentos.addCampo("idmoeda", dtr["idmoeda"], true);
                        olancamentos.addCampo("dssistemagerou", "S", true);
                        olancamentos.addCampo("idservico", dtr["idservico"], true);
                        // Here vlvalormo gets the absolute share, the same as vlvalor.
                        olancamentos.addCampo("vlvalormo", ((Convert.ToDecimal(dtr["saldo"]) < 0) ? (vlvalor * -1).ToString().Replace(".", "").Replace(",", ".") : vlvalor.ToString().Replace(".", "").Replace(",", ".")), true);
                        olancamentos.addCampo("idtitulo", dtr["idtitulo"], true);
                        olancamentos.addCampo("nrparcela", dtr["idparcela"], true);
                        olancamentos.addCampo("idconta", dtr["idconta"], true);
                        olancamentos.addCampo("idfatagrupada", idFatAgrupada, true);
                        olancamentos.Insert(idusuario);
                    }
                }
                else
                {
                    // With no cost-share rows, one pair is written for the full balance.
                    cContaContabeis Cont1 = new cContaContabeis();
                    Cont1.AllClean();
                    Cont1.addWhere("idcontacontabil", dtr["idcontrapartida"].ToString());
                    Cont1.Carregar();

                    olancamentos.AllClean();
                    // Both unit and company come from the title row's idempresa in this branch.
                    olancamentos.addCampo("idunidade", dtr["idempresa"], true);
                    olancamentos.addCampo("idempresa", dtr["idempresa"], true);
                    olancamentos.addCampo("idcontacontabil", Cont1.getValor("dscodcontabil").ToString(), true);
                    olancamentos.addCampo("idcentrocusto", dtr["idcentrocusto"], true); ;
                    olancamentos.addCampo("idreduzido", dtr["idcontrapartida"], true);
                    // The creditor or debtor is linked only when the contrapartida account's
                    // flexterno is not "0".
                    olancamentos.addCampo("idexterno", (Cont1.getValor("flexterno").ToString() == "0") ? 0 : dtr["idcreddev"], true);
                    olancamentos.addCampo("idmoeda", dtr["idmoeda"], true);
                    olancamentos.addCampo("dtmovimento", datMovimento, true);
                    olancamentos.addCampo("dtCompetencia", datMovimento, true);
                    dsComplemento = "TITULO Nº " + dtr["idtitulo"] + "." + dtr["idparcela"] + " " + dtr["dsrazao"];
                    olancamentos.addCampo("dscomplemento", (dsComplemento.Length > 60) ? dsComplemento.Substring(0, 60) : dsComplemento, true);
                    if (!string.IsNullOrEmpty(dtr["dsobservacao"].ToString()))
                    {
                        olancamentos.addCampo("dscomplementoII", (dtr["dsobservacao"].ToString().Length > 60) ? dtr["dsobservacao"].ToString().Substring(0, 60) : dtr["dsobservacao"].ToString(), true);
                    }
                    if (Convert.ToDecimal(dtr["saldo"]) < 0)
                    {
                        olancamentos.addCampo("vlvalor", ((Convert.ToDecimal(dtr["saldo"]) * -1).ToString().Replace(".", "").Replace(",", ".")), true);
                    }
                    else
                    {
                        olancamentos.addCampo("vlvalor", (Convert.ToDecimal(dtr["saldo"])).ToString().Replace(".", "").Replace(",", "."), true);
                    }
                    olancamentos.addCampo("dsoperacao", ((dtr["tpconta"].ToString() == "1") ? "C" : "D"), true);
                    olancamentos.addCampo("dssistemagerou", "S", true);
                    olancamentos.addCampo("idservico", dtr["idservico"], true);
                    // vlvalormo takes the balance text with its original sign, converted from
                    // comma to dot decimal.
                    olancamentos.addCampo("vlvalormo", (dtr["saldo"]).ToString().Replace(".", "").Replace(",", "."), true);
                    olancamentos.addCampo("idtitulo", dtr["idtitulo"], true);
                    olancamentos.addCampo("nrparcela", dtr["idparcela"], true);
                    olancamentos.addCampo("idconta", dtr["idconta"], true);
                    olancamentos.addCampo("idfatagrupada", idFatAgrupada, true);
                    olancamentos.Insert(idusuario);

                    //Contrapartida
                    cTipoCategoria ocategoria = new cTipoCategoria();
                    ocategoria.AllClean();
                    ocategoria.addWhere("idtpcategoria", dtr["idcategoria"].ToString());
                    ocategoria.Carregar();

                    olancamentos.WhereClean();
                    olancamentos.valoresClean();
                    olancamentos.camposClean();
                    olancamentos.addCampo("idreduzido",ocategoria.getValor("idcontacontabil").ToString() , true);
                    olancamentos.addCampo("idexterno", dtr["idcreddev"], true);
                    olancamentos.addCampo("idmoeda", dtr["idmoeda"], true);

                    cContaContabeis OPC1 = new cContaContabeis();
                    OPC1.WhereClean();
                    OPC1.valoresClean();
                    OPC1.camposClean();
                    OPC1.addWhere("idcontacontabil", ocategoria.getValor("idcontacontabil").ToString());
                    OPC1.Carregar();

                    olancamentos.addCampo("idcontacontabil", OPC1.getValor("dscodcontabil").ToString() , true );
                    olancamentos.addCampo("idreduzido", ocategoria.getValor("idcontacontabil").ToString(), true);
                    olancamentos.addCampo("idunidade", dtr["idempresa"], true);
                    olancamentos.addCampo("idempresa", dtr["idempresa"], true);
                    olancamentos.addCampo("idcontacontabil", OPC1.getValor("dscodcontabil").ToString(), true);
                    olancamentos.addCampo("dtmovimento", datMovimento, true);
                    olancamentos.addCampo("dtCompetencia", datMovimento, true);
                    // The description has no party name, matching the contra entries above.
                    dsComplemento = "TITULO Nº " + dtr["idtitulo"] + "." + dtr["idparcela"];
                    olancamentos.addCampo("dscomplemento", (dsComplemento.Length > 60) ? dsComplemento.Substring(0, 60) : dsComplemento, true);
                    if (!string.IsNullOrEmpty(dtr["dsobservacao"].ToString()))
                    {
                        olancamentos.addCampo("dscomplementoII", (dtr["dsobservacao"].ToString().Length > 60) ? dtr["dsobservacao"].ToString().Substring(0, 60) : dtr["dsobservacao"].ToString(), true);
                    }
                    if (Convert.ToDecimal(dtr["saldo"]) < 0)
                    {
                        olancamentos.addCampo("vlvalor", ((Convert.ToDecimal(dtr["saldo"]) * -1).ToString().Replace(".", "").Replace(",", ".")), true);
                    }
                    else
                    {
                        olancamentos.addCampo("vlvalor", (Convert.ToDecimal(dtr["saldo"])).ToString().Replace(".", "").Replace(",", "."), true);
                    }
                    olancamentos.addCampo("dsoperacao", ((dtr["tpconta"].ToString() == "1") ? "D" : "C"), true);
                    olancamentos.addCampo("idcentrocusto", dtr["idcentrocusto"], true);
                    olancamentos.addCampo("dssistemagerou", "S", true);
                    olancamentos.addCampo("idservico", dtr["idservico"], true);
                    // Both amount columns of this contra entry hold the absolute balance.
                    olancamentos.addCampo("vlvalormo", ((Convert.ToDecimal(dtr["saldo"]) < 0) ? (Convert.ToDecimal(dtr["saldo"]) * -1).ToString().Replace(".", "").Replace(",", ".") : Convert.ToDecimal(dtr["saldo"]).ToString().Replace(".", "").Replace(",", ".")), true);
                    olancamentos.addCampo("idtitulo", dtr["idtitulo"], true);
                    olancamentos.addCampo("nrparcela", dtr["idparcela"], true);
                    olancamentos.addCampo("idconta", dtr["idconta"], true);
                    olancamentos.addCampo("idfatagrupada", idFatAgrupada, true);
                    olancamentos.Insert(idusuario);
                }
            }

            // olancamentos is cleared here but is not cleared again before the exchange entry
            // below. That entry sets again every field it needs, overwriting the values from the
            // closing entry.
            olancamentos.AllClean();

            // The closing entry is built for every title, provisioned or not, with its account
            // taken from the title's category.
            cTipoCategoria ocategoria2 = new cTipoCategoria();
            ocategoria2.WhereClean();
            ocategoria2.valoresClean();
            ocategoria2.camposClean();
            ocategoria2.addWhere("idtpcategoria", dtr["idcategoria"].ToString());
            ocategoria2.Carregar();

            olancamentos.addCampo("idreduzido", ocategoria2.getValor("idcontacontabil").ToString(), true);
            olancamentos.addCampo("idexterno", dtr["idcreddev"], true);
            olancamentos.addCampo("idmoeda", dtr["idmoeda"], true);

            cContaContabeis ocp1 = new cContaContabeis();
            ocp1.WhereClean();
            ocp1.valoresClean();
            ocp1.camposClean();
            ocp1.addWhere("idcontacontabil", ocategoria2.getValor("idcontacontabil").ToString());
            ocp1.Carregar();

            olancamentos.addCampo("idcontacontabil", ocp1.getValor("dscodcontabil").ToString(), true);
            olancamentos.addCampo("idunidade", dtr["idempresa"], true);
            olancamentos.addCampo("idempresa", dtr["idempresa"], true);
            olancamentos.addCampo("dtmovimento", datMovimento, true);
            olancamentos.addCampo("dtCompetencia", datMovimento, true);
            // The closing description is passed without the 60-character check used for the split
            // entries.
            olancamentos.addCampo("dscomplemento", "TITULO Nº " + dtr["idtitulo"] + "." + dtr["idparcela"], true);
            if (!string.IsNullOrEmpty(dtr["dsobservacao"].ToString()))
            {
                olancamentos.addCampo("dscomplementoII", (dtr["dsobservacao"].ToString().Length > 60) ? dtr["dsobservacao"].ToString().Substring(0, 60) : dtr["dsobservacao"].ToString(), true);
            }
            olancamentos.addCampo("vlvalor", ((Convert.ToDecimal(dtr["saldo"]) < 0) ? (Convert.ToDecimal(dtr["saldo"]) * -1).ToString().Replace(".", "").Replace(",", ".") : Convert.ToDecimal(dtr["saldo"]).ToString().Replace(".", "").Replace(",", ".")), true);
            olancamentos.addCampo("dsoperacao", ((dtr["tpconta"].ToString() == "1") ? "C" : "D"), true);
            olancamentos.addCampo("idcentrocusto", dtr["idcentrocusto"], true);
            olancamentos.addCampo("dssistemagerou", "S", true);
            olancamentos.addCampo("idservico", dtr["idservico"], true);
            // vlvalormo keeps the balance's sign here while vlvalor gets its absolute value.
            olancamentos.addCampo("vlvalormo", dtr["saldo"].ToString().Replace(".", "").Replace(",", "."), true);
            olancamentos.addCampo("idtitulo", dtr["idtitulo"], true);
            olancamentos.addCampo("nrparcela", dtr["idparcela"], true);
            olancamentos.addCampo("idconta", dtr["idconta"], true);
            olancamentos.addCampo("idvenda", dtr["idvenda"], true);
            // idfatagrupada is written for a positive grouped-invoice id; otherwise the
            // IdPagamento column gets the payment id.
            if (idFatAgrupada > 0)
                olancamentos.addCampo("idfatagrupada", idFatAgrupada, true);
            else
                olancamentos.addCampo("IdPagamento", IdPagamento, true);

            olancamentos.Insert(idusuario);
            // Same difference formula as the SQL-building variant; with vlcambio at its default of
            // 0, Dif equals saldo.
            decimal Dif = Convert.ToDecimal(dtr["saldo"]) - (Convert.ToDecimal(dtr["saldomo"]) * vlcambio);
            // Here a positive difference posts D when tpconta = 1 and a negative one posts C. Late
            // fees are not handled in this variant.
            if (Dif != 0 && dtr["idmoeda"].ToString() != "1")
            {
                //CONTA DIFERENCA CAMBIO
                ocp1.WhereClean();
                ocp1.valoresClean();
                ocp1.camposClean();
                ocp1.addWhere("idcontacontabil", dtr["nDifeCambio"]);
                ocp1.Carregar();

                // The account id, its code and the external flag of this entry come from the row's
                // nDifeCambio, dsDifeCambio and flexternodifecambio columns.
                olancamentos.addCampo("idreduzido", dtr["nDifeCambio"], true);
                // When the flag is not "1", idexterno keeps the idcreddev added for the closing
                // entry, since olancamentos was not cleared in between.
                if (dtr["flexternodifecambio"].ToString() == "1")
                {
                    olancamentos.addCampo("idexterno", dtr["idcreddev"], true);
                }
                olancamentos.addCampo("idmoeda", dtr["idmoeda"], true);
                olancamentos.addCampo("idcontacontabil", dtr["dsDifeCambio"], true);
                olancamentos.addCampo("idunidade", dtr["idempresa"], true);
                olancamentos.addCampo("idempresa", dtr["idempresa"], true);
                olancamentos.addCampo("dtmovimento", datMovimento, true);
                olancamentos.addCampo("dtCompetencia", datMovimento, true);
                olancamentos.addCampo("dscomplemento", "TITULO Nº " + dtr["idtitulo"] + "." + dtr["idparcela"] + ",DIFERENCA CAMBIO", true);
                if (!string.IsNullOrEmpty(dtr["dsobservacao"].ToString()))
                {
                    olancamentos.addCampo("dscomplementoII", (dtr["dsobservacao"].ToString().Length > 60) ? dtr["dsobservacao"].ToString().Substring(0, 60) : dtr["dsobservacao"].ToString(), true);
                }
                if (Dif > 0)
                {
                    // The difference goes in as a decimal value here, not as the converted text
                    // used for the other amounts.
                    olancamentos.addCampo("vlvalor", Dif, true);
                    olancamentos.addCampo("vlvalormo", Dif, true);
                    olancamentos.addCampo("dsoperacao", ((dtr["tpconta"].ToString() == "1") ? "D" : "C"), true);
                }
                else
                {
                    // Example: saldo 5000, saldomo 1000 and vlcambio 5.1 give Dif -100, written as
                    // 100 on C when tpconta is "1".
                    olancamentos.addCampo("vlvalor", (Dif * -1), true);
                    olancamentos.addCampo("vlvalormo", (Dif * -1), true);
                    olancamentos.addCampo("dsoperacao", ((dtr["tpconta"].ToString() == "1") ? "C" : "D"), true);
                }
                olancamentos.addCampo("idcentrocusto", dtr["idcentrocusto"], true);
                olancamentos.addCampo("dssistemagerou", "S", true);
                olancamentos.addCampo("idservico", dtr["idservico"], true);
                olancamentos.addCampo("idtitulo", dtr["idtitulo"], true);
                olancamentos.addCampo("nrparcela", dtr["idparcela"], true);
                olancamentos.addCampo("idconta", dtr["idconta"], true);
                olancamentos.addCampo("idvenda", dtr["idvenda"], true);
                if (idFatAgrupada > 0)
                    olancamentos.addCampo("idfatagrupada", idFatAgrupada, true);
                else
                    olancamentos.addCampo("IdPagamento", IdPagamento, true);
                // The exchange entry is a separate Insert, written only after the closing entry is
                // already stored.
                olancamentos.Insert(idusuario);
            }
        }

        /// <summary>
        /// Runs BX_AGRUPADA_CONTAS with the bill, the person (0 for any) and the payment dates given.
        /// </summary>
        public DataTable getBaixas(string fatura, string pessoa, string dtinicial, string dtfinal)
        {
            // fatura and pessoa must be numeric text and go in unquoted, while the two dates go in
            // as quoted text; the true flag is passed on to executaQuerySql.
            String Query = "BX_AGRUPADA_CONTAS " + NumeroSql(fatura) + "," + NumeroSql(pessoa) + ",'" + EscapaSql(dtinicial) + "','" + EscapaSql(dtfinal) + "'";
            return this.executaQuerySql(Query, true);
        }

        public DataTable getTitulosMarcadosFatAgrupadaPax(string idcontas, int flComissaoDepois, bool fechaconexao, int idContaFatura)
        {
            // idcontas goes in as a single Unicode string parameter (N'...'). The integer
            // arguments go in unquoted.
            string Query = "[dbo].[TITULOS_MARCADOS_FATAGRUPADA_PAX]    @Param1 = N'" + EscapaSql(idcontas) + "',   @ComissaoDepois = " + flComissaoDepois + ",  @idContaFatura = " + idContaFatura + "";
            // fechaconexao is passed straight to executaQuerySql, so the caller decides the flag's
            // value.
            return this.executaQuerySql(Query, fechaconexao);
        }
        /// <summary>
        /// Reads the passenger titles of one conference invoice; incluiPagamentoPaxPagamentoFatura
        /// uses this list to drive its loop.
        /// </summary>
        public DataTable getTitulosMarcadosConferenciaPax(string dsFaturaConferencia)
        {
            // The invoice number goes in as quoted text after doubling quotes, and the query runs
            // with the false flag.
            string Query = "[dbo].[TITULOS_MARCADOS_CONFERENCIA_PAX]    @dsFaturaConferencia = '" + EscapaSql(dsFaturaConferencia) + "'";
            return this.executaQuerySql(Query, false);
        }

        /// <summary>
        /// Same call shape as getTitulosMarcadosFatAgrupadaPax, but passes the currency id instead
        /// of the invoice account id.
        /// </summary>
        public DataTable getSaldoContaPax(string idcontas, int flComissaoDepois, int idMoeda, bool fechaconexao)
        {
            string Query = "[dbo].[TOTAL_MARCADO_FATAGRUPADA_PAX]    @Param1 = N'" + EscapaSql(idcontas) + "',   @ComissaoDepois = " + flComissaoDepois + ",  @IdMoeda = " + idMoeda + "";
            return this.executaQuerySql(Query, fechaconexao);
        }

        public DataTable getSaldoPorConta(string idcontas, bool fechaconexao)
        {
            // The whole list of account ids goes in as one quoted string argument.
            return this.executaQuerySql("TITULOS_MARCADOS_FATAGRUPADA '" + EscapaSql(idcontas) + "' ", fechaconexao);
        }
        public DataTable getSaldoContasContas(string idcontas)
        {
            // The id list is passed as one quoted text argument, with the false flag.
            string query = "dbo.total_marcado_Fatagrupada '" + EscapaSql(idcontas) + "' ";
            return this.executaQuerySql(query, false);
        }
        public DataTable carregaPacotes()
        {
            // Only packages with nativo = 1 are listed, sorted by name.
            string Query = @"
                            SELECT  IdPacote, DsNome    
                            FROM    Pacotes  where  nativo = 1 order by DsNome
                           ";
            return this.executaQuerySql(Query, true);
        }
        public DataTable carregaBancos()
        {
            // Returns every bank's id and name with no filter or order.
            string Query = @"
                            SELECT  idbanco, dsbanco    
                            FROM    bancos
                           ";
            return this.executaQuerySql(Query, true);
        }

        public DataTable pesqAbertosResumidos(object dtinicial, object dtfinal, object idpessoa, object idban_por, object idemissor, object idempresa, object idpac_eve, object idnum_tit, object nrnum_aut, object idMoeda, object FFperiodo, object Situacao, object bsp, object tipoconta, object atualizarvalores, object datacambio, object tpTitulo, object idcliente, object idfiltro)
        {
            // Values are placed by position, not in parameter order: the third argument is a fixed
            // empty string, tpTitulo goes fifth right after idban_por, a fixed 0 sits between bsp
            // and tipoconta, and the last five are tipoconta, idfiltro, atualizarvalores,
            // datacambio and idcliente. All 21 arguments are quoted text.
            string Query = string.Format("SP_Contas '{0}', '{1}', '', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', \r\n                                     '{9}', '{10}', '{11}', '{12}', '{13}', 0, '{14}', '{15}', '{16}', '{17}', '{18}'",
                    EscapaSql(dtinicial), EscapaSql(dtfinal), EscapaSql(idpessoa), EscapaSql(idban_por), EscapaSql(tpTitulo), EscapaSql(idemissor), EscapaSql(idempresa), EscapaSql(idpac_eve), EscapaSql(idnum_tit), EscapaSql(nrnum_aut), EscapaSql(idMoeda), EscapaSql(FFperiodo), EscapaSql(Situacao), EscapaSql(bsp), EscapaSql(tipoconta), EscapaSql(idfiltro), EscapaSql(atualizarvalores), EscapaSql(datacambio), EscapaSql(idcliente));
            return this.executaQuerySql(Query, false);
        }

        public DataTable contasBaixadasExcel(object dtinicial, object dtfinal, object categoria, object cliente, object portador, object tipotitulo, object emissor, object filial, object pacote, object numtitulo, object autorizacao, object moeda, object periodo, object situacao, object bsp, object centrocusto, object tipoconta, object filtro, object clientevenda)
        {
            // Unlike the other ContasBaixadas call, these 19 values follow the parameter order
            // exactly, each quoted, with no fixed empty string or 0.
            string Query = string.Format("ContasBaixadas '{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', \r\n                                    '{9}', '{10}', '{11}', '{12}', '{13}', '{14}', '{15}', '{16}', '{17}', '{18}' ",
                    EscapaSql(dtinicial), EscapaSql(dtfinal), EscapaSql(categoria), EscapaSql(cliente), EscapaSql(portador), EscapaSql(tipotitulo), EscapaSql(emissor), EscapaSql(filial), EscapaSql(pacote), EscapaSql(numtitulo), EscapaSql(autorizacao), EscapaSql(moeda), EscapaSql(periodo), EscapaSql(situacao), EscapaSql(bsp), EscapaSql(centrocusto), EscapaSql(tipoconta), EscapaSql(filtro), EscapaSql(clientevenda));

            return this.executaQuerySql(Query, false);
        }

        public DataTable pesqContasBaixadas(object dtinicial, object dtfinal, object idpessoa, object idban_por, object idemissor, object idempresa, object idpac_eve, object idnum_tit, object idMoeda, object FFperiodo, object Situacao, object bsp, object tipoconta, object tpTitulo, object idclienteDaVenda, string nrnum_aut = "", string idfiltro = "0")
        {
            // Positions: a fixed empty string third, tpTitulo after idban_por, nrnum_aut right
            // after idnum_tit, a fixed 0 between bsp and tipoconta, then idfiltro and
            // idclienteDaVenda. With the defaults, nrnum_aut goes in as '' and idfiltro as '0'.
            string Query = string.Format("ContasBaixadas '{0}', '{1}', '', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', \r\n                                          '{8}', '{9}', '{10}', '{11}', '{12}', '{13}', 0, '{14}', '{15}', '{16}'",
                                      EscapaSql(dtinicial), EscapaSql(dtfinal), EscapaSql(idpessoa), EscapaSql(idban_por), EscapaSql(tpTitulo), EscapaSql(idemissor), EscapaSql(idempresa), EscapaSql(idpac_eve), EscapaSql(idnum_tit), EscapaSql(nrnum_aut), EscapaSql(idMoeda), EscapaSql(FFperiodo), EscapaSql(Situacao), EscapaSql(bsp), EscapaSql(tipoconta),
                                      EscapaSql(idfiltro), EscapaSql(idclienteDaVenda));

            return this.executaQuerySql(Query, false);
        }

        public DataTable RecontabilFatAgrupadaContas(string dtInicial, string dtFinal)
        {
            // Both dates go in as quoted text, and the query runs with the false flag.
            string query = "dbo.RECONTABIL_FATAGRUPADA_CONTAS '" + EscapaSql(dtInicial) + "', '" + EscapaSql(dtFinal) + "'";
            return this.executaQuerySql(query, false);
        }

        /// <summary>
        /// Returns the title account ids of the grouped invoice as a comma-separated list with no
        /// trailing comma. Example: rows 12 and 15 give "12,15". No rows give an empty string.
        /// </summary>
        public string ListaTitulo(int idfatura)
        {
            // idfatura is an int, so it is formatted into the call directly without further
            // checks.
            String Query = String.Format("[dbo].[BX_AGRUPADA_CONTAS_TITULOS_RES] {0}", idfatura);
            DataTable dtTemp = new DataTable();
            dtTemp = this.executaQuerySql(Query, true);
            string listaTitulos = "";
            for (int i = 0; i < dtTemp.Rows.Count; i++)
            {
                // Each id is followed by a comma, so the list always ends with one extra comma
                // until the last step.
                listaTitulos += dtTemp.Rows[i]["IdConta"].ToString() + ",";
            }
            // Only the final comma is removed; an empty list is returned as is, so Substring never
            // sees a negative length.
            return listaTitulos.Length > 0 ? listaTitulos.Substring(0, listaTitulos.Length - 1) : listaTitulos;
        }

        public List<Dictionary<string, string>> SelecionaFornecedorFatura(int idfatura)
        {
            // top(1) means at most one dictionary comes back. The currency field joins id, symbol,
            // conversion factor and culture with "|" separators.
            string Query = string.Format(@"select	top(1) dsfaturaconferencia, 
                                    i.idfornecedor, 
                                    f.dsrazao as dsfornecedor, 
                                    isnull(f.nformareccomissao,0) as ddlcomissaodepois, 
                                    (CONVERT(varchar(5), i.idmoedacob) + '|' + m.dsSimbolo + '|' + m.dsfatorconversao + '|' + m.cultureinfo) as idmoedacob
                            from    vendapax p  
				                    left outer join vendaitens i on i.idvenda=p.idvenda and i.idseqitens = p.idseqitens
				                    left outer join pessoas f on f.idpessoa = i.idfornecedor  
				                    LEFT JOIN moedas m on m.idmoeda = i.idmoedacob
                            where 	p.dsfaturaconferencia = {0}", idfatura);

            // Each row comes back as a dictionary of column name to text; with top(1) the list has
            // zero or one entry.
            return executaQuerySqlList(Query, true);
        }
        public List<Dictionary<string, string>> SelecionaPessoaFaturaContas(int idfatura)
        {
            // FaturaCliente is joined on the same invoice number as the account. The dates come
            // back as dd/mm/yyyy text (style 103).
            string Query = String.Format(@"select	top(1) c.nrfatura, 
                                    c.idcreddev idpessoa, 
                                    f.dsrazao as dsnomepessoa, c.dtconferencia,
                                    (CONVERT(varchar(5), c.idmoeda ) + '|' + m.dsSimbolo + '|' + m.dsFatorConversao + '|' + m.cultureinfo) as idmoeda ,	                                    
                                    convert(varchar(10), fc.dtinicial, 103) as dtinicial , 
                                    convert(varchar(10), fc.dtfinal, 103) as dtfinal, 
                                    fc.idservico , fc.idescala , fc.vltotaldevidomo,
                                    fc.idtptitulo , fc.idunidadereceptivo , fc.idTipotitulo,
                                    fc.qualPeriodoGerar , 
                                    fc.idpacote , fc.vltotaldevido, fc.situacaoreceptivo,
                                    s.dsNome as servico , p.DsNome as pacote, 
                                    convert(varchar(10),fc.dtvencimento, 103) as       dtvencimento, fc.opcaoFatura 
                            from    contas c
					                    left outer join pessoas f on f.idpessoa = c.idcreddev
					                    LEFT JOIN moedas m on m.idmoeda = c.idmoeda
                                    left join FaturaCliente fc on fc.nrfatura  = {0}
                                    left join Servicos s on s.IdServico = fc.idservico
                                    left join Pacotes p on p.IdPacote = fc.idpacote
                            where 	c.nrfatura = {1}", idfatura, idfatura);

            // Returns at most one dictionary, keyed by the column aliases in the query.
            return executaQuerySqlList(Query, true);
        }

        /// <summary>
        /// Returns 1 when no vendapax row has both idContaFaturaComissao and idcontafatura equal to
        /// idContaFatura, and 0 otherwise. The query runs on the given transaction.
        /// </summary>
        public int buscarfaturacomissaoPagamentoFatura(SqlTransaction transacao, int idContaFatura)
        {
            // A payment helper bound to the caller's transaction is used only to run the count on
            // that transaction.
            cPagamentos p = new cPagamentos(transacao);
            // Both filters use the same idContaFatura, so only rows where the two columns are
            // equal to it are counted.
            string query = string.Format(@" select isnull(count(idvendapax),0) from vendapax where idContaFaturaComissao = {0} and idcontafatura = {1} ", idContaFatura, idContaFatura);
            Int32 fatAgrupada = 0;
            // A count of zero gives 1; any matching row gives 0.
            if (Convert.ToInt32(p.executaEscalar(query, false)) == 0)
            {
                fatAgrupada = 1;
            }
            return fatAgrupada;

        }

        /// <summary>
        /// For each passenger title on the conference invoice, this updates the passenger row,
        /// inserts a payment row and builds its accounting SQL. All of it runs on the given
        /// transaction, so a failure can be rolled back together.
        /// </summary>
        public void incluiPagamentoPaxPagamentoFatura(SqlTransaction transacao, string ids, int flComissaoDepois, string idFatura, int utilcambiocomprado, decimal valorCambio, int fatAgrupada, int idusuarioSession, string dtPagamento, int idContaFatura, int idpagamento)
        {
            // Every helper is built on the same transaction, so its writes take part in it.
            cVendaPax vendapax = new cVendaPax(transacao);
            cPagamentosPax pagamentoPax = new cPagamentosPax(transacao);
            cLancamentos olancamentos = new cLancamentos(transacao);
            cPlanoContabil oplanocontabil = new cPlanoContabil(transacao);
            cParametrosContabeis oParametroContabil = new cParametrosContabeis(transacao);


            // Collects the accounting SQL of every title so it can run as a single batch after the
            // loop.
            StringBuilder query1 = new StringBuilder();
            // The titles are read with the conference invoice number, and the same value is stored
            // as dsFaturaConferencia on each payment row.
            DataTable dt = getTitulosMarcadosConferenciaPax(idFatura);
            // Apagar, ApagarMo and vlCambio are declared outside the loop, but each iteration
            // assigns all three before using them.
            decimal Apagar; Apagar = 0;
            decimal ApagarMo; ApagarMo = 0;
            string idContaFaturadsfatura = "";
            decimal vlCambio;
            vlCambio = 0;
            if (idFatura != "")
            {
                // The accounting helper receives the invoice number with a "/" prefix, or an empty
                // string when there is no invoice.
                idContaFaturadsfatura = "/" + idFatura;
            }
            foreach (DataRow dr in dt.Rows)
            {

                // Each row starts with cleared filters and fields, so the update touches only the
                // current idVendaPax.
                vendapax.WhereClean();
                vendapax.camposClean();
                vendapax.valoresClean();
                vendapax.addWhere("idVendaPax", dr["idVendaPax"]);
                // Marks the supplier side of the passenger row as settled with status "1".
                vendapax.addCampo("nStatusFornecedor", "1", true);
                // The rate saved as settled is the informed valorCambio when utilcambiocomprado is
                // 0. Otherwise it is the row's own CambioCompra.
                vendapax.addCampo("nCambioBaixado", ((utilcambiocomprado.Equals(0)) ? (object)valorCambio : dr["CambioCompra"]), true);
                // The grouped-invoice id is set only when the row has none yet ("0" or empty), so
                // an earlier grouping is never overwritten.
                if ((dr["idfatagrupada"].ToString() == "0" || string.IsNullOrEmpty(dr["idfatagrupada"].ToString())))
                {
                    vendapax.addCampo("idFatAgrupada", fatAgrupada, true);
                }
                // When commission is not deferred (flComissaoDepois = 0), the commission side is
                // settled under the same grouping.
                if (flComissaoDepois == 0)
                {
                    vendapax.addCampo("nStatusFornecedorComissao", "1", true);
                    vendapax.addCampo("idFatAgrupadaComissao", fatAgrupada, true);
                }
                // The passenger row is updated before its payment row is inserted, both with
                // idusuarioSession.
                vendapax.Update(idusuarioSession);

                // Apagar starts as the original amount and keeps it for foreign currency; only the
                // local-currency branch replaces it with the row's Apagar.
                Apagar = Convert.ToDecimal(dr["ApagarOriginal"]);
                ApagarMo = Apagar;
                // The rate rules are checked in order. Foreign currency with utilcambiocomprado 0
                // and a positive informed rate uses valorCambio. With utilcambiocomprado 1 and a
                // positive purchase rate, it uses CambioCompra. Any other foreign case uses
                // valorCambio, which may be 0. Local currency (MoedaCobranca 1 or less) uses
                // Apagar itself with rate 0.
                if (Convert.ToInt32(dr["MoedaCobranca"]) > 1 && utilcambiocomprado.Equals(0) && valorCambio > 0)
                {
                    // Example: Apagar 100 with an informed rate of 5.2 gives ApagarMo 520 and
                    // stores 5.2 as the rate.
                    ApagarMo = Convert.ToDecimal(dr["Apagar"]) * valorCambio;
                    vlCambio = valorCambio;
                }
                else if (Convert.ToInt32(dr["MoedaCobranca"]) > 1 && utilcambiocomprado.Equals(1) && Convert.ToDecimal(dr["CambioCompra"]) > 0)
                {
                    // Example: Apagar 100 with a purchase rate of 5.0 gives ApagarMo 500 and rate
                    // 5.0.
                    ApagarMo = Convert.ToDecimal(dr["Apagar"]) * Convert.ToDecimal(dr["CambioCompra"]);
                    vlCambio = Convert.ToDecimal(dr["CambioCompra"]);
                }
                else if (Convert.ToInt32(dr["MoedaCobranca"]) > 1)
                {
                    // If valorCambio is 0 here, ApagarMo becomes 0; with ApagarOriginal 500, dif
                    // below is then -500.
                    ApagarMo = Convert.ToDecimal(dr["Apagar"]) * valorCambio;
                    vlCambio = valorCambio;
                }
                else
                {
                    ApagarMo = Convert.ToDecimal(dr["Apagar"]);
                    vlCambio = 0;
                    // In local currency the converted amount equals Apagar, so dif is Apagar minus
                    // ApagarOriginal.
                    Apagar = Convert.ToDecimal(dr["Apagar"]);
                }
                // The exchange difference is the converted amount minus the original amount.
                // Example: Apagar 100 at rate 5.2 gives 520. With ApagarOriginal 500, dif is 20.
                decimal dif = ApagarMo - Convert.ToDecimal(dr["ApagarOriginal"]);
                // Only the field list is cleared before each insert, so every payment row is built
                // from scratch on the same object.
                pagamentoPax.camposClean();
                // Unlike the passenger update, the payment row always gets fatAgrupada, even when
                // the passenger row already had a grouping.
                pagamentoPax.addCampo("idFatAgrupada", fatAgrupada, true);
                if (flComissaoDepois.Equals(0))
                {
                    pagamentoPax.addCampo("IdFatAgrupadaComissao", fatAgrupada, true);
                }
                pagamentoPax.addCampo("IdVenda", dr["idVenda"], true);
                pagamentoPax.addCampo("IdSeqItens", dr["idSeqItens"], true);
                pagamentoPax.addCampo("IdSeqPax", dr["idSeqPax"], true);
                pagamentoPax.addCampo("dDataPagamento", dtPagamento, true);
                // nValor, nValorMo and Apagar all carry the row's Apagar text with its decimal
                // comma turned into a dot; the converted amount goes to ValorNetCambeado instead.
                pagamentoPax.addCampo("nValor", dr["Apagar"].ToString().Replace(".", "").Replace(",", "."), true);
                pagamentoPax.addCampo("nValorMo", dr["Apagar"].ToString().Replace(".", "").Replace(",", "."), true);
                pagamentoPax.addCampo("Apagar", dr["Apagar"].ToString().Replace(".", "").Replace(",", "."), true);
                pagamentoPax.addCampo("ApagarOriginal", dr["ApagarOriginal"].ToString().Replace(".", "").Replace(",", "."), true);
                pagamentoPax.addCampo("MoedaCobranca", dr["MoedaCobranca"].ToString(), true);
                pagamentoPax.addCampo("utilcambiocomprado", utilcambiocomprado.ToString(), true);
                // nCambio stores the rate chosen by the branches above, which is 0 for local
                // currency.
                pagamentoPax.addCampo("nCambio", vlCambio, true);
                pagamentoPax.addCampo("ValorNetCambeado", ApagarMo, true);
                // The conference invoice number used to read the titles is stored on each payment
                // row.
                pagamentoPax.addCampo("dsFaturaConferencia", idFatura, true);
                pagamentoPax.addCampo("idVendaPax", dr["idVendaPax"], true);
                pagamentoPax.addCampo("nDiferencaCambio", dif, true);

                // Zero ids are left out, so those columns get no value from this insert.
                if (idpagamento > 0)
                {
                    pagamentoPax.addCampo("idPagamento", idpagamento, true); //se vier nulo(0) coloca null
                }
                if (idContaFatura > 0)
                {
                    pagamentoPax.addCampo("idContaFatura", idContaFatura, true); //se vier nulo(0) coloca null
                }
                // The payment row is written on the transaction before the accounting SQL for this
                // title is built.
                pagamentoPax.Insert(idusuarioSession);
                // The accounting SQL is only collected here. It runs once after the loop, on the
                // same transaction, and only when at least one title produced statements.
                query1.Append(olancamentos.ContabilizaPax_pi(olancamentos, dr, Convert.ToDateTime(dtPagamento), Apagar, 0, ApagarMo, oParametroContabil, oplanocontabil, idusuarioSession, idContaFaturadsfatura, idpagamento, 0));
            }
            if (query1.Length > 0)
            {
                // The collected batch runs in one call through the transaction-bound vendapax
                // object, with the false flag.
                vendapax.executaNaoQuery(query1.ToString(),false);
            }

        }


         public DataTable abertosNadata(String data, string idUnidade)
        {
            // Both the date and the unit go in as quoted text.
            string query = "dbo.SP_Contas_ABERTOSNADATA '" + EscapaSql(data) + "', '" + EscapaSql(idUnidade) + "' ";
            return this.executaQuerySql(query, true);
        }

        public DataTable FechamentoFonecedorAbertosNaData(String data, string idUnidade)
        {
            // Same argument shape as abertosNadata, for the supplier closing procedure.
            string query = "dbo.FECHAMENTOFORNECEDOR_ABERTOSNADATA '" + EscapaSql(data) + "', '" + EscapaSql(idUnidade) + "' ";
            return this.executaQuerySql(query, true);
        }

        public DataTable FechamentoFonecedorNaData(String dataInicial, String dataFinal, int idFornecedor)
        {
            // idFornecedor is an int but is placed between quotes like the two dates.
            string query = string.Format("dbo.FECHAMENTOFORNECEDOR_SALDORETROATIVO '{0}','{1}', '{2}' ", EscapaSql(dataInicial), EscapaSql(dataFinal), idFornecedor);
            return this.executaQuerySql(query, true);
        }

        public DataTable FechamentoPessoaNaData(String dataInicial, String dataFinal, String idpartida, int idPessoa)
        {
            // The two dates and idpartida are quoted, while idPessoa goes in unquoted as an
            // integer.
            string query = string.Format("dbo.SP_CONTAS_SALDORETROATIVO '{0}','{1}','{2}', {3} ", EscapaSql(dataInicial), EscapaSql(dataFinal), EscapaSql(idpartida), idPessoa);
            return this.executaQuerySql(query, true);
        }

        public DataTable SP_Contas_SaldoRetroativoPorTitulo(String dataFinal, string idtptitulo, int FFperiodoSR)
        {
            // The date and title type are quoted; FFperiodoSR goes in as an unquoted integer.
            string query = string.Format("dbo.SP_Contas_SaldoRetroativoPorTitulo '{0}', '{1}', {2}", EscapaSql(dataFinal), EscapaSql(idtptitulo), FFperiodoSR);
            return this.executaQuerySql(query, true);
        }

        public DataTable FechamentoFornecedor_SaldoRetroativoPorVenda(String dataFinal, int idFornecedor, int idVenda, int QualPeriodo)
        {
            // Only the date is quoted; supplier, sale and period go in as unquoted integers.
            string query = string.Format("dbo.FechamentoFornecedor_SaldoRetroativoPorVenda '{0}', {1},{2},{3}", EscapaSql(dataFinal), idFornecedor, idVenda, QualPeriodo);
            return this.executaQuerySql(query, true);
        }

        public DataTable DiferencaCambio(String dataInicial, String dataFinal)
        {
            // Both dates are quoted, and the query runs with the true flag.
            string query = "dbo.DiferencaCambio '" + EscapaSql(dataInicial) + "','" + EscapaSql(dataFinal) + "'";
            return this.executaQuerySql(query, true);
        }

        public DataTable FechamentoFonecedorAbertosNaDataPorVenda(String data, string idPessoa)
        {
            // The date and person go in as quoted text.
            string query = "dbo.FECHAMENTOFORNECEDOR_ABERTOSNADATA_PORVENDA '" + EscapaSql(data) + "', '" + EscapaSql(idPessoa) + "' ";
            return this.executaQuerySql(query, true);
        }

        public DataTable abertosNadataPorVenda(String data, string idCliente, string idPartida)
        {
            // All three arguments go in as quoted text.
            string query = "dbo.SP_Contas_ABERTOSNADATA_PORVENDA '" + EscapaSql(data) + "', '" + EscapaSql(idCliente) + "', '" + EscapaSql(idPartida) + "' ";
            return this.executaQuerySql(query, true);
        }

        public DataTable getFatAgrupadaContasPax(string idFatAgrupada)
        {
            // The creditor account and its code come from the first parametroscontabeis row.
            // VALORCAMBIO is the rate of the first payment row found for this grouped invoice, or
            // null when there is none.
            string Query = " select fat.*,  ct.dscodcontabil DSCODCONTABILFORNECE, (select top(1) nfornece from parametroscontabeis) NFORNECE,\r\n            (select top(1) valorcambio from pagamentospax where pagamentospax.IdFatAgrupada = '" + EscapaSql(idFatAgrupada) + "')\r\n\t\t\tas VALORCAMBIO\r\n\t\t\tfrom FatAgrupadaContas fat\r\n\t\t\tleft outer join contascontabeis ct on ct.idcontacontabil = \t(select top(1) nfornece from parametroscontabeis)\r\n            where fat.IDFATAGRUPADA = '" + EscapaSql(idFatAgrupada) + "'";
            // The grouped-invoice id is compared as quoted text in both the subquery and the WHERE
            // clause, and the query runs with the false flag.
            return this.executaQuerySql(Query, false);
        }
    }
}
