/*
 * Defines the object graph of a reservation as types nested in IntegracaoFenvaVex. ReservaFenvaVex
 * is the root and holds lists of OfflineProduto, Contrato, PacoteReserva and other item types. A
 * Contrato lists its Assinatura signers, a PacoteReserva points at a Pacote, and a Pacote lists
 * BloqueioAereo entries. Every property reads and writes one private field, with no validation,
 * derived value or syncing between fields, so pairs such as CidadeId and Cidade can disagree. No
 * constructor or initializer creates any list, so each list stays null until it is assigned.
 * ListaReservas, Reservas, ParametrosManuais, Retorno and Juros are small carriers outside that
 * graph.
 */
namespace API.Model
{
    using Microsoft.CSharp.RuntimeBinder;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using RestSharp;
    using Seguranca;
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Net.Http;
    using System.Web;
    using System.Web.Hosting;
    using System.Web.SessionState;

    public static partial class IntegracaoFenvaVex
    {
        public partial class OfflineProduto
        {
            /// <summary>
            /// OfflineProduto holds voucher data, two totals, change and deletion markers, a client
            /// code and an error list, and ReservaFenvaVex keeps a typed list of these. Its dynamic
            /// fields accept any runtime value. Member access on them is bound only when it runs,
            /// so a misspelled member shows up as a RuntimeBinderException rather than a compile
            /// error.
            /// </summary>
            private dynamic _VoucherKey;

            private dynamic _VoucherLogo;

            private dynamic _VoucherValidacao;

            /// <summary>
            /// ValorTotal and ValorTotalFechamento are stored side by side, neither is computed
            /// from the other, and both start at 0. Because they are doubles, a sum such as 0.1 +
            /// 0.2 gives 0.30000000000000004, so exact equality tests on these totals can fail.
            /// </summary>
            private double _ValorTotal;

            private double _ValorTotalFechamento;

            /// <summary>
            /// Null until a caller assigns an Alteracoes object, so readers must check for null
            /// before touching its members.
            /// </summary>
            private IntegracaoFenvaVex.Alteracoes _Alteracoes;

            /// <summary>
            /// JustificativaAlteracao is dynamic, so it may hold text, a structured value or null
            /// depending on who filled it.
            /// </summary>
            private dynamic _JustificativaAlteracao;

            /// <summary>
            /// Deletado, DeletadoPor and DeletadoEm are three independent fields. Setting Deletado
            /// to true fills neither of the others, and setting it back to false clears neither.
            /// </summary>
            private bool _Deletado;

            private dynamic _DeletadoPor;

            private dynamic _DeletadoEm;

            /// <summary>
            /// CodigoCliente is dynamic, so a numeric code and a text code are both accepted and
            /// are not converted here.
            /// </summary>
            private dynamic _CodigoCliente;

            /// <summary>
            /// Id is a non-nullable int, so an object whose Id was never set reads 0, the same as
            /// an explicit 0.
            /// </summary>
            private int _Id;

            /// <summary>
            /// Erros starts null, and calling Add on it before a list is assigned throws
            /// NullReferenceException. The element type is dynamic, so each entry keeps whatever
            /// shape its producer gave it.
            /// </summary>
            private List<dynamic> _Erros;

            /// <summary>
            /// Like every property in these types, get and set pass straight through to the field,
            /// with no check, copy or change notification.
            /// </summary>
            public dynamic VoucherKey
            {
                get
                {
                    return this._VoucherKey;
                }
                set
                {
                    this._VoucherKey = value;
                }
            }

            public dynamic VoucherLogo
            {
                get
                {
                    return this._VoucherLogo;
                }
                set
                {
                    this._VoucherLogo = value;
                }
            }

            public dynamic VoucherValidacao
            {
                get
                {
                    return this._VoucherValidacao;
                }
                set
                {
                    this._VoucherValidacao = value;
                }
            }

            /// <summary>
            /// The setter accepts any double, including negative values, NaN and infinity, because
            /// nothing here checks the value.
            /// </summary>
            public double ValorTotal
            {
                get
                {
                    return this._ValorTotal;
                }
                set
                {
                    this._ValorTotal = value;
                }
            }

            public double ValorTotalFechamento
            {
                get
                {
                    return this._ValorTotalFechamento;
                }
                set
                {
                    this._ValorTotalFechamento = value;
                }
            }

            public IntegracaoFenvaVex.Alteracoes Alteracoes
            {
                get
                {
                    return this._Alteracoes;
                }
                set
                {
                    this._Alteracoes = value;
                }
            }

            public dynamic JustificativaAlteracao
            {
                get
                {
                    return this._JustificativaAlteracao;
                }
                set
                {
                    this._JustificativaAlteracao = value;
                }
            }

            public bool Deletado
            {
                get
                {
                    return this._Deletado;
                }
                set
                {
                    this._Deletado = value;
                }
            }

            public dynamic DeletadoPor
            {
                get
                {
                    return this._DeletadoPor;
                }
                set
                {
                    this._DeletadoPor = value;
                }
            }

            public dynamic DeletadoEm
            {
                get
                {
                    return this._DeletadoEm;
                }
                set
                {
                    this._DeletadoEm = value;
                }
            }

            public dynamic CodigoCliente
            {
                get
                {
                    return this._CodigoCliente;
                }
                set
                {
                    this._CodigoCliente = value;
                }
            }

            public int Id
            {
                get
                {
                    return this._Id;
                }
                set
                {
                    this._Id = value;
                }
            }

            /// <summary>
            /// The getter returns the stored list itself, so a caller that adds to the returned
            /// list also changes this object's errors.
            /// </summary>
            public List<dynamic> Erros
            {
                get
                {
                    return this._Erros;
                }
                set
                {
                    this._Erros = value;
                }
            }
        }

        /// <summary>
        /// OfflineProdutoTipo labels a group of offline products with a description, a short code
        /// and an ERP id. Its OfflineProdutos list is List&lt;dynamic&gt;, unlike the typed
        /// List&lt;OfflineProduto&gt; on ReservaFenvaVex. Elements therefore keep whatever runtime
        /// type was stored, and nothing checks that they are OfflineProduto objects.
        /// </summary>
        public class OfflineProdutoTipo
        {
            /// <summary>
            /// Descricao and Sigla are plain strings with no length or format check, and both start
            /// null.
            /// </summary>
            private string _Descricao;

            /// <summary>
            /// TemSubItem is stored on its own and nothing ties it to OfflineProdutos, so it can be
            /// true while that list is null or empty.
            /// </summary>
            private bool _TemSubItem;

            /// <summary>
            /// IdErp defaults to 0 when never set, which reads the same as an explicit 0.
            /// </summary>
            private int _IdErp;

            private string _Sigla;

            /// <summary>
            /// Null until assigned. A null list and an empty list are different states, and readers
            /// must handle both.
            /// </summary>
            private List<dynamic> _OfflineProdutos;

            private IntegracaoFenvaVex.Alteracoes _Alteracoes;

            private dynamic _JustificativaAlteracao;

            /// <summary>
            /// The same three-field deletion marking as OfflineProduto, again with no link between
            /// the flag and DeletadoPor or DeletadoEm.
            /// </summary>
            private bool _Deletado;

            private dynamic _DeletadoPor;

            private dynamic _DeletadoEm;

            private int _Id;

            private List<dynamic> _Erros;

            public string Descricao
            {
                get
                {
                    return this._Descricao;
                }
                set
                {
                    this._Descricao = value;
                }
            }

            public bool TemSubItem
            {
                get
                {
                    return this._TemSubItem;
                }
                set
                {
                    this._TemSubItem = value;
                }
            }

            public int IdErp
            {
                get
                {
                    return this._IdErp;
                }
                set
                {
                    this._IdErp = value;
                }
            }

            public string Sigla
            {
                get
                {
                    return this._Sigla;
                }
                set
                {
                    this._Sigla = value;
                }
            }

            /// <summary>
            /// Assigning replaces the list reference outright. Any list previously obtained from
            /// the getter is no longer attached to this object.
            /// </summary>
            public List<dynamic> OfflineProdutos
            {
                get
                {
                    return this._OfflineProdutos;
                }
                set
                {
                    this._OfflineProdutos = value;
                }
            }

            public IntegracaoFenvaVex.Alteracoes Alteracoes
            {
                get
                {
                    return this._Alteracoes;
                }
                set
                {
                    this._Alteracoes = value;
                }
            }

            public dynamic JustificativaAlteracao
            {
                get
                {
                    return this._JustificativaAlteracao;
                }
                set
                {
                    this._JustificativaAlteracao = value;
                }
            }

            public bool Deletado
            {
                get
                {
                    return this._Deletado;
                }
                set
                {
                    this._Deletado = value;
                }
            }

            public dynamic DeletadoPor
            {
                get
                {
                    return this._DeletadoPor;
                }
                set
                {
                    this._DeletadoPor = value;
                }
            }

            public dynamic DeletadoEm
            {
                get
                {
                    return this._DeletadoEm;
                }
                set
                {
                    this._DeletadoEm = value;
                }
            }

            public int Id
            {
                get
                {
                    return this._Id;
                }
                set
                {
                    this._Id = value;
                }
            }

            public List<dynamic> Erros
            {
                get
                {
                    return this._Erros;
                }
                set
                {
                    this._Erros = value;
                }
            }
        }

        /// <summary>
        /// Assinatura records one signer of a Contrato: identity, address, captured images, the
        /// signature and whether and when it was checked. ContratoId is a plain int, while
        /// PaxPaganteId and UsuarioId are nullable. Only those two can therefore express no link as
        /// null, and an unset ContratoId reads 0.
        /// </summary>
        public class Assinatura
        {
            private int _ContratoId;

            private int? _PaxPaganteId;

            private int? _UsuarioId;

            /// <summary>
            /// TipoPessoaAssinatrua is an unconstrained int. This class defines no set of allowed
            /// values, so any integer is accepted.
            /// </summary>
            private int _TipoPessoaAssinatrua;

            /// <summary>
            /// Nome, Email and Telefone are free text, and no format check runs when they are set.
            /// </summary>
            private string _Nome;

            private string _Email;

            private string _Telefone;

            /// <summary>
            /// CEP, Estado, Cidade, Bairro, Rua and Numero are all strings, so they keep leading
            /// zeros and the sender's formatting, and nothing here parses them. Cidade here is free
            /// text, unlike the typed Cidade object on Pacote and PacoteReserva.
            /// </summary>
            private string _CEP;

            private string _Estado;

            private string _Cidade;

            private string _Bairro;

            private string _Rua;

            private string _Numero;

            /// <summary>
            /// Cpf is stored as text, with no format validation in this class.
            /// </summary>
            private string _Cpf;

            /// <summary>
            /// DataNascimento is a nullable DateTime and DataNascimento2 is dynamic. They are
            /// separate fields, so setting one leaves the other unchanged.
            /// </summary>
            private DateTime? _DataNascimento;

            private dynamic _DataNascimento2;

            /// <summary>
            /// DataHora is non-nullable, so an Assinatura built without it holds DateTime.MinValue
            /// rather than null. Code that tests for an unset value must compare against
            /// DateTime.MinValue.
            /// </summary>
            private DateTime _DataHora;

