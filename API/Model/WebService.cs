/*
 * Plain holder of one WebService record's settings: descriptive codes, connection and login
 * values, numeric fee and timeout settings, product flags, audit and soft-delete fields, and
 * related collections. Most connection and collection members are object, so their shape is set
 * only by whoever fills them. Circuitos and Markup reference it as WebService and Carros as an
 * untyped object, and its Markups list can point back at Markup instances that point here.
 */
namespace API.Model
{
public class WebService
    {
        public string Descricao { get; set; }
        public string Sigla { get; set; }
        public string SiglaInterna { get; set; }
        /// <summary>
        /// PortalID, PortalSenha, Credencial and the token members are object, so any value,
        /// including null, fits.
        /// </summary>
        public object PortalID { get; set; }
        public object PortalSenha { get; set; }
        public object CodigoCorporativo { get; set; }
        public object Credencial { get; set; }
        public object EchoToken { get; set; }
        public object CodigoEscritorio { get; set; }
        /// <summary>
        /// IdErp, TipoEmpresa and Timeout are plain int that read 0 when unset; nothing here bounds
        /// Timeout or names its unit.
        /// </summary>
        public int IdErp { get; set; }
        public object PagamentoTerceiros { get; set; }
        public object OpcaoBusca { get; set; }
        public object Url { get; set; }
        public object UrlAlternativa { get; set; }
        public object Login { get; set; }
        public object Senha { get; set; }
        public object Token { get; set; }
        public int TipoEmpresa { get; set; }
        public object AgentSine { get; set; }
        public object PseudoCityCode { get; set; }
        public object ISOCountry { get; set; }
        public object ISOCurrency { get; set; }
        public object AirportCode { get; set; }
        public object ERSP_UserID { get; set; }
        /// <summary>
        /// Fee and Comissao are double and default to 0.0.
        /// </summary>
        public double Fee { get; set; }
        public bool MapeamentoPeloCacheHotel { get; set; }
        public bool Producao { get; set; }
        public bool Nacional { get; set; }
        public bool Internacional { get; set; }
        public int Timeout { get; set; }
        public bool TemSubFornecedor { get; set; }
        public object ExpireToken { get; set; }
        public bool AereoOperacao { get; set; }
        public bool TemIRRF { get; set; }
        public bool Deletado { get; set; }
        public object DeletadoPor { get; set; }
        public object DeletadoEm { get; set; }
        public Alteracoes Alteracoes { get; set; }
        public object Agencias { get; set; }
        /// <summary>
        /// Markups is List&lt;object&gt;, not List&lt;Markup&gt;, so elements need a cast to be
        /// read as Markup.
        /// </summary>
        public System.Collections.Generic.List<object> Markups { get; set; }
        public object NegociacoesAereos { get; set; }
        public object CidadesWebServices { get; set; }
        public object Empresas { get; set; }
        public object OfflineHoteis { get; set; }
        public object OfflineServicos { get; set; }
        public object OfflineCarros { get; set; }
        public object BlackListHoteis { get; set; }
        public object Parametros { get; set; }
        public object CiasExcluidas { get; set; }
        public object CiasExcluidasTarifaPrivada { get; set; }
        public object CodigoPromocao { get; set; }
        public object LoginToken { get; set; }
        public string EmailNotificacao { get; set; }
        public object LoginTokenValidade { get; set; }
        public double Comissao { get; set; }
        /// <summary>
        /// Each product flag from Aereo to Circuito is an independent bool defaulting to false, and
        /// several may be true at once.
        /// </summary>
        public bool Aereo { get; set; }
        public bool Pacote { get; set; }
        public bool Evento { get; set; }
        public bool Hotel { get; set; }
        public bool Ingresso { get; set; }
        public bool Transfer { get; set; }
        public bool Carro { get; set; }
        public bool Seguro { get; set; }
        public bool Pagamento { get; set; }
        public bool Financiamento { get; set; }
        public bool Casa { get; set; }
        public bool Circuito { get; set; }
        /// <summary>
        /// SenhaDecrypted and PortalSenhaDecrypted are separate object members; nothing here
        /// derives them from Senha or PortalSenha.
        /// </summary>
        public object SenhaDecrypted { get; set; }
        public object PortalSenhaDecrypted { get; set; }
        public object JustificativaAlteracao { get; set; }
        public int Id { get; set; }
        public System.Collections.Generic.List<object> Erros { get; set; }
    }
}
