using System;
using System.Collections.Generic;
using System.Net;
using Seguranca;

namespace API.Model
{
    /// <summary>
    /// Services sold through the app, saved as items of their sales.
    /// </summary>
    public class ImportacaoAPP
    {
        public class ParametrosVendaAPP
        {
            public int idVenda { get; set; }
            public int idEmissor { get; set; }
            public List<Itens> itens { get; set; }
        }

        /// <summary>
        /// A service bought in the app; idCombo is 0 for a single service.
        /// </summary>
        public class Itens
        {
            public int idCombo { get; set; }
            public int idServico { get; set; }
            public DateTime? dataApresentacao { get; set; }
            public string horaApresentacao { get; set; }
            public int nAdt { get; set; }
            public int nChd { get; set; }
            public decimal valor { get; set; }
        }

        public class retornoVenda
        {
            public HttpStatusCode StatusCode { get; set; }
            public List<int> idVenda { get; set; }
            public string msg { get; set; }
        }

        /// <summary>
        /// Saves the service as item number sequencia of the sale, marked as sold in the app
        /// (flaplicativo 1, ORIGEM "APP") by the issuer idEmissor, in its own transaction. A
        /// failure is rolled back and thrown with the sale and service in the message.
        /// </summary>
        public static void SalvarServicoAPP(retornoVenda ret, ParametrosVendaAPP venda, Itens item, int idEmissor, int idVenda, ref int sequencia)
        {
            cVendaItensReceptivo itemVenda = new cVendaItensReceptivo();
            try
            {
                itemVenda.IDVENDA = idVenda;
                itemVenda.IDSEQITENS = sequencia;
                itemVenda.IDSERVICO = item.idServico;
                itemVenda.DATAAPRESENTACAO = item.dataApresentacao;
                itemVenda.HORAAPRESENTACAO = item.horaApresentacao;
                itemVenda.NADT = item.nAdt;
                itemVenda.NCHD = item.nChd;
                itemVenda.NPAX = item.nAdt + item.nChd;
                itemVenda.NQUANTIDADE = 1;
                itemVenda.NTARIFA = item.valor;
                itemVenda.NTOTALITEM = item.valor;
                itemVenda.idEmissorItem = idEmissor;
                itemVenda.DDATARESERVA = DateTime.Now;
                itemVenda.flaplicativo = 1;
                itemVenda.ORIGEM = "APP";
                itemVenda.guid = Guid.NewGuid().ToString();
                itemVenda.InsertObj(idEmissor);
                itemVenda.fechaTransacao();
            }
            catch (Exception erro)
            {
                itemVenda.cancelaTransacao();
                throw new Exception(string.Format("Erro ao salvar o serviço {0} da venda {1}: {2}", item.idServico, idVenda, erro.Message));
            }
        }
    }
}