            /// <summary>
            /// Ip and Localizacao are plain strings, and nothing parses them into an address or
            /// coordinates.
            /// </summary>
            private string _Ip;

            private string _Localizacao;

            /// <summary>
            /// Selfie, Documento, DocumentoVerso and FotoComDocumento are dynamic, so each may hold
            /// a string or any other object. When Newtonsoft.Json fills a dynamic member from JSON,
            /// it stores a JToken such as JValue or JObject, so callers must check the runtime type
            /// before use.
            /// </summary>
            private dynamic _Selfie;

            private dynamic _Documento;

            private dynamic _DocumentoVerso;

            private dynamic _FotoComDocumento;

            /// <summary>
            /// AssinaturaDigitalizada is typed as string, unlike the dynamic image fields declared
            /// just above it.
            /// </summary>
            private string _AssinaturaDigitalizada;

            /// <summary>
            /// ConferidoPor and DataHoraConferido are non-nullable, so an unchecked signature reads
            /// 0 and DateTime.MinValue. Both are stored independently of Status.
            /// </summary>
            private int _ConferidoPor;

            private DateTime _DataHoraConferido;

            /// <summary>
            /// Status is a plain int with no range enforced, and it is not derived from
            /// ConferidoPor.
            /// </summary>
            private int _Status;

            /// <summary>
            /// SSP, RG, Celular, Complemento, Desde and TipoResidencia are free-text strings. Desde
            /// is text rather than a DateTime, so no date parsing happens when it is assigned.
            /// </summary>
            private string _SSP;

            private string _RG;

            private string _Celular;

            private string _Complemento;

            private string _Desde;

            private string _TipoResidencia;

            /// <summary>
            /// Deletado, DeletadoPor and DeletadoEm follow the same independent pattern as the
            /// other classes, and none of them touches Status.
            /// </summary>
            private bool _Deletado;

            private dynamic _DeletadoPor;

            private dynamic _DeletadoEm;

            private IntegracaoFenvaVex.Alteracoes _Alteracoes;

            private dynamic _JustificativaAlteracao;

            /// <summary>
            /// InseridoEm is dynamic and is not filled on construction, so its value depends
            /// entirely on whoever sets it.
            /// </summary>
            private dynamic _InseridoEm;

            /// <summary>
            /// Id stays 0 until it is assigned.
            /// </summary>
            private int _Id;

            private List<dynamic> _Erros;

            public int ContratoId
            {
                get
                {
                    return this._ContratoId;
                }
                set
                {
                    this._ContratoId = value;
                }
            }

            /// <summary>
            /// A nullable property, so readers need HasValue or a null check. Reading .Value when
            /// it is empty throws InvalidOperationException.
            /// </summary>
            public int? PaxPaganteId
            {
                get
                {
                    return this._PaxPaganteId;
                }
                set
                {
                    this._PaxPaganteId = value;
                }
            }

            public int? UsuarioId
            {
                get
                {
                    return this._UsuarioId;
                }
                set
                {
                    this._UsuarioId = value;
                }
            }

            public int TipoPessoaAssinatrua
            {
                get
                {
                    return this._TipoPessoaAssinatrua;
                }
                set
                {
                    this._TipoPessoaAssinatrua = value;
                }
            }

            public string Nome
            {
                get
                {
                    return this._Nome;
                }
                set
                {
                    this._Nome = value;
                }
            }

            public string Email
            {
                get
                {
                    return this._Email;
                }
                set
                {
                    this._Email = value;
                }
            }

            public string Telefone
            {
                get
                {
                    return this._Telefone;
                }
                set
                {
                    this._Telefone = value;
                }
            }

            public string CEP
            {
                get
                {
                    return this._CEP;
                }
                set
                {
                    this._CEP = value;
                }
            }

            public string Estado
            {
                get
                {
                    return this._Estado;
                }
                set
                {
                    this._Estado = value;
                }
            }

            public string Cidade
            {
                get
                {
                    return this._Cidade;
                }
                set
                {
                    this._Cidade = value;
                }
            }

            public string Bairro
            {
                get
                {
                    return this._Bairro;
                }
                set
                {
                    this._Bairro = value;
                }
            }

            public string Rua
            {
                get
                {
                    return this._Rua;
                }
                set
                {
                    this._Rua = value;
                }
            }

            public string Numero
            {
                get
                {
                    return this._Numero;
                }
                set
                {
                    this._Numero = value;
                }
            }

            public string Cpf
            {
                get
                {
                    return this._Cpf;
                }
                set
                {
                    this._Cpf = value;
                }
            }

            /// <summary>
            /// Because the type is DateTime?, reading .Value on an empty birth date throws
            /// InvalidOperationException, while GetValueOrDefault() returns DateTime.MinValue.
            /// </summary>
            public DateTime? DataNascimento
            {
                get
                {
                    return this._DataNascimento;
                }
                set
                {
                    this._DataNascimento = value;
                }
            }

            public dynamic DataNascimento2
            {
                get
                {
                    return this._DataNascimento2;
                }
                set
                {
                    this._DataNascimento2 = value;
                }
            }

            public DateTime DataHora
            {
                get
                {
                    return this._DataHora;
                }
                set
                {
                    this._DataHora = value;
                }
            }

            public string Ip
            {
                get
                {
                    return this._Ip;
                }
                set
                {
                    this._Ip = value;
                }
            }

            public string Localizacao
            {
                get
                {
                    return this._Localizacao;
                }
                set
                {
                    this._Localizacao = value;
                }
            }

            public dynamic Selfie
            {
                get
                {
                    return this._Selfie;
                }
                set
                {
                    this._Selfie = value;
                }
            }

            public dynamic Documento
            {
                get
                {
                    return this._Documento;
                }
                set
                {
                    this._Documento = value;
                }
            }

            public dynamic DocumentoVerso
            {
                get
                {
                    return this._DocumentoVerso;
                }
                set
                {
                    this._DocumentoVerso = value;
                }
            }

            public dynamic FotoComDocumento
            {
                get
                {
                    return this._FotoComDocumento;
                }
                set
                {
                    this._FotoComDocumento = value;
                }
            }

            public string AssinaturaDigitalizada
            {
                get
                {
                    return this._AssinaturaDigitalizada;
                }
                set
                {
                    this._AssinaturaDigitalizada = value;
                }
            }

            public int ConferidoPor
            {
                get
                {
                    return this._ConferidoPor;
                }
                set
                {
                    this._ConferidoPor = value;
                }
            }

            public DateTime DataHoraConferido
            {
                get
                {
                    return this._DataHoraConferido;
                }
                set
                {
                    this._DataHoraConferido = value;
                }
            }

            public int Status
            {
                get
                {
                    return this._Status;
                }
                set
                {
                    this._Status = value;
                }
            }

            public string SSP
            {
                get
                {
                    return this._SSP;
                }
                set
                {
                    this._SSP = value;
                }
            }

            public string RG
            {
                get
                {
                    return this._RG;
                }
                set
                {
                    this._RG = value;
                }
            }

            public string Celular
            {
                get
                {
                    return this._Celular;
                }
                set
                {
                    this._Celular = value;
                }
            }

            public string Complemento
            {
                get
                {
                    return this._Complemento;
                }
                set
                {
                    this._Complemento = value;
                }
            }

            public string Desde
            {
                get
                {
                    return this._Desde;
                }
                set
                {
                    this._Desde = value;
                }
            }

            public string TipoResidencia
            {
                get
                {
                    return this._TipoResidencia;
                }
                set
                {
                    this._TipoResidencia = value;
                }
            }

            public bool Deletado
            {
                get
                {
                    return this._Deletado;
                }
                set
                {
                    this._Deletado = value;
                }
            }

            public dynamic DeletadoPor
            {
                get
                {
                    return this._DeletadoPor;
                }
                set
                {
                    this._DeletadoPor = value;
                }
            }

            public dynamic DeletadoEm
            {
                get
                {
                    return this._DeletadoEm;
                }
                set
                {
                    this._DeletadoEm = value;
                }
            }

            public IntegracaoFenvaVex.Alteracoes Alteracoes
            {
                get
                {
                    return this._Alteracoes;
                }
                set
                {
                    this._Alteracoes = value;
                }
            }

            public dynamic JustificativaAlteracao
            {
                get
                {
                    return this._JustificativaAlteracao;
                }
                set
                {
                    this._JustificativaAlteracao = value;
                }
            }

            public dynamic InseridoEm
            {
                get
                {
                    return this._InseridoEm;
                }
                set
                {
                    this._InseridoEm = value;
                }
            }

            public int Id
            {
                get
                {
                    return this._Id;
                }
                set
                {
                    this._Id = value;
                }
            }

            public List<dynamic> Erros
            {
                get
                {
                    return this._Erros;
                }
                set
                {
                    this._Erros = value;
                }
            }
        }

        /// <summary>
        /// Contrato ties a reservation payment and a reservation to a list of Assinatura signers,
        /// with a status, a justification and a signing time. Each link is stored twice, once as an
        /// int id and once as a dynamic object, and nothing keeps the two in step.
        /// </summary>
        public class Contrato
        {
            /// <summary>
            /// DataHoraAssinatura is non-nullable, so a contract with no value set reads
            /// DateTime.MinValue. Nothing here derives it from the DataHora of its Assinaturas.
            /// </summary>
            private DateTime _DataHoraAssinatura;

            /// <summary>
            /// DadosContrato is dynamic, so its content has no fixed shape in this class.
            /// </summary>
            private dynamic _DadosContrato;

            /// <summary>
            /// ReservaPagamentoId defaults to 0 and is never read from ReservaPagamento. Assigning
            /// a ReservaPagamento object whose own id is 7 still leaves ReservaPagamentoId at 0.
            /// </summary>
            private int _ReservaPagamentoId;

            private dynamic _ReservaPagamento;

            /// <summary>
            /// ReservaId is an int, and Reserva is dynamic rather than ReservaFenvaVex, so any
            /// object can be stored there.
            /// </summary>
            private int _ReservaId;

            private dynamic _Reserva;

            /// <summary>
            /// Status is a plain int, with no mapping or range check here.
            /// </summary>
            private int _Status;

            /// <summary>
            /// Justificativa is a separate field from JustificativaAlteracao, so writing one leaves
            /// the other untouched.
            /// </summary>
            private dynamic _Justificativa;

            /// <summary>
            /// A typed list of signers that is null until assigned. Adding an Assinatura does not
            /// set its ContratoId from this contract's Id.
            /// </summary>
            private List<IntegracaoFenvaVex.Assinatura> _Assinaturas;

            private bool _Deletado;

            private dynamic _DeletadoPor;

            private dynamic _DeletadoEm;

            private IntegracaoFenvaVex.Alteracoes _Alteracoes;

            private dynamic _JustificativaAlteracao;

            /// <summary>
            /// InseridoEm is dynamic and is not stamped when a Contrato is created.
            /// </summary>
            private dynamic _InseridoEm;

            private int _Id;

            private List<dynamic> _Erros;

