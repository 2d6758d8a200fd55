/*
 * Looks up a tariff for a single service or for a combo package through the Seguranca tariff
 * classes, and turns an empty lookup into an exception. Every failure inside the lookup is
 * rethrown as one exception whose message starts with "#Erro ao buscar Tarifa: ". Beside those two
 * private helpers sit many plain data classes for reservations, insurance, agencies, agents,
 * payments, currencies and places. These classes hold properties only and no logic, and most of
 * them carry an Erros list, an Id and often an Alteracoes audit block. The partial class also
 * declares private static fields; because they are static, every caller of the class shares them
 * and their values persist from one call to the next.
 */
using Seguranca;
using System;
using System.Collections.Generic;
using static Seguranca.cTarifarios;

namespace API.Model
{
    public static partial class IntegracaoFenvaVex
    {
        /// <summary>
        /// Gets the combo tariff for a package. It passes the adult and child counts, the transfer
        /// type, the service date and the caller's category to BuscarTarifarioCombo, then builds
        /// one TarifaItem from the rows with MontarTarifa. Unlike BuscarTarifaPorServico, it does
        /// not look up a category but takes CategServico as given.
        /// </summary>
        private static TarifaItem BuscarTarifaComboPorServico(int ADT, int CHD, int idTipoTransfer, int idPacoteServico, int idMoedaItem, string DataServico, string CategServico)
        {
            List<Dictionary<string, string>> TarifasDispon = new List<Dictionary<string, string>>();

            TarifaItem tarifa;

            // Combo lookups go through cTarifariosItensCombo, while single-service lookups use
            // cTarifarios; both expose a MontarTarifa that turns the returned rows into a
            // TarifaItem.
            cTarifariosItensCombo cTarifarios = new cTarifariosItensCombo();

            try
            {
                // The four zeros after CHD sit in the same positions where BuscarTarifaPorServico
                // passes idHotel, idZona, idBairro and TAXA. The trailing 0, 1 and true match that
                // call as well.
                var resultado = cTarifarios.BuscarTarifarioCombo(ADT, CHD, 0, 0, 0, 0, DataServico, 0, idTipoTransfer, 1, idPacoteServico, CategServico, true);

                // An empty result is turned into an exception so that MontarTarifa never receives
                // zero rows. For example, package 57 with no rows raises "Tarifa NÃO ENCONTRADA
                // Combo: 57".
                if (resultado.Count == 0)
                {
                    throw new Exception(string.Format("Tarifa NÃO ENCONTRADA Combo: {0}", idPacoteServico));
                }

                tarifa = cTarifarios.MontarTarifa(resultado);
            }
            catch (Exception ex)
            {
                // Any exception, including the not-found one above, is replaced by a new Exception
                // carrying only the prefixed text. The example above reaches the caller as "#Erro
                // ao buscar Tarifa: Tarifa NÃO ENCONTRADA Combo: 57".
                throw new Exception("#Erro ao buscar Tarifa: " + ex.Message);
            }

            // This line is reached only when both the lookup and MontarTarifa completed without
            // throwing.
            return tarifa;
        }

