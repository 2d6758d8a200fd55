/*
 * Helpers for pricing and passenger lists in a reservation integration: commission rule lookup by
 * unit, service, supplier and default provider, an item's share of the over value, boarding-tax
 * markup, payment and promotional discounts, and building VendaPax rows from the reservation's
 * people. The discount and passenger helpers share the class's static state: descontoPagamento and
 * descontoPromocional feed the discounts, Servidor changes which children are added, and
 * BilheteAereo collects the ticket chosen for each matched air passenger. The passenger methods
 * append to a caller-owned list and advance a ref counter, so repeated calls continue from where
 * the last one stopped.
 */
using API.util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;

namespace API.Model
{
    public static partial class IntegracaoFenvaVex
    {
        #region @Métodos Privados

        /// <summary>
        /// Busco no cadastro de Serviços por Empresa, a taxa de comissão a partir das regras de Serviços
        /// </summary>
        static Seguranca.cPerEmpresa BuscarPercentualEmpresa(ReservaFenvaVex reserva, int unidade, int fornecedor, int servico, int fornecedorPadrao)
        {

            Seguranca.cPerEmpresa per = new Seguranca.cPerEmpresa();

            per.addWhere("IdEmpresa", unidade);
            per.addWhere("IdServico", servico);
            per.addWhere("IdFornecedor", fornecedor);
            // The provider is matched against the supplier's default provider.
            per.addWhere("idPrestador", fornecedorPadrao);
            // All four filters must match one record; any missing rule sends the request to the
            // error path below.
            per.CarregarObj();

            if (!per.temregistro)
            {
                // The unit is loaded on the same transaction only to put its name in the error
                // message.
                Seguranca.cUnidade _unidade = new Seguranca.cUnidade(per.trasacao);
                _unidade.addWhere("idunidade", unidade);
                _unidade.CarregarObj();

                // The message is HTML and reported as BadRequest so the user knows which
                // commission rule to register before the NET fare can be computed.
                Utils.OnException(reserva, string.Format("<b>Cadastre os Comissionamentos <br />- Unidade: {0} <br />- Fornecedor: {1} <br />- Serviço: {2} <br /> para Calcular a TARIFA NET</b>",
                                                                _unidade.nmunidade,
                                                                fornecedor,
                                                                servico), HttpStatusCode.BadRequest, true);
            }

            per.fechaConexao();
            return per;
        }

        /// <summary>
        /// Calculo a participação do item com relação ao total do Pedido
        /// </summary>
        static decimal CalcularValorTermometro(ReservaFenvaVex reserva, decimal valorTotalDoItem)
        {
            // No over value means the item takes no share, so CalcularPercentualTermometro is not
            // called.
            if (Convert.ToDecimal(reserva.ValorOver) <= 0)
                return 0;

            decimal valorTermometro = 0.00m;

            valorTermometro = CalcularPercentualTermometro(reserva, valorTotalDoItem);
            // The over value is scaled by the share from CalcularPercentualTermometro and rounded
            // to 3 places.
            return Math.Round(Convert.ToDecimal(reserva.ValorOver) * valorTermometro, 3);
        }

        /// <summary>
        /// Este método representa o Markup. As tarifas de Aereo são cobradas acima dos taxas que são repassadas
        /// </summary>
        static decimal CalcularMarkupTaxaEmbarque(VendaItensEmissivo item, decimal mrkupTaxaEmbarque)
        {
            decimal markup = 0.00m;

            // The markup factor is a divisor, so a zero or negative factor yields no markup.
            if (mrkupTaxaEmbarque > 0)
            {
                // Gross-up of the tax per pax and night, e.g. tax 100, factor 0.8: round(100 /
                // 0.8, 2) = 125, minus 100 = 25, times 2 pax times 1 night = 50.
                markup = (Math.Round(item.NTAXAEMBARQUE / mrkupTaxaEmbarque, 2) - item.NTAXAEMBARQUE) * (decimal)item.NPAX * (decimal)item.NNOITES;
            }

            return markup;
        }

