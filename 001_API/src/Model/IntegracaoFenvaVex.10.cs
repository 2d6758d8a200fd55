using API.util;
using Newtonsoft.Json;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Http;

namespace API.Model
{
    public static partial class IntegracaoFenvaVex
    {
        /// <summary>
        /// Interest and fees of the first payment type with interest, set by GerarPagamento.
        /// </summary>
        private static Juros JurosTaxas = new Juros();
        /// <summary>
        /// The issuer written on every item of the sale being imported.
        /// </summary>
        private static int idEmissorItem = 0;
        /// <summary>
        /// The flight tickets of the travellers added by AdicionarPax.
        /// </summary>
        private static List<string> BilheteAereo = new List<string>();

        /// <summary>
        /// Imports the Portal/FenvaVex booking param.Reserva of the integrator param.Integrador as a
        /// receptive sale of unit param.Unidade issued by param.Emissor (added to sale param.Venda
        /// when positive): its hotel rooms, flights and services become items with their
        /// travellers, its payments the sale's payments, all saved by salvarVendaReceptivo. Answers
        /// the sale number; any failure ends the request through Utils.OnException with its status
        /// and message.
        /// </summary>
        public static Retorno ImportarReserva(ParametrosManuais param)
        {
            ReservaFenvaVex reserva = null;
            string idVenda = "";
            try
            {
                string json = BuscarJsonPortalGenius(new Controller.Parametros { Integrador = param.Integrador, Localizador = param.Reserva.ToString() });
                reserva = JsonConvert.DeserializeObject<ReservaFenvaVex>(json);
                // A list the booking omits is read as empty.
                foreach (var lista in typeof(ReservaFenvaVex).GetProperties().Where(p => typeof(System.Collections.IList).IsAssignableFrom(p.PropertyType) && p.GetValue(reserva) == null))
                {
                    lista.SetValue(reserva, Activator.CreateInstance(lista.PropertyType));
                }
                IniciarImportacao(reserva, param);

                VendasEmissivo venda = MontarVenda(reserva, param);
                decimal pgtoCreditoLoja = 0;
                List<Pagamentos> pagamentos = GerarPagamento(reserva, venda, ref pgtoCreditoLoja, param, venda.idCliente);
                venda.nPagoCreditoLoja = pgtoCreditoLoja;

                var itensVenda = new cVendaItensEmissivo();
                int sequencia = param.Venda > 0 ? itensVenda.BuscarSequenciaDeItens(param.Venda) : 0;
                itensVenda.fechaTransacao();
                var hoteis = new List<VendaItensEmissivo>();
                var paxHoteis = new List<VendaPax>();
                var aereos = new List<VendaItensEmissivo>();
                var paxAereos = new List<VendaPax>();
                var servicos = new List<VendaItensEmissivo>();
                var paxServicos = new List<VendaPax>();
                MontarHoteis(reserva, venda, ref sequencia, hoteis, paxHoteis);
                MontarAereos(reserva, venda, ref sequencia, aereos, paxAereos);
                // salvarVendaReceptivo finds each of these travellers by its place among all of
                // them in the rows of its type, so they go as one type, that of the full fare it
                // gives them.
                paxAereos.ForEach(p => p.dsTipoPax = "ADT");
                MontarServicos(reserva, venda, ref sequencia, servicos, paxServicos);

                salvarVendaReceptivo(reserva, venda, pagamentos, hoteis, paxHoteis, aereos, paxAereos, servicos, paxServicos, param, ref idVenda, venda.idCliente);
            }
            catch (HttpResponseException)
            {
                throw;
            }
            catch (Exception e)
            {
                Utils.OnException(reserva, e.Message, HttpStatusCode.BadRequest, true);
            }

            return new Retorno
            {
                StatusCode = (int)HttpStatusCode.OK,
                Menssagem = "Reserva " + param.Reserva + " importada para a venda " + idVenda,
                Venda = Convert.ToInt32(idVenda)
            };
        }