            public DateTime DataHoraAssinatura
            {
                get
                {
                    return this._DataHoraAssinatura;
                }
                set
                {
                    this._DataHoraAssinatura = value;
                }
            }

            public dynamic DadosContrato
            {
                get
                {
                    return this._DadosContrato;
                }
                set
                {
                    this._DadosContrato = value;
                }
            }

            public int ReservaPagamentoId
            {
                get
                {
                    return this._ReservaPagamentoId;
                }
                set
                {
                    this._ReservaPagamentoId = value;
                }
            }

            public dynamic ReservaPagamento
            {
                get
                {
                    return this._ReservaPagamento;
                }
                set
                {
                    this._ReservaPagamento = value;
                }
            }

            public int ReservaId
            {
                get
                {
                    return this._ReservaId;
                }
                set
                {
                    this._ReservaId = value;
                }
            }

            public dynamic Reserva
            {
                get
                {
                    return this._Reserva;
                }
                set
                {
                    this._Reserva = value;
                }
            }

            public int Status
            {
                get
                {
                    return this._Status;
                }
                set
                {
                    this._Status = value;
                }
            }

            public dynamic Justificativa
            {
                get
                {
                    return this._Justificativa;
                }
                set
                {
                    this._Justificativa = value;
                }
            }

            /// <summary>
            /// The getter returns the stored list itself, so adding to the result adds a signer to
            /// this contract.
            /// </summary>
            public List<IntegracaoFenvaVex.Assinatura> Assinaturas
            {
                get
                {
                    return this._Assinaturas;
                }
                set
                {
                    this._Assinaturas = value;
                }
            }

            public bool Deletado
            {
                get
                {
                    return this._Deletado;
                }
                set
                {
                    this._Deletado = value;
                }
            }

            public dynamic DeletadoPor
            {
                get
                {
                    return this._DeletadoPor;
                }
                set
                {
                    this._DeletadoPor = value;
                }
            }

            public dynamic DeletadoEm
            {
                get
                {
                    return this._DeletadoEm;
                }
                set
                {
                    this._DeletadoEm = value;
                }
            }

            public IntegracaoFenvaVex.Alteracoes Alteracoes
            {
                get
                {
                    return this._Alteracoes;
                }
                set
                {
                    this._Alteracoes = value;
                }
            }

            public dynamic JustificativaAlteracao
            {
                get
                {
                    return this._JustificativaAlteracao;
                }
                set
                {
                    this._JustificativaAlteracao = value;
                }
            }

            public dynamic InseridoEm
            {
                get
                {
                    return this._InseridoEm;
                }
                set
                {
                    this._InseridoEm = value;
                }
            }

            public int Id
            {
                get
                {
                    return this._Id;
                }
                set
                {
                    this._Id = value;
                }
            }

            public List<dynamic> Erros
            {
                get
                {
                    return this._Erros;
                }
                set
                {
                    this._Erros = value;
                }
            }
        }

        /// <summary>
        /// BloqueioAereo groups a carrier code, fare values in a currency, route airports, three
        /// dates, six seat counters, flights, exclusive agencies, baggage and notes. Pacote holds a
        /// typed list of these. Like the other classes, it only stores what it is given.
        /// </summary>
        public class BloqueioAereo
        {
            private string _Descricao;

            /// <summary>
            /// CiaValidadora is free text with no length or code check.
            /// </summary>
            private string _CiaValidadora;

            /// <summary>
            /// Tarifa, Markup and Taxa are doubles stored separately, and nothing here combines
            /// them into a total.
            /// </summary>
            private double _Tarifa;

            /// <summary>
            /// Moeda and MoedaId are independent. Setting MoedaId to 2 does not load a Moeda, and
            /// assigning a Moeda does not change MoedaId.
            /// </summary>
            private IntegracaoFenvaVex.Moeda _Moeda;

            private int _MoedaId;

            private double _Markup;

            private double _Taxa;

            /// <summary>
            /// LocalizadorAereo, AeroportoPartida and AeroportoChegada are strings with no length
            /// or format check.
            /// </summary>
            private string _LocalizadorAereo;

            private string _AeroportoPartida;

            private string _AeroportoChegada;

            /// <summary>
            /// DataIn, DataOut and PrazoEmissaoAte are non-nullable, so unset values read
            /// DateTime.MinValue. Nothing checks that DataIn comes before DataOut.
            /// </summary>
            private DateTime _DataIn;

            private DateTime _DataOut;

            private DateTime _PrazoEmissaoAte;

            /// <summary>
            /// TotalAssentos, Disponivel, Reservado, Emitido, ReservadoTotal and EmitidoTotal are
            /// six separate ints, and no setter recomputes any of the others. Changing Reservado
            /// from 3 to 4 leaves Disponivel as it was.
            /// </summary>
            private int _TotalAssentos;

            private int _Disponivel;

            private int _Reservado;

            private int _Emitido;

            private int _ReservadoTotal;

            private int _EmitidoTotal;

            /// <summary>
            /// Voos and AgenciasExclusivas are dynamic, so their shape is whatever the producer
            /// stored in them.
            /// </summary>
            private dynamic _Voos;

            private dynamic _AgenciasExclusivas;

            /// <summary>
            /// Ativo and Pacote are plain flags. In expressions inside this class, the bare name
            /// Pacote means this bool property, not the Pacote class.
            /// </summary>
            private bool _Ativo;

            private bool _Pacote;

            private bool _Deletado;

            /// <summary>
            /// Bagagem is an int, and no unit or range is fixed here.
            /// </summary>
            private int _Bagagem;

            /// <summary>
            /// ObservacaoInterna is a string while ObservacaoVoucher is dynamic, and the two are
            /// stored independently.
            /// </summary>
            private string _ObservacaoInterna;

            private dynamic _ObservacaoVoucher;

            private dynamic _DeletadoPor;

            private dynamic _DeletadoEm;

            private IntegracaoFenvaVex.Alteracoes _Alteracoes;

            private dynamic _JustificativaAlteracao;

            private int _Id;

            private List<dynamic> _Erros;

            public string Descricao
            {
                get
                {
                    return this._Descricao;
                }
                set
                {
                    this._Descricao = value;
                }
            }

            public string CiaValidadora
            {
                get
                {
                    return this._CiaValidadora;
                }
                set
                {
                    this._CiaValidadora = value;
                }
            }

            public double Tarifa
            {
                get
                {
                    return this._Tarifa;
                }
                set
                {
                    this._Tarifa = value;
                }
            }

            public IntegracaoFenvaVex.Moeda Moeda
            {
                get
                {
                    return this._Moeda;
                }
                set
                {
                    this._Moeda = value;
                }
            }

            public int MoedaId
            {
                get
                {
                    return this._MoedaId;
                }
                set
                {
                    this._MoedaId = value;
                }
            }

            public double Markup
            {
                get
                {
                    return this._Markup;
                }
                set
                {
                    this._Markup = value;
                }
            }

            public double Taxa
            {
                get
                {
                    return this._Taxa;
                }
                set
                {
                    this._Taxa = value;
                }
            }

            public string LocalizadorAereo
            {
                get
                {
                    return this._LocalizadorAereo;
                }
                set
                {
                    this._LocalizadorAereo = value;
                }
            }

            public string AeroportoPartida
            {
                get
                {
                    return this._AeroportoPartida;
                }
                set
                {
                    this._AeroportoPartida = value;
                }
            }

            public string AeroportoChegada
            {
                get
                {
                    return this._AeroportoChegada;
                }
                set
                {
                    this._AeroportoChegada = value;
                }
            }

            public DateTime DataIn
            {
                get
                {
                    return this._DataIn;
                }
                set
                {
                    this._DataIn = value;
                }
            }

            public DateTime DataOut
            {
                get
                {
                    return this._DataOut;
                }
                set
                {
                    this._DataOut = value;
                }
            }

            public DateTime PrazoEmissaoAte
            {
                get
                {
                    return this._PrazoEmissaoAte;
                }
                set
                {
                    this._PrazoEmissaoAte = value;
                }
            }

            public int TotalAssentos
            {
                get
                {
                    return this._TotalAssentos;
                }
                set
                {
                    this._TotalAssentos = value;
                }
            }

            /// <summary>
            /// The setter takes any int, including negatives or values above TotalAssentos, because
            /// no bound is checked.
            /// </summary>
            public int Disponivel
            {
                get
                {
                    return this._Disponivel;
                }
                set
                {
                    this._Disponivel = value;
                }
            }

            public int Reservado
            {
                get
                {
                    return this._Reservado;
                }
                set
                {
                    this._Reservado = value;
                }
            }

            public int Emitido
            {
                get
                {
                    return this._Emitido;
                }
                set
                {
                    this._Emitido = value;
                }
            }

            public int ReservadoTotal
            {
                get
                {
                    return this._ReservadoTotal;
                }
                set
                {
                    this._ReservadoTotal = value;
                }
            }

            public int EmitidoTotal
            {
                get
                {
                    return this._EmitidoTotal;
                }
                set
                {
                    this._EmitidoTotal = value;
                }
            }

            public dynamic Voos
            {
                get
                {
                    return this._Voos;
                }
                set
                {
                    this._Voos = value;
                }
            }

            public dynamic AgenciasExclusivas
            {
                get
                {
                    return this._AgenciasExclusivas;
                }
                set
                {
                    this._AgenciasExclusivas = value;
                }
            }

            public bool Ativo
            {
                get
                {
                    return this._Ativo;
                }
                set
                {
                    this._Ativo = value;
                }
            }

            public bool Pacote
            {
                get
                {
                    return this._Pacote;
                }
                set
                {
                    this._Pacote = value;
                }
            }

            public bool Deletado
            {
                get
                {
                    return this._Deletado;
                }
                set
                {
                    this._Deletado = value;
                }
            }

            public int Bagagem
            {
                get
                {
                    return this._Bagagem;
                }
                set
                {
                    this._Bagagem = value;
                }
            }

            public string ObservacaoInterna
            {
                get
                {
                    return this._ObservacaoInterna;
                }
                set
                {
                    this._ObservacaoInterna = value;
                }
            }

            public dynamic ObservacaoVoucher
            {
                get
                {
                    return this._ObservacaoVoucher;
                }
                set
                {
                    this._ObservacaoVoucher = value;
                }
            }

            public dynamic DeletadoPor
            {
                get
                {
                    return this._DeletadoPor;
                }
                set
                {
                    this._DeletadoPor = value;
                }
            }

            public dynamic DeletadoEm
            {
                get
                {
                    return this._DeletadoEm;
                }
                set
                {
                    this._DeletadoEm = value;
                }
            }

            public IntegracaoFenvaVex.Alteracoes Alteracoes
            {
                get
                {
                    return this._Alteracoes;
                }
                set
                {
                    this._Alteracoes = value;
                }
            }

            public dynamic JustificativaAlteracao
            {
                get
                {
                    return this._JustificativaAlteracao;
                }
                set
                {
                    this._JustificativaAlteracao = value;
                }
            }

            public int Id
            {
                get
                {
                    return this._Id;
                }
                set
                {
                    this._Id = value;
                }
            }

