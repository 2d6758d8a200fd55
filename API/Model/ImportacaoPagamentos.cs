/*
 * Polls a remote payment service for orders and records their card transactions against local
 * sales. ConsultaPagamentosTurpag reads the active service configuration, fetches one JSON page of
 * orders and returns every order through the ref parameter. In automatic mode it also builds
 * temp-table inserts from approved transactions so cCartoesDaVenda can return the ones not yet
 * imported. SalvarPagamentoTurpag then takes one order, finds its sale by cod_decolar and, for
 * each transaction, inserts a card record, updates the sale status and tags the sale items,
 * sharing the transaction of vendaItensReceptivoSalvar. The query routine throws on errors, while
 * the save routine logs and emails them.
 */
using RestSharp;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;


using Newtonsoft.Json;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;

namespace API.Model
{
    /// <summary>
    /// Holds only static routines and nested JSON types; nothing here uses instance state from
    /// cSessionControl.
    /// </summary>
    public class ImportacaoPagamentos : cSessionControl
    {
        //Rotina para de tempos em tempos verificar se existe algum pagamento novo para ser importado
        public static List<Dictionary<string, string>> ConsultaPagamentosTurpag(string TipoImportacao, ref List<InfoPagamento> pagamentos)
        {
            Email mail = new Email();
            //Verifica se está ativa a rotina
            cWS webService = new cWS();
            using (webService = new cWS())
            {
                // Selects the cWS row with sigla Turpag and flativo 1, whose dsurl, CodigoAcesso
                // and Token build the request URL below.
                webService.addWhere("dssigla", "Turpag");
                webService.addWhere("flativo", 1);
                webService.CarregarObj();
            }
            // The access code is appended straight after dsurl and the token follows as "&hash=",
            // so dsurl must already end in a query string ready to take the code.
            var client = new RestClient(webService.dsurl + webService.CodigoAcesso + "&hash=" + webService.Token);
            // A timeout of -1 makes the request wait with no time limit.
            client.Timeout = -1;
            var request = new RestRequest(Method.GET);
            IRestResponse response = client.Execute(request);
            if (!response.IsSuccessful)
            {
                throw new Exception(string.Format("#Erro: não foi importada por problemas no Sistema Turpag., código: {0}", response.StatusCode));
            }

            // Only the page from this single request is processed; total_registers, per_page and
            // pages are deserialized but never read.
            PaginaTurpag paginaTurpag = JsonConvert.DeserializeObject<PaginaTurpag>(response.Content); ;
            if (paginaTurpag.status != "success")
            {
                throw new Exception("#Erro. código: " + paginaTurpag.status);
            }
            // An empty order list is logged and thrown as an error, so the caller never gets an
            // empty result from this case.
            if (paginaTurpag.data.Count == 0)
            {
                funcoes.GravarErro("##Não foram encontrados Pagamentos Turpag");
                throw new Exception(string.Format("#Não foram encontrados pagamentos. código: {0}", HttpStatusCode.BadRequest));
            }
            // The caller receives every order, approved or not, before any filtering, and in any
            // import mode.
            pagamentos = paginaTurpag.data;
            //Gera o SQL da Stored Procedure
            List<Dictionary<string, string>> cartoes = new List<Dictionary<string, string>>();
            string pagamensot = "";
            // Only "Importação Automática" builds statements; any other type skips the query and
            // returns an empty list without throwing.
            if (TipoImportacao == "Importação Automática")
            {
                foreach (InfoPagamento pagamento in paginaTurpag.data)
                {
                    foreach (Transacoes transacao in pagamento.transacoes)
                    {
                        // The status is checked per order but one insert is written per
                        // transaction. For example, authorization A1 and NSU N1 give "insert into
                        // #temp_pagamentos (autorizacao, nsu) values ('A1', 'N1'); ", with null
                        // fields written as empty strings and single quotes doubled.
                        if (pagamento.ped_situacao_descr == "APROVADO")
                        {
                            pagamensot += "insert into #temp_pagamentos (autorizacao, nsu) values ('" +
                             (transacao.tra_autorizacao_arp ?? "").Replace("'", "''") + "', '" + (transacao.tra_nsu ?? "").Replace("'", "''") + "'); ";
                        }
                    }
                }
            }
            cCartoesDaVenda cartoesDaVenda = new cCartoesDaVenda();
            cartoes = new List<Dictionary<string, string>>();
            try
            {
                if (pagamensot.Length > 0)
                {
                    cartoes = cartoesDaVenda.SelecionaPagamentosTurpagNaoImportadas(pagamensot, TipoImportacao);
                }
            }
            catch (Exception)
            {
                // A failed query cancels the transaction and leaves cartoes empty, so automatic
                // mode then reports that there is nothing to import.
                cartoesDaVenda.cancelaTransacao();
            }
            // Manual mode may return an empty list, while automatic mode treats it as an error.
            if (!cartoes.Any() && TipoImportacao == "Importação Automática")
            {
                funcoes.GravarErro("#Não tem pagamentos Turpag para importar");
                throw new Exception(string.Format("#Não tem pagamentos Turpag para importar {0}", HttpStatusCode.BadRequest));
            }
            return cartoes;
        }