        /// <summary>
        /// Sets the class's shared fields for this booking, so nothing of the previous import
        /// carries over: the server (param.ambiente), the issuer, the main traveller (the first in
        /// sequence) and the consultant's e-mail, the first hotel and the arrival and departure
        /// airports of the flights.
        /// </summary>
        private static void IniciarImportacao(ReservaFenvaVex reserva, ParametrosManuais param)
        {
            Servidor = param.ambiente ?? "";
            idEmissorItem = param.Emissor;
            BilheteAereo = new List<string>();
            pagamentoDiretoFornecedor = 0;
            descontoPromocional = 0;
            descontoPagamento = 0;
            contratoVenda = 0;
            _pagamentoId = 0;
            statusContrato = "";
            isComboReceptivo = false;
            idComboReceptivo = 0;

            Pessoa principal = reserva.Pessoas.OrderBy(p => p.Sequencia).FirstOrDefault();
            nomePaxPrincipal = principal == null ? "" : principal.Nome + " " + principal.Sobrenome;
            telefonePax = principal == null || principal.Telefone == null ? "" : principal.Telefone;
            temPaxPrincipal = false;
            EmailConsultor = reserva.Consultor == null ? "" : reserva.Consultor.Email;
            NomeHotelTransfer = reserva.Hoteis.Select(h => h.Nome).FirstOrDefault() ?? "";

            var trechos = reserva.Aereos.SelectMany(a => a.Seguimentos).ToList();
            AeroportoChegadaReceptivo = trechos.Count > 0 ? trechos[0].AeroportoChegada : "";
            AeroportoSaidaReceptivo = trechos.Count > 0 ? trechos[trechos.Count - 1].AeroportoPartida : "";
        }

        /// <summary>
        /// The sale's header: client the agency's back-office code, unit and issuer from param,
        /// issued today by the API's user 1, tagged with the booking's Id.
        /// </summary>
        private static VendasEmissivo MontarVenda(ReservaFenvaVex reserva, ParametrosManuais param)
        {
            return new VendasEmissivo
            {
                nSituacao = 1,
                NIMPORTADORVENDA = reserva.Id,
                dDataEmissao = DateTime.Today,
                dDataContabil = DateTime.Today,
                idUsuario = 1,
                idCliente = reserva.Agencia == null ? 0 : reserva.Agencia.CodigoERP,
                idComercial = reserva.Agencia == null ? 0 : reserva.Agencia.ComercialId ?? 0,
                idEmissor = param.Emissor,
                idEmpresa = param.Unidade,
                dsSolicitante = reserva.Agente == null ? "" : reserva.Agente.Nome + " " + reserva.Agente.Sobrenome,
                dsIncluiu = DateTime.Now.ToString("dd/MM/yy HH:mm:ss") + " IMP. PORTAL"
            };
        }

        /// <summary>
        /// An item of the booking with its values in reais: the fare per unit, the totals, the over
        /// commission of its share of the booking and the payment discount apportioned to it.
        /// </summary>
        private static VendaItensEmissivo NovoItem(ReservaFenvaVex reserva, VendasEmissivo venda, int sequencia, double valorVenda, double valorNet, int unidades)
        {
            decimal total = Convert.ToDecimal(valorVenda), net = Convert.ToDecimal(valorNet);
            decimal over = CalcularValorTermometro(reserva, total);
            decimal desconto = CalcularDescontoPagamento(reserva, total);
            unidades = Math.Max(unidades, 1);
            return new VendaItensEmissivo
            {
                IDSEQITENS = sequencia,
                NIMPORTADORVENDA = reserva.Id.ToString(),
                DDATAEMISSAOITEM = venda.dDataEmissao,
                NQUANTIDADE = 1,
                IDMOEDA = 1,
                IDMOEDACOB = 1,
                NCAMBIOCLIENTE = 1,
                NCAMBIOFORNECEDOR = 1,
                NTARIFA = Math.Round(total / unidades, 2),
                NTARIFAMO = Math.Round(total / unidades, 2),
                NTARIFANET = Math.Round(net / unidades, 2),
                NTARIFANETMO = Math.Round(net / unidades, 2),
                NTOTALITEM = total,
                NTOTALITEMMO = total,
                NTOTALNET = net,
                NTOTALNETMO = net,
                NLUCROVENDA = total - net,
                NLUCROVENDAMO = total - net,
                NCOMISSAOOVER = over,
                NCOMISSAOOVERMO = over,
                NVALORDESCONTO = desconto,
                NVALORDESCONTOMO = desconto,
                NPERDESCONTO = CalcularPercentualDesconto(desconto, total)
            };
        }

