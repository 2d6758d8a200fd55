/*
 * Flat data holder of auto-properties with no logic, validation or constructor, so every value is
 * whatever the caller last set. Related records appear twice, as a nested object and as a separate
 * Id (MoedaNet/MoedaNetId, Markup/MarkupId, MoedaListagem/MoedaListagemId,
 * MoedaFechamento/MoedaFechamentoId), and nothing here keeps each pair in step. Many members are
 * typed object, which accepts any value and gives no compile-time shape. Unset members fall back
 * to defaults: null for references and lists, 0 for numbers, false for flags, and
 * DateTime.MinValue for the two DateTime members.
 */
namespace API.Model
{
public class Carros
    {
        /// <summary>
        /// Agrupador, EmailConsultor and Codigo are object, so a string, a number or null all fit,
        /// and reading them as a specific type needs a cast or type check.
        /// </summary>
        public object Agrupador { get; set; }
        public object EmailConsultor { get; set; }
        public string Descricao { get; set; }
        public object Codigo { get; set; }
        public string ModeloCodigo { get; set; }
        public string ModeloNome { get; set; }
        /// <summary>
        /// Pax, Bagagem and Portas are plain int with no range check, so an unset value reads as 0.
        /// </summary>
        public int Pax { get; set; }
        public int Bagagem { get; set; }
        public bool TemAirCondicionado { get; set; }
        public bool KmLivre { get; set; }
        public string Categoria { get; set; }
        public bool Offline { get; set; }
        public string Tipo { get; set; }
        public string TransmissaoTipo { get; set; }
        public string Tracao { get; set; }
        public string Combustivel { get; set; }
        public int Portas { get; set; }
        public string Imagem { get; set; }
        public string LocalOrigem { get; set; }
        public string LocalDevolucao { get; set; }
        public string EnderecoOrigem { get; set; }
        public string EnderecoDevolucao { get; set; }
        /// <summary>
        /// The four coordinate members are object rather than a numeric type, so no arithmetic
        /// works on them without conversion.
        /// </summary>
        public object EnderecoLatOrigem { get; set; }
        public object EnderecoLatDevolucao { get; set; }
        public object EnderecoLongOrigem { get; set; }
        public object EnderecoLongDevolucao { get; set; }
        /// <summary>
        /// DataHoraOrigem and DataHoraDevolucao are non-nullable, read DateTime.MinValue if never
        /// set, and nothing orders origin before return.
        /// </summary>
        public System.DateTime DataHoraOrigem { get; set; }
        public System.DateTime DataHoraDevolucao { get; set; }
        /// <summary>
        /// Reserva is an untyped object beside the int ReservaId, and the two are set
        /// independently.
        /// </summary>
        public object Reserva { get; set; }
        public int ReservaId { get; set; }
        public string LocalizadorIntegrador { get; set; }
        public object CodigoInterno { get; set; }
        public string Fornecedor { get; set; }
        public int Status { get; set; }
        public string StatusDesc { get; set; }
        public string CondutorNome { get; set; }
        public string CondutorSobrenome { get; set; }
        public string CondutorDocumento { get; set; }
        public string CondutorDocumentoTipo { get; set; }
        public string CondutorEmail { get; set; }
        public string CondutorTelefone { get; set; }
        public string PagamentoCodigo { get; set; }
        public string CodigoCliente { get; set; }
        /// <summary>
        /// WebService is object here, unlike Circuitos and Markup where it is typed WebService,
        /// while WebServiceId is an int.
        /// </summary>
        public object WebService { get; set; }
        public int WebServiceId { get; set; }
        public string Extra { get; set; }
        public object ExtraIntegracao { get; set; }
        /// <summary>
        /// MoedaNet is the nested currency record and MoedaNetId, further down, is its key; setting
        /// one does not update the other.
        /// </summary>
        public MoedaNet MoedaNet { get; set; }
        public double ValorNet { get; set; }
        public double ValorNetDiarias { get; set; }
        public double ValorDiarias { get; set; }
        public object QuantidadeHoraExtraProtecao { get; set; }
        public double TaxaAdm { get; set; }
        public double TaxaExtra { get; set; }
        /// <summary>
        /// Markup is typed while Markdown and MarkdownId are object, so only the markup side has a
        /// known shape.
        /// </summary>
        public Markup Markup { get; set; }
        public object Markdown { get; set; }
        public object DataReserva { get; set; }
        public object DataCancelamento { get; set; }
        public object DataPagamento { get; set; }
        public int MoedaNetId { get; set; }
        public int MarkupId { get; set; }
        public object MarkdownId { get; set; }
        /// <summary>
        /// Protecoes is null until assigned; each Protecao carries a CarroId that nothing here
        /// checks against this Id.
        /// </summary>
        public System.Collections.Generic.List<Protecao> Protecoes { get; set; }
        public bool Deletado { get; set; }
        public object DeletadoPor { get; set; }
        public object DeletadoEm { get; set; }
        /// <summary>
        /// Alteracoes is the audit type also used by Circuitos, Protecao and WebService, and is
        /// null until assigned.
        /// </summary>
        public Alteracoes Alteracoes { get; set; }
        public object JustificativaAlteracao { get; set; }
        public string VoucherValidacao { get; set; }
        public string VoucherKey { get; set; }
        public object VoucherLogo { get; set; }
        public double ValorIRRF { get; set; }
        public double ValorIRRFListagem { get; set; }
        public double ValorIRRFFechamento { get; set; }
        public bool Multiplica { get; set; }
        public object OfflineCarroId { get; set; }
        public string PoliticaCancelamento { get; set; }
        public string ReferenciaInterna { get; set; }
        public double Taxa { get; set; }
        public object TaxaId { get; set; }
        /// <summary>
        /// MoedaListagem and MoedaFechamento have the same members as MoedaNet but are distinct
        /// types, so an instance of one cannot be assigned to another without copying.
        /// </summary>
        public MoedaListagem MoedaListagem { get; set; }
        public double ValorListagem { get; set; }
        public int MoedaListagemId { get; set; }
        public MoedaFechamento MoedaFechamento { get; set; }
        public double ValorFechamento { get; set; }
        public int MoedaFechamentoId { get; set; }
        public double ValorVenda { get; set; }
        public double TaxaAdmPercentual { get; set; }
        public double ValorTotalListagem { get; set; }
        public double ValorTotalFechamento { get; set; }
        public double TaxaAdmProtecoes { get; set; }
        public double ValorIOF { get; set; }
        public double ValorIOFListagem { get; set; }
        public double ValorIOFFechamento { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// Erros is List&lt;object&gt; and starts null, so code adding to it has to create the list
        /// first.
        /// </summary>
        public System.Collections.Generic.List<object> Erros { get; set; }
    }
}
