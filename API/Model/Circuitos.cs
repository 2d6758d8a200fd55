/*
 * Flat data holder of auto-properties with no logic, repeating many Carros members (currencies,
 * IRRF and IOF amounts, voucher, reservation and soft-delete fields) and adding itinerary,
 * room-occupancy, river and boat fields. Unlike Carros, it types WebService strongly but leaves
 * Markup and Markdown as object, and it uses nullable types for Id, the occupancy counts and
 * several dates, so null stays distinct from zero. Nothing here validates values or keeps nested
 * objects and their Id members in step; unset members read as null, 0, false or DateTime.MinValue.
 */
namespace API.Model
{
public class Circuitos
    {
        public string Titulo { get; set; }
        public string Fornecedor { get; set; }
        /// <summary>
        /// WebService is the typed WebService record here, with WebServiceId as a separate int not
        /// derived from it.
        /// </summary>
        public WebService WebService { get; set; }
        public int WebServiceId { get; set; }
        /// <summary>
        /// Cidade, CidadeId, Pais and PaisId are all object, so even the Id members carry no
        /// numeric type.
        /// </summary>
        public object Cidade { get; set; }
        public object CidadeId { get; set; }
        public object Pais { get; set; }
        public object PaisId { get; set; }
        public string Localizador { get; set; }
        public string ImagemPrincipal { get; set; }
        public double ValorInicialNet { get; set; }
        public double ValorInicialListagem { get; set; }
        public MoedaNet MoedaNet { get; set; }
        public double ValorNet { get; set; }
        public double ValorVenda { get; set; }
        public MoedaListagem MoedaListagem { get; set; }
        public double ValorListagem { get; set; }
        public MoedaFechamento MoedaFechamento { get; set; }
        public double ValorFechamento { get; set; }
        public double Taxa { get; set; }
        public bool Multiplica { get; set; }
        public double ValorIRRF { get; set; }
        public double ValorIRRFListagem { get; set; }
        public double ValorIRRFFechamento { get; set; }
        /// <summary>
        /// Markup is object here, though Carros types it as Markup, while MarkupId stays an int.
        /// </summary>
        public object Markup { get; set; }
        public object Markdown { get; set; }
        /// <summary>
        /// DataReserva and DataPreReserva are nullable DateTime, while DataCancelamento and
        /// DataPagamento are object, so the four dates need different handling when read.
        /// </summary>
        public System.Nullable<System.DateTime> DataReserva { get; set; }
        public System.Nullable<System.DateTime> DataPreReserva { get; set; }
        public object DataCancelamento { get; set; }
        public object DataPagamento { get; set; }
        public string PoliticaCancelamento { get; set; }
        public int MoedaNetId { get; set; }
        /// <summary>
        /// TaxaId is int here but object in Carros, so mapping between the two types needs a
        /// conversion.
        /// </summary>
        public int TaxaId { get; set; }
        public int MoedaFechamentoId { get; set; }
        public int MoedaListagemId { get; set; }
        public int MarkupId { get; set; }
        public object MarkdownId { get; set; }
        public string VoucherKey { get; set; }
        public string VoucherValidacao { get; set; }
        public object Reserva { get; set; }
        public int ReservaId { get; set; }
        public object VoucherLogo { get; set; }
        public string CodigoCliente { get; set; }
        public int Status { get; set; }
        public string StatusDesc { get; set; }
        public bool Deletado { get; set; }
        public object DeletadoPor { get; set; }
        public object DeletadoEm { get; set; }
        public Alteracoes Alteracoes { get; set; }
        public object JustificativaAlteracao { get; set; }
        public string Duracao { get; set; }
        public string CidadeInicio { get; set; }
        public string CidadeFim { get; set; }
        /// <summary>
        /// CheckIn and CheckOut are non-nullable, read DateTime.MinValue when unset, and no rule
        /// orders them.
        /// </summary>
        public System.DateTime CheckIn { get; set; }
        public System.DateTime CheckOut { get; set; }
        public string CidadesPercorridas { get; set; }
        public string PaisesPercorridos { get; set; }
        public string CategoriaCodigo { get; set; }
        public string CategoriaNome { get; set; }
        /// <summary>
        /// Single, Double, Triple, Quadruple and Shared are nullable int; the properties named
        /// Single and Double do not change the double keyword used for amounts in this class.
        /// </summary>
        public System.Nullable<int> Single { get; set; }
        public string Temporada { get; set; }
        public string Tipo { get; set; }
        public System.Nullable<int> Double { get; set; }
        public System.Nullable<int> Triple { get; set; }
        public System.Nullable<int> Quadruple { get; set; }
        public System.Nullable<int> Shared { get; set; }
        /// <summary>
        /// ExigePrePagamento is a plain bool defaulting to false, while DataLimiteReserva is
        /// nullable and can be absent.
        /// </summary>
        public bool ExigePrePagamento { get; set; }
        public System.Nullable<System.DateTime> DataLimiteReserva { get; set; }
        public string LocalizadorIntegrador { get; set; }
        /// <summary>
        /// NoitesAdcInicio and NoitesAdcFim are nullable, so null differs from an explicit 0.
        /// </summary>
        public System.Nullable<int> NoitesAdcInicio { get; set; }
        public System.Nullable<int> NoitesAdcFim { get; set; }
        public string CodigoCircuito { get; set; }
        /// <summary>
        /// CidadeInicioFlexivel and CidadeFimFlexivel are independent of CircuitoFlexivel; nothing
        /// clears them when the flag is false.
        /// </summary>
        public bool CircuitoFlexivel { get; set; }
        public string CidadeInicioFlexivel { get; set; }
        public string CidadeFimFlexivel { get; set; }
        public bool TemTrasladoChegada { get; set; }
        public bool TemTrasladoPartida { get; set; }
        public string ExtraTrasladoIN { get; set; }
        public string ExtraTrasladoOUT { get; set; }
        public string ExtraCircuito { get; set; }
        /// <summary>
        /// Extra is object here, while ExtraCircuito and the transfer extras are string.
        /// </summary>
        public object Extra { get; set; }
        public object Refeicoes { get; set; }
        public object Categorias { get; set; }
        public string LinkPDF { get; set; }
        public string LinkWord { get; set; }
        /// <summary>
        /// RioId and BarcoId are nullable int, but RioNome and BarcoNome are object.
        /// </summary>
        public System.Nullable<int> RioId { get; set; }
        public object RioNome { get; set; }
        public System.Nullable<int> BarcoId { get; set; }
        public object BarcoNome { get; set; }
        /// <summary>
        /// CircuitoQuartos, Detalhes and SelecaoQuartos are untyped object members with no shape
        /// set here.
        /// </summary>
        public object CircuitoQuartos { get; set; }
        public object Detalhes { get; set; }
        public object SelecaoQuartos { get; set; }
        public double ValorIOF { get; set; }
        public double ValorIOFListagem { get; set; }
        public double ValorIOFFechamento { get; set; }
        /// <summary>
        /// Element type is the nested Taxa of IntegracaoFenvaVex. It is null unless the payload
        /// supplies the list.
        /// </summary>
        public System.Collections.Generic.List<IntegracaoFenvaVex.Taxa> Taxas { get; set; }
        /// <summary>
        /// Id is nullable here, unlike the int Id of the other model classes, so a missing Id reads
        /// as null rather than 0.
        /// </summary>
        public System.Nullable<int> Id { get; set; }
        /// <summary>
        /// Erros starts null, like the Erros lists of the other models.
        /// </summary>
        public System.Collections.Generic.List<object> Erros { get; set; }
    }
}