        /// <summary>
        /// One item per hotel (its supplier the hotel's back-office id), its rooms' values summed,
        /// with the travellers of each room: salvarVendaReceptivo links the hotels' travellers to
        /// one item.
        /// </summary>
        private static void MontarHoteis(ReservaFenvaVex reserva, VendasEmissivo venda, ref int sequencia, List<VendaItensEmissivo> itens, List<VendaPax> paxs)
        {
            int totalPax = 0;
            foreach (Hotel hotel in reserva.Hoteis)
            {
                VendaItensEmissivo item = NovoItem(reserva, venda, ++sequencia, hotel.Quartos.Sum(q => q.ValorVenda), hotel.Quartos.Sum(q => q.ValorNet), 1);
                item.IDFORNECEDOR = item.IDPRESTADOR = hotel.ERPId ?? 0;
                item.DSNOMEPRESTADOR = hotel.Nome;
                item.DSDESTINOHOTEL = item.DSCIDADEPRESTADOR = hotel.Cidade == null ? "" : hotel.Cidade.Nome;
                item.DSLOCALIZADORHOTEL = string.Join(" ", hotel.Quartos.Select(q => q.Localizador ?? hotel.CodigoFornecedor));
                item.DDATAIN = hotel.Checkin;
                item.DDATAOUT = hotel.Checkout;
                item.DVENCIMENTOFORNECEDOR = hotel.Checkin;
                item.NNOITES = (hotel.Checkout.Date - hotel.Checkin.Date).Days;
                item.DSTIPOAPARTAMENTO = string.Join(" / ", hotel.Quartos.Select(q => q.Descricao));
                item.DSREGIME = string.Join(" / ", hotel.Quartos.Select(q => q.DescricaoPensao).Distinct());
                item.NADT = hotel.Quartos.Sum(q => q.Adultos);
                item.NCHD = hotel.Quartos.Sum(q => q.Criancas);
                item.NPAX = item.NADT + item.NCHD;
                itens.Add(item);
                for (int q = 1; q <= hotel.Quartos.Count; q++)
                {
                    AdicionarPax(reserva, item, ref paxs, q, ref totalPax);
                }
            }
        }

        /// <summary>
        /// One item per flight booking: its supplier the integrator row of the validating carrier
        /// (CodigoBriverixInter), its route from the segments, the boarding taxes apart; the adult,
        /// child and infant travellers with their tickets.
        /// </summary>
        private static void MontarAereos(ReservaFenvaVex reserva, VendasEmissivo venda, ref int sequencia, List<VendaItensEmissivo> itens, List<VendaPax> paxs)
        {
            foreach (Aereo aereo in reserva.Aereos)
            {
                VendaItensEmissivo item = NovoItem(reserva, venda, ++sequencia, aereo.ValorVenda, aereo.ValorNet, aereo.Adt + aereo.Chd + aereo.Inf);
                var cia = new cIntegrador();
                var dadosCia = cia.BuscarDadosIntegrador(aereo.CiaValidadora, emGeral: false);
                cia.fechaTransacao();
                item.IDFORNECEDOR = item.IDPRESTADOR = dadosCia.Count > 0 && int.TryParse(dadosCia[0]["CodigoBriverixInter"], out int fornecedor) ? fornecedor : 0;
                item.DSNOMEPRESTADOR = aereo.CiaValidadora;
                item.DSLOCALIZADORHOTEL = aereo.LocalizadorAereo;
                item.DSORIGEM = aereo.Seguimentos.First().AeroportoPartida;
                item.DSDESCRICAO1 = string.Join(" / ", aereo.Seguimentos.Select(s => s.AeroportoPartida + " / " + s.AeroportoChegada));
                item.DDATAIN = aereo.Seguimentos.First().DataPartida;
                item.DDATAOUT = aereo.Seguimentos.Last().DataChegada;
                item.DVENCIMENTOFORNECEDOR = venda.dDataEmissao;
                item.NADT = aereo.Adt;
                item.NCHD = aereo.Chd + aereo.Inf;
                item.NPAX = aereo.Adt + aereo.Chd + aereo.Inf;
                item.NTAXAEMBARQUE = item.NTAXAEMBARQUEMO = Convert.ToDecimal(aereo.TaxasTotal);
                itens.Add(item);
                foreach (string tipo in new[] { "ADT", "CHD", "INF" })
                {
                    int totalPax = 0;
                    AdicionarPax(reserva, item, ref paxs, 0, ref totalPax, aereos: true, paxAereo: item.NPAX, TipoPax: tipo, _aereo: aereo);
                }
            }
        }

