/*
 * Reads and rebuilds the ComissoesGeradas_vendas table of per-sale commission figures, and turns a
 * commission amount into a payable title. The period loaders first delete a period's rows that
 * carry no idfatura, then refill them from a stored procedure through INSERT ... EXEC; the readers
 * query that table or call commission procedures. Free values pass through EscapaAspas to sit
 * inside quoted literals, and ids pass through NumeroSql or ListaNumerosSql so only integer text
 * reaches the SQL. gerarContas fills one cContas record inside the caller's transaction.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cComissoesGeradas : cGeradorSql
    {
        public int idComissoesGeradas { get; set; }
        public DateTime dDataInicial { get; set; }
        public DateTime ddDataFinal { get; set; }
        public int idUnidade { get; set; }
        public int idClassificaoUsuario { get; set; }
        public int idUsuario { get; set; }
        public int idMeta { get; set; }
        public decimal vlComissao { get; set; }
        public decimal perComissao { get; set; }
        public decimal perMeta { get; set; }
        public int idFatura { get; set; }
        public decimal vlTotalVendido { get; set; }
        public decimal vlTotaldoLucro { get; set; }
        public decimal vlResultadoAB { get; set; }
        public string origem { get; set; }

        public cComissoesGeradas()
         : base("ComissoesGeradas")
        { 
        
        }

        /// <summary>
        /// A non-null transaction supplies the inherited trasacao and conexao, binding this
        /// instance to that transaction's connection.
        /// </summary>
        public cComissoesGeradas(SqlTransaction ttransacao)
            : base("ComissoesGeradas")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a T-SQL string literal; for
        /// example, d'agua becomes d''agua. A null value becomes an empty string through
        /// Convert.ToString.
        /// </summary>
        private static string EscapaAspas(object valor)
        {
            return Convert.ToString(valor).Replace("'", "''");
        }

        /// <summary>
        /// Converts to a 64-bit integer and back to invariant text. Strings must hold a whole
        /// number, with surrounding spaces allowed, or FormatException is thrown; values beyond the
        /// long range throw OverflowException, null becomes 0, and a boxed double or decimal is
        /// rounded.
        /// </summary>
        private static string NumeroSql(object valor)
        {
            return Convert.ToInt64(valor, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Normalises a comma-separated id list item by item, so " 3, 7,12" becomes "3,7,12". An
        /// empty string or a trailing comma leaves an empty item, which makes NumeroSql throw
        /// FormatException.
        /// </summary>
        private static string ListaNumerosSql(string valores)
        {
            return string.Join(",", valores.Split(',').Select(v => NumeroSql(v)));
        }

        public DataTable gridComissoesGeradas(object classificacao, object dtinicial, object dtfinal, object filial)
        {
            
            string query = "COMISSOES_GERADAS '{0}', '{1}', '{2}', '{3}'";
            query = string.Format(query, EscapaAspas(classificacao), EscapaAspas(dtinicial), EscapaAspas(dtfinal), EscapaAspas(filial));
            return executaQuerySql(query, true);
        }

        public DataTable ComissoesGeradasVendas(object dtinicial, object dtfinal, object filial)
        {

            string query = "COMISSAO_GERADAPORVENDA'{0}', '{1}', '{2}'";
            query = string.Format(query, EscapaAspas(dtinicial), EscapaAspas(dtfinal), EscapaAspas(filial));
            return executaQuerySql(query, true);
        }


        public DataTable getTotalizaComissaoGeradas_Vendas(object  dtinicial, object  dtfinal, object idemissor, string idVendas, bool fechaConexao = false)
        {
            string query = "";
            // Only a string "0" or "" selects the query over all emitters. A non-string value such
            // as a boxed int 0, or null, fails the as-cast and takes the filtered branch.
            if ((idemissor as string) == "0" || (idemissor as string) == "")
            {
                // Returns one row per idEmissor and idunidade pair, with the sold and received
                // totals of the listed sales.
                query = "select idEmissor,idunidade,\r\n\r\n                    sum(vlTotalVendido) as vlrTotalVendas,\r\n\r\n                    sum(vlTotalRecebido) as vlrTotalRecebido\r\n\r\n                    from ComissoesGeradas_vendas \r\n\r\n                    where idvenda in (" + ListaNumerosSql(idVendas) + ")\r\n\r\n                    group by idEmissor,idunidade ";
            }
            else
            {
                query = string.Format("select  idEmissor,idunidade,\r\n\r\n                    sum(vlTotalVendido) as vlrTotalVendas,\r\n\r\n                    sum(vlTotalRecebido) as vlrTotalRecebido\r\n\r\n                    from ComissoesGeradas_vendas \r\n\r\n                    where idvenda in ({0})\r\n\r\n                    and idemissor= '{1}'  \r\n\r\n                    group by idEmissor,idunidade    ", ListaNumerosSql(idVendas), EscapaAspas(idemissor));
                query = string.Format(query, dtinicial, dtfinal,idemissor);

            }
            return executaQuerySql(query, fechaConexao);
        }

        public DataTable ComissoesGeradasVendasPorIDVenda(object idvenda)
        {
            // The id goes through NumeroSql, so non-integer input throws before any query runs.
            string query = string.Format("select * from ComissoesGeradas_vendas where idvenda = {0}", NumeroSql(idvenda));
            query = string.Format(query);
            return executaQuerySql(query, false);
        }

        public void GetRecebidosdoPeriodo(string DataInicial, string DataFinal)
        {
            string query = "";

            // Deleting first makes a rerun for the same period replace the rows not yet tied to a
            // fatura instead of adding a second set. Rows with idfatura set stay, and the period
            // is matched on the exact date text given.
            query = "delete from ComissoesGeradas_vendas where dDataInicial = '" + EscapaAspas(DataInicial) + "' and ddatafinal = '" + EscapaAspas(DataFinal) + "' and idfatura is null ";
            executaQuerySql(query, false);

            // INSERT ... EXEC writes the procedure's result set straight into the listed columns,
            // so its column order must match that list.
            query = " insert into ComissoesGeradas_vendas(idvenda,vlTotalRecebido,vlTotalVendido,idemissor,idunidade,dDataInicial,dDataFinal)\r\n            EXEC\t[dbo].[vendas_por_emissor_totalrecebido_porvenda]\r\n\t\t    @DataInicial_1 = '" + EscapaAspas(DataInicial) + "',\r\n\t\t    @DataFinal_1 = '" + EscapaAspas(DataFinal) + "' ";
            executaQuerySql(query, false);
        }

        public void GetComissaoPorVendaPeriodo(string DataInicial, string DataFinal, string classificacaoUsuario)
        {
            string query = "";
            // The delete is also narrowed to the user classification, so refreshing one
            // classification leaves the other classifications' rows for the period in place.
            query = "delete from ComissoesGeradas_vendas where dDataInicial = '" + EscapaAspas(DataInicial) + "' and ddatafinal = '" + EscapaAspas(DataFinal) + "' and idClassificacao = '" + EscapaAspas(classificacaoUsuario) + "' and idfatura is null ";
            executaQuerySql(query, false);

            // Here classificacaoUsuario must parse as an integer; otherwise NumeroSql throws while
            // this text is built, after the delete above has already run.
            query = "  insert into ComissoesGeradas_vendas(idvenda, idseqitens, idRegiao, tpcalculo, idUnidade, idUsuario, idPessoa,vlTotalVendido, nTotalLucro, ComissaoEmissor, dDataInicial, dDataFinal, idClassificacao)\r\n                        exec [dbo].[vendas_por_outros_metas]\r\n\t\t                  @DataInicial = N'" + EscapaAspas(DataInicial) + "',\r\n\t\t                  @DataFinal = N'" + EscapaAspas(DataFinal) + "',\r\n\t\t                  @ClassificacaoUsuario = " + NumeroSql(classificacaoUsuario) + ",\r\n                          @getVendas = 1 ";
            executaQuerySql(query, false);
        }
        /// <summary>
        /// Creates one open payable title with a single installment for the commission. It is
        /// numbered by cSequenciaControle and built on the trasacao argument, which is used instead
        /// of the inherited field.
        /// </summary>
        public void gerarContas(System.Data.SqlClient.SqlTransaction trasacao, string idfatura, string dtContabil, string valorComissao, int idPessoa, int idEmpresa, string obs, int idUsuarioSessao, int idtptitulo, int idpartida, int idcontrapartida, string idFaturaContas)
        {
            cContas rsTitulos = new cContas(trasacao);
            int resultSequencia = cSequenciaControle.gerarSeqInclusaoTitulo(trasacao, idUsuarioSessao, "Titulo Comissão");

            rsTitulos.AllClean();
            rsTitulos.addCampo("idtitulo", resultSequencia, true);
            rsTitulos.addCampo("idfatComissao", idfatura, true);
            rsTitulos.addCampo("dtemissao", dtContabil, true);
            rsTitulos.addCampo("dtvencimento", dtContabil, true);
            rsTitulos.addCampo("idmoeda", 1, true);
            rsTitulos.addCampo("flprovisao",1, true);
            // Decimal commas become points for the SQL value, so "1234,56" becomes "1234.56"; the
            // same text fills all four amount fields.
            rsTitulos.addCampo("vlfaturamo", valorComissao.Replace(",", "."), true);
            rsTitulos.addCampo("vltitulomo", valorComissao.Replace(",", "."), true);
            rsTitulos.addCampo("vlfatura", valorComissao.Replace(",", "."), true);
            rsTitulos.addCampo("vltitulo", valorComissao.Replace(",", "."), true);
            rsTitulos.addCampo("tpconta", 2, true);//PAGAR
            // For example, obs "Comissao" for person 42 gives "Comissao GERADA PARA A PESSOA 42".
            rsTitulos.addCampo("dsobservacao", obs + " GERADA PARA A PESSOA " + idPessoa.ToString(), true);
            rsTitulos.addCampo("idbanco", 1, true);
            rsTitulos.addCampo("idcreddev", idPessoa, true);
            rsTitulos.addCampo("idunidade", idEmpresa, true);
            rsTitulos.addCampo("idempresa", idEmpresa, true);
            rsTitulos.addCampo("naberfech", 0, true);//abertos
            rsTitulos.addCampo("idtptitulo", idtptitulo, true);
            rsTitulos.addCampo("dsoperacao", "FATPAGAREMISSOR", true);
            rsTitulos.addCampo("idPartida", idpartida, true);
            rsTitulos.addCampo("idContrapartida", idcontrapartida, true);
            rsTitulos.addCampo("idparcela", 1, true);
            rsTitulos.addCampo("nrparcelas", 1, true);

            // Only an empty string skips nrfatura; any other value, null included, is added.
            if (idFaturaContas != "")
            {
                rsTitulos.addCampo("nrfatura", idFaturaContas, true);
            }

            // Nothing is written until this call, after every field has been set.
            rsTitulos.Insert(idUsuarioSessao);
            
        }
    }
}
