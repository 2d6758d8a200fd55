/*
 * Applies one discount to a sale and spreads it over the sale's items, using the caller's
 * transaction. SalvarDescontosVenda works out both the amount and the percentage, has the discount
 * checked through salvarVenda, and writes both on the sale record. It then writes each item's
 * share at the same percentage and recalculates that item's totals. Each share is rounded to two
 * places, so the items' discounts can miss the sale's discount by cents, and that gap is then put
 * on a single item. The helpers get their inputs from an ExpandoObject, which DadosAprovacao turns
 * into a tuple.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Dynamic;
using System.Web.Http.ExceptionHandling;
using Newtonsoft.Json;

namespace Seguranca
{
    public partial class cVendaItensReceptivo : cGeradorSql
    {
        public void SalvarDescontosVenda(SqlTransaction transacao, int usuario, int venda, decimal percentualDesconto, decimal desconto, string justificativa, string senha, bool automatico = false)
        {

            // Bag of inputs handed to the helpers; DadosAprovacao reads each member set here by
            // name.
            dynamic dados = new ExpandoObject();
            dados.usuario = usuario;
            dados.senha = senha;
            dados.automatico = automatico;

            dados.percentualDesconto = percentualDesconto;
            dados.justificativa = justificativa;
            dados.asu = this;

            dados.venda = venda;

            cVendasMes venda_Mes = new cVendasMes(transacao);
            Dictionary<String, dynamic> totalVenda;
            decimal valorDesconto;
            int itemDesconto = 0;
            decimal totalItem = 0.00m;


            totalVenda = venda_Mes.BuscarTotalVenda(dados.venda);

            // An automatic discount replaces whatever amount the caller passed.
            if (dados.automatico)
            {
                desconto = calculaDescontoAutomatico(ref dados);
            }

            // A positive amount sets the percentage: 10 off a 300 total gives round(1000/300, 2) =
            // 3.33. An amount of zero or less keeps the given percentage.
            dados.percentualDesconto = (desconto <= 0) ? dados.percentualDesconto : Math.Round((desconto * 100) / (totalVenda["TotalVenda"]), 2);


            // The check runs before anything is written to the sale or its items.
            salvarVenda(venda_Mes.trasacao, desconto, totalVenda, dados.percentualDesconto, ref dados);

            // The reverse case: with no amount given, 5% of a 200 total gives 10.00.
            desconto = (desconto <= 0) ? Math.Round((Convert.ToDecimal(dados.percentualDesconto) * (totalVenda["TotalVenda"])) / 100, 2) : desconto;

            cVendaItensReceptivo itens = new cVendaItensReceptivo(venda_Mes.trasacao);

            List<Dictionary<String, dynamic>> relacaoItensVenda;
            relacaoItensVenda = itens.BuscarTotalPorItem(dados.venda);

            venda_Mes.addCampo("Desconto", desconto);
            venda_Mes.addCampo("percentualDesconto", dados.percentualDesconto);
            venda_Mes.addCampo("justificativaDesconto", dados.justificativa);
            venda_Mes.addCampo("usuariodesconto", dados.usuario);
            venda_Mes.addWhere("idvenda", dados.venda);
            venda_Mes.Update(dados.usuario);

            // Every item gets the same percentage, and its total is reduced by its rounded share.
            // Math.Round on decimal rounds halves to even, so 3.33% of 150 (4.995) gives 5.00.
            foreach (Dictionary<String, dynamic> item in relacaoItensVenda)
            {
                valorDesconto = Math.Round((((item["TotalItem"]) * (dados.percentualDesconto)) / 100), 2);
                totalItem = item["TotalItem"] - valorDesconto;

                // The per-pax value is rounded on its own, so it times NPAX need not equal the
                // item's total discount.
                itens.addCampo("nvalordesconto", Math.Round(valorDesconto / item["NPAX"], 2));
                itens.addCampo("nvalordescontoMO", Math.Round(valorDesconto / item["NPAX"], 2));

                itens.addCampo("ntotaldesconto", valorDesconto);
                itens.addCampo("ntotaldescontoMO", valorDesconto);
                itens.addCampo("nperdesconto", dados.percentualDesconto);

                itens.addCampo("NTOTALITEM", totalItem);
                itens.addCampo("NTOTALITEMMO", totalItem);

                itens.addWhere("iditem", item["Item"]);
                itemDesconto = Convert.ToInt32(item["Item"]);

                itens.Update(dados.usuario);
                // itens is reused for each item, so its pending fields and filter are cleared
                // before the next item.
                itens.AllClean();
                itens.CalcularTotaisItem(itens.trasacao, item["Item"], dados.usuario);


            }

            ValueTuple<int, decimal, decimal> calcularDifDesconto;
            // itemDesconto holds the id of the last item updated in the loop.
            calcularDifDesconto = itens.BuscarTotalDescontoItem(dados.venda, itemDesconto);


            decimal difDesconto = 0.00m;
            bool sinalAcrescimo = true;

            // Item3 is compared with the sale's discount. If it comes back 9.99 against 10,
            // difDesconto is 0.01 and sinalAcrescimo turns false, so that item's discount grows by
            // 0.01.
            if (desconto < calcularDifDesconto.Item3)
            {
                difDesconto = calcularDifDesconto.Item3 - desconto;
            }
            else if (desconto > calcularDifDesconto.Item3)
            {
                difDesconto = desconto - calcularDifDesconto.Item3;
                sinalAcrescimo = false;
            }

            // There is no gap, so there is nothing to correct.
            if (difDesconto >= 0 && difDesconto <= 0)
            {
                return;
            }

            itens.addWhere("iditem", calcularDifDesconto.Item1);

            itens.CarregarObj();

            // The item's loaded discount is lowered when Item3 exceeds the sale's discount and
            // raised when Item3 falls short.
            decimal valorDiferenca = (sinalAcrescimo? itens.NTOTALDESCONTO - difDesconto : itens.NTOTALDESCONTO + difDesconto);
                       
            
            valorDesconto = Math.Round(valorDiferenca / itens.NPAX, 2);
            // The percentage is recomputed against Item2, and is 0 when Item2 is zero.
            dados.percentualDesconto = (calcularDifDesconto.Item2 == 0) ? 0 : Math.Round(((valorDiferenca) * 100) / calcularDifDesconto.Item2, 2);

            itens.addCampo("nvalordesconto", valorDesconto);
            itens.addCampo("nvalordescontoMO", valorDesconto);

            itens.addCampo("ntotaldesconto", valorDiferenca);
            itens.addCampo("ntotaldescontoMO", valorDiferenca);
            itens.addCampo("nperdesconto", dados.percentualDesconto);

            // The item total is its gross total less the adjusted discount.
            totalItem = calcularDifDesconto.Item2 - valorDiferenca;
            itens.addCampo("NTOTALITEM", totalItem);
            itens.addCampo("NTOTALITEMMO", totalItem);

            // The filter is reset so the update matches only the item that Item1 names.
            itens.WhereClean();
            itens.addWhere("iditem", calcularDifDesconto.Item1);
            itens.Update(dados.usuario);

            // Totals are recalculated for the adjusted item, as the loop does for the others.
            itens.CalcularTotaisItem(itens.trasacao, itens.IDITEM, dados.usuario);


        }

        /// <summary>
        /// The automatic discount is the one the sale's payment links gave.
        /// </summary>
        private decimal calculaDescontoAutomatico(ref dynamic dados)
        {
            var ap = DadosAprovacao((ExpandoObject)dados);
            return BuscarDescontoLinkPagamentos(ref ap);
        }

        /// <summary>
        /// Lets the discount be saved only when the user may give it: right password, percentage
        /// within the user's maximum (not checked for an automatic one) and a justification.
        /// </summary>
        private void salvarVenda(SqlTransaction transacao, decimal desconto, Dictionary<string, dynamic> totalVenda, dynamic percentualDesconto, ref dynamic dados)
        {
            var ap = DadosAprovacao((ExpandoObject)dados);
            ValidarPercentualDesconto(transacao, desconto, totalVenda, (decimal)percentualDesconto, ref ap);
        }

        /// <summary>
        /// Reads the bag's members by name into a tuple. A member that was never set fails at
        /// runtime, so SalvarDescontosVenda sets all seven before any helper runs. The asu member
        /// comes back as Itens.
        /// </summary>
        private static (int usuario, string senha, bool automatico, decimal percentualDesconto, string justificativa, cVendaItensReceptivo Itens, int venda) DadosAprovacao(ExpandoObject venda)
        {
            dynamic dados = venda;
            return (dados.usuario, dados.senha, dados.automatico, (decimal)dados.percentualDesconto, dados.justificativa, dados.asu, dados.venda);
        }
    }
}
