/*
 * Builds and runs raw SQL against the lancamentos ledger table and its related tables for several
 * accounting jobs. One job finds grouped invoices to recontabilize, deletes a group's generated
 * entries, and regenerates the pax supplier entries together with the reimbursement entries.
 * Another runs the balancete and DR stored procedures, returning their rows as dictionaries. A
 * third rebuilds apportioned (rateio) entries for a list of titles: it logs the current rows,
 * deletes them, then recreates them. The contabilization helpers are all built on the passed
 * cLancamentos's trasacao, so their reads and writes share that transaction. The private sql*
 * helpers put caller-supplied text, numbers and id lists into the SQL strings.
 */
namespace Seguranca
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using System.Text;

    public partial class cLancamentos : cGeradorSql
    {
        /// <summary>
        /// Lists the grouped invoices held in fatagrupadas_Rec, each with its payment date, its
        /// person, the CONTA1 account (returned as idcontrapartida) and its conference description.
        /// DISTINCT only merges identical rows, so a group with two payment dates or two account
        /// rows appears once per combination.
        /// </summary>
        public DataTable getRecontabilizacao()
        {
            var vSql = new StringBuilder();
            vSql.Append(@"  select distinct fr.idfatagrupada , fr.dadosinformados , pp.dDataPagamento, fac.IDPESSOA, fac.CONTA1 as idcontrapartida , fac.DSFATURACONFERENCIA 
                            from fatagrupadas_Rec fr
                            join PagamentosPax pp on pp.IdFatAgrupada = fr.idfatagrupada
                            join FatAgrupadaContas fac on fac.idfatagrupada = fr.idfatagrupada;");
            // The DataTable comes straight from the query, so its column names follow the select
            // list, including the idcontrapartida alias.
            return this.executaQuerySql(vSql.ToString(), false);

        }

        /// <summary>
        /// Deletes the lancamentos that a grouped invoice's pax settlement produced, so that they
        /// can be rebuilt. Three kinds of rows are removed: supplier-balance rows and
        /// exchange-difference rows, both limited to sale-linked rows, and every reimbursement row
        /// in the group.
        /// </summary>
        public void removerLancamentosContabilizacao(cLancamentos _cLancamento, int idFatAgrupada, int idusuarioSession)
        {
            var _cParametrosContabeis = new cParametrosContabeis(_cLancamento.trasacao);

            _cLancamento.AllClean();

            // Only BAIXAAGRUPADAPAXSALDO rows posted to an account that appears as nfornece in
            // some parametroscontabeis row and that carry idvenda > 0 are removed. GROUP BY in the
            // subquery just yields the distinct supplier accounts. The group id is written as a
            // quoted literal.
            var query = string.Format("delete from lancamentos where idfatagrupada = '{0}' and dsoperacaocontas = 'BAIXAAGRUPADAPAXSALDO' and idreduzido in (select nfornece from parametroscontabeis group by nfornece) and idvenda > 0 ", idFatAgrupada);
            _cLancamento.executaQuerySql(query, false);

            // Does the same for BAIXAAGRUPADAPAXDIFCAMBIO rows, limited to accounts listed as
            // nDifeCambio in parametroscontabeis.
            query = string.Format("delete from lancamentos where idfatagrupada = '{0}' and dsoperacaocontas = 'BAIXAAGRUPADAPAXDIFCAMBIO' and idreduzido in (select nDifeCambio from parametroscontabeis group by nDifeCambio) and idvenda > 0 ", idFatAgrupada);
            _cLancamento.executaQuerySql(query, false);

            // FATREEMBOLSOS rows have no account or sale filter, so every reimbursement entry of
            // the group is removed.
            query = string.Format("delete from lancamentos where idfatagrupada = '{0}' and dsoperacaocontas = 'FATREEMBOLSOS'  ", idFatAgrupada);
            _cLancamento.executaQuerySql(query, false);

        }

        /// <summary>
        /// Settles every pax payment of a grouped invoice. For each payment row it builds an update
        /// that marks the vendapax row as paid and gets the accounting insert text from
        /// ContabilizaPax_pi. Both batches run after the loop. It then collects the group's
        /// reimbursement ids and passes them to cReembolsoRec.contabilizacaodosReembolsos.
        /// utilcambiocomprado chooses the exchange rate: 0 uses the payment's rate and 1 uses the
        /// pax purchase rate. flComissaoDepois chooses whether the amount goes to vlpagocob or
        /// vlpagocomissaocob.
        /// </summary>
        public void contabilizabaixaagrupadaPax(string origemprocesso, cLancamentos _cLancamento, int idfatagrupada, int flComissaoDepois, string dsfaturaconferencia, decimal utilcambiocomprado, string idfatura, string idfornecedor, int idusuarioSession)
        {
            // All helper objects take the caller's transaction, so the updates, the inserts and
            // the reimbursement posting commit or roll back together.
            var _cVendaPax = new cVendaPax(_cLancamento.trasacao);
            var cReembolsoRec = new cReembolsoRec(_cLancamento.trasacao);
            var cReembolsosOutros = new cReembolsosOutros(_cLancamento.trasacao);
            var _cFatAgrupadaContas = new cFatAgrupadaContas(_cLancamento.trasacao);
            var cParametroscontabeis = new cParametrosContabeis(_cLancamento.trasacao);
            var _cContaContabeis = new cContaContabeis(_cLancamento.trasacao);
            var _cParametro = new cParametros(_cLancamento.trasacao);
            var _cPlanoContabil = new cPlanoContabil(_cLancamento.trasacao);

            _cParametro.addWhere("nmparametro", "floutrosreediretocontabil");
            _cParametro.Carregar();


            // Reads one row per pax payment in the group. Left joins keep payments whose sale,
            // item, supplier, package, accounting parameters or currency are missing, so those
            // columns can be null. Null currencies and a null payment rate become 0. GROUP BY over
            // every selected column merges duplicate rows produced by the joins.
            var vSql = string.Format(

                 @"select	mc.dsFatorConversao,
	                                pg.dDataPagamento,
	                                nvalor ApagarOriginal, 
	                                nvalormo Apagar,
	                                p.idVenda,
	                                p.idSeqItens, 
	                                p.idSeqPax,
	                                pessoas.dsRazao,
	                                M.IdPacote, 
	                                i.idfornecedor,
	                                p.idVendaPax,
	                                (isnull(p.dsnome,')'+'/'+isnull(p.dssobrenome,''))) as NomePax,
	                                M.idCentroCusto,
	                                M.idempresa,
	                                PC.nFornece as idcontacontabil,
	                                ct.dscodcontabil as dspartida,
	                                M.IdPacote as idpacote,
	                                p.idfatagrupada, isnull(i.idmoedacob, 0) MoedaCobranca,
	                                p.nCambioComprado CambioCompra,
	                                isnull(i.idmoeda,0) as MoedaLancada     ,
	                                isnull(pg.ncambio,0)	  valorCambio              
								 from pagamentospax pg
								 left outer join vendapax P on pg.IdVenda = P.idVenda and pg.IdSeqItens =
								 P.idSeqItens and pg.IdSeqPax = p.IdSeqPax
								 left outer join VendaItens I on I.IDVENDA = P.idVenda and I.IDSEQITENS = P.idSeqItens
								 left outer join pessoas on pessoas.idPessoa = I.IDFORNECEDOR
								 left outer join VendaMes M on M.idVenda = P.idVenda
								 left outer join parametroscontabeis PC on PC.IdUnidade = M.idEmpresa
								 left outer join contascontabeis ct on ct.idcontacontabil = PC.nFornece  
								 left outer join moedas Mc on Mc.idmoeda = I.idmoedacob	      
								 where 
								 pg.idfatagrupada = {0} 
                                group by mc.dsFatorConversao,
                                    pg.dDataPagamento,
                                    nvalor , 
                                    nvalormo ,
                                    p.idVenda,
                                    p.idSeqItens, 
                                    p.idSeqPax,
                                    pessoas.dsRazao,
                                    M.IdPacote, 
                                    i.idfornecedor,
                                    p.idVendaPax,
                                    p.dsnome,
                                    p.dssobrenome,
                                    M.idCentroCusto,
                                    M.idempresa,
                                    PC.nFornece ,
                                    ct.dscodcontabil,
                                    M.IdPacote,
                                    p.idfatagrupada,
                                    i.idmoedacob,
                                    p.nCambioComprado,
                                    i.idmoeda    ,
                                    pg.ncambio ;"
                                    , idfatagrupada);

            var _dtPax = _cFatAgrupadaContas.executaQuerySql(vSql, false);
            Hashtable[] vlistaRegistro = new Hashtable[_dtPax.Rows.Count];
            decimal _valor;
            _valor = 0;

            decimal _valorOriginalPax;
            _valorOriginalPax = 0;

            string dsFaturaConferenciaQuery = "";

            // A non-empty conference description becomes a suffix with a leading slash, for
            // example "123" gives "/123". This suffix goes to both the pax and the reimbursement
            // postings.
            if (dsfaturaconferencia != "")
            {
                dsFaturaConferenciaQuery = "/" + dsfaturaconferencia;
            }
            var vsbqueryAtualizaPaxCambio = new StringBuilder();
            var vsbqueryAtualizaPax = new StringBuilder();
            var vsbquery = new StringBuilder();
            var vsbcomLancamentoscontabil = new StringBuilder();

            decimal _nCambioBaixado = 0;
            string _strQueryAtualizaFornecedor = "";
            string _dDataPagamento = "";
            string _idcontacontabil = "";
            decimal _valorCambio = 0;
            foreach (DataRow _reg in _dtPax.Rows)
            {

                // The date is kept as yyyy-MM-dd text, so it is independent of the current culture
                // when used in SQL. The value left after the last row is the one passed to the
                // reimbursement posting.
                _dDataPagamento = Convert.ToDateTime(_reg["dDataPagamento"]).ToString("yyyy-MM-dd");

                _idcontacontabil = _reg["idcontacontabil"].ToString();

                _valorCambio = Convert.ToDecimal(_reg["valorCambio"]);

                // This rate is stored as nCambioBaixado. With utilcambiocomprado 0 it is the
                // payment's ncambio; with any other value it is the pax nCambioComprado.
                _nCambioBaixado = utilcambiocomprado == decimal.Zero ? _valorCambio : Convert.ToDecimal(_reg["CambioCompra"]);

                // Amounts are written through ToString with commas swapped for dots, so under a
                // comma-decimal culture 1234,56 is written as 1234.56.
                if (flComissaoDepois == 0)
                {
                    _strQueryAtualizaFornecedor = @"update vendapax set vlpagocob = " + _reg["Apagar"].ToString().Replace(",", ".") +
                        @", dtPagamento = '" + Convert.ToDateTime(_reg["dDataPagamento"]).ToString("yyyy-MM-dd") + "', nStatusFornecedor = 1, nCambioBaixado = " + Convert.ToString(_nCambioBaixado).Replace(",", ".") + " ";
                }
                else
                {
                    _strQueryAtualizaFornecedor = "update vendapax set vlpagocomissaocob = " + _reg["Apagar"].ToString().Replace(",", ".") +

                                                  ", dtPagamento = '" + Convert.ToDateTime(_reg["dDataPagamento"]).ToString("yyyy-MM-dd") + "', nStatusFornecedor = 1, nCambioBaixado = " + Convert.ToString(_nCambioBaixado).Replace(",", ".") + " ";


                }

                // DBNull.ToString() gives an empty string, so a pax row with a null or zero
                // idfatagrupada is also linked to this group; rows that already belong to a group
                // keep their value.
                if (_reg["idfatagrupada"].ToString() == "0" || string.IsNullOrEmpty(_reg["idfatagrupada"].ToString()))
                {
                    _strQueryAtualizaFornecedor = _strQueryAtualizaFornecedor +
                    string.Format(" ,idFatAgrupada={0} ", idfatagrupada);

                }

                // The conference value "0" also marks the commission as settled and links the
                // commission to this group.
                if (dsfaturaconferencia == "0")
                {
                    _strQueryAtualizaFornecedor = _strQueryAtualizaFornecedor +
                    string.Format(" ,nStatusFornecedorComissao=1,idFatAgrupadaComissao={0} ", idfatagrupada);

                }

                // Each statement ends with a semicolon, so all the pax updates can run as a single
                // batch.
                _strQueryAtualizaFornecedor = _strQueryAtualizaFornecedor + " where idvendapax  = " +
                                              _reg["idVendaPax"] + "; ";



                vsbqueryAtualizaPax.Append(_strQueryAtualizaFornecedor);

                // The default amount is the original-currency value (nvalor), which is used as is
                // when the billing currency id is 0 or 1.
                _valorOriginalPax = Convert.ToDecimal(_reg["ApagarOriginal"]);

                _valor = _valorOriginalPax;

                // For a billing currency above 1, the Apagar amount is converted with the factor's
                // operator. Example: Apagar 100, rate 5.2 and factor "*" give 520, while "/" gives
                // about 19.23. The first branch uses the payment rate when utilcambiocomprado is
                // 0; the second uses the purchase rate when it is exactly 1.
                if (Convert.ToInt32(_reg["MoedaCobranca"]) > 1 && utilcambiocomprado == decimal.Zero && _valorCambio > decimal.Zero)
                {
                    if (_reg["dsFatorConversao"].ToString() == "*")
                    {
                        _valor = Convert.ToDecimal(_reg["Apagar"]) * _valorCambio;
                    }
                    else
                    {
                        _valor = Convert.ToDecimal(_reg["Apagar"]) / _valorCambio;

                    }
                }
                else if (Convert.ToInt32(_reg["MoedaCobranca"]) > 1 && utilcambiocomprado == decimal.One && Convert.ToDecimal(_reg["CambioCompra"]) > decimal.Zero)
                {
                    if (_reg["dsFatorConversao"].ToString() == "*")
                    {
                        _valor = Convert.ToDecimal(_reg["Apagar"]) * Convert.ToDecimal(_reg["CambioCompra"]);
                    }
                    else
                    {
                        _valor = Convert.ToDecimal(_reg["Apagar"]) / Convert.ToDecimal(_reg["CambioCompra"]);

                    }

                }
                else if (Convert.ToInt32(_reg["MoedaCobranca"]) > 1)
                {
                    if (_reg["dsFatorConversao"].ToString() == "*")
                    {
                        _valor = Convert.ToDecimal(_reg["Apagar"]) * _valorCambio;
                    }
                    else if (_valorCambio != decimal.Zero)
                    {
                        _valor = Convert.ToDecimal(_reg["Apagar"]) / _valorCambio;

                    }
                }

                // ContabilizaPax_pi returns SQL text, which is buffered and run only after all
                // rows are processed. It receives the unconverted amount and the converted one,
                // the suffix, and the row's supplier account as an int, so a null idcontacontabil
                // would fail in Convert.ToInt32.
                vsbcomLancamentoscontabil.Append(_cLancamento.ContabilizaPax_pi(_cLancamento, _reg, Convert.ToDateTime(_reg["dDataPagamento"]), _valorOriginalPax, idfatagrupada, _valor, cParametroscontabeis, _cPlanoContabil, idusuarioSession, dsFaturaConferenciaQuery, 0, Convert.ToInt32(_idcontacontabil)));

            }

            if (vsbqueryAtualizaPaxCambio.Length > 0)
            {
                _cVendaPax.executaNaoQuery(vsbqueryAtualizaPaxCambio.ToString(), false);

            }

            // The vendapax updates run as one batch before the accounting batch. Each batch is
            // sent only if the loop added text to it.
            if (vsbqueryAtualizaPax.Length > 0)
            {
                _cVendaPax.executaNaoQuery(vsbqueryAtualizaPax.ToString(), false);

            }
            if (vsbquery.Length > 0)
            {
                _cVendaPax.executaNaoQuery(vsbquery.ToString(), false);
            }

            if (vsbcomLancamentoscontabil.Length > 0)
            {
                _cVendaPax.executaNaoQuery(vsbcomLancamentoscontabil.ToString(), false);
            }

            cUsuarioFenix _cUsuario = new cUsuarioFenix();

            _cUsuario.addWhere("idusuario", idusuarioSession);
            _cUsuario.Carregar();


            string _dsrazao;
            // Expects at least one pax row, because the supplier name and the account for the
            // reimbursement posting come from the first row.
            _dsrazao = _dtPax.Rows[0]["dsrazao"].ToString();
            var _iridcontacontabil = Convert.ToInt32(_dtPax.Rows[0]["idcontacontabil"].ToString());

            // The supplier name is cut to its first 60 characters, so a 75-character name keeps
            // characters 0 to 59.
            if (_dsrazao.Length > 60)
            {
                _dsrazao = _dsrazao.Substring(0, 60);
            }
            // AllClean drops the filters left from earlier loads, so the plan lookup filters only
            // by the first row's account and returns its dscodcontabil.
            _cPlanoContabil.AllClean();
            _cPlanoContabil.addWhere("idcontacontabil", _iridcontacontabil);
            _cPlanoContabil.Carregar();
            string _dscodcontabil;
            _dscodcontabil = _cPlanoContabil.getValorAsString("dscodcontabil");

            cReembolsoRec.AllClean();
            cReembolsoRec.addWhere("idfatagrupada", idfatagrupada);
            DataTable _dtreembolso = cReembolsoRec.getTodosRegistros(false);
            string _idreembolso = "";
            // Joins the reimbursement ids into a comma list such as "5,9,12". A group with no
            // reimbursements gives an empty string.
            for (int i = 0; i < _dtreembolso.Rows.Count; i++)
            {
                _idreembolso += string.IsNullOrEmpty(_idreembolso) ? _dtreembolso.Rows[i]["idreembolso"].ToString() : "," + _dtreembolso.Rows[i]["idreembolso"].ToString();

            }
            cReembolsosOutros.AllClean();
            cReembolsosOutros.addWhere("idfatagrupada", idfatagrupada);
            DataTable _dtReembolsosOutros = cReembolsosOutros.getTodosRegistros(false);

            string _idoutrosReembolso = "";
            // Builds the same kind of comma list for the group's other reimbursements, using
            // idoutrosreembolsos.
            for (int i = 0; i < _dtReembolsosOutros.Rows.Count; i++)
            {

                _idoutrosReembolso += string.IsNullOrEmpty(_idoutrosReembolso) ? _dtReembolsosOutros.Rows[i]["idoutrosreembolsos"].ToString() : "," + _dtReembolsosOutros.Rows[i]["idoutrosreembolsos"].ToString();

            }
            // Loading the accounting parameters with argument 1 fills nCliente, which is used as
            // the client account for the reimbursement entries.
            cParametroscontabeis.carregarParametros(1);

            int _nclientereembolso;
            _nclientereembolso = cParametroscontabeis.nCliente;

            // The payment date, the rate and the account passed here come from the last row of the
            // loop, while the plan code and the numeric account come from the first row. For a
            // single-payment group these are the same row.
            cReembolsoRec.contabilizacaodosReembolsos(_idreembolso, _idoutrosReembolso, _cLancamento, cReembolsoRec, _dDataPagamento, idfatagrupada.ToString(), dsFaturaConferenciaQuery, _iridcontacontabil.ToString(), _dscodcontabil, idfornecedor, idusuarioSession, _valorCambio.ToString(), 0, idfatura.ToString(), _idcontacontabil, false, _nclientereembolso);

        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside an N'...' literal, for example
        /// O'Brien becomes O''Brien. Null stays null, and concatenation then writes nothing between
        /// the quotes.
        /// </summary>
        private static string sqlTexto(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        /// <summary>
        /// Turns the text "null", in any case and with surrounding spaces, into SQL NULL. Anything
        /// else must be a plain invariant-culture decimal, such as " -12.5 ", which gives -12.5.
        /// Thousands separators, exponents or a null input make decimal.Parse throw, so no text
        /// goes into the SQL unparsed.
        /// </summary>
        private static string sqlNumero(string valor)
        {
            if (valor != null && valor.Trim().Equals("null", StringComparison.OrdinalIgnoreCase))
            {
                return "NULL";
            }
            return decimal.Parse(valor, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Normalizes a comma-separated id list. Entries are trimmed and empty ones dropped, so
        /// "12, 7,,-3" gives "12,7,-3". Each entry must parse as a signed long, otherwise a
        /// FormatException or OverflowException is thrown. An empty input gives an empty string.
        /// </summary>
        private static string sqlListaInteiros(string valores)
        {
            if (valores == null)
            {
                throw new ArgumentNullException("valores");
            }
            return string.Join(",", valores.Split(',')
                .Select(v => v.Trim())
                .Where(v => v.Length > 0)
                .Select(v => long.Parse(v, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Runs SP_BALANCETE_MESMES_PIVOT for an account range and a period, with pacote, qualData
        /// and rateio passed as numbers or NULL. Package breaks, accumulation and currency are
        /// fixed at 0. Text arguments are quoted as N'' literals.
        /// </summary>
        public List<Dictionary<string, object>> treeView_MesMes(string pivot, string contaI, string contaF, string perInicial, string perFinal, string idUnidade, string qualData, string rateio , string pacote )
        {
            pacote = sqlNumero(pacote);
            qualData = sqlNumero(qualData);
            rateio = sqlNumero(rateio);

            string vSql = @"
                
 
 EXEC	[dbo].[SP_BALANCETE_MESMES_PIVOT]
         @CONTAI = N'" + sqlTexto(contaI) + @"',
         @CONTAF = N'" + sqlTexto(contaF) + @"',
         @DATAI = N'" + sqlTexto(perInicial) + @"',
         @DATAF = N'" + sqlTexto(perFinal) + @"',
         @idempresa = N'" + sqlTexto(idUnidade) + @"',
         @PACOTE = " + pacote + @",
         @QUALDATA = " + qualData + @",
         @COMQUEBRAPACOTE = 0,
         @ACUMULADO = 0,
         @IDMOEDA = 0,
         @RATEIO = " + rateio + @",
         @PIVOT = N'" + sqlTexto(pivot) + @"'

            ";


            // The result is one dictionary per row, keyed by whatever columns the procedure
            // returns, so the pivot columns can differ from call to call.
            return executaQuerySqlListDynamic(vSql, true, false);
        }

        /// <summary>
        /// Runs SP_BALANCETE_N for an account range and a period. Here COMQUEBRAPACOTE is fixed at
        /// 1 and DSEMPRESA is empty. Only pacote and qualData go through numeric parsing.
        /// </summary>
        public List<Dictionary<string, object>> treeView_Geral(string contaI, string contaF, string perInicial, string perFinal, string idUnidade, string qualData, string rateio,  string pacote)
        {
            pacote = sqlNumero(pacote);
            qualData = sqlNumero(qualData);

            string vSql = @"

             EXEC	[dbo].[SP_BALANCETE_N]
		            @CONTAI = N'" + sqlTexto(contaI) + @"',
                     @CONTAF = N'" + sqlTexto(contaF) + @"',
                     @DATAI = N'" + sqlTexto(perInicial) + @"',
                     @DATAF = N'" + sqlTexto(perFinal) + @"',
                     @idempresa = N'" + sqlTexto(idUnidade) + @"',
		              @PACOTE = " + pacote + @",
                     @QUALDATA = " + qualData + @",
		            @COMQUEBRAPACOTE = 1,
		            @ACUMULADO = 0,
		            @IDMOEDA = 0,
		            @DSEMPRESA = N''
                   ";



            return executaQuerySqlListDynamic(vSql, true, false);
        }
        /// <summary>
        /// Runs SP_DR_MESMES_PIVOT with the same arguments as the month-by-month balancete, plus a
        /// TIPO text argument passed as N''.
        /// </summary>
        public List<Dictionary<string, object>> treeView_DR_MesMes(string pivot, string contaI, string contaF, string perInicial, string perFinal, string idUnidade, string qualData, string rateio, string pacote, string tipo)
        {
            pacote = sqlNumero(pacote);
            qualData = sqlNumero(qualData);
            rateio = sqlNumero(rateio);

            string vSql = @"               
 
                 EXEC	[dbo].[SP_DR_MESMES_PIVOT]
                         @CONTAI = N'" + sqlTexto(contaI) + @"',
                         @CONTAF = N'" + sqlTexto(contaF) + @"',
                         @DATAI = N'" + sqlTexto(perInicial) + @"',
                         @DATAF = N'" + sqlTexto(perFinal) + @"',
                         @idempresa = N'" + sqlTexto(idUnidade) + @"',
                         @PACOTE = " + pacote + @",
                         @QUALDATA = " + qualData + @",
                         @COMQUEBRAPACOTE = 0,
                         @ACUMULADO = 0,
                         @IDMOEDA = 0,
                         @RATEIO = " + rateio + @",
                         @TIPO = N'" + sqlTexto(tipo) + @"',
                         @PIVOT = N'" + sqlTexto(pivot) + @"'

            ";


            return executaQuerySqlListDynamic(vSql, true, false);
        }

        /// <summary>
        /// Rebuilds a set of titles' rateio entries in three steps: copy the current lancamentos to
        /// lancamentos_logRateio, delete the regenerable rows, insert fresh ones. The copy must run
        /// first so the deleted rows are preserved. All three SQL texts are built before any runs,
        /// so a malformed id list throws before anything is changed.
        /// </summary>
        public void CorrecaoLancamentosRateioContas(cLancamentos lancamento, string idtitulos, int idusuario)
        {
            StringBuilder vsbqueryLancamentos = insertLancamentosLogRateio(idtitulos);
            StringBuilder vsbqueryLancamentosExclusao = excluirLancamentosLogRateio(idtitulos);
            StringBuilder vsbqueryLancamentosRecriacao = refazerLancamentosLogRateio(idtitulos,idusuario);

            if (vsbqueryLancamentos.Length > 0)
            {
                lancamento.executaQuerySql(vsbqueryLancamentos.ToString(), false);
            }
            if (vsbqueryLancamentosExclusao.Length > 0)
            {
                lancamento.executaQuerySql(vsbqueryLancamentosExclusao.ToString(), false);
            }
            if (vsbqueryLancamentosRecriacao.Length > 0)
            {
                lancamento.executaQuerySql(vsbqueryLancamentosRecriacao.ToString(), false);
            }

        }

        /// <summary>
        /// Deletes the titles' lancamentos that have no sale, have no auxiliary counterpart (0 or
        /// null), and are not posted to their payment's own account (pagamentos.nconta). Rows
        /// posted to that account are kept.
        /// </summary>
        public StringBuilder excluirLancamentosLogRateio(string idtitulos)
        {
            idtitulos = sqlListaInteiros(idtitulos);
            string queryLanc = "";
            var vsbLancamentos = new StringBuilder();

            queryLanc = @" delete from lancamentos 
                              where idvenda is null 
                              and idreduzido not in(select nconta from pagamentos where idpagamento=lancamentos.idpagamento) 
                              and (idreduzidocpartidaauxiliar = 0 or idreduzidocpartidaauxiliar is null)
                              and idtitulo in (" + idtitulos + "); ";
            vsbLancamentos.Append(queryLanc);

            return vsbLancamentos;

        }
        /// <summary>
        /// Copies every lancamentos row of the listed titles, whatever its kind, into
        /// lancamentos_logRateio with the same column values, including the original idlancamento.
        /// </summary>
        public StringBuilder insertLancamentosLogRateio(string idtitulos) {
            idtitulos = sqlListaInteiros(idtitulos);
            string queryLanc = "";
            var vsbLancamentos = new StringBuilder();

            queryLanc = @"insert into lancamentos_logRateio (idlancamento,idpagamento,idconta,idtitulo,nrparcela,
                                    idvenda,idunidade,idempresa,dtmovimento,dtcompetencia,dscomplemento,vlvalor,
                                    vloutrosrateios,
                                    dsoperacao,	idcontacontabil,idreduzido,	idexterno,	dssistemagerou,
                                    idmoeda,	flrateio,	idreduzidocpartida,	idusuario,	dtinclusao,idreduzidocpartidaAuxiliar)
                                  select idlancamento,idpagamento,idconta,idtitulo,nrparcela,
                                    idvenda,idunidade,idempresa,dtmovimento,dtcompetencia,dscomplemento,vlvalor,
                                    vloutrosrateios,dsoperacao,	idcontacontabil,idreduzido,	idexterno,	dssistemagerou,
                                    idmoeda,	flrateio,	idreduzidocpartida,	idusuario,	dtinclusao, idreduzidocpartidaAuxiliar
                                    from lancamentos where idtitulo in(" + idtitulos + ")";
            vsbLancamentos.Append(queryLanc);

            return vsbLancamentos;

        }
        /// <summary>
        /// Builds three INSERT...SELECT statements that regenerate a title's entries from its
        /// payments and its RateiosContas shares. The first two form a pair of opposite entries per
        /// apportioned share, and the third posts the full payment amount. INSERT...SELECT maps
        /// columns by position, so the dsomplemento alias has no effect, but the select order must
        /// match the column list.
        /// </summary>
        public StringBuilder refazerLancamentosLogRateio(string idtitulos,int idusuario)
        {
            idtitulos = sqlListaInteiros(idtitulos);
            var vsbLancamentos = new StringBuilder();

            // dtinclusao holds only today's date, with no time part.
            string _dtInclusao = DateTime.Now.ToString("yyyy-MM-dd");

            string querylancamentoscontasrateadasdespesa = "";
            string querylancamentoscontasrateadaspessoa = "";
            string querylancamentoscontasplanocontabiltotalbaixa = "";

            // Expense side: one row per share per payment, worth nvalormo times the share
            // percentage over 100, so 1000 at 25% gives 250. It is credited when tpconta is 1 and
            // debited otherwise, posted to idcontrapartida, and described with the title number,
            // installment and the first part of the person's name.
            querylancamentoscontasrateadasdespesa = string.Format(@"insert into lancamentos (idpagamento,idconta,idtitulo,nrparcela,
                                idvenda,idunidade,idempresa,dtmovimento,dtcompetencia,dscomplemento,vlvalor,
                                vloutrosrateios,
                                dsoperacao,	idcontacontabil,idreduzido,	idexterno,	dssistemagerou,
                                idmoeda,	flrateio,	idreduzidocpartida,	idusuario,	dtinclusao, idfatagrupada)
                                 -- contas na despesa
                                select 
                                pg.idpagamento, pg.idconta, ct.idtitulo,ct.idparcela,ct.idvenda,
                                rat.idunidade, rat.idunidade, pg.ddata,pg.ddata,
                                dsomplemento =  
                                'TITULO Nº ' + cast(ct.idtitulo as varchar(10))+ '.' + cast(ct.idparcela as varchar(10)) + ' ' + substring(pe.dsrazao, 0, 50),
                                vlvalor=(pg.nvalormo * rat.vlPercentual / 100),
                                vloutrosrateios = 0,
                                case when ct.tpconta = 1 then 'C' else 'D' end as dsoperacao,
                                contabil.dscodcontabil,
                                ct.idcontrapartida,
                                0 as idexterno,
                                'S' as dssistemagerou,
                                ct.idmoeda as idmoeda,
                                1 flrateio,
                                ct.idpartida as idreduzidocpartida,
                                {0} idusuario,
                                dtinclusao='{1}',
                                pg.idfatagrupada                                
                                from RateiosContas rat
                                join contas ct on ct.idconta = rat.idconta
                                join pagamentos pg on pg.idconta = rat.idconta
                                join contascontabeis contabil on contabil.idcontacontabil = ct.idcontrapartida
                                join pessoas pe on pe.idpessoa = ct.idcreddev
                                where ct.idtitulo in ({2})", idusuario, _dtInclusao, idtitulos);
            vsbLancamentos.Append(querylancamentoscontasrateadasdespesa);

            // Person side of the same share, with the same value but the opposite operation (D
            // when tpconta is 1). It is posted to idpartida, with the person as idexterno and the
            // expense account name in the description.
            querylancamentoscontasrateadaspessoa = string.Format(@"insert into lancamentos (idpagamento,idconta,idtitulo,nrparcela,
                                idvenda,idunidade,idempresa,dtmovimento,dtcompetencia,dscomplemento,vlvalor,
                                vloutrosrateios,
                                dsoperacao,	idcontacontabil,idreduzido,	idexterno,	dssistemagerou,
                                idmoeda,	flrateio,	idreduzidocpartida,	idusuario,	dtinclusao, idfatagrupada)
                                 -- contas na pessoa
                                select pg.idpagamento, pg.idconta, ct.idtitulo,ct.idparcela,ct.idvenda,
                                rat.idunidade, rat.idunidade, pg.ddata,pg.ddata,
                                dsomplemento =  
                                'TITULO Nº ' + cast(ct.idtitulo as varchar(10))+ '.' + cast(ct.idparcela as varchar(10)) + ' ' + substring(despesa.nmcontacontabil, 0, 50),
                                vlvalor=(pg.nvalormo * rat.vlPercentual / 100),
                                vloutrosrateios = 0,
                                case when ct.tpconta = 1 then 'D' else 'C' end as dsoperacao,
                                contabil.dscodcontabil,
                                ct.idpartida,
                                ct.idcreddev as idexterno,
                                'S' as dssistemagerou,
                                ct.idmoeda as idmoeda,
                                1 flrateio,
                                ct.idcontrapartida as idreduzidocpartida,
                                {0} idusuario,
                                dtinclusao='{1}'  ,
                                pg.idfatagrupada
                                from RateiosContas rat
                                join contas ct on ct.idconta = rat.idconta
                                join pagamentos pg on pg.idconta = rat.idconta
                                join contascontabeis contabil on contabil.idcontacontabil = ct.idpartida
                                join contascontabeis despesa on despesa.idcontacontabil = ct.idcontrapartida
                                join pessoas pe on pe.idpessoa = ct.idcreddev
                                where ct.idtitulo in ({2})", idusuario, _dtInclusao, idtitulos);
            vsbLancamentos.Append(querylancamentoscontasrateadaspessoa);

            // One unapportioned row per payment for the full nvalor, with flrateio 0. It uses the
            // title's own unit instead of the share's unit and takes the payment's nconta as
            // counterpart. Its operation matches the expense side (C when tpconta is 1).
            querylancamentoscontasplanocontabiltotalbaixa = string.Format(@"insert into lancamentos (idpagamento,idconta,idtitulo,nrparcela,
                                idvenda,idunidade,idempresa,dtmovimento,dtcompetencia,dscomplemento,vlvalor,
                                vloutrosrateios,
                                dsoperacao,	idcontacontabil,idreduzido,	idexterno,	dssistemagerou,
                                idmoeda,	flrateio,	idreduzidocpartida,	idusuario,	dtinclusao, idfatagrupada)
                                -- contas na pessoa total do baixa
                                 select 
                                pg.idpagamento, pg.idconta, ct.idtitulo,ct.idparcela,ct.idvenda,
                                ct.idunidade, ct.idunidade, pg.ddata,pg.ddata,
                                dsomplemento =  
                                'TITULO Nº ' + cast(ct.idtitulo as varchar(10))+ '.' + cast(ct.idparcela as varchar(10)) + ' ' + substring(despesa.nmcontacontabil, 0, 50),
                                vlvalor=pg.nvalor,
                                vloutrosrateios = 0,
                                case when ct.tpconta = 1 then 'C' else 'D' end as dsoperacao,
                                contabil.dscodcontabil,
                                ct.idpartida,
                                ct.idcreddev as idexterno,
                                'S' as dssistemagerou,
                                ct.idmoeda as idmoeda,
                                0 flrateio,
                                pg.nconta as idcontrapartida,
                                {0} idusuario,
                                dtinclusao='{1}'  ,
                                pg.idfatagrupada
                                from contas ct
                                join pagamentos pg on pg.idconta = ct.idconta
                                join contascontabeis contabil on contabil.idcontacontabil = ct.idpartida
                                join contascontabeis despesa on despesa.idcontacontabil = ct.idcontrapartida
                                join pessoas pe on pe.idpessoa = ct.idcreddev
                                where ct.idtitulo in ({2})", idusuario, _dtInclusao, idtitulos);
            vsbLancamentos.Append(querylancamentoscontasplanocontabiltotalbaixa);

            // The three inserts are appended with no separator; the caller sends them as a single
            // command text.
            return vsbLancamentos;


        }
    }
}