            public List<dynamic> Erros
            {
                get
                {
                    return this._Erros;
                }
                set
                {
                    this._Erros = value;
                }
            }
        }

        /// <summary>
        /// Pacote holds a name, city and currency, two service prices, a validity window, voucher
        /// data, child-age rules, stock-control flags, fixed check-in and check-out dates, a
        /// penalty and the hotels, inclusions, fares, air blocks and offline services it bundles.
        /// PacoteReserva refers to one of these through its Pacote property.
        /// </summary>
        public class Pacote
        {
            private string _Nome;

            /// <summary>
            /// Cidade and CidadeId are an independent pair, as are Moeda and MoedaId below, so a
            /// reader may find only one side filled.
            /// </summary>
            private IntegracaoFenvaVex.Cidade _Cidade;

            private int _CidadeId;

            private IntegracaoFenvaVex.Moeda _Moeda;

            private int _MoedaId;

            /// <summary>
            /// ValorServico and ValorServicoChd1 are separate doubles, and neither is derived from
            /// the other.
            /// </summary>
            private double _ValorServico;

            private double _ValorServicoChd1;

            /// <summary>
            /// ValidadeDe and ValidadeAte are non-nullable and are not checked against each other,
            /// so an unset window reads DateTime.MinValue at both ends.
            /// </summary>
            private DateTime _ValidadeDe;

            private DateTime _ValidadeAte;

            /// <summary>
            /// DadosVoucher and Imagem are dynamic, while ReferenciaInterna and Introducao are
            /// strings.
            /// </summary>
            private dynamic _DadosVoucher;

            private string _ReferenciaInterna;

            private dynamic _Imagem;

            private string _Introducao;

            /// <summary>
            /// MinimoDeNoites, QuantidadeChdFree and IdadeChdFree are ints that default to 0, with
            /// no range checks.
            /// </summary>
            private int _MinimoDeNoites;

            private int _QuantidadeChdFree;

            private int _IdadeChdFree;

            /// <summary>
            /// Chd1IdadeDe and Chd1IdadeAte are dynamic while IdadeChdFree is an int. If one of
            /// these holds a string, comparing it with &lt; against an int throws
            /// RuntimeBinderException at run time.
            /// </summary>
            private dynamic _Chd1IdadeDe;

            private dynamic _Chd1IdadeAte;

            private bool _Ativo;

            private bool _Destaque;

            /// <summary>
            /// Markup is dynamic here, while BloqueioAereo.Markup is a double, so moving a value
            /// between them needs a conversion.
            /// </summary>
            private dynamic _Markup;

            /// <summary>
            /// Fixo, ControlaQuantidade and ControlaPorCategoria are stored flags. Whatever
            /// ControlaQuantidade holds, this class never decrements or checks
            /// QuantidadeDisponivel.
            /// </summary>
            private bool _Fixo;

            private bool _ControlaQuantidade;

            private bool _ControlaPorCategoria;

            private int _QuantidadeDisponivel;

            /// <summary>
            /// Checkin and Checkout are non-nullable and are not compared with each other or with
            /// MinimoDeNoites.
            /// </summary>
            private DateTime _Checkin;

            private DateTime _Checkout;

            /// <summary>
            /// Multa is a plain double. DataLimite is the one nullable date on Pacote, so it can
            /// express no date as null.
            /// </summary>
            private double _Multa;

            private DateTime? _DataLimite;

            /// <summary>
            /// Fornecedor, PacoteHoteis and OfflineServicos are dynamic, so their contents take
            /// whatever shape the producer gives them.
            /// </summary>
            private dynamic _Fornecedor;

            /// <summary>
            /// CidadeSaida is free text, kept separate from the typed Cidade.
            /// </summary>
            private string _CidadeSaida;

            private dynamic _PacoteHoteis;

            /// <summary>
            /// PacotesInclui and PacoteTarifas are List&lt;dynamic&gt; and start null.
            /// </summary>
            private List<dynamic> _PacotesInclui;

            private List<dynamic> _PacoteTarifas;

            /// <summary>
            /// A typed list of BloqueioAereo. In expressions within Pacote, the bare name
            /// BloqueioAereo refers to this list property.
            /// </summary>
            private List<IntegracaoFenvaVex.BloqueioAereo> _BloqueioAereo;

            private dynamic _OfflineServicos;

            private bool _Deletado;

            private dynamic _DeletadoPor;

            private dynamic _DeletadoEm;

            private IntegracaoFenvaVex.Alteracoes _Alteracoes;

            private dynamic _JustificativaAlteracao;

            private int _Id;

            private List<dynamic> _Erros;

            public string Nome
            {
                get
                {
                    return this._Nome;
                }
                set
                {
                    this._Nome = value;
                }
            }

            public IntegracaoFenvaVex.Cidade Cidade
            {
                get
                {
                    return this._Cidade;
                }
                set
                {
                    this._Cidade = value;
                }
            }

            public int CidadeId
            {
                get
                {
                    return this._CidadeId;
                }
                set
                {
                    this._CidadeId = value;
                }
            }

            public IntegracaoFenvaVex.Moeda Moeda
            {
                get
                {
                    return this._Moeda;
                }
                set
                {
                    this._Moeda = value;
                }
            }

            public int MoedaId
            {
                get
                {
                    return this._MoedaId;
                }
                set
                {
                    this._MoedaId = value;
                }
            }

            public double ValorServico
            {
                get
                {
                    return this._ValorServico;
                }
                set
                {
                    this._ValorServico = value;
                }
            }

            public double ValorServicoChd1
            {
                get
                {
                    return this._ValorServicoChd1;
                }
                set
                {
                    this._ValorServicoChd1 = value;
                }
            }

            public DateTime ValidadeDe
            {
                get
                {
                    return this._ValidadeDe;
                }
                set
                {
                    this._ValidadeDe = value;
                }
            }

            public DateTime ValidadeAte
            {
                get
                {
                    return this._ValidadeAte;
                }
                set
                {
                    this._ValidadeAte = value;
                }
            }

            public dynamic DadosVoucher
            {
                get
                {
                    return this._DadosVoucher;
                }
                set
                {
                    this._DadosVoucher = value;
                }
            }

            public string ReferenciaInterna
            {
                get
                {
                    return this._ReferenciaInterna;
                }
                set
                {
                    this._ReferenciaInterna = value;
                }
            }

            public dynamic Imagem
            {
                get
                {
                    return this._Imagem;
                }
                set
                {
                    this._Imagem = value;
                }
            }

            public string Introducao
            {
                get
                {
                    return this._Introducao;
                }
                set
                {
                    this._Introducao = value;
                }
            }

            public int MinimoDeNoites
            {
                get
                {
                    return this._MinimoDeNoites;
                }
                set
                {
                    this._MinimoDeNoites = value;
                }
            }

            public int QuantidadeChdFree
            {
                get
                {
                    return this._QuantidadeChdFree;
                }
                set
                {
                    this._QuantidadeChdFree = value;
                }
            }

            public int IdadeChdFree
            {
                get
                {
                    return this._IdadeChdFree;
                }
                set
                {
                    this._IdadeChdFree = value;
                }
            }

            public dynamic Chd1IdadeDe
            {
                get
                {
                    return this._Chd1IdadeDe;
                }
                set
                {
                    this._Chd1IdadeDe = value;
                }
            }

            public dynamic Chd1IdadeAte
            {
                get
                {
                    return this._Chd1IdadeAte;
                }
                set
                {
                    this._Chd1IdadeAte = value;
                }
            }

            public bool Ativo
            {
                get
                {
                    return this._Ativo;
                }
                set
                {
                    this._Ativo = value;
                }
            }

            public bool Destaque
            {
                get
                {
                    return this._Destaque;
                }
                set
                {
                    this._Destaque = value;
                }
            }

            public dynamic Markup
            {
                get
                {
                    return this._Markup;
                }
                set
                {
                    this._Markup = value;
                }
            }

            public bool Fixo
            {
                get
                {
                    return this._Fixo;
                }
                set
                {
                    this._Fixo = value;
                }
            }

            public bool ControlaQuantidade
            {
                get
                {
                    return this._ControlaQuantidade;
                }
                set
                {
                    this._ControlaQuantidade = value;
                }
            }

            public bool ControlaPorCategoria
            {
                get
                {
                    return this._ControlaPorCategoria;
                }
                set
                {
                    this._ControlaPorCategoria = value;
                }
            }

            public int QuantidadeDisponivel
            {
                get
                {
                    return this._QuantidadeDisponivel;
                }
                set
                {
                    this._QuantidadeDisponivel = value;
                }
            }

            public DateTime Checkin
            {
                get
                {
                    return this._Checkin;
                }
                set
                {
                    this._Checkin = value;
                }
            }

            public DateTime Checkout
            {
                get
                {
                    return this._Checkout;
                }
                set
                {
                    this._Checkout = value;
                }
            }

            public double Multa
            {
                get
                {
                    return this._Multa;
                }
                set
                {
                    this._Multa = value;
                }
            }

            public DateTime? DataLimite
            {
                get
                {
                    return this._DataLimite;
                }
                set
                {
                    this._DataLimite = value;
                }
            }

            public dynamic Fornecedor
            {
                get
                {
                    return this._Fornecedor;
                }
                set
                {
                    this._Fornecedor = value;
                }
            }

            public string CidadeSaida
            {
                get
                {
                    return this._CidadeSaida;
                }
                set
                {
                    this._CidadeSaida = value;
                }
            }

            public dynamic PacoteHoteis
            {
                get
                {
                    return this._PacoteHoteis;
                }
                set
                {
                    this._PacoteHoteis = value;
                }
            }

            public List<dynamic> PacotesInclui
            {
                get
                {
                    return this._PacotesInclui;
                }
                set
                {
                    this._PacotesInclui = value;
                }
            }

            public List<dynamic> PacoteTarifas
            {
                get
                {
                    return this._PacoteTarifas;
                }
                set
                {
                    this._PacoteTarifas = value;
                }
            }

            /// <summary>
            /// The getter returns the live list, so changes made through it affect this Pacote.
            /// </summary>
            public List<IntegracaoFenvaVex.BloqueioAereo> BloqueioAereo
            {
                get
                {
                    return this._BloqueioAereo;
                }
                set
                {
                    this._BloqueioAereo = value;
                }
            }

            public dynamic OfflineServicos
            {
                get
                {
                    return this._OfflineServicos;
                }
                set
                {
                    this._OfflineServicos = value;
                }
            }

            public bool Deletado
            {
                get
                {
                    return this._Deletado;
                }
                set
                {
                    this._Deletado = value;
                }
            }

            public dynamic DeletadoPor
            {
                get
                {
                    return this._DeletadoPor;
                }
                set
                {
                    this._DeletadoPor = value;
                }
            }

            public dynamic DeletadoEm
            {
                get
                {
                    return this._DeletadoEm;
                }
                set
                {
                    this._DeletadoEm = value;
                }
            }

            public IntegracaoFenvaVex.Alteracoes Alteracoes
            {
                get
                {
                    return this._Alteracoes;
                }
                set
                {
                    this._Alteracoes = value;
                }
            }