        /// <summary>
        /// Rateio o desconto de pagamento proporcionalmente ao valor do item no total da reserva
        /// </summary>
        static decimal CalcularDescontoPagamento(ReservaFenvaVex reserva, decimal valorTotalDoItem)
        {
            // Relies on the static descontoPagamento total already being set for the reservation.
            if (descontoPagamento <= 0)
                return 0;

            // Item weight in the reservation, e.g. item 250 of total 1000 gives 0.25, so a
            // discount of 40 apportions 10 to this item.
            decimal percentualDesconto = Math.Round(valorTotalDoItem / Convert.ToDecimal(reserva.ValorTotal), 4);
            return descontoPagamento * percentualDesconto;
        }

        private static decimal CalcularPercentualDesconto(decimal desconto, decimal valorTotalDoItem)
        {
            if (desconto <= 0)
                return 0;

            // Returns a percentage, not a fraction: discount 15 on item 300 gives 5.0000.
            return Math.Round(desconto * 100 / valorTotalDoItem, 4);
        }

        private static decimal CalcularDescontoPorItem(decimal valorItem, decimal taxa, out decimal percentualDescontoItem)
        {
            percentualDescontoItem = 0;
            decimal valorDescontoItem = 0, valorLiquidoEmissao = (valorItem - taxa);

            // Requiring valorItem != taxa keeps the net emission value non-zero for the division
            // below.
            if (descontoPromocional > 0 && valorItem > 0 && valorItem != taxa)
            {
                // descontoPromocional is a fraction of the gross value, while the percentage is
                // taken on the value net of tax: item 200, tax 20, rate 0.1 gives discount 20.00
                // and 20 / 180 * 100 = 11.1111.
                valorDescontoItem = Math.Round(valorItem * descontoPromocional, 2);
                percentualDescontoItem = Math.Round((valorDescontoItem / valorLiquidoEmissao) * 100, 4);
            }

            return valorDescontoItem;
        }

