using System;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Commission percentages of the issuers that differ by service, commission category or tariff (peremissordife).
    /// </summary>
    public class cPerEmissorDife : cGeradorSql
    {
        public cPerEmissorDife() : base("peremissordife", null, "")
        {
        }

        public cPerEmissorDife(SqlTransaction ttransacao) : base("peremissordife")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        public class DadosComissaoEmissor
        {
            public decimal percentual { get; set; }
            public decimal peroriginal { get; set; }
            public decimal npermkp { get; set; }
            public decimal comissao { get; set; }
            public decimal comissaomo { get; set; }
        }

        /// <summary>
        /// The seller's commission on an item sold from a tariff: the seller's percentage
        /// (peroriginal, the same as percentual) for the item's tariff, service and commission
        /// category, of the item's total nTotalItem (comissao), and that in the item's currency at
        /// the supplier's rate (comissaomo); npermkp is the markup of the total over the base net
        /// tariff nValorBase, in percent.
        /// </summary>
        public DadosComissaoEmissor Calculacomissaotarifario(string idTarifaServico, string idCategoriaComissao, decimal nTotalItem, decimal nValorBase, decimal nCambioFornecedor, string idServico, string dDataReserva, string tipoVenda, int idEmissorItem)
        {
            DadosComissaoEmissor dados = new DadosComissaoEmissor();
            dados.peroriginal = Percentual(idEmissorItem, Convert.ToInt32(idServico), 0, Convert.ToInt32(idCategoriaComissao), Convert.ToInt32(idTarifaServico));
            dados.percentual = dados.peroriginal;
            dados.comissao = Math.Round(nTotalItem * dados.percentual / 100, 2);
            dados.comissaomo = nCambioFornecedor > 0 ? Math.Round(dados.comissao / nCambioFornecedor, 2) : dados.comissao;
            dados.npermkp = nValorBase > 0 ? Math.Round((nTotalItem - nValorBase) * 100 / nValorBase, 2) : 0;
            return dados;
        }

        /// <summary>
        /// The emitter's commission on each unit of an item of an outbound sale. A package option
        /// with its own commission (nValorComissao) gives it: nTipoValorComissao 1 a percentage of
        /// the profit, any other a value per unit, or, with flcomissaoporgrupo "1", per passenger of
        /// the sale's group (perAplicativo of them) spread over the item's nQuantidade units.
        /// Otherwise it is the emitter's percentage for the item's service and supplier of the
        /// profit per unit nLucroVenda; a profit of 0 or less gives none.
        /// </summary>
        public DadosComissaoEmissor CalcularComissaoEmissivo(string idEmissor, decimal nLucroVenda, int idServico, int idFornecedor, int idPacote, string flcomissaoporgrupo, decimal nValorComissao, decimal nTipoValorComissao, int perAplicativo, decimal nQuantidade)
        {
            DadosComissaoEmissor dados = new DadosComissaoEmissor();
            bool comissaoDoPacote = idPacote > 0 && nValorComissao > 0;
            if (comissaoDoPacote && nTipoValorComissao != 1)
            {
                dados.comissao = flcomissaoporgrupo == "1" && nQuantidade > 0 ? Math.Round(nValorComissao * perAplicativo / nQuantidade, 2) : nValorComissao;
            }
            else
            {
                dados.percentual = comissaoDoPacote ? nValorComissao : Percentual(Convert.ToInt32(idEmissor), idServico, idFornecedor, 0, 0);
                dados.comissao = nLucroVenda > 0 ? Math.Round(nLucroVenda * dados.percentual / 100, 2) : 0;
            }
            dados.peroriginal = dados.percentual;
            dados.comissaomo = dados.comissao;
            return dados;
        }

        /// <summary>
        /// The emitter's percentage in peremissordife: of the rows that match the emitter and, where
        /// they name one, the tariff, service, supplier and commission category, the most specific
        /// (in that order); 0 when none matches.
        /// </summary>
        private decimal Percentual(int idEmissor, int idServico, int idFornecedor, int idCategoriaComissao, int idTarifaServico)
        {
            addParametro("idEmissor", idEmissor);
            addParametro("idServico", idServico);
            addParametro("idFornecedor", idFornecedor);
            addParametro("idCategoriaComissao", idCategoriaComissao);
            addParametro("idTarifaServico", idTarifaServico);
            object percentual = executaEscalar(@"
                SELECT  TOP 1 nPercentual
                FROM    peremissordife
                WHERE   idEmissor = @idEmissor AND
                        ISNULL(idTarifaServico, 0) IN (0, @idTarifaServico) AND
                        ISNULL(idServico, 0) IN (0, @idServico) AND
                        ISNULL(idFornecedor, 0) IN (0, @idFornecedor) AND
                        ISNULL(idCategoriaComissao, 0) IN (0, @idCategoriaComissao)
                ORDER BY ISNULL(idTarifaServico, 0) DESC, ISNULL(idServico, 0) DESC, ISNULL(idFornecedor, 0) DESC, ISNULL(idCategoriaComissao, 0) DESC");
            return percentual is DBNull ? 0 : Convert.ToDecimal(percentual);
        }
    }
}
