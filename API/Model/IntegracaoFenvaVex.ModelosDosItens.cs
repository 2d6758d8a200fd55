/*
 * Plain data shapes for the items of a booking: rooms, hotels, people, services, fees, flights,
 * segments, air bookings, transfers, requesters, discounts, currencies and offline products. Every
 * member is an auto-property with no logic, so nothing here validates, computes or links values,
 * and the code that fills or reads these objects owns those rules. The types nest by reference: a
 * Hotel holds Quarto rooms, an Aereo holds PaxesTarifa fares and Seguimento segments that each
 * hold Voo legs, Quarto and Servico hold Taxa fees that point to a TaxaAdministrativa and a Moeda,
 * and Desconto points to a Solicitante. All are nested in the static IntegracaoFenvaVex class, so
 * outside code names them through it.
 */
using System;
using System.Collections.Generic;

namespace API.Model
{
    public static partial class IntegracaoFenvaVex
    {
        public partial class Quarto
        {
            /// <summary>
            /// Room entry. Many members are typed object, so any value fits and a reader must test
            /// the runtime type before using one, while the int, double and bool members read 0 or
            /// false when never set, which cannot be told apart from a real zero or false.
            /// </summary>
            public object ReferenciaFornecedor { get; set; }
            public object Agrupador { get; set; }
            public object Observacoes { get; set; }
            public object ExtraIntegracao { get; set; }
            /// <summary>
            /// Status is nullable and StatusDesc is a separate string; nothing in the class keeps
            /// the code and its text in step, so code that sets one has to set the other too.
            /// </summary>
            public int? Status { get; set; }
            public object Token { get; set; }
            public string StatusDesc { get; set; }
            /// <summary>
            /// Adultos and Criancas are plain int counts and IdadeCriancas is a single string, so
            /// any list it carries has a format this class does not fix, and its agreement with
            /// Criancas is not checked.
            /// </summary>
            public int Adultos { get; set; }
            public int Criancas { get; set; }
            public string IdadeCriancas { get; set; }
            public bool Reembolsavel { get; set; }
            public int Pesquisa { get; set; }
            public bool Promocao { get; set; }
            public object DescricaoPromocao { get; set; }
            public bool Pacote { get; set; }
            public bool IncluiMarkup { get; set; }
            /// <summary>
            /// Money members are double, so sums follow binary floating-point rounding; for example
            /// 0.1 + 0.2 gives 0.30000000000000004, so totals need rounding or a tolerance before
            /// they are compared.
            /// </summary>
            public double ValorVenda { get; set; }
            public double ValorIRRF { get; set; }
            public object TemDisponibilidade { get; set; }
            public object PossuiMinNoites { get; set; }
            /// <summary>
            /// The price comes in three parallel sets, each with its own currency object, currency
            /// Id and value: MoedaNet/MoedaNetId/ValorNet,
            /// MoedaListagem/MoedaListagemId/ValorListagem and
            /// MoedaFechamento/MoedaFechamentoId/ValorFechamento. Object and Id are independent
            /// properties, so changing one does not update the other.
            /// </summary>
            public MoedaNet MoedaNet { get; set; }
            public double ValorNet { get; set; }
            public double Taxa { get; set; }
            public bool Multiplica { get; set; }
            public Markup Markup { get; set; }
            public string Markdown { get; set; }
            /// <summary>
            /// These dates are nullable, so null means no date is set, unlike Hotel.Checkin, which
            /// is non-nullable and reads DateTime.MinValue when never assigned.
            /// </summary>
            public DateTime? DataReserva { get; set; }
            public DateTime? DataCancelamento { get; set; }
            public DateTime? DataPagamento { get; set; }
            public object PoliticaCancelamento { get; set; }
            public object PoliticaObjeto { get; set; }
            public object CodigoCliente { get; set; }
            public int? MoedaNetId { get; set; }
            public int? TaxaId { get; set; }
            public int? MarkupId { get; set; }
            public object MarkdownId { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public object JustificativaAlteracao { get; set; }
            /// <summary>
            /// Deletado is a flag on the object, not a removal, so a Quarto with Deletado true
            /// stays in any list that holds it until code filters it out; DeletadoPor and
            /// DeletadoEm are object-typed and carry no type guarantee.
            /// </summary>
            public bool Deletado { get; set; }
            public object DeletadoPor { get; set; }
            public object DeletadoEm { get; set; }
            public object Reserva { get; set; }
            public object VoucherKey { get; set; }
            public object VoucherValidacao { get; set; }
            public object VoucherLogo { get; set; }
            public MoedaListagem MoedaListagem { get; set; }
            public double ValorListagem { get; set; }
            public int? MoedaListagemId { get; set; }
            public MoedaFechamento MoedaFechamento { get; set; }
            public double ValorFechamento { get; set; }
            public int? MoedaFechamentoId { get; set; }
            public bool ExigePrePagamento { get; set; }
            public bool TemDesconto { get; set; }
            /// <summary>
            /// The IOF values follow the three currency views one each and are stored apart from
            /// ValorVenda; this class does not add them into any other value.
            /// </summary>
            public double ValorIOF { get; set; }
            public double ValorIOFListagem { get; set; }
            public double ValorIOFFechamento { get; set; }
            /// <summary>
            /// Taxas and Erros start null, not empty, because no initializer assigns them, so
            /// iterate only after a null check or after assigning a new list.
            /// </summary>
            public List<Taxa> Taxas { get; set; }
            /// <summary>
            /// Id is nullable here, so a room without a key reads null, while Pessoa.Id and
            /// Moeda.Id are plain int and read 0 in that case.
            /// </summary>
            public int? Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// Hotel line that holds its rooms in Quartos. ValorTotalVenda is a separate stored figure;
        /// nothing here sums the rooms' ValorVenda into it, so keeping the two in agreement is up
        /// to the code that fills them.
        /// </summary>
        public class Hotel
        {
            public int? ReservaId { get; set; }
            public string Nome { get; set; }
            public int? WebServiceId { get; set; }
            public string Fornecedor { get; set; }
            public string CodigoFornecedor { get; set; }
            /// <summary>
            /// Checkin and Checkout are non-nullable, so an unset value reads DateTime.MinValue and
            /// no order between them is enforced; a three-night stay gives (Checkout -
            /// Checkin).Days of 3 only when both are set and share a time of day.
            /// </summary>
            public DateTime Checkin { get; set; }
            public DateTime Checkout { get; set; }
            public int? CidadeId { get; set; }
            public Cidade Cidade { get; set; }
            public int? Opcao { get; set; }
            public string Endereco { get; set; }
            /// <summary>
            /// Estrelas is double, so a rating such as 3.5 fits; Latitude and Longitude are
            /// strings, and parsing them with a culture that uses a comma as decimal separator
            /// misreads a value written with a dot, so an invariant-culture parse is needed.
            /// </summary>
            public double Estrelas { get; set; }
            public string Latitude { get; set; }
            public string Longitude { get; set; }
            public string HotelImagem { get; set; }
            public bool ExigePrePagamento { get; set; }
            public bool Offline { get; set; }
            public bool Internacional { get; set; }
            public double ValorTotalVenda { get; set; }
            public int? Status { get; set; }
            public bool PossuiQuartoIsento { get; set; }
            public string StatusDesc { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public List<Quarto> Quartos { get; set; }
            public double ValorVendaMoedaDestino { get; set; }
            public int? Id { get; set; }
            /// <summary>
            /// Id and ERPId are independent nullable keys; either may be null without affecting the
            /// other.
            /// </summary>
            public int? ERPId { get; set; }
            public int? PacoteReservaId { get; set; }
            public int? PacoteReserva { get; set; }
            public string ReferenciaInterna { get; set; }
            public Markup Markup { get; set; }
            /// <summary>
            /// ValorTaxa and Markup exist on the hotel as well as on each room, and no code here
            /// derives one level from the other.
            /// </summary>
            public double ValorTaxa { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// Person on a booking. ReservaId, Quarto, Tipo, Idade, Sequencia and Id are plain int and
        /// read 0 when unset; Quarto is an int, not a Quarto object, so it ties a person to a room
        /// only by number.
        /// </summary>
        public class Pessoa
        {
            public int ReservaId { get; set; }
            public object Reserva { get; set; }
            public string Nome { get; set; }
            public string Sobrenome { get; set; }
            public int Quarto { get; set; }
            public int Tipo { get; set; }
            public string TipoDesc { get; set; }
            /// <summary>
            /// Nascimento is nullable and Idade is a separate int; nothing recalculates Idade from
            /// Nascimento, so the two agree only if the filling code made them agree.
            /// </summary>
            public DateTime? Nascimento { get; set; }
            public string Email { get; set; }
            /// <summary>
            /// DDD, Celular, Passaporte, Rg, Endereco, TelefoneFixo and Pais are object-typed while
            /// Telefone, Email and CPF are strings, so readers must check the runtime type of the
            /// former before converting them.
            /// </summary>
            public object DDD { get; set; }
            public string Telefone { get; set; }
            public object Celular { get; set; }
            public string Sexo { get; set; }
            /// <summary>
            /// CPF is a plain string with no format check in this class, so callers decide what
            /// form it takes.
            /// </summary>
            public string CPF { get; set; }
            public object Passaporte { get; set; }
            public string BilheteAereo { get; set; }
            public object Rg { get; set; }
            public object Endereco { get; set; }
            public object TelefoneFixo { get; set; }
            public object Pais { get; set; }
            public bool IdadeCertaVoltaViagem { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public object JustificativaAlteracao { get; set; }
            public bool Deletado { get; set; }
            public object DeletadoPor { get; set; }
            public object DeletadoEm { get; set; }
            public int Idade { get; set; }
            /// <summary>
            /// No uniqueness or order of Sequencia across the persons of a booking is enforced
            /// here, so two entries may share a value.
            /// </summary>
            public int Sequencia { get; set; }
            public object PaxPagante { get; set; }
            public object PaxPaganteId { get; set; }
            public int Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// Currency shape used for the net values. It has the same members as Moeda except that Id
        /// is int? here, so a MoedaNet without a key reads null where a Moeda reads 0.
        /// </summary>
        public class MoedaNet
        {
            public string Nome { get; set; }
            public string Simbolo { get; set; }
            public string Sigla { get; set; }
            public int? Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// Service line. De and Ate are non-nullable and read DateTime.MinValue until set;
        /// DatasDisponiveis, DataUnica and DiasSemana are stored side by side and are not
        /// reconciled with De and Ate by this class.
        /// </summary>
        public class Servico
        {
            public int? ReservaId { get; set; }
            public string Titulo { get; set; }
            public string Descricao { get; set; }
            public string Fornecedor { get; set; }
            public int? TipoServico { get; set; }
            public int? WebServiceId { get; set; }
            public DateTime De { get; set; }
            public DateTime Ate { get; set; }
            public int? Status { get; set; }
            public string StatusDesc { get; set; }
            public string CodigoFornecedor { get; set; }
            /// <summary>
            /// Adt and Chd are plain int here, whereas Transfer declares them int?, so a service
            /// with no count reads 0 and a transfer reads null.
            /// </summary>
            public int Adt { get; set; }
            public int Chd { get; set; }
            public Cidade Cidade { get; set; }
            /// <summary>
            /// ExtraIntegracao is a string here, not the nested ExtraIntegracao class, so any
            /// structured data it carries stays as text until a caller parses it.
            /// </summary>
            public string ExtraIntegracao { get; set; }
            public List<Perguntas> Perguntas { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public List<DateTime> DatasDisponiveis { get; set; }
            public bool DataUnica { get; set; }
            public string DiasSemana { get; set; }
            public string ReferenciaInterna { get; set; }
            public MoedaNet MoedaNet { get; set; }
            /// <summary>
            /// ValorNet, Taxa, ValorTaxa and ValorVenda are stored independently; Multiplica sits
            /// next to Taxa, but nothing in this class applies it, so how Taxa combines with
            /// ValorNet is left to the code that computes ValorVenda.
            /// </summary>
            public double ValorNet { get; set; }
            public double Taxa { get; set; }
            public double ValorTaxa { get; set; }
            public bool Multiplica { get; set; }
            public double ValorVenda { get; set; }
            public string PoliticaCancelamento { get; set; }
            public string Localizador { get; set; }
            public string Agrupador { get; set; }
            public int? MoedaNetId { get; set; }
            public int? MarkupId { get; set; }
            public double ValorIRRF { get; set; }
            public MoedaListagem MoedaListagem { get; set; }
            public double ValorListagem { get; set; }
            public int? MoedaListagemId { get; set; }
            public MoedaFechamento MoedaFechamento { get; set; }
            public double ValorFechamento { get; set; }
            public int? MoedaFechamentoId { get; set; }
            public double ValorIOF { get; set; }
            public double ValorIOFListagem { get; set; }
            public double ValorIOFFechamento { get; set; }
            public bool Offline { get; set; }
            public bool Destaque { get; set; }
            public int? Id { get; set; }
            public int? ERPId { get; set; }
            public string EmailConsultor { get; set; }
            public Markup Markup { get; set; }
            public List<object> Erros { get; set; }
            public List<Taxa> Taxas { get; set; }
        }

        /// <summary>
        /// Fee attached to an item. TipoItem and ItemId name the owner by number while Item is
        /// object-typed; ItemValorNetOriginal keeps a base figure beside TaxaValorNet,
        /// TaxaValorListagem and TaxaValorFechamento, one per currency view, each with its own
        /// currency Id and object.
        /// </summary>
        public class Taxa
        {
            public int TipoItem { get; set; }
            /// <summary>
            /// TipoCalculo is a plain int code, also present on TaxaAdministrativa; its meaning is
            /// not fixed in this class, and 0 reads the same whether set or not.
            /// </summary>
            public int TipoCalculo { get; set; }
            public double ItemValorNetOriginal { get; set; }
            public int ItemId { get; set; }
            public object Item { get; set; }
            public string TaxaNome { get; set; }
            public double TaxaValor { get; set; }
            public int MoedaId { get; set; }
            public Moeda Moeda { get; set; }
            public double TaxaValorNet { get; set; }
            public double TaxaValorListagem { get; set; }
            public int MoedaListagemId { get; set; }
            public MoedaListagem MoedaListagem { get; set; }
            public double TaxaValorFechamento { get; set; }
            public int MoedaFechamentoId { get; set; }
            public MoedaFechamento MoedaFechamento { get; set; }
            /// <summary>
            /// TaxaAdministrativaId and TaxaAdministrativa are independent, so a Taxa can carry the
            /// Id with the object left null, and readers need to handle both.
            /// </summary>
            public int TaxaAdministrativaId { get; set; }
            public TaxaAdministrativa TaxaAdministrativa { get; set; }
            public bool Deletado { get; set; }
            public object DeletadoPor { get; set; }
            public object DeletadoEm { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public object JustificativaAlteracao { get; set; }
            /// <summary>
            /// AlteracaoDeValor is only a stored flag; setting it changes no value member.
            /// </summary>
            public bool AlteracaoDeValor { get; set; }
            public int Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// Fee rule that a Taxa points to. Valor and TipoCalculo are stored with no computation
        /// here, and CodigosItem, Moedas, TiposItem and WebServices are object-typed. Ativo and
        /// Deletado are separate flags, so an entry can be both deleted and active unless callers
        /// check both.
        /// </summary>
        public class TaxaAdministrativa
        {
            public object CodigosItem { get; set; }
            public object Moedas { get; set; }
            public object TiposItem { get; set; }
            public object WebServices { get; set; }
            public string Nome { get; set; }
            public string Descricao { get; set; }
            public double Valor { get; set; }
            public bool Ativo { get; set; }
            public int TipoCalculo { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public object JustificativaAlteracao { get; set; }
            public bool Deletado { get; set; }
            public object DeletadoPor { get; set; }
            public object DeletadoEm { get; set; }
            public int Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// All ten members are strings, including IdErp and IdERPServico, whereas
        /// OfflineProdutoFornecedor.IdErp is an int, so moving a value between them needs a parse.
        /// </summary>
        public class ExtraIntegracao
        {
            public string NomeFornecedor { get; set; }
            public string EnderecoFornecedor { get; set; }
            public string TelefoneFornecedor { get; set; }
            public string CidadeFornecedor { get; set; }
            public string EstadoFornecedor { get; set; }
            public string PaisFornecedor { get; set; }
            public string CategoriaServico { get; set; }
            public string CNPJ { get; set; }
            public string IdErp { get; set; }
            public string IdERPServico { get; set; }
        }

        /// <summary>
        /// One Pergunta/Resposta pair of strings, held in Servico.Perguntas; a pair with no
        /// Resposta leaves it null.
        /// </summary>
        public class Perguntas
        {
            public string Pergunta { get; set; }
            public string Resposta { get; set; }
        }

        /// <summary>
        /// Fare breakdown for one passenger type of an Aereo, linked back by AereoId. Each value
        /// comes in a base, Listagem and Fechamento view, and SubTotal and TotalTaxas are stored,
        /// not computed; for QtdPax 2 and ValorTarifa 500, whether SubTotal holds 500 or 1000 is
        /// not fixed by this class.
        /// </summary>
        public class PaxesTarifa
        {
            public int TipoPax { get; set; }
            public string TipoPaxDesc { get; set; }
            public string ExtraIntegracao { get; set; }
            public int QtdPax { get; set; }
            public double ValorTarifaNet { get; set; }
            public double ValorOver { get; set; }
            public double ValorFee { get; set; }
            public double ValorTarifa { get; set; }
            public double ValorTaxa { get; set; }
            public double ValorTaxaDU { get; set; }
            public double ValorTaxaServico { get; set; }
            public double ValorTarifaListagem { get; set; }
            public double ValorTaxaListagem { get; set; }
            public double ValorTaxaDUListagem { get; set; }
            public double ValorTaxaServicoListagem { get; set; }
            public double ValorTarifaFechamento { get; set; }
            public double ValorTaxaFechamento { get; set; }
            public double ValorTaxaDUFechamento { get; set; }
            public double ValorTaxaServicoFechamento { get; set; }
            public double SubTotal { get; set; }
            public double TotalTaxas { get; set; }
            public double SubTotalListagem { get; set; }
            public double TotalTaxasListagem { get; set; }
            public double SubTotalFechamento { get; set; }
            public double TotalTaxasFechamento { get; set; }
            public int? AereoId { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public int? Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// One leg inside a Seguimento, linked back by SeguimentoId. Status is a string here,
        /// unlike the int? Status of most other items, so comparisons on it are text comparisons.
        /// </summary>
        public class Voo
        {
            public string NumeroVoo { get; set; }
            public string AeroportoPartida { get; set; }
            public string AeroportoChegada { get; set; }
            public string AeroportoPartidaNome { get; set; }
            public string AeroportoChegadaNome { get; set; }
            /// <summary>
            /// Duracao is stored as text and is not derived from DataPartida and DataChegada, so
            /// the three can disagree.
            /// </summary>
            public DateTime DataPartida { get; set; }
            public DateTime DataChegada { get; set; }
            public string CiaOperacao { get; set; }
            public string CiaMarketing { get; set; }
            public int? QuantidadeParada { get; set; }
            public string EquipamentoAereo { get; set; }
            public string Duracao { get; set; }
            public string Status { get; set; }
            public string ExtraIntegracao { get; set; }
            public string ClasseTarifaria { get; set; }
            public string BaseTarifaria { get; set; }
            public int? SeguimentoId { get; set; }
            public bool ARUNK { get; set; }
            public int? Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// Segment of an air booking that groups its legs in Voos. Its own airports and dates are
        /// stored apart from the legs, so nothing ties them to the first leg's departure or the
        /// last leg's arrival.
        /// </summary>
        public class Seguimento
        {
            public string AeroportoPartida { get; set; }
            public string AeroportoChegada { get; set; }
            public DateTime DataPartida { get; set; }
            public List<Voo> Voos { get; set; }
            public string BaseTarifaria { get; set; }
            public int? AereoId { get; set; }
            /// <summary>
            /// BagagemQuantidade is int?, so null means no figure was given while 0 is an explicit
            /// count.
            /// </summary>
            public int? BagagemQuantidade { get; set; }
            public string FamiliaTarifaria { get; set; }
            public string FamiliaTarifariaCodigo { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public DateTime DataChegada { get; set; }
            public int? Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// Air booking that groups fares in PaxesTarifa and segments in Seguimentos. Adt, Chd and
        /// Inf are plain counts not checked against the QtdPax of the fares. Erros is
        /// List&lt;string&gt; here, and since List&lt;T&gt; is invariant it cannot be passed where
        /// a List&lt;object&gt; is expected, though IEnumerable&lt;object&gt; accepts it.
        /// </summary>
        public class Aereo
        {
            public int Adt { get; set; }
            public int Chd { get; set; }
            public int Inf { get; set; }
            public int ReservaId { get; set; }
            /// <summary>
            /// Status is a plain int here and reads 0 when unset, while Quarto, Hotel, Servico and
            /// Transfer use int?.
            /// </summary>
            public int Status { get; set; }
            public List<PaxesTarifa> PaxesTarifa { get; set; }
            /// <summary>
            /// LimiteTempoEmissao is a string, not a DateTime, so any time comparison needs a parse
            /// first.
            /// </summary>
            public string LimiteTempoEmissao { get; set; }
            public bool Emitido { get; set; }
            public string LocalizadorAereo { get; set; }
            public string CiaValidadora { get; set; }
            public string Fornecedor { get; set; }
            public bool AereoOperacao { get; set; }
            public string CodigoNegociacao { get; set; }
            public string ReferenciaInterna { get; set; }
            public List<Seguimento> Seguimentos { get; set; }
            public int? WebServiceId { get; set; }
            public BloqueioAereo BloqueioAereo { get; set; }
            public string ExtraIntegracao { get; set; }
            public double Taxa { get; set; }
            public bool Multiplica { get; set; }
            public bool Nacional { get; set; }
            public int? MoedaNetId { get; set; }
            public int? MarkupId { get; set; }
            public Alteracoes Alteracoes { get; set; }
            /// <summary>
            /// TempoPorSeguimento is a separate list of strings; nothing aligns its entries with
            /// Seguimentos by index.
            /// </summary>
            public List<string> TempoPorSeguimento { get; set; }
            public double ValorIRRF { get; set; }
            /// <summary>
            /// These totals split tariffs and taxes by currency view and are stored values; for two
            /// fares with ValorTarifa 300 and 200, TarifasTotal reads 500 only if the filling code
            /// summed them.
            /// </summary>
            public double TarifasTotal { get; set; }
            public double TarifasListagemTotal { get; set; }
            public double TarifasFechamentoTotal { get; set; }
            public double TarifasNetTotal { get; set; }
            public double TaxasTotal { get; set; }
            public double TaxasListagemTotal { get; set; }
            public double TaxasFechamentoTotal { get; set; }
            public double ValorVenda { get; set; }
            public double ValorNet { get; set; }
            public double ValorMarkupTaxa { get; set; }
            public string StatusDesc { get; set; }
            public MoedaListagem MoedaListagem { get; set; }
            public double ValorListagem { get; set; }
            public int? MoedaListagemId { get; set; }
            public MoedaFechamento MoedaFechamento { get; set; }
            public double ValorFechamento { get; set; }
            public int? MoedaFechamentoId { get; set; }
            public double ValorIOF { get; set; }
            public double ValorIOFListagem { get; set; }
            public double ValorIOFFechamento { get; set; }
            public int? Id { get; set; }
            public List<string> Erros { get; set; }
            public MoedaNet MoedaNet { get; set; }
        }

        /// <summary>
        /// Transfer line that shares most members with Servico but has no ValorNet, ValorTaxa,
        /// Perguntas, IOF values, Taxas or Markup object.
        /// </summary>
        public class Transfer
        {
            public int? ReservaId { get; set; }
            public string Titulo { get; set; }
            public string Descricao { get; set; }
            public string Fornecedor { get; set; }
            public int? TipoServico { get; set; }
            public int? WebServiceId { get; set; }
            public DateTime De { get; set; }
            public DateTime Ate { get; set; }
            public int? Status { get; set; }
            public string StatusDesc { get; set; }
            public string CodigoFornecedor { get; set; }
            /// <summary>
            /// Adt and Chd are int?, so a null count must be handled before arithmetic: adding null
            /// to an int? yields null, not 0.
            /// </summary>
            public int? Adt { get; set; }
            public int? Chd { get; set; }
            public Cidade Cidade { get; set; }
            public string ExtraIntegracao { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public List<DateTime> DatasDisponiveis { get; set; }
            public bool DataUnica { get; set; }
            public string DiasSemana { get; set; }
            public MoedaNet MoedaNet { get; set; }
            public double Taxa { get; set; }
            public bool Multiplica { get; set; }
            public double ValorVenda { get; set; }
            public string PoliticaCancelamento { get; set; }
            public int? MoedaNetId { get; set; }
            public int? MarkupId { get; set; }
            public double ValorIRRF { get; set; }
            public MoedaListagem MoedaListagem { get; set; }
            public double ValorListagem { get; set; }
            public int? MoedaListagemId { get; set; }
            public MoedaFechamento MoedaFechamento { get; set; }
            public double ValorFechamento { get; set; }
            public int? MoedaFechamentoId { get; set; }
            public bool Offline { get; set; }
            public bool Destaque { get; set; }
            public int? Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// Record referenced by Desconto. Tentativas is int? and Validade is a non-nullable
        /// DateTime that reads DateTime.MinValue when unset; Consultor, Agente, AgenteAdmin and
        /// FornecedorHotelServico are independent flags, so several can be true at once.
        /// </summary>
        public class Solicitante
        {
            public string Nome { get; set; }
            public string Sobrenome { get; set; }
            public string Senha { get; set; }
            public string Email { get; set; }
            public DateTime Validade { get; set; }
            public string Telefone { get; set; }
            public DateTime? DataNascimento { get; set; }
            public int? EmpresaId { get; set; }
            public double MetaVendaMensal { get; set; }
            public bool Consultor { get; set; }
            public bool Agente { get; set; }
            public bool AgenteAdmin { get; set; }
            public bool FornecedorHotelServico { get; set; }
            public bool TrocarSenha { get; set; }
            public int? Tentativas { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public string Cep { get; set; }
            public string Logradouro { get; set; }
            public string Numero { get; set; }
            public string Bairro { get; set; }
            public int? CidadeId { get; set; }
            public bool UsaApi { get; set; }
            public bool AtualizarDados { get; set; }
            public int? Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// ValorDesconto and ValorMinimoOrcamento are stored side by side; nothing here applies the
        /// discount or checks a total against the minimum, so a discount of 50 with a minimum of
        /// 1000 takes effect only where calling code compares them.
        /// </summary>
        public class Desconto
        {
            public int? ReservaId { get; set; }
            public int? SolicitanteId { get; set; }
            public Solicitante Solicitante { get; set; }
            public double ValorDesconto { get; set; }
            public double ValorMinimoOrcamento { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public int? Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// Currency shape used by Taxa and OfflineProduto; its Id is a plain int, so an unset key
        /// reads 0.
        /// </summary>
        public class Moeda
        {
            public string Nome { get; set; }
            public string Simbolo { get; set; }
            public string Sigla { get; set; }
            public int Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// Supplier record for offline products. Aereo, Hotel, Servico and Circuito are independent
        /// bool flags that share names with classes in this file but hold no objects; Cidade is
        /// object-typed, and CidadeId and IdErp are plain ints that read 0 when unset.
        /// </summary>
        public class OfflineProdutoFornecedor
        {
            public string RazaoSocial { get; set; }
            public string NomeFantasia { get; set; }
            public string CNPJ { get; set; }
            public object PessoaContato { get; set; }
            public string Cep { get; set; }
            public string Logradouro { get; set; }
            public string Numero { get; set; }
            public string Complemento { get; set; }
            public string Bairro { get; set; }
            public object Cidade { get; set; }
            public int CidadeId { get; set; }
            public object TelefoneContato { get; set; }
            public object TelefoneEmergencial { get; set; }
            public string Email { get; set; }
            public object NumeroIata { get; set; }
            public object Observacoes { get; set; }
            public bool Aereo { get; set; }
            public bool Hotel { get; set; }
            public bool Servico { get; set; }
            public bool Circuito { get; set; }
            public List<object> OfflineProdutos { get; set; }
            public int IdErp { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public object JustificativaAlteracao { get; set; }
            public bool Deletado { get; set; }
            public object DeletadoPor { get; set; }
            public object DeletadoEm { get; set; }
            public int Id { get; set; }
            public List<object> Erros { get; set; }
        }

        public partial class OfflineProduto
        {
            /// <summary>
            /// Offline product on a booking. dtIn and dtOut are non-nullable DateTime, and
            /// OfflineProdutoFornecedorId is its only nullable key, so a product may lack a
            /// supplier while ReservaId, CidadeId, MoedaId and OfflineProdutoTipoId read 0 when
            /// unset.
            /// </summary>
            public string Titulo { get; set; }
            public string Descritivo { get; set; }
            public object Reserva { get; set; }
            public int ReservaId { get; set; }
            public OfflineProdutoTipo OfflineProdutoTipo { get; set; }
            public int OfflineProdutoTipoId { get; set; }
            public DateTime dtIn { get; set; }
            public DateTime dtOut { get; set; }
            public OfflineProdutoFornecedor OfflineProdutoFornecedor { get; set; }
            public int? OfflineProdutoFornecedorId { get; set; }
            public int NumQuarto { get; set; }
            public string Localizador { get; set; }
            /// <summary>
            /// Counts and prices are kept per passenger type, Inf, Chd and Adt, with separate Taxa,
            /// Net, Venda and Fechamento values; a line total such as QtdAdt 2 times ValorVendaAdt
            /// 150 giving 300 is not stored here and must be computed by the reader.
            /// </summary>
            public int QtdInf { get; set; }
            public int QtdChd { get; set; }
            public int QtdAdt { get; set; }
            public double ValorTaxaAdt { get; set; }
            public double ValorTaxaChd { get; set; }
            public double ValorTaxaInf { get; set; }
            public double ValorNetInf { get; set; }
            public double ValorNetChd { get; set; }
            public double ValorNetAdt { get; set; }
            public double ValorVendaInf { get; set; }
            public double ValorVendaChd { get; set; }
            public double ValorVendaAdt { get; set; }
            public double ValorFechamentoInf { get; set; }
            public double ValorFechamentoChd { get; set; }
            public double ValorFechamentoAdt { get; set; }
            /// <summary>
            /// ValorOver, Over and OverFechamento are three separate doubles, and PossuiIRRF is
            /// only a flag; nothing here applies it to any value.
            /// </summary>
            public double ValorOver { get; set; }
            public bool PossuiIRRF { get; set; }
            public object RegraTarifaria { get; set; }
            public object PoliticaCancelamento { get; set; }
            public double Over { get; set; }
            public double OverFechamento { get; set; }
            public object Cidade { get; set; }
            public int CidadeId { get; set; }
            public object DayByDay { get; set; }
            public object Inclui { get; set; }
            public object NaoInclui { get; set; }
            public List<object> OfflineProdutoItems { get; set; }
            public string Cia { get; set; }
            public string Fornecedor { get; set; }
            public string ReferenciaInterna { get; set; }
            /// <summary>
            /// Moeda and MoedaId are independent, so the object may be null while MoedaId still
            /// holds a currency key.
            /// </summary>
            public Moeda Moeda { get; set; }
            public int MoedaId { get; set; }
        }
    }
}
