using System.Collections.Generic;

namespace Seguranca
{
    /// <summary>
    /// The tariffs of the services seen by their supplier (Tarifario).
    /// </summary>
    public class cTarifaServicos : cGeradorSql
    {
        public cTarifaServicos() : base("Tarifario", null, "")
        {
        }

        /// <summary>
        /// The suppliers (fornecedor) of the service's tariffs valid on dtValidade (yyyy-MM-dd),
        /// the newest tariff first.
        /// </summary>
        public List<Dictionary<string, object>> buscaFornecedorPorIDServico(int idServico, string dtValidade)
        {
            addParametro("idServico", idServico);
            addParametro("dtValidade", dtValidade);
            return executaQuerySqlListObj(@"
                SELECT  idForncedor fornecedor
                FROM    Tarifario
                WHERE   idServico = @idServico AND @dtValidade BETWEEN dtDatainicial AND dtDataFinal
                ORDER BY idTarifario DESC", true);
        }
    }
}
