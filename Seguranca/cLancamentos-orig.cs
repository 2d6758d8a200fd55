/*
 * Records sale-schedule ledger entries and runs reporting stored procedures. The two Gerar methods
 * fill a cLancamentos passed in by the caller with values from a sale item dictionary and an
 * account dictionary. They insert it, then clear it so the same instance can be reused for the
 * next entry. The api and busca methods build an EXEC text from period strings escaped by
 * escapaSql, pass it to executaQuerySqlListDynamic and return its rows. getFechamentoContaContabil
 * asks cCaixa, on the caller's transaction, whether up to six accounts accept movement on a
 * payment date, and returns a message or an empty string.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;

namespace Seguranca
{
    public partial class cLancamentos : cGeradorSql
    {
        /// <summary>
        /// Writes one entry through addCampo on the lancamentos argument, not on this instance.
        /// item must hold the Venda, Sequencia, Item, Unidade, DataReserva, DataApresentacao and
        /// Escala keys, and contasReceptivo the contaFornecedor and idContaFornecedor keys, or the
        /// dictionary lookup throws. A zero or negative valorLancamento writes nothing.
        /// </summary>
        public void GerarLancamentosEscala(cLancamentos lancamentos, Dictionary<string, dynamic> item, string tipoServico, decimal valorLancamento, Dictionary<string, dynamic> contasReceptivo, int fornecedor, string operacao, int usuario)
        {
            if (valorLancamento > 0)
            {
                // With Venda 120, Sequencia 3 and tipoServico "TRANSFER", the text is "VENDA Nº
                // 120 - 3, TRANSFER".
                var complemento = $"VENDA Nº {item["Venda"]} - {item["Sequencia"]}, {tipoServico}";
                // Only positive values get past the guard above, so this yields "C" here.
                var operacaoReceita = valorLancamento >= 0 ? "C" : "D";

                lancamentos.addCampo("idvenda", item["Venda"]);
                lancamentos.addCampo("idlancamentodavenda", item["Venda"]);
                lancamentos.addCampo("iditem", item["Item"]);
                lancamentos.addCampo("idunidade", item["Unidade"]);
                // idempresa takes the Unidade value, the same one given to idunidade.
                lancamentos.addCampo("idempresa", item["Unidade"]);
                lancamentos.addCampo("dtmovimento", item["DataReserva"]);
                lancamentos.addCampo("dtcompetencia", item["DataApresentacao"]);
                lancamentos.addCampo("dscomplemento", complemento, true);
                lancamentos.addCampo("vlvalor", valorLancamento, true);
                lancamentos.addCampo("vlvalormo", valorLancamento, true);
                lancamentos.addCampo("dsoperacao", operacaoReceita, true);
                lancamentos.addCampo("idcontacontabil", contasReceptivo["contaFornecedor"]);
                lancamentos.addCampo(" idreduzido", contasReceptivo["idContaFornecedor"]);
                lancamentos.addCampo("idexterno", fornecedor, true);
                lancamentos.addCampo("idmoeda", 1, true);
                lancamentos.addCampo("dssistemagerou", "S", true);
                lancamentos.addCampo("dsoperacaocontas", operacao, true);
                lancamentos.addCampo("idusuario", usuario, true);
                lancamentos.addCampo("idescala", item["Escala"]);
                // AllClean after Insert empties the collected fields, so a later call on the same
                // object starts from an empty list instead of adding to this entry's fields.
                lancamentos.Insert(usuario);
                lancamentos.AllClean();
            }
        }

        /// <summary>
        /// Posts the company commission against the receitaReceptivo account, using property
        /// assignment and InsertObj. The sign is carried by dsoperacao, not by the stored amount.
        /// </summary>
        public void GerarComissaoEmpresaEscala(cLancamentos lancamentos, Dictionary<string, dynamic> item, string operacao, decimal comissaoEmpresa, Dictionary<string, dynamic> contasReceptivo, int usuario)
        {
            // The sign is read before the amount is made positive. For example, -150 gives
            // dsoperacao "D" with vlvalor 150, while 150 gives "C" with 150.
            var operacaoReceita = comissaoEmpresa >= 0 ? "C" : "D";
            comissaoEmpresa = comissaoEmpresa < 0 ? comissaoEmpresa * -1 : comissaoEmpresa;

            // A zero commission writes nothing.
            if (comissaoEmpresa != 0)
            {
                // Clearing first drops any fields an earlier use left on the shared object, so
                // they cannot leak into this insert.
                lancamentos.AllClean();

                lancamentos.idvenda            = item["Venda"];
                lancamentos.idItem            = item["Item"];
                lancamentos.idunidade          = item["Unidade"];
                lancamentos.idempresa          = item["Unidade"];
                lancamentos.dtmovimento        = item["DataReserva"];
                lancamentos.dtCompetencia      = item["DataApresentacao"];
                // Venda 120 and Sequencia 3 give "VENDA Nº 120-3-FATCOMISSAOITEM".
                lancamentos.dscomplemento      = $"VENDA Nº {item["Venda"]}-{item["Sequencia"]}-FATCOMISSAOITEM";
                lancamentos.vlvalor            = comissaoEmpresa;
                lancamentos.vlvalormo          = comissaoEmpresa;
                lancamentos.dsoperacao         = operacaoReceita;
                lancamentos.idcontacontabil    = contasReceptivo["receitaReceptivo"];
                lancamentos.idreduzido         = contasReceptivo["idReceitaReceptivo"];
                // Set to 0 here, unlike the supplier id that GerarLancamentosEscala stores.
                lancamentos.idexterno          = 0;
                lancamentos.idmoeda            = 1;
                lancamentos.dssistemagerou     = "S";
                lancamentos.dsoperacaocontas   = "FATCOMISSAOITEM";
                lancamentos.idusuario          = usuario;
                lancamentos.idlancamentodavenda= item["Venda"];
                lancamentos.idescala           = item["Escala"];
                lancamentos.InsertObj(usuario, true);
                lancamentos.AllClean();
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside an N'...' literal; for example,
        /// O'Neil becomes O''Neil. A null stays null and is written as an empty string by the
        /// interpolation.
        /// </summary>
        private static string escapaSql(string valor)
        {
            return valor?.Replace("'", "''");
        }

        /// <summary>
        /// Each period string is escaped and placed inside an N'...' literal. The true flag goes to
        /// executaQuerySqlListDynamic unchanged, as in every query method here.
        /// </summary>
        public List<Dictionary<string, object>> apiLancamentosContabeis(string periodoInicial, string periodoFinal)
        {
            string query = $@"EXEC [dbo].[api_LancamentosContabeis] 
                                    @periodoinicial = N'{escapaSql(periodoInicial)}',
                                    @periodofinal = N'{escapaSql(periodoFinal)}' ";
            return executaQuerySqlListDynamic(query, true);
        }

        public List<Dictionary<string, object>> apiLancamentosContabeisResultado(string periodoInicial, string periodoFinal)
        {
            string query = $@"EXEC [dbo].[api_LancamentosContabeis_resultado] @periodoinicial = N'{escapaSql(periodoInicial)}', @periodofinal = N'{escapaSql(periodoFinal)}' ";
            return executaQuerySqlListDynamic(query, true);
        }

        public List<Dictionary<string, object>> apiContasAbertas(string periodoInicial, string periodoFinal, int qualPeriodo)
        {
            // Arguments are passed by position, so their order must match the procedure's
            // parameter order. qualPeriodo is sent inside quotes.
            string query = $@"EXEC [dbo].[NK_apiContasAbertas]  N'{escapaSql(periodoInicial)}', N'{escapaSql(periodoFinal)}', '{qualPeriodo}' ";
            return executaQuerySqlListDynamic(query, true);
        }

        public List<Dictionary<string, object>> apiContasBaixadas(string periodoInicial, string periodoFinal)
        {
            string query = $@"EXEC	[dbo].[api_ContasBaixadas] @DataInicial = N'{escapaSql(periodoInicial)}', @DataFinal = N'{escapaSql(periodoFinal)}' ";
            return executaQuerySqlListDynamic(query, true);
        }

        public List<Dictionary<string, object>> api_VendasRentabilidade_itens(string periodoInicial, string periodoFinal, int qualPeriodo, int nSistema)
        {
            // Integer parameters go into the text unquoted and are not escaped. @nLote is fixed at
            // 0.
            string query = $@" EXEC [dbo].[api_VendasRentabilidade_itens]
		@DataInicial = N'{escapaSql(periodoInicial)}',
		@DataFinal = N'{escapaSql(periodoFinal)}',
		@QualPeriodo = {qualPeriodo},
		@nSistema = {nSistema},
	    @nLote = 0";
            return executaQuerySqlListDynamic(query, true);
        }

        public List<Dictionary<string, object>> api_ContasAbertas_Produtos(string periodoInicial, string periodoFinal, int qualPeriodo)
        {
            string query = $@" EXEC	[dbo].[api_ContasAbertas_Produtos] @DataInicial = N'{escapaSql(periodoInicial)}',@DataFinal = N'{escapaSql(periodoFinal)}', @QualPeriodo = {qualPeriodo}";
            return executaQuerySqlListDynamic(query, true);
        }

        public List<Dictionary<string, object>> api_ContasBaixadas_produtos(string periodoInicial, string periodoFinal)
        {
            string query = $@" EXEC [dbo].[api_ContasBaixadas_produtos]	@DataInicial = N'{escapaSql(periodoInicial)}', @DataFinal = N'{escapaSql(periodoFinal)}' ";
            return executaQuerySqlListDynamic(query, true);
        }

        public List<Dictionary<string, object>> api_LancamentosContabeisTodos(string periodoInicial, string periodoFinal, string tipoConta)
        {
            string query = $@" EXEC [dbo].[api_LancamentosContabeisTodos]		@periodoinicial = N'{escapaSql(periodoInicial)}',		@periodofinal = N'{escapaSql(periodoFinal)}',		@tipoconta = N'{escapaSql(tipoConta)}' ";
            return executaQuerySqlListDynamic(query, true);
        }

        public List<Dictionary<string, object>> buscaReceitasDespesas(string dtInicial, string dtFinal, int idPacote, int idReduzido, int idFilial)
        {
            // Parameters are named, so their order here need not match the procedure's
            // declaration.
            string query = $@" EXEC	[dbo].[sp_receitasDespesas]
		                            @dtInicial = N'{escapaSql(dtInicial)}',
		                            @dtFinal = N'{escapaSql(dtFinal)}',
		                            @idFilial = {idFilial},
		                            @idReduzido = {idReduzido},
		                            @idPacote = {idPacote} ";
            return executaQuerySqlListDynamic(query, true);
        }

        /// <summary>
        /// Returns an empty string when movement is allowed for all six accounts; otherwise it
        /// returns a message naming the first account whose cash box is not open.
        /// </summary>
        public string getFechamentoContaContabil(SqlTransaction transaction, string txtdatapagamento, string pIDContacontabil1, string pIDContacontabil2, string pIDContacontabil3, string pIDContacontabil4, string pIDContacontabil5, string pIDContacontabil6){
            var financeiro = new cCaixa(transaction);

            // Parsed with the current culture's date rules. Unparsable text makes
            // Convert.ToDateTime throw before any account is checked.
            DateTime dtpagamento = Convert.ToDateTime(txtdatapagamento);
            // A null or empty id becomes 0. Any other non-numeric text makes Convert.ToInt32
            // throw.
            int nIDContacontabil1 = (!string.IsNullOrEmpty(pIDContacontabil1) ? Convert.ToInt32(pIDContacontabil1) : 0);
            int nIDContacontabil2 = (!string.IsNullOrEmpty(pIDContacontabil2) ? Convert.ToInt32(pIDContacontabil2) : 0);
            int nIDContacontabil3 = (!string.IsNullOrEmpty(pIDContacontabil3) ? Convert.ToInt32(pIDContacontabil3) : 0);
            int nIDContacontabil4 = (!string.IsNullOrEmpty(pIDContacontabil4) ? Convert.ToInt32(pIDContacontabil4) : 0);
            int nIDContacontabil5 = (!string.IsNullOrEmpty(pIDContacontabil5) ? Convert.ToInt32(pIDContacontabil5) : 0);
            int nIDContacontabil6 = (!string.IsNullOrEmpty(pIDContacontabil6) ? Convert.ToInt32(pIDContacontabil6) : 0);

            // All six accounts are checked, including those left at 0, before any result is
            // examined.
            int fecha1 = financeiro.fncfechaMovimentoContabil(dtpagamento, nIDContacontabil1, 0);
            int fecha2 = financeiro.fncfechaMovimentoContabil(dtpagamento, nIDContacontabil2, 0);
            int fecha3 = financeiro.fncfechaMovimentoContabil(dtpagamento, nIDContacontabil3, 0);
            int fecha4 = financeiro.fncfechaMovimentoContabil(dtpagamento, nIDContacontabil4, 0);
            int fecha5 = financeiro.fncfechaMovimentoContabil(dtpagamento, nIDContacontabil5, 0);
            int fecha6 = financeiro.fncfechaMovimentoContabil(dtpagamento, nIDContacontabil6, 0);


            if (fecha1 == 0 && fecha2 == 0 && fecha3 == 0 && fecha4 == 0 && fecha5 == 0 && fecha6 == 0) return "";
            // A result of 1 is reported as a closed cash box. Accounts are tested in order 1 to 6,
            // so only the first match is named; for example, fecha1 0 and fecha2 1 names account
            // 2.
            if (fecha1 == 1) return string.Format("Caixa da conta ({0}) não está aberto.", nIDContacontabil1);
            if (fecha2 == 1) return string.Format("Caixa da conta ({0}) não está aberto.", nIDContacontabil2);
            if (fecha3 == 1) return string.Format("Caixa da conta ({0}) não está aberto.", nIDContacontabil3);
            if (fecha4 == 1) return string.Format("Caixa da conta ({0}) não está aberto.", nIDContacontabil4);
            if (fecha5 == 1) return string.Format("Caixa da conta ({0}) não está aberto.", nIDContacontabil5);
            if (fecha6 == 1) return string.Format("Caixa da conta ({0}) não está aberto.", nIDContacontabil6);
            // Reached when some check returned a value other than 0 and none returned 1.
            return "";
        }



    }
}
