/*
 * Holds a sale header as flat values, with lists of its items (VendaItensEmissivo), travellers
 * (VendaPax) and payments (CartoesDaVenda from API.Classes). Nothing here sums the items or
 * payments into nTotaldaVenda. The totals and the lists agree only as far as the code that fills
 * them makes them agree.
 */
using System;
using System.Collections.Generic;
using API.Classes;

namespace API.Model
{
    /// <summary>
    /// A sale header as the API sends it out, with its items, travellers and payments.
    /// </summary>
    public class VendasEmissivo
    {
        /// <summary>
        /// The emission and accounting dates are non-nullable DateTimes, so unset ones stay
        /// DateTime.MinValue.
        /// </summary>
        public DateTime dDataEmissao { get; set; }
        public DateTime dDataContabil { get; set; }
        public int idVenda { get; set; }
        public string dsObservacoes1 { get; set; }
        public string dsObservacoes2 { get; set; }
        public string dsObservacoes3 { get; set; }
        public int nSituacao { get; set; }
        public decimal nTotaldaVenda { get; set; }
        public decimal nPagoDinheiro { get; set; }
        public decimal nPagoCreditoLoja { get; set; }
        public decimal nPagoCartaoLoja { get; set; }
        public int nparcelasCredLoja { get; set; }
        public decimal nPerAntecVenda { get; set; }
        public int idEmissor { get; set; }
        public int idCliente { get; set; }
        public int idAgente { get; set; }
        public string dsEmailSolicitante { get; set; }
        public string dsSolicitante { get; set; }
        public int idPromotor { get; set; }
        public int idEmpresa { get; set; }
        public int idfinanceira { get; set; }
        public string dsObsCredito { get; set; }
        public int idCentroCusto { get; set; }
        public string dsAutorizouPrejuizo { get; set; }
        public string dsIncluiu { get; set; }
        public string dsAlterou { get; set; }
        public string dsLiberouCredito { get; set; }
        /// <summary>
        /// These due dates are nullable and stay null when unset; nDiaVencimento holds only a day
        /// number.
        /// </summary>
        public DateTime? dVencimentoRepasse { get; set; }
        public DateTime? dVencimentoUnico { get; set; }
        public int nDiaVencimento { get; set; }
        public int idbanco { get; set; }
        public decimal nCambio { get; set; }
        public int idMoeda { get; set; }
        public DateTime? dDataConferenciaFP { get; set; }
        public string dsUsuarioConferioFP { get; set; }
        public int idComercial { get; set; }
        public int IdPacote { get; set; }
        public decimal nPerDesconto { get; set; }
        public decimal vlValorPacote { get; set; }
        public string dsOpcaoPacote { get; set; }
        public int idOcupacaoPacote { get; set; }
        public int idTipoQuartoPacote { get; set; }
        public int nSituacaoProcessada { get; set; }
        public int idMoedaPacote { get; set; }
        public string nImportadorVenda { get; set; }
        /// <summary>
        /// Each list stays null until it is assigned, so a reader must check for null before
        /// looping.
        /// </summary>
        public List<VendaItensEmissivo> ItensVenda { get; set; }
        public List<VendaPax> Pax { get; set; }
        public List<CartoesDaVenda> Pagamentos { get; set; }
        public int idUsuario { get; set; }
        /// <summary>
        /// Differs only in case from the text nImportadorVenda above, and this one is an int.
        /// </summary>
        public int NIMPORTADORVENDA { get; set; }
    }
}