        /// <summary>
        /// Gets the tariff for one service in two steps. It first loads the service to learn its
        /// category, then searches the tariff table with that category. On success it also hands
        /// the category back to the caller through the ref dsCateg.
        /// </summary>
        private static TarifaItem BuscarTarifaPorServico(int ADT, int CHD, int idTipoTransfer, int idServico, int idMoedaItem, string DataServico, ref string dsCateg)
        {
            List<Dictionary<string, string>> TarifasDispon = new List<Dictionary<string, string>>();

            TarifaItem tarifa;

            cTarifarios cTarifarios = new cTarifarios();

            try
            {
                // Only idTipoTransfer 1 gives "REGULAR"; any other value, such as 0 or 2, gives
                // "PRIVATIVO". This string is used only for the ADT adjustment and the not-found
                // message, while the raw idTipoTransfer is what goes to BuscarTarifario.
                var TipoTarifa = idTipoTransfer == 1 ? "REGULAR" : "PRIVATIVO";
                // Hotel, zone, neighbourhood and TAXA are all fixed at zero, so the lookup is not
                // narrowed by any of them.
                var idHotel = 0;
                var idZona = 0;
                var idBairro = 0;
                var TAXA = 0;

                // Because TAXA is 0, the adult count comes out unchanged for both types. For
                // example, ADT 3 with a private transfer gives 3 + 0 = 3.
                ADT = TipoTarifa == "PRIVATIVO" ? ADT + TAXA : ADT;

                cServicos oServigo;
                using (oServigo = new cServicos())
                {
                    // The service row is selected by idservico and loaded. Its dsCateg is read
                    // after the using block, both as the lookup category and as the value returned
                    // through ref.
                    oServigo.addWhere("idservico", idServico);
                    oServigo.CarregarObj();
                }

                // This call mirrors the combo lookup, but the category comes from the loaded
                // service and not from the caller.
                var resultado = cTarifarios.BuscarTarifario(ADT, CHD, idHotel, idZona, idBairro, TAXA, DataServico, 0, idTipoTransfer, 1, idServico, oServigo.dsCateg, true);

                if (resultado.Count == 0)
                {
                    // For example, idTipoTransfer 1 and service 10 with no rows raise "Tarifa NÃO
                    // ENCONTRADA Tipo: REGULAR Serviço: 10", which the catch below then prefixes.
                    throw new Exception(string.Format("Tarifa NÃO ENCONTRADA Tipo: {0} Serviço: {1}", TipoTarifa, idServico));
                }

                tarifa = cTarifarios.MontarTarifa(resultado);

                // The ref is set only after MontarTarifa succeeds. If any earlier step throws, the
                // caller's variable keeps whatever value it had before the call.
                dsCateg = oServigo.dsCateg;
            }
            catch (Exception ex)
            {
                // The wrapping works as in the combo method: only the message text reaches the
                // caller, with the "#Erro ao buscar Tarifa: " prefix added.
                throw new Exception("#Erro ao buscar Tarifa: " + ex.Message);
            }

            return tarifa;
        }


        /// <summary>
        /// Holds just a numeric localizador.
        /// </summary>
        public class Reserva
        {
            public int localizador { get; set; }
        }

        /// <summary>
        /// Carries a single Message string.
        /// </summary>
        public class RetornoFenvaVex
        {
            public string Message { get; set; }
        }

        /// <summary>
        /// Being private, this type is visible only inside IntegracaoFenvaVex. It has the same
        /// fields as MoedaPagamento except the Erros list.
        /// </summary>
        private class MoedaVenda
        {
            public string Nome { get; set; }
            public string Simbolo { get; set; }
            public string Sigla { get; set; }
            public int? Id { get; set; }
        }