        /// <summary>
        /// Saves one order as card payment rows on its sale, with every write done in one
        /// transaction that is cancelled on any failure.
        /// </summary>
        public static void SalvarPagamentoTurpag(InfoPagamento Pagamento, string Localizador)
        {
            Dictionary<string, string> dadosPagamento = new Dictionary<string, string>();
            cVendaItensReceptivo vendaItensReceptivoSalvar = new cVendaItensReceptivo();
            // Shares the transaction of vendaItensReceptivoSalvar so the sale update commits or
            // rolls back together with the card rows.
            cVendasEmissivo vendasEmissivo = new cVendasEmissivo(vendaItensReceptivoSalvar.trasacao);
            var NumeroVenda = 0;
            try
            {
                // The trimmed cod_decolar finds the sale items, and idvenda is taken from the
                // first row.
                var itensDoPedido = vendaItensReceptivoSalvar.BuscaIdVendaDsFileCliente(Pagamento.cod_decolar.Trim());
                if (itensDoPedido.Count == 0)
                {
                    vendaItensReceptivoSalvar.cancelaTransacao();
                    funcoes.GravarErro("#Turpag- Venda não localizada. Cod:" + Pagamento.cod_decolar);
                    throw new Exception("Venda não localizada. Cod: " + Pagamento.cod_decolar);
                }
                NumeroVenda = Convert.ToInt32(itensDoPedido[0]["idvenda"]);
                foreach (Transacoes transacoes in Pagamento.transacoes)
                {
                    cCartoesDaVenda cCartoesDaVenda = new cCartoesDaVenda(vendaItensReceptivoSalvar.trasacao);
                    // Maps the card brand to a dictionary read below under the keys "onasys" and
                    // "agrupamento". An empty result aborts the whole order, including
                    // transactions already inserted.
                    dadosPagamento = funcoes.BuscarTipoPagamento(transacoes.ban_titulo);
                    if (!dadosPagamento.Any())
                    {
                        throw new Exception("Dados Pagamentos Nao encontrado: " + transacoes.ban_titulo + ", CodDecolar: " + Pagamento.cod_decolar);
                    }
                    
                    // Looks up the card fee by installment number and operator on its own
                    // connection, which is closed right after loading.
                    cTaxasJurosOperCC TaxasJurosOperCC = new cTaxasJurosOperCC();
                    TaxasJurosOperCC.addWhere("idparcela", transacoes.tra_parcela);
                    TaxasJurosOperCC.addWhere("idoperadora", dadosPagamento["onasys"]);
                    TaxasJurosOperCC.CarregarObj();
                    TaxasJurosOperCC.fechaConexao();

                    decimal ValorTaxaCartao = 0;
                    // The dot is swapped for a comma before conversion, to suit a culture that
                    // uses a comma as decimal separator.
                    decimal ValorLiquido = Convert.ToDecimal(transacoes.tra_valor.Replace(".", ","));
                    if (TaxasJurosOperCC.temregistro)
                    {
                        // Example: a value of 1000 with ntaxaoperacao 2.5 gives a fee of 25 and a
                        // net of 975. Without a rate row the net equals the gross amount.
                        ValorTaxaCartao = ValorLiquido * (TaxasJurosOperCC.ntaxaoperacao / 100);
                        ValorLiquido = ValorLiquido - ValorTaxaCartao;
                    }
                    // An empty agrupamento is stored as 0.
                    cCartoesDaVenda.idAgrupamentoPagamento = dadosPagamento["agrupamento"].Equals("") ? 0 : Convert.ToInt32(dadosPagamento["agrupamento"]);
                    cCartoesDaVenda.idMoeda = 1;
                    cCartoesDaVenda.IdOperadora = Convert.ToInt32(dadosPagamento["onasys"]);
                    cCartoesDaVenda.IdVenda = NumeroVenda;
                    cCartoesDaVenda.dDataEmissao = transacoes.data;
                    cCartoesDaVenda.dPrimeiroVcto = transacoes.data;
                    cCartoesDaVenda.nNumeroCartao = transacoes.tra_cartao_numero;
                    cCartoesDaVenda.dsAutorizacao = transacoes.tra_autorizacao_arp;
                    cCartoesDaVenda.nsu = transacoes.tra_nsu;
                    cCartoesDaVenda.dsTipo = "C";
                    cCartoesDaVenda.nCambio = 1;
                    cCartoesDaVenda.nNumParcelas = Convert.ToInt32(transacoes.tra_parcela);
                    cCartoesDaVenda.nTaxaAntecip = (decimal)Convert.ToDouble(TaxasJurosOperCC.ntaxaantecipacao);
                    cCartoesDaVenda.nTaxaCC = (decimal)Convert.ToDouble(TaxasJurosOperCC.ntaxaoperacao);
                    cCartoesDaVenda.nValorCartaoMO = (decimal)Convert.ToDouble(transacoes.tra_valor.Replace(".", ","));
                    cCartoesDaVenda.nValorCartao = cCartoesDaVenda.nValorCartaoMO;
                    cCartoesDaVenda.nValorLiquidoMO = (decimal)Convert.ToDouble(ValorLiquido);
                    cCartoesDaVenda.nValorLiquido = cCartoesDaVenda.nValorLiquidoMO;
                    cCartoesDaVenda.Operacao = "";
                    cCartoesDaVenda.tpConta = 1;

                    // Inserts the card row for this transaction before the sale is marked as
                    // processed.
                    cCartoesDaVenda.InsertObj(1, true);
                    vendasEmissivo.addWhere("idvenda", NumeroVenda);
                    // Clears the processed flag and sets nsituacao to 1, stamped with the time and
                    // "IMP. TURPAG".
                    vendasEmissivo.addCampo("nsituacaoprocessada", null, true);
                    vendasEmissivo.addCampo("nsituacao", 1, true);
                    vendasEmissivo.addCampo("dsAlterou ", DateTime.Now.ToString("dd/MM/yy HH:mm:ss") + " IMP. TURPAG", true);
                    vendasEmissivo.Update(1);
                    // Resets the where clauses and fields so the next transaction's update does
                    // not build on this one.
                    vendasEmissivo.AllClean();

                    cCartoesDaVenda.camposClean();
                    vendaItensReceptivoSalvar.addWhere("IDVENDA", NumeroVenda);
                    vendaItensReceptivoSalvar.CarregarObj();
                    // Tags the sale items with "TURPAG" plus cod_decolar, marking the sale as
                    // imported from this order.
                    vendaItensReceptivoSalvar.addCampo("nImportadorTurpag", "TURPAG" + Pagamento.cod_decolar, true);
                    vendaItensReceptivoSalvar.Update(1);
                }
                vendaItensReceptivoSalvar.AllClean();
            }
            catch (Exception e)
            {
                // Any error cancels the transaction, then is logged and emailed without being
                // rethrown, so the caller cannot see that the save failed.
                vendaItensReceptivoSalvar.cancelaTransacao();
                Email mail = new Email();
                funcoes.GravarErro(string.Format("#Turpag- Cod Decolar: {0} - {1}", Pagamento.cod_decolar, e));
                mail.EnviarAvisoDeErro("", string.Format("Cod Decolar: {0} - {1} ", Pagamento.cod_decolar, e));
            }
            // Runs on both paths, including after a cancel.
            vendaItensReceptivoSalvar.fechaTransacao();
        }

