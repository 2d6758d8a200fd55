/*
 * Defines the data shapes that ImportacaoReceptivo uses to exchange reservation data with outside
 * services, plus one e-mail check and a group of shared static values. Paged affiliate lists are
 * held as ListaAfiliados, whose data entries nest a user, products with their integration records,
 * and approved payments. Webhook payloads are held as ReservaAfiliadosWebHook: a reservation
 * header, items carrying tariffs, and payments carrying card details. CardContado wraps a DadosOS
 * service-order payload, and ResponseCardBitrix holds a success flag, deal and contact ids and a
 * message. The static fields under METODOS belong to the class rather than an instance, so every
 * caller in the process reads and writes the same values.
 */
using Seguranca;
using System;
using System.Collections.Generic;

namespace API.Model
{
    public partial class ImportacaoReceptivo : cSessionControl
    {
        #region Integraçoes 

        public class Integracoes
        {
            /// <summary>
            /// Holds only the localizer, while Integraco below carries the full integration record
            /// that includes the same field.
            /// </summary>
            public string vc_limber_localizador { get; set; }
        }

        /// <summary>
        /// Every field here is typed string, ids, flags and timestamps included, so a reader that
        /// needs numbers or dates must parse them. ProdutoAfiliados holds a list of these in
        /// reserva_integracoes.
        /// </summary>
        public class Integraco
        {
            public string sr_id { get; set; }
            public string it_reserva { get; set; }
            public string it_reserva_produto { get; set; }
            public string it_limber_integrado { get; set; }
            public string vc_limber_localizador { get; set; }
            public string vc_limber_status_venda { get; set; }
            public string created_at { get; set; }
            public string updated_at { get; set; }
        }
        #endregion

        #region os SERVICES PARA AFILIADOS
        /// <summary>
        /// Returns true only when the text is non-empty, parses as a mail address, and is exactly
        /// the bare address with nothing around it.
        /// </summary>
        public static bool IsValidEmail(string email)
        {
            try
            {
                if (string.IsNullOrEmpty(email))
                {
                    return false;
                }

                // MailAddress throws FormatException on malformed text, and the catch below turns
                // that into false.
                var addr = new System.Net.Mail.MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                // The catch has no filter, so any exception from the parse becomes false instead
                // of reaching the caller.
                return false;
            }
        }
        /// <summary>
        /// valor and valorNet are decimal. justificativa is a reference type and stays null unless
        /// it is assigned.
        /// </summary>
        public class Paxs
        {
            public string tpPax { get; set; }
            public int quantidade { get; set; }
            public decimal valor { get; set; }
            public decimal valorNet { get; set; }
            public List<string> justificativa { get; set; }
            public string tipoTarifa { get; set; }
        }
        public class UsuarioAfiliados
        {
            public string vc_nome { get; set; }
            /// <summary>
            /// This code is an int here, a string in Fornecedor, and an int named
            /// vc_cod_back_office in Afiliado, so copying it between these types needs a
            /// conversion.
            /// </summary>
            public int vc_codigo_backoffice { get; set; }
        }


        public class PaxAfiliados
        {
            public string vc_tarifario { get; set; }
            public string vc_descritivo { get; set; }
            public int it_quantidade { get; set; }
            public int it_quantidade_pax { get; set; }
            public decimal vc_valor { get; set; }
            public string vc_tipo { get; set; }
        }

        public class Fornecedor
        {
            public string vc_codigo_backoffice { get; set; }
        }
        /// <summary>
        /// IProduto is a concrete class, not an interface, so it is created with new. it_fornecedor
        /// is nullable, which lets a missing supplier id stay null instead of becoming 0.
        /// </summary>
        public class IProduto
        {
            public string vc_codigo_back_office { get; set; }
            public string vc_codigo_back_office_combo { get; set; }
            public int? it_fornecedor { get; set; }
            public string vc_nome { get; set; }
            public Fornecedor fornecedor { get; set; }
        }

