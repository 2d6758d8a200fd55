/*
 * Wraps four SQL Server reporting procedures. Each one builds a single call text from its
 * arguments and hands it to the inherited executaQuerySql, which returns the result as a
 * DataTable. Dates are sent as year-month-day text inside N'' literals, and integers are appended
 * as they are, so each method's arguments map one to one onto the procedure's named parameters. A
 * transaction passed to the second constructor binds the instance to that transaction's
 * connection. A small arithmetic helper for proportional values sits alongside the calls.
 */
using System;
using System.Data;

namespace Seguranca
{
    public class cComissaoEmissorResumo: cGeradorSql
    {
        public cComissaoEmissorResumo()
            : base("")
        {}
        /// <summary>
        /// When a transaction is given, the inherited trasacao and conexao fields are taken from
        /// it, so this instance works on the transaction's own connection; null leaves whatever the
        /// base constructor set.
        /// </summary>
        public cComissaoEmissorResumo(System.Data.SqlClient.SqlTransaction ttransacao)
          : base("") 
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        public DataTable sp_vendas_bilheteportrechoTAM(DateTime PeridoInicial, DateTime PeriodoFinal, int idUnidade, int IdFornecedor, int IncluirTam)
        {
            // The procedure name opens the batch, which T-SQL runs as an EXEC. Only the date part
            // of each DateTime is sent, formatted yyyy-MM-dd.
            string query = "[dbo].[vendas_bilheteportrecho] @PeridoInicial = N'" + PeridoInicial.ToString("yyyy-MM-dd") + "', @PeriodoFinal = N'" + PeriodoFinal.ToString("yyyy-MM-dd") + "', @idUnidade = " + idUnidade + ", @IdFornecedor = " + IdFornecedor + ", @IncluirTam = " + IncluirTam;
            return executaQuerySql(query, false);
        }

        public DataTable sp_vendas_bilheteportrechoGOL(DateTime PeridoInicial, DateTime PeriodoFinal, int idUnidade, int IdFornecedor)
        {
            string query = "[dbo].[vendas_bilheteportrechoGOL] @PeridoInicial = N'" + PeridoInicial.ToString("yyyy-MM-dd") + "', @PeriodoFinal = N'" + PeriodoFinal.ToString("yyyy-MM-dd") + "', @idUnidade = " + idUnidade + ", @IdFornecedor = " + IdFornecedor;
            return executaQuerySql(query, false);
        }

        public DataTable sp_comissaoemissor_resumo(DateTime DataInicial, DateTime DataFinal, int Filial, int CentroCusto, int Emissor,int Qperiodo, int QLugarCentroCusto, int Servico ,int Pacote, int Fornecedor, int Agrupamento, int VendasPortal, int QualPessoa, int Contabilizadas, int Grupo, int Ordenar, int RegiaoEstado, int RegiaoBrasil)
        {
            // Several arguments reach parameters with other names: Contabilizadas goes to
            // @FilContabilizadas, Grupo to @FilGrupos, Ordenar to @Ordenacao and RegiaoBrasil to
            // @RegiaoPais.
            string query = "[dbo].[COMISSAOEMISSOR_RESUMO] @DataInicial = N'" + DataInicial.ToString("yyyy-MM-dd") + "', @DataFinal = N'" + DataFinal.ToString("yyyy-MM-dd") +  "', @Filial = " + Filial + ", @CentroCusto = " + CentroCusto + ", @Emissor = " + Emissor + ", @Qperiodo = " + Qperiodo + ", @QLugarCentroCusto = " + QLugarCentroCusto + ", @Servico = " + Servico + ", @Pacote = " + Pacote + ", @Fornecedor = " + Fornecedor + ", @Agrupamento = " + Agrupamento + ", @VendasPortal = " + VendasPortal + ", @QualPessoa = " + QualPessoa + ", @FilContabilizadas = " + Contabilizadas + ", @FilGrupos = " + Grupo + ", @Ordenacao = "+ Ordenar + ", @RegiaoEstado = " + RegiaoEstado + ", @RegiaoPais = "+ RegiaoBrasil;
            return executaQuerySql(query, true);

        }

        public DataTable sp_comissaoemissor_resumo_moedas(DateTime DataInicial, DateTime DataFinal, int Filial, int CentroCusto, int Emissor, int Qperiodo, int QLugarCentroCusto, int Servico, int Pacote, int Fornecedor, int Agrupamento, int VendasPortal, int QualPessoa, int Contabilizadas, int Grupo, int Ordenar, int RegiaoEstado, int RegiaoBrasil)
        {
            // Uses the same argument list and parameter mapping as sp_comissaoemissor_resumo, but
            // calls COMISSAOEMISSOR_RESUMO_MOEDAS instead.
            string query = "[dbo].[COMISSAOEMISSOR_RESUMO_MOEDAS] @DataInicial = N'" + DataInicial.ToString("yyyy-MM-dd") + "', @DataFinal = N'" + DataFinal.ToString("yyyy-MM-dd") + "', @Filial = " + Filial + ", @CentroCusto = " + CentroCusto + ", @Emissor = " + Emissor + ", @Qperiodo = " + Qperiodo + ", @QLugarCentroCusto = " + QLugarCentroCusto + ", @Servico = " + Servico + ", @Pacote = " + Pacote + ", @Fornecedor = " + Fornecedor + ", @Agrupamento = " + Agrupamento + ", @VendasPortal = " + VendasPortal + ", @QualPessoa = " + QualPessoa + ", @FilContabilizadas = " + Contabilizadas + ", @FilGrupos = " + Grupo + ", @Ordenacao = " + Ordenar + ", @RegiaoEstado = " + RegiaoEstado + ", @RegiaoPais = " + RegiaoBrasil;
            return executaQuerySql(query, true);

        }

        public decimal CalculaPorcentagem(decimal valor1, decimal valor2, decimal valor3) 
        {
            // Returns valor2 times valor3 divided by valor1; for example, 200, 50 and 100 give
            // 5000 / 200 = 25. A valor1 of zero throws DivideByZeroException.
            return ((valor2 * valor3) / valor1);
        }
    }
}
