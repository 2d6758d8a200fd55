using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Http;
using API.Model;
using Seguranca;

namespace API.Controller
{
    /// <summary>
    /// The partner integrations: the Travel Compositor booking check, the Portal/FenvaVex booking
    /// import and the Turpag payment import. A "#" business error answers 400 with its message.
    /// </summary>
    [RoutePrefix("Integrador")]
    public class IntegradorController : ApiController
    {
        /// <summary>
        /// The integrator (the dsws of its ws row), the booking's locator (or the sale's code for
        /// Turpag) and the import type ("Importação Automática" or "IMP.MANUAL").
        /// </summary>
        public class Parametros
        {
            public string Integrador { get; set; }
            public string Localizador { get; set; }
            public string TipoImportacao { get; set; }
        }

        /// <summary>
        /// Checks the locator on Travel Compositor and lists it with the sales that already hold
        /// it (reserva, venda, situacao), or alone when none does.
        /// </summary>
        [Authorize]
        [HttpPost]
        [Route("BuscarReservasTravelCompositor/")]
        public List<Dictionary<string, object>> BuscarReservasTravelCompositor(Parametros parametros)
        {
            Token token = null;
            try
            {
                return TravelCompositor.BuscarReservasTravelCompositor(parametros, ref token);
            }
            catch (Exception e)
            {
                funcoes.OnException(e.Message, HttpStatusCode.BadRequest);
                return null;
            }
        }

        /// <summary>
        /// Imports a Portal/FenvaVex booking as a receptive sale; answers a Retorno with the sale,
        /// or with the status and message of the failure.
        /// </summary>
        [Authorize]
        [HttpPost]
        [Route("ImportarReserva/")]
        public IntegracaoFenvaVex.Retorno ImportarReserva(IntegracaoFenvaVex.ParametrosManuais parametros)
        {
            return IntegracaoFenvaVex.ImportarReserva(parametros);
        }

        /// <summary>
        /// Reads the Turpag payments and records each approved one whose transactions no sale holds
        /// yet on its sale: with "Importação Automática" all of them, otherwise those of the sale's
        /// code given as Localizador. Answers the payments handed on to be recorded.
        /// </summary>
        [Authorize]
        [HttpPost]
        [Route("ConsultaPagamentosTurpag/")]
        public List<ImportacaoPagamentos.InfoPagamento> ConsultaPagamentosTurpag(Parametros parametros)
        {
            var pagamentos = new List<ImportacaoPagamentos.InfoPagamento>();
            List<Dictionary<string, string>> naoImportadas;
            try
            {
                naoImportadas = ImportacaoPagamentos.ConsultaPagamentosTurpag("Importação Automática", ref pagamentos);
            }
            catch (Exception e)
            {
                funcoes.OnException(e.Message, HttpStatusCode.BadRequest);
                return null;
            }

            var aprovados = pagamentos.Where(p => p.ped_situacao_descr == "APROVADO" && (parametros.TipoImportacao == "Importação Automática" || p.cod_decolar == parametros.Localizador)
                && p.transacoes.Any(t => naoImportadas.Any(n => n["autorizacao"] == (t.tra_autorizacao_arp ?? "") && n["nsu"] == (t.tra_nsu ?? "")))).ToList();
            foreach (var pagamento in aprovados)
            {
                ImportacaoPagamentos.SalvarPagamentoTurpag(pagamento, pagamento.cod_decolar);
            }
            return aprovados;
        }
    }
}
