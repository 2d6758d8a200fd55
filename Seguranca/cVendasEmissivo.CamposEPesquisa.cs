/*
 * Builds SQL text for searching and ordering sales. ObterOrdenacao turns an integer code into an
 * ORDER BY clause. ObterPesquisasPorTipo turns a filter type plus search text into an AND
 * condition, written into one of several ref strings. EscaparSql doubles single quotes in any user
 * text placed inside a quoted literal. The search parameters are passed by ref and may be
 * rewritten, so the caller sees the normalized filter type and text. The rest is plain data:
 * classes of zero-initialized amounts, and VendaEmissivoAPI, a sale object with items, passengers
 * and payments.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;

namespace Seguranca
{
    public partial class cVendasEmissivo : cGeradorSql
    {


        /// <summary>
        /// Codes 0 through 8 each give a clause with a leading space, so it can be appended
        /// straight onto a query. Any other code gives an empty string, which leaves the query
        /// unordered. The struct is taken by ref but never modified.
        /// </summary>
        private static string ObterOrdenacao(ref ParametrosOrdenacao f)
        {
            string ordenacao;

            switch (f.ordenacao)
            {
                case 0:
                    ordenacao = " order by  dsSobrenome ";
                    break;

                case 1:
                    ordenacao = " order by  dsBilheteLocInicial   ";
                    break;

                case 2:
                    ordenacao = " order by  dslocalizadorhotel ";
                    break;

                case 3:
                    ordenacao = " order by  FORNECEDOR  ";
                    break;

                case 4:
                    ordenacao = " order by  cliente ";
                    break;

                case 5:
                    ordenacao = " order by  nImportadorVenda ";
                    break;

                case 6:
                    ordenacao = " order by  idvenda asc";
                    break;

                case 7:
                    ordenacao = " order by  dDataEmissao asc ";
                    break;

                case 8:
                    // NULL in nsituacaoprocessada is treated as 1, so those rows sort together
                    // with rows holding 1; rows with the same value are then ordered by emission
                    // date.
                    ordenacao = " order by  ISNULL(nsituacaoprocessada, 1), dDataEmissao asc ";
                    break;

                default:
                    ordenacao = "";
                    break;
            }

            return ordenacao;
        }

        /// <summary>
        /// A null value becomes an empty string, and each single quote is doubled so the text stays
        /// inside its SQL literal; for example O'Neil becomes O''Neil.
        /// </summary>
        private static string EscaparSql(string valor)
        {
            return (valor ?? "").Replace("'", "''");
        }

        /// <summary>
        /// Sets at most one of the ref outputs, chosen by f.tipoFiltro after the normalization
        /// below; every other output keeps whatever the caller passed in. Most fragments start with
        /// " AND " so they can be appended to an existing WHERE clause. idVenda is the exception:
        /// it receives a bare number. An unrecognized filter type changes no output.
        /// </summary>
        private static void ObterPesquisasPorTipo(
            ref string nomePax, 
            ref string ticket, 
            ref string localizador,
            ref string bilhete, 
            ref string fornecedor, 
            ref string cliente, 
            ref string localizadorPortal,
            ref string idVenda, 
            ref ParametrosPesquisa f)
        {
            string sobrenome = "";
            
            string nome = "";
            

            // An empty sale-number search is redirected to the name/surname filter. With empty
            // text that case yields an empty condition, so no filter is added.
            if(f.tipoFiltro == "numvenda" && string.IsNullOrEmpty(f.textoPesquisa)) 
            {
                f.tipoFiltro = "nomesobrenome";
            }
            else if (f.tipoFiltro == "nomepax" && f.textoPesquisa.Contains('/'))
            {
                // Contains('/') guarantees that Split returns at least two parts, so index 1
                // always exists; any parts after the second are ignored. For example " Ana / Silva
                // " becomes "Ana/Silva", and the filter switches to exact matching.
                var nomeCompleto = f.textoPesquisa.Split('/');
                sobrenome = nomeCompleto[1];
                nome = nomeCompleto[0];

                f.textoPesquisa = nome.Trim() + "/" + sobrenome.Trim();
                f.tipoFiltro = "nomesobrenome";
            }

            switch (f.tipoFiltro)
            {
                case "nomesobrenome":
                    // Compares the whole search text with the row's surname, a slash and then the
                    // name, with NULL columns read as empty. This is an exact equality, not a
                    // LIKE.
                    nomePax = f.textoPesquisa != "" ? string.Format(" AND ( {0}) ", $"((ISNULL(vp.dsSobrenome,'')+'/'+ISNULL(vp.dsNome,''))='{EscaparSql(f.textoPesquisa)}')") : "";
                    break;

                case "nomepax":
                    // Substring match. A row qualifies if either the first name or the surname
                    // contains the text.
                    nomePax = f.textoPesquisa != "" ? $" AND (vp.dsNome\tlike '%{EscaparSql(f.textoPesquisa)}%' OR vp.dsSobrenome like '%{EscaparSql(f.textoPesquisa)}%' ) " : "";
                    break;

                case "eticket":
                    ticket = f.textoPesquisa != "" ? " AND vp.dsBilheteLocInicial = " + string.Format("'{0}'", EscaparSql(f.textoPesquisa)) : "";
                    break;

                case "localizadordofornecedor":

                    // A localizadorPortais value of 1 requires an exact match on the hotel
                    // locator; any other value uses a contains match. In both branches the text is
                    // trimmed before escaping.
                    if (f.localizadorPortais == 1)
                        localizador = " AND vi.dslocalizadorhotel = " + $"'{EscaparSql(f.textoPesquisa.Trim())}' ";
                    else
                        localizador = " AND vi.dslocalizadorhotel LIKE " + $"'%{EscaparSql(f.textoPesquisa.Trim())}%' ";

                    break;

                case "bilhete":
                    // Trim runs after escaping. Doubling quotes adds no whitespace, so the result
                    // is the same as trimming first.
                    bilhete = " AND vp.dsBilheteLocInicial = " + $"'{EscaparSql(f.textoPesquisa).Trim()}' ";
                    break;

                case "nomedofornecedor":
                    // The supplier and client filters build the same test on pe.dsRazao. They
                    // differ only in which ref output receives the fragment.
                    fornecedor = $" AND pe.dsRazao  LIKE '%{EscaparSql(f.textoPesquisa)}%' ";
                    break;

                case "nomedocliente":
                    cliente = $" AND pe.dsRazao   LIKE '%{EscaparSql(f.textoPesquisa)}%' ";
                    break;

                case "localizadorportal":
                    // The text is quoted as a string literal even though the ordering code 5 and
                    // the API type treat this importer value as a column of its own.
                    localizadorPortal = " AND vi.nImportadorVenda  = " + $"'{EscaparSql(f.textoPesquisa)}' ";
                    break;

                case "numvenda":

                    // Unlike the other cases, this writes a plain integer string for the caller to
                    // use. Text that is not numeric, or too large for int, gives "0". For example
                    // " 123 " gives "123", while "12a" gives "0".
                    int numeroPesquisa;

                    if (!int.TryParse(f.textoPesquisa.Trim(), out numeroPesquisa))
                    {
                        idVenda = "0";
                        return;
                    }

                    idVenda = numeroPesquisa.ToString();

                    return;
            }
        }


        /// <summary>
        /// Six decimal amounts, all starting at zero. Each one appears twice, with and without the
        /// MO suffix.
        /// </summary>
        public class CamposNetFornecedor {
            public decimal NCOMISSAOEMPRESAMO = 0;
            public decimal NTOTALNETMO = 0;
            public decimal NTARIFANETMO = 0;
            public decimal NCOMISSAOEMPRESA = 0;
            public decimal NTOTALNET = 0;
            public decimal NTARIFANET = 0;
        }
       
        /// <summary>
        /// Decimal amounts in the same paired form, with and without MO, plus two integer counts,
        /// NNOITES and NPAX. Every field starts at zero.
        /// </summary>
        public class CamposTotalItemEmissivo {
            public decimal NTOTALITEM = 0;
            public decimal NTOTALITEMMO = 0;
            public decimal NADICEXTRASLUCROMO = 0;
            public decimal NADICEXTRASLUCRO = 0;
            public decimal NOUTROSMO = 0;
            public decimal NOUTROS = 0;
            public decimal NVALORIRRFMO = 0;
            public decimal NVALORIRRF = 0;
            public decimal NTARIFA = 0;
            public decimal NTARIFAMO = 0;
            public int NNOITES = 0;
            public int NPAX = 0;
            public decimal NPAGODIRETO = 0;
            public decimal NPAGODIRETOMO = 0;
            public decimal NPAGOOUTROS = 0;
            public decimal NPAGOOUTROSMO = 0;
            public decimal NETCLIENTE = 0;
            public decimal NETCLIENTEMO = 0;
            public decimal NVALORIOFMO = 0;
            public decimal NVALORIOF = 0;
        }
        
        /// <summary>
        /// Three pairs of decimal amounts, with and without MO, all initialized to zero.
        /// </summary>
        public class CamposNetCliente {
            public decimal NCOMISSAOREPASSEMO = 0;
            public decimal NCOMISSAOREPASSE = 0;
            public decimal NRAVMO = 0;
            public decimal NRAV = 0;
            public decimal NADICEXTRASLUCROMO = 0;
            public decimal NADICEXTRASLUCRO = 0;
        }

        /// <summary>
        /// Carries the ordering code that ObterOrdenacao reads. Only the values 0 through 8 produce
        /// a clause.
        /// </summary>
        private struct ParametrosOrdenacao
        {
            public int ordenacao;
        }

        /// <summary>
        /// tipoFiltro is compared with exact lower-case literals, so the match is case-sensitive.
        /// textoPesquisa may be rewritten by ObterPesquisasPorTipo. localizadorPortais is read only
        /// by the supplier-locator filter.
        /// </summary>
        private struct ParametrosPesquisa
        {
            public string tipoFiltro;

            public string textoPesquisa;

            public int localizadorPortais;
        }



    }



    /// <summary>
    /// A flat sale record. The Atributo flags mark codVenda with IsPk and most id fields with IsFk,
    /// while idVenda carries no flag. The three lists hold the sale's items, passengers and
    /// payments.
    /// </summary>
    public class VendaEmissivoAPI
    {

        /// <summary>
        /// codVenda is the only property flagged IsPk.
        /// </summary>
        [Atributo(IsPk = true)]
        public int codVenda { get; set; }

        /// <summary>
        /// No Atributo flag here, so this id is neither the key nor a foreign key in the attribute
        /// metadata.
        /// </summary>
        public int idVenda { get; set; }


        [Atributo(IsFk = true)]
        public int idAgente { get; set; }


        [Atributo(IsFk = true)]
        public int idbanco { get; set; }


        [Atributo(IsFk = true)]
        public int idCartaoTerceiro { get; set; }


        [Atributo(IsFk = true)]
        public int idCentroCusto { get; set; }


        [Atributo(IsFk = true)]
        public int idchegadaitem { get; set; }


        [Atributo(IsFk = true)]
        public int idCliente { get; set; }


        [Atributo(IsFk = true)]
        public int idComercial { get; set; }


        [Atributo(IsFk = true)]
        public int idEmissor { get; set; }


        [Atributo(IsFk = true)]
        public int idEmpresa { get; set; }


        [Atributo(IsFk = true)]
        public int idfinanceira { get; set; }


        [Atributo(IsFk = true)]
        public int idHotel { get; set; }


        [Atributo(IsFk = true)]
        public int idIdioma { get; set; }


        [Atributo(IsFk = true)]
        public int idLancamentoItem { get; set; }


        [Atributo(IsFk = true)]
        public int idLocalChegada { get; set; }


        [Atributo(IsFk = true)]
        public int idLocalSaida { get; set; }


        [Atributo(IsFk = true)]
        public int idMoeda { get; set; }


        [Atributo(IsFk = true)]
        public int IdPacote { get; set; }


        [Atributo(IsFk = true)]
        public int idPromotor { get; set; }


        [Atributo(IsFk = true)]
        public int idsaidaitem { get; set; }


        [Atributo(IsFk = true)]
        public int idTipoQuarto { get; set; }


        [Atributo(IsFk = true)]
        public int idTipoReserva { get; set; }


        [Atributo(IsFk = true)]
        public int idTipoTurismo { get; set; }


        [Atributo(IsFk = true)]
        public int idTransporteChegada { get; set; }


        [Atributo(IsFk = true)]
        public int idTransporteSaida { get; set; }

        public string aeroportoChegadaVenda { get; set; }

        public string aeroportoSaidaVenda { get; set; }

        /// <summary>
        /// Arrival, check, accounting and departure dates are nullable. The emission, payment and
        /// due dates below are not nullable, so they default to DateTime.MinValue when unset.
        /// </summary>
        public DateTime? dDataChegada { get; set; }

        public DateTime? dDataConferenciaFP { get; set; }

        public DateTime? dDataContabil { get; set; }

        public DateTime dDataEmissao { get; set; }

        public DateTime dDataPagamentoEmissor { get; set; }

        public DateTime? dDataSaida { get; set; }

        public string dsAlterou { get; set; }

        public string dsAutorizouPrejuizo { get; set; }

        public string dsCobrarTaxaCliente { get; set; }

        public string dsGerouRecibo { get; set; }

        public string dsHoraChegada { get; set; }

        public string dsHoraSaida { get; set; }

        public string dsIncluiu { get; set; }

        public string dsliberadaalteracao { get; set; }

        public string dsLiberouCredito { get; set; }

        public string dsNomePax { get; set; }

        public string dsObsCredito { get; set; }

        public string dsObservacoes1 { get; set; }

        public string dsObservacoes2 { get; set; }

        public string dsObservacoes3 { get; set; }

        public string dsSolicitante { get; set; }

        public string dsEmailSolicitante { get; set; }

        public string dsTransporteChegada { get; set; }

        public string dsTransporteSaida { get; set; }

        public string dsUsuarioConferioFP { get; set; }

        public DateTime dVencimentoRepasse { get; set; }

        public DateTime dVencimentoUnico { get; set; }

        public int flImportado { get; set; }

        public int nAdt { get; set; }

        public decimal nCambio { get; set; }

        public decimal nCambioCartao { get; set; }

        public decimal nCambioDinheiro { get; set; }

        public int nChd { get; set; }

        public int nColo { get; set; }

        public int nContaRecDinheiro { get; set; }

        public decimal nCreditoAutorizado { get; set; }

        public decimal nDescontoAutorizado { get; set; }

        public string nFileCliente { get; set; }

        /// <summary>
        /// String form of the importer value. It is a separate property from NIMPORTADORVENDA
        /// further down, which is an int; C# treats names that differ only in case as distinct
        /// members.
        /// </summary>
        public string nImportadorVenda { get; set; }

        public int nMidade { get; set; }

        public int nNotaFiscal { get; set; }

        public int nNumeroNF { get; set; }

        public decimal nPagoCartaoCccf { get; set; }

        public decimal nPagoCartaoLoja { get; set; }

        public decimal nPagoCartaoLojaMo { get; set; }

        public decimal nPagoChequesPre { get; set; }

        public decimal nPagoCreditoLoja { get; set; }

        public decimal nPagoDinheiro { get; set; }

        public decimal nPagoDinheiroMoeda { get; set; }

        public decimal nPagoFinanceira { get; set; }

        public int nParcelasCartaoTerceiro { get; set; }

        public int nparcelasCredLoja { get; set; }

        public decimal nPerAntecVenda { get; set; }

        public int nProcessaPrejuizo { get; set; }

        public int nrfatura { get; set; }

        public int nrfaturabonus { get; set; }

        public int nSistema { get; set; }

        public int nsituaca_bkp { get; set; }

        public int nSituacao { get; set; }

        public int nSituacaoProcessada { get; set; }

        public decimal nTotalAntecCCEmpresa { get; set; }

        public decimal nTotaldaVenda { get; set; }

        public decimal nTotalTaxasCCEmpresa { get; set; }

        public decimal nValorImposto { get; set; }

        public decimal nValorIRRF { get; set; }

        public decimal nValorNetQuarto { get; set; }

        public decimal nValorQuarto { get; set; }

        public decimal nValorRepasse { get; set; }

        public string vPortalImportador { get; set; }

        public decimal TOTALEXTRA { get; set; }

        public int nDiaVencimento { get; set; }

        public int idUsuario { get; set; }

        public DateTime dtHora { get; set; }

        public int FREE { get; set; }

        public decimal nPerImposto { get; set; }

        public decimal nPerDesconto { get; set; }

        public decimal nPerMarkup { get; set; }

        public decimal nPerRepasse { get; set; }

        public decimal vlValorPacote { get; set; }

        public int idOcupacaoPacote { get; set; }

        public int idTipoQuartoPacote { get; set; }

        public int idMoedaPacote { get; set; }

        public string dsOpcaoPacote { get; set; }

        public int flprospectar { get; set; }

        public int idLeadsPdvGeral { get; set; }

        /// <summary>
        /// Integer counterpart of nImportadorVenda. The two properties are independent, and neither
        /// is derived from the other in this class.
        /// </summary>
        public int NIMPORTADORVENDA { get; set; }

        /// <summary>
        /// The list properties have no initializer here, so they stay null until assigned.
        /// </summary>
        public List<cVendaItensEmissivo> ItensVenda { get; set; }

        public List<cVendaPax> Pax { get; set; }

        public List<cCartoesDaVenda> Pagamentos { get; set; }

        public string erro { get; set; }
    }
}
