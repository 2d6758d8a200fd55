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

        public DadosComissaoEmissor Calculacomissaotarifario(string idTarifaServico, string idCategoriaComissao, decimal nTotalItem, decimal nValorBase, decimal nCambioFornecedor, string idServico, string dDataReserva, string tipoVenda, int idEmissorItem)
        {
            throw new NotImplementedException();
        }

        public DadosComissaoEmissor CalcularComissaoEmissivo(string idEmissor, decimal nLucroVenda, int idServico, int idFornecedor, int idPacote, string flcomissaoporgrupo, decimal nValorComissao, decimal nTipoValorComissao, int perAplicativo, decimal nQuantidade)
        {
            throw new NotImplementedException();
        }
    }
}
