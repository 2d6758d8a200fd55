/*
 * Maps one row of sale items to a C# object and forwards item-level queries and actions to
 * cVendaItensEmissivo. Each public property is a column value, and the Atributo flags mark which
 * properties are the primary key and which are foreign keys for the cGeradorSql base class. Two
 * constructors pass "VendaItens" to the base. The second one also binds the object to an existing
 * SqlTransaction so that later work runs on that transaction's connection. CarregarItens and every
 * helper method build a new object that reuses the stored transaction, so calls made within one
 * transaction stay within it.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace Seguranca
{
    public partial class cVendaItensReceptivo:cGeradorSql
    {
        /// <summary>
        /// IDITEM is the only property flagged IsPk. CarregarItens filters on the matching "iditem"
        /// column, so this is the value that identifies a single loaded item.
        /// </summary>
        [Atributo(IsPk = true)]
        public int IDITEM { get; set; }
        /// <summary>
        /// Every property from here down to IDVENDARELACIONADA carries IsFk = true. Most of them
        /// are plain int, so an unset reference reads as 0 rather than null. Code that tests
        /// whether a link is present must keep that in mind for these non-nullable ones.
        /// </summary>
        [Atributo(IsFk = true)]
        public int IDBASETARIFARIA { get; set; }
        [Atributo(IsFk = true)]
        public int IDCATEGORIACOMISSAO { get; set; }
        [Atributo(IsFk = true)]
        public int IDCIDADE { get; set; }
        [Atributo(IsFk = true)]
        public int idcidadedestino { get; set; }
        [Atributo(IsFk = true)]
        public int idEmissorItem { get; set; }
        /// <summary>
        /// IDESCALA is one of only six nullable foreign keys, along with IDGUIA, idMotorista,
        /// IDSTATUSSERVICO, idTipoTransfer and IDVEICULO. They can hold null where the other
        /// foreign keys would hold 0. Changing any of them to plain int would lose that
        /// distinction.
        /// </summary>
        [Atributo(IsFk = true)]
        public int? IDESCALA { get; set; }
        [Atributo(IsFk = true)]
        public int IDFATCOMISSAO { get; set; }
        [Atributo(IsFk = true)]
        public int IDFATCOMISSAOGERENTE { get; set; }
        [Atributo(IsFk = true)]
        public int IDFORMAPAGAMENTO { get; set; }
        [Atributo(IsFk = true)]
        public int IDFORNECEDOR { get; set; }
        [Atributo(IsFk = true)]
        public int? IDGUIA { get; set; }
        [Atributo(IsFk = true)]
        public int idhotel_item_teste { get; set; }
        [Atributo(IsFk = true)]
        public int IDHOTELITEM { get; set; }
        [Atributo(IsFk = true)]
        public int IDLANCAPGTO { get; set; }
        [Atributo(IsFk = true)]
        public int IDLEADSPDV { get; set; }
        [Atributo(IsFk = true)]
        public int idLocalChegada { get; set; }
        [Atributo(IsFk = true)]
        public int idLocalSaida { get; set; }
        [Atributo(IsFk = true)]
        public int IDMETA { get; set; }
        [Atributo(IsFk = true)]
        public int IDMETAGERENTE { get; set; }
        [Atributo(IsFk = true)]
        public int IDMOEDA { get; set; }
        [Atributo(IsFk = true)]
        public int IDMOEDACOB { get; set; }
        [Atributo(IsFk = true)]
        public int IDMOEDANET { get; set; }
        [Atributo(IsFk = true)]
        public int IDMOEDAPREPAGTO { get; set; }
        [Atributo(IsFk = true)]
        public int? idMotorista { get; set; }
        [Atributo(IsFk = true)]
        public int IDOCUPACAO { get; set; }
        /// <summary>
        /// IDPACOTE_ITEM is the only foreign key typed as string, and it sits beside the int
        /// idPacoteItem. The two are separate properties, and nothing in this class keeps them in
        /// step.
        /// </summary>
        [Atributo(IsFk = true)]
        public string IDPACOTE_ITEM { set; get; }
        [Atributo(IsFk = true)]
        public int idPacoteItem { set; get; }
        [Atributo(IsFk = true)]
        public int IDPRESTADOR { get; set; }
        [Atributo(IsFk = true)]
        public int IDREGIME { get; set; }
        [Atributo(IsFk = true)]
        public int idReserva { get; set; }
        [Atributo(IsFk = true)]
        public int IDSEQITENS { get; set; }
        [Atributo(IsFk = true)]
        public int IDSERVICO { get; set; }
        [Atributo(IsFk = true)]
        public int? IDSTATUSSERVICO { get; set; }
        [Atributo(IsFk = true)]
        public int IDTARIFASERVICO { get; set; }
        [Atributo(IsFk = true)]
        public int IDTIPOAPARTAMENTO { get; set; }
        [Atributo(IsFk = true)]
        public int? idTipoTransfer { get; set; }
        [Atributo(IsFk = true)]
        public int idtipovenda { get; set; }
        [Atributo(IsFk = true)]
        public int idTranporteChegada { get; set; }
        [Atributo(IsFk = true)]
        public int idTranporteSaida { get; set; }
        [Atributo(IsFk = true)]
        public int IDUNIDADE { get; set; }
        [Atributo(IsFk = true)]
        public int idUsuario { get; set; }
        [Atributo(IsFk = true)]
        public int idUsuarioImpressao { get; set; }
        [Atributo(IsFk = true)]
        public int? IDVEICULO { get; set; }
        [Atributo(IsFk = true)]
        public int IDVENDA { get; set; }
        [Atributo(IsFk = true)]
        public int IDVENDARELACIONADA { get; set; }
        /// <summary>
        /// From here on, the properties have no Atributo, so the base class sees them as neither
        /// key nor foreign key. Decimal ones default to 0 and string ones to null until they are
        /// set or loaded.
        /// </summary>
        public string AEROPORTOCHEGADA { get; set; }
        public string AEROPORTOSAIDA { get; set; }
        public decimal BASECOMISSAO { get; set; }
        public decimal BASECOMISSAOMO { get; set; }

        /// <summary>
        /// moedaItem is private and has no property exposing it, so it is not one of the public
        /// values that this object carries.
        /// </summary>
        private cMoeda moedaItem;

        /// <summary>
        /// DATAAPRESENTACAO, DDATAIN and DDATAOUT are nullable and can stay empty. The non-nullable
        /// DateTime properties, such as DDATAEMISSAOITEM or DDATARESERVA, fall back to
        /// DateTime.MinValue when never assigned.
        /// </summary>
        public DateTime? DATAAPRESENTACAO { get; set; }
        public DateTime DDATAEMISSAOITEM { get; set; }
        public DateTime DDATAENVIO_ROOM { get; set; }
        public DateTime? DDATAIN { get; set; }
        public DateTime? DDATAOUT { get; set; }
        public DateTime DDATAPREPAGTO { get; set; }
        public DateTime DDATARESERVA { get; set; }
        public string DSAUTORIZACAO { get; set; }
        public string DSCIAIN { get; set; }
        public string DSCIAOUT { get; set; }
        public string DSCIDADEPRESTADOR { get; set; }
        public string DSCONEXOES { get; set; }
        public string dsdecolar { get; set; }
        public string DSDESCRICAO1 { get; set; }
        public string DSDESCRICAO2 { get; set; }
        public string DSDESCRICAO3 { get; set; }
        public string DSDESCRICAO4 { get; set; }
        public string DSDESCRICAOAPARTAMENTO { get; set; }
        public string DSDESTINO1 { get; set; }
        public string DSDESTINO2 { get; set; }
        public string DSDESTINO3 { get; set; }
        public string DSDESTINO4 { get; set; }
        public string DSDESTINOHOTEL { get; set; }
        public string DSDESTINOS { get; set; }
        public string DSFILECLIENTE { get; set; }
        public string DSHORAIN { get; set; }
        public string DSHORAOUT { get; set; }
        public string DSLOCALIZADORHOTEL { get; set; }
        public string DSNOMEPRESTADOR { get; set; }
        public string DSOBSINTERNA { get; set; }
        public string DSOBSPREPAGAMENTO { get; set; }
        public string DSOCUPACAO { get; set; }
        public string DSORDEMCOMPRA { get; set; }
        public string DSORIGEM { get; set; }
        public string DSPESSOACONFIRMOU { get; set; }
        public string DSREGIME { get; set; }
        public string DSRESERVA { get; set; }
        public string DSSERVICO { get; set; }
        public string DSTAXABRL { get; set; }
        public string DSTIPOAPARTAMENTO { get; set; }
        public string DSTIPOPAX { get; set; }
        public string dsTransporteChegada { get; set; }
        public string dsTransporteSaida { get; set; }
        public string DSUSUAUTORIZOUDESCONTO { get; set; }
        public string DSVOOIN { get; set; }
        public string DSVOOOUT { get; set; }
        /// <summary>
        /// dthora is a DateTime, while dtHoraImpressao just below it is a string. The printing time
        /// is therefore kept as text, and callers must format or parse it themselves.
        /// </summary>
        public DateTime dthora { get; set; }
        public string dtHoraImpressao { get; set; }
        public DateTime DVENCIMENTOFORNECEDOR { get; set; }
        public DateTime DVENCIMENTOPROMOTOR { get; set; }
        /// <summary>
        /// The fl*-prefixed values and FREE are declared as int, not bool. Any int can be stored in
        /// them, and no range check is made here.
        /// </summary>
        public int flaplicativo { get; set; }
        public int FLBLOQUEIODESCONTO { get; set; }
        public int FLEVENTO { get; set; }
        public int FLFREE { get; set; }
        public int flGeradaAuto { get; set; }
        public int flValido { get; set; }
        public int FREE { get; set; }
        public string gruposervicos { get; set; }
        public string guid { get; set; }
        public string HORAAPRESENTACAO { get; set; }
        public string HORARETORNO { get; set; }
        public string LoteNfe { get; set; }
        public decimal NADICBONUS { get; set; }
        public decimal NADICBONUSMO { get; set; }
        public decimal NADICBRINDES { get; set; }
        public decimal NADICBRINDESMO { get; set; }
        public decimal NADICDESPESA { get; set; }
        public decimal NADICDESPESAMO { get; set; }
        public decimal NADICEXTRAS { get; set; }
        public decimal NADICEXTRASCLIENTE { get; set; }
        public decimal NADICEXTRASCLIENTEMO { get; set; }
        public decimal NADICEXTRASLUCRO { get; set; }
        public decimal NADICEXTRASLUCROMO { get; set; }
        public decimal NADICEXTRASMO { get; set; }
        public decimal NADICLUCRO { get; set; }
        public decimal NADICLUCROMO { get; set; }
        public int NADT { get; set; }
        public decimal NBASECOMISSAO { get; set; }
        public decimal NBASECOMISSAOMO { get; set; }
        public decimal NBASEREPASSE { get; set; }
        public decimal NBASEREPASSEMO { get; set; }
        public decimal NCAMBIOCLIENTE { get; set; }
        public decimal NCAMBIOFORNECEDOR { get; set; }
        public int NCHD { get; set; }
        public int NCOLO { get; set; }
        public int RED { get; set; }
        public decimal NCOMISSAOBONUSREPASSE { get; set; }
        public decimal NCOMISSAOBONUSREPASSEMO { get; set; }
        public decimal NCOMISSAOCOMERCIAL { get; set; }
        public decimal NCOMISSAOCOMERCIALMO { get; set; }
        public decimal NCOMISSAOEMISSOR { get; set; }
        public decimal NCOMISSAOEMISSORMO { get; set; }
        public decimal NCOMISSAOEMPRESA { get; set; }
        public decimal NCOMISSAOEMPRESACOB { get; set; }
        public decimal NCOMISSAOEMPRESAMO { get; set; }
        public decimal NCOMISSAOGERENTE { get; set; }
        public decimal NCOMISSAOGERENTEMO { get; set; }
        public decimal NCOMISSAONORMAL { get; set; }
        public decimal NCOMISSAONORMALCOB { get; set; }
        public decimal NCOMISSAONORMALMO { get; set; }
        public decimal NCOMISSAONORMALREPASSE { get; set; }
        public decimal NCOMISSAONORMALREPASSEMO { get; set; }
        public decimal NCOMISSAOOVER { get; set; }
        public decimal NCOMISSAOOVERCOB { get; set; }
        public decimal NCOMISSAOOVERMO { get; set; }
        public decimal NCOMISSAOOVERREPASSE { get; set; }
        public decimal NCOMISSAOOVERREPASSEMO { get; set; }
        public decimal NCOMISSAOPROMOTOR { get; set; }
        public decimal NCOMISSAOPROMOTORMO { get; set; }
        public decimal NCOMISSAOREMARCREPASSE { get; set; }
        public decimal NCOMISSAOREMARCREPASSEMO { get; set; }
        public decimal NCOMISSAOREPASSE { get; set; }
        public decimal NCOMISSAOREPASSEMO { get; set; }
        public int NCOTIZACAO { get; set; }
        public decimal NDEFLATOR { get; set; }
        public decimal NDEFLATORREPASSE { get; set; }
        public decimal NDIFERENCACAMBIO { get; set; }
        public decimal NDIFERENCACAMBIOMO { get; set; }       
        public decimal NETCLIENTE { get; set; }
        public decimal NETCLIENTEMO { get; set; }
        public string nFileCliente { get; set; }
        public int NFLAGCOMISSAOEMISSORCOMERCIAL { get; set; }
        public string NFORMACALCULOCOMERCIAL { get; set; }
        public string NFORMACALCULOEMISSOR { get; set; }
        public string NFORMACALCULOPROMOTOR { get; set; }
        public int NFORMALANCAMENTO { get; set; }
        public int NFORMAPAGAMENTO { get; set; }
        public decimal nlucroteste { get; set; }
        public decimal nlucrotestemo { get; set; }
        public decimal NLUCROVENDA { get; set; }
        public decimal NLUCROVENDAMO { get; set; }
        public decimal NMARKUP { get; set; }
        public int NMIDADE { get; set; }
        public int NNOITES { get; set; }
        public int nNotaFiscal { get; set; }
        public int NNRQUARTOS { get; set; }
        public int NNUMEROAPARTAMENTO { get; set; }
        public int NNUMERONOTACLIENTE { get; set; }        
        public decimal NOUTRASTAXAS { get; set; }
        public decimal NOUTRASTAXASCOB { get; set; }
        public decimal NOUTRASTAXASMO { get; set; }
        public decimal novolucro { get; set; }
        public decimal novolucroMO { get; set; }
        public decimal novonet { get; set; }
        public decimal NPAGOCCCREDITO { get; set; }
        public decimal NPAGOCCCREDITOMO { get; set; }
        public decimal NPAGODIRETO { get; set; }
        public decimal NPAGODIRETOCOB { get; set; }
        public decimal NPAGODIRETOMO { get; set; }
        public decimal NPAGOOUTROS { get; set; }
        public decimal NPAGOOUTROSMO { get; set; }
        public int NPAX { get; set; }
        public decimal NPERCOMERCIAL { get; set; }
        public decimal NPERCOMISSAO { get; set; }
        public decimal NPERCOMISSAOEMISSOR { get; set; }
        public decimal NPERCOMISSAOGUIA { get; set; }
        public decimal NPERCOMISSAOREPASSE { get; set; }
        public decimal NPERCOMISSAOTRANSPORTE { get; set; }
        public decimal NPERDESCONTO { get; set; }
        public decimal NPEREMISSOR { get; set; }
        public decimal NPERGERENTE { get; set; }
        public decimal NPERIRRF { get; set; }
        public decimal NPERNETPORTAL { get; set; }
        public decimal NPERORIGINAL { get; set; }
        public decimal NPEROVER { get; set; }
        public decimal NPEROVER2 { get; set; }
        public decimal NPEROVERREPASSE { get; set; }
        public decimal NPEROVERREPASSE2 { get; set; }
        public decimal NPERPROMOTOR { get; set; }
        public decimal NPERTAXACCCF { get; set; }
        public decimal NPREPAGAMENTO { get; set; }
        public int NQUANTIDADE { get; set; }
        public decimal NRAV { get; set; }
        public decimal NRAVMO { get; set; }
        public decimal NSEGUROS { get; set; }
        public decimal NSEGUROSCOB { get; set; }
        public decimal NSEGUROSMO { get; set; }
        public int NSTATUSFORNECEDOR { get; set; }
        public int NSTATUSFORNECEDORCOMISSAO { get; set; }
        public decimal NTARIFA { get; set; }
        public decimal NTARIFAADT { get; set; }
        public decimal NTARIFAADTMO { get; set; }
        public decimal NTARIFACHD { get; set; }
        public decimal NTARIFACHDMO { get; set; }
        public decimal NTARIFACOB { get; set; }
        public decimal NTARIFACOLO { get; set; }
        public decimal NTARIFACOLOMO { get; set; }
        public decimal NTARIFAMIDADE { get; set; }
        public decimal NTARIFAMIDADEMO { get; set; }
        public decimal NTARIFARED { get; set; }
        public decimal NTARIFAREDMO { get; set; }
        public decimal NTARIFAMO { get; set; }
        public decimal NTARIFANET { get; set; }
        public decimal NTARIFANETADT { get; set; }
        public decimal NTARIFANETADTBASE { get; set; }
        public decimal NTARIFANETADTBASEMO { get; set; }
        public decimal NTARIFANETADTMO { get; set; }
        public decimal NTARIFANETCHD { get; set; }
        public decimal NTARIFANETCHDBASE { get; set; }
        public decimal NTARIFANETCHDBASEMO { get; set; }
        public decimal NTARIFANETCHDMO { get; set; }
        public decimal NTARIFANETCOB { get; set; }
        public decimal NTARIFANETCOLO { get; set; }
        public decimal NTARIFANETCOLOBASE { get; set; }
        public decimal NTARIFANETCOLOBASEMO { get; set; }
        public decimal NTARIFANETCOLOMO { get; set; }
        public decimal NTARIFANETFREE { get; set; }
        public decimal NTARIFANETFREEMO { get; set; }
        public decimal NTARIFANETREDBASE { get; set; }
        public decimal NTARIFANETMIBASE { get; set; }
        public decimal NTARIFANETREDBASEMO { get; set; }
        public decimal NTARIFANETMIBASEMO { get; set; }
        public decimal NTARIFANETRED { get; set; }
        public decimal NTARIFANETMIDADE { get; set; }
        public decimal NTARIFANETREDMO { get; set; }
        public decimal NTARIFANETMIDADEMO { get; set; }
        public decimal NTARIFANETMO { get; set; }
        public decimal NTAXAANTECCCEMPRESA { get; set; }
        public decimal NTAXAANTECCCEMPRESAMO { get; set; }
        public decimal NTAXACCCF { get; set; }
        public decimal NTAXACCCFCOB { get; set; }
        public decimal NTAXACCCFMO { get; set; }
        public decimal NTAXACCEMPRESA { get; set; }
        public decimal NTAXACCEMPRESAMO { get; set; }
        public decimal NTAXADU { get; set; }
        public decimal NTAXADUCOB { get; set; }
        public decimal NTAXADUMO { get; set; }
        public decimal NTAXAEMBARQUE { get; set; }
        public decimal NTAXAEMBARQUECOB { get; set; }
        public decimal NTAXAEMBARQUEMO { get; set; }
        public decimal NTOTALACRESCIMO { get; set; }
        public decimal NTOTALACRESCIMOMO { get; set; }
        public decimal NTOTALDESCONTO { get; set; }
        public decimal NTOTALDESCONTOMO { get; set; }
        public decimal NTOTALDESCONTOS { get; set; }
        public decimal NTOTALDESCONTOSMO { get; set; }
        public decimal NTOTALITEM { get; set; }
        public decimal NTOTALITEMMO { get; set; }
        public decimal NTOTALNET { get; set; }
        public decimal ntotalnet_confere { get; set; }
        public decimal NTOTALNETCOB { get; set; }
        public decimal NTOTALNETCOMISSAOMO { get; set; }
        public decimal NTOTALNETMO { get; set; }
        public decimal NTOTALREPASSE { get; set; }
        public decimal NTOTALREPASSEMO { get; set; }
        public decimal NVALORDESCONTO { get; set; }
        public decimal NVALORDESCONTOAUTORIZADO { get; set; }
        public decimal NVALORDESCONTOMO { get; set; }
        public decimal NVALORIRRF { get; set; }
        public decimal NVALORIRRFMO { get; set; }
        public decimal NVALORPREPAGTO { get; set; }
        public decimal NVALORPREPAGTOCOB { get; set; }
        public string OCUPACAO { get; set; }
        public string ondegravou { get; set; }
        public string ondegravouitem { get; set; }
        public string Operacao { get; set; }
        public string ORIGEM { get; set; }
        public decimal PERMETA { get; set; }
        public decimal PERMETAGERENTE { get; set; }
        public string qrCode { get; set; }
        /// <summary>
        /// The QTD*ACRESCIMO and QTD*DESCONTO counters are int. The related VL*ACRESCIMO and
        /// VL*DESCONTO amounts below are decimal and are separate properties. This class does not
        /// compute one from the other.
        /// </summary>
        public int QTDADTACRESCIMO { get; set; }
        public int QTDADTDESCONTO { get; set; }
        public int QTDCHDACRESCIMO { get; set; }
        public int QTDCHDDESCONTO { get; set; }
        public int QTDCOLOACRESCIMO { get; set; }
        public int QTDCOLODESCONTO { get; set; }
        public int QTDMIACRESCIMO { get; set; }
        public int QTDMIDESCONTO { get; set; }
        public string reserva { get; set; }
        public string TIPOVENDA { get; set; }
        public int TPCONTAREEMBOLSO { get; set; }
        public decimal VLADTACRESCIMO { get; set; }
        public decimal VLADTACRESCIMOMO { get; set; }
        public decimal VLADTDESCONTO { get; set; }
        public decimal VLADTDESCONTOMO { get; set; }
        public decimal VLADULTOVENDABASEMO { get; set; }
        public decimal VLCHDACRESCIMO { get; set; }
        public decimal VLCHDACRESCIMOMO { get; set; }
        public decimal VLCHDDESCONTO { get; set; }
        public decimal VLCHDDESCONTOMO { get; set; }
        public decimal VLCHDVENDABASEMO { get; set; }
        public decimal VLCOLOACRESCIMO { get; set; }
        public decimal VLCOLOACRESCIMOMO { get; set; }
        public decimal VLCOLODESCONTO { get; set; }
        public decimal VLCOLODESCONTOMO { get; set; }
        public decimal VLESTACIONAMENTO { get; set; }
        public decimal VLESTACIONAMENTOMO { get; set; }
        public decimal VLGUIA { get; set; }
        public decimal VLGUIAMO { get; set; }
        public decimal VLINFVENDABASEMO { get; set; }
        public decimal VLMIACRESCIMO { get; set; }
        public decimal VLMIACRESCIMOMO { get; set; }
        public decimal VLMIDESCONTO { get; set; }
        public decimal VLMIDESCONTOMO { get; set; }
        public decimal VLNETADTDESCONTO { get; set; }
        public decimal VLREDDESCONTO { get; set; }
        public decimal VLREDDESCONTOMO { get; set; }

        public decimal VLNETADTDESCONTOBASE { get; set; }
        public decimal VLNETADTDESCONTOBASEMO { get; set; }
        public decimal VLNETADTDESCONTOMO { get; set; }
        public decimal VLNETCHDDESCONTO { get; set; }
        public decimal VLNETCHDDESCONTOBASE { get; set; }
        public decimal VLNETCHDDESCONTOBASEMO { get; set; }
        public decimal VLNETCHDDESCONTOMO { get; set; }
        public decimal VLNETCOLODESCONTO { get; set; }
        public decimal VLNETCOLODESCONTOBASE { get; set; }
        public decimal VLNETCOLODESCONTOBASEMO { get; set; }
        public decimal VLNETCOLODESCONTOMO { get; set; }
        public decimal VLNETMIDESCONTO { get; set; }
        public decimal VLNETMIDESCONTOBASE { get; set; }
        public decimal VLNETMIDESCONTOBASEMO { get; set; }
        public decimal VLNETMIDESCONTOMO { get; set; }
        public decimal VLREDVENDABASEMO { get; set; }
        public decimal VLSENIORVENDABASEMO { get; set; }
        /// <summary>
        /// voucherValidado, PROCESSADA and CAPACIDADETOTAL are plain ints with no attribute, so
        /// they default to 0 like the other unflagged numbers.
        /// </summary>
        public int voucherValidado { get; set; }
        public int idProdutoAfiliados { get; set; }
        public int idReservaAfiliados { get; set; }
        public int PROCESSADA { get; set; }
        public int CAPACIDADETOTAL { get; set; }
        /// <summary>
        /// The tipoEntrada* and justificativa* strings come in matching groups: ADT, CHD, INF, RED,
        /// SNR and FREE. Both groups are independent string properties with no checks, so a null
        /// value in either one is not caught here.
        /// </summary>
        public string tipoEntradaADT { get; set; }
        public string tipoEntradaCHD { get; set; }
        public string tipoEntradaINF { get; set; }
        public string tipoEntradaRED { get; set; }
        public string tipoEntradaSNR { get; set; }
        public string tipoEntradaFREE { get; set; }

        public string justificativaADT { get; set; }
        public string justificativaCHD { get; set; }
        public string justificativaFREE { get; set; }
        public string justificativaINF { get; set; }
        public string justificativaRED { get; set; }
        public string justificativaSNR { get; set; }
        public decimal NTAXAPROVISAO { get; set; }
        public decimal NTAXAPROVISAOMO { get; set; }
        public int IDCOMERCIALITEM { get; set; }
        public int IDPROMOTORITEM { get; set; }
        public string NIMPORTADORVENDA { get; set; }
        public decimal VLPARADA { get; set; }
        public decimal VLPARADAMO { get; set; }
        public decimal VLRESGATE { get; set; }
        public decimal VLRESGATEMO { get; set; }
        public int IDTIPOTARIFARIO { get; set; }
        public int TIPOITEM { get; set; }

        /// <summary>
        /// The parameterless constructor passes "VendaItens" together with null and an empty string
        /// to the base. It stores no transaction of its own, so trasacao keeps whatever the base
        /// constructor gave it.
        /// </summary>
        public cVendaItensReceptivo() : base("VendaItens", null, "")
        {
        }

        /// <summary>
        /// This constructor passes only "VendaItens" to the base, then copies the transaction if
        /// one is supplied. Objects made from it, including those from CarregarItens and the helper
        /// methods, inherit that transaction through this.trasacao.
        /// </summary>
        public cVendaItensReceptivo(SqlTransaction ttransacao) : base("VendaItens")
        {
            // A null transaction is allowed. In that case the guard skips both assignments, and
            // trasacao and conexao are left as the base constructor set them.
            if (ttransacao != null)
            {
                // The transaction is kept so that every cVendaItensEmissivo and
                // cVendaItensReceptivo created from this object can be handed the same one.
                this.trasacao = ttransacao;
                // In ADO.NET, a command run under a SqlTransaction must use that transaction's
                // connection. Taking conexao from ttransacao.Connection keeps the two matched.
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Loads one item by its id into a new object and returns that object. The current instance
        /// is not filled in. Callers must use the return value, for example var item =
        /// obj.CarregarItens(42);, and not expect obj itself to change.
        /// </summary>
        public cVendaItensReceptivo CarregarItens(int idItem)
        {
            // The new object is built with this.trasacao, so the load runs in the caller's
            // transaction when one exists. If trasacao is null, the constructor's guard leaves the
            // new object with its base defaults.
            cVendaItensReceptivo x = new cVendaItensReceptivo(this.trasacao);
            // The filter has to be added before CarregarObj is called, since it is set on x and
            // CarregarObj runs next with it in place.
            x.addWhere("iditem", idItem);
            // CarregarObj fills x from the data source using the filter just added. What happens
            // when no row or several rows match is up to the base class.
            x.CarregarObj();
            // The returned x is a separate instance from this one, and it shares only the
            // transaction reference.
            return x;
        }


        /// <summary>
        /// Each helper from here to the end works the same way. It builds a fresh
        /// cVendaItensEmissivo on this object's transaction and returns that object's answer
        /// unchanged. No helper caches the cVendaItensEmissivo it creates, and none passes on any
        /// of this object's property values.
        /// </summary>
        public DataTable getRegime(object term)
        {
            cVendaItensEmissivo x = new cVendaItensEmissivo(this.trasacao);
            // term is passed through as an object without any conversion, so
            // cVendaItensEmissivo.getRegime decides which types it accepts.
            return x.getRegime(term);
        }
        /// <summary>
        /// Both idvenda and estado are forwarded unchanged, and the int result comes straight from
        /// cVendaItensEmissivo.getItemVenda.
        /// </summary>
        public int getItemVenda(int idvenda, bool estado)
        {
            cVendaItensEmissivo x = new cVendaItensEmissivo(this.trasacao);
            return x.getItemVenda(idvenda, estado);
        }
        /// <summary>
        /// dsfiltro, the paging values iDisplayStart and iDisplayLength, and the string idvenda are
        /// all forwarded unchanged. Any paging or filtering is done by
        /// cVendaItensEmissivo.listaVendaItens.
        /// </summary>
        public DataTable listaVendaItens(string dsfiltro, int iDisplayStart, int iDisplayLength, string idvenda)
        {
            cVendaItensEmissivo x = new cVendaItensEmissivo(this.trasacao);
            return x.listaVendaItens(dsfiltro, iDisplayStart, iDisplayLength, idvenda);
        }
        /// <summary>
        /// Takes the same dsfiltro and idvenda as listaVendaItens but no paging values. The count
        /// comes from cVendaItensEmissivo.countListaVendaItens.
        /// </summary>
        public int countListaVendaItens(string dsfiltro, string idvenda)
        {
            cVendaItensEmissivo x = new cVendaItensEmissivo(this.trasacao);
            return x.countListaVendaItens(dsfiltro, idvenda);
        }
        /// <summary>
        /// Both ids are strings and are handed to cVendaItensEmissivo.getVendaItens exactly as
        /// given, without being parsed here.
        /// </summary>
        public DataTable getVendaItens(string idvenda, string idseqitens)
        {
            cVendaItensEmissivo x = new cVendaItensEmissivo(this.trasacao);
            return x.getVendaItens(idvenda, idseqitens);
        }
        /// <summary>
        /// Takes no arguments, so the list returned depends only on
        /// cVendaItensEmissivo.listaItensVenda and the shared transaction.
        /// </summary>
        public DataTable listaItensVenda()
        {
            cVendaItensEmissivo x = new cVendaItensEmissivo(this.trasacao);
            return x.listaItensVenda();
        }
        /// <summary>
        /// fecharConexao defaults to true and is forwarded as given. Callers that need the
        /// connection to stay open, for instance within a transaction, must pass false themselves.
        /// </summary>
        public int geraSeqItem(string idvenda, bool fecharConexao = true)
        {
            cVendaItensEmissivo x = new cVendaItensEmissivo(this.trasacao);
            return x.geraSeqItem(idvenda, fecharConexao);
        }
        /// <summary>
        /// Has no parameters of its own. It returns whatever
        /// cVendaItensEmissivo.getItensAguardandoAprovacaoDesconto produces on the shared
        /// transaction.
        /// </summary>
        public DataTable getItensAguardandoAprovacaoDesconto()
        {
            cVendaItensEmissivo x = new cVendaItensEmissivo(this.trasacao);
            return x.getItensAguardandoAprovacaoDesconto();
        }
        /// <summary>
        /// Private, and it returns nothing. Its only effect is the call on a new
        /// cVendaItensEmissivo built with this object's transaction.
        /// </summary>
        private void atualizaSituacaoVenda(string idVenda)
        {
            cVendaItensEmissivo x = new cVendaItensEmissivo(this.trasacao);
            x.atualizaSituacaoVenda(idVenda);
        }
        /// <summary>
        /// Private. The count is taken from cVendaItensEmissivo.getNumItensAguardandoDesconto for
        /// the given idVenda string.
        /// </summary>
        private int getNumItensAguardandoDesconto(string idVenda)
        {
            cVendaItensEmissivo x = new cVendaItensEmissivo(this.trasacao);
            return x.getNumItensAguardandoDesconto(idVenda);
        }

        /// <summary>
        /// Takes no argument, yet always calls the emissive version with the fixed string "0".
        /// Callers of this method cannot choose any other value for that argument.
        /// </summary>
        public DataTable getItensAguardandoAprovacaoCredito()
        {
            cVendaItensEmissivo x = new cVendaItensEmissivo(this.trasacao);
            return x.getItensAguardandoAprovacaoCredito("0");
        }

        /// <summary>
        /// All four string arguments, vlCredito included, are forwarded as text without parsing.
        /// The last argument is fixed at 0 by this method.
        /// </summary>
        public void aprovarEDesaprovarCredito(string idVenda, string acao, string vlCredito, string nmUsuario)
        {
            cVendaItensEmissivo x = new cVendaItensEmissivo(this.trasacao);
            // Because the fifth argument is always 0 here, a caller that needs a different value
            // has to call cVendaItensEmissivo directly.
            x.aprovarEDesaprovarCredito(idVenda, acao, vlCredito, nmUsuario, 0);
        }

        /// <summary>
        /// Forwards idvenda and fixes the second argument of listaVendaItensAgregados to true, so
        /// that option cannot be turned off through this class.
        /// </summary>
        public DataTable listaVendaItensAgregados(string idvenda)
        {
            cVendaItensEmissivo x = new cVendaItensEmissivo(this.trasacao);
            return x.listaVendaItensAgregados(idvenda, true);
        }

    }
}