            public dynamic JustificativaAlteracao
            {
                get
                {
                    return this._JustificativaAlteracao;
                }
                set
                {
                    this._JustificativaAlteracao = value;
                }
            }

            public int Id
            {
                get
                {
                    return this._Id;
                }
                set
                {
                    this._Id = value;
                }
            }

            public List<dynamic> Erros
            {
                get
                {
                    return this._Erros;
                }
                set
                {
                    this._Erros = value;
                }
            }
        }

        /// <summary>
        /// PacoteReserva is one booked package inside a ReservaFenvaVex. It carries dates, party
        /// size, city and supplier, three currency-and-amount groups, fees, IRRF values, markup and
        /// markdown references, cancellation and payment data, the hotels, services and flights it
        /// contains, voucher fields and its own status. ReservaFenvaVex lists these in
        /// PacoteReservas, and nothing here sets ReservaId from the parent.
        /// </summary>
        public class PacoteReserva
        {
            /// <summary>
            /// ReservaId is an int, and Reserva is dynamic rather than a typed ReservaFenvaVex. The
            /// two are not synced.
            /// </summary>
            private int _ReservaId;

            private dynamic _Reserva;

            /// <summary>
            /// Nome is stored here independently of any Pacote, so changing Pacote.Nome does not
            /// change this Nome.
            /// </summary>
            private string _Nome;

            /// <summary>
            /// CodigoFornecedor is an int code, separate from the dynamic Fornecedor field below.
            /// </summary>
            private int _CodigoFornecedor;

            /// <summary>
            /// The typed package this booking refers to. It is null until assigned, and no package
            /// id is stored beside it.
            /// </summary>
            private IntegracaoFenvaVex.Pacote _Pacote;

            private DateTime _Checkin;

            private DateTime _Checkout;

            /// <summary>
            /// Adt and Chd are counts. IdadesChd is dynamic, and nothing checks that it holds Chd
            /// ages, so Chd = 2 with one age stored is accepted.
            /// </summary>
            private int _Adt;

            private int _Chd;

            private dynamic _IdadesChd;

            /// <summary>
            /// CidadeId and Cidade are independent, so assigning one does not fill the other.
            /// </summary>
            private int _CidadeId;

            private IntegracaoFenvaVex.Cidade _Cidade;

            /// <summary>
            /// Descritivo and Fornecedor are dynamic, and their shape depends on the producer.
            /// </summary>
            private dynamic _Descritivo;

            private dynamic _Fornecedor;

            private bool _Deletado;

            private dynamic _DeletadoPor;

            private dynamic _DeletadoEm;

            /// <summary>
            /// Three currency groups are declared in this order: MoedaNet, MoedaNetId and
            /// ValorVenda; then MoedaListagem, MoedaListagemId and ValorListagem; then
            /// MoedaFechamento, MoedaFechamentoId and ValorFechamento. Each currency object is
            /// independent of its id, and no amount is converted from another here.
            /// </summary>
            private IntegracaoFenvaVex.MoedaNet _MoedaNet;

            private int _MoedaNetId;

            private double _ValorVenda;

            private IntegracaoFenvaVex.MoedaListagem _MoedaListagem;

            private int _MoedaListagemId;

            private double _ValorListagem;

            private IntegracaoFenvaVex.MoedaFechamento _MoedaFechamento;

            private int _MoedaFechamentoId;

            /// <summary>
            /// ValorFechamento reads and writes this field, while the public property
            /// _ValorFechamento uses __ValorFechamento. They are two separate doubles, so setting
            /// ValorFechamento to 100 leaves _ValorFechamento at 0 until it is set on its own.
            /// </summary>
            private double _valorFechamento;

            /// <summary>
            /// Taxa, ValorTaxa and ValorTaxaAereo are three separate doubles, and none is computed
            /// from the others.
            /// </summary>
            private double _Taxa;

            /// <summary>
            /// Multiplica is a plain flag, and no arithmetic in this class reads it.
            /// </summary>
            private bool _Multiplica;

            /// <summary>
            /// ValorIRRF, ValorIRRFListagem and ValorIRRFFechamento are stored apart, and none is
            /// recalculated when an amount or currency changes.
            /// </summary>
            private double _ValorIRRF;

            private double _ValorIRRFListagem;

            private double _ValorIRRFFechamento;

            /// <summary>
            /// Markup and Markdown are dynamic values. MarkupId is an int while TaxaId and
            /// MarkdownId are dynamic, and each id is stored apart from its value.
            /// </summary>
            private dynamic _Markup;

            private dynamic _Markdown;

            /// <summary>
            /// DataCancelamento and DataPagamento are dynamic rather than DateTime, so they may
            /// hold a date, a string or null. A date comparison needs a runtime conversion first.
            /// </summary>
            private dynamic _DataCancelamento;

            private dynamic _DataPagamento;

            /// <summary>
            /// PoliticaCancelamento is dynamic, so it may be text or a structured value.
            /// </summary>
            private dynamic _PoliticaCancelamento;

            private dynamic _TaxaId;

            private int _MarkupId;

            private dynamic _MarkdownId;

            /// <summary>
            /// CodigoTarifa is an int code and ValorNet a double, and neither is filled from
            /// Pacote.PacoteTarifas.
            /// </summary>
            private int _CodigoTarifa;

            private double _ValorNet;

            /// <summary>
            /// Status is an int, and StatusDesc is a separate string. StatusDesc is not derived
            /// from Status, so the two can disagree.
            /// </summary>
            private int _Status;

            private double _ValorTaxaAereo;

            private double _ValorTaxa;

            /// <summary>
            /// Hoteis, Servicos and Aereos are typed lists that start null. They are distinct from
            /// the same-named lists on ReservaFenvaVex, so adding an item here does not add it
            /// there.
            /// </summary>
            private List<IntegracaoFenvaVex.Hotel> _Hoteis;

            private List<IntegracaoFenvaVex.Servico> _Servicos;

            private List<IntegracaoFenvaVex.Aereo> _Aereos;

            /// <summary>
            /// CodigoQuarto is dynamic, so it may hold a number or text.
            /// </summary>
            private dynamic _CodigoQuarto;

            /// <summary>
            /// This field backs the public property _ValorFechamento, not ValorFechamento.
            /// </summary>
            private double __ValorFechamento;

            private string _StatusDesc;

            /// <summary>
            /// Token is dynamic, and nothing in this class creates or checks it.
            /// </summary>
            private dynamic _Token;

            /// <summary>
            /// VoucherKey, VoucherValidacao and VoucherLogo have the same names as the fields on
            /// OfflineProduto, but they are separate storage.
            /// </summary>
            private dynamic _VoucherKey;

            private dynamic _VoucherValidacao;

            private dynamic _VoucherLogo;

            private dynamic _CodigoCliente;

            private IntegracaoFenvaVex.Alteracoes _Alteracoes;

            private dynamic _JustificativaAlteracao;

            /// <summary>
            /// ReferenciaInterna is stored here apart from Pacote.ReferenciaInterna, so the two can
            /// differ.
            /// </summary>
            private string _ReferenciaInterna;

            private int _Id;

            private List<dynamic> _Erros;

            public int ReservaId
            {
                get
                {
                    return this._ReservaId;
                }
                set
                {
                    this._ReservaId = value;
                }
            }

            public dynamic Reserva
            {
                get
                {
                    return this._Reserva;
                }
                set
                {
                    this._Reserva = value;
                }
            }

            public string Nome
            {
                get
                {
                    return this._Nome;
                }
                set
                {
                    this._Nome = value;
                }
            }

            public int CodigoFornecedor
            {
                get
                {
                    return this._CodigoFornecedor;
                }
                set
                {
                    this._CodigoFornecedor = value;
                }
            }

            public IntegracaoFenvaVex.Pacote Pacote
            {
                get
                {
                    return this._Pacote;
                }
                set
                {
                    this._Pacote = value;
                }
            }

            public DateTime Checkin
            {
                get
                {
                    return this._Checkin;
                }
                set
                {
                    this._Checkin = value;
                }
            }

            public DateTime Checkout
            {
                get
                {
                    return this._Checkout;
                }
                set
                {
                    this._Checkout = value;
                }
            }

            public int Adt
            {
                get
                {
                    return this._Adt;
                }
                set
                {
                    this._Adt = value;
                }
            }

            public int Chd
            {
                get
                {
                    return this._Chd;
                }
                set
                {
                    this._Chd = value;
                }
            }

            public dynamic IdadesChd
            {
                get
                {
                    return this._IdadesChd;
                }
                set
                {
                    this._IdadesChd = value;
                }
            }

            public int CidadeId
            {
                get
                {
                    return this._CidadeId;
                }
                set
                {
                    this._CidadeId = value;
                }
            }

            public IntegracaoFenvaVex.Cidade Cidade
            {
                get
                {
                    return this._Cidade;
                }
                set
                {
                    this._Cidade = value;
                }
            }

            public dynamic Descritivo
            {
                get
                {
                    return this._Descritivo;
                }
                set
                {
                    this._Descritivo = value;
                }
            }

            public dynamic Fornecedor
            {
                get
                {
                    return this._Fornecedor;
                }
                set
                {
                    this._Fornecedor = value;
                }
            }

            public bool Deletado
            {
                get
                {
                    return this._Deletado;
                }
                set
                {
                    this._Deletado = value;
                }
            }

            public dynamic DeletadoPor
            {
                get
                {
                    return this._DeletadoPor;
                }
                set
                {
                    this._DeletadoPor = value;
                }
            }

            public dynamic DeletadoEm
            {
                get
                {
                    return this._DeletadoEm;
                }
                set
                {
                    this._DeletadoEm = value;
                }
            }

            public IntegracaoFenvaVex.MoedaNet MoedaNet
            {
                get
                {
                    return this._MoedaNet;
                }
                set
                {
                    this._MoedaNet = value;
                }
            }

            public int MoedaNetId
            {
                get
                {
                    return this._MoedaNetId;
                }
                set
                {
                    this._MoedaNetId = value;
                }
            }

            public double ValorVenda
            {
                get
                {
                    return this._ValorVenda;
                }
                set
                {
                    this._ValorVenda = value;
                }
            }

            public IntegracaoFenvaVex.MoedaListagem MoedaListagem
            {
                get
                {
                    return this._MoedaListagem;
                }
                set
                {
                    this._MoedaListagem = value;
                }
            }

            public int MoedaListagemId
            {
                get
                {
                    return this._MoedaListagemId;
                }
                set
                {
                    this._MoedaListagemId = value;
                }
            }

            public double ValorListagem
            {
                get
                {
                    return this._ValorListagem;
                }
                set
                {
                    this._ValorListagem = value;
                }
            }

            public IntegracaoFenvaVex.MoedaFechamento MoedaFechamento
            {
                get
                {
                    return this._MoedaFechamento;
                }
                set
                {
                    this._MoedaFechamento = value;
                }
            }

            public int MoedaFechamentoId
            {
                get
                {
                    return this._MoedaFechamentoId;
                }
                set
                {
                    this._MoedaFechamentoId = value;
                }
            }