        /// <summary>
        /// Insurance booking record. It holds trip dates, destination, Adt/Chd/Snr traveller
        /// counts, a status code with its description, and amounts in three currencies: net,
        /// listagem and fechamento. Each currency has its own object, value and Id, plus IRRF and
        /// IOF amounts. Many members are typed as object, so any value can be stored in them.
        /// </summary>
        public class Seguro
        {
            public DateTime Partida { get; set; }
            public DateTime Retorno { get; set; }
            public int DestinoCodigo { get; set; }
            public string DestinoNome { get; set; }
            public int Adt { get; set; }
            public int Chd { get; set; }
            public int Snr { get; set; }
            public string Fornecedor { get; set; }
            public int WebServiceId { get; set; }
            /// <summary>
            /// Both the WebService object and WebServiceId are kept; nothing here sets one from the
            /// other, so they can disagree if only one is filled in. The same holds for MoedaNet,
            /// MoedaListagem and MoedaFechamento and their Ids.
            /// </summary>
            public WebService WebService { get; set; }
            public int Status { get; set; }
            public string StatusDesc { get; set; }
            public string Codigo { get; set; }
            public string TarifaCodigo { get; set; }
            public string Nome { get; set; }
            public string Modalidade { get; set; }
            public string LocalizadorIntegrador { get; set; }
            public string ReferenciaInterna { get; set; }
            public string Vouchers { get; set; }
            public string CodigoInterno { get; set; }
            public string MoedaCodigo { get; set; }
            public object CodigoCliente { get; set; }
            public bool Deletado { get; set; }
            public object DeletadoPor { get; set; }
            public object DeletadoEm { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public object JustificativaAlteracao { get; set; }
            public MoedaNet MoedaNet { get; set; }
            public double ValorNet { get; set; }
            public double Taxa { get; set; }
            public bool Multiplica { get; set; }
            public double ValorVenda { get; set; }
            public object Markup { get; set; }
            public object Markdown { get; set; }
            /// <summary>
            /// DataReserva and PrazoCancelamento are nullable, so an unset value is null. The
            /// non-nullable Partida and Retorno default to DateTime.MinValue instead.
            /// </summary>
            public DateTime? DataReserva { get; set; }
            public object DataCancelamento { get; set; }
            public object DataPagamento { get; set; }
            public object PoliticaCancelamento { get; set; }
            public int MoedaNetId { get; set; }
            public object TaxaId { get; set; }
            public int MarkupId { get; set; }
            public object MarkdownId { get; set; }
            public object Reserva { get; set; }
            public int ReservaId { get; set; }
            public object VoucherKey { get; set; }
            public object VoucherValidacao { get; set; }
            public DateTime? PrazoCancelamento { get; set; }
            public object VoucherLogo { get; set; }
            /// <summary>
            /// IRRF and IOF each come in three amounts that follow the three currencies used by
            /// ValorNet, ValorListagem and ValorFechamento.
            /// </summary>
            public double ValorIRRF { get; set; }
            public double ValorIRRFListagem { get; set; }
            public double ValorIRRFFechamento { get; set; }
            public MoedaListagem MoedaListagem { get; set; }
            public double ValorListagem { get; set; }
            public int MoedaListagemId { get; set; }
            public MoedaFechamento MoedaFechamento { get; set; }
            public double ValorFechamento { get; set; }
            public int MoedaFechamentoId { get; set; }
            public double ValorIOF { get; set; }
            public double ValorIOFListagem { get; set; }
            public double ValorIOFFechamento { get; set; }
            public object ListaDetalhes { get; set; }
            public int Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// Audit block shared by many classes here. Its timestamps are nullable, so missing dates
        /// stay null rather than becoming year 1.
        /// </summary>
        public class Alteracoes
        {
            public string CriadoPor { get; set; }
            public string AlteradoPor { get; set; }
            public DateTime? CriadoEm { get; set; }
            public DateTime? AlteradoEm { get; set; }
        }

