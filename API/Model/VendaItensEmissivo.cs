/*
 * Holds one sale item as a flat set of values: ids, supplier and provider, stay dates, traveller
 * counts and a long run of decimal amounts. Most amounts come in pairs with an MO twin, and some
 * have a COB one. No code here computes or checks any of them, so every relation between the
 * fields rests on whoever fills the object.
 */
using System;

namespace API.Model
{
    /// <summary>
    /// One item of a sale as the API sends it out.
    /// </summary>
    public class VendaItensEmissivo
    {
        /// <summary>
        /// Whole-number fields that are never set stay 0, so a reader cannot tell an unset id from
        /// an id of 0.
        /// </summary>
        public int IDITEM { get; set; }
        public int IDVENDA { get; set; }
        /// <summary>
        /// VendaPax carries an idSeqItens of the same name.
        /// </summary>
        public int IDSEQITENS { get; set; }
        public string DSLOCALIZADORHOTEL { get; set; }
        /// <summary>
        /// The emission and supplier due dates are nullable, so a missing date stays null rather
        /// than DateTime.MinValue.
        /// </summary>
        public DateTime? DDATAEMISSAOITEM { get; set; }
        public DateTime? DVENCIMENTOFORNECEDOR { get; set; }
        public int IDSERVICO { get; set; }
        public int IDFORNECEDOR { get; set; }
        public int IDPRESTADOR { get; set; }
        public string DSNOMEPRESTADOR { get; set; }
        public string DSDESTINOHOTEL { get; set; }
        public string DSCIDADEPRESTADOR { get; set; }
        /// <summary>
        /// Check-in and check-out dates; the times of day are kept apart as text in DSHORAIN and
        /// DSHORAOUT.
        /// </summary>
        public DateTime? DDATAIN { get; set; }
        public DateTime? DDATAOUT { get; set; }
        public string DSTIPOAPARTAMENTO { get; set; }
        public string DSDESCRICAO1 { get; set; }
        public string DSDESTINOS { get; set; }
        public string DSORIGEM { get; set; }
        /// <summary>
        /// Nothing here derives the nights from DDATAIN and DDATAOUT; whoever fills the item sets
        /// both.
        /// </summary>
        public int NNOITES { get; set; }
        public string DSREGIME { get; set; }
        /// <summary>
        /// Adults, children, travellers and quantity are independent counts, and nothing checks
        /// that NADT plus NCHD equals NPAX.
        /// </summary>
        public int NADT { get; set; }
        public int NCHD { get; set; }
        public int NPAX { get; set; }
        public int NQUANTIDADE { get; set; }
        /// <summary>
        /// Unlike the amounts around it, this tax is held as text, not as a decimal.
        /// </summary>
        public string DSTAXABRL { get; set; }
        public int IDMOEDA { get; set; }
        /// <summary>
        /// Amounts are decimal, which keeps cents exact: 0.10 plus 0.20 is exactly 0.30, where a
        /// double would not give that.
        /// </summary>
        public decimal NADICLUCRO { get; set; }
        public decimal NADICLUCROMO { get; set; }
        public decimal NTARIFA { get; set; }
        public decimal NTARIFAMO { get; set; }
        public decimal NTARIFANET { get; set; }
        public decimal NTARIFANETMO { get; set; }
        public decimal NTAXAEMBARQUE { get; set; }
        public decimal NTAXAEMBARQUEMO { get; set; }
        public decimal NPERCOMISSAOREPASSE { get; set; }
        public decimal NCOMISSAONORMALREPASSE { get; set; }
        public decimal NCOMISSAONORMALREPASSEMO { get; set; }
        public decimal NCOMISSAOREPASSE { get; set; }
        public decimal NCOMISSAOREPASSEMO { get; set; }
        public decimal NVALORDESCONTOMO { get; set; }
        public decimal NVALORDESCONTO { get; set; }
        public decimal NCOMISSAOOVER { get; set; }
        public decimal NCOMISSAOOVERMO { get; set; }
        public decimal NPERCOMISSAO { get; set; }
        public decimal NCOMISSAONORMAL { get; set; }
        public decimal NCOMISSAONORMALMO { get; set; }
        public decimal NCOMISSAOEMPRESA { get; set; }
        public decimal NCOMISSAOEMPRESAMO { get; set; }
        public decimal NBASECOMISSAO { get; set; }
        public decimal NBASECOMISSAOMO { get; set; }
        public decimal NBASEREPASSE { get; set; }
        public decimal NBASEREPASSEMO { get; set; }
        public decimal NTOTALNET { get; set; }
        public decimal NTOTALNETMO { get; set; }
        public decimal NCOMISSAOREMARCREPASSE { get; set; }
        public decimal NCOMISSAOREMARCREPASSEMO { get; set; }
        public decimal NADICBONUS { get; set; }
        public decimal NADICBONUSMO { get; set; }
        public decimal NRAV { get; set; }
        public decimal NRAVMO { get; set; }
        public decimal NLUCROVENDA { get; set; }
        public decimal NLUCROVENDAMO { get; set; }
        /// <summary>
        /// Payment form and posting form are numeric codes, and nothing here maps them to names.
        /// </summary>
        public int NFORMAPAGAMENTO { get; set; }
        public int NFORMALANCAMENTO { get; set; }
        public decimal NTOTALITEM { get; set; }
        public decimal NTOTALITEMMO { get; set; }
        public decimal NCAMBIOCLIENTE { get; set; }
        public decimal NCAMBIOFORNECEDOR { get; set; }
        public decimal NPERIRRF { get; set; }
        public decimal NVALORIRRF { get; set; }
        public decimal NVALORIRRFMO { get; set; }
        public decimal NADICEXTRASMO { get; set; }
        public decimal NADICEXTRAS { get; set; }
        public decimal NADICEXTRASLUCROMO { get; set; }
        public decimal NADICEXTRASLUCRO { get; set; }
        public decimal NOUTRASTAXAS { get; set; }
        public decimal NOUTRASTAXASCOB { get; set; }
        public decimal NOUTRASTAXASMO { get; set; }
        public decimal NSEGUROS { get; set; }
        public decimal NSEGUROSMO { get; set; }
        public decimal NPAGOOUTROSMO { get; set; }
        public decimal NPAGOOUTROS { get; set; }
        public decimal NETCLIENTEMO { get; set; }
        public decimal NETCLIENTE { get; set; }
        public int IDMOEDACOB { get; set; }
        public decimal NTARIFACOB { get; set; }
        public decimal NTARIFANETCOB { get; set; }
        public decimal NTAXADUCOB { get; set; }
        public decimal NTAXAEMBARQUECOB { get; set; }
        public decimal NSEGUROSCOB { get; set; }
        public decimal NCOMISSAOOVERCOB { get; set; }
        public decimal NCOMISSAONORMALCOB { get; set; }
        public decimal NTAXACCCFCOB { get; set; }
        public decimal NTOTALNETCOB { get; set; }
        /// <summary>
        /// Kept as text here, while the sale header has both a text nImportadorVenda and an int
        /// NIMPORTADORVENDA.
        /// </summary>
        public string NIMPORTADORVENDA { get; set; }
        public decimal NPEROVER { get; set; }
        public string DSORDEMCOMPRA { get; set; }
        public decimal NPERDESCONTO { get; set; }
        public decimal NPERPROMOTOR { get; set; }
        public decimal NCOMISSAOPROMOTOR { get; set; }
        public decimal NCOMISSAOPROMOTORMO { get; set; }
        public string DSDESCRICAO2 { get; set; }
        /// <summary>
        /// The times are free text, so nothing here checks their format.
        /// </summary>
        public string DSHORAIN { get; set; }
        public string DSHORAOUT { get; set; }
        public string DSCIAIN { get; set; }
        public string DSCIAOUT { get; set; }
    }
}
