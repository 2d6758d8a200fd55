/*
 * Posts the accounting entries for one sale by calling incluilancamento many times, with most
 * lookups and every insert running on the transaction the caller passes in. It first reads the
 * configuration values and the sale's accounting parameters. On a full posting it then walks the
 * sale's payment rows to post payment, advance, card-rate and interest entries, and keeps a signed
 * total of what was settled. Next it walks the sale's items, posting revenue, supplier,
 * commission, tax and provision entries for each item while summing totals, discounts, transfer
 * commission, RAV and bonuses. For nSistema 0 on a full posting, those sums then feed the
 * sale-level discount, customer receivable, transfer and bonus entries. All steps share one set of
 * working variables (amount, side, account, auxiliary person, dates), and each step assigns the
 * ones it needs before its call.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{

	public partial class cLancamentos : cGeradorSql
	{

		/// <summary>
		/// Posts the accounting entries for one sale inside the caller's transaction. When
		/// iditemalterado is 0, the whole sale is posted: payments, advance fees, card rates, the
		/// per-item entries, and finally discounts, the customer receivable, transfer commission
		/// and bonus totals. When it is greater than 0, that item's existing entries are deleted
		/// and only that item is posted again. Any thrown exception leaves commit or rollback to
		/// the caller. The method always returns false, so callers cannot use the result to detect
		/// success.
		/// </summary>
		public bool incluiLancamentosVendaMes(string idvenda, SqlTransaction transacao, string idusuario, int iditemalterado = 0)
		{
			// The helpers below receive the caller's transaction and are reused as query cursors.
			// A step clears a helper's filter, adds a new condition and calls Carregar, and
			// getValor then reads the loaded row. A helper reloaded without clearing its filter
			// would combine the old and new conditions. The instances created further down with no
			// argument (issuer user, permissions, supplier for history, issuer category, operator
			// name) are not given the transaction.
			cVendasMes cvendasmes = new cVendasMes(transacao);
			cVendaItensEmissivo cvenditens = new cVendaItensEmissivo(transacao);
			cPessoas cpessoas = new cPessoas(transacao);
			cParametrosContabeis cparamcont = new cParametrosContabeis(transacao);
			cContaContabeis ccontacontabil = new cContaContabeis(transacao);
			cUsuario cusuario = new cUsuario(transacao);
			cAgrupamentoPagamento cagruppagto = new cAgrupamentoPagamento(transacao);
			cServicos cservicos = new cServicos(transacao);
			cTipoCategoria ctpcategoria = new cTipoCategoria(transacao);
			// A second cLancamentos instance bound to the same transaction. Its only use is to
			// delete one item's existing entries before that item is posted again.
			cLancamentos clanct = new cLancamentos(transacao);
			// cparamtaed is reused: it loads three configuration parameters in turn and later runs
			// the billed-advance SQL. cparamprovboleto loads only faturadotabelacv.
			cParametros cparamtaed = new cParametros(transacao);
			cParametros cparamprovboleto = new cParametros(transacao);
			// Loaded once per item with that item's IDUNIDADE, so the nSistema 1 provision
			// accounts come from the unit that owns the item. cparamcont keeps the sale company's
			// parameters.
			cParametrosContabeis cparamsContabeisTaxasProvisao = new cParametrosContabeis(transacao);
			// Read only for refund payment rows when nSistema is 1, to learn whether the refund
			// account's sale type is EXTRA.
			cReembolsoReceptivo crr = new cReembolsoReceptivo(transacao);
			// Defaults to "0" when faturadotabelacv is not configured.
			string taedfnv = Convert.ToString(0);
			// faturadotabelacv equal to "1" has three effects further down. It enables the
			// billed-advance block even without per-currency exchange, it posts bonuses per item,
			// and it suppresses both the header-based advance and the sale-level bonus total. Any
			// other value, including the default "0", keeps the header-based advance and the
			// sale-level bonus.
			cparamprovboleto.addWhere("nmparametro", "faturadotabelacv");
			cparamprovboleto.Carregar();
			// temregistro reports whether the last Carregar found a row. With no row, the default
			// assigned above stays in place.
			if (cparamprovboleto.temregistro)
			{
				taedfnv = cparamprovboleto.getValor("vlparametro").ToString();
			}

			// Defaults to "1". Only the value "0" switches posting to per-currency.
			string solicitarcambio = Convert.ToString(1);
			// cparamtaed is still fresh here, so this first lookup needs no clearing. With
			// solicitarcambio "0", payment rows and items take their currency from their own
			// idMoeda column instead of currency 1, and the billed advance is grouped by currency.
			cparamtaed.addWhere("nmparametro", "solicitarcambio");
			cparamtaed.Carregar();
			if (cparamtaed.temregistro)
			{
				solicitarcambio = cparamtaed.getValor("vlparametro").ToString();
			}
			// Defaults to 1, which means person-level payable and receivable entries are posted.
			int flcontabilibarpessoas = 1;
			cparamtaed.AllClean();
			// When this flag is anything other than 1, several entries are skipped: the per-item
			// supplier and customer entries, guide and parking, card-operator payments, and the
			// person-side credits of the emissor, promoter, commercial and bonus entries. The
			// expense and revenue sides are still posted. The sale-level receivable and transfer
			// entries do not check this flag.
			cparamtaed.addWhere("nmparametro", "flcontabilibarpessoas");
			cparamtaed.Carregar();
			if (cparamtaed.temregistro)
			{
				flcontabilibarpessoas = cparamtaed.getValorAsInt("vlparametro");
			}
			// The global receptive provision rate. At 0, the nSistema 1 provision split is skipped
			// and each item's whole NTAXAPROVISAO goes to the regular provision accounts.
			decimal ntaxaprovisaorecep = Convert.ToDecimal(0);
			// The filter is cleared so that the earlier parameter name is not added to this query.
			cparamtaed.AllClean();
			cparamtaed.addWhere("nmparametro", "nTaxaProvisaoRecepTodas");
			cparamtaed.Carregar();
			if (cparamtaed.temregistro)
			{
				ntaxaprovisaorecep = cparamtaed.getValorAsDecimal("vlparametro");
			}

			// Every later cvendasmes.getValor call reads the sale header row loaded here:
			// customer, issuer, company, dates, invoice number, payment totals and advance
			// percent. The customer and the issuer user are then loaded from its idCliente and
			// idEmissor.
			cvendasmes.addWhere("idVenda", idvenda);
			cvendasmes.Carregar();
			cpessoas.addWhere("idPessoa", cvendasmes.getValor("idCliente"));
			cpessoas.Carregar();
			cusuario.addWhere("idusuario", cvendasmes.getValor("idEmissor"));
			cusuario.Carregar();
			// cNomeCliente captures the customer name now because cpessoas is reloaded with each
			// item's supplier inside the item loop. From then on, cpessoas.dsRazao holds the
			// supplier's name. Later steps assign their own history text to cHist.
			string cHist = "VENDA Nº " + idvenda + " " + cpessoas.getValor("dsRazao");
			string cHistItem = "";
			string cNomeCliente = cpessoas.getValor("dsRazao").ToString();
			cparamcont.AllClean();
			// Every account number read below comes from this single parameter row, found by the
			// sale's company (idEmpresa) or, failing that, by unit 1.
			cparamcont.addWhere("IdUnidade", cvendasmes.getValor("idEmpresa"));
			cparamcont.Carregar();
			// Falls back to unit 1 when the sale's company has no accounting parameters. If
			// neither exists, the posting is aborted.
			if (!cparamcont.temregistro)
			{
				// Second lookup, for unit 1. If this one also finds nothing, the posting cannot
				// continue and the exception below is raised before any entry is written.
				cparamcont.AllClean();
				cparamcont.addWhere("IdUnidade", "1");
				cparamcont.Carregar();
				if (!cparamcont.temregistro)
				{
					cparamcont.AllClean();
					cparamcont.addWhere("IdUnidade", "1");
					cparamcont.Carregar();
					throw new Exception(string.Format("#Parâmetros contábeis ausentes para a unidade [{0}]", cvendasmes.getValor("idEmpresa")));
				}
			}

			// nSistema selects between two layouts. Some steps test nSistema == 0 (header advance,
			// integration difference, sale totals), others test nSistema != 1 (operator advance,
			// card-rate debit, emissive provision, item supplier and revenue entries), and others
			// test nSistema == 1. A value other than 0 or 1 therefore gets the != 1 entries but
			// none of the == 0 ones.
			int nSistema = cvendasmes.getValorAsInt("nSistema");
			int nContaCreditoProvisao = cparamcont.getValorAsInt("nContaCreditoProvisao");
			int nContaDebitoProvisao = cparamcont.getValorAsInt("nContaDebitoProvisao");
			// These account numbers are converted with no blank check. nDifCambiodaVenda,
			// nContaOutrosAdic, nAdicDespesaGeral, nContaIva and nContaIss below are the
			// exception: they fall back to 0 when the parameter is empty.
			int nContaDesconto = Convert.ToInt32(cparamcont.getValor("nDescConceVendas"));
			int nContaOutrosJurosCredito = Convert.ToInt32(cparamcont.getValor("nContaJurosProvisao"));
			int ncontaJurosProvisaoCredito = Convert.ToInt32(cparamcont.getValor("ncontaJurosProvisaoCredito"));
			int nCaixa = Convert.ToInt32(cparamcont.getValor("nCaixa"));
			int nCheque = Convert.ToInt32(cparamcont.getValor("nCheques"));
			int nCliente = Convert.ToInt32(cparamcont.getValor("nCliente"));
			int nCartaoCC = Convert.ToInt32(cparamcont.getValor("nCartaoCC"));
			int nTaxasCC = Convert.ToInt32(cparamcont.getValor("nTaxasCC"));
			int nFornecedor = 0;
			// nFornece is the default supplier account. It is used for payables, guide and parking
			// credits, bonuses, withholding tax and IOF, and for nSistema 1 it can be replaced
			// just below.
			nFornecedor = Convert.ToInt32(cparamcont.getValor("nFornece"));
			// For nSistema 1, the supplier account comes from category 8 when that category
			// exists.
			if (nSistema == 1)
			{
				ctpcategoria.AllClean();
				ctpcategoria.addWhere("idtpcategoria", 8);
				ctpcategoria.Carregar();
				if (ctpcategoria.temregistro)
				{
					// Category 8's account replaces nFornece everywhere nFornecedor is used,
					// including as the counterpart argument on cash and card payment entries.
					nFornecedor = ctpcategoria.getValorAsInt("idcontacontabil");
				}
			}

			// Category accounts for gifts, promoter, promoter and commercial commissions, emissor
			// commissions, bonuses and transfer commission. The promoter account (nPromotor) also
			// receives the person-side credit of the commercial commission.
			int nCatBrinde = Convert.ToInt32(cparamcont.getValor("nBrindes"));
			int nCatPromotor = Convert.ToInt32(cparamcont.getValor("nPromotor"));
			int nCatComissPromotor = Convert.ToInt32(cparamcont.getValor("nComPromotor"));
			int nCatComissComercial = Convert.ToInt32(cparamcont.getValor("nComComercial"));
			int nCatComissEmissor = cparamcont.getValorAsInt("nComEmissor");
			int nCatComissEmissorExterno = cparamcont.getValorAsInt("nComEmissorExterno");
			int nCatBonus = Convert.ToInt32(cparamcont.getValor("nBonus"));
			int nCatBonusPgto = Convert.ToInt32(cparamcont.getValor("nForBonus"));
			int nCatBonusCrd = Convert.ToInt32(cparamcont.getValor("nComissaoBonus"));
			int repasseForCre = Convert.ToInt32(cparamcont.getValor("nComRepasse"));
			int nDespesaEmissor = Convert.ToInt32(cparamcont.getValor("nAdicDespesaEmissor"));
			// Read as a 16-bit value. Zero posts cash payments on the payment account itself and
			// lets transfer commission settle against cash. Any other value moves cash entries
			// onto the customer account. The same column is read again directly when the transfer
			// settlement account is chosen.
			int nGerarContasPagoDinheiro = Convert.ToInt16(cparamcont.getValor("dsGerarContasPagoDinheiro"));
			// A value of "0" means there is no withholding-tax supplier, and IRRF then goes to the
			// VAT or service-tax account. Any other value is used as the auxiliary code for IRRF
			// and IOF entries on the supplier account, which is why it is kept as text.
			string nForIRRF = cparamcont.getValor("nForIRRF").ToString();
			int nDifCambio = 0;
			int nOutrasAdicionais = 0;
			int nAdicDespesaGeral = 0;
			// A blank parameter leaves the account at 0.
			if (!string.IsNullOrEmpty(cparamcont.getValor("nDifCambiodaVenda").ToString()))
			{
				nDifCambio = Convert.ToInt32(cparamcont.getValor("nDifCambiodaVenda"));
			}

			if (!string.IsNullOrEmpty(cparamcont.getValor("nContaOutrosAdic").ToString()))
			{
				nOutrasAdicionais = Convert.ToInt32(cparamcont.getValor("nContaOutrosAdic"));
			}

			if (!string.IsNullOrEmpty(cparamcont.getValor("nAdicDespesaGeral").ToString()))
			{
				nAdicDespesaGeral = Convert.ToInt32(cparamcont.getValor("nAdicDespesaGeral"));
			}

			int nContaIva = 0;
			int nContaIss = 0;
			if (!string.IsNullOrEmpty(cparamcont.getValor("nContaIva").ToString()))
			{
				nContaIva = Convert.ToInt32(cparamcont.getValor("nContaIva"));
			}

			if (!string.IsNullOrEmpty(cparamcont.getValor("nContaIss").ToString()))
			{
				nContaIss = Convert.ToInt32(cparamcont.getValor("nContaIss"));
			}

			// Auxiliary code for EXTRA refund payments on accounts whose flexterno is "1". It
			// takes the place of the customer id.
			int idcontsreembolsos = cparamcont.getValorAsInt("nreembolsoRecep");
			// From here to the date variables are the working values shared by every posting step.
			// Each step assigns the values it needs before calling incluilancamento. A step that
			// leaves one unassigned, such as cclAux or dscodcontabilmoeda, passes on whatever the
			// previous step left there.
			int nContaContabilSelecionada = 0;
			decimal nValor;
			nValor = 0;
			string dscodcontabil = "";
			decimal nValormoeda;
			nValormoeda = 0;
			string dscodcontabilmoeda = "";
			decimal ncambio;
			ncambio = 0;
			string ntpcat = "";
			string cclAux = "";
			string ctpimposto = "";
			// The customer account code is captured now, while ccontacontabil still points at
			// nCliente. The FATURADO receivable entry uses it much later, after the helper has
			// been repointed many times.
			ccontacontabil.AllClean();
			ccontacontabil.WhereClean();
			ccontacontabil.addWhere("idcontacontabil", nCliente);
			ccontacontabil.Carregar();
			string cnomecontab = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
			// Read from the customer before cpessoas is reloaded with suppliers. When nForIRRF is
			// "0", a tax type of "IVA" routes withholding tax to the VAT account, and any other
			// value routes it to the service-tax account.
			ctpimposto = cpessoas.getValor("tpimposto").ToString();
			string cpacote = cvendasmes.getValor("IdPacote").ToString();
			string dmoeda = "1";
			decimal nPagoFatura;
			nPagoFatura = 0;
			string ddataemissao = "";
			string ddatacontabil = "";
			// Default entry dates come from the header. Payment rows overwrite them with each
			// row's date and items set them again per item, so the blocks that need header dates
			// load them again.
			ddataemissao = cvendasmes.getValor("dDataEmissao").ToString();
			ddatacontabil = cvendasmes.getValor("dDataContabil").ToString();
			// Holds the sale's integration difference. It is set only on a full posting with
			// nSistema 0; in every other case it stays 0 and the DIFERENCAVENDA entry in the item
			// loop does not run.
			decimal dncambio;
			dncambio = 0;
			long nIdVenda;
			// If idvenda is not numeric, nIdVenda stays 0 and the card query finds no rows.
			long.TryParse(idvenda, out nIdVenda);
			// Payments and advances are posted only on a full posting, never when a single item is
			// reposted.
			if (iditemalterado == 0)
			{
				// On a full posting, the history carries the invoice number in place of the
				// customer name.
				cHist = "VENDA Nº " + idvenda + " " + cvendasmes.getValor("nNotaFiscal");
				decimal nValorAntecipacao;
				nValorAntecipacao = 0;
				if (nSistema == 0)
				{
					// Header advance base: (store credit - transfer) × percent / 100. For example,
					// (1000 - 200) × 3 / 100 = 24.00. It is used only when nSistema is 0 and only
					// at the block below.
					nValorAntecipacao = (Convert.ToDecimal(cvendasmes.getValor("nPagoCreditoLoja")) - Convert.ToDecimal(cvendasmes.getValor("nValorRepasse"))) * Convert.ToDecimal(cvendasmes.getValor("nPerAntecVenda")) / 100;
					dncambio = cvendasmes.getValorAsDecimal("DiferencaVenda");
				}

				// cRazaoCartao and cTpCategoria are declared outside the row loop, and only the
				// three payment branches set them. A row that matches none of those branches keeps
				// the previous row's category and name, and these then decide its advance, rate
				// and history text.
				string cRazaoCartao = "";
				string cTpCategoria = "";
				cCartoesDaVenda ccartoes = new cCartoesDaVenda(transacao);
				cTipoCategoria ctpcategoriacartao = new cTipoCategoria(transacao);
				// The query uses the numeric nIdVenda rather than the idvenda text. The left join
				// keeps card rows that have no payment grouping; their dsAgrupamento comes back
				// null and reads as an empty string.
				string sqlCartoes = "select c.*, ap.dsAgrupamento from cartoesdavenda c left outer join agrupamentopagamento ap on ap.idagrupamentopagamento = c.idagrupamentopagamento where c.idvenda = " + nIdVenda + " ";
				DataTable dtcartoes = ccartoes.executaQuerySql(sqlCartoes, false);
				dmoeda = "1";
				foreach (DataRow drc in dtcartoes.Rows)
				{
					// Each row's issue date replaces the entry date for that row's payment
					// entries. For nSistema 1 it also becomes the accounting date; for other
					// systems the header's accounting date stays.
					ddataemissao = drc["dDataEmissao"].ToString();
					if (nSistema == 1)
					{
						ddatacontabil = drc["dDataEmissao"].ToString();
					}

					// nPagoFatura is a signed running total of what has already been settled.
					// tpConta "1" adds the card amount, while "2" and "3" subtract it. Each item's
					// direct payment is added later, and the customer receivable is nTotaItem
					// minus this total. For example, a card of 800 with tpConta "1" gives 800. Add
					// a direct payment of 100 and items worth 1000, and the receivable is 100.
					if (drc["tpConta"].ToString() == "3")
					{
						// Both "3" and "2" lower the settled total, so these rows raise the final
						// customer receivable. A row with any other tpConta leaves the total
						// unchanged.
						nPagoFatura -= Convert.ToDecimal(drc["nValorCartao"]);
					}
					else if (drc["tpConta"].ToString() == "1")
					{
						nPagoFatura += Convert.ToDecimal(drc["nValorCartao"]);
					}
					else if (drc["tpConta"].ToString() == "2")
					{
						nPagoFatura -= Convert.ToDecimal(drc["nValorCartao"]);
					}

					// Interest above 1 is taken out of the settled total, so the customer
					// receivable still carries it. Interest of exactly 0 or 1 does not change the
					// total.
					if (!string.IsNullOrEmpty(drc["juros"].ToString()) && Convert.ToDecimal(drc["juros"]) > 1)
					{
						// Example: a card of 800 with interest 20 under tpConta "1" adds 800 and
						// removes 20, leaving 780 settled.
						nPagoFatura -= Convert.ToDecimal(drc["juros"]);
					}

					if (solicitarcambio == "0")
					{
						// With per-currency exchange, each row's currency is used for its entries
						// and stays in dmoeda until the next row replaces it.
						dmoeda = drc["idMoeda"].ToString();
					}

					decimal nValorAntecCartao;
					nValorAntecCartao = 0;
					// ntpcat is set here from tpConta and used as the side of the entry in the
					// payment branches below. Changing the order of these lines would post those
					// branches on the wrong side.
					if (drc["tpConta"].ToString() == "2" || drc["tpConta"].ToString() == "3")
					{
						ntpcat = "C";
					}
					else
					{
						ntpcat = "D";
					}

					// The foreign amount is cleared for each row. The refund branch sets it from
					// nValorCartaoMO and the cash branch from nValorLiquidoMO. The card-operator
					// branch leaves it at 0.
					nValormoeda = 0;
					// A refund account with no operator posts a debit and a credit of the same
					// amount to the payment account, which cancel out. It then debits the customer
					// account. The net effect moves the value onto the customer.
					if (!string.IsNullOrEmpty(drc["idcontareembolsos"].ToString()) && string.IsNullOrEmpty(drc["IdOperadora"].ToString()) && !string.IsNullOrEmpty(drc["idContaContabil"].ToString()) && drc["idcontareembolsos"].ToString() != "0")
					{
						cclAux = "0";
						cRazaoCartao = "";
						cTpCategoria = "";
						cHistItem = drc["dsnome"].ToString() + " AUT: " + drc["dsautorizacao"].ToString();
						string cAgrupamento = drc["dsAgrupamento"].ToString();
						cclAux = "0";
						// The row's own ledger account replaces the parameter card account. Each
						// payment branch assigns nCartaoCC again before using it.
						nCartaoCC = Convert.ToInt32(drc["idContaContabil"].ToString());
						nContaContabilSelecionada = nCartaoCC;
						string ctipovenda = "";
						// Only nSistema 1 looks up the refund account's sale type. For other
						// systems ctipovenda stays empty and the non-EXTRA path, with the
						// customer's name and id, is taken.
						if (nSistema == 1)
						{
							crr.AllClean();
							crr.addWhere("idconta", drc["idcontareembolsos"].ToString());
							crr.Carregar();
							ctipovenda = crr.getValorAsString("tipovenda").ToString();
						}

						// For an EXTRA refund, the history uses the payer name from the card row
						// instead of the customer, and the auxiliary account is the refund account
						// from the parameters.
						if (ctipovenda == "EXTRA")
						{
							cHist = "VENDA Nº " + idvenda + " " + drc["dsnome"] + "," + cAgrupamento;
						}
						else
						{
							cHist = "VENDA Nº " + idvenda + " " + cpessoas.getValorAsString("dsRazao") + "," + cAgrupamento;
						}

						ccontacontabil.AllClean();
						ccontacontabil.addWhere("idcontacontabil", nCartaoCC);
						ccontacontabil.Carregar();
						dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
						// An account flagged flexterno "1" needs a person on the entry, so cclAux
						// receives one; otherwise cclAux stays "0". The same check comes before
						// most entries below, and each step picks the person that fits: customer,
						// supplier, issuer, operator, promoter or commercial.
						if (ccontacontabil.getValorAsString("flexterno") == "1")
						{
							if (ctipovenda == "EXTRA")
							{
								cclAux = idcontsreembolsos.ToString();
							}
							else
							{
								cclAux = cvendasmes.getValor("idCliente").ToString();
							}
						}

						// The refund branch posts the gross card amount together with its
						// foreign-currency amount and rate. The cash branch posts the net amount
						// instead.
						nValor = Convert.ToDecimal(drc["nValorCartao"]);
						nValormoeda = Convert.ToDecimal(drc["nValorCartaoMO"]);
						ncambio = Convert.ToDecimal(drc["nCambio"]);
						ddataemissao = drc["dDataEmissao"].ToString();
						if (nSistema == 1)
						{
							ddatacontabil = drc["dDataEmissao"].ToString();
						}

						// idusuario must parse as a 16-bit integer. A non-numeric value throws
						// FormatException and a value above 32767 throws OverflowException, both
						// at the first entry posted.
						incluilancamento(cvendasmes, dmoeda, "D", cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux, nValormoeda.ToString(), ncambio.ToString(), Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, 0, 0, cAgrupamento, "", nCliente.ToString(), drc["idLancamento"].ToString());
						incluilancamento(cvendasmes, dmoeda, "C", cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux, nValormoeda.ToString(), ncambio.ToString(), Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, 0, 0, cAgrupamento, "", nCliente.ToString(), drc["idLancamento"].ToString());
						// Third entry of the refund pattern, on the customer account. Its own
						// flexterno check decides between the refund-account code (EXTRA) and the
						// customer id.
						cclAux = "0";
						nContaContabilSelecionada = nCliente;
						ccontacontabil.AllClean();
						ccontacontabil.addWhere("idcontacontabil", nContaContabilSelecionada);
						ccontacontabil.Carregar();
						dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
						if (ccontacontabil.getValorAsString("flexterno") == "1")
						{
							if (ctipovenda == "EXTRA")
							{
								cclAux = idcontsreembolsos.ToString();
							}
							else
							{
								cclAux = cvendasmes.getValor("idCliente").ToString();
							}
						}

						incluilancamento(cvendasmes, dmoeda, "D", cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux, nValormoeda.ToString(), ncambio.ToString(), Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, 0, 0, cAgrupamento, "", nCliente.ToString(), drc["idLancamento"].ToString());
					}
					else if (string.IsNullOrEmpty(drc["IdOperadora"].ToString()) && !string.IsNullOrEmpty(drc["idContaContabil"].ToString()))
					{
						// A payment with a ledger account but no operator, such as cash or cheque.
						// It is posted directly on the row's account.
						cclAux = "0";
						cRazaoCartao = "";
						cTpCategoria = "";
						nCartaoCC = Convert.ToInt32(drc["idContaContabil"].ToString());
						nContaContabilSelecionada = nCartaoCC;
						cHist = "VENDA Nº " + idvenda + " " + drc["dsnome"] + ", ENTRADA";
						// tpConta "3" redirects the entry to the customer account with the
						// customer as auxiliary.
						if (drc["tpConta"].ToString() == "3")
						{
							// For tpConta "3", ntpcat was set to "C" above, so this overpayment is
							// credited to the customer account.
							nCartaoCC = nContaContabilSelecionada = nCliente;
							cHist = "VENDA Nº " + idvenda + " " + drc["dsnome"] + ", PAGTO MAIOR";
							cclAux = cvendasmes.getValor("idCliente").ToString();
						}

						ccontacontabil.AllClean();
						ccontacontabil.addWhere("idcontacontabil", nCartaoCC);
						ccontacontabil.Carregar();
						dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
						if (ccontacontabil.getValorAsString("flexterno") == "1")
						{
							cclAux = cvendasmes.getValor("idCliente").ToString();
						}

						// Net amount of the row, with its foreign-currency counterpart and rate.
						nValor = Convert.ToDecimal(drc["nValorLiquido"]);
						nValormoeda = Convert.ToDecimal(drc["nValorLiquidoMO"]);
						ncambio = Convert.ToDecimal(drc["nCambio"]);
						ddataemissao = drc["dDataEmissao"].ToString();
						if (nSistema == 1)
						{
							ddatacontabil = drc["dDataEmissao"].ToString();
						}

						// When dsGerarContasPagoDinheiro is 0, the cash entry goes on the payment
						// account with the side chosen above. Otherwise it is a debit on the
						// customer, and only when person-level accounting is on.
						if (nGerarContasPagoDinheiro == 0)
						{
							incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux, nValormoeda.ToString(), ncambio.ToString(), Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, 0, 0, "FATENTRADAS", "", nCliente.ToString(), drc["idLancamento"].ToString());
						}
						else if (flcontabilibarpessoas == 1)
						{
							// Customer-side cash entry: account nCliente with the customer as
							// auxiliary, no foreign amount or rate, and a fixed debit side
							// whatever the tpConta.
							ccontacontabil.AllClean();
							ccontacontabil.addWhere("idcontacontabil", nCliente);
							ccontacontabil.Carregar();
							cclAux = cvendasmes.getValor("idCliente").ToString();
							incluilancamento(cvendasmes, dmoeda, "D", cHist, cHistItem, nValor.ToString(), ccontacontabil.getValor("dscodcontabil").ToString(), nCliente.ToString(), cclAux, "0", "0", Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, 0, 0, "FATENTRADAS", "", nFornecedor.ToString(), drc["idLancamento"].ToString());
						}
					}
					else if (!string.IsNullOrEmpty(drc["IdOperadora"].ToString()) && string.IsNullOrEmpty(drc["idContaContabil"].ToString()) && flcontabilibarpessoas == 1)
					{
						// A card paid through an operator and without its own ledger account. The
						// grouping's category decides which account is used.
						cagruppagto.camposClean();
						cagruppagto.WhereClean();
						cagruppagto.AllClean();
						cagruppagto.addWhere("idAgrupamentoPagamento", drc["idAgrupamentoPagamento"]);
						cagruppagto.Carregar();
						// A grouping with no category is treated as a customer payment ("CLI"),
						// and that category's account is used.
						cTpCategoria = cagruppagto.getValor("tpCategoria").ToString();
						if (cTpCategoria == "")
						{
							cTpCategoria = "CLI";
						}

						ctpcategoriacartao.AllClean();
						ctpcategoriacartao.addWhere("siglatpcategoria", cTpCategoria);
						ctpcategoriacartao.Carregar();
						// The category's account becomes the payment account for this row.
						nCartaoCC = Convert.ToInt32(ctpcategoriacartao.getValor("idcontacontabil").ToString());
						ccontacontabil.AllClean();
						ccontacontabil.addWhere("idcontacontabil", nCartaoCC);
						ccontacontabil.Carregar();
						nContaContabilSelecionada = nCartaoCC;
						dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
						// The operator is the auxiliary person on the card entry.
						cclAux = drc["IdOperadora"].ToString();
						// cpessoas still holds the customer loaded at the start, so cRazaoCartao
						// is the customer's name.
						cRazaoCartao = Convert.ToString(cpessoas.getValor("dsRazao"));
						// The card holder name is cut to 30 characters because it becomes part of
						// the history text below.
						if (cRazaoCartao.Length > 30)
						{
							cRazaoCartao = cRazaoCartao.Substring(0, 30);
						}

						// The card history uses the authorization code and the row's document
						// number (dscpfcnpj) instead of a name.
						cHist = "VENDA Nº " + idvenda + " " + drc["dsAutorizacao"] + " " + drc["dscpfcnpj"];
						nValor = Convert.ToDecimal(drc["nValorLiquido"]);
						string corigem = "";
						// Only tpConta "1" is a receivable from the card. Every other type is
						// tagged as a payable card origin.
						if (drc["tpConta"].ToString() == "1")
						{
							corigem = "FATCARTAO";
						}
						else
						{
							corigem = "FATCARTAOPAGAR";
						}

						// The side comes from ntpcat as set above: credit for tpConta "2" and "3",
						// debit for every other value.
						incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux, nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, 0, 0, corigem, "", nFornecedor.ToString(), drc["idLancamento"].ToString());
					}

					// Interest counts against the advance base only for sales issued on or after
					// this fixed cutoff date. Older sales keep the full net amount as the base.
					DateTime dDataInicioJuros = Convert.ToDateTime("2023-03-21");
					decimal nJurosCartao;
					nJurosCartao = 0;
					if (!string.IsNullOrEmpty(drc["juros"].ToString()) && Convert.ToDecimal(drc["juros"]) > 1 && Convert.ToDateTime(cvendasmes.getValor("dDataEmissao")) >= dDataInicioJuros)
					{
						nJurosCartao = Convert.ToDecimal(drc["juros"]);
					}

					// Card advance fee = (net - interest) × rate / 100. For example, (500 - 20) ×
					// 2 / 100 = 9.60.
					nValorAntecCartao = (Convert.ToDecimal(drc["nValorLiquido"]) - nJurosCartao) * Convert.ToDecimal(drc["nTaxaAntecip"]) / 100;
					// History for this row's advance, rate and interest entries. cRazaoCartao is
					// empty for refund and cash rows, so only the authorization follows the sale
					// number for those rows.
					cHist = "VENDA Nº " + idvenda + " " + cRazaoCartao + " " + drc["dsAutorizacao"];
					// Declared outside the using block because its values are read after the block
					// ends, in this row's advance, rate and interest steps.
					cParametrosContabeisFinanceiro cparamfin;
					// The financial parameters are loaded for the pair of company and card
					// operator. A cash row has no operator and finds nothing.
					using (cparamfin = new cParametrosContabeisFinanceiro())
					{
						cparamfin.addWhere("idempresa", cvendasmes.getValor("idEmpresa"));
						cparamfin.addWhere("idpessoa", drc["IdOperadora"]);
						cparamfin.Carregar();
					}

					// An empty category is treated as the customer category "CLI". Customer
					// payments post no advance entries and no card rate entries.
					if (cTpCategoria == "")
					{
						cTpCategoria = "CLI";
					}

					// A non-customer operator without financial parameters aborts the whole
					// posting with this message. Nothing is written for the sale.
					if (!cparamfin.temregistro && drc["IdOperadora"].ToString() != "" && cTpCategoria != "CLI")
					{
						// The operator's name is loaded only to build the error message.
						cPessoas cpessoaoperadora;
						using (cpessoaoperadora = new cPessoas())
						{
							cpessoaoperadora.addWhere("idpessoa", drc["IdOperadora"]);
							cpessoaoperadora.Carregar();
						}

						throw new Exception("#Não tem cadastros contabeis financeiros para o pagamento " + cpessoaoperadora.getValorAsString("dsrazao") + ".");
					}

					// The advance fee is posted only outside nSistema 1. Each side throws if its
					// financial account is blank, so a half-configured operator stops the sale.
					if (nValorAntecCartao != 0 && nSistema != 1)
					{
						// The debit provision account is read as text so that a blank value can be
						// detected before it is converted.
						string cContaProvisao = cparamfin.getValor("nContaDebitoProvisao").ToString();
						if (cTpCategoria != "CLI")
						{
							if (cContaProvisao == "")
							{
								throw new Exception("Parametro financeiro 'Conta Debito Provisao' não está cadastrado!");
							}

							// Advance fee debit on the operator's provision debit account, with no
							// auxiliary person.
							nContaContabilSelecionada = Convert.ToInt32(cContaProvisao);
							ccontacontabil.AllClean();
							ccontacontabil.addWhere("idcontacontabil", nContaContabilSelecionada);
							ccontacontabil.Carregar();
							nValor = nValorAntecCartao;
							ntpcat = "D";
							dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
							nValormoeda = 0;
							cclAux = "0";
							incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux, nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, 0, 0, "FATANTECCC", "", null, "");
						}

						// The credit side reuses the cclAux value "0" set for the debit, because
						// both run under the same category check.
						cContaProvisao = cparamfin.getValor("nContaCreditoProvisao").ToString();
						if (cTpCategoria != "CLI")
						{
							if (cContaProvisao == "")
							{
								throw new Exception("Parametro financeiro 'Conta Crédito Provisao' não está cadastrado!");
							}

							nContaContabilSelecionada = Convert.ToInt32(cContaProvisao);
							ccontacontabil.AllClean();
							ccontacontabil.addWhere("idcontacontabil", nContaContabilSelecionada);
							ccontacontabil.Carregar();
							nValor = nValorAntecCartao;
							ntpcat = "C";
							dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
							nValormoeda = 0;
							incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux, nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, 0, 0, "FATANTECCC", "", null, "");
						}
					}

					// Card rate = card amount × nTaxaCC / 100. For example, 1000 × 2.5 / 100 =
					// 25.00.
					decimal nTaxaCartao = Convert.ToDecimal(drc["nValorCartao"]) * (Convert.ToDecimal(drc["nTaxaCC"]) / 100);
					// A rate of 0 or a card amount of 0 posts no rate entries.
					if (nTaxaCartao != 0)
					{
						// For nSistema 1 only the credit side is posted here. Its rate debit comes
						// per item from NTAXACCEMPRESA in the item loop.
						if (nSistema != 1 && cTpCategoria != "CLI")
						{
							// When the operator's debit account is 0 or less, the general nTaxasCC
							// account from the accounting parameters is used instead.
							nContaContabilSelecionada = Convert.ToInt32(cparamfin.getValor("nContaDebitoJuros"));
							if (nContaContabilSelecionada > 0)
							{
								ccontacontabil.AllClean();
								ccontacontabil.addWhere("idcontacontabil", nContaContabilSelecionada);
								ccontacontabil.Carregar();
								nValor = nTaxaCartao;
								// For tpConta "2" the rate sides are inverted, so a returned card
								// reverses the fee.
								if (drc["tpConta"].ToString() == "2")
								{
									ntpcat = "C";
								}
								else
								{
									ntpcat = "D";
								}

								dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
								nValormoeda = 0;
								cclAux = "0";
								incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux, nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, 0, 0, "FATTAXACC", "", null, "");
							}
							else
							{
								// Fallback to the general nTaxasCC account. dscodcontabilmoeda is
								// cleared here, and the cleared value carries into the later rate
								// and interest entries.
								ccontacontabil.AllClean();
								ccontacontabil.addWhere("idcontacontabil", nTaxasCC);
								ccontacontabil.Carregar();
								nValor = nTaxaCartao;
								if (drc["tpConta"].ToString() == "2")
								{
									ntpcat = "C";
								}
								else
								{
									ntpcat = "D";
								}

								nContaContabilSelecionada = nTaxasCC;
								dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
								nValormoeda = 0;
								dscodcontabilmoeda = "";
								cclAux = "0";
								incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux, nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, 0, 0, "FATTAXACC", "", null, "");
							}
						}

						if (cTpCategoria != "CLI")
						{
							// Credit side of the rate, on the operator's interest credit account.
							// A value of 0 or less posts nothing, and there is no fallback account
							// for this side.
							nContaContabilSelecionada = Convert.ToInt32(cparamfin.getValor("nContaCreditoJuros"));
							if (nContaContabilSelecionada > 0)
							{
								ccontacontabil.AllClean();
								ccontacontabil.addWhere("idcontacontabil", nContaContabilSelecionada);
								ccontacontabil.Carregar();
								nValor = nTaxaCartao;
								if (drc["tpConta"].ToString() == "2")
								{
									ntpcat = "D";
								}
								else
								{
									ntpcat = "C";
								}

								dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
								nValormoeda = 0;
								incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux, nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, 0, 0, "FATTAXACC", "", null, "");
							}
						}
					}

					// Any nonzero interest is credited to the operator's provision credit account.
					if (!string.IsNullOrEmpty(drc["juros"].ToString()) && Convert.ToDecimal(drc["juros"]) != 0)
					{
						// Interest is credited even for customer payments, using whatever account
						// the operator lookup returned. cclAux is reset because the earlier
						// payment step may have left a person there.
						nContaContabilSelecionada = cparamfin.getValorAsInt("nContaCreditoProvisao");
						ccontacontabil.AllClean();
						ccontacontabil.addWhere("idcontacontabil", nContaContabilSelecionada);
						ccontacontabil.Carregar();
						nValor = Convert.ToDecimal(drc["juros"]);
						dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
						nValormoeda = 0;
						dscodcontabilmoeda = "";
						cclAux = "0";
						ntpcat = "C";
						incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux, nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, 0, 0, "JUROSFINANCIMANENTO", null, null, "");
						// When interest is 1 or less, a matching debit is also posted, so the pair
						// nets to zero. Interest above 1 is left as a credit because it was
						// removed from the settled total above.
						if (Convert.ToDecimal(drc["juros"]) <= 1)
						{
							ntpcat = "D";
							incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux, nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, 0, 0, "JUROSFINANCIMANENTO", null, null, "");
						}
					}
				}

				// Billed advance is used only with per-currency exchange (solicitarcambio "0") or
				// when faturadotabelacv is "1". The per-currency query groups by the card
				// currency. The other query reports one row, as currency 1.
				if (Convert.ToDecimal(cvendasmes.getValor("nPerAntecVenda")) > 0)
				{
					if (solicitarcambio == "0" || taedfnv == "1")
					{
						// Both queries count only payments whose grouping has no category, which
						// are the customer payments. The transfer part sums item
						// ncomissaorepassemo × nquantidade, per currency in this query and over
						// all items in the other one.
						string sqlAntecipacao = "";
						if (solicitarcambio == "0")
						{
							sqlAntecipacao = "select idmoeda,sum(nvalorliquido) as ValorFaturado, "
								+ "(select sum(ncomissaorepassemo * nquantidade) from vendaitens i "
								+ "where i.idvenda = " + nIdVenda + " and i.idmoeda = c.idmoeda) as ValorRepasse "
								+ "from cartoesdavenda c "
								+ "join agrupamentopagamento ap on ap.idAgrupamentoPagamento = c.idAgrupamentoPagamento "
								+ "and ap.tpCategoria is null "
								+ "where idvenda = " + nIdVenda + " group by idmoeda";
						}
						else
						{
							// An aggregate with no GROUP BY returns one row even when nothing
							// matches. The having count(*) > 0 clause drops that row, so a sale
							// without customer payments posts no advance. The per-currency query
							// needs no such clause, because GROUP BY returns no rows in that case.
							sqlAntecipacao = "select 1 idmoeda,sum(nvalorliquido) as ValorFaturado, "
								+ "(select sum(ncomissaorepassemo * nquantidade) from vendaitens i "
								+ "where i.idvenda = " + nIdVenda + ") as ValorRepasse "
								+ "from cartoesdavenda c "
								+ "join agrupamentopagamento ap on ap.idAgrupamentoPagamento = c.idAgrupamentoPagamento "
								+ "and ap.tpCategoria is null "
								+ "where idvenda = " + nIdVenda + " having count(*) > 0";
						}

						DataTable dtantecipacao = cparamtaed.executaQuerySql(sqlAntecipacao, false);
						cHist = "VENDA Nº " + idvenda + cpessoas.getValor("dsRazao") + " " + cvendasmes.getValor("nNotaFiscal");
						foreach (DataRow dra in dtantecipacao.Rows)
						{
							// Dates go back to the header values because the payment loop replaced
							// them with card dates.
							ddataemissao = cvendasmes.getValor("dDataEmissao").ToString();
							ddatacontabil = cvendasmes.getValor("dDataContabil").ToString();
							// Advance = (billed - transfer) × nPerAntecVenda / 100. For example,
							// (2000 - 400) × 3 / 100 = 48.00.
							nValor = (Convert.ToDecimal(dra["ValorFaturado"]) - Convert.ToDecimal(dra["ValorRepasse"])) * Convert.ToDecimal(cvendasmes.getValor("nPerAntecVenda")) / 100;
							// Each currency row yields a balanced pair: a debit on the
							// interest/other account and a credit on the interest provision credit
							// account. Both carry that row's currency.
							ccontacontabil.AllClean();
							ccontacontabil.WhereClean();
							ccontacontabil.addWhere("idcontacontabil", nContaOutrosJurosCredito);
							ccontacontabil.Carregar();
							ntpcat = "D";
							nContaContabilSelecionada = nContaOutrosJurosCredito;
							dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
							nValormoeda = 0;
							cclAux = "0";
							incluilancamento(cvendasmes, dra["idmoeda"].ToString(), ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux, nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, 0, 0, "FATANTECFATURADO", "", null, "");
							ccontacontabil.AllClean();
							ccontacontabil.WhereClean();
							ccontacontabil.addWhere("idcontacontabil", ncontaJurosProvisaoCredito);
							ccontacontabil.Carregar();
							ntpcat = "C";
							nContaContabilSelecionada = ncontaJurosProvisaoCredito;
							dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
							nValormoeda = 0;
							incluilancamento(cvendasmes, dra["idmoeda"].ToString(), ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux, nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, 0, 0, "FATANTECFATURADO", "", null, "");
						}
					}
				}

				// This is the single-currency advance computed from the sale header. It runs only
				// when neither condition of the billed-advance block holds, so the advance is
				// never posted twice.
				if (nValorAntecipacao > 0 && solicitarcambio != "0" && taedfnv != "1")
				{
					cHist = "VENDA Nº " + idvenda + cpessoas.getValor("dsRazao") + " " + cvendasmes.getValor("nNotaFiscal");
					ddataemissao = cvendasmes.getValor("dDataEmissao").ToString();
					ddatacontabil = cvendasmes.getValor("dDataContabil").ToString();
					ccontacontabil.AllClean();
					ccontacontabil.WhereClean();
					ccontacontabil.addWhere("idcontacontabil", nContaOutrosJurosCredito);
					ccontacontabil.Carregar();
					nValor = nValorAntecipacao;
					ntpcat = "D";
					nContaContabilSelecionada = nContaOutrosJurosCredito;
					dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
					nValormoeda = 0;
					cclAux = "0";
					// The currency is fixed at 1, which fits this block's condition that
					// solicitarcambio is not "0".
					incluilancamento(cvendasmes, "1", ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux, nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, 0, 0, "FATANTECFATURADO", "", null, "");
					ccontacontabil.AllClean();
					ccontacontabil.WhereClean();
					ccontacontabil.addWhere("idcontacontabil", ncontaJurosProvisaoCredito);
					ccontacontabil.Carregar();
					nValor = nValorAntecipacao;
					ntpcat = "C";
					nContaContabilSelecionada = ncontaJurosProvisaoCredito;
					dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
					nValormoeda = 0;
					incluilancamento(cvendasmes, "1", ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux, nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, 0, 0, "FATANTECFATURADO", "", null, "");
				}
			}

			// Sale-wide accumulators filled by the item loop and read only by the sale-level block
			// at the end: discount total, transfer commission, item totals and RAV.
			decimal nDesconto;
			nDesconto = 0;
			decimal nDifMoeda;
			nDifMoeda = 0;
			decimal nTotaItem;
			nTotaItem = 0;
			decimal vmValorPedido;
			vmValorPedido = 0;
			if (iditemalterado > 0)
			{
				// The old entries of the changed item are removed before it is posted again.
				// Without this, a repost would double every entry of that item.
				clanct.deletaLancamento(idvenda, false, iditemalterado);
			}

			// Currency goes back to 1 before the items. Each item sets its own currency again when
			// solicitarcambio is "0".
			dmoeda = "1";
			// Per-item working amounts. They are declared outside the loop, so any amount that is
			// not reset at the top of an item keeps the previous item's value.
			decimal nPagodircciIP;
			nPagodircciIP = 0;
			decimal nTotalNet;
			nTotalNet = 0;
			decimal nSaldoItemExtra;
			nSaldoItemExtra = 0;
			decimal nSaldoItemFaturado;
			nSaldoItemFaturado = 0;
			decimal nGuiaMO;
			nGuiaMO = 0;
			decimal ntaxaprovisao;
			ntaxaprovisao = 0;
			decimal nValorEstacionamentoMO;
			nValorEstacionamentoMO = 0;
			decimal nValorIPItem;
			nValorIPItem = 0;
			decimal nAdicionalSLucro;
			nAdicionalSLucro = 0;
			decimal vres;
			vres = 0;
			decimal vpark;
			vpark = 0;
			// Issuer user and permission helpers, created without the transaction. They are
			// reloaded for each item in the nSistema != 1 branch to find the issuer's own expense
			// account.
			cUsuario cuEmissoraUsu = new cUsuario();
			cUsuarioPermissoes cupEmissoraUsu = new cUsuarioPermissoes();
			int idUnidadeEmissoraUsu = 0;
			// The unit defaults to the sale company. Each item then overwrites it with its
			// IDUNIDADE, or with 0 when that column is blank, before any item entry uses it.
			if (!string.IsNullOrEmpty(cvendasmes.getValor("idEmpresa").ToString()))
			{
				idUnidadeEmissoraUsu = Convert.ToInt32(cvendasmes.getValor("idEmpresa").ToString());
			}
			int idItem = 0;
			cvenditens.AllClean();
			cvenditens.addWhere("idvenda", idvenda);
			// For a single-item repost, only that item is loaded, which also limits the loop to
			// it.
			if (iditemalterado != 0)
			{
				cvenditens.addWhere("IDITEM", iditemalterado);
			}

			cvenditens.Carregar();
			// The loop walks this table. The single-item check inside it reads IDITEM from the
			// helper's loaded record rather than from the row, which matches because the query was
			// filtered to that item.
			DataTable dtvenditens = cvenditens.getTodosRegistros(false);
			decimal ndiferenca2;
			ndiferenca2 = 0;
			int dutilizcambiodarepassedoitem;
			dutilizcambiodarepassedoitem = 1;
			foreach (DataRow dr in dtvenditens.Rows)
			{
				if (dr["TIPOVENDA"].ToString() != "REEMBOLSO")
				{
					// Reimbursement items are skipped. When a single item is requested, only that
					// item is posted.
					if (iditemalterado <= 0 || iditemalterado == cvenditens.getValorAsInt("IDITEM"))
					{
						// From here on, cpessoas holds the item's supplier rather than the
						// customer.
						cpessoas.AllClean();
						cpessoas.addWhere("idPessoa", dr["idFornecedor"]);
						cpessoas.Carregar();
						dmoeda = "1";
						if (solicitarcambio == "0")
						{
							dmoeda = dr["IDMOEDA"].ToString();
						}

						idUnidadeEmissoraUsu = 0;
						if (!string.IsNullOrEmpty(dr["IDUNIDADE"].ToString()))
						{
							idUnidadeEmissoraUsu = Convert.ToInt32(dr["IDUNIDADE"]);
						}

						// idItem is passed with every entry for this item. Sale-level entries pass
						// 0 instead.
						idItem = Convert.ToInt32(dr["IDITEM"]);
						// NVALORDESCONTO is per unit; it is multiplied by the quantity when it is
						// summed into nDesconto below.
						decimal ndescontos = Convert.ToDecimal(dr["NVALORDESCONTO"].ToString());
						decimal npagodireto = Convert.ToDecimal(dr["NPAGODIRETO"].ToString());
						decimal ncomissaoemp = Convert.ToDecimal(dr["NCOMISSAOEMPRESA"].ToString());
						// Transfer commission is net of RAV, and both are multiplied by the
						// quantity. For example, quantity 2, commission 50 and RAV 10 give (50 ×
						// 2) - (10 × 2) = 80 and nrav = 20. These accumulate into nDifMoeda and
						// vmValorPedido for the totals at the end.
						decimal ncomissaorepasse = Convert.ToDecimal(dr["NCOMISSAOREPASSE"]) * Convert.ToInt16(dr["NQUANTIDADE"].ToString());
						ncomissaorepasse -= Convert.ToDecimal(dr["NRAV"]) * Convert.ToInt16(dr["NQUANTIDADE"].ToString());
						decimal nrav = Convert.ToDecimal(dr["NRAV"]) * Convert.ToInt16(dr["NQUANTIDADE"].ToString());
						nDifMoeda += ncomissaorepasse;
						vmValorPedido += nrav;
						// The exchange difference, extra profit, expense, gift and bonus amounts
						// are item totals and are used as read. The promoter, commercial and
						// emissor commissions are per unit and are multiplied by the quantity.
						decimal ndifcamb = Convert.ToDecimal(dr["NDIFERENCACAMBIO"].ToString());
						decimal nadiclucro = Convert.ToDecimal(dr["NADICLUCRO"].ToString());
						decimal nadicdespesa = Convert.ToDecimal(dr["NADICDESPESA"].ToString());
						decimal nadicbrindes = Convert.ToDecimal(dr["NADICBRINDES"].ToString());
						decimal nadicPromotor = Convert.ToDecimal(dr["NCOMISSAOPROMOTOR"]) * Convert.ToInt16(dr["NQUANTIDADE"].ToString());
						decimal ncomerciorav = Convert.ToDecimal(dr["NCOMISSAOCOMERCIAL"]) * Convert.ToInt16(dr["NQUANTIDADE"].ToString());
						decimal nadicbonus = Convert.ToDecimal(dr["NADICBONUS"].ToString());
						// Bonuses accumulate across items and are posted once per sale at the end,
						// but only when nSistema is 0 and faturadotabelacv is not "1".
						ndiferenca2 += nadicbonus;
						decimal nemissor = Convert.ToDecimal(dr["NCOMISSAOEMISSOR"].ToString()) * Convert.ToInt16(dr["NQUANTIDADE"].ToString());
						decimal ntaxairrf = Convert.ToDecimal(dr["NVALORIRRF"].ToString());
						// A blank IOF column counts as 0 and posts nothing.
						decimal ntaxaiof = !string.IsNullOrEmpty(dr["NVALORIOF"].ToString()) ? Convert.ToDecimal(dr["NVALORIOF"].ToString()) : 0;
						// These per-item amounts are reset for each item. ntaxaprovisao, vpark and
						// vres are not reset, so an empty column keeps the value of the previous
						// item.
						nPagodircciIP = 0;
						nGuiaMO = 0;
						nValorEstacionamentoMO = 0;
						nSaldoItemExtra = 0;
						// Extra profit is read without a blank check, unlike the optional columns
						// that follow.
						nAdicionalSLucro = Convert.ToDecimal(dr["NADICEXTRASLUCRO"].ToString());
						if (!string.IsNullOrEmpty(dr["NPAGOCCCREDITO"].ToString()))
						{
							nPagodircciIP = Convert.ToDecimal(dr["NPAGOCCCREDITO"].ToString());
						}

						// Direct payments on the item are added to the settled total that the
						// payment loop started. On a single-item repost the payment loop is
						// skipped, but so are the sale-level totals that read this value.
						nPagoFatura += npagodireto;
						nValorIPItem = Convert.ToDecimal(dr["NTOTALITEM"].ToString());
						nTotaItem += nValorIPItem;
						// Quantity goes through Convert.ToInt16, so a value above 32767 throws
						// OverflowException. Example: a unit discount of 15 with quantity 2 adds
						// 30 to nDesconto.
						nDesconto += ndescontos * Convert.ToInt16(dr["NQUANTIDADE"].ToString());
						// NTOTALNET is the amount the item's FATPAGARITEM entry posts on the
						// supplier account.
						nTotalNet = Convert.ToDecimal(dr["NTOTALNET"].ToString());
						ntpcat = "";
						nValor = 0;
						if (!string.IsNullOrEmpty(dr["VLGUIA"].ToString()))
						{
							nGuiaMO = Convert.ToDecimal(dr["VLGUIA"].ToString());
						}

						if (!string.IsNullOrEmpty(dr["VLESTACIONAMENTO"].ToString()))
						{
							nValorEstacionamentoMO = Convert.ToDecimal(dr["VLESTACIONAMENTO"].ToString());
						}

						if (!string.IsNullOrEmpty(dr["NTAXAPROVISAO"].ToString()))
						{
							ntaxaprovisao = Convert.ToDecimal(dr["NTAXAPROVISAO"].ToString());
						}

						if (!string.IsNullOrEmpty(dr["VLPARADA"].ToString()))
						{
							vpark = Convert.ToDecimal(dr["VLPARADA"].ToString());
						}

						if (!string.IsNullOrEmpty(dr["VLRESGATE"].ToString()))
						{
							vres = Convert.ToDecimal(dr["VLRESGATE"].ToString());
						}

						// The customer name is cut to 20 characters to keep item histories short.
						// The cut applies to all later items too.
						if (cNomeCliente.Length > 20)
						{
							cNomeCliente = cNomeCliente.Substring(0, 20);
						}

						nValormoeda = 0;
						dscodcontabilmoeda = "0";
						cHist = "VENDA Nº " + idvenda + "-" + dr["Idseqitens"] + ", " + cNomeCliente;
						cHistItem = "";
						// For nSistema 1, the item's reservation date and presentation date are
						// used. Otherwise the sale's issue date and accounting date are used.
						if (nSistema == 1)
						{
							ddataemissao = dr["ddatareserva"].ToString();
							ddatacontabil = dr["DATAAPRESENTACAO"].ToString();
						}
						else
						{
							ddataemissao = cvendasmes.getValor("dDataEmissao").ToString();
							ddatacontabil = cvendasmes.getValor("dDataContabil").ToString();
						}

						if (nSistema == 1)
						{
							// Per-item advance and card rate for nSistema 1 are multiplied by
							// quantity. For example, 3.50 × 4 = 14.00.
							nValor = Convert.ToDecimal(dr["NTAXAANTECCCEMPRESA"].ToString()) * Convert.ToInt32(dr["NQUANTIDADE"].ToString());
							// The nSistema 1 advance fee is a balanced pair: a debit on the
							// interest/other account and a credit on the interest provision credit
							// account. Both are tagged with the item and its unit.
							if (nValor != 0)
							{
								nContaContabilSelecionada = nContaOutrosJurosCredito;
								ccontacontabil.AllClean();
								ccontacontabil.addWhere("idcontacontabil", nContaContabilSelecionada);
								ccontacontabil.Carregar();
								ntpcat = "D";
								dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
								nValormoeda = 0;
								cclAux = "0";
								incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux, nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, idUnidadeEmissoraUsu, idItem, "FATANTECCC", null, null, "");
								nContaContabilSelecionada = ncontaJurosProvisaoCredito;
								ccontacontabil.AllClean();
								ccontacontabil.addWhere("idcontacontabil", nContaContabilSelecionada);
								ccontacontabil.Carregar();
								ntpcat = "C";
								dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
								nValormoeda = 0;
								cclAux = "0";
								incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux, nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, idUnidadeEmissoraUsu, idItem, "FATANTECCC", null, null, "");
							}

							// The nSistema 1 card rate posts only a debit on nTaxasCC; no credit
							// is posted in this step.
							nValor = Convert.ToDecimal(dr["NTAXACCEMPRESA"].ToString()) * Convert.ToInt32(dr["NQUANTIDADE"].ToString());
							if (nValor != 0)
							{
								nContaContabilSelecionada = nTaxasCC;
								ccontacontabil.AllClean();
								ccontacontabil.addWhere("idcontacontabil", nContaContabilSelecionada);
								ccontacontabil.Carregar();
								ntpcat = "D";
								dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
								nValormoeda = 0;
								dscodcontabilmoeda = "";
								cclAux = "0";
								incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux, nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, idUnidadeEmissoraUsu, idItem, "FATTAXACC", null, null, "");
							}

							// nValor starts as the whole provision. It is replaced by the partner
							// share when the split below applies.
							nValor = ntaxaprovisao;
							if (ntaxaprovisao != 0)
							{
								decimal nTaxaProvisaoTodasParceiras;
								nTaxaProvisaoTodasParceiras = 0;
								cparamsContabeisTaxasProvisao.AllClean();
								cparamsContabeisTaxasProvisao.addWhere("IdUnidade", dr["IDUNIDADE"].ToString());
								cparamsContabeisTaxasProvisao.Carregar();
								// For reservations on or after a fixed cutoff, with a global rate
								// set, part of the provision goes to the "all partners" accounts.
								// That part is item total × rate / 100, rounded to 2 places. For
								// example, 1200 × 1.5 / 100 = 18.00.
								if (ntaxaprovisaorecep > 0 && Convert.ToDateTime(dr["ddatareserva"].ToString()) >= Convert.ToDateTime("2025-03-01"))
								{
									nValor = Math.Round((Convert.ToDecimal(dr["NTOTALITEM"]) * ntaxaprovisaorecep / 100), 2);
									nTaxaProvisaoTodasParceiras = nValor;
									if (!string.IsNullOrEmpty(cparamsContabeisTaxasProvisao.getValor("nContaProvisaoDebitoRecepTodas").ToString()))
									{
										// When the debit parameter is blank,
										// nContaContabilSelecionada keeps whatever account the
										// previous step selected.
										nContaContabilSelecionada = Convert.ToInt32(cparamsContabeisTaxasProvisao.getValor("nContaProvisaoDebitoRecepTodas"));
									}

									ccontacontabil.AllClean();
									ccontacontabil.addWhere("idcontacontabil", nContaContabilSelecionada);
									ccontacontabil.Carregar();
									ntpcat = "D";
									dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
									nValormoeda = 0;
									dscodcontabilmoeda = "";
									cclAux = "0";
									incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux, nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, idUnidadeEmissoraUsu, idItem, "TAXAPROVISAOTODAS", null, null, "");
									// The account is reset to 0 before reading the credit
									// parameter. A blank parameter then posts to account 0 instead
									// of reusing the debit account.
									nContaContabilSelecionada = 0;
									if (!string.IsNullOrEmpty(cparamsContabeisTaxasProvisao.getValor("nContaProvisaoCreditoRecepTodas").ToString()))
									{
										nContaContabilSelecionada = Convert.ToInt32(cparamsContabeisTaxasProvisao.getValor("nContaProvisaoCreditoRecepTodas"));
									}

									ccontacontabil.AllClean();
									ccontacontabil.addWhere("idcontacontabil", nContaContabilSelecionada);
									ccontacontabil.Carregar();
									ntpcat = "C";
									dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
									nValormoeda = 0;
									dscodcontabilmoeda = "";
									cclAux = "0";
									incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux, nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, idUnidadeEmissoraUsu, idItem, "TAXAPROVISAOTODAS", null, null, "");
								}

								// The remainder of the provision goes to the regular accounts. For
								// example, a provision of 30 with 18 already posted leaves 12.
								// When the cutoff does not apply, the whole provision goes here.
								nValor = ntaxaprovisao - nTaxaProvisaoTodasParceiras;
								if (nValor != 0)
								{
									// If the debit parameter is blank, the account from the
									// previous step stays selected.
									if (!string.IsNullOrEmpty(cparamsContabeisTaxasProvisao.getValor("nContaProvisaoDebitoRecep").ToString()))
									{
										nContaContabilSelecionada = Convert.ToInt32(cparamsContabeisTaxasProvisao.getValor("nContaProvisaoDebitoRecep"));
									}

									ccontacontabil.AllClean();
									ccontacontabil.addWhere("idcontacontabil", nContaContabilSelecionada);
									ccontacontabil.Carregar();
									ntpcat = "D";
									dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
									nValormoeda = 0;
									dscodcontabilmoeda = "";
									cclAux = "0";
									incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux, nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, idUnidadeEmissoraUsu, idItem, "TAXAPROVISAO", null, null, "");
									nContaContabilSelecionada = 0;
									if (!string.IsNullOrEmpty(cparamsContabeisTaxasProvisao.getValor("nContaProvisaoCreditoRecep").ToString()))
									{
										nContaContabilSelecionada = Convert.ToInt32(cparamsContabeisTaxasProvisao.getValor("nContaProvisaoCreditoRecep"));
									}

									ccontacontabil.AllClean();
									ccontacontabil.addWhere("idcontacontabil", nContaContabilSelecionada);
									ccontacontabil.Carregar();
									ntpcat = "C";
									dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
									nValormoeda = 0;
									dscodcontabilmoeda = "";
									cclAux = "0";
									incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux, nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, idUnidadeEmissoraUsu, idItem, "TAXAPROVISAO", null, null, "");
								}
							}
						}

						if (nSistema == 1)
						{
							// The service's ledger account receives the item's revenue.
							int idservico = Convert.ToInt32(dr["IdServico"]);
							cservicos.AllClean();
							cservicos.addWhere("idservico", idservico);
							cservicos.Carregar();
							nContaContabilSelecionada = Convert.ToInt32(cservicos.getValor("nContaCon"));
							cclAux = "0";
							ccontacontabil.AllClean();
							ccontacontabil.addWhere("idcontacontabil", nContaContabilSelecionada);
							ccontacontabil.Carregar();
							if (ccontacontabil.getValor("flexterno").ToString() == "1")
							{
								cclAux = dr["IDFORNECEDOR"].ToString();
							}

							dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
							// For categories "A" and "H", revenue is the company commission times
							// quantity. Otherwise it is the margin: total - net - guide - parking
							// - stop - rescue. For example, 1000 - 800 - 50 - 20 - 10 - 0 =
							// 120.00.
							if (cservicos.getValorAsString("dsCateg") == "A" || cservicos.getValorAsString("dsCateg") == "H")
							{
								// Example for categories A and H: a commission of 40 with quantity
								// 3 gives 120.00.
								nValor = Math.Round(ncomissaoemp * Convert.ToInt16(dr["NQUANTIDADE"].ToString()), 2);
							}
							else
							{
								nValor = Math.Round(nValorIPItem - nTotalNet - nGuiaMO - nValorEstacionamentoMO - vpark - vres, 2);
							}

							ntpcat = "C";
							// A negative amount is posted as its absolute value on the opposite
							// side. The same rule is used throughout, because entries carry only
							// positive values.
							if (nValor < 0)
							{
								nValor *= -1;
								ntpcat = "D";
							}

							// A result of zero posts no revenue entry; the supplier entry below
							// still runs.
							if (nValor != 0)
							{
								incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux, nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, idUnidadeEmissoraUsu, idItem, "FATCOMISSAOITEM", dr["IDESCALA"].ToString(), null, "");
							}

							if (flcontabilibarpessoas == 1)
							{
								// Supplier payable for the item's net, with the supplier as
								// auxiliary. For example, a net of -50 is posted as a debit of 50.
								nValor = nTotalNet;
								ntpcat = "C";
								if (nTotalNet < 0)
								{
									ntpcat = "D";
									nValor *= -1;
								}

								// The item's open balance is its total minus the amount paid by
								// card. For example, 1000 - 300 = 700 is debited to the customer
								// below.
								nSaldoItemExtra = nValorIPItem - nPagodircciIP;
								// Both balances are computed only here. With person-level
								// accounting off they stay 0, and the receivable entries below do
								// not run.
								nSaldoItemFaturado = nValorIPItem - nPagodircciIP;
								cclAux = dr["IDFORNECEDOR"].ToString();
								ccontacontabil.AllClean();
								ccontacontabil.addWhere("idcontacontabil", nFornecedor);
								ccontacontabil.Carregar();
								nContaContabilSelecionada = nFornecedor;
								dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
								incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux, nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, idUnidadeEmissoraUsu, idItem, "FATPAGARITEM", dr["IDESCALA"].ToString(), null, "");
							}
						}

						// Billed items debit the customer account with the customer as auxiliary.
						// EXTRA items use the same account but with the item's issuer as
						// auxiliary.
						if (nSistema == 1 && nSaldoItemFaturado > 0 && dr["TIPOVENDA"].ToString() == "FATURADO" && flcontabilibarpessoas == 1)
						{
							// Uses the customer account code captured at the start (cnomecontab)
							// without reloading the account.
							cHist = "VENDA Nº " + idvenda + "-" + dr["Idseqitens"] + ", " + cNomeCliente + ",FATURADO";
							nContaContabilSelecionada = nCliente;
							dscodcontabil = cnomecontab;
							ntpcat = "D";
							nValor = nSaldoItemFaturado;
							cclAux = cvendasmes.getValor("idCliente").ToString();
							dscodcontabilmoeda = "0";
							incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux, nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, idUnidadeEmissoraUsu, idItem, "RECEBERFATURADO", null, null, "");
						}

						if (nSistema == 1 && nSaldoItemExtra > 0 && dr["TIPOVENDA"].ToString() == "EXTRA" && flcontabilibarpessoas == 1)
						{
							cHist = "VENDA Nº " + idvenda + "-" + dr["Idseqitens"] + ", " + cNomeCliente + ",EXTRA";
							nValor = nSaldoItemExtra;
							ntpcat = "D";
							// The EXTRA receivable names the item's issuer, not the customer, as
							// the person on the customer account.
							cclAux = dr["idEmissorItem"].ToString();
							ccontacontabil.AllClean();
							ccontacontabil.addWhere("idcontacontabil", nCliente);
							ccontacontabil.Carregar();
							nContaContabilSelecionada = nCliente;
							dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
							incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux, nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, idUnidadeEmissoraUsu, idItem, "RECEBEREXTRA", null, null, "");
						}

						if (nSistema == 1 && ncomissaorepasse != 0)
						{
							cHist = "VENDA Nº " + idvenda + "-" + dr["Idseqitens"].ToString() + ", COMISSAO REPASSE";
							// Transfer commission for nSistema 1 settles against cash, cheques or
							// the customer. Cash is used only when the sale was paid in cash with
							// no store credit and the cash option is off. Cheques are used when
							// pre-dated cheques were used with no store credit.
							if (Convert.ToDecimal(cvendasmes.getValor("nPagoDinheiro")) > 0 && Convert.ToDecimal(cvendasmes.getValor("nPagoCreditoLoja")) == 0 && Convert.ToInt32(cparamcont.getValor("dsGerarContasPagoDinheiro")) == 0)
							{
								nContaContabilSelecionada = nCaixa;
							}
							else if (Convert.ToDecimal(cvendasmes.getValor("nPagoChequesPre")) > 0 && Convert.ToDecimal(cvendasmes.getValor("nPagoCreditoLoja")) == 0)
							{
								nContaContabilSelecionada = nCheque;
							}
							else
							{
								nContaContabilSelecionada = nCliente;
							}

							cclAux = "0";
							ccontacontabil.AllClean();
							ccontacontabil.addWhere("idcontacontabil", nContaContabilSelecionada);
							ccontacontabil.Carregar();
							if (ccontacontabil.getValor("flexterno").ToString() == "1")
							{
								cclAux = cvendasmes.getValor("idCliente").ToString();
							}

							dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
							nValormoeda = 0;
							// A commission of 80 credits the settlement account by 80 and, below,
							// debits the transfer account by 80. A commission of -80 posts both
							// sides the other way round.
							nValor = ncomissaorepasse;
							ntpcat = "C";
							if (ncomissaorepasse < 0)
							{
								nValor = ncomissaorepasse * -1;
								ntpcat = "D";
							}

							if (flcontabilibarpessoas == 1)
							{
								incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux, nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, idUnidadeEmissoraUsu, idItem, "FATPAGARREPASSE", null, null, "");
							}

							// The transfer account entry uses a shorter history and is posted even
							// when person-level accounting is off.
							cHist = "VENDA Nº " + idvenda + "-" + dr["Idseqitens"];
							cclAux = "0";
							nContaContabilSelecionada = repasseForCre;
							ccontacontabil.AllClean();
							ccontacontabil.addWhere("idcontacontabil", nContaContabilSelecionada);
							ccontacontabil.Carregar();
							cclAux = "0";
							dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
							nValormoeda = 0;
							nValor = ncomissaorepasse;
							ntpcat = "D";
							if (ncomissaorepasse < 0)
							{
								nValor = ncomissaorepasse * -1;
								ntpcat = "C";
							}

							incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux, nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, idUnidadeEmissoraUsu, idItem, "FATPAGARREPASSE", null, null, "");
						}

						// Guide and parking are credited to the supplier account, with the guide
						// or the driver as auxiliary. Only positive values are posted.
						if (nGuiaMO > 0 && flcontabilibarpessoas == 1)
						{
							cHist = "VENDA Nº " + idvenda + "-" + dr["Idseqitens"] + ",GUIA";
							nValor = nGuiaMO;
							ntpcat = "C";
							cclAux = dr["IDGUIA"].ToString();
							ccontacontabil.AllClean();
							ccontacontabil.addWhere("idcontacontabil", nFornecedor);
							ccontacontabil.Carregar();
							nContaContabilSelecionada = nFornecedor;
							dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
							incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux, nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, idUnidadeEmissoraUsu, idItem, "FATPAGARGUIA", null, null, "");
						}

						if (nValorEstacionamentoMO > 0 && flcontabilibarpessoas == 1)
						{
							cHist = "VENDA Nº " + idvenda + "-" + dr["Idseqitens"] + ",ESTACIONAMENTO";
							nValor = nValorEstacionamentoMO;
							ntpcat = "C";
							cclAux = dr["IDMOTORISTA"].ToString();
							ccontacontabil.AllClean();
							ccontacontabil.addWhere("idcontacontabil", nFornecedor);
							ccontacontabil.Carregar();
							nContaContabilSelecionada = nFornecedor;
							dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
							incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux, nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, idUnidadeEmissoraUsu, idItem, "FATPAGARESTACIONAMENTO", null, null, "");
						}

						// The steps from here to the end of this block run outside nSistema 1:
						// supplier payable, expense, gifts, service revenue, integration
						// difference, exchange difference and additional profit.
						if (nSistema != 1)
						{
							if (flcontabilibarpessoas == 1)
							{
								ntpcat = "C";
								nValor = nTotalNet;
								// As in the nSistema 1 branch, a negative net is posted as a
								// positive value on the other side.
								if (nTotalNet < 0)
								{
									ntpcat = "D";
									nValor *= -1;
								}

								cclAux = dr["IDFORNECEDOR"].ToString();
								ccontacontabil.AllClean();
								ccontacontabil.addWhere("idcontacontabil", nFornecedor);
								ccontacontabil.Carregar();
								nContaContabilSelecionada = nFornecedor;
								dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
								incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux, nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, idUnidadeEmissoraUsu, idItem, "FATPAGARITEM", null, null, "");
							}

							// Commission is per unit times quantity. For example, 25 × 3 = 75.
							decimal valcomis = ncomissaoemp * Convert.ToInt16(dr["NQUANTIDADE"].ToString());
							// The issuer's user is found by person id, and that user's permissions
							// can hold an expense account of its own (ncontaadicionais).
							cuEmissoraUsu.AllClean();
							cuEmissoraUsu.addWhere("idpessoa", cvendasmes.getValor("idEmissor"));
							cuEmissoraUsu.Carregar();
							cupEmissoraUsu.AllClean();
							cupEmissoraUsu.addWhere("idusuario", cuEmissoraUsu.getValor("idusuario"));
							cupEmissoraUsu.Carregar();
							if (nadicdespesa != 0)
							{
								cHist = "VENDA Nº " + idvenda + "-" + dr["Idseqitens"] + ", " + cNomeCliente;
								// Expense account order: the issuer's own account, then
								// nAdicDespesaEmissor, then the general expense account when both
								// are 0.
								nContaContabilSelecionada = cupEmissoraUsu.getValorAsInt("ncontaadicionais");
								// Example: with an issuer account of 0, nAdicDespesaEmissor 30
								// selects 30. With both set to 0, nAdicDespesaGeral selects its
								// own account.
								if (nContaContabilSelecionada == 0)
								{
									nContaContabilSelecionada = nDespesaEmissor;
								}

								if (nDespesaEmissor == 0 && nContaContabilSelecionada == 0)
								{
									nContaContabilSelecionada = nAdicDespesaGeral;
								}

								cclAux = "0";
								ccontacontabil.AllClean();
								ccontacontabil.addWhere("idcontacontabil", nContaContabilSelecionada);
								ccontacontabil.Carregar();
								if (ccontacontabil.getValor("flexterno").ToString() == "1")
								{
									cclAux = cvendasmes.getValor("idEmissor").ToString();
								}

								dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
								nValormoeda = 0;
								// The expense is credited when positive and debited when negative,
								// with the issuer as auxiliary on an external account.
								nValor = nadicdespesa;
								ntpcat = "C";
								if (nValor < 0)
								{
									nValor = nadicdespesa * -1;
									ntpcat = "D";
								}

								incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux, nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, idUnidadeEmissoraUsu, idItem, "ADICDESPESA", null, null, "");
							}

							if (nadicbrindes != 0)
							{
								cHist = "VENDA Nº " + idvenda + "-" + dr["Idseqitens"] + ", " + cNomeCliente;
								// Gifts use the nBrindes account, with the issuer as auxiliary
								// when the account is external.
								nContaContabilSelecionada = nCatBrinde;
								cclAux = "0";
								ccontacontabil.AllClean();
								ccontacontabil.addWhere("idcontacontabil", nCatBrinde);
								ccontacontabil.Carregar();
								if (ccontacontabil.getValor("flexterno").ToString() == "1")
								{
									cclAux = cvendasmes.getValor("idEmissor").ToString();
								}

								dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
								nValormoeda = 0;
								nValor = nadicbrindes;
								ntpcat = "C";
								if (nadicbrindes < 0)
								{
									nValor = nadicbrindes * -1;
									ntpcat = "D";
								}

								incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux.ToString(), nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, idUnidadeEmissoraUsu, idItem, "ADICBRINDES", null, null, "");
							}

							int idservico = Convert.ToInt32(dr["IdServico"]);
							cservicos.AllClean();
							cservicos.addWhere("idservico", idservico);
							cservicos.Carregar();
							// The revenue account of the service is loaded when there is
							// commission, extra profit or an integration difference. The entries
							// below reuse it.
							if (valcomis != 0 || nAdicionalSLucro != 0 || dncambio != 0)
							{
								cHist = "VENDA Nº " + idvenda + "-" + dr["Idseqitens"] + ", " + cNomeCliente;
								// Commission revenue goes to the service's account, with the
								// supplier as auxiliary when the account is external. The
								// supplier's name replaces the customer's name in the history.
								nContaContabilSelecionada = Convert.ToInt32(cservicos.getValor("nContaCon"));
								cclAux = "0";
								ccontacontabil.AllClean();
								ccontacontabil.addWhere("idcontacontabil", nContaContabilSelecionada);
								ccontacontabil.Carregar();
								if (ccontacontabil.getValor("flexterno").ToString() == "1")
								{
									cclAux = dr["IDFORNECEDOR"].ToString();
								}

								dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
								nValormoeda = 0;
								// valcomis can be 0 here when only extra profit or the integration
								// difference started this block. The commission entry below is
								// still posted, as a credit of 0.
								nValor = valcomis;
								ntpcat = "C";
								if (valcomis < 0)
								{
									nValor = valcomis * -1;
									ntpcat = "D";
								}

								// Supplier loaded without the transaction, only for its name.
								cPessoas cpessoasfornecedor = new cPessoas();
								cpessoasfornecedor.addWhere("idPessoa", dr["IDFORNECEDOR"].ToString());
								cpessoasfornecedor.Carregar();
								cHist = "VENDA Nº " + idvenda + "-" + dr["Idseqitens"] + " " + cpessoasfornecedor.getValorAsString("dsRazao");
								incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux.ToString(), nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, idUnidadeEmissoraUsu, idItem, "COMISSAOFORNECEDOR", null, null, "");
								// The sale-level integration difference is posted only once. The
								// flag is set to 2 after the first item, and the entry carries
								// item 0 and currency 1.
								if (dncambio != 0 && dutilizcambiodarepassedoitem == 1)
								{
									cHist = "VENDA Nº " + idvenda + "-" + dr["Idseqitens"] + ", DIFERENCA INTEGRACAO";
									nValormoeda = 0;
									nValor = dncambio;
									ntpcat = "D";
									if (dncambio < 0)
									{
										nValor = dncambio * -1;
										ntpcat = "C";
									}

									// Uses currency 1 and item 0 because the difference belongs to
									// the sale rather than to this item. It still goes on this
									// item's service account.
									incluilancamento(cvendasmes, "1", ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux.ToString(), nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, idUnidadeEmissoraUsu, 0, "DIFERENCAVENDA", null, null, "");
									dutilizcambiodarepassedoitem = 2;
								}

								if (nAdicionalSLucro != 0)
								{
									// Extra profit is posted on the same service account as the
									// commission.
									cHist = "VENDA Nº " + idvenda + "-" + dr["Idseqitens"] + ", EXTRAS";
									nValor = nAdicionalSLucro;
									nValormoeda = 0;
									ntpcat = "C";
									if (nAdicionalSLucro < 0)
									{
										nValor = nAdicionalSLucro * -1;
										ntpcat = "D";
									}

									incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux.ToString(), nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, idUnidadeEmissoraUsu, idItem, "ADICEXTRALUCRO", null, null, "");
								}
							}

							if (ndifcamb != 0)
							{
								// The exchange account comes from nDifCambiodaVenda and is 0 when
								// that parameter was blank.
								nContaContabilSelecionada = nDifCambio;
								cclAux = "0";
								ccontacontabil.AllClean();
								ccontacontabil.addWhere("idcontacontabil", nContaContabilSelecionada);
								ccontacontabil.Carregar();
								if (ccontacontabil.getValor("flexterno").ToString() == "1")
								{
									cclAux = dr["IDFORNECEDOR"].ToString();
								}

								dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
								nValormoeda = 0;
								nValor = ndifcamb;
								ntpcat = "C";
								if (ndifcamb < 0)
								{
									nValor = ndifcamb * -1;
									ntpcat = "D";
								}

								cHist = "VENDA Nº " + idvenda + "-" + dr["Idseqitens"] + ", DIFERENCA CAMBIO DA VENDA";
								incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux.ToString(), nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, idUnidadeEmissoraUsu, idItem, "DIFERENCIACAMBIO", null, null, "");
							}

							if (nadiclucro != 0)
							{
								// Additional profit goes to nContaOutrosAdic (0 when blank), with
								// the supplier as auxiliary when the account is external.
								nContaContabilSelecionada = nOutrasAdicionais;
								cclAux = "0";
								ccontacontabil.AllClean();
								ccontacontabil.addWhere("idcontacontabil", nContaContabilSelecionada);
								ccontacontabil.Carregar();
								if (ccontacontabil.getValor("flexterno").ToString() == "1")
								{
									cclAux = dr["IDFORNECEDOR"].ToString();
								}

								dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
								nValormoeda = 0;
								nValor = nadiclucro;
								ntpcat = "C";
								if (nadiclucro < 0)
								{
									nValor = nadiclucro * -1;
									ntpcat = "D";
								}

								cHist = "VENDA Nº " + idvenda + "-" + dr["Idseqitens"].ToString() + ", ADICIONAL ";
								incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux.ToString(), nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, idUnidadeEmissoraUsu, idItem, "ADICLUCRO", null, null, "");
							}
						}

						// Emissor commission for nSistema 1: a debit on the commission expense
						// account and, with person-level accounting, a credit on the issuer
						// category's account.
						if (nSistema == 1 && nemissor > 0)
						{
							cHist = "VENDA Nº " + idvenda + "-" + dr["Idseqitens"].ToString();
							cPessoas cpessoasemissor = new cPessoas();
							cpessoasemissor.addWhere("idpessoa", dr["idEmissorItem"]);
							cpessoasemissor.Carregar();
							// Example: a category of "CLI-USUVE" splits into CLI and USUVE and
							// selects USUVE.
							string emissoritem = "USUVI";
							// The issuer category is a "-"-separated list. Any "USUVE" part
							// selects the external issuer category; otherwise "USUVI" is used.
							string[] ncategemissor = cpessoasemissor.getValorAsString("idCategoria").Split('-');
							foreach (string ncateAux in ncategemissor)
							{
								if (ncateAux == "USUVE")
								{
									emissoritem = "USUVE";
								}
							}

							cTipoCategoria ctpcatemissor = new cTipoCategoria();
							ctpcatemissor.AllClean();
							// "like" is applied to the plain category text; no wildcard is added
							// here.
							ctpcatemissor.addWhere("siglatpcategoria", emissoritem, "like", "AND", "", "");
							ctpcatemissor.Carregar();
							// A missing category account aborts the posting.
							if (!ctpcatemissor.temregistro)
							{
								throw new Exception("Não foi possível encontrar a conta contabil para a categoria " + emissoritem);
							}

							// The commission expense account is internal when the category text
							// contains "USUVI", and external otherwise.
							nContaContabilSelecionada = nCatComissEmissorExterno;
							// Contains is a substring test, while the loop above compares whole
							// "-"-separated parts.
							if (cpessoasemissor.getValorAsString("idCategoria").ToString().Contains("USUVI"))
							{
								nContaContabilSelecionada = nCatComissEmissor;
							}

							cclAux = "0";
							ccontacontabil.AllClean();
							ccontacontabil.addWhere("idcontacontabil", nContaContabilSelecionada);
							ccontacontabil.Carregar();
							if (ccontacontabil.getValor("flexterno").ToString() == "1")
							{
								cclAux = dr["idEmissorItem"].ToString();
							}

							dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
							nValormoeda = 0;
							nValor = nemissor;
							ntpcat = "D";
							incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux.ToString(), nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, idUnidadeEmissoraUsu, idItem, "FATPAGAREMISSOR", null, null, "");
							cHist = "VENDA Nº " + idvenda + "-" + dr["Idseqitens"];
							if (flcontabilibarpessoas == 1)
							{
								cclAux = "0";
								// The credit goes to the account of the category found above.
								nContaContabilSelecionada = ctpcatemissor.getValorAsInt("idcontacontabil");
								ccontacontabil.AllClean();
								ccontacontabil.addWhere("idcontacontabil", nContaContabilSelecionada);
								ccontacontabil.Carregar();
								cclAux = "0";
								if (ccontacontabil.getValor("flexterno").ToString() == "1")
								{
									cclAux = dr["idEmissorItem"].ToString();
								}

								dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
								nValormoeda = 0;
								nValor = nemissor;
								ntpcat = "C";
								incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux.ToString(), nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, idUnidadeEmissoraUsu, idItem, "FATPAGAREMISSOR", null, null, "");
							}
						}

						if (nadicPromotor != 0)
						{
							cHist = "VENDA Nº " + idvenda + "-" + dr["Idseqitens"];
							// Promoter commission is debited to the commission cost account
							// without an auxiliary person. With person-level accounting, it is
							// credited to the promoter account, naming the item's promoter for
							// nSistema 1 and the sale's promoter otherwise.
							nContaContabilSelecionada = nCatComissPromotor;
							cclAux = "0";
							ccontacontabil.AllClean();
							ccontacontabil.addWhere("idcontacontabil", nCatComissPromotor);
							ccontacontabil.Carregar();
							dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
							nValormoeda = 0;
							nValor = nadicPromotor;
							ntpcat = "D";
							incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux.ToString(), nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, idUnidadeEmissoraUsu, idItem, "FATPAGARPROMOTOR", null, null, "");
							if (flcontabilibarpessoas == 1)
							{
								nContaContabilSelecionada = nCatPromotor;
								cclAux = "0";
								ccontacontabil.AllClean();
								ccontacontabil.addWhere("idcontacontabil", nCatPromotor);
								ccontacontabil.Carregar();
								if (ccontacontabil.getValor("flexterno").ToString() == "1")
								{
									if (nSistema == 1)
									{
										cclAux = dr["IDPROMOTORITEM"].ToString();
									}
									else
									{
										cclAux = cvendasmes.getValor("idPromotor").ToString();
									}
								}

								dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
								nValormoeda = 0;
								nValor = nadicPromotor;
								ntpcat = "C";
								incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux.ToString(), nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, idUnidadeEmissoraUsu, idItem, "FATPAGARPROMOTOR", null, null, "");
							}
						}

						if (ncomerciorav != 0)
						{
							cHist = "VENDA Nº " + idvenda + "-" + dr["Idseqitens"];
							// Commercial commission is debited to nComComercial with no auxiliary
							// person.
							nContaContabilSelecionada = nCatComissComercial;
							cclAux = "0";
							ccontacontabil.AllClean();
							ccontacontabil.addWhere("idcontacontabil", nCatComissComercial);
							ccontacontabil.Carregar();
							dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
							nValormoeda = 0;
							nValor = ncomerciorav;
							ntpcat = "D";
							incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux.ToString(), nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, idUnidadeEmissoraUsu, idItem, "FATPAGARCOMERCIAL", null, null, "");
							if (flcontabilibarpessoas == 1)
							{
								// Commercial commission is paid through the promoter account. The
								// auxiliary is the item's commercial person for nSistema 1, and
								// the sale's commercial person otherwise.
								nContaContabilSelecionada = nCatPromotor;
								cclAux = "0";
								ccontacontabil.AllClean();
								ccontacontabil.addWhere("idcontacontabil", nCatPromotor);
								ccontacontabil.Carregar();
								if (ccontacontabil.getValor("flexterno").ToString() == "1")
								{
									if (nSistema == 1)
									{
										cclAux = dr["IDCOMERCIALITEM"].ToString();
									}
									else
									{
										cclAux = cvendasmes.getValor("idcomercial").ToString();
									}
								}

								dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
								nValormoeda = 0;
								nValor = ncomerciorav;
								ntpcat = "C";
								incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux.ToString(), nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, idUnidadeEmissoraUsu, idItem, "FATPAGARCOMERCIAL", null, null, "");
							}
						}

						// Per-item bonus entries are posted only when faturadotabelacv is "1". The
						// final credit has an empty origin tag.
						if (nadicbonus != 0 && taedfnv == "1")
						{
							// Per-item bonus entries: a supplier credit naming nForBonus as
							// auxiliary, a debit on the bonus account and a credit on the bonus
							// commission account. Only the supplier credit needs person-level
							// accounting; the other two always form a balanced pair.
							cHist = "VENDA Nº " + idvenda + "-" + dr["Idseqitens"];
							nContaContabilSelecionada = nFornecedor;
							cclAux = nCatBonusPgto.ToString();
							ccontacontabil.AllClean();
							ccontacontabil.addWhere("idcontacontabil", nFornecedor);
							ccontacontabil.Carregar();
							dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
							nValormoeda = 0;
							nValor = nadicbonus;
							ntpcat = "C";
							if (flcontabilibarpessoas == 1)
							{
								incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux, nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, idUnidadeEmissoraUsu, idItem, "FATPAGARBONUS", null, null, "");
							}

							nContaContabilSelecionada = nCatBonus;
							cclAux = "0";
							ccontacontabil.AllClean();
							ccontacontabil.addWhere("idcontacontabil", nCatBonus);
							ccontacontabil.Carregar();
							dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
							nValormoeda = 0;
							ntpcat = "D";
							nValor = nadicbonus;
							incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux, nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, idUnidadeEmissoraUsu, idItem, "FATPAGARBONUS", null, null, "");
							nContaContabilSelecionada = nCatBonusCrd;
							cclAux = "0";
							ccontacontabil.AllClean();
							ccontacontabil.addWhere("idcontacontabil", nCatBonusCrd);
							ccontacontabil.Carregar();
							dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
							nValormoeda = 0;
							nValor = nadicbonus;
							ntpcat = "C";
							incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux, nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, idUnidadeEmissoraUsu, idItem, "", null, null, "");
						}

						if (ntaxairrf != 0)
						{
							// The withholding history adds the service id to the sale and item
							// sequence.
							cHist = "VENDA Nº " + idvenda + "-" + dr["Idseqitens"] + " - SERVICO: " + dr["Idservico"].ToString();
							nContaContabilSelecionada = nContaIss;
							// A nonzero nForIRRF sends withholding tax to the supplier account
							// with that value as auxiliary. Otherwise it goes to VAT or service
							// tax, depending on the customer's tax type.
							if (nForIRRF != "0")
							{
								nContaContabilSelecionada = nFornecedor;
								cclAux = nForIRRF;
							}
							else if (ctpimposto == "IVA")
							{
								nContaContabilSelecionada = nContaIva;
								cclAux = "0";
							}
							else
							{
								nContaContabilSelecionada = nContaIss;
								cclAux = "0";
							}

							ccontacontabil.AllClean();
							ccontacontabil.addWhere("idcontacontabil", nContaContabilSelecionada);
							ccontacontabil.Carregar();
							dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
							nValormoeda = 0;
							nValor = ntaxairrf;
							ntpcat = "C";
							incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux.ToString(), nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, idUnidadeEmissoraUsu, idItem, "FATPAGARIRRF", null, null, "");
						}

						if (ntaxaiof != 0)
						{
							cHist = "VENDA Nº " + idvenda + "-" + dr["Idseqitens"] + " - SERVICO: " + dr["Idservico"].ToString();
							// IOF always goes to the supplier account with nForIRRF as auxiliary.
							nContaContabilSelecionada = nFornecedor;
							cclAux = nForIRRF;
							ccontacontabil.AllClean();
							ccontacontabil.addWhere("idcontacontabil", nContaContabilSelecionada);
							ccontacontabil.Carregar();
							dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
							nValormoeda = 0;
							nValor = ntaxaiof;
							ntpcat = "C";
							incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux.ToString(), nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, idUnidadeEmissoraUsu, idItem, "FATPAGARIOF", null, null, "");
						}

						// The emissive provision applies only outside nSistema 1. nSistema 1
						// handles its provision per unit above.
						if (ntaxaprovisao != 0 && nSistema != 1)
						{
							// Emissive provision pair: a debit on nContaDebitoProvisao and a
							// credit on nContaCreditoProvisao, both from the sale company's
							// parameters.
							nValor = ntaxaprovisao;
							nContaContabilSelecionada = nContaDebitoProvisao;
							ccontacontabil.AllClean();
							ccontacontabil.addWhere("idcontacontabil", nContaContabilSelecionada);
							ccontacontabil.Carregar();
							ntpcat = "D";
							dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
							nValormoeda = 0;
							dscodcontabilmoeda = "";
							cclAux = "0";
							incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux, nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, idUnidadeEmissoraUsu, idItem, "TAXAPROVISAOEMISSIVO", null, null, "");
							nContaContabilSelecionada = nContaCreditoProvisao;
							ccontacontabil.AllClean();
							ccontacontabil.addWhere("idcontacontabil", nContaContabilSelecionada);
							ccontacontabil.Carregar();
							ntpcat = "C";
							dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
							nValormoeda = 0;
							dscodcontabilmoeda = "";
							cclAux = "0";
							incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux, nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, idUnidadeEmissoraUsu, idItem, "TAXAPROVISAOEMISSIVO", null, null, "");
						}
					}
				}
			}

			// Sale-level totals are posted only for nSistema 0 on a full posting, and they use the
			// header dates.
			if (nSistema == 0 && iditemalterado == 0)
			{
				ddataemissao = cvendasmes.getValor("dDataEmissao").ToString();
				ddatacontabil = cvendasmes.getValor("dDataContabil").ToString();
				if (nDesconto != 0)
				{
					// Example: items with discounts of 30, 20 and 0 give 50, debited to the
					// discount account. A negative total is credited. The entry carries item 0 and
					// the company unit.
					cHist = "VENDA Nº " + idvenda + " " + cNomeCliente + " " + cvendasmes.getValor("nNotaFiscal");
					nContaContabilSelecionada = nContaDesconto;
					cclAux = "0";
					ccontacontabil.AllClean();
					ccontacontabil.addWhere("idcontacontabil", nContaDesconto);
					ccontacontabil.Carregar();
					dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
					nValormoeda = 0;
					nValor = nDesconto;
					ntpcat = "D";
					dscodcontabilmoeda = "0";
					if (nDesconto < 0)
					{
						nValor = nDesconto * -1;
						ntpcat = "C";
					}

					incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux.ToString(), nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, cvendasmes.getValorAsInt("idEmpresa"), 0, "DESCONTOS", null, null, "");
				}

				decimal nValorRecebimento;
				nValorRecebimento = 0;
				// Receivable = item totals - settled total. For example, 1500 - 1200 = 300 is a
				// debit. A negative result is a credit on the customer.
				nValorRecebimento = nTotaItem - nPagoFatura;
				if (nValorRecebimento != 0)
				{
					if (nValorRecebimento > 0)
					{
						ntpcat = "D";
					}
					else
					{
						ntpcat = "C";
					}

					// The receivable entry uses currency 1 and item 0, unlike payment and item
					// entries, which can use per-row currencies.
					cHist = "VENDA Nº " + cvendasmes.getValorAsString("idVenda") + " " + cvendasmes.getValor("nNotaFiscal");
					nContaContabilSelecionada = nCliente;
					cclAux = cvendasmes.getValor("idCliente").ToString();
					ccontacontabil.AllClean();
					ccontacontabil.addWhere("idcontacontabil", nContaContabilSelecionada);
					ccontacontabil.Carregar();
					dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
					nValormoeda = 0;
					nValor = nValorRecebimento;
					dscodcontabilmoeda = "0";
					incluilancamento(cvendasmes, "1", ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux.ToString(), nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, cvendasmes.getValorAsInt("idEmpresa"), 0, "RECEBERFATURADO", null, null, "");
				}

				// Transfer commission and RAV are posted as separate pairs against the customer. A
				// positive amount credits the customer and debits the transfer account; a negative
				// amount reverses this.
				if (nDifMoeda + vmValorPedido != 0)
				{
					// Example: a transfer total of 80 and a RAV of 20 give two pairs. The first
					// credits the customer 80 and debits the transfer account 80; the second does
					// the same with 20.
					if (nDifMoeda != 0)
					{
						if (nDifMoeda < 0)
						{
							nValor = nDifMoeda * -1;
						}
						else
						{
							nValor = nDifMoeda;
						}

						cHist = "VENDA Nº " + cvendasmes.getValorAsString("idVenda") + " "
							+ cvendasmes.getValor("nNotaFiscal") + ", COMISSAO REPASSE";
						nContaContabilSelecionada = nCliente;
						cclAux = cvendasmes.getValor("idCliente").ToString();
						ccontacontabil.AllClean();
						ccontacontabil.addWhere("idcontacontabil", nContaContabilSelecionada);
						ccontacontabil.Carregar();
						dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
						nValormoeda = 0;
						dscodcontabilmoeda = "0";
						if (nDifMoeda > 0)
						{
							ntpcat = "C";
						}
						else
						{
							ntpcat = "D";
						}

						incluilancamento(cvendasmes, "1", ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux.ToString(), nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, cvendasmes.getValorAsInt("idEmpresa"), 0, "FATPAGARREPASSE", null, null, "");
						nContaContabilSelecionada = repasseForCre;
						cclAux = "0";
						ccontacontabil.AllClean();
						ccontacontabil.addWhere("idcontacontabil", nContaContabilSelecionada);
						ccontacontabil.Carregar();
						dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
						nValormoeda = 0;
						dscodcontabilmoeda = "0";
						if (nDifMoeda > 0)
						{
							ntpcat = "D";
						}
						else
						{
							ntpcat = "C";
						}

						incluilancamento(cvendasmes, "1", ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux.ToString(), nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, cvendasmes.getValorAsInt("idEmpresa"), 0, "FATPAGARREPASSE", null, null, "");
					}

					if (vmValorPedido != 0)
					{
						if (vmValorPedido < 0)
						{
							nValor = vmValorPedido * -1;
						}
						else
						{
							nValor = vmValorPedido;
						}

						cHist = "VENDA Nº " + cvendasmes.getValorAsString("idVenda") + " "
							+ cvendasmes.getValor("nNotaFiscal") + ",RAV";
						nContaContabilSelecionada = nCliente;
						cclAux = cvendasmes.getValor("idCliente").ToString();
						ccontacontabil.AllClean();
						ccontacontabil.addWhere("idcontacontabil", nContaContabilSelecionada);
						ccontacontabil.Carregar();
						dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
						nValormoeda = 0;
						dscodcontabilmoeda = "0";
						if (vmValorPedido > 0)
						{
							ntpcat = "C";
						}
						else
						{
							ntpcat = "D";
						}

						incluilancamento(cvendasmes, "1", ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux.ToString(), nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, cvendasmes.getValorAsInt("idEmpresa"), 0, "FATPAGARREPASSE", null, null, "");
						nContaContabilSelecionada = repasseForCre;
						cclAux = "0";
						ccontacontabil.AllClean();
						ccontacontabil.addWhere("idcontacontabil", nContaContabilSelecionada);
						ccontacontabil.Carregar();
						dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
						if (vmValorPedido > 0)
						{
							ntpcat = "D";
						}
						else
						{
							ntpcat = "C";
						}

						incluilancamento(cvendasmes, "1", ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux.ToString(), nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, cvendasmes.getValorAsInt("idEmpresa"), 0, "FATPAGARREPASSE", null, null, "");
					}
				}

				// The sum of item bonuses credits the supplier (when person-level accounting is
				// on), debits the bonus account and credits the bonus commission account. With
				// faturadotabelacv "1" the bonuses were already posted per item.
				if (ndiferenca2 != 0 && taedfnv != "1")
				{
					// The bonus history uses the sale's dsSolicitante. The entries carry item 0
					// and the currency left in dmoeda by the last item processed.
					cHist = "VENDA Nº " + idvenda + " " + cvendasmes.getValorAsString("dsSolicitante");
					nContaContabilSelecionada = nFornecedor;
					cclAux = nCatBonusPgto.ToString();
					ccontacontabil.AllClean();
					ccontacontabil.addWhere("idcontacontabil", nFornecedor);
					ccontacontabil.Carregar();
					dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
					nValormoeda = 0;
					nValor = ndiferenca2;
					ntpcat = "C";
					if (flcontabilibarpessoas == 1)
					{
						incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux.ToString(), nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, cvendasmes.getValorAsInt("idEmpresa"), 0, "FATPAGARBONUS", null, null, "");
					}

					nContaContabilSelecionada = nCatBonus;
					cclAux = "0";
					ccontacontabil.AllClean();
					ccontacontabil.addWhere("idcontacontabil", nCatBonus);
					ccontacontabil.Carregar();
					dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
					nValormoeda = 0;
					ntpcat = "D";
					nValor = ndiferenca2;
					incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux.ToString(), nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, cvendasmes.getValorAsInt("idEmpresa"), 0, "FATPAGARBONUS", null, null, "");
					nContaContabilSelecionada = nCatBonusCrd;
					cclAux = "0";
					ccontacontabil.AllClean();
					ccontacontabil.addWhere("idcontacontabil", nCatBonusCrd);
					ccontacontabil.Carregar();
					dscodcontabil = Convert.ToString(ccontacontabil.getValor("dscodcontabil"));
					nValormoeda = 0;
					nValor = ndiferenca2;
					ntpcat = "C";
					incluilancamento(cvendasmes, dmoeda, ntpcat, cHist, cHistItem, nValor.ToString(), dscodcontabil, nContaContabilSelecionada.ToString(), cclAux.ToString(), nValormoeda.ToString(), dscodcontabilmoeda, Convert.ToInt16(idusuario), cpacote, transacao, ddataemissao, ddatacontabil, cvendasmes.getValorAsInt("idEmpresa"), 0, "FATPAGARBONUS", null, null, "");
				}
			}

			// Always false. Failures are reported only by exceptions.
			return false;
		}

	}

}