        /// <summary>
        /// One item per service (its back-office id in ERPId, its supplier that of the service's
        /// tariff on its date), with every traveller of the booking.
        /// </summary>
        private static void MontarServicos(ReservaFenvaVex reserva, VendasEmissivo venda, ref int sequencia, List<VendaItensEmissivo> itens, List<VendaPax> paxs)
        {
            int totalPax = 0;
            foreach (Servico servico in reserva.Servicos)
            {
                VendaItensEmissivo item = NovoItem(reserva, venda, ++sequencia, servico.ValorVenda, servico.ValorNet, servico.Adt + servico.Chd);
                item.IDSERVICO = servico.ERPId ?? 0;
                item.IDFORNECEDOR = item.IDPRESTADOR = BuscaFornecedorPorIdServico(item.IDSERVICO, servico.De.ToString("yyyy-MM-dd"));
                item.DSNOMEPRESTADOR = servico.Fornecedor;
                item.DSDESCRICAO2 = servico.Titulo;
                item.DSDESTINOHOTEL = NomeHotelTransfer;
                item.DSCIDADEPRESTADOR = servico.Cidade == null ? "" : servico.Cidade.Nome;
                item.DSLOCALIZADORHOTEL = servico.Localizador;
                item.DDATAIN = servico.De;
                item.DDATAOUT = servico.Ate;
                item.DSHORAIN = servico.De.ToString("HH:mm");
                item.DSHORAOUT = servico.Ate.ToString("HH:mm");
                item.DVENCIMENTOFORNECEDOR = servico.De;
                item.NADT = servico.Adt;
                item.NCHD = servico.Chd;
                item.NPAX = servico.Adt + servico.Chd;
                itens.Add(item);
                AdicionarPax(reserva, item, ref paxs, 0, ref totalPax, outrosServicos: true);
            }
        }

        /// <summary>
        /// Counts the item's travellers by type, with the fare each type enters at: "MEIA" for
        /// children and infants, "INTEIRA" for the others.
        /// </summary>
        private static void MontarDadosDosPaxsDoItem(List<VendaPax> paxs, Dictionary<string, ImportacaoReceptivo.Paxs> quantidadeDePaxsPorTipo)
        {
            foreach (var tipo in paxs.GroupBy(p => p.dsTipoPax))
            {
                quantidadeDePaxsPorTipo[tipo.Key] = new ImportacaoReceptivo.Paxs
                {
                    tpPax = tipo.Key,
                    quantidade = tipo.Count(),
                    tipoTarifa = tipo.Key == "CHD" || tipo.Key == "INF" ? "MEIA" : "INTEIRA"
                };
            }
        }

        /// <summary>
        /// False when an item of a sale not cancelled already holds the booking (nimportadorvenda).
        /// </summary>
        private static bool VerificarSeReservaFoiImportada(cVendasEmissivo venda, cVendaItensEmissivo itens, int idReserva)
        {
            return itens.SelecionarReservasNaoImportadas(idReserva.ToString(), "IMP.MANUAL", false)[0]["venda"] == null;
        }

        /// <summary>
        /// The item's share of the booking's total, to 4 places (0 when the total is 0).
        /// </summary>
        private static decimal CalcularPercentualTermometro(ReservaFenvaVex reserva, decimal valorTotalDoItem)
        {
            decimal total = Convert.ToDecimal(reserva.ValorTotal);
            return total == 0 ? 0 : Math.Round(valorTotalDoItem / total, 4);
        }
    }
}
