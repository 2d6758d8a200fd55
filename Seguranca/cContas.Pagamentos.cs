/*
 * Builds SQL text for accounts (contas) and their payments (Pagamentos), runs it through the
 * inherited executaQuerySql, executaEscalar and executaNaoQuery helpers, and turns the results
 * into counts, tables, totals or yes/no markers. Ids that arrive as strings or objects pass
 * through literalNumerico before being formatted into the SQL, and free-text filters have their
 * single quotes doubled. Many of the Get… methods follow one pattern: read rows carrying nrfatura
 * and the summed vlPago for a sale item, then return a decimal whose only reliable meaning is zero
 * versus nonzero. verificaPagamentosItem calls many of these, plus cPagamentosPax, cVendaPax and
 * cParametrosContabeis built on the same this.trasacao, to fill one PagamentoItem.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using System.Globalization;

namespace Seguranca
{
    public partial class cContas: cGeradorSql
    {

        /// <summary>
        /// Turns any integer-looking value into canonical digits so it can be pasted into SQL as a
        /// numeric literal. The value is converted to text with the invariant culture and parsed as
        /// a long; NumberStyles.Integer allows surrounding spaces and a sign. For example, " 42 "
        /// becomes "42" and "-7" stays "-7". Text such as "4.5", "abc" or "" throws
        /// FormatException, and null does too because Convert.ToString(null) gives an empty string.
        /// Values outside the long range throw OverflowException.
        /// </summary>
        private static string literalNumerico(object valor)
        {
            return long.Parse(Convert.ToString(valor, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture)
                .ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Counts the rows of the filtered account listing by running the whole query and reading
        /// Rows.Count on the client. dtvenclista, flbaixaparcela and idunidadeM are not values but
        /// raw SQL fragments that replace {0} {1} {2}, so each must be empty or start with AND.
        /// </summary>
        public int countContas(object dsfiltro, object dtvenclista, object flbaixaparcela, object idunidadeM)
        {

            // The three placeholders sit directly after WHERE 1=1, which lets every optional
            // condition, including the search block appended below, be added as "AND …" without
            // checking whether it comes first.
            string strsql = @"
				   SELECT C.idconta, C.idtitulo, C.dtemissao, C.dtvencimento, C.vlfatura,
						  C.vltitulo, C.dsobservacao, C.idparcela,
						  CASE C.flbaixaparcela
						  WHEN 0 THEN 'Não'
						  ELSE 'Sim'
						  END AS flbaixaparcela, U.nmusuario, C.dtpagamento, CC.nmcontacontabil AS Despesas, C.idunidade,
						  ROW_NUMBER() OVER (order by  C.idconta) as RowNumber
						  FROM contas AS C
						  LEFT OUTER JOIN	usuarios AS U ON C.idcreddev = U.idusuario
						  LEFT OUTER JOIN contascontabeis AS CC ON C.idcontrapartida = CC.idcontacontabil
						  WHERE 1=1
						  {0} {1} {2}
						  ";
            // A null dsfiltro throws NullReferenceException here, before the null-conditional
            // calls on the next line are reached.
            if (dsfiltro.ToString() != "")
            {
                // Braces are doubled because the whole statement later goes through string.Format,
                // where a lone "{" or "}" would be read as a format item and throw. Quotes are
                // doubled for the SQL literal. For example, a{b' becomes a{{b'' here and a{b''
                // after formatting.
                string filtro = dsfiltro?.ToString()?.Replace("'", "''").Replace("{", "{{").Replace("}", "}}");
                // Each column is matched with LIKE '%text%'; dates and numbers are implicitly
                // converted to text by SQL Server for this comparison, so a partial date or amount
                // can match.
                strsql = strsql + " AND (C.idconta LIKE '%" + filtro + "%'";
                strsql = strsql + " OR C.idtitulo LIKE '%" + filtro + "%'";
                strsql = strsql + " OR C.dtemissao LIKE '%" + filtro + "%'";
                strsql = strsql + " OR C.dtvencimento LIKE '%" + filtro + "%'";
                strsql = strsql + " OR C.vlfatura LIKE '%" + filtro + "%'";
                strsql = strsql + " OR C.vltitulo LIKE '%" + filtro + "%'";
                // COLLATE Latin1_General_CI_AI makes the comparison ignore case and accents on the
                // text columns, so "joao" matches "João".
                strsql = strsql + " OR C.dsobservacao LIKE '%" + filtro + "%' COLLATE Latin1_General_CI_AI";
                strsql = strsql + " OR C.idparcela LIKE '%" + filtro + "%'";
                // This compares the raw C.flbaixaparcela column, because WHERE cannot see the
                // SELECT alias. Searching for "Sim" therefore does not match through this column.
                strsql = strsql + " OR C.flbaixaparcela LIKE '%" + filtro + "%' COLLATE Latin1_General_CI_AI";
                strsql = strsql + " OR U.nmusuario LIKE '%" + filtro + "%' COLLATE Latin1_General_CI_AI";
                strsql = strsql + " OR C.dtpagamento LIKE '%" + filtro + "%'";
                // The closing parenthesis ends the group opened by the first LIKE, so the whole OR
                // chain acts as one AND condition.
                strsql = strsql + " OR CC.nmcontacontabil LIKE '%" + filtro + "%' COLLATE Latin1_General_CI_AI )";
            }
            // Added without a leading space: the preceding text ends either in ")" or in the
            // verbatim string's trailing whitespace, so the tokens stay separated. The grouping
            // lists every selected non-window column, so identical rows repeated by the joins
            // collapse into one before counting.
            strsql += @"GROUP BY C.idconta, C.idtitulo, C.dtemissao, C.dtvencimento, C.vlfatura,
						  C.vltitulo, C.dsobservacao, C.idparcela, flbaixaparcela, U.nmusuario, C.dtpagamento, CC.nmcontacontabil, C.idunidade";

            // Runs after the search block is appended, which is why the braces in the filter had
            // to be escaped first.
            strsql = string.Format(strsql, dtvenclista, flbaixaparcela, idunidadeM);
            DataTable dt = executaQuerySql(strsql);
            return dt.Rows.Count;
        }

        /// <summary>
        /// Lists open card-installment accounts for one card operator. layoutEmpresa chooses how
        /// authorization codes are formatted, whether the operator name must contain the layout
        /// text, and the sort order. A null layoutEmpresa takes the non-CIELO, name-filtered,
        /// dsnfautorizacao-ordered path.
        /// </summary>
        public DataTable carregarContasCartoes(string layoutEmpresa, int idOperadora, string nrFatura, string textopesquisar)
        {
            var f = @" select 
                            contas.idconta,
	                        dtemissao, ";
            if (layoutEmpresa == "CIELO")
            {
                // For CIELO, left-pads both authorization codes with zeros to six characters; for
                // example, '1234' becomes '001234'. A code longer than six characters makes
                // REPLICATE receive a negative count, which returns NULL, so the whole column is
                // NULL under the default null-concatenation setting.
                f += "REPLICATE('0', 6 - LEN(dsnfautorizacao)) + RTrim(dsnfautorizacao) dsnfautorizacao, ";
                f += "REPLICATE('0', 6 - LEN(CartoesDaVenda.dsAutorizacao)) + RTrim(CartoesDaVenda.dsAutorizacao) dsAutorizacao, ";
            }
            else
            {
                f += "  dsnfautorizacao, CartoesDaVenda.dsAutorizacao, ";
            }
            f += @"     cvv.nValorParcela as vlBruto,
                            vltitulo, 
                            contas.idsequenciaparcela,
                            CartoesDaVenda.nTaxaCC,
                            cartoesdavenda.nNumeroCartao,
							contas.dtvencimento,
							contas.idparcela,
";
            // The difference is 0 when the value from the file is NULL or 0; otherwise it is the
            // file's net value minus the title value. For example, 97.50 - 100.00 gives -2.50.
            f += @"case when contas.vlliquidoArq is null then 0
when contas.vlliquidoArq = 0 then 0
else
 contas.vlliquidoArq - contas.vltitulo
end as vlDiferenca," + System.Environment.NewLine;

            // The INNER JOINs keep only accounts that have a person, a card sale, an installment
            // due date and a VendaMes row; an account missing any of these is left out.
            f += @"contas.vlLiquidoArq,
contas.idvenda,
contas.idcreddev as idOperadora,
p.dsRazao as dsNomeOperadora, contas.nrFatura, contas.idcartoesdavenda, CartoesDaVenda.localizador as nimportadorvenda, CartoesDaVenda.dsnome,CartoesDaVenda.contrato, CartoesDaVenda.dscpfcnpj as documento,CartoesDaVenda.pagamentoId, SeuNumero, NossoNumero
                      FROM            contas 
					  INNER JOIN Pessoas p on p.idpessoa = contas.idcreddev
INNER JOIN CartoesDaVenda ON contas.idcartoesdavenda = CartoesDaVenda.IdLancamento
INNER JOIN CartoesDaVendaVencimento cvv on cvv.idVencimentoCartao = contas.idVencimentoParcela
INNER JOIN VendaMes vm on vm.idvenda = contas.idvenda   ";
            // There is no WHERE keyword. This and the following "and" conditions are appended to
            // the ON clause of the last INNER JOIN, where they filter the same way a WHERE would.
            // An idOperadora of 0 or less skips the operator filter; otherwise accounts with
            // idcreddev 0 are also kept.
            if (idOperadora > 0)
            {
                f += string.Format(@"  and (idcreddev = 0 or idcreddev = {0}) ", idOperadora);
            }
            // For layouts other than SICOOB, FUNPAY and OUTROS, the operator's dsrazao must
            // contain the layout text; for example, "CIELO" matches any name containing CIELO. A
            // null layout yields LIKE '%%', which matches every non-null name.
            if ((layoutEmpresa != "SICOOB") && (layoutEmpresa != "FUNPAY") && (layoutEmpresa != "OUTROS"))
            {
                f += @" and p.dsrazao like '%" + layoutEmpresa?.Replace("'", "''") + "%' ";
            }
            // Keeps only accounts with naberfech 0 whose own sale situation is 0, NULL, or 3 with
            // a cancellation date, and whose VendaMes situation is not 3 or is NULL or has a
            // cancellation date.
            f += @" and contas.naberfech = 0  and ((contas.nsituacaovenda = 0 or contas.nsituacaovenda is null or (contas.nsituacaovenda = 3 and vm.dDataCancelamento is not null))) and  ((vm.nsituacao <> 3 or vm.nsituacao is null or vm.dDataCancelamento is not null )) ";
            // An empty nrFatura selects accounts not yet on an invoice. Any other value must be an
            // integer: literalNumerico throws for text such as "12A", and null also reaches
            // literalNumerico and throws, because null differs from "".
            if (nrFatura != "")
            {
                f += @" and contas.nrfatura = " + literalNumerico(nrFatura) + " ";
            }
            else
            {
                f += @" and contas.nrfatura is null  ";
            }
            // A null textopesquisar passes this check and produces LIKE '%%' on every column,
            // which matches any row whose four searched columns are not all NULL.
            if (textopesquisar != "")
            {
                string texto = textopesquisar?.Replace("'", "''");
                f += @" and (CartoesDaVenda.dsnome like '%" + texto + "%' or CartoesDaVenda.localizador like '%" + texto + "%' or CartoesDaVenda.dsautorizacao like '%" + texto + "%'  or CartoesDaVenda.dscpfcnpj like '%" + texto + "%') ";
            }
            // SICOOB sorts by card sale so that each sale's installments stay together; every
            // other layout sorts by the nota fiscal authorization code.
            if (layoutEmpresa != "SICOOB")
            {
                f += " ORDER BY dsnfautorizacao,idsequenciaparcela ";
            }
            else
            {
                f += " ORDER BY idcartoesdavenda,idsequenciaparcela ";
            }
            return executaQuerySql(f);
        }

        /// <summary>
        /// Função pra saber quanto de crédito anterior ainda existe para ser abatido da prestação atual
        /// </summary>
        public double carregaSaldoCliente(string idCliente, bool fechaconexao = true)
        {
            string f = "[dbo].[saldo_antecipado_cliente] @cliente = {0}, @filial = 1";
            f = string.Format(f, literalNumerico(idCliente));
            return Convert.ToDouble(executaEscalar(f, fechaconexao).ToString());
        }
		/// <summary>
		/// Função pra saber quanto de crédito anterior ainda existe para ser abatido da prestação atual
		/// </summary>
		public double carregaSaldoFornecedor(string idFornecedor, string idFilial = "1", bool fechaconexao = true)
		{
			// Same conversion as the customer balance, but the branch is a parameter; both ids go
			// through literalNumerico, so a non-integer idFilial throws before any SQL runs.
			string f = "[dbo].[saldo_antecipado_fornecedor] @fornecedor = {0}, @filial = {1}";
			f = string.Format(f, literalNumerico(idFornecedor), literalNumerico(idFilial));
			return Convert.ToDouble(executaEscalar(f, fechaconexao).ToString());
		}

		/// <summary>
		/// Retorna o valor pago do pré-pagamento do item da venda
		/// </summary>
		public decimal getPagamentoPrePagamento(int idVenda, int idSeqItem)
		{
			// The inner ISNULL treats NULL payment values as 0, and the outer one gives 0 when no
			// payment matches. Because the WHERE tests columns of c, the LEFT JOIN behaves like an
			// inner join.
			string strSql = @"SELECT ISNULL(SUM(ISNULL(p.nvalor, 0)), 0) AS vlPago
FROM Pagamentos AS p LEFT OUTER JOIN
contas AS c ON c.idconta = p.idconta
WHERE (c.idcategoria = 5)
AND (c.idtptitulo = 7)
AND (c.idvenda = {0})
AND (c.idseqitens = {1})";
			strSql = string.Format(strSql, idVenda, idSeqItem);
			// The unboxing cast succeeds only when the scalar is a boxed decimal; any other
			// runtime type throws InvalidCastException.
			return (decimal)executaEscalar(strSql, fecharConexao: false);

		}
		/// <summary>
		/// Retorna o pax principal de uma venda
		/// </summary>
		public string paxPrincipalReceptivo(int idVenda)
		{
			// TOP(1) without ORDER BY returns an arbitrary principal passenger when several are
			// flagged 'SIM'.
			string strSql = @"select top(1) nmpax from paxreceptivo WHERE flprincipal = 'SIM' and idvenda = {0}";
			strSql = string.Format(strSql, idVenda);
			// The cast yields null for a null scalar but throws InvalidCastException for DBNull or
			// any non-string value.
			return (string)executaEscalar(strSql, fecharConexao: false);
		}

		/// <summary>
		/// Retorna o valor do fornecedor/servico para comparar se foi pago ou nao
		/// </summary>
		public decimal getPagamentoItemReceptivoFornecedor_duplicidade(int idVenda, int idSeqItem)
		{
			// Acts as a marker, not an amount. Each row overwrites the value instead of adding to
			// it, and any row with an invoice number sets it to 1. The LEFT JOIN yields one row
			// with nrfatura NULL and vlPago 0 even when the item has no FATPAGARITEM account, so
			// an unbilled item returns 0.
			decimal vlPago = 0;
			string strSql = @"SELECT vi.idescala idEscala, c.nrfatura,
isnull((select sum(pagamentos.nvalor) from pagamentos where pagamentos.idconta = c.idconta),0) AS vlPago
from vendaitens vi
LEFT OUTER JOIN contas AS c ON c.idvenda= vi.idvenda and c.idseqitens = vi.idseqitens and
c.dsoperacao = 'FATPAGARITEM'
where  (vi.idvenda = {0})
AND (vi.idseqitens = {1}) ";
			strSql = string.Format(strSql, idVenda, idSeqItem);

			DataTable dtF = executaQuerySql(strSql, fecharConexao: false);
			foreach (DataRow dr in dtF.Rows)
			{
				//VALOR JA PAGO AO FORNECEDOR
				if (!string.IsNullOrEmpty(dr["vlPago"].ToString()))
				{
					vlPago = Convert.ToDecimal(dr["vlPago"].ToString());
				}
				//VALIDA SE TEM O NR DA FATURA INDICANDO QUE JA FOI FATURADO TMB
				if (dr["nrfatura"].ToString().Length > 0)
				{
					// Row order decides the value. For rows (no invoice, 50) then (invoice 123,
					// 0), the result is 1; in the reverse order it is 50. Only zero versus nonzero
					// is stable.
					vlPago = 1;
				}
			}
			return vlPago;
		}
		/// <summary>
		/// Retorna o valor do fornecedor/servico para comparar se foi pago ou nao
		/// </summary>
		public decimal getPagamentoItemReceptivoFornecedor(int idVenda, int idSeqItem)
		{
			decimal vlPago = 0;
			// For service categories H and A, the query also returns the passenger conference
			// invoice and the payments recorded per passenger. Both values are repeated on every
			// account row of the item.
			string strSql = @"SELECT vi.idescala idEscala, c.nrfatura,
isnull((select sum(pagamentos.nvalor) from pagamentos where pagamentos.idconta = c.idconta),0) AS vlPago,
case when s.dscateg='H' or  s.dscateg='A' then
 (select top(1) dsfaturaconferencia from vendapax where  (vendapax.idvenda = {0})AND (vendapax.idseqitens = {1}))
else 
 null
end as dsfaturaconferencia,
case when s.dscateg='H' or  s.dscateg='A'  then  isnull((select sum(nValor) from PagamentosPax where  (PagamentosPax.idvenda = {0})AND (PagamentosPax.idseqitens = {1})),0)
else 
 0
end as vlPagoPorPax
from vendaitens vi
LEFT OUTER JOIN contas AS c ON c.idvenda= vi.idvenda and c.idseqitens = vi.idseqitens and
c.dsoperacao = 'FATPAGARITEM'
left outer join Servicos s on s.IdServico = vi.IDSERVICO
where  (vi.idvenda = {0})
AND (vi.idseqitens = {1}) ";
			strSql = string.Format(strSql, idVenda, idSeqItem);

			DataTable dtF = executaQuerySql(strSql, fecharConexao: false);
			foreach (DataRow dr in dtF.Rows)
			{
				// VALOR QUE JA FOI PAGO AO FORNECEDOR
				if (!string.IsNullOrEmpty(dr["vlPagoPorPax"].ToString()))
				{
					// Per-passenger payments are added on each row. With two matching accounts and
					// 30 paid per passenger, 60 is added.
					vlPago += Convert.ToDecimal(dr["vlPagoPorPax"].ToString());
				}
				//VALOR PAGO NA CONTA DO ITEM
				if (!string.IsNullOrEmpty(dr["vlPago"].ToString()))
				{
					vlPago += Convert.ToDecimal(dr["vlPago"].ToString());
				}
				//VALIDA SE TEM A FATURA DE CONFERENCIA INDICANDO QUE JA FOI CONFERIDO
				if (!string.IsNullOrEmpty(dr["dsfaturaconferencia"].ToString()))
				{
					// A conference invoice, or an account invoice on the next check, replaces the
					// accumulated sum with 1. Callers such as verificaPagamentosItem only test the
					// result against zero.
					vlPago = 1;
				}
				//VALIDA SE TEM O NR DA FATURA INDICANDO QUE JA FOI FATURADO
				if (!string.IsNullOrEmpty(dr["nrfatura"].ToString()))
				{
					vlPago = 1;
				}
			}
			return vlPago;
		}

        /// <summary>
        /// An idSeqitens of 0 looks at repasse accounts across the whole sale; any other value
        /// limits the query to that item, and the {1} placeholder exists only in that case.
        /// </summary>
        public decimal GetPagamentoRepasse(int idVenda, int idSeqitens = 0)
        {
			decimal vlPago = 0;
			string strSql = @"SELECT c.idescala idEscala, c.nrfatura,
isnull((select sum(pagamentos.nvalor) from pagamentos where pagamentos.idconta = c.idconta),0) AS vlPago
from contas c where c.idvenda = {0} and c.dsoperacao = 'FATPAGARREPASSE'
and  (c.idvenda = {0}) ";
			if (idSeqitens != 0)
			{
				strSql += " and (c.idseqitens = {1}) ";
			}
			strSql = string.Format(strSql, idVenda, idSeqitens);

			DataTable dtF = executaQuerySql(strSql, fecharConexao: false);
			foreach (DataRow dr in dtF.Rows)
			{
				//NR DA FATURA INDICANDO QUE JA FOI FATURADO
				if (!string.IsNullOrEmpty(dr["nrfatura"].ToString()))
				{
					// The invoice number itself is converted to decimal and used as the starting
					// value, then the paid amount is added. For example, invoice 1520 with 100
					// paid gives 1620. A later row that has an invoice restarts from its own
					// number. The invoice text must parse as a decimal in the current culture.
					vlPago = Convert.ToDecimal(dr["nrfatura"].ToString());
				}
				//VALOR JA PAGO
				if (!string.IsNullOrEmpty(dr["vlPago"].ToString()))
				{
					vlPago += Convert.ToDecimal(dr["vlPago"].ToString());
				}
			}
			return vlPago;
		}

        /// <summary>
        /// Same marker logic as the repasse check, but for RECEBEREXTRA accounts of one sale item;
        /// a nonzero result means the item has an invoiced or paid extra receivable.
        /// </summary>
        public decimal GetPagamentoVendedorExtra(int idVenda, int idSeqItem)
        {
			decimal vlPago = 0;
			string strSql = @"SELECT vi.idescala idEscala, c.nrfatura,
isnull((select sum(pagamentos.nvalor) from pagamentos where pagamentos.idconta = c.idconta),0) AS vlPago
from vendaitens vi
LEFT OUTER JOIN contas AS c ON c.idvenda= vi.idvenda and c.idseqitens = vi.idseqitens and
c.dsoperacao = 'RECEBEREXTRA'
where  (vi.idvenda = {0})
AND (vi.idseqitens = {1}) ";
			strSql = string.Format(strSql, idVenda, idSeqItem);

			DataTable dtF = executaQuerySql(strSql, fecharConexao: false);
			foreach (DataRow dr in dtF.Rows)
			{
				//NR DA FATURA INDICANDO QUE JA FOI FATURADO
				if (!string.IsNullOrEmpty(dr["nrfatura"].ToString()))
				{
					vlPago = Convert.ToDecimal(dr["nrfatura"].ToString());
				}
				//VALOR JA PAGO
				if (!string.IsNullOrEmpty(dr["vlPago"].ToString()))
				{
					vlPago += Convert.ToDecimal(dr["vlPago"].ToString());
				}
			}
			return vlPago;
		}

        /// <summary>
        /// Same marker logic for RECEBERFATURADO accounts of one sale item.
        /// </summary>
        public decimal GetPagamentoItensFaturado(int idVenda, int idSeqItem)
        {
			decimal vlPago = 0;
			string strSql = @"SELECT vi.idescala idEscala, c.nrfatura,
isnull((select sum(pagamentos.nvalor) from pagamentos where pagamentos.idconta = c.idconta),0) AS vlPago
from vendaitens vi
LEFT OUTER JOIN contas AS c ON c.idvenda= vi.idvenda and c.idseqitens = vi.idseqitens and
c.dsoperacao = 'RECEBERFATURADO'
where  (vi.idvenda = {0})
AND (vi.idseqitens = {1}) ";
			strSql = string.Format(strSql, idVenda, idSeqItem);

			DataTable dtF = executaQuerySql(strSql, fecharConexao: false);
			foreach (DataRow dr in dtF.Rows)
			{
				//NR DA FATURA INDICANDO QUE JA FOI FATURADO
				if (!string.IsNullOrEmpty(dr["nrfatura"].ToString()))
				{
					vlPago = Convert.ToDecimal(dr["nrfatura"].ToString());
				}
				//VALOR JA PAGO
				if (!string.IsNullOrEmpty(dr["vlPago"].ToString()))
				{
					vlPago += Convert.ToDecimal(dr["vlPago"].ToString());
				}
			}
			return vlPago;
		}

        /// <summary>
        /// Filters by reimbursement and/or account when the id is positive. When both ids are 0, it
        /// returns 0 without querying. A negative id adds no filter but still avoids the early
        /// return; for example, (-1, 0) reads every account of the sale.
        /// </summary>
        public decimal GetPagamentoContasReeembolso(int idVenda, int idReembolsoEmissivo, int idContaEditada)
        {
			decimal vlPago = 0;
			string strSql = string.Format(@" SELECT c.nrfatura,
isnull((select sum(p.nvalor) from pagamentos p where p.idconta = c.idconta),0) AS vlPago
from contas  c
where  c.idvenda = {0} ",idVenda);
			if(idReembolsoEmissivo>0)
				strSql += string.Format(" and c.idReembolsoEmissivo = {0} ",idReembolsoEmissivo);
			if (idContaEditada > 0)
				strSql += string.Format(" and c.idconta = {0} ",idContaEditada);
			if (idReembolsoEmissivo == 0 && idContaEditada == 0) {
				return 0;
			} else {
				DataTable dtF = executaQuerySql(strSql, fecharConexao: false);
				foreach (DataRow dr in dtF.Rows)
				{
					//NR DA FATURA INDICANDO QUE JA FOI FATURADO
					if (!string.IsNullOrEmpty(dr["nrfatura"].ToString()))
					{
						vlPago = Convert.ToDecimal(dr["nrfatura"].ToString());
					}
					//VALOR JA PAGO
					if (!string.IsNullOrEmpty(dr["vlPago"].ToString()))
					{
						vlPago += Convert.ToDecimal(dr["vlPago"].ToString());
					}
				}
				return vlPago;
			}
		}

		/// <summary>
		/// Returns 1 when the emissor's user has no tipovenda restriction (NULL or empty), or when
		/// that text contains tipovenda as a substring; for example, "Emissivo,Receptivo" contains
		/// "Receptivo". It returns 0 otherwise. The "as string" turns DBNull or non-string results
		/// into null, which also gives 1.
		/// </summary>
		public int getValidaComissaoEmissor(string idemissor, string tipovenda)
		{
			int retorno = 0;
			string tipocontrato = executaEscalar("select tipovenda from usuariospermissoes u1  join usuarios u on u.idusuario = u1.idusuario where u.idpessoa = "+ literalNumerico(idemissor) +" ", fecharConexao: false) as string;
			// A null tipovenda throws ArgumentNullException here whenever tipocontrato is
			// non-empty.
			if (string.IsNullOrEmpty(tipocontrato) || tipocontrato.Contains(tipovenda))
			{
				retorno = 1;
			}

			return retorno;
		}

        /// <summary>
        /// Same marker logic for FATPAGAREMISSOR accounts; verificaPagamentosItem uses it only for
        /// non-Emissivo sales.
        /// </summary>
        public decimal GetPagamentoEmissor(int idVenda, int idSeqItem)
        {
			decimal vlPago = 0;
			string strSql = @"SELECT vi.idescala idEscala, c.nrfatura,
isnull((select sum(pagamentos.nvalor) from pagamentos where pagamentos.idconta = c.idconta),0) AS vlPago
from vendaitens vi
LEFT OUTER JOIN contas AS c ON c.idvenda= vi.idvenda and c.idseqitens = vi.idseqitens and
c.dsoperacao = 'FATPAGAREMISSOR'
where  (vi.idvenda = {0})
AND (vi.idseqitens = {1}) ";
			strSql = string.Format(strSql, idVenda, idSeqItem);

			DataTable dtF = executaQuerySql(strSql, fecharConexao: false);
			foreach (DataRow dr in dtF.Rows)
			{
				//NR DA FATURA INDICANDO QUE JA FOI FATURADO
				if (!string.IsNullOrEmpty(dr["nrfatura"].ToString()))
				{
					vlPago = Convert.ToDecimal(dr["nrfatura"].ToString());
				}
				//VALOR JA PAGO
				if (!string.IsNullOrEmpty(dr["vlPago"].ToString()))
				{
					vlPago += Convert.ToDecimal(dr["vlPago"].ToString());
				}
			}
			return vlPago;
		}
		/// <summary>
		/// Generalizes the marker check to any operation code given by the caller; the code's
		/// quotes are doubled because it is placed inside a quoted SQL literal.
		/// </summary>
		public decimal GetPagamentoPessoaReembolso(int idVenda, int idSeqItem, string dsTipoOperacao)
		{
			decimal vlPago = 0;
			string strSql = @"SELECT vi.idescala idEscala, c.nrfatura,
                            isnull((select sum(pagamentos.nvalor) from pagamentos where pagamentos.idconta = c.idconta),0) AS vlPago
                            from vendaitens vi
                            LEFT OUTER JOIN contas AS c ON c.idvenda= vi.idvenda and c.idseqitens = vi.idseqitens and
                            c.dsoperacao = '{2}'
                            where  (vi.idvenda = {0})
                            AND (vi.idseqitens = {1}) ";
			strSql = string.Format(strSql, idVenda, idSeqItem, dsTipoOperacao?.Replace("'", "''"));

			DataTable dtF = executaQuerySql(strSql, fecharConexao: false);
			foreach (DataRow dr in dtF.Rows)
			{
				//NR DA FATURA INDICANDO QUE JA FOI FATURADO
				if (!string.IsNullOrEmpty(dr["nrfatura"].ToString()))
				{
					vlPago = Convert.ToDecimal(dr["nrfatura"].ToString());
				}
				//VALOR JA PAGO
				if (!string.IsNullOrEmpty(dr["vlPago"].ToString()))
				{
					vlPago += Convert.ToDecimal(dr["vlPago"].ToString());
				}
			}
			return vlPago;
		}
		public decimal GetPagamentoReembolsoReceptivo(int idReembolsoReceptivo)
		{
			decimal vlPago = 0;
			// The outer aggregate without GROUP BY always returns exactly one row. With no
			// accounts, both sums are NULL, the row's cells read as empty, and the result is 0.
			// Otherwise the result is the sum of invoice numbers plus the sum paid, which is
			// useful only as zero versus nonzero.
			string strSql = @"select sum(nrfatura) nrfatura, sum(vlPago) vlPago
                        from (
	                        select c.nrfatura,
	                        isnull((select sum(pagamentos.nvalor) from pagamentos where pagamentos.idconta = c.idconta),0) AS vlPago
	                        from contas c
	                        where c.idreembolsosreceptivos = {0}
                        ) as t
                         ";
			strSql = string.Format(strSql, idReembolsoReceptivo);

			DataTable dtF = executaQuerySql(strSql, fecharConexao: false);
			foreach (DataRow dr in dtF.Rows)
			{
				//NR DA FATURA INDICANDO QUE JA FOI FATURADO
				if (!string.IsNullOrEmpty(dr["nrfatura"].ToString()))
				{
					vlPago = Convert.ToDecimal(dr["nrfatura"].ToString());
				}
				//VALOR JA PAGO
				if (!string.IsNullOrEmpty(dr["vlPago"].ToString()))
				{
					vlPago += Convert.ToDecimal(dr["vlPago"].ToString());
				}
			}
			return vlPago;
		}
		/// <summary>
		/// Soma o valor do pagamento na conta corrente
		/// </summary>
		public decimal getPagamentos(string idConta)
        {
			// Returns 0 when the account has no payments; a non-integer idConta throws in
			// literalNumerico before querying.
			string strSql = @"SELECT        ISNULL(SUM(ISNULL(nvalor, 0)), 0) AS vlPago
FROM            Pagamentos AS p
WHERE        (idconta = {0})";
			strSql = string.Format(strSql, literalNumerico(idConta));
			return (decimal)executaEscalar(strSql, fecharConexao: false);
		}
		/// <summary>
		/// Soma o valor dos pagamentos das contas do título
		/// </summary>
		public decimal getPagamentosdoTitulo(string idtitulo)
        {
			// Sums payments across every account sharing the title; the WHERE on c turns the LEFT
			// JOIN into an inner one.
			string strSql = @"SELECT        ISNULL(SUM(ISNULL(nvalor, 0)), 0) AS vlPago
FROM            Pagamentos AS p
left outer join contas c on c.idconta = p.idconta
WHERE        (c.idtitulo = {0})";
			strSql = string.Format(strSql, literalNumerico(idtitulo));
			return (decimal)executaEscalar(strSql, fecharConexao: false);
		}

		public decimal getPagamentosComissaoPromotor(int idVenda)
		{
			return 0;
		}

		/// <summary>
		/// Verifica os pagamentos e a conferência do fornecedor de um item da venda
		/// </summary>
		public PagamentoItem verificaPagamentosItem(int idVenda, int idSeqItens, int idUnidade, int idusuarioSession, int idPromotor, string tpvenda = "Emissivo")
		{
			// Each helper shares this.trasacao, so its reads take part in the caller's
			// transaction. tpvenda is compared exactly and case-sensitively: "emissivo" takes the
			// non-Emissivo branch, and null throws here.
			cPagamentosPax cpagpax = new cPagamentosPax(this.trasacao);
			cVendaPax cvenpax = new cVendaPax(this.trasacao);
			PagamentoItem pagamentoItem = new PagamentoItem();
			if (tpvenda.Equals("Emissivo"))
			{
				pagamentoItem.vlPagamentoFornecedor = cpagpax.getPagamentosAoFornecedor(idVenda, idSeqItens);
				// Each pagamento… flag in this method is simply its vlPagamento… value compared
				// with 0, so it inherits the marker meaning of the Get… methods above.
				pagamentoItem.pagamentoFornecedor = (pagamentoItem.vlPagamentoFornecedor != 0 ? true : false);

				pagamentoItem.vlPagamentoCliente = getPagamentosCliente(idVenda, 0, 1);
				pagamentoItem.pagamentoCliente = (pagamentoItem.vlPagamentoCliente != 0 ? true : false);
				
				pagamentoItem.pagamentoClienteGeral = (pagamentoItem.vlPagamentoCliente != 0 ? true : false);
			}
			else
			{
				// The order matters: the sale-wide figure (item 0) sets pagamentoClienteGeral
				// first, then the item-level call overwrites vlPagamentoCliente. The stored value
				// is therefore per item, while the general flag keeps the sale-wide result.
				pagamentoItem.vlPagamentoCliente = getPagamentosCliente(idVenda, 0, 1);
				pagamentoItem.pagamentoClienteGeral = (pagamentoItem.vlPagamentoCliente != 0 ? true : false);

				pagamentoItem.vlPagamentoFornecedor = getPagamentoItemReceptivoFornecedor(idVenda, idSeqItens);
				pagamentoItem.pagamentoFornecedor = (pagamentoItem.vlPagamentoFornecedor != 0 ? true : false);
				
				pagamentoItem.vlPagamentoCliente = getPagamentosCliente(idVenda, idSeqItens, 1);
				pagamentoItem.pagamentoCliente = (pagamentoItem.vlPagamentoCliente != 0 ? true : false);


				pagamentoItem.vlPagamentoComissaoEmissor = GetPagamentoEmissor(idVenda, idSeqItens);
				pagamentoItem.pagamentoComissaoEmissor = (pagamentoItem.vlPagamentoComissaoEmissor != 0 ? true : false);
			}

			// The same tax helper serves IRRF and IOF, selected only by the operation code.
			pagamentoItem.vlPagamentoImposto = getPagamentosImposto(idVenda, idSeqItens, "FATPAGARIRRF");
			pagamentoItem.pagamentoImposto = (pagamentoItem.vlPagamentoImposto != 0 ? true : false);

			pagamentoItem.vlPagamentoIOF = getPagamentosImposto(idVenda, idSeqItens, "FATPAGARIOF");
			pagamentoItem.pagamentoIOF = (pagamentoItem.vlPagamentoIOF != 0 ? true : false);

			pagamentoItem.vlPagamentoPromotor = getPagamentosPromotor(idVenda, idSeqItens, idPromotor);
			pagamentoItem.pagamentoPromotor = (pagamentoItem.vlPagamentoPromotor != 0 ? true : false);

			pagamentoItem.vlPagamentoPrePagamento = getPagamentoPrePagamento(idVenda, idSeqItens);
			pagamentoItem.pagamentoPrePagamento = (pagamentoItem.vlPagamentoPrePagamento != 0 ? true : false);

			pagamentoItem.vlPagamentoRepasse = GetPagamentoRepasse(idVenda, idSeqItens);
			pagamentoItem.pagamentoRepasse = (pagamentoItem.vlPagamentoRepasse != 0 ? true : false);

			pagamentoItem.vlPagamentoVendedor = GetPagamentoVendedorExtra(idVenda, idSeqItens);
			pagamentoItem.pagamentoVendedor = (pagamentoItem.vlPagamentoVendedor != 0 ? true : false);

			pagamentoItem.vlPagamentoReembolso = (decimal)getPagamentosReembolsoCartoesVenda(idVenda);
			pagamentoItem.pagamentoReembolso = (pagamentoItem.vlPagamentoReembolso != 0 ? true : false);


			DataTable dtConfFornecedor = cvenpax.verificaSituacaoFornecedor(idVenda, idSeqItens);


			cParametrosContabeis retornoParametroSistema = new cParametrosContabeis(this.trasacao);
			retornoParametroSistema.carregarParametros(idUnidade);
			// True only when the unit's parameter equals exactly 1.
			pagamentoItem.geraContaDinheiro = (retornoParametroSistema.dsGerarContasPagoDinheiro == 1);

			bool confConfirmada = false;
			bool confPendente = false;

			// Sets confConfirmada if any row has status "2" in either the supplier column or the
			// supplier-commission column, and confPendente if any row has "1". The scan stops once
			// both are found. Values are compared as text, and DBNull reads as "", so it never
			// matches.
			foreach (DataRow dr in dtConfFornecedor.Rows)
			{
				if (!confConfirmada)
				{
					confConfirmada = ((dr["nStatusFornecedor"]?.ToString() ?? "") == "2" || (dr["nStatusFornecedorComissao"]?.ToString() ?? "") == "2");
				}

				if (!confPendente)
				{
					confPendente = ((dr["nStatusFornecedor"]?.ToString() ?? "") == "1" || (dr["nStatusFornecedorComissao"]?.ToString() ?? "") == "1");
				}

				if (confConfirmada && confPendente)
				{
					break;
				}
			}

			// Only the confirmed state is stored on the result; the pending state serves only to
			// end the scan early.
			pagamentoItem.fornecedorConferido = confConfirmada;

			return pagamentoItem;
		}

		/// <summary>
		/// Exclui as contas de uma determinada venda selecionada.
		/// </summary>
		public void deletacontas(object idvenda, int deletartodos = 0)
        {
            // With deletartodos 1, every account of the sale is deleted. Any other value deletes
            // only uninvoiced card accounts whose card sale has no payment on any of its accounts
            // and no invoiced account. For example, if card 10 has account A paid and B unpaid,
            // neither is deleted.
            string strsql = "";
            if (deletartodos == 1)
            {
                strsql = @" delete from contas  where idvenda = {0} ";
            }
            else
            {
                strsql = @" delete from contas  where idvenda = {0}  AND nrfatura is null AND(idcartoesdavenda > 0)
                    and not exists(select nvalor from pagamentos p left outer join contas x
                    on x.idconta = p.idconta where x.idcartoesdavenda = contas.idcartoesdavenda)
                    and not exists(select nrfatura from contas x where x.idcartoesdavenda = contas.idcartoesdavenda and nrfatura is not null)
                   ";
            }

            // idvenda may be any object; it must hold an integer or literalNumerico throws before
            // the delete runs.
            strsql = string.Format(strsql, literalNumerico(idvenda));

            executaQuerySql(strsql, false);
        }

        /// <summary>
        /// Rotina que faz a exclusão das contas gerada para uma 
        /// Venda. Exclui somente as contas sem fatura e sem pagamento que possuem o IDcartoesdavenda correspondente ao Id indicado.
        /// </summary>
        public void removeContasCartoesDaVenda(int idVenda, int idCartoesDaVenda)
        {
            // Unlike deletacontas, this checks payments account by account. An uninvoiced account
            // is removed when it has no payment rows, or when all of its payment values are NULL.
            // For card 10 with account A paid and B unpaid, B is deleted and A is kept.
            string strSql = @"DELETE FROM contas
WHERE        (idvenda = {0}) AND nrfatura is null AND (idCartoesDaVenda = {1}) AND
							 ((SELECT        SUM(nvalor) AS Expr1
								 FROM            Pagamentos AS p
								 WHERE        (idconta = contas.idconta)) IS NULL)";
			strSql = string.Format(strSql, idVenda, idCartoesDaVenda);
			executaNaoQuery(strSql, fecharConexao: false);
        }

        public void gerarContasVenda(cVendasMes venda, int idUsuarioSession)
        {
        }
		/// <summary>
		/// Retorna o valor pago para os cartões da venda.
		/// Se ainda não houver pagamento, retorna o total das contas já faturadas.
		/// </summary>
		public decimal getPagamentosCartaoDaVenda(int idVenda, int idCartoesDaVenda, bool fecharConexao = true)
        {
            // An idCartoesDaVenda of 0 covers every card account of the sale. AND binds tighter
            // than OR, so the condition reads "card equals {1}" OR "{1} is 0 AND the account has a
            // card".
            decimal totalPago = 0.0m;

            try
            {
				{
					string strSql = @"
				SELECT
					ISNULL(SUM(Pg.nvalor), 0) AS Pgto
				FROM
					Pagamentos AS Pg LEFT OUTER JOIN
					contas AS c ON c.idconta = Pg.idconta
				WHERE
					(c.idvenda = {0}) AND (c.idCartoesDaVenda = {1} or 0 = {1} and c.idCartoesDaVenda > 0)";
					strSql = string.Format(strSql, idVenda, idCartoesDaVenda);
					totalPago = (decimal)executaEscalar(strSql, fecharConexao);
					// The fallback also runs when payments net to exactly 0, such as +50 and -50.
					// It then returns the title total of invoiced accounts instead, or 0 if none
					// are invoiced.
					if (totalPago == 0)
					{
                        //se o pagamento p esse cartão não foi feito ainda, verifica se houve baixa na conta para esse cartão
						//recupera o valor das contas com nrfatura
						strSql = @" SELECT COALESCE(sum(vltitulo), 0) FROM CONTAS as c WHERE c.nrfatura is not null and 
                    (c.idvenda = {0}) AND(c.idCartoesDaVenda = {1} or 0 = {1} and c.idCartoesDaVenda > 0)";
						strSql = string.Format(strSql, idVenda, idCartoesDaVenda);
						totalPago = (decimal)executaEscalar(strSql, fecharConexao);
					}
                }
                return totalPago;
            }
            catch
            {
                throw;
            }
        }


    }
}
