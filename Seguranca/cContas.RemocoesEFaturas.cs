/*
 * Creates and removes the accounts-payable and receivable rows (contas) tied to a sale, and runs
 * the reports and invoice stampings built on them. gerarContasComissaoEmissor walks the sale's
 * item rows, deletes each item's unpaid commission account, and inserts a fresh one in the local
 * currency with the next free installment number. It uses the remove helpers below and, for
 * reimbursements, gerarLancamentosReembolso. The remove methods delete only rows that have no
 * payment in Pagamentos, or in lancamentos for the entry deletes. Most other methods build SQL
 * text with string.Format, double every single quote in text arguments, and pass it to
 * executaNaoQuery or executaQuerySql. The invoice methods set or clear nrfatura on contas and
 * related sale and card rows.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Seguranca
{
    public partial class cContas : cGeradorSql
    {
        #region CONTAS COMISSÃO
        /// <summary>
        /// Returns the installment number to use after the last one inserted. Each item row that
        /// still has no payment in the chosen category gets its unpaid accounts and reimbursement
        /// entries deleted, then a new one inserted when its value is not zero. Because free
        /// numbers are probed per insert, the returned value can be higher than nrParcela plus the
        /// count of inserts. If no account is inserted, nrParcela comes back unchanged.
        /// </summary>
        public int gerarContasComissaoEmissor(cVendasEmissivo venda, int nrParcela, DataTable listaItens, int idUsuarioSession, int idseqitens, string dsTipoOperacao, bool desaprovarReemReceptivo = false, int idReembolsoReceptivo = 0) // Realiza o lançamento das contas comissão
        {
            int intIdSeqItens = 0;
            int intIdItem = 0;
            decimal decValorPago = 0;
            string strPessoa = "";
            decimal decValor = 0;
            decimal decMnyValor = 0;
            decimal decMnyValorGeraConta = 0;

            // Every helper is built with this instance's trasacao. objContas accumulates the
            // fields of one insert. objContasDataVencimento only probes which installment numbers
            // are taken.
            cContas objContas = new cContas(trasacao);
            cTipoCategoria objTipoCategoria = new cTipoCategoria(trasacao);
            cContas objContasDataVencimento = new cContas(trasacao);
            cPessoas ObjPessoa = new cPessoas(trasacao);
            cUsuario objUsuario = new cUsuario(trasacao);

            //Buscando o nome do passageiro da venda
            cPaxReceptivo Pax = new cPaxReceptivo(trasacao);
            // Only the principal passenger (flprincipal = SIM) is loaded; that name is written to
            // dsobservacao of every account created below.
            Pax.addWhere("idvenda", venda.idVenda);
            Pax.addWhere("flprincipal", "SIM");
            Pax.CarregarObj();
            string nmpax = Pax.nmPax;

            // strPessoa, decValor and decMnyValor are declared outside the loop and reassigned per
            // row by the operation branch that matches dsTipoOperacao.
            foreach (DataRow item in listaItens.Rows) // Laço para gerar as contas comissão de cada item venda
            {
                string categoria = "";
                // The operation chooses the dsoperacao category and which person and commission
                // columns of the row are read, e.g. EMISSOR reads IDEMISSORITEM and
                // NCOMISSAOEMISSOR and writes FATPAGAREMISSOR.
                if (dsTipoOperacao == "PROMOTOR")
                {
                    categoria = "FATPAGARPROMOTOR";
                    strPessoa = item["IDPROMOTORITEM"].ToString(); // Código da pessoa
                    decValor = Convert.ToDecimal(item["NCOMISSAOPROMOTOR"]); // Valor em Real (NATURAL) da comissão a ser gerada
                    decMnyValor = Convert.ToDecimal(item["NCOMISSAOPROMOTORMO"]); // Valor em Dólar (MONEY OTHER) da comissão a ser gerada
                }
                if (dsTipoOperacao == "EMISSOR")
                {
                    categoria = "FATPAGAREMISSOR";
                    strPessoa = item["IDEMISSORITEM"].ToString(); // Código da pessoa
                    decValor = Convert.ToDecimal(item["NCOMISSAOEMISSOR"]); // Valor em Real (NATURAL) da comissão a ser gerada
                    decMnyValor = Convert.ToDecimal(item["NCOMISSAOEMISSORMO"]); // Valor em Dólar (MONEY OTHER) da comissão a ser gerada
                }
                if (dsTipoOperacao == "COMERCIAL")
                {
                    categoria = "FATPAGARCOMERCIAL";
                    strPessoa = item["IDCOMERCIALITEM"].ToString(); // Código da pessoa
                    decValor = Convert.ToDecimal(item["NCOMISSAOCOMERCIAL"]); // Valor em Real (NATURAL) da comissão a ser gerada
                    decMnyValor = Convert.ToDecimal(item["NCOMISSAOCOMERCIALMO"]); // Valor em Dólar (MONEY OTHER) da comissão a ser gerada
                }

                // Direct unboxing casts require these columns to hold Int32 values; another
                // numeric type throws InvalidCastException.
                intIdSeqItens = (int)item["IDSEQITENS"]; // Código de sequência do item
                intIdItem = (int)item["IDITEM"]; // Código do item

                // Any payment already recorded for this sale, item and category makes the whole
                // row be skipped, so its existing accounts and entries stay untouched.
                decValorPago = GetPagamentoPessoaReembolso(venda.idVenda, intIdSeqItens, categoria); // Valor que já foi pago
                if (decValorPago == 0)
                {
                    // The commission columns hold a per-unit value; for example 15.00 per unit
                    // with NQUANTIDADE 3 gives an account of 45.00.
                    decValor = decValor * Convert.ToDecimal(item["NQUANTIDADE"]);
                    decMnyValorGeraConta = decMnyValor * Convert.ToDecimal(item["NQUANTIDADE"]);

                    // Deleting before inserting makes a rerun replace the unpaid account instead
                    // of duplicating it. This runs even when the new value is zero, so a zero
                    // commission leaves no unpaid account for the item.
                    removeContasComissaoPessoaReembolso(venda.idVenda, intIdSeqItens, categoria);
                    if (idReembolsoReceptivo > 0 )
                    {
                        // Entries of this reimbursement and category are cleared so
                        // gerarLancamentosReembolso below can recreate them without duplicates.
                        removeLanctosContasComissaoPessoaReembolso(venda.idVenda, idReembolsoReceptivo, categoria);
                    }

                    if (!(decValor == 0))
                    {
                        objContas.addCampo("idtitulo", venda.idVenda, true);
                        objContas.addCampo("idvenda", venda.idVenda, true);
                        objContas.addCampo("idseqitens", intIdSeqItens, true);
                        objContas.addCampo("dsnfautorizacao", venda.nNotaFiscal, true);
                        objContas.addCampo("idmoeda", 1, true); //sempre gerar o valor em real pois a NFD usa a conta para verificar se entrou no emissivo
                        objContas.addCampo("vlfaturamo", decValor, true); //sempre gerar o valor em real pois a NFD usa a conta para verificar se entrou no emissivo
                        objContas.addCampo("vltitulomo", decValor, true);
                        objContas.addCampo("vlfatura", decValor, true);
                        objContas.addCampo("vltitulo", decValor, true);
                        objContas.addCampo("dsobservacao", nmpax, true);
                        objContas.addCampo("idbanco", venda.idbanco, true);
                        objContas.addCampo("idunidade", item["IDUNIDADE"], true);
                        objContas.addCampo("idempresa", item["IDUNIDADE"], true);
                        objContas.addCampo("idcreddev", strPessoa, true);
                        objContas.addCampo("idservico", item["IDSERVICO"], true);
                        objContas.addCampo("dsnfautorizacao", item["dslocalizadorhotel"], true);

                        // ObjPessoa is reused for every row, so its filters are cleared before
                        // loading the row's person.
                        ObjPessoa.AllClean();
                        ObjPessoa.addWhere("idpessoa", strPessoa);
                        ObjPessoa.Carregar();
                        // idCategoria can list several categories joined by '-'. For example
                        // "CLI-USUVE" contains the token USUVE and selects USUVE; any value
                        // without that exact token keeps USUVI.
                        string SiglaCategoria = "USUVI";
                        var CategoriasPessoa = ObjPessoa.getValorAsString("idCategoria").Split('-');
                        foreach (string Cat in CategoriasPessoa)
                        {
                            if (Cat == "USUVE")
                                SiglaCategoria = "USUVE";
                        }

                        string strDataVenc = "";
                        // USUVE uses the presentation date and USUVI the reservation date, each
                        // only when that column is not empty. In every other case, including USUVE
                        // with an empty DATAAPRESENTACAO, the sale's emission date is used. The
                        // chosen date is both emission and due date and is passed on to the
                        // reimbursement entries.
                        if (string.IsNullOrEmpty(item["DATAAPRESENTACAO"].ToString()) == false && SiglaCategoria == "USUVE")
                        {
                            strDataVenc = Convert.ToDateTime(item["DATAAPRESENTACAO"]).ToString("yyyy-MM-dd");
                            objContas.addCampo("dtemissao", Convert.ToDateTime(item["DATAAPRESENTACAO"]).ToString("yyyy-MM-dd"), true);
                            objContas.addCampo("dtvencimento", Convert.ToDateTime(item["DATAAPRESENTACAO"]).ToString("yyyy-MM-dd"), true);
                        }
                        else if (string.IsNullOrEmpty(item["DDATARESERVA"].ToString()) == false && SiglaCategoria == "USUVI")
                        {
                            strDataVenc = Convert.ToDateTime(item["DDATARESERVA"]).ToString("yyyy-MM-dd");
                            objContas.addCampo("dtemissao", Convert.ToDateTime(item["DDATARESERVA"]).ToString("yyyy-MM-dd"), true);
                            objContas.addCampo("dtvencimento", Convert.ToDateTime(item["DDATARESERVA"]).ToString("yyyy-MM-dd"), true);
                        }
                        else
                        {
                            strDataVenc = Convert.ToDateTime(venda.dDataEmissao).ToString("yyyy-MM-dd");
                            objContas.addCampo("dtemissao", venda.dDataEmissao, true);
                            objContas.addCampo("dtvencimento", venda.dDataEmissao, true);
                        }

                        objContas.addCampo("naberfech", 0, true);
                        objContas.addCampo("dsoperacao", categoria, true);
                        // tpconta is 2 for ordinary commissions and when a reimbursement is being
                        // disapproved, and 1 only for an approved reimbursement
                        // (idReembolsoReceptivo > 0 with the flag false).
                        if(desaprovarReemReceptivo || idReembolsoReceptivo == 0)
                        {
                            objContas.addCampo("tpconta", 2, true);
                        }
                        else
                        {
                            objContas.addCampo("tpconta", 1, true);
                        }

                        // The category row found by sigla supplies the accounting account
                        // (idPartida), the category id and the title type of the new account.
                        objTipoCategoria.AllClean();
                        objTipoCategoria.addWhere("siglatpcategoria", SiglaCategoria, "like", "AND", "", "");
                        objTipoCategoria.Carregar();
                        // A missing category aborts the whole call with an exception. Accounts
                        // already inserted for earlier rows were written through the same
                        // trasacao.
                        if (!objTipoCategoria.temregistro)
                        {
                            throw new Exception("Não foi possível encontrar a conta contabil para a categoria " + SiglaCategoria);
                        }

                        objContas.addCampo("idPartida", objTipoCategoria.getValor("idcontacontabil"), true);
                        objContas.addCampo("idcentrocusto", venda.idCentroCusto, true);
                        objContas.addCampo("idcategoria", objTipoCategoria.getValorAsInt("idtpcategoria"), true);
                        objContas.addCampo("idtptitulo", objTipoCategoria.getValor("idtipotitulo"), true);

                        // Verificar se já não existe um título com a parcela que se deseja gerar
                        objContasDataVencimento.addWhere("idtitulo", venda.idVenda);
                        objContasDataVencimento.addWhere("nrparcelas", nrParcela);
                        objContasDataVencimento.Carregar();
                        while (objContasDataVencimento.temregistro)
                        {
                            objContasDataVencimento.WhereClean();
                            objContasDataVencimento.addWhere("idtitulo", venda.idVenda);
                            objContasDataVencimento.addWhere("nrparcelas", ++nrParcela);
                            objContasDataVencimento.Carregar();
                        }

                        // The same number goes into idparcela and nrparcelas, which is the column
                        // the probe above searches.
                        objContas.addCampo("idparcela", nrParcela, true);
                        objContas.addCampo("nrparcelas", nrParcela, true);
                        objContas.Insert(idUsuarioSession);
                        // Moves past the number just used so the next row's probe starts after it.
                        nrParcela++;

                        if(idReembolsoReceptivo > 0)
                        {
                            // objContas.chave is read after Insert, so the entries are tied to the
                            // account just created. Unlike the account, they receive decValor
                            // together with the person's category sigla.
                            gerarLancamentosReembolso(trasacao, venda.idVenda, intIdItem, objContas.chave, idUsuarioSession,venda.idEmpresa, strDataVenc, true, categoria, idReembolsoReceptivo, decValor, strPessoa, venda.idEmpresa.ToString(), SiglaCategoria);
                        }
                        
                        // Clearing all three helpers keeps one row's fields and filters out of the
                        // next row's insert and probe.
                        objContas.AllClean();
                        objTipoCategoria.AllClean();
                        objContasDataVencimento.AllClean();

                    }
                    
                }
            }

            return nrParcela;
        }
        /// <summary>
        /// Deletes the unpaid accounts with idcategoria 11 of one sale item; an account counts as
        /// paid as soon as any Pagamentos row references it.
        /// </summary>
        public void removeContasComissaoPromotor(int idVenda, int idseqitens, int idPromotor)
        {
            string Sql = "DELETE FROM contas\r\nWHERE   idcategoria = 11 and  (idvenda = {0}) and(idseqitens = {1})  AND (NOT EXISTS\r\n\t\t\t\t\t\t\t (SELECT        idconta\r\n\t\t\t\t\t\t\t   FROM            Pagamentos AS p\r\n\t\t\t\t\t\t\t   WHERE        (idconta = contas.idconta)))";
            Sql = string.Format(Sql, idVenda, idseqitens);
            executaNaoQuery(Sql);
        }
        /// <summary>
        /// Same unpaid-only rule for the item's FATPAGARITEM accounts.
        /// </summary>
        public void removeContasItensReceptivoFornecedor(int idVenda, int idseqitens)
        {
            string Sql = @"DELETE FROM contas
                              WHERE  
                              dsoperacao = 'FATPAGARITEM'  and
                             (idvenda = {0}) and(idseqitens = {1})  AND (NOT EXISTS
							 (SELECT        idconta   FROM            Pagamentos AS p   WHERE        (idconta = contas.idconta)))";
            Sql = string.Format(Sql, idVenda, idseqitens);
            executaNaoQuery(Sql);
        }

        /// <summary>
        /// Same unpaid-only rule, fixed to the FATPAGAREMISSOR category.
        /// </summary>
        public void removeContasComissaoEmissor(int idVenda, int idseqitens)
        {
            string Sql = string.Format(@"
                    DELETE FROM contas
                    WHERE   
                            dsoperacao = 'FATPAGAREMISSOR' and
                            idvenda     = {0}     and
                            idseqitens  = {1}  AND 
                            NOT EXISTS  (SELECT idconta
							             FROM   Pagamentos AS p	 WHERE  idconta = contas.idconta)", idVenda, idseqitens);
            executaNaoQuery(Sql);
        }
        /// <summary>
        /// Category-parametrised form of the removes above, called by gerarContasComissaoEmissor
        /// with FATPAGARPROMOTOR, FATPAGAREMISSOR or FATPAGARCOMERCIAL. The operation text has its
        /// quotes doubled so it stays one SQL literal.
        /// </summary>
        public void removeContasComissaoPessoaReembolso(int idVenda, int idseqitens, string dsTipoOperacao)
        {
            string Sql = string.Format(@"
                    DELETE FROM contas
                    WHERE   
                            dsoperacao = '{0}' and
                            idvenda     = {1}     and
                            idseqitens  = {2}  AND 
                            NOT EXISTS  (SELECT idconta
							             FROM   Pagamentos AS p	 WHERE  idconta = contas.idconta)", (dsTipoOperacao ?? "").Replace("'", "''"), idVenda, idseqitens);

            executaNaoQuery(Sql);
        }
        /// <summary>
        /// Removes the entries (lancamentos) of one sale, reimbursement and category. Unlike the
        /// contas deletes, it does not check Pagamentos.
        /// </summary>
        public void removeLanctosContasComissaoPessoaReembolso(int idVenda, int idReembolsoPago, string dsTipoOperacao)
        {
            string Sql = string.Format(@"
                    DELETE FROM lancamentos
                    WHERE   
                            dsoperacaocontas = '{0}' and
                            idvenda     = {1}     and                          
                            idreembolsopago  = {2} ", (dsTipoOperacao ?? "").Replace("'", "''"), idVenda, idReembolsoPago);
            executaNaoQuery(Sql);
        }
        /// <summary>
        /// Same as above but keyed by item; idItem is compared as a quoted text value.
        /// </summary>
        public void removeLanctosContasItemReembolso(int idVenda, string idItem, string dsTipoOperacao)
        {
            string Sql = string.Format(@"
                    DELETE FROM lancamentos
                    WHERE   
                            dsoperacaocontas = '{0}' 
                            and idvenda     = {1}                                 
                            and idItem  = '{2}' ", (dsTipoOperacao ?? "").Replace("'", "''"), idVenda, (idItem ?? "").Replace("'", "''"));
            executaNaoQuery(Sql);
        }
        /// <summary>
        /// Deletes the unpaid RECEBEREXTRA receivables of one sale item.
        /// </summary>
        public void removeContasVendedorExtra(int idVenda, int idseqitens)
        {
            string Sql = string.Format(@"
                    DELETE FROM contas
                    WHERE  
                            dsoperacao = 'RECEBEREXTRA' and
                            idvenda     = {0}     and
                            idseqitens  = {1}  and
                            NOT EXISTS  (SELECT idconta
							             FROM   Pagamentos AS p
							             WHERE  idconta = contas.idconta)", idVenda, idseqitens);

            executaNaoQuery(Sql);
        }
        /// <summary>
        /// Deletes the unpaid RECEBERFATURADO receivables of one sale item.
        /// </summary>
        public void removeContasItensFaturado(int idVenda, int idseqitens)
        {
            string Sql = string.Format(@"
                    DELETE FROM contas
                    WHERE  
                            dsoperacao = 'RECEBERFATURADO' and
                            idvenda     = {0}     and
                            idseqitens  = {1}  and
                            NOT EXISTS  (SELECT idconta
							             FROM   Pagamentos AS p
							             WHERE  idconta = contas.idconta)", idVenda, idseqitens);

            executaNaoQuery(Sql);
        }
        /// <summary>
        /// Tax payables are matched by creditor nForIRRF, item and operation. SUM over no payment
        /// rows yields NULL, so only accounts without payments, or whose payments all have NULL
        /// nvalor, are deleted. idSeqItens is formatted as-is, so a null becomes an empty spot in
        /// the SQL.
        /// </summary>
        public void removeContasPagamentoImposto(int idVenda, int nForIRRF, object idSeqItens, string dsOperacao)
        {
            string Sql = @"DELETE FROM contas
WHERE        (idvenda = {0}) AND (idcreddev = {1}) AND
							 ((SELECT        SUM(nvalor) AS Expr1
								 FROM            Pagamentos AS p
								 WHERE        (idconta = contas.idconta)) IS NULL) AND 
										contas.idseqitens = {2} 
                                        AND dsoperacao = '{3}'";
            Sql = string.Format(Sql, idVenda, nForIRRF, idSeqItens, (dsOperacao ?? "").Replace("'", "''"));
            executaNaoQuery(Sql);
        }
        #endregion
        /// <summary>
        /// An account counts as a prepayment when it has idcategoria 5 with idtptitulo 7, or when
        /// dsoperacao is PREPAGAMENTO. Only unpaid ones of the given item are deleted.
        /// </summary>
        public void removeContasPrePagamento(int idVenda, int idSeqItens)
        {
            string Sql = @"
DELETE FROM contas
WHERE (NOT EXISTS (SELECT idconta FROM Pagamentos AS p WHERE (idconta = contas.idconta)))
AND ((idcategoria = 5 AND idtptitulo = 7) OR (contas.dsoperacao = 'PREPAGAMENTO'))
AND (contas.idvenda = {0})
AND (contas.idseqitens = {1})";
            Sql = string.Format(Sql, idVenda, idSeqItens);
            executaNaoQuery(Sql);
        }
        /// <summary>
        /// With idSeqItens of zero or less, every unpaid idtptitulo 3 account of the sale for the
        /// bonus supplier is deleted. A positive value limits the delete to that item's
        /// FATPAGARBONUS accounts.
        /// </summary>
        public void removeContasBonus(int idVenda, int idSeqItens)
        {
            string Sql = @"DELETE FROM contas WHERE (idtptitulo = 3) and (idvenda = {0}) ";

            if (idSeqItens > 0)
            {
                Sql += " and (idseqitens = {1} and dsoperacao = 'FATPAGARBONUS') ";
            }

            // The creditor must equal nForBonus of the accounting parameters for the sale's
            // company. If no parameter row matches, the comparison is with NULL and nothing is
            // deleted.
            Sql += @" AND--filtra a venda
	((SELECT SUM(nvalor) FROM --filtra que não tem pagamento para essas contas
		Pagamentos AS p
		WHERE
			(idconta = contas.idconta)) IS NULL) AND
	(idcreddev = (SELECT pc.nForBonus --filtra as contas do fornecedor da venda
					FROM VendaMes AS vm INNER JOIN
						parametroscontabeis AS pc ON vm.idEmpresa = pc.IdUnidade
					WHERE (vm.idVenda = {0})))";

            // string.Format ignores the {1} argument when the item clause was not appended.
            Sql = string.Format(Sql, idVenda, idSeqItens);


            executaNaoQuery(Sql);
        }
        /// <summary>
        /// Deletes the sale's unpaid idcategoria 1 accounts that are not tied to an item, a card
        /// entry or a reimbursement.
        /// </summary>
        public void removeContasParcelas(int idVenda)
        {
            string Sql = @"DELETE FROM contas
WHERE        (idvenda = " + idVenda.ToString() + @") AND (idcategoria = 1) AND
							 ((SELECT        SUM(nvalor) AS Expr1
								 FROM            Pagamentos AS p
								 WHERE        (idconta = contas.idconta)) IS NULL) AND IDSEQITENS IS NULL and idcartoesdavenda is null and idReembolsoEmissivo is null ";
            
            executaNaoQuery(Sql);
        }

        /// <summary>
        /// Returns one row per payment dated between the two texts, inclusive, and not in a grouped
        /// invoice (idfatagrupada null). Each row carries the account, its person and its payment,
        /// plus the codes of the partida and contrapartida accounting accounts. The inner join
        /// leaves out accounts without payments. The dates are compared as SQL literals, so they
        /// must be in a format the server converts.
        /// </summary>
        public DataTable TituloPoPeriodo(string dtinicial, string dtfinal, bool fechaconexao = false)
        {
            cContas obj = new cContas();
            string Sql = @"
			SELECT  c.*, 
                    p.*,
                    pag.*,
                    contrapartida.nmcontacontabil AS nmcontacontabilcontrapartida,
				    contrapartida.dscodcontabil AS dscodcontabildescontrapartida,
				    contrapartida.idcontacontabil AS idcontabildescontrapartida,
                    partida.dscodcontabil AS dscodcontabilpartida
			FROM contas c
                 join pagamentos pag on pag.idconta = c.idconta
                 left join contascontabeis AS contrapartida ON contrapartida.idcontacontabil = c.idcontrapartida
                 left join contascontabeis AS partida ON partida.idcontacontabil = c.idpartida
                 left join pessoas p on p.idpessoa = c.idcreddev

			WHERE 				pag.ddata BETWEEN '" + (dtinicial ?? "").Replace("'", "''") + "' and '" + (dtfinal ?? "").Replace("'", "''") + "' and pag.idfatagrupada is null";

            return executaQuerySql(Sql, fechaconexao);

        }

        /// <summary>
        /// Runs the fechar_movimento_contabil procedure with all arguments as quoted text and
        /// idExterno fixed to 0. A null Unidade or Conta becomes an empty string.
        /// </summary>
        public DataTable gridFechar_Movimento_Contabil(string DataInicial, string DataFinal, object Unidade, object Conta)
        {
            string Sql = @" DECLARE @return_value int

                            EXEC @return_value = [dbo].[fechar_movimento_contabil]
                            @PeriodoInicial = '{0}',
                            @PeriodoFinal = '{1}',
                            @idUnidade = '{2}',
                            @idContaContabil = '{3}',
                            @idExterno = '0' ";

            Sql = string.Format(Sql, (DataInicial ?? "").Replace("'", "''"), (DataFinal ?? "").Replace("'", "''"), Convert.ToString(Unidade).Replace("'", "''"), Convert.ToString(Conta).Replace("'", "''"));

            return executaQuerySql(Sql, false);

        }

        /// <summary>
        /// Searches level-5 accounting accounts whose name contains term. The label reads "id |
        /// name | type", with the type text in Spanish when idioma is "es" and in Portuguese
        /// otherwise. The % and _ characters in term act as LIKE wildcards.
        /// </summary>
        public DataTable getConta(string term, string dstipo, string idioma)
        {
            string Sql = "";
            if (idioma == "es")
            {
                Sql = @"select cast(idcontacontabil as varchar(10))+ ' | '+ nmcontacontabil+' | '+CASE  DSTIPO when 'A' then ' EFECTIVO ' WHEN 'R' then 'DESPESA/INGRESOS' else 'OTROS' END  as label,
                            idcontacontabil as idexterno, idmoeda, dstipo, 0 as idpessoa, '' as idcategoria 
                            from contascontabeis  where idnivel = 5 and nmcontacontabil like '%{0}%' ";
            }
            else
            {
                Sql = @"select cast(idcontacontabil as varchar(10))+ ' | '+ nmcontacontabil+' | '+CASE  DSTIPO when 'A' then ' EFETIVO ' WHEN 'R' then 'DESPESAS/RECEITAS' else 'OUTROS' END  as label,
                            idcontacontabil as idexterno, idmoeda, dstipo, 0 as idpessoa, '' as idcategoria 
                            from contascontabeis  where idnivel = 5 and nmcontacontabil like '%{0}%' ";
            }

            // The comparison includes the quote characters, so only the exact value 'A' with
            // quotes selects type A accounts. Any other value, including A without quotes, selects
            // every other type.
            if (dstipo == "'A'")
            {
                Sql += " and dstipo = 'A'";
            }
            else
            {
                Sql += " and dstipo != 'A'";
            }
            Sql = string.Format(Sql, (term ?? "").Replace("'", "''"));

            return executaQuerySql(Sql);
        }

        public DataTable getBonus(string dtinicial, string dtfinal, int idempresa, int ordem, int idpessoa, int idemissor, int idfornecedor, string dssolicitante)
        {
            string Sql = @"DECLARE	@return_value int

                            EXEC	@return_value = [dbo].[Consulta_Bonus]
		                            @DataInicial = '{0}',
		                            @DataFinal = '{1}',
		                            @Emissor = {5},
		                            @Cliente = {4},
		                            @Fornecedor = {6},
		                            @Filial = {2},
		                            @Solicitante = N'{7}',
		                            @Ordem = {3},
		                            @Pacote = 0";
            Sql = string.Format(Sql, (dtinicial ?? "").Replace("'", "''"), (dtfinal ?? "").Replace("'", "''"), idempresa, ordem, idpessoa, idemissor, idfornecedor, (dssolicitante ?? "").Replace("'", "''"));

            return executaQuerySql(Sql);
        }

        public DataTable getPesquisarFatura(string dtinicial, string dtfinal, int idempresa, int ordem, int qualFatura,int idcliente, string dssolicitante) {
            string Sql = @"DECLARE	@return_value int

                            EXEC	@return_value = [dbo].[Consulta_Bonus_Faturas]
		                            @DataInicial = '{0}',
		                            @DataFinal = '{1}',
		                            @Filial = '{2}',
		                            @Situacao = '{3}',
		                            @QualFatura = '{4}',
                                    @Cliente = '{5}',
                                    @Solicitante = '{6}'";
        Sql = string.Format(Sql, (dtinicial ?? "").Replace("'", "''"), (dtfinal ?? "").Replace("'", "''"), idempresa, ordem, qualFatura, idcliente, (dssolicitante ?? "").Replace("'", "''"));
            
        return executaQuerySql(Sql);
    }

        /// <summary>
        /// Stamps nrfatura as the bonus invoice number on sales that have no bonus invoice (null or
        /// 0) and have nSituacao 0. They must also fall within the emission date range, match
        /// company, client and requester, and have a positive sum of nadicbonus over their items.
        /// The three selection arguments go to idempresa, idcliente and dssolicitante and are
        /// compared with =, each as one value. The UPDATE returns no rows, so the DataTable carries
        /// no data.
        /// </summary>
        public DataTable gerarFaturaBonus(string dtinicial, string dtfinal, string nrfatura, string unidadesselecionados, string clientesselecionados, string agentesselecionados)
        {

            string Sql = "update vendames set nrfaturabonus = '{2}' where (nrfaturabonus is null or nrfaturabonus = 0) and nSituacao = 0 and  ddataemissao >= '{0}'  and ddataemissao <= '{1}' and idempresa = '{3}' and idcliente = '{4}' and dssolicitante = '{5}' " +
            "and ((select sum(nadicbonus) from vendaitens where vendaitens.idvenda = vendames.idvenda) > 0) ";
            Sql = string.Format(Sql, (dtinicial ?? "").Replace("'", "''"), (dtfinal ?? "").Replace("'", "''"), (nrfatura ?? "").Replace("'", "''"), (unidadesselecionados ?? "").Replace("'", "''"), (clientesselecionados ?? "").Replace("'", "''"), (agentesselecionados ?? "").Replace("'", "''"));
        
        return executaQuerySql(Sql);
    }

        /// <summary>
        /// Uses the same sale selection as gerarFaturaBonus. It sets the invoice number and due
        /// date on the open (naberfech 0), not yet invoiced idtptitulo 3 accounts of creditor
        /// forbonus. Its filter does not read nrfaturabonus, so it selects the same sales whether
        /// or not gerarFaturaBonus ran first.
        /// </summary>
        public DataTable updateContasBonus(string dtinicial, string dtfinal, string nrfatura, string forbonus, string unidadesselecionados, string clientesselecionados, string agentesselecionados, string dtDataVencimento)
        {
            string Sql = @"UPDATE contas 
                           SET nrfatura = '{2}',
	                           dtvencimento = '{7}' 
                           WHERE (nrfatura is null or nrfatura = 0) 
                           AND naberfech = 0 
                           AND idcreddev = '{3}' 
                           AND idtptitulo = 3 
                           AND idvenda in (SELECT vendames.idvenda 
                                           FROM vendaitens i 
                                            LEFT OUTER JOIN vendames ON vendames.idvenda = i.idvenda
                                            WHERE vendames.ddataemissao >= '{0}'  
                                            AND vendames.ddataemissao <= '{1}' 
                                            AND vendames.idempresa = '{4}' 
                                            AND vendames.idcliente = '{5}' 
                                            AND vendames.dssolicitante = '{6}' 
                                            AND vendames.nsituacao = 0 
                                            AND ((SELECT sum(nadicbonus) 
                                                  FROM vendaitens 
                                                  WHERE vendaitens.idvenda = vendames.idvenda) > 0)) ";
            Sql = string.Format(Sql, (dtinicial ?? "").Replace("'", "''"), (dtfinal ?? "").Replace("'", "''"), (nrfatura ?? "").Replace("'", "''"), (forbonus ?? "").Replace("'", "''"), (unidadesselecionados ?? "").Replace("'", "''"), (clientesselecionados ?? "").Replace("'", "''"), (agentesselecionados ?? "").Replace("'", "''"), (dtDataVencimento ?? "").Replace("'", "''"));

            return executaQuerySql(Sql);


        }

        /// <summary>
        /// One batch clears the number from the sales' bonus invoice and from every account
        /// carrying it in nrfatura, whatever the account type.
        /// </summary>
        public DataTable cancelarFatura(string nrfatura)
        {
            string Sql = @"update vendames set nrfaturabonus = null where nrfaturabonus = '{0}'
                            update contas set nrfatura  = null where nrfatura = '{0}'";
            Sql = string.Format(Sql, (nrfatura ?? "").Replace("'", "''"));

            return executaQuerySql(Sql);
        }

        /// <summary>
        /// Invoices a client's receivables by setting idbanco 2, the number and the due date. Only
        /// accounts that have no invoice, are not idtptitulo 6, and are booked to ncliente of the
        /// first parameter row are included. The client must be the creditor and own the sale, and
        /// the sale's faturatemporaria must match Selecao as a LIKE pattern.
        /// </summary>
        public void UpdateFaturaContas(Object Chave, object idCliente, string Selecao, string dtvencimento)
        {

            string Sql = @"UPDATE contas SET idbanco = 2, nrfatura = '{0}', dtvencimento = '{3}' 
                           WHERE idtptitulo <> 6 and nrfatura is null  and  idpartida = (select top(1) ncliente from parametroscontabeis) AND idcreddev = '{1}'  
                           AND idvenda IN ( SELECT idvenda FROM vendames WHERE idcliente = '{1}' AND faturatemporaria LIKE '{2}')";
            Sql = string.Format(Sql, Convert.ToString(Chave).Replace("'", "''"), Convert.ToString(idCliente).Replace("'", "''"), (Selecao ?? "").Replace("'", "''"), (dtvencimento ?? "").Replace("'", "''"));

            executaQuerySql(Sql);
        }

        /// <summary>
        /// Installment variant: matches faturatemporaria on the account itself instead of the sale,
        /// filters by currency, and has no idtptitulo filter. idmoeda is inserted without quotes.
        /// </summary>
        public void UpdateFaturaContasPorParcelamento(Object Chave, object idCliente, string Selecao, string dtvencimento, object idmoeda)
        {
            string Sql = @" UPDATE contas SET idbanco = 2, nrfatura = '{0}', dtvencimento = '{3}' 
                           WHERE nrfatura is null and  idpartida = (select top(1) ncliente from parametroscontabeis) AND idcreddev = '{1}'
                           AND faturatemporaria LIKE '{2}' and idmoeda = {4} ";
            Sql = string.Format(Sql, Convert.ToString(Chave).Replace("'", "''"), Convert.ToString(idCliente).Replace("'", "''"), (Selecao ?? "").Replace("'", "''"), (dtvencimento ?? "").Replace("'", "''"), idmoeda);

            executaQuerySql(Sql);
        }

        /// <summary>
        /// Cash variant for idtptitulo 6 accounts. It goes on to mark the linked card entries and
        /// then the sales as checked.
        /// </summary>
        public void UpdateFaturaContasAVista(Object Chave, object idCliente, string Selecao, string dtvencimento)
        {

            string Sql = @"UPDATE contas SET idbanco = 2, nrfatura = '{0}', dtvencimento = '{3}' 
                           WHERE idtptitulo = 6 and nrfatura is null and  idpartida = (select top(1) ncliente from parametroscontabeis) AND idcreddev = '{1}'
                           AND faturatemporaria LIKE '{2}'";
            Sql = string.Format(Sql, Convert.ToString(Chave).Replace("'", "''"), Convert.ToString(idCliente).Replace("'", "''"), (Selecao ?? "").Replace("'", "''"), (dtvencimento ?? "").Replace("'", "''"));
            executaQuerySql(Sql);

            // One timestamp is taken so the card rows and the sale rows get the same check time.
            string diagora = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // Marks as checked, with a fixed user name, the card entries linked to any account now
            // carrying this invoice number that were not checked yet. Only {0} and {3} are used;
            // the extra arguments are ignored.
            Sql = @"update cartoesdavenda set dDataConferencia = '{3}',  dsUsuarioConferiu = 'BRIVERIX' 
                        where idlancamento in (select idcartoesdavenda from contas where nrfatura = '{0}') and dDataConferencia is null ";
            Sql = string.Format(Sql, Convert.ToString(Chave).Replace("'", "''"), Convert.ToString(idCliente).Replace("'", "''"), (Selecao ?? "").Replace("'", "''"), diagora);

            // Ajustar campo data conferencia da tebela venda

            executaQuerySql(Sql);
            // Runs after the card update so the NOT EXISTS sees those entries as checked. A sale
            // is marked only when none of its card entries is left unchecked.
            Sql = @"update vendames set dsUsuarioConferioFP = 'BRIVERIX', dDataConferenciaFP = '{3}' where
            dDataConferenciaFP is null and idvenda in (select c.idvenda from contas c join
            cartoesdavenda cv on cv.idlancamento = c.idCartoesDaVenda where c.nrfatura = '{0}' and not exists(
             select idvenda from cartoesdavenda where cartoesdavenda.idvenda = c.idvenda 
             and cartoesdavenda.dDataConferencia is null))  ";
            Sql = string.Format(Sql, Convert.ToString(Chave).Replace("'", "''"), Convert.ToString(idCliente).Replace("'", "''"), (Selecao ?? "").Replace("'", "''"), diagora);

            executaQuerySql(Sql);
        }

        /// <summary>
        /// Undoes a client invoice. The first two steps find their rows through contas.nrfatura, so
        /// they must run before the account updates clear that number.
        /// </summary>
        public void RemoveFaturaClienteContas(Object nrFatura)
        {

            string Sql = "";

            // Clears the sale's check date only for sales with card-linked accounts on this
            // invoice, and only when none of their items has idfatcomissao set.
            Sql = @"update vendames set dDataConferenciaFP = null where idvenda in( 
            (select idvenda from contas where contas.nrfatura = '{0}' and idCartoesDaVenda is not null 
            and idvenda not in (select contas.idvenda  from contas 
            join vendaitens on vendaitens.idvenda = contas.idvenda where contas.nrfatura = '{0}' and 
            vendaitens.idfatcomissao is not null group by contas.idvenda))) ";
            Sql = string.Format(Sql, Convert.ToString(nrFatura).Replace("'", "''"));
            executaQuerySql(Sql);

            Sql = @" update cartoesdavenda set dDataConferencia=null, dsUsuarioConferiu =null where idlancamento in (select idcartoesdavenda from contas where nrfatura='{0}')";
            Sql = string.Format(Sql, Convert.ToString(nrFatura).Replace("'", "''"));
            executaQuerySql(Sql);

            // Returns card-linked accounts to idbanco 1 without an invoice number.
            Sql = @"UPDATE contas SET idbanco=1, nrfatura = NULL
            FROM contas join cartoesdavenda cv on cv.idlancamento = contas.idcartoesdavenda
            WHERE contas.idCartoesDaVenda = cv.idlancamento
            and contas.nrfatura = '{0}'";
            Sql = string.Format(Sql, Convert.ToString(nrFatura).Replace("'", "''"));
            executaQuerySql(Sql);

            // Then every remaining account with this number gets the same reset.
            Sql = @"UPDATE contas SET idbanco=1, nrfatura = NULL WHERE nrfatura = '{0}'";
            Sql = string.Format(Sql, Convert.ToString(nrFatura).Replace("'", "''"));
            executaQuerySql(Sql);
        }

        /// <summary>
        /// Returns the amounts still payable per passenger for one supplier conference invoice.
        /// Part 1 uses idcontafatura, and part 2 uses idcontafaturacomissao when it differs from
        /// idContaFatura. Passengers whose account id has no row in contas are left out by the
        /// inner joins.
        /// </summary>
        public DataTable RefazValorFaturaFornecedor(string dsfaturaconferencia)
        {
            string Sql = "";

            // Apagar is (ntotalnetCOB - NVALORPREPAGTOCOB - partial payments) / npax, where
            // partial payments are summed in nvalor for currency 1 and in nvalorMO otherwise. For
            // example, 1000 - 200 - 100 with npax 2 gives 350. ApagarOriginal equals Apagar in
            // currency 1; otherwise it is multiplied by NCAMBIOFORNECEDOR, so a rate of 5 gives
            // 1750. A NULL anywhere in the expression gives 0.
            Sql = @" 
      select 1 as idparcela, pax.dsfaturaconferencia,pax.idcontafatura as idConta,
	  case i.idmoedacob when 1 then
       isnull(((ntotalnetCOB-NVALORPREPAGTOCOB-isnull((select sum(nvalor) from PagamentosPax pp where pp.idvenda
       = i.idvenda and pp.idseqitens = i.Idseqitens and pp.nBaixaParcial is not null),0)) / npax) ,0) 
      else
       isnull(((ntotalnetCOB-NVALORPREPAGTOCOB-isnull((select sum(nvalorMO) from PagamentosPax pp where pp.idvenda
       = i.idvenda and pp.idseqitens = i.Idseqitens and pp.nBaixaParcial is not null),0)) / npax) ,0) 
      end
      Apagar,
      case i.idmoedacob when 1 then
       isnull(((ntotalnetCOB-NVALORPREPAGTOCOB-isnull((select sum(nvalor) from PagamentosPax pp where pp.idvenda
       = i.idvenda and pp.idseqitens = i.Idseqitens and pp.nBaixaParcial is not null),0)) / npax) ,0) 
      else
       (isnull(((ntotalnetCOB-NVALORPREPAGTOCOB-isnull((select sum(nvalorMO) from PagamentosPax pp where pp.idvenda
       = i.idvenda and pp.idseqitens = i.Idseqitens and pp.nBaixaParcial is not  null),0)) / npax) ,0)  * i.NCAMBIOFORNECEDOR )
      end
	  as ApagarOriginal
	  from vendapax Pax
      left outer join VendaItens I on I.IDVENDA = Pax.idVenda and I.IDSEQITENS = Pax.idSeqItens
	  join contas con on con.idconta = pax.idContaFatura
      where  dsfaturaconferencia = '" + (dsfaturaconferencia ?? "").Replace("'", "''") + @"'
	  union all
	  select 2 as idparcela, pax.dsfaturaconferencia,pax.idcontafaturacomissao idConta,
	  case i.idmoedacob when 1 then
       isnull(((ntotalnetCOB-NVALORPREPAGTOCOB-isnull((select sum(nvalor) from PagamentosPax pp where pp.idvenda
       = i.idvenda and pp.idseqitens = i.Idseqitens and pp.nBaixaParcial is not null),0)) / npax) ,0) 
      else
       isnull(((ntotalnetCOB-NVALORPREPAGTOCOB-isnull((select sum(nvalorMO) from PagamentosPax pp where pp.idvenda
       = i.idvenda and pp.idseqitens = i.Idseqitens and pp.nBaixaParcial is not null),0)) / npax) ,0) 
      end
      Apagar,
      case i.idmoedacob when 1 then
       isnull(((ntotalnetCOB-NVALORPREPAGTOCOB-isnull((select sum(nvalor) from PagamentosPax pp where pp.idvenda
       = i.idvenda and pp.idseqitens = i.Idseqitens and pp.nBaixaParcial is not null),0)) / npax) ,0) 
      else
       (isnull(((ntotalnetCOB-NVALORPREPAGTOCOB-isnull((select sum(nvalorMO) from PagamentosPax pp where pp.idvenda
       = i.idvenda and pp.idseqitens = i.Idseqitens and pp.nBaixaParcial is not  null),0)) / npax) ,0)  * i.NCAMBIOFORNECEDOR )
      end
	  as ApagarOriginal
	  from vendapax Pax
      left outer join VendaItens I on I.IDVENDA = Pax.idVenda and I.IDSEQITENS = Pax.idSeqItens
	  join contas con on con.idconta = pax.idContaFaturaComissao
      where pax.idcontafaturacomissao <> idContaFatura and dsfaturaconferencia = '" + (dsfaturaconferencia ?? "").Replace("'", "''") + "' ";
            return executaQuerySql(Sql);

        }

    }
}