        public class ProdutoAfiliados
        {
            public int sr_id { get; set; }
            public int it_reserva { get; set; }
            /// <summary>
            /// it_produto is nullable, so a missing product id is null, whereas a missing
            /// it_reserva defaults to 0.
            /// </summary>
            public int? it_produto { get; set; }
            public string dt_atividade { get; set; }
            public string vc_numero_reserva { get; set; }
            public int it_status { get; set; }
            public string vc_codigo_voucher { get; set; }

            public DateTime created_at { get; set; }
            public DateTime updated_at { get; set; }
            public string tx_observacoes { get; set; }
            public int it_id_hotel { get; set; }
            public string vc_nome_hotel { get; set; }
            /// <summary>
            /// Typed object, so the value is kept in whatever shape it was sent: with Json.NET that
            /// is a JToken, which must be inspected before use.
            /// </summary>
            public object itens { get; set; }
            public IProduto produto { get; set; }
            /// <summary>
            /// Integration records for this product, in the all-string form of Integraco.
            /// </summary>
            public List<Integraco> reserva_integracoes { get; set; }
        }

        public class PagamentoAfiliados
        {
            public int sr_id { get; set; }
            public int it_reserva { get; set; }
            public string vc_metodo { get; set; }
            public string vc_bandeira { get; set; }
            public string vc_identificador { get; set; }
            public string vc_autorizacao { get; set; }
            public string vc_nsu { get; set; }
            /// <summary>
            /// The amount is decimal and the installment count an int. Both default to 0 when they
            /// are absent.
            /// </summary>
            public decimal de_valor { get; set; }
            public int it_parcelas { get; set; }
            public int it_status { get; set; }
            public string created_at { get; set; }
            public string updated_at { get; set; }
        }

        public class Afiliado
        {
            public int vc_cod_back_office { get; set; }
        }

        public class ReservaAfiliados
        {
            public int sr_id { get; set; }
            public string dt_reserva { get; set; }
            public int it_afiliado { get; set; }
            public int it_usuario { get; set; }
            public string vc_nome_titular { get; set; }
            public string vc_documento_titular { get; set; }
            public string vc_tipo_documento { get; set; }
            public string vc_telefone_titular { get; set; }
            public string vc_email_titular { get; set; }
            public string vc_local_da_hospedagem { get; set; }
            public string tx_consideracoes { get; set; }
            public string vc_os { get; set; }
            /// <summary>
            /// The total, paid and balance amounts are three independent decimals, and nothing in
            /// this type computes de_saldo from the other two.
            /// </summary>
            public decimal de_total_reserva { get; set; }
            public decimal de_total_pago { get; set; }
            public decimal de_saldo { get; set; }
            public int it_status { get; set; }
            public string codigo_checkout { get; set; }
            public string tipo_de_turismo { get; set; }
            public int it_aceite { get; set; }
            public string idioma { get; set; }
            public string pacote_grupo { get; set; }
            public DateTime created_at { get; set; }
            public DateTime updated_at { get; set; }
            public UsuarioAfiliados usuario { get; set; }
            public List<PagamentoAfiliados> pagamentos_aprovados { get; set; }
            public List<ProdutoAfiliados> produtos { get; set; }
            public Afiliado afiliado { get; set; }
        }

        /// <summary>
        /// Pairs one page of ReservaAfiliados in data with paging counters and URLs. Unset counters
        /// stay 0.
        /// </summary>
        public class ListaAfiliados
        {
            public int current_page { get; set; }
            public List<ReservaAfiliados> data { get; set; }
            public string first_page_url { get; set; }
            public int from { get; set; }
            public int last_page { get; set; }
            public string last_page_url { get; set; }
            public string next_page_url { get; set; }
            public string path { get; set; }
            public int per_page { get; set; }
            public object prev_page_url { get; set; }
            public int to { get; set; }
            public int total { get; set; }
        }
        #endregion

        #region Bitrix Service
        public class ResponseCardBitrix
        {
            public bool success { get; set; }
            public int deal_id { get; set; }
            public int contact_id { get; set; }
            public string message { get; set; }
        }

        public class CardContado
        {
            public DadosOS OrdemServico { get; set; }
        }

