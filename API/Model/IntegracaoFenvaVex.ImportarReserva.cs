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
        /// when positive): its hotels, flights (its packages' too), insurance, offline products,
        /// services, transfers and combos become items with their travellers, its payments the
        /// sale's payments, all saved by salvarVendaReceptivo. Answers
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
                MontarAereos(reserva, venda, ref sequencia, reserva.Aereos, false, aereos, paxAereos);
                foreach (PacoteReserva pacote in reserva.PacoteReservas)
                {
                    MontarAereos(reserva, venda, ref sequencia, pacote.Aereos ?? new List<Aereo>(), true, aereos, paxAereos);
                }
                MontarSeguros(reserva, venda, ref sequencia, aereos, paxAereos);
                MontarOffline(reserva, venda, ref sequencia, aereos, paxAereos);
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
        /// carries over: the server (param.ambiente), the issuer, the promotional discount (the
        /// Descontos' share of the total), the combo (the CodigoTarifa of the first PacoteReserva),
        /// the main traveller (the first in sequence) and the consultant's e-mail, the first hotel
        /// and the arrival and departure airports of the flights.
        /// </summary>
        private static void IniciarImportacao(ReservaFenvaVex reserva, ParametrosManuais param)
        {
            Servidor = param.ambiente ?? "";
            idEmissorItem = param.Emissor;
            BilheteAereo = new List<string>();
            pagamentoDiretoFornecedor = 0;
            descontoPromocional = reserva.ValorTotal == 0 ? 0 : Convert.ToDecimal(reserva.Descontos.Sum(d => d.ValorDesconto) / reserva.ValorTotal);
            descontoPagamento = 0;
            contratoVenda = 0;
            _pagamentoId = 0;
            statusContrato = "";
            isComboReceptivo = reserva.PacoteReservas.Count > 0;
            idComboReceptivo = reserva.PacoteReservas.Select(p => p.CodigoTarifa).FirstOrDefault();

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
        /// commission of its share of the booking and the payment and promotional discounts
        /// apportioned to it.
        /// </summary>
        private static VendaItensEmissivo NovoItem(ReservaFenvaVex reserva, VendasEmissivo venda, int sequencia, double valorVenda, double valorNet, int unidades)
        {
            decimal total = Convert.ToDecimal(valorVenda), net = Convert.ToDecimal(valorNet);
            decimal over = CalcularValorTermometro(reserva, total);
            decimal desconto = CalcularDescontoPagamento(reserva, total) + CalcularDescontoPorItem(total, 0, out _);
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
        /// One item per flight booking of the list (the booking's, or a package's with pacote):
        /// its supplier the integrator row of the validating carrier, its route from the segments,
        /// the boarding taxes apart and their markup (ValorMarkupTaxa) as additional profit; the
        /// adult, child and infant travellers with their tickets.
        /// </summary>
        private static void MontarAereos(ReservaFenvaVex reserva, VendasEmissivo venda, ref int sequencia, List<Aereo> lista, bool pacote, List<VendaItensEmissivo> itens, List<VendaPax> paxs)
        {
            foreach (Aereo aereo in lista)
            {
                VendaItensEmissivo item = NovoItem(reserva, venda, ++sequencia, aereo.ValorVenda, aereo.ValorNet, aereo.Adt + aereo.Chd + aereo.Inf);
                item.IDFORNECEDOR = item.IDPRESTADOR = FornecedorIntegrador(aereo.CiaValidadora);
                item.DSNOMEPRESTADOR = aereo.CiaValidadora;
                item.DSLOCALIZADORHOTEL = aereo.LocalizadorAereo;
                item.DSORIGEM = aereo.Seguimentos.First().AeroportoPartida;
                item.DSDESCRICAO1 = string.Join(" / ", aereo.Seguimentos.Select(s => s.AeroportoPartida + " / " + s.AeroportoChegada));
                item.DDATAIN = aereo.Seguimentos.First().DataPartida;
                item.DDATAOUT = aereo.Seguimentos.Last().DataChegada;
                item.DVENCIMENTOFORNECEDOR = venda.dDataEmissao;
                item.NNOITES = (item.DDATAOUT.Value.Date - item.DDATAIN.Value.Date).Days;
                item.NADT = aereo.Adt;
                item.NCHD = aereo.Chd + aereo.Inf;
                item.NPAX = aereo.Adt + aereo.Chd + aereo.Inf;
                item.NTAXAEMBARQUE = item.NTAXAEMBARQUEMO = Convert.ToDecimal(aereo.TaxasTotal);
                item.NADICLUCRO = item.NADICLUCROMO = CalcularMarkupTaxaEmbarque(item, Convert.ToDecimal(aereo.ValorMarkupTaxa));
                itens.Add(item);
                foreach (string tipo in new[] { "ADT", "CHD", "INF" })
                {
                    int totalPax = 0;
                    AdicionarPax(reserva, item, ref paxs, 0, ref totalPax, aereos: true, paxAereo: item.NPAX, TipoPax: tipo, _aereo: aereo, pacoteAereo: pacote);
                }
            }
        }

        /// <summary>
        /// The supplier of the integrator row of that name (CodigoBriverixInter), 0 when none.
        /// </summary>
        private static int FornecedorIntegrador(string nome)
        {
            var integrador = new cIntegrador();
            var dados = integrador.BuscarDadosIntegrador(nome, emGeral: false);
            integrador.fechaTransacao();
            return dados.Count > 0 && int.TryParse(dados[0]["CodigoBriverixInter"], out int fornecedor) ? fornecedor : 0;
        }

        /// <summary>
        /// One item per insurance, its supplier the integrator row of its Fornecedor and its
        /// locator its vouchers (one a traveller, split by spaces), with every traveller of the
        /// booking and their voucher: it goes with the flights, whose travellers salvarVendaReceptivo
        /// saves with their ticket.
        /// </summary>
        private static void MontarSeguros(ReservaFenvaVex reserva, VendasEmissivo venda, ref int sequencia, List<VendaItensEmissivo> itens, List<VendaPax> paxs)
        {
            foreach (Seguro seguro in reserva.Seguros)
            {
                VendaItensEmissivo item = NovoItem(reserva, venda, ++sequencia, seguro.ValorVenda, seguro.ValorNet, seguro.Adt + seguro.Chd + seguro.Snr);
                item.IDFORNECEDOR = item.IDPRESTADOR = FornecedorIntegrador(seguro.Fornecedor);
                item.DSNOMEPRESTADOR = seguro.Fornecedor;
                item.DSDESCRICAO1 = seguro.Nome;
                item.DSLOCALIZADORHOTEL = seguro.Vouchers;
                item.DDATAIN = seguro.Partida;
                item.DDATAOUT = seguro.Retorno;
                item.DVENCIMENTOFORNECEDOR = venda.dDataEmissao;
                item.NADT = seguro.Adt + seguro.Snr;
                item.NCHD = seguro.Chd;
                item.NPAX = item.NADT + item.NCHD;
                itens.Add(item);
                int totalPax = 0;
                AdicionarPax(reserva, item, ref paxs, 0, ref totalPax, outrosServicos: true, seguros: true);
            }
        }

        /// <summary>
        /// One item per offline product, its values the counts of each type times their values, its
        /// supplier the back-office id of its OfflineProdutoFornecedor, with the flights (whose
        /// travellers salvarVendaReceptivo links each to its own item): one with a Cia with its
        /// travellers of each type, any other with those of its room (NumQuarto; all when 0).
        /// </summary>
        private static void MontarOffline(ReservaFenvaVex reserva, VendasEmissivo venda, ref int sequencia, List<VendaItensEmissivo> itens, List<VendaPax> paxs)
        {
            foreach (OfflineProduto produto in reserva.OfflineProdutos)
            {
                VendaItensEmissivo item = NovoItem(reserva, venda, ++sequencia, produto.QtdAdt * produto.ValorVendaAdt + produto.QtdChd * produto.ValorVendaChd + produto.QtdInf * produto.ValorVendaInf,
                    produto.QtdAdt * produto.ValorNetAdt + produto.QtdChd * produto.ValorNetChd + produto.QtdInf * produto.ValorNetInf, 1);
                item.IDFORNECEDOR = item.IDPRESTADOR = produto.OfflineProdutoFornecedor == null ? 0 : produto.OfflineProdutoFornecedor.IdErp;
                item.DSNOMEPRESTADOR = produto.Fornecedor;
                item.DSDESCRICAO1 = produto.Titulo;
                item.DSLOCALIZADORHOTEL = produto.Localizador;
                item.DDATAIN = produto.dtIn;
                item.DDATAOUT = produto.dtOut;
                item.DVENCIMENTOFORNECEDOR = produto.dtIn;
                item.NADT = produto.QtdAdt;
                item.NCHD = produto.QtdChd + produto.QtdInf;
                item.NPAX = item.NADT + item.NCHD;
                itens.Add(item);
                int totalPax = 0;
                if (string.IsNullOrEmpty(produto.Cia))
                {
                    AdicionarPax(reserva, item, ref paxs, produto.NumQuarto, ref totalPax, servicosOffline: true);
                    continue;
                }
                foreach (string tipo in new[] { "ADT", "CHD", "INF" })
                {
                    totalPax = 0;
                    AdicionarPax(reserva, item, ref paxs, 0, ref totalPax, aereos: true, paxAereo: item.NPAX, TipoPax: tipo, pacoteOffline: true);
                }
            }
        }

        /// <summary>
        /// One item per service (its back-office id in ERPId, its supplier that of the service's
        /// tariff on its date) and per transfer (its service the IdERPServico of its
        /// ExtraIntegracao, its net its value less the commission of the company's rule for its
        /// supplier and service), with every traveller of the booking; and one per service of each
        /// combo (CodigoTarifa), its supplier and net those of the combo's tariff. In a combo the
        /// booking's travellers go once, for salvarVendaReceptivo to link them to each service.
        /// </summary>
        private static void MontarServicos(ReservaFenvaVex reserva, VendasEmissivo venda, ref int sequencia, List<VendaItensEmissivo> itens, List<VendaPax> paxs)
        {
            int totalPax = 0;
            var avulsos = new List<VendaItensEmissivo>();
            foreach (Servico servico in reserva.Servicos)
            {
                avulsos.Add(NovoServico(reserva, venda, ref sequencia, itens, servico, servico.ValorNet, BuscaFornecedorPorIdServico(servico.ERPId ?? 0, servico.De.ToString("yyyy-MM-dd"))));
            }
            foreach (Transfer transfer in reserva.Transfers)
            {
                var servico = new Servico
                {
                    Titulo = transfer.Titulo, Fornecedor = transfer.Fornecedor, Cidade = transfer.Cidade, Localizador = transfer.CodigoFornecedor, De = transfer.De, Ate = transfer.Ate,
                    Adt = transfer.Adt ?? 0, Chd = transfer.Chd ?? 0, ValorVenda = transfer.ValorVenda,
                    ERPId = Convert.ToInt32(JsonConvert.DeserializeObject<ExtraIntegracao>(transfer.ExtraIntegracao ?? "{}").IdERPServico)
                };
                int fornecedor = BuscaFornecedorPorIdServico(servico.ERPId.Value, servico.De.ToString("yyyy-MM-dd"));
                decimal comissao = BuscarPercentualEmpresa(reserva, venda.idEmpresa, fornecedor, servico.ERPId.Value, fornecedor).getValorAsDecimal("nPercentual");
                VendaItensEmissivo item = NovoServico(reserva, venda, ref sequencia, itens, servico, servico.ValorVenda * (double)(1 - comissao / 100), fornecedor);
                item.NPERCOMISSAO = comissao;
                avulsos.Add(item);
            }
            foreach (PacoteReserva pacote in reserva.PacoteReservas)
            {
                foreach (Servico servico in pacote.Servicos ?? new List<Servico>())
                {
                    string data = servico.De.ToString("yyyy-MM-dd");
                    var combo = new cTarifariosPacoteServico();
                    var itemCombo = combo.buscarItensCombo(pacote.CodigoTarifa, data).First(c => Convert.ToInt32(c["idServico"]) == servico.ERPId);
                    combo.fechaTransacao();
                    cTarifarios.TarifaItem tarifa = BuscarTarifaComboPorServico(servico.Adt, servico.Chd, 1, Convert.ToInt32(itemCombo["idTarifarioPacoteServico"]), 1, data, Convert.ToString(itemCombo["dsCateg"]));
                    NovoServico(reserva, venda, ref sequencia, itens, servico, (double)(tarifa.ADT.Net * servico.Adt + tarifa.CHD.Net * servico.Chd), Convert.ToInt32(itemCombo["idFornecedor"]));
                }
            }
            if (isComboReceptivo)
            {
                AdicionarPaxComboReceptivo(reserva, ref paxs, ref totalPax);
                return;
            }
            foreach (VendaItensEmissivo item in avulsos)
            {
                AdicionarPax(reserva, item, ref paxs, 0, ref totalPax, outrosServicos: true);
            }
        }

        /// <summary>
        /// The item of a service of the booking (its back-office id in ERPId) of that net and
        /// supplier, added to the services.
        /// </summary>
        private static VendaItensEmissivo NovoServico(ReservaFenvaVex reserva, VendasEmissivo venda, ref int sequencia, List<VendaItensEmissivo> itens, Servico servico, double valorNet, int fornecedor)
        {
            VendaItensEmissivo item = NovoItem(reserva, venda, ++sequencia, servico.ValorVenda, valorNet, servico.Adt + servico.Chd);
            item.IDSERVICO = servico.ERPId ?? 0;
            item.IDFORNECEDOR = item.IDPRESTADOR = fornecedor;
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
            return item;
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