        static void AdicionarPax(ReservaFenvaVex reserva, VendaItensEmissivo item, ref List<VendaPax> ListaDePaxs, int quartoSequencia, ref int totalPaxAdicionado, bool outrosServicos = false, bool aereos = false, int paxAereo = 0, string TipoPax = "", Aereo _aereo = null, bool pacoteAereo = false, bool pacoteOffline = false, bool seguros = false, bool servicosOffline = false)
        {
            VendaPax pax = new VendaPax();
            int idSeqPax = 1, totalPax = 0, totalPaxAereo = 0;
            List<Pessoa> _pessoas = new List<Pessoa>();
            string localizadorHotel = "";
            string[] voucherSeguro = new string[0];


            // People are chosen by room for room-based items, by pax type for air, or all of them
            // otherwise.
            if (quartoSequencia > 0)
                _pessoas = reserva.Pessoas.Where(x => x.Quarto == quartoSequencia).ToList();
            else if (aereos)
            {
                // For air, a CHD older than 11 is counted as ADT and left out of the CHD list,
                // e.g. a 12-year-old child is added with the adults.
                if (TipoPax == "ADT")
                    _pessoas = reserva.Pessoas.Where(x =>
                        x.TipoDesc == TipoPax ||
                        (x.TipoDesc == "CHD" && x.Idade > 11)).ToList();
                else
                    _pessoas = reserva.Pessoas.Where(x => x.TipoDesc == TipoPax && !(x.Idade > 11)).ToList();
            }
            else
                _pessoas = reserva.Pessoas;

            string bilheteAereo = "";


            if (seguros)
            {
                try
                {
                    // Insurance vouchers come space-separated in the locator field, one per
                    // person, taken in the order people are added.
                    voucherSeguro = item.DSLOCALIZADORHOTEL.Split(' ');
                }
                catch (Exception)
                {
                    throw new Exception("#Seguros: Erro ao pegar localizador de seguro " + item.DSLOCALIZADORHOTEL);
                }

                // Fewer vouchers than people would leave someone without a voucher, so the call
                // fails before any pax is added.
                if (_pessoas.Count > voucherSeguro.Length)
                {
                    throw new Exception(string.Format("#Seguros: Paxs sem vouchers de seguros. Quantidade de Paxs: {0} - Quantide de Voucher: {1}", _pessoas.Count, voucherSeguro.Length));
                }
            }
            else
            {
                localizadorHotel = item.DSLOCALIZADORHOTEL;
            }

            foreach (var pessoa in _pessoas)
            {
                totalPax++;
                // Air ticket: when pacoteOffline is set or the validating carrier is not "AD", the
                // person's ticket, or the person's Id if it is empty; for "AD" without
                // pacoteOffline, always the Id.
                bilheteAereo = aereos ?
                                        pacoteOffline || _aereo.CiaValidadora != "AD" ?
                                                                                        string.IsNullOrEmpty(pessoa.BilheteAereo) ? pessoa.Id.ToString() : pessoa.BilheteAereo
                                                                                      : pessoa.Id.ToString()
                                     : "";

                bool ignorarCriancasOffline = false;

                // With Servidor "MASTEROP", CHD and INF in a room-based item are built but not
                // added unless servicosOffline is set.
                if (quartoSequencia > 0 && Servidor == "MASTEROP")
                {
                    if (pessoa.TipoDesc == "CHD" || pessoa.TipoDesc == "INF")
                    {
                        if (!servicosOffline)
                        {
                            ignorarCriancasOffline = true;
                        }
                    }
                }

                //Se os quartos forem iguais no pacote, serviços offline, outros serviços ou aéreo com paxs ainda não adicionados
                if (quartoSequencia == pessoa.Quarto || servicosOffline || outrosServicos || (aereos && totalPax > totalPaxAdicionado && totalPaxAereo < paxAereo))
                {

                    pax.idVenda = item.IDVENDA;
                    pax.idSeqItens = item.IDSEQITENS;
                    pax.idSeqPax = idSeqPax;
                    pax.dsNome = pessoa.Nome;
                    pax.dsSobrenome = pessoa.Sobrenome;
                    pax.dsTipoPax = pessoa.TipoDesc;
                    pax.nimportadorvenda = item.NIMPORTADORVENDA;
                    // Initial locator: for air without pacoteOffline, the airline locator for
                    // carrier "AD" or pacoteAereo, else the person's ticket; otherwise the
                    // insurance voucher or the hotel locator.
                    pax.dsBilheteLocInicial = aereos  && !pacoteOffline ? (
                                                                        _aereo.CiaValidadora == "AD" | pacoteAereo ?
                                                                        _aereo.LocalizadorAereo : pessoa.BilheteAereo) :
                                                                        seguros ? voucherSeguro[totalPaxAereo] : localizadorHotel;

                    if (aereos)
                        BilheteAereo.Add(bilheteAereo);

                    // Counters advance only for added pax, so idSeqPax has no gaps and the voucher
                    // index follows the added count.
                    if (!ignorarCriancasOffline)
                    {

                        ListaDePaxs.Add(pax);
                        totalPaxAereo++;
                        totalPaxAdicionado++;
                        idSeqPax++;
                    }
                    // A new instance per person keeps each list entry a distinct object instead of
                    // one pax overwritten repeatedly.
                    pax = new VendaPax();
                }
            }
        }

        /// <summary>
        /// Adds every person in the reservation with only sequence, name, surname and type; sale
        /// and item ids are not set here.
        /// </summary>
        static void AdicionarPaxComboReceptivo(ReservaFenvaVex reserva, ref List<VendaPax> ListaDePaxs, ref int totalPaxAdicionado)
        {
            VendaPax pax = new VendaPax();
            int idSeqPax = 1;
            List<Pessoa> _pessoas = new List<Pessoa>();

            _pessoas = reserva.Pessoas;

            foreach (var pessoa in _pessoas)
            {
                pax.idSeqPax = idSeqPax;
                pax.dsNome = pessoa.Nome;
                pax.dsSobrenome = pessoa.Sobrenome;
                pax.dsTipoPax = pessoa.TipoDesc;

                ListaDePaxs.Add(pax);

                // totalPaxAdicionado keeps counting across calls while idSeqPax restarts at 1 on
                // each call.
                totalPaxAdicionado++;
                idSeqPax++;
                pax = new VendaPax();
            }
        }
        #endregion
    }
}