        /// <summary>
        /// DataIN and DataOUT are nullable, but DataEmissao is not, so an unset issue date holds
        /// DateTime.MinValue rather than null.
        /// </summary>
        public class DadosOS
        {
            public int idVenda { get; set; }
            public DateTime DataEmissao { get; set; }
            public string Cliente { get; set; }
            public DateTime? DataIN { get; set; }
            public DateTime? DataOUT { get; set; }
            public int idFilial { get; set; }
            public string Filial { get; set; }
            public int idUnidadeOperacional { get; set; }
            public string UnidadeOperacional { get; set; }
            public string Idioma { get; set; }
            public string CidadeDestino { get; set; }
            /// <summary>
            /// Contato carries its own idVenda, which is set separately from DadosOS.idVenda.
            /// </summary>
            public DadosContato Contato { get; set; }
        }

        public class DadosContato
        {
            public int idVenda { get; set; }
            public string NomePax { get; set; }
            public string Telefone { get; set; }
            public string Email { get; set; }
        }
        #endregion

        #region WebHook Afiliados 

        /// <summary>
        /// Root of the webhook payload. A section missing from the payload stays null, so RESERVA,
        /// ITENS and PAGAMENTOS must each be checked before use.
        /// </summary>
        public class ReservaAfiliadosWebHook
        {
            public ReservaAF RESERVA { get; set; }
            public List<ItemAfiliados> ITENS { get; set; }
            public List<PagamentoAfiliadosWB> PAGAMENTOS { get; set; }
        }
        public class ReservaAF
        {
            public int ID_RESERVA { get; set; }
            public int TITULAR_ID { get; set; }
            /// <summary>
            /// Typed object, so the value keeps whatever JSON kind was sent and may be null.
            /// </summary>
            public object COD_OS_BRIVERIX { get; set; }
            public string TITULAR_NOME { get; set; }
            public string TITULAR_SOBRENOME { get; set; }
            public string TITULAR_TIPO_DOC { get; set; }
            public string TITULAR_DOC_NUMERO { get; set; }
            public string TITULAR_TELEFONE { get; set; }
            public string TITULAR_EMAIL { get; set; }
            public string STATUS { get; set; }
            public int ORIGEM { get; set; }
            public int CLIENTE_COD_BRIVERIX { get; set; }
            public string CLIENTE_NOME { get; set; }
            public int HOSPEDAGEM_ID { get; set; }
            public string HOSPEDAGEM_NOME { get; set; }
            /// <summary>
            /// Amounts here are double, while ReservaAfiliados uses decimal. Moving them across
            /// needs an explicit cast, for example (decimal)VLR_TOTAL, which turns 0.1 into 0.1m.
            /// </summary>
            public double VLR_TOTAL { get; set; }
            public double VLR_PAGO { get; set; }
            public double VLR_SALDO { get; set; }
            /// <summary>
            /// Object for the same reason as COD_OS_BRIVERIX. The value may be a JValue of any JSON
            /// kind or null.
            /// </summary>
            public object COD_BACKOFFICE { get; set; }
            public DateTime CRIADO_EM { get; set; }
            public DateTime ATUALIZADO_EM { get; set; }
            public int USUARIO_INTER_ID { get; set; }
            public string USUARIO_INTERNO_NOME { get; set; }
            public int USUARIO_COD_BRIVERIX { get; set; }
        }

        public class ItemAfiliados
        {
            public int RESERVA_ITEM_ID { get; set; }
            public int ITEM_ID { get; set; }
            public string ITEM_NOME { get; set; }
            public string ITEM_TIPO { get; set; }
            public int FORNECEDOR_ID { get; set; }
            public string FORNECEDOR_NOME { get; set; }
            public int FORNECEDOR_COD_BRIVERIX { get; set; }
            public string ITEM_DATA_SERVICO { get; set; }
            public string ITEM_STATUS { get; set; }
            public string COD_ID_PARCEIRO { get; set; }
            public int COD_ID_PARCEIRO_BRIVERIX { get; set; }
            public int CLIENTE_COD_BRIVERIX { get; set; }
            public DateTime ITEM_CRIADO_EM { get; set; }
            public DateTime ITEM_ATUALIZADO_EM { get; set; }
            public string COD_OS_BRIVERIX_ITEM { get; set; }
            /// <summary>
            /// The only lower-case name in this type. Json.NET matches property names
            /// case-insensitively by default, so the casing does not change how the field binds.
            /// </summary>
            public string cod_voucher_reserva_briverix_item { get; set; }
            public int COD_BRIVERIX_ITEM { get; set; }
            /// <summary>
            /// Tariff lines for this item. The list is null if the payload has none.
            /// </summary>
            public List<TarifaAF> TARIFAS { get; set; }
        }

