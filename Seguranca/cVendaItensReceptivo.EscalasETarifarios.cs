/*
 * Builds and runs SQL queries over sale items (VendaItens joined to vendames) for schedules and
 * guide tariffs, returning each result row as a dictionary keyed by column alias. Item-id lists
 * pass through ConverterIdItem into comma-separated IN clauses. When a list is empty, the methods
 * return an empty result without querying. BuscarTarifarioGuia reads the "Item" key from rows like
 * those returned by BuscarItensEscala and BuscarItensSemTarifario. Two private helpers check a
 * requested discount against the user's maximum percentage and fetch the payment-link discount of
 * a sale.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
namespace Seguranca
{
    public partial class cVendaItensReceptivo : cGeradorSql
    {
        /// <summary>
        /// Busca os itens de uma escala.
        /// </summary>
        /// <param name="escala">Código da escala a ser consultada</param>
        /// <param name="fechaConexao">Fecha a conexão</param>
        /// <returns>Retorna uma lista com todos os itens da escala.</returns>
        public List<Dictionary<string, object>> BuscarItensEscala(int escala, bool fechaConexao = true)
        {
            // The schedule id is an int, so only digits reach the WHERE clause. The LEFT JOIN on
            // veiculos keeps items that have no vehicle, and those rows get a null passageiros.
            var sql = $@"
                SELECT 	vi.idvenda Venda, 
						vi.iditem Item,
						vi.idescala Escala,
						vi.IDSERVICO Servico,
						vm.dDataEmissao Emissao,
						vi.DATAAPRESENTACAO Apresentacao,
						vi.idTipoTransfer TipoTransfer,
                        vi.IDMOEDA Moeda,
                        vi.IDMOEDANET MoedaNet,
						vi.NADT ADT,
						vi.NCHD CHD,
						vi.NCOLO INF,
						vi.NMIDADE SNR,
						vi.RED,
						vi.FREE,
						vi.IDTIPOTARIFARIO TipoTarifario,
                        se.dsCateg Categoria,
                        ve.passageiros
                FROM	VendaItens          vi
						JOIN	vendames 	vm  ON vm.idvenda 	= vi.idvenda
                        JOIN	Servicos	se	ON se.IdServico	= vi.IDSERVICO
                        LEFT JOIN    veiculos    ve  ON ve.idveiculo = vi.idveiculo    
                WHERE	idescala = {escala}
            ";
            return executaQuerySqlListDynamic(sql, fechaConexao);
        }

        /// <summary>
        /// Busca os itens de uma escala.
        /// Observação: Utilizar apenas para escalas que possuem itens sem tarifário.
        /// </summary>
        /// <param name="itens">Itens a serem consultados</param>
        /// <param name="fechaConexao">Fecha a conexão</param>
        /// <returns>Retorna uma lista com todos os itens da escala.</returns>
        public List<Dictionary<string, object>> BuscarItensSemTarifario(List<object> itens, bool fechaConexao = true)
        {
            var itensSemTarifario = new List<Dictionary<string, object>>();
            // Each element goes through Convert.ToInt64, so items 15 and "16" give "15,16". A
            // non-numeric element throws before any SQL is built.
            var s = string.Join(",", itens.Select(item => ConverterIdItem(item)));
            // An empty id list would produce "IN ()", which is invalid SQL, so the method returns
            // the empty list instead.
            if (string.IsNullOrEmpty(s))
            {
                return itensSemTarifario;
            }            
            // Each Net column is the per-passenger net tariff times the count, so NTARIFANETADTMO
            // 50 and NADT 2 give NetADT 100. ItensGuia has the same value on every row: the ids
            // among these items with idguia > 0, with the leading comma removed by STUFF.
            var sql = @"
                SELECT	IDITEM Item,
				        NADT ADT,
				        NTARIFANETADTMO * NADT NetADT,
				        NCHD CHD,
				        NTARIFANETCHDMO * NCHD NetCHD,
				        NCOLO INF,
				        NTARIFANETCOLOMO * NCOLO NetINF,
				        NMIDADE SNR,
				        NTARIFANETMIDADEMO * NMIDADE NetSNR,
				        RED,
				        NTARIFANETREDMO * RED NetRED,
				        FREE,
				        NTARIFANETFREEMO * FREE NetFREE,						
						STUFF((
								SELECT  ',' + CONVERT(varchar(10), vii.IDITEM)
								FROM	VendaItens	vii
								WHERE	vii.iditem  IN	(" + s + @") AND
										vii.idguia  > 0
						FOR XML PATH('')), 1, 1, '') ItensGuia
                FROM	VendaItens
                WHERE	IDITEM	IN (" + s + @")

            ";
            return executaQuerySqlListDynamic(sql, fechaConexao);
        }

        /// <summary>
        /// Busca o tarifário para a geração da guia.
        /// </summary>
        /// <param name="itens">Itens a serem consultados</param>
        /// <param name="fechaConexao">Fecha a conexão</param>
        /// <returns>Retorna um dictionary do tarifario encontrado.</returns>
#pragma warning disable S3776 // Cognitive Complexity of methods should not be too high
        public Dictionary<string, object> BuscarTarifarioGuia(List<Dictionary<string, object>> itens, List<Dictionary<string, object>> itensSemTarifario, bool fechaConexao = true)
        {
            // Holds the comma-separated language ids that are placed inside the IN clause of the
            // final tariff query.
            string idiomas = "";
            Dictionary<string, object> result = new Dictionary<string, object>();
            // Both aggregations append a comma after every id, so items 7 and 9 plus item 12 give
            // "7,9,12,". That trailing comma is why 1 is passed on the next step.
            var itensStr = itens.Aggregate("", (string atual, Dictionary<string, object> item) =>
            {
                return $"{atual}{ConverterIdItem(item["Item"])},";
            });
            itensStr += itensSemTarifario.Aggregate("", (string atual, Dictionary<string, object> item) =>
            {
                return $"{atual}{ConverterIdItem(item["Item"])},";
            });
            itensStr = funcoes.RemoverUltimosCaracteres(itensStr, 1);

            // If neither list has items, the empty dictionary is returned and no query runs.
            if (string.IsNullOrEmpty(itensStr))
            {
                return result;
            }

            // Collects the language of each sale whose item already has a guide. Repeated ids can
            // appear, which IN tolerates.
            var sql = $@"
                
                SELECT  STUFF((
					            SELECT  ',' + CONVERT(varchar(10),  vms.ididioma)
					            FROM	vendames vms
                                        JOIN  VendaItens vis ON vis.idvenda = vms.idvenda
					            WHERE	vis.iditem  IN	({itensStr}) AND
								        vis.idguia > 0
                        FOR XML PATH('')), 1, 1, '') idiomas
            ";

            var idIdiomas = executaQuerySqlListDynamic(sql, fechaConexao);
            // Uses the sales' languages when the query returned a non-empty list. Otherwise it
            // falls back to the languages flagged with flidioma = 1.
            if (idIdiomas.Any() && idIdiomas[0]["idiomas"] != "")
            {
                idiomas = idIdiomas[0]["idiomas"];
            }
            else
            {
                sql = $"SELECT ididioma from idiomas where flidioma = 1";
                idiomas = Convert.ToString(executaEscalar(sql, fechaConexao));
            }

            // The TarifarioGuia join is not tied to the item row, so every item pairs with every
            // tariff of the chosen languages. TOP(1) with ORDER BY valor DESC then keeps the
            // highest tariff. Quantidade counts non-null idguia values, which includes zeros.
            // Itens lists only items with idguia > 0.
            sql = $@"
                SELECT  TOP(1)
					        tg.ididioma, 
					        tg.valor, 
					        (SELECT COUNT(idguia) FROM vendaitens WHERE	iditem IN	({itensStr})) Quantidade,
					        STUFF((
							        SELECT  ',' + CONVERT(varchar(10), vii.IDITEM)
							        FROM	VendaItens	vii
							        WHERE	vii.iditem  IN	({itensStr}) AND
											        vii.idguia > 0
					        FOR XML PATH('')), 1, 1, '') Itens
                FROM	VendaItens vi
						JOIN	vendames 		vm	ON	vm.idvenda 	= vi.IDVENDA
						JOIN	TarifarioGuia	tg	ON	tg.idIdioma	IN ({idiomas})
                WHERE	vi.iditem	IN ({itensStr})
                ORDER BY tg.valor DESC

            ";
            var resultado = executaQuerySqlListDynamic(sql, fechaConexao);
            // With no matching tariff, the caller receives the empty dictionary.
            if (resultado.Any())
            {
                result = resultado[0];
            }
            return result;
        }

        public List<Dictionary<string, object>> BuscarEscalaPorPeriodo(DateTime dataApresentacao, int escala, bool fechaConexao = true)
        {
            string passaEscala = "";
            // A positive schedule id filters by that id alone, and the date is ignored. Otherwise
            // the query takes every item on the yyyy-MM-dd date that has any schedule.
            passaEscala = escala > 0 ? $" IDESCALA = {escala} " :
                               $@" DATAAPRESENTACAO = '{dataApresentacao.ToString("yyyy-MM-dd")}' AND
				                        IDESCALA IS NOT NULL 
                                    ";

            // DISTINCT returns one row per schedule id, not one row per item.
            string sql = $@"
                SELECT	DISTINCT    idescala
                FROM    VendaItens
                WHERE	{ passaEscala }
            ";

            return executaQuerySqlListDynamic(sql, fechaConexao);
        }

        /// <summary>
        /// Returns the sales whose file code matches the LIKE pattern, excluding sales with
        /// nSituacao 3. Only quotes are doubled, so % and _ in the input still act as wildcards.
        /// The connection flag is always false here.
        /// </summary>
        public List<Dictionary<string, object>> BuscaIdVendaDsFileCliente(string dsFileCliente)
        {
            // Doubling single quotes keeps the text inside one SQL literal. A null input becomes
            // an empty string in the concatenation, so LIKE '' only matches empty codes.
            var dsFileClienteSeguro = dsFileCliente?.Replace("'", "''");
            string querySql = @"
                                SELECT
                                  vm.idvenda
                                FROM vendames AS vm
                                JOIN vendaitens AS vi
                                  ON vi.idvenda = vm.idvenda AND vm.idvenda IN (
                                    SELECT
                                      vit.idvenda
                                    FROM vendaitens AS vit
                                    JOIN vendames AS vms
                                      ON vms.idvenda = vit.idvenda
                                    WHERE
                                      dsfilecliente LIKE '" + dsFileClienteSeguro + @"' AND vms.nSituacao <> 3
                                    GROUP BY
                                      vit.idvenda
                                  )
                                WHERE
                                  dsfilecliente LIKE '" + dsFileClienteSeguro + @"' AND vm.nSituacao <> 3
                                GROUP BY
                                  vm.idvenda";
            return executaQuerySqlListDynamic(querySql, false);
        }
        private static string ConverterIdItem(object item)
        {
            // Overflowing values and non-numeric input throw here. The invariant culture keeps the
            // digits free of group separators.
            return Convert.ToInt64(item, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        public class Codigo
        {
            public int idVenda { get; set; }
            public int idItem { get; set; }
            public int idSeqItens { get; set; }
            public string chave { get; set; }
        }

        /// <summary>
        /// Valida se o idUsuario tem acesso para aplicar um desconto hierarquicamente superior
        /// </summary>
        private void ValidarPercentualDesconto(SqlTransaction _transacao, decimal _desconto, Dictionary<string, object> totalVenda, decimal _percentualDesconto, ref (int usuario, string senha, bool automatico, decimal percentualDesconto, string justificativa, cVendaItensReceptivo Itens, int venda) ap)
        {
            // The user is loaded inside the caller's transaction.
            var user = new cUsuario(transacao: _transacao);
            var usuario = user.DadosUsuario(ap.usuario, ap.senha, false);
            // Automatic requests skip every check except the justification check. For them, a
            // missing user is not an error.
            if (!usuario.Any() && !ap.automatico)
            {
                throw new Exception("#Senha inválida");
            }

            // A maximum of zero rejects any manual request, even before the requested percentage
            // is compared.
            if (!ap.automatico && usuario["percentualMaximoDesconto"] == 0)
            {
                throw new Exception("#Usuário não tem percentual cadastrado para desconto.");
            }

            // Compares the percentage derived from the discount amount with the user's limit. For
            // example, a limit of 10 and a computed 12 throws.
            if (!ap.automatico && _desconto > 0 && _percentualDesconto > usuario["percentualMaximoDesconto"])
            {
                throw new Exception($"#Percentual do valor informado: {_percentualDesconto} - percentual máximo permitido: {usuario["percentualMaximoDesconto"]}%");
            }

            // The same limit applies to a directly requested percentage, but only when that
            // percentage is positive.
            if (!ap.automatico && ap.percentualDesconto > 0 && ap.percentualDesconto > usuario["percentualMaximoDesconto"])
            {
                throw new Exception(string.Format("#Percentual máximo permitido: {0}%", usuario["percentualMaximoDesconto"]));
            }

            // A justification is required for every request, automatic or not.
            if (string.IsNullOrEmpty(ap.justificativa))
            {
                throw new Exception("#Campo justificativa obrigatório.");
            }
        }
        private decimal BuscarDescontoLinkPagamentos(ref (int usuario, string senha, bool automatico, decimal percentualDesconto, string justificativa, cVendaItensReceptivo Itens, int venda) ap)
        {
            // Passes the class's trasacao field, so the payment lookup runs in the same
            // transaction as the rest of the sale processing.
            var pagamento = new cPagamentosPixPagSeguro(transacao: trasacao);
            return pagamento.BuscarDescontoLinkPagamentos(ap.venda, false);
        }
    }
}