        /// <summary>
        /// The currency type referenced by Empresa. MoedaListagem and MoedaFechamento have the same
        /// fields but are separate types.
        /// </summary>
        public class MoedaPagamento
        {
            public string Nome { get; set; }
            public string Simbolo { get; set; }
            public string Sigla { get; set; }
            public int? Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// Company record with its registration numbers, contacts, logos, address and payment
        /// currency. The payment currency is held both as an object and as a nullable Id.
        /// </summary>
        public class Empresa
        {
            public string RazaoSocial { get; set; }
            public string NomeFantasia { get; set; }
            public string CNPJ { get; set; }
            public string InscricaoEstadual { get; set; }
            public string InscricaoMunicipal { get; set; }
            public string Telefone { get; set; }
            public string EmailPadrao { get; set; }
            public string EmailFinanceiro { get; set; }
            public string WebSite { get; set; }
            public string LogoIntranet { get; set; }
            public string LogoInternet { get; set; }
            public string DescricaoEmergencia { get; set; }
            public bool Visivel { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public List<object> Agencias { get; set; }
            public string Cep { get; set; }
            public string Logradouro { get; set; }
            public string Numero { get; set; }
            public string Complemento { get; set; }
            public string Bairro { get; set; }
            public int? CidadeId { get; set; }
            public MoedaPagamento MoedaPagamento { get; set; }
            public int? MoedaPagamentoId { get; set; }
            public string ConfiguracoesAdicionais { get; set; }
            public bool Internacional { get; set; }
            public int? Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// Settings for one web service entry: URL, credentials, a nullable Timeout, a Producao
        /// flag, and a set of booleans named after product kinds. It also has many optional codes
        /// such as PseudoCityCode and ISOCurrency, which are stored as plain strings.
        /// </summary>
        public class WebService
        {
            public string Descricao { get; set; }
            public string Sigla { get; set; }
            public string SiglaInterna { get; set; }
            public int? IdErp { get; set; }
            public string Url { get; set; }
            public string Senha { get; set; }
            public int? TipoEmpresa { get; set; }
            public bool Producao { get; set; }
            public int? Timeout { get; set; }
            public bool TemSubFornecedor { get; set; }
            public bool AereoOperacao { get; set; }
            public bool TemIRRF { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public List<object> Markups { get; set; }
            public bool Aereo { get; set; }
            public bool Hotel { get; set; }
            public bool Ingresso { get; set; }
            public bool Transfer { get; set; }
            public bool Carro { get; set; }
            public bool Seguro { get; set; }
            public bool Pagamento { get; set; }
            public bool Financiamento { get; set; }
            public string SenhaDecrypted { get; set; }
            public int? Id { get; set; }
            public List<object> Erros { get; set; }
            public string PortalID { get; set; }
            public string PortalSenha { get; set; }
            public string CodigoCorporativo { get; set; }
            public string EchoToken { get; set; }
            public string CodigoEscritorio { get; set; }
            public string OpcaoBusca { get; set; }
            public string Login { get; set; }
            public string AgentSine { get; set; }
            public string PseudoCityCode { get; set; }
            public string ISOCountry { get; set; }
            public string ISOCurrency { get; set; }
            public string AirportCode { get; set; }
            public string ERSP_UserID { get; set; }
            public string PortalSenhaDecrypted { get; set; }
            public string UrlAlternativa { get; set; }
            public string Token { get; set; }
        }

        /// <summary>
        /// Unlike most classes here, Markup keeps both Id and WebServiceId as strings. Code that
        /// matches them against the int? Ids elsewhere has to convert between the two.
        /// </summary>
        public class Markup
        {
            public string Descricao { get; set; }
            public double MarkupDireto { get; set; }
            public double MarkupInternacional { get; set; }
            public string WebServiceId { get; set; }
            public WebService WebService { get; set; }
            public string Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// Groups a list of Markup entries under one description. Agencia refers to it by both
        /// object and PerfilMarkupId.
        /// </summary>
        public class PerfilMarkup
        {
            public string Descricao { get; set; }
            public List<Markup> Markups { get; set; }
            public List<object> Agencias { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public int? Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// Agency record linked to an Empresa and a PerfilMarkup, each by object and by nullable
        /// Id. CodigoERP is a plain int, so an unset value reads as 0 rather than null.
        /// </summary>
        public class Agencia
        {
            public string RazaoSocial { get; set; }
            public string NomeFantasia { get; set; }
            public string CNPJ { get; set; }
            public string TelefonePrincipal { get; set; }
            public string Cep { get; set; }
            public string Logradouro { get; set; }
            public string Numero { get; set; }
            public string Bairro { get; set; }
            public int? CidadeId { get; set; }
            public string Email { get; set; }
            public int? EmpresaId { get; set; }
            public Empresa Empresa { get; set; }
            public int? ComercialId { get; set; }
            public double Meta { get; set; }
            public double Promotor { get; set; }
            public double Comissao { get; set; }
            public int? NumMaxParcelas { get; set; }
            public bool UsaOffline { get; set; }
            public int? PerfilMarkupId { get; set; }
            public PerfilMarkup PerfilMarkup { get; set; }
            public object GrupoEconomicoId { get; set; }
            public string Idioma { get; set; }
            public bool BonusAereo { get; set; }
            public int CodigoERP { get; set; }
            public bool ListaMoedaFornecedor { get; set; }
            public int? MoedaListagemId { get; set; }
            public bool LiberaVoucherAutomatico { get; set; }
            public bool AgenciaPadrao { get; set; }
            public int? Situacao { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public string Observacoes { get; set; }
            public string DadosBancarios { get; set; }
            public bool Internacional { get; set; }
            public int? Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// Consultor and Agente have nearly the same fields. Here the role flag is written as
        /// lowercase consultor, because C# does not allow a member to share its enclosing type's
        /// name. IdErp is a string here but an int? in Agente.
        /// </summary>
        public class Consultor
        {
            public string Nome { get; set; }
            public string Sobrenome { get; set; }
            public string Senha { get; set; }
            public string Email { get; set; }
            public string IdErp { get; set; }
            public DateTime? Validade { get; set; }
            public string Telefone { get; set; }
            public DateTime? DataNascimento { get; set; }
            public int? EmpresaId { get; set; }
            public double MetaVendaMensal { get; set; }
            public bool consultor { get; set; }
            public bool Agente { get; set; }
            public bool AgenteAdmin { get; set; }
            public bool FornecedorHotelServico { get; set; }
            public bool TrocarSenha { get; set; }
            public int? Tentativas { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public string Cep { get; set; }
            public string Logradouro { get; set; }
            public string Numero { get; set; }
            public string Complemento { get; set; }
            public string Bairro { get; set; }
            public int? CidadeId { get; set; }
            public bool UsaApi { get; set; }
            public int? Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// Mirrors Consultor. It adds Cpf and AtualizarDados, drops Complemento, and uses lowercase
        /// agente as its flag for the same naming reason.
        /// </summary>
        public class Agente
        {
            public string Nome { get; set; }
            public string Sobrenome { get; set; }
            public string Cpf { get; set; }
            public string Senha { get; set; }
            public string Email { get; set; }
            public DateTime? Validade { get; set; }
            public int? IdErp { get; set; }
            public string Telefone { get; set; }
            public DateTime? DataNascimento { get; set; }
            public int? EmpresaId { get; set; }
            public double MetaVendaMensal { get; set; }
            public bool Consultor { get; set; }
            public bool agente { get; set; }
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
        /// Condicoes is a List&lt;object&gt;, while each CondicaoPagamento points back to its
        /// FormaPagamento by object and by nullable Id.
        /// </summary>
        public class FormaPagamento
        {
            public string Descricao { get; set; }
            public double ValorMinimoParcela { get; set; }
            public int? TipoPagamento { get; set; }
            public bool Ativo { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public List<object> Condicoes { get; set; }
            public int? Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// A payment condition with a number of Parcelas, a maximum day count for the first
        /// instalment and a Coeficiente. No calculation with these values happens in this class.
        /// </summary>
        public class CondicaoPagamento
        {
            public string Descricao { get; set; }
            public int Parcelas { get; set; }
            public int MaxDiasPrimeiraParcela { get; set; }
            public double Coeficiente { get; set; }
            public bool Ativo { get; set; }
            public FormaPagamento FormaPagamento { get; set; }
            public int? FormaPagamentoId { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public int? Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// Financing request holding the applicant's personal, address, income and bank details
        /// together with the trip and amount data. DataPrimeiroVencimento is non-nullable, so it
        /// reads as 0001-01-01 until set.
        /// </summary>
        public class Financiamento
        {
            public int? ReservaPagamentoId { get; set; }
            public int? WebServiceId { get; set; }
            public int? ResponsavelId { get; set; }
            public int? ReservaId { get; set; }
            public bool Proprio { get; set; }
            public string Produto { get; set; }
            public double ValorTotal { get; set; }
            public double ValorEntrada { get; set; }
            public int? Parcelas { get; set; }
            public int? QuantidadePax { get; set; }
            public DateTime? DataEmbarque { get; set; }
            public int? Status { get; set; }
            public string StatusDesc { get; set; }
            public string Link { get; set; }
            public string Nome { get; set; }
            public string Sobrenome { get; set; }
            public string CPF { get; set; }
            public string RG { get; set; }
            public string OrgaoEmissor { get; set; }
            public DateTime? DataNascimento { get; set; }
            public string Email { get; set; }
            public string Celular { get; set; }
            public string TelefoneResidencial { get; set; }
            public string TelefoneComercial { get; set; }
            public string Ramal { get; set; }
            public string Profissao { get; set; }
            public int? ProfissaoCodigo { get; set; }
            public string ReferenciaComercial { get; set; }
            public string Cep { get; set; }
            public string Logradouro { get; set; }
            public string Numero { get; set; }
            public string Complemento { get; set; }
            public string Bairro { get; set; }
            public int? CidadeId { get; set; }
            public string CidadeDs { get; set; }
            public string EstadoDs { get; set; }
            public string EnderecoComercial { get; set; }
            public double Renda { get; set; }
            public string BancoNumero { get; set; }
            public string ClienteDesde { get; set; }
            public string AgenciaNumero { get; set; }
            public string AgenciaDigito { get; set; }
            public string ContaNumero { get; set; }
            public string ContaDigito { get; set; }
            public string AgenciaNome { get; set; }
            public string AgenciaEmail { get; set; }
            public string AgenciaTelefone { get; set; }
            public string CodigoInterno { get; set; }
            public DateTime DataPrimeiroVencimento { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public int? Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// Card and transaction details for a single card, despite the plural type name.
        /// DateTransacao is non-nullable and defaults to DateTime.MinValue.
        /// </summary>
        public class Cartoes
        {
            public int? ReservaPagamentoId { get; set; }
            public string Nome { get; set; }
            public string Numero { get; set; }
            public string DigitoVerificador { get; set; }
            public string DataValidade { get; set; }
            public string Bandeira { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public string WebServiceDesc { get; set; }
            public int? WebServiceId { get; set; }
            public string CodigoInterno { get; set; }
            public string CodigoPedido { get; set; }
            public string ExtrasIntegrador { get; set; }
            public string Transacao { get; set; }
            public DateTime DateTransacao { get; set; }
            public int? Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// Vencimento is stored as text and Valor as a double, so date handling is up to whoever
        /// reads it.
        /// </summary>
        public class Boleto
        {
            public int? ReservaPagamentoId { get; set; }
            public string LinhaDigitavel { get; set; }
            public int? Parcela { get; set; }
            public string Vencimento { get; set; }
            public double Valor { get; set; }
            public string Status { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public int? EmpresaId { get; set; }
            public int? WebServiceId { get; set; }
            public int? Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// Unlike the other payment types, ReservaId, ReservaPagamentoId and WebServiceId are
        /// non-nullable ints here, and ValorOriginal is a string rather than a number.
        /// </summary>
        public class PagamentoPix
        {
            public int ReservaId { get; set; }
            public int ReservaPagamentoId { get; set; }
            public object WebService { get; set; }
            public int WebServiceId { get; set; }
            public int Expiracao { get; set; }
            public string DevedorNome { get; set; }
            public string DevedorCpf { get; set; }
            public string ValorOriginal { get; set; }
            public string Chave { get; set; }
            public string SolicitacaoPagador { get; set; }
            public object Aprovador { get; set; }
            public object AprovadorId { get; set; }
            public string Status { get; set; }
            public DateTime Criacao { get; set; }
            public object Location { get; set; }
            public string Txid { get; set; }
            public object Revisao { get; set; }
            public string TextoImagemQRcode { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public object JustificativaAlteracao { get; set; }
            public bool Deletado { get; set; }
            public object DeletadoPor { get; set; }
            public object DeletadoEm { get; set; }
            public int Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// Payment record that aggregates Financiamentos, Cartoes, Boletos and PagamentoPixs. These
        /// list properties have no initializer, so they are null until assigned and must be checked
        /// before use. CondicaoPagamentoId is a plain int, even though the object beside it may be
        /// null.
        /// </summary>
        public class Pagamento
        {
            public double Valor { get; set; }
            public double Juros { get; set; }
            public double Taxas { get; set; }
            public string TipoDesc { get; set; }
            public PaxPagante PaxPagante { get; set; }
            public int? ReservaId { get; set; }
            public CondicaoPagamento CondicaoPagamento { get; set; }
            public int CondicaoPagamentoId { get; set; }
            public double SaldoPendente { get; set; }
            public double ValorComJuros { get; set; }
            public int? MoedaId { get; set; }
            public int? Status { get; set; }
            public int? TipoPagamento { get; set; }
            public int? Guid { get; set; }
            public List<Financiamento> Financiamentos { get; set; }
            public List<Cartoes> Cartoes { get; set; }
            public List<Boleto> Boletos { get; set; }
            public List<PagamentoPix> PagamentoPixs { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public int Id { get; set; }
            public string StatusDesc { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// Places form a chain Cidade → Estado → Pais. Estado itself has no Id property, so only
        /// Cidade.EstadoId identifies it.
        /// </summary>
        public class Cidade
        {
            public string Nome { get; set; }
            public Estado Estado { get; set; }
            public int? IdErp { get; set; }
            public bool MostraOpcaoBusca { get; set; }
            public int? EstadoId { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public int? Id { get; set; }
            public List<object> Erros { get; set; }
        }

        public class Estado
        {
            public string Nome { get; set; }
            public string Iata { get; set; }
            public int PaisId { get; set; }
            public Pais Pais { get; set; }
            public List<object> Erros { get; set; }
        }

        public class Pais
        {
            public string Nome { get; set; }
            public string Iata { get; set; }
            public int Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// The listagem currency used by Seguro. It has the same fields as MoedaFechamento and
        /// MoedaPagamento, but the types cannot be assigned to one another.
        /// </summary>
        public class MoedaListagem
        {
            public string Nome { get; set; }
            public string Simbolo { get; set; }
            public string Sigla { get; set; }
            public int? Id { get; set; }
            public List<object> Erros { get; set; }
        }

        public class MoedaFechamento
        {
            public string Nome { get; set; }
            public string Simbolo { get; set; }
            public string Sigla { get; set; }
            public int? Id { get; set; }
            public List<object> Erros { get; set; }
        }

        public partial class Quarto
        {
            /// <summary>
            /// Every Id and count here is nullable, so an unset quantity reads as null and not 0.
            /// </summary>
            public int? HotelId { get; set; }
            public int? ReservaId { get; set; }
            public string Descricao { get; set; }
            public string CodigoQuarto { get; set; }
            public string CodigoPensao { get; set; }
            public string DescricaoPensao { get; set; }
            public int? Quantidade { get; set; }
            public int? Disponivel { get; set; }
            public string Localizador { get; set; }
            public string SubFornecedor { get; set; }
        }

        /// <summary>
        /// Static state shared by the whole class. Any value written here stays visible to every
        /// later call, on any thread, until it is written again.
        /// </summary>
        private static decimal pagamentoDiretoFornecedor = 0;
        private static decimal descontoPromocional = 0;
        private static bool converterMoeda = false;
        private static int contratoVenda = 0;
        private static int _pagamentoId = 0;
        private static string statusContrato = "";
        private static int flreceptivo = 0;
        private static int ComissaoCategoria = 0;
        private static int ComissaoCategoriaExterna = 0;
        private static int TotalPaxReceptivo = 0;
        private static decimal PercentualPromotor = 0.0M;
        /// <summary>
        /// An array with a single entry, "FRT".
        /// </summary>
        private static string[] Empresas = { "FRT" };
        /// <summary>
        /// Parsing "0001-01-01" yields midnight on 1 January of year 1, the same value as
        /// DateTime.MinValue.
        /// </summary>
        private static DateTime DataVencimentoPromotor = Convert.ToDateTime("0001-01-01");
        private static decimal descontoPagamento = 0.00M;
        private static bool isComboReceptivo = false;
        private static int idComboReceptivo = 0;
        private static int promotor = 0;
        /// <summary>
        /// telefonePax starts as the string "0", not as an empty string.
        /// </summary>
        private static string telefonePax = "0";
        private static string NomeHotelTransfer = "";
        private static string AeroportoChegadaReceptivo = "";
        private static string AeroportoSaidaReceptivo = "";
        private static string Servidor = "";
        /// <summary>
        /// FornecedorAereoCiaValidadora is the only boolean in this group that starts as true; all
        /// the others start as false.
        /// </summary>
        private static bool FornecedorAereoCiaValidadora = true;
        private static string ConsolidadoraAereo = "";
        private static string nomePaxPrincipal = "";
        private static bool temPaxPrincipal = false;
        private static bool flDesconsiderarRepasseAdicionais = false;
        private static string EmailConsultor = "";
        private static bool TaxaAdicionada = false;
        private static bool valorTaxaUasa = false;
        private static bool MarkupTermometro = false;
        private static bool MarkupTaxaEmbarque = false;

        /// <summary>
        /// tipoValor starts as an empty string, like the other text fields in this group except
        /// telefonePax.
        /// </summary>
        private static string tipoValor = "";
    }
}