        public class PagamentoAfiliadosWB
        {
            public int ID { get; set; }
            public int ID_RESERVAS { get; set; }
            public string TIPO { get; set; }
            public double VALOR { get; set; }
            public string STATUS { get; set; }
            public DateTime CRIADO_EM { get; set; }
            public DateTime ATUALIZADO_EM { get; set; }
            public CartaoCredito CARTAO_CREDITO { get; set; }
        }

        public class CartaoCredito
        {
            public string MERCHANT_ORDER_ID { get; set; }
            public string CARTAO_NUMERO { get; set; }
            public string CARTAO_BANDEIRA { get; set; }
            public string CARTAO_VALIDADE { get; set; }
            public string CARTAO_NOME { get; set; }
            public string CARTAO_MOEDA { get; set; }
            public double CARTAO_VALOR { get; set; }
            public int CARTAO_PARCELAS { get; set; }
            public string TID { get; set; }
            public string PROOF_OF_SALE { get; set; }
            public string AUTH { get; set; }
            /// <summary>
            /// The card STATUS is an int, while PagamentoAfiliadosWB.STATUS is a string, so the two
            /// cannot be compared directly.
            /// </summary>
            public int STATUS { get; set; }
        }


        public class TarifaAF
        {
            public string NOME { get; set; }
            public string DESCRICAO { get; set; }
            public int QUANTIDADE { get; set; }
            /// <summary>
            /// The unit price is decimal but PRECO_TOTAL is double. For example, QUANTIDADE 3 times
            /// 12.50m gives 37.50m, which needs a cast before it can be compared with PRECO_TOTAL.
            /// </summary>
            public decimal PRECO_UNITARIO { get; set; }
            public double PRECO_TOTAL { get; set; }
            public string TIPO_PRODUTO { get; set; }
            public string TIPO_PAX { get; set; }
            /// <summary>
            /// Nullable, so a missing commission stays null and is kept apart from an explicit 0.
            /// </summary>
            public double? COMISSAO_AFILIADO { get; set; }
            /// <summary>
            /// Nullable, so a missing tariff type id is null rather than 0.
            /// </summary>
            public int? TIPO_TARIFA_BRIVERIX_ID { get; set; }
            public string CRIADO_EM { get; set; }
        }

        #endregion
        #region METODOS 
        /// <summary>
        /// Static, so one value is shared by every instance and every concurrent caller. Each
        /// reader sees the last value written anywhere in the process, starting from 0.
        /// </summary>
        static decimal pagamentoDiretoFornecedor = 0;

        static decimal descontoPromocional = 0;

        /// <summary>
        /// The literal 0.00M has scale 2, so until it is reassigned the value prints as "0.00" and
        /// not "0".
        /// </summary>
        static decimal SaldoCartao = 0.00M;

        /// <summary>
        /// Like SaldoCartao, this is shared process-wide and starts at 0.00M with two decimal
        /// places.
        /// </summary>
        static decimal TotalCartao = 0.00M;

        /// <summary>
        /// An int shared by the whole class, starting at 0 until some caller assigns it.
        /// </summary>
        static int Hotel = 0;

        /// <summary>
        /// The two commission categories are separate static ints. Both start at 0 and are shared
        /// by every caller.
        /// </summary>
        static int ComissaoCategoria = 0;
        static int ComissaoCategoriaExterna = 0;
        #endregion
    }


}