        /// <summary>
        /// One order from the JSON. ped_situacao_descr is compared with "APROVADO" and cod_decolar
        /// links the order to a local sale.
        /// </summary>
        public class InfoPagamento
        {
            public string ped_npedido { get; set; }
            public string data { get; set; }
            public string ped_situacao_descr { get; set; }
            public string ped_email { get; set; }
            public string ped_descricao { get; set; }
            public object ped_descricao_cobranca { get; set; }
            public string os { get; set; }
            public string cod_decolar { get; set; }
            public List<Transacoes> transacoes { get; set; }
        }

        /// <summary>
        /// Response envelope, where status must equal "success" and data holds the orders.
        /// </summary>
        public class PaginaTurpag
        {
            public string status { get; set; }
            public int total_registers { get; set; }
            public int per_page { get; set; }
            public int pages { get; set; }
            public List<InfoPagamento> data { get; set; }
        }

        /// <summary>
        /// One card transaction. tra_valor and tra_parcela arrive as strings and are converted only
        /// when saved.
        /// </summary>
        public class Transacoes
        {
            public DateTime data { get; set; }
            public string usu_nome { get; set; }
            public string ban_titulo { get; set; }
            public string tra_cartao_numero { get; set; }
            public string tra_cartao_nome { get; set; }
            public string tra_valor { get; set; }
            public string tra_parcela { get; set; }
            public string tra_tid { get; set; }
            public string tra_nsu { get; set; }
            public string tra_autorizacao_arp { get; set; }
            public string tra_mensagem { get; set; }
        }
    }
}