            /// <summary>
            /// Backed by _valorFechamento with a lower-case v, not by __ValorFechamento.
            /// </summary>
            public double ValorFechamento
            {
                get
                {
                    return this._valorFechamento;
                }
                set
                {
                    this._valorFechamento = value;
                }
            }

            public double Taxa
            {
                get
                {
                    return this._Taxa;
                }
                set
                {
                    this._Taxa = value;
                }
            }

            public bool Multiplica
            {
                get
                {
                    return this._Multiplica;
                }
                set
                {
                    this._Multiplica = value;
                }
            }

            public double ValorIRRF
            {
                get
                {
                    return this._ValorIRRF;
                }
                set
                {
                    this._ValorIRRF = value;
                }
            }

            public double ValorIRRFListagem
            {
                get
                {
                    return this._ValorIRRFListagem;
                }
                set
                {
                    this._ValorIRRFListagem = value;
                }
            }

            public double ValorIRRFFechamento
            {
                get
                {
                    return this._ValorIRRFFechamento;
                }
                set
                {
                    this._ValorIRRFFechamento = value;
                }
            }

            public dynamic Markup
            {
                get
                {
                    return this._Markup;
                }
                set
                {
                    this._Markup = value;
                }
            }

            public dynamic Markdown
            {
                get
                {
                    return this._Markdown;
                }
                set
                {
                    this._Markdown = value;
                }
            }

            public dynamic DataCancelamento
            {
                get
                {
                    return this._DataCancelamento;
                }
                set
                {
                    this._DataCancelamento = value;
                }
            }

            public dynamic DataPagamento
            {
                get
                {
                    return this._DataPagamento;
                }
                set
                {
                    this._DataPagamento = value;
                }
            }

            public dynamic PoliticaCancelamento
            {
                get
                {
                    return this._PoliticaCancelamento;
                }
                set
                {
                    this._PoliticaCancelamento = value;
                }
            }

            public dynamic TaxaId
            {
                get
                {
                    return this._TaxaId;
                }
                set
                {
                    this._TaxaId = value;
                }
            }

            public int MarkupId
            {
                get
                {
                    return this._MarkupId;
                }
                set
                {
                    this._MarkupId = value;
                }
            }

            public dynamic MarkdownId
            {
                get
                {
                    return this._MarkdownId;
                }
                set
                {
                    this._MarkdownId = value;
                }
            }

            public int CodigoTarifa
            {
                get
                {
                    return this._CodigoTarifa;
                }
                set
                {
                    this._CodigoTarifa = value;
                }
            }

            public double ValorNet
            {
                get
                {
                    return this._ValorNet;
                }
                set
                {
                    this._ValorNet = value;
                }
            }

            public int Status
            {
                get
                {
                    return this._Status;
                }
                set
                {
                    this._Status = value;
                }
            }

            public double ValorTaxaAereo
            {
                get
                {
                    return this._ValorTaxaAereo;
                }
                set
                {
                    this._ValorTaxaAereo = value;
                }
            }

            public double ValorTaxa
            {
                get
                {
                    return this._ValorTaxa;
                }
                set
                {
                    this._ValorTaxa = value;
                }
            }

            public List<IntegracaoFenvaVex.Hotel> Hoteis
            {
                get
                {
                    return this._Hoteis;
                }
                set
                {
                    this._Hoteis = value;
                }
            }

            public List<IntegracaoFenvaVex.Servico> Servicos
            {
                get
                {
                    return this._Servicos;
                }
                set
                {
                    this._Servicos = value;
                }
            }

            public List<IntegracaoFenvaVex.Aereo> Aereos
            {
                get
                {
                    return this._Aereos;
                }
                set
                {
                    this._Aereos = value;
                }
            }

            public dynamic CodigoQuarto
            {
                get
                {
                    return this._CodigoQuarto;
                }
                set
                {
                    this._CodigoQuarto = value;
                }
            }

            /// <summary>
            /// The public property name starts with an underscore, so code and serializers that use
            /// names see it as a member separate from ValorFechamento, with its own value.
            /// </summary>
            public double _ValorFechamento
            {
                get
                {
                    return this.__ValorFechamento;
                }
                set
                {
                    this.__ValorFechamento = value;
                }
            }

            public string StatusDesc
            {
                get
                {
                    return this._StatusDesc;
                }
                set
                {
                    this._StatusDesc = value;
                }
            }

            public dynamic Token
            {
                get
                {
                    return this._Token;
                }
                set
                {
                    this._Token = value;
                }
            }

            public dynamic VoucherKey
            {
                get
                {
                    return this._VoucherKey;
                }
                set
                {
                    this._VoucherKey = value;
                }
            }

            public dynamic VoucherValidacao
            {
                get
                {
                    return this._VoucherValidacao;
                }
                set
                {
                    this._VoucherValidacao = value;
                }
            }

            public dynamic VoucherLogo
            {
                get
                {
                    return this._VoucherLogo;
                }
                set
                {
                    this._VoucherLogo = value;
                }
            }

            public dynamic CodigoCliente
            {
                get
                {
                    return this._CodigoCliente;
                }
                set
                {
                    this._CodigoCliente = value;
                }
            }

            public IntegracaoFenvaVex.Alteracoes Alteracoes
            {
                get
                {
                    return this._Alteracoes;
                }
                set
                {
                    this._Alteracoes = value;
                }
            }

            public dynamic JustificativaAlteracao
            {
                get
                {
                    return this._JustificativaAlteracao;
                }
                set
                {
                    this._JustificativaAlteracao = value;
                }
            }

            public string ReferenciaInterna
            {
                get
                {
                    return this._ReferenciaInterna;
                }
                set
                {
                    this._ReferenciaInterna = value;
                }
            }

            public int Id
            {
                get
                {
                    return this._Id;
                }
                set
                {
                    this._Id = value;
                }
            }

            public List<dynamic> Erros
            {
                get
                {
                    return this._Erros;
                }
                set
                {
                    this._Erros = value;
                }
            }
        }

        /// <summary>
        /// PaxPagante holds one passenger's personal, contact and document data for a reservation,
        /// along with room number, type, age and sequence. As in Contrato, ReservaId is an int and
        /// Reserva is a dynamic object, and the two are kept apart.
        /// </summary>
        public class PaxPagante
        {
            private int _ReservaId;

            private dynamic _Reserva;

            /// <summary>
            /// Nome and Sobrenome are stored separately, and no combined name is built here.
            /// </summary>
            private string _Nome;

            private string _Sobrenome;

            /// <summary>
            /// Quarto, Tipo and Sequencia are ints with no range check. Tipo and TipoDesc are
            /// independent, so TipoDesc is not looked up from Tipo.
            /// </summary>
            private int _Quarto;

            private int _Tipo;

            private string _TipoDesc;

            /// <summary>
            /// Nascimento is non-nullable, so an unknown birth date reads DateTime.MinValue.
            /// Assinatura.DataNascimento, by contrast, is nullable.
            /// </summary>
            private DateTime _Nascimento;

            private string _Email;

            /// <summary>
            /// DDD is dynamic while Telefone and Celular are strings. The area code may therefore
            /// arrive as a number or as text, and it is not joined to the phone here.
            /// </summary>
            private dynamic _DDD;

            private string _Telefone;

            private string _Celular;

            /// <summary>
            /// Sexo and Pais are free-text strings with no allowed-value list.
            /// </summary>
            private string _Sexo;

            /// <summary>
            /// CPF is upper-case here but Cpf on Assinatura, so a serializer that writes names as
            /// declared emits different keys for the two.
            /// </summary>
            private string _CPF;

            /// <summary>
            /// Passaporte, BilheteAereo, Rg, Endereco and TelefoneFixo are dynamic, so each can be
            /// a string, a structured object or null.
            /// </summary>
            private dynamic _Passaporte;

            private dynamic _BilheteAereo;

            private dynamic _Rg;

            private dynamic _Endereco;

            private dynamic _TelefoneFixo;

            private string _Pais;

            /// <summary>
            /// IdadeCertaVoltaViagem is stored as given, and nothing computes it from Nascimento or
            /// from any travel date.
            /// </summary>
            private bool _IdadeCertaVoltaViagem;

            private IntegracaoFenvaVex.Alteracoes _Alteracoes;

            private dynamic _JustificativaAlteracao;

            private bool _Deletado;

            private dynamic _DeletadoPor;

            private dynamic _DeletadoEm;

            /// <summary>
            /// Idade is a stored int, not derived from Nascimento. Setting Nascimento leaves Idade
            /// at its old value, which is 0 if it was never set.
            /// </summary>
            private int _Idade;

            private int _Sequencia;

            /// <summary>
            /// PaxPaganteId is dynamic and separate from Id. Assinatura.PaxPaganteId is int?, so
            /// copying a value across needs a runtime conversion.
            /// </summary>
            private dynamic _PaxPaganteId;

            private int _Id;

            private List<dynamic> _Erros;

            public int ReservaId
            {
                get
                {
                    return this._ReservaId;
                }
                set
                {
                    this._ReservaId = value;
                }
            }

            public dynamic Reserva
            {
                get
                {
                    return this._Reserva;
                }
                set
                {
                    this._Reserva = value;
                }
            }

            public string Nome
            {
                get
                {
                    return this._Nome;
                }
                set
                {
                    this._Nome = value;
                }
            }

            public string Sobrenome
            {
                get
                {
                    return this._Sobrenome;
                }
                set
                {
                    this._Sobrenome = value;
                }
            }

            public int Quarto
            {
                get
                {
                    return this._Quarto;
                }
                set
                {
                    this._Quarto = value;
                }
            }

            public int Tipo
            {
                get
                {
                    return this._Tipo;
                }
                set
                {
                    this._Tipo = value;
                }
            }

            public string TipoDesc
            {
                get
                {
                    return this._TipoDesc;
                }
                set
                {
                    this._TipoDesc = value;
                }
            }

            public DateTime Nascimento
            {
                get
                {
                    return this._Nascimento;
                }
                set
                {
                    this._Nascimento = value;
                }
            }

            public string Email
            {
                get
                {
                    return this._Email;
                }
                set
                {
                    this._Email = value;
                }
            }

            public dynamic DDD
            {
                get
                {
                    return this._DDD;
                }
                set
                {
                    this._DDD = value;
                }
            }

            public string Telefone
            {
                get
                {
                    return this._Telefone;
                }
                set
                {
                    this._Telefone = value;
                }
            }

            public string Celular
            {
                get
                {
                    return this._Celular;
                }
                set
                {
                    this._Celular = value;
                }
            }

            public string Sexo
            {
                get
                {
                    return this._Sexo;
                }
                set
                {
                    this._Sexo = value;
                }
            }

            public string CPF
            {
                get
                {
                    return this._CPF;
                }
                set
                {
                    this._CPF = value;
                }
            }

            public dynamic Passaporte
            {
                get
                {
                    return this._Passaporte;
                }
                set
                {
                    this._Passaporte = value;
                }
            }

            public dynamic BilheteAereo
            {
                get
                {
                    return this._BilheteAereo;
                }
                set
                {
                    this._BilheteAereo = value;
                }
            }

            public dynamic Rg
            {
                get
                {
                    return this._Rg;
                }
                set
                {
                    this._Rg = value;
                }
            }

            public dynamic Endereco
            {
                get
                {
                    return this._Endereco;
                }
                set
                {
                    this._Endereco = value;
                }
            }

            public dynamic TelefoneFixo
            {
                get
                {
                    return this._TelefoneFixo;
                }
                set
                {
                    this._TelefoneFixo = value;
                }
            }

            public string Pais
            {
                get
                {
                    return this._Pais;
                }
                set
                {
                    this._Pais = value;
                }
            }

            public bool IdadeCertaVoltaViagem
            {
                get
                {
                    return this._IdadeCertaVoltaViagem;
                }
                set
                {
                    this._IdadeCertaVoltaViagem = value;
                }
            }

            public IntegracaoFenvaVex.Alteracoes Alteracoes
            {
                get
                {
                    return this._Alteracoes;
                }
                set
                {
                    this._Alteracoes = value;
                }
            }

            public dynamic JustificativaAlteracao
            {
                get
                {
                    return this._JustificativaAlteracao;
                }
                set
                {
                    this._JustificativaAlteracao = value;
                }
            }

            public bool Deletado
            {
                get
                {
                    return this._Deletado;
                }
                set
                {
                    this._Deletado = value;
                }
            }

            public dynamic DeletadoPor
            {
                get
                {
                    return this._DeletadoPor;
                }
                set
                {
                    this._DeletadoPor = value;
                }
            }

            public dynamic DeletadoEm
            {
                get
                {
                    return this._DeletadoEm;
                }
                set
                {
                    this._DeletadoEm = value;
                }
            }

            public int Idade
            {
                get
                {
                    return this._Idade;
                }
                set
                {
                    this._Idade = value;
                }
            }

            public int Sequencia
            {
                get
                {
                    return this._Sequencia;
                }
                set
                {
                    this._Sequencia = value;
                }
            }

            public dynamic PaxPaganteId
            {
                get
                {
                    return this._PaxPaganteId;
                }
                set
                {
                    this._PaxPaganteId = value;
                }
            }

            public int Id
            {
                get
                {
                    return this._Id;
                }
                set
                {
                    this._Id = value;
                }
            }

            public List<dynamic> Erros
            {
                get
                {
                    return this._Erros;
                }
                set
                {
                    this._Erros = value;
                }
            }
        }

        /// <summary>
        /// ReservaFenvaVex is the root reservation. It holds agency, consultant and agent links,
        /// status, currency and client ids, payment totals and dates, and one list per item kind,
        /// plus discounts, contracts, tickets and package bookings. Unlike the other entity classes
        /// here, it has no Deletado, DeletadoPor, DeletadoEm or JustificativaAlteracao members.
        /// None of its totals is computed from its lists, so adding a PacoteReserva with ValorVenda
        /// 500 leaves ValorTotal unchanged.
        /// </summary>
        public class ReservaFenvaVex
        {
            /// <summary>
            /// AgenciaId, ConsultorId and AgenteId are nullable ints stored apart from the Agencia,
            /// Consultor and Agente objects. An id can be set while its object is null, or the
            /// reverse.
            /// </summary>
            private int? _AgenciaId;

            private IntegracaoFenvaVex.Agencia _Agencia;

            /// <summary>
            /// GrupoEconomicoId is dynamic, unlike the nullable int ids around it.
            /// </summary>
            private dynamic _GrupoEconomicoId;

            private int? _ConsultorId;

            private IntegracaoFenvaVex.Consultor _Consultor;

            /// <summary>
            /// Quitada is a stored flag, not derived from ValorTotalPago or ValorTotal.
            /// </summary>
            private bool _Quitada;

            private int? _AgenteId;

            private IntegracaoFenvaVex.Agente _Agente;

            /// <summary>
            /// Status is int? here but int on PacoteReserva, so null is possible only at this
            /// level. StatusDesc is independent text.
            /// </summary>
            private int? _Status;

            private string _StatusDesc;

            /// <summary>
            /// MoedaId and ClienteId are nullable, and this class holds no Moeda object beside
            /// MoedaId.
            /// </summary>
            private int? _MoedaId;

            private int? _ClienteId;

            /// <summary>
            /// ValorTotalPago and ValorPago are separate doubles, and nothing sums Pagamentos into
            /// either of them.
            /// </summary>
            private double _ValorTotalPago;

            /// <summary>
            /// ValorDescontoComissao and ValorOver are double?, so null means not given, which is
            /// distinct from 0.0. ValorTotalComJuros is a plain double that defaults to 0.
            /// </summary>
            private double? _ValorDescontoComissao;

            private double _ValorTotalComJuros;

            private double? _ValorOver;

            /// <summary>
            /// DataPagamento is DateTime? here, DateTime on Reservas and dynamic on PacoteReserva.
            /// Casting a null DateTime? to DateTime throws InvalidOperationException, so copying it
            /// into Reservas needs a null check.
            /// </summary>
            private DateTime? _DataPagamento;

            /// <summary>
            /// Pagamentos starts null, and nothing here checks its amounts against the totals.
            /// </summary>
            private List<IntegracaoFenvaVex.Pagamento> _Pagamentos;

            private List<IntegracaoFenvaVex.Hotel> _Hoteis;

            /// <summary>
            /// ReservaApi, AereoConsolidacao, TemReserva and Simplificado are flags stored as
            /// given. TemReserva is not computed from whether any list has entries.
            /// </summary>
            private bool _ReservaApi;

            /// <summary>
            /// Pessoas holds Pessoa objects. The PaxPagante class is not the element type of any
            /// list on this root.
            /// </summary>
            private List<IntegracaoFenvaVex.Pessoa> _Pessoas;

            private List<IntegracaoFenvaVex.Servico> _Servicos;

            private List<IntegracaoFenvaVex.Aereo> _Aereos;

            /// <summary>
            /// Carros, Circuitos and BetoCarrero are written without the IntegracaoFenvaVex prefix.
            /// The compiler looks for them among the nested types of IntegracaoFenvaVex first, then
            /// in API.Model, then in the imported namespaces.
            /// </summary>
            private List<Carros> _Carros;

            private List<IntegracaoFenvaVex.Seguro> _Seguros;

            private List<Circuitos> _Circuitos;

            private List<BetoCarrero> _BetoCarreroIngressos;

            /// <summary>
            /// Descontos and ValorDesconto are independent, so adding a Desconto does not change
            /// ValorDesconto.
            /// </summary>
            private List<IntegracaoFenvaVex.Desconto> _Descontos;

            private double _ValorDesconto;

            /// <summary>
            /// OfflineProdutos is typed as List&lt;OfflineProduto&gt;, so only that type can be
            /// added here.
            /// </summary>
            private List<IntegracaoFenvaVex.OfflineProduto> _OfflineProdutos;

            /// <summary>
            /// Contratos starts null, and adding a Contrato does not set its ReservaId from this
            /// Id.
            /// </summary>
            private List<IntegracaoFenvaVex.Contrato> _Contratos;

            private bool _AereoConsolidacao;

            /// <summary>
            /// Tickets is List&lt;dynamic&gt;, so its entries have no fixed shape.
            /// </summary>
            private List<dynamic> _Tickets;

            private bool _TemReserva;

            /// <summary>
            /// Transfers is typed and starts null, like every other list on the root.
            /// </summary>
            private List<IntegracaoFenvaVex.Transfer> _Transfers;

            /// <summary>
            /// Pax is a single string, not a list, and it is not built from Pessoas.
            /// </summary>
            private string _Pax;

            private double _ValorPago;

            private IntegracaoFenvaVex.Alteracoes _Alteracoes;

            private bool _Simplificado;

            /// <summary>
            /// ValorMkpTaxa, TaxaTotal, TaxaTotalMkp, ValorTotal and TarifaTotal are separate
            /// doubles. PagoComTaxaMkp is a flag that no value here depends on.
            /// </summary>
            private double _ValorMkpTaxa;

            private double _TaxaTotal;

            private double _TaxaTotalMkp;

            private bool _PagoComTaxaMkp;

            private double _ValorTotal;

            private double _TarifaTotal;

            private int _Id;

            /// <summary>
            /// PacoteReservas is another list that is null until assigned, and no element's
            /// ReservaId is set from this Id.
            /// </summary>
            private List<IntegracaoFenvaVex.PacoteReserva> _PacoteReservas;

            /// <summary>
            /// Erros starts null, so Add on it throws NullReferenceException until a list is
            /// assigned.
            /// </summary>
            private List<dynamic> _Erros;

            public int? AgenciaId
            {
                get
                {
                    return this._AgenciaId;
                }
                set
                {
                    this._AgenciaId = value;
                }
            }

            public IntegracaoFenvaVex.Agencia Agencia
            {
                get
                {
                    return this._Agencia;
                }
                set
                {
                    this._Agencia = value;
                }
            }

            public dynamic GrupoEconomicoId
            {
                get
                {
                    return this._GrupoEconomicoId;
                }
                set
                {
                    this._GrupoEconomicoId = value;
                }
            }

            public int? ConsultorId
            {
                get
                {
                    return this._ConsultorId;
                }
                set
                {
                    this._ConsultorId = value;
                }
            }

            public IntegracaoFenvaVex.Consultor Consultor
            {
                get
                {
                    return this._Consultor;
                }
                set
                {
                    this._Consultor = value;
                }
            }

            public bool Quitada
            {
                get
                {
                    return this._Quitada;
                }
                set
                {
                    this._Quitada = value;
                }
            }

            public int? AgenteId
            {
                get
                {
                    return this._AgenteId;
                }
                set
                {
                    this._AgenteId = value;
                }
            }

            public IntegracaoFenvaVex.Agente Agente
            {
                get
                {
                    return this._Agente;
                }
                set
                {
                    this._Agente = value;
                }
            }

            public int? Status
            {
                get
                {
                    return this._Status;
                }
                set
                {
                    this._Status = value;
                }
            }

            public string StatusDesc
            {
                get
                {
                    return this._StatusDesc;
                }
                set
                {
                    this._StatusDesc = value;
                }
            }

            public int? MoedaId
            {
                get
                {
                    return this._MoedaId;
                }
                set
                {
                    this._MoedaId = value;
                }
            }

            public int? ClienteId
            {
                get
                {
                    return this._ClienteId;
                }
                set
                {
                    this._ClienteId = value;
                }
            }

            public double ValorTotalPago
            {
                get
                {
                    return this._ValorTotalPago;
                }
                set
                {
                    this._ValorTotalPago = value;
                }
            }

            public double? ValorDescontoComissao
            {
                get
                {
                    return this._ValorDescontoComissao;
                }
                set
                {
                    this._ValorDescontoComissao = value;
                }
            }

            public double ValorTotalComJuros
            {
                get
                {
                    return this._ValorTotalComJuros;
                }
                set
                {
                    this._ValorTotalComJuros = value;
                }
            }

            public double? ValorOver
            {
                get
                {
                    return this._ValorOver;
                }
                set
                {
                    this._ValorOver = value;
                }
            }

            public DateTime? DataPagamento
            {
                get
                {
                    return this._DataPagamento;
                }
                set
                {
                    this._DataPagamento = value;
                }
            }

            /// <summary>
            /// The getter returns the live list, so a caller that adds a payment changes this
            /// reservation without touching ValorTotalPago.
            /// </summary>
            public List<IntegracaoFenvaVex.Pagamento> Pagamentos
            {
                get
                {
                    return this._Pagamentos;
                }
                set
                {
                    this._Pagamentos = value;
                }
            }

            public List<IntegracaoFenvaVex.Hotel> Hoteis
            {
                get
                {
                    return this._Hoteis;
                }
                set
                {
                    this._Hoteis = value;
                }
            }

            public bool ReservaApi
            {
                get
                {
                    return this._ReservaApi;
                }
                set
                {
                    this._ReservaApi = value;
                }
            }

            public List<IntegracaoFenvaVex.Pessoa> Pessoas
            {
                get
                {
                    return this._Pessoas;
                }
                set
                {
                    this._Pessoas = value;
                }
            }

            public List<IntegracaoFenvaVex.Servico> Servicos
            {
                get
                {
                    return this._Servicos;
                }
                set
                {
                    this._Servicos = value;
                }
            }

            public List<IntegracaoFenvaVex.Aereo> Aereos
            {
                get
                {
                    return this._Aereos;
                }
                set
                {
                    this._Aereos = value;
                }
            }

            public List<Carros> Carros
            {
                get
                {
                    return this._Carros;
                }
                set
                {
                    this._Carros = value;
                }
            }

            public List<IntegracaoFenvaVex.Seguro> Seguros
            {
                get
                {
                    return this._Seguros;
                }
                set
                {
                    this._Seguros = value;
                }
            }

            public List<Circuitos> Circuitos
            {
                get
                {
                    return this._Circuitos;
                }
                set
                {
                    this._Circuitos = value;
                }
            }

            public List<BetoCarrero> BetoCarreroIngressos
            {
                get
                {
                    return this._BetoCarreroIngressos;
                }
                set
                {
                    this._BetoCarreroIngressos = value;
                }
            }

            public List<IntegracaoFenvaVex.Desconto> Descontos
            {
                get
                {
                    return this._Descontos;
                }
                set
                {
                    this._Descontos = value;
                }
            }

            public double ValorDesconto
            {
                get
                {
                    return this._ValorDesconto;
                }
                set
                {
                    this._ValorDesconto = value;
                }
            }

            public List<IntegracaoFenvaVex.OfflineProduto> OfflineProdutos
            {
                get
                {
                    return this._OfflineProdutos;
                }
                set
                {
                    this._OfflineProdutos = value;
                }
            }

            public List<IntegracaoFenvaVex.Contrato> Contratos
            {
                get
                {
                    return this._Contratos;
                }
                set
                {
                    this._Contratos = value;
                }
            }

            public bool AereoConsolidacao
            {
                get
                {
                    return this._AereoConsolidacao;
                }
                set
                {
                    this._AereoConsolidacao = value;
                }
            }

            public List<dynamic> Tickets
            {
                get
                {
                    return this._Tickets;
                }
                set
                {
                    this._Tickets = value;
                }
            }

            public bool TemReserva
            {
                get
                {
                    return this._TemReserva;
                }
                set
                {
                    this._TemReserva = value;
                }
            }

            public List<IntegracaoFenvaVex.Transfer> Transfers
            {
                get
                {
                    return this._Transfers;
                }
                set
                {
                    this._Transfers = value;
                }
            }

            public string Pax
            {
                get
                {
                    return this._Pax;
                }
                set
                {
                    this._Pax = value;
                }
            }

            public double ValorPago
            {
                get
                {
                    return this._ValorPago;
                }
                set
                {
                    this._ValorPago = value;
                }
            }

            public IntegracaoFenvaVex.Alteracoes Alteracoes
            {
                get
                {
                    return this._Alteracoes;
                }
                set
                {
                    this._Alteracoes = value;
                }
            }

            public bool Simplificado
            {
                get
                {
                    return this._Simplificado;
                }
                set
                {
                    this._Simplificado = value;
                }
            }

            public double ValorMkpTaxa
            {
                get
                {
                    return this._ValorMkpTaxa;
                }
                set
                {
                    this._ValorMkpTaxa = value;
                }
            }

            public double TaxaTotal
            {
                get
                {
                    return this._TaxaTotal;
                }
                set
                {
                    this._TaxaTotal = value;
                }
            }

            public double TaxaTotalMkp
            {
                get
                {
                    return this._TaxaTotalMkp;
                }
                set
                {
                    this._TaxaTotalMkp = value;
                }
            }

            public bool PagoComTaxaMkp
            {
                get
                {
                    return this._PagoComTaxaMkp;
                }
                set
                {
                    this._PagoComTaxaMkp = value;
                }
            }

            /// <summary>
            /// Setting ValorTotal does not validate it against TarifaTotal, TaxaTotal or any list.
            /// </summary>
            public double ValorTotal
            {
                get
                {
                    return this._ValorTotal;
                }
                set
                {
                    this._ValorTotal = value;
                }
            }

            public double TarifaTotal
            {
                get
                {
                    return this._TarifaTotal;
                }
                set
                {
                    this._TarifaTotal = value;
                }
            }

            public int Id
            {
                get
                {
                    return this._Id;
                }
                set
                {
                    this._Id = value;
                }
            }

            public List<IntegracaoFenvaVex.PacoteReserva> PacoteReservas
            {
                get
                {
                    return this._PacoteReservas;
                }
                set
                {
                    this._PacoteReservas = value;
                }
            }

            public List<dynamic> Erros
            {
                get
                {
                    return this._Erros;
                }
                set
                {
                    this._Erros = value;
                }
            }
        }

        /// <summary>
        /// ListaReservas wraps exactly one Reservas object, not a collection, and that object is
        /// null until assigned.
        /// </summary>
        public class ListaReservas
        {
            private IntegracaoFenvaVex.Reservas _Reservas;

            public IntegracaoFenvaVex.Reservas Reservas
            {
                get
                {
                    return this._Reservas;
                }
                set
                {
                    this._Reservas = value;
                }
            }
        }

        /// <summary>
        /// Reservas pairs a nullable reservation id with a payment date. Id can be null, but
        /// DataPagamento is non-nullable and reads DateTime.MinValue when it is not set.
        /// </summary>
        public class Reservas
        {
            private int? _Id;

            private DateTime _DataPagamento;

            /// <summary>
            /// A null Id and an Id of 0 are distinct here, unlike the int Id on the entity classes.
            /// </summary>
            public int? Id
            {
                get
                {
                    return this._Id;
                }
                set
                {
                    this._Id = value;
                }
            }

            public DateTime DataPagamento
            {
                get
                {
                    return this._DataPagamento;
                }
                set
                {
                    this._DataPagamento = value;
                }
            }
        }
        /// <summary>
        /// ParametrosManuais carries a reservation number, a date range, a sale number, an import
        /// type, a unit, an issuer, an environment, a company and an integrator in one object. It
        /// has no methods and checks none of these values.
        /// </summary>
        public class ParametrosManuais
        {
            /// <summary>
            /// Reserva is an int here, unlike the dynamic Reserva members on Contrato,
            /// PacoteReserva and PaxPagante.
            /// </summary>
            private int _Reserva;
            /// <summary>
            /// DataInicial and DataFinal are non-nullable and never compared, so a range with
            /// DataInicial after DataFinal is stored as given, and an unset end reads
            /// DateTime.MinValue.
            /// </summary>
            private DateTime _DataInicial;
            private DateTime _DataFinal;
            /// <summary>
            /// Venda, Unidade and Emissor default to 0 when they are never set.
            /// </summary>
            private int _Venda;
            /// <summary>
            /// TipoImportacao is free text, and no set of allowed values is defined here.
            /// </summary>
            private string _TipoImportacao;
            private int _Unidade;
            private int _Emissor;
            /// <summary>
            /// The ambiente property is lower-case. Newtonsoft.Json matches property names without
            /// regard to case when reading, but it writes the name as declared, so output uses
            /// ambiente.
            /// </summary>
            private string _ambiente;
            /// <summary>
            /// Empresa and Integrador are plain strings that start null.
            /// </summary>
            private string _Empresa;
            private string _Integrador;

            public int Reserva
            {
                get
                {
                    return this._Reserva;
                }
                set
                {
                    this._Reserva = value;
                }
            }
            public DateTime DataInicial
            {
                get
                {
                    return this._DataInicial;
                }
                set
                {
                    this._DataInicial = value;
                }
            }
            public DateTime DataFinal
            {
                get
                {
                    return this._DataFinal;
                }
                set
                {
                    this._DataFinal = value;
                }
            }
            public int Venda
            {
                get
                {
                    return this._Venda;
                }
                set
                {
                    this._Venda = value;
                }
            }
            public string TipoImportacao
            {
                get
                {
                    return this._TipoImportacao;
                }
                set
                {
                    this._TipoImportacao = value;
                }
            }
            public int Unidade
            {
                get
                {
                    return this._Unidade;
                }
                set
                {
                    this._Unidade = value;
                }
            }
            public int Emissor
            {
                get
                {
                    return this._Emissor;
                }
                set
                {
                    this._Emissor = value;
                }
            }
            public string ambiente
            {
                get
                {
                    return this._ambiente;
                }
                set
                {
                    this._ambiente = value;
                }
            }
            public string Empresa
            {
                get
                {
                    return this._Empresa;
                }
                set
                {
                    this._Empresa = value;
                }
            }
            public string Integrador
            {
                get
                {
                    return this._Integrador;
                }
                set
                {
                    this._Integrador = value;
                }
            }
        }

        /// <summary>
        /// Retorno bundles a numeric status code, a message and a sale number. StatusCode is a
        /// plain int, so nothing limits it to HTTP codes, and an unset value reads 0.
        /// </summary>
        public class Retorno
        {
            private int _StatusCode;
            /// <summary>
            /// Menssagem keeps that spelling, so serialized output uses Menssagem as its key.
            /// </summary>
            private string _Menssagem;
            /// <summary>
            /// Venda defaults to 0 when no sale number is set.
            /// </summary>
            private int _Venda;

            public int StatusCode
            {
                get
                {
                    return this._StatusCode;
                }
                set
                {
                    this._StatusCode = value;
                }
            }
            public string Menssagem
            {
                get
                {
                    return this._Menssagem;
                }
                set
                {
                    this._Menssagem = value;
                }
            }
            public int Venda
            {
                get
                {
                    return this._Venda;
                }
                set
                {
                    this._Venda = value;
                }
            }
        }

        /// <summary>
        /// Juros holds two doubles named juros and taxas, and nothing here combines them.
        /// </summary>
        public class Juros
        {
            private double _juros;
            private double _taxas;

            /// <summary>
            /// With lower-case property names, C# code writes x.juros, and a serializer that keeps
            /// declared names emits juros and taxas.
            /// </summary>
            public double juros
            {
                get
                {
                    return this._juros;
                }
                set
                {
                    this._juros = value;
                }
            }
            public double taxas
            {
                get
                {
                    return this._taxas;
                }
                set
                {
                    this._taxas = value;
                }
            }
        }
    }
}
