/*
 * Builds and updates the financial title rows in the contas table, and related rows, for a sale
 * identified by idVenda. gerarContasPagoDinheiroVenda and gerarContasParcelasVenda insert one
 * contas row per cash payment, post-dated cheque amount or sale instalment. Each takes the next
 * instalment number to use and returns the next unused one, so a caller can chain them. The other
 * methods push sale-level data onto rows that already exist. All database work goes through this
 * object's transaction (trasacao) or the executaNaoQuery and executaQuerySqlListDynamic helpers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Seguranca
{
    public partial class cContas : cGeradorSql
    {
        /// <summary>
        /// Copies sale-level data onto the sale's existing contas and lancamentos rows. The data is
        /// the package, the earliest check-in and latest check-out over its items, and a
        /// "surname/name" lead passenger. The query wraps the three scalar subqueries in a one-row
        /// derived table and joins it to vendames, so there is one result row per vendames row of
        /// the sale. Only the first row is read, and with no vendames row dDados[0] throws.
        /// </summary>
        public void gerarUpdateUnidades(int idUnidade, int idVenda)
        {
            string sql = " select vm.idPacote, DataIn,DataOut,PaxPrincipal  from(\r\n  select  (select min(vi.ddatain)  from Vendaitens Vi where Vi.idvenda = {0} and vi.ddatain is not null) DataIn,\r\n  (select max(vi.ddataout) from Vendaitens Vi where Vi.idvenda = {1} and vi.ddataout is not null) DataOut,\r\n  (select top(1) dssobrenome + '/' + dsNome from VendaPax Vp where Vp.idvenda = {2}) as PaxPrincipal) as t \r\njoin vendames vm on vm.idvenda = {3} ";
            sql = string.Format(sql, idVenda, idVenda, idVenda, idVenda);
            List<Dictionary<string, dynamic>> dDados = this.executaQuerySqlListDynamic(sql, false, false);
            // Convert.ToString turns a null or DBNull passenger into an empty string. Single
            // quotes are doubled so a name such as O'Neil stays inside the SQL literal.
            string sqlUpdate = string.Format("update contas set  PaxPrincipal = '{0}' ", Convert.ToString((object)dDados[0]["PaxPrincipal"]).Replace("'", "''"));
            // A null date also converts to an empty string, so the DataIn or DataOut assignment is
            // left out and the stored value is kept. Dates are written as yyyy-MM-dd text.
            if (!string.IsNullOrEmpty(Convert.ToString(dDados[0]["DataIn"])))
                sqlUpdate += string.Format(", DataIn = '{0}' ", Convert.ToDateTime(dDados[0]["DataIn"]).ToString("yyyy-MM-dd"));
            if (!string.IsNullOrEmpty(Convert.ToString(dDados[0]["DataOut"])))
                sqlUpdate += string.Format(", DataOut = '{0}' ", Convert.ToDateTime(dDados[0]["DataOut"]).ToString("yyyy-MM-dd"));
            // Passenger and dates go only to rows whose idseqitens is null. The next two updates
            // touch every row of the sale.
            sqlUpdate += string.Format(" where idvenda = {0} and idseqitens is null  ", idVenda);
            this.executaNaoQuery(sqlUpdate, false);
            // idempresa and idunidade both receive idUnidade, and idservico receives the sale's
            // package id.
            sqlUpdate = string.Format("update contas set idservico = '{0}',idempresa = {1}, idunidade = {2}  ", dDados[0]["idPacote"], idUnidade, idUnidade);
            sqlUpdate += string.Format(" where idvenda = {0} ", idVenda);
            this.executaNaoQuery(sqlUpdate, false);
            sqlUpdate = string.Format("update lancamentos set idpacote = '{0}', idservico = '{1}',idempresa = {2}, idunidade = {3}  ", dDados[0]["idPacote"], dDados[0]["idPacote"], idUnidade, idUnidade);
            sqlUpdate += string.Format(" where idvenda = {0} ", idVenda);
            this.executaNaoQuery(sqlUpdate, false);
        }

        /// <summary>
        /// Only titles whose dsoperacao is RECEBERFATURADO or FATPAGARREPASSE get the new customer.
        /// gerarContasParcelasVenda writes RECEBERFATURADO on the rows it inserts.
        /// </summary>
        public void gerarUpdateClienteContas(int idCliente, int idVenda)
        {
            string sqlUpdate = "update contas set idcreddev = {0}  where idvenda = {1} and (dsoperacao  ='RECEBERFATURADO' or dsoperacao = 'FATPAGARREPASSE') ";
            sqlUpdate = string.Format(sqlUpdate, idCliente, idVenda);
            this.executaNaoQuery(sqlUpdate, false);
        }

        public void gerarUpdateVendaItensProcessada(int idVenda)
        {
            string sqlUpdate = "update vendaitens set processada = 1 where idvenda  = {0}  ";
            sqlUpdate = string.Format(sqlUpdate, idVenda);
            this.executaNaoQuery(sqlUpdate, false);
        }

        /// <summary>
        /// Inserts up to two receivable titles for an emissive sale that has no customer payments
        /// yet: one for the cash amount and one for the post-dated cheques. In any other case
        /// nothing is written and nrParcela comes back unchanged. It returns one past the last
        /// instalment number used.
        /// </summary>
        public int gerarContasPagoDinheiroVenda(cVendasEmissivo venda, int nrParcela, cParametrosContabeis param, int idUsuarioSession)
        {
            // The cash title depends on this parameter flag being 1. The cheque title does not
            // check it.
            bool gerarContasParcelaDinheiro = param.dsGerarContasPagoDinheiro == 1 ? true : false;
            if (getPagamentosCliente(venda.idVenda, 0, 1) == 0M && venda.nSistema == cVendasEmissivo.EMISSIVO)
            {
                // removeContasParcelas runs for the sale before any insert, and even when neither
                // amount is positive.
                this.removeContasParcelas(venda.idVenda);
                if (venda.nPagoDinheiro > 0M && gerarContasParcelaDinheiro)
                {
                    cContas objContaParcelaDinheiro = new cContas(this.trasacao);
                    objContaParcelaDinheiro.addCampo("idtitulo", venda.idVenda, true);
                    objContaParcelaDinheiro.addCampo("idvenda", venda.idVenda, true);
                    objContaParcelaDinheiro.addCampo("dsnfautorizacao", venda.nNotaFiscal, true);
                    objContaParcelaDinheiro.addCampo("dtemissao", venda.dDataEmissao, true);
                    objContaParcelaDinheiro.addCampo("dtvencimento", venda.dVencimentoUnico, true);
                    objContaParcelaDinheiro.addCampo("idmoeda", venda.idMoeda, true);
                    objContaParcelaDinheiro.addCampo("dsobservacao", venda.dsObsCredito, true);
                    objContaParcelaDinheiro.addCampo("idbanco", venda.idbanco, true);
                    objContaParcelaDinheiro.addCampo("idcreddev", venda.idCliente, true);
                    objContaParcelaDinheiro.addCampo("idservico", venda.IdPacote, true);
                    objContaParcelaDinheiro.addCampo("idunidade", venda.idEmpresa, true);
                    objContaParcelaDinheiro.addCampo("idempresa", venda.idEmpresa, true);
                    objContaParcelaDinheiro.addCampo("naberfech", 0, true);
                    objContaParcelaDinheiro.addCampo("tpconta", 1, true);
                    // tpconta 1 with idtptitulo 6 marks these rows apart from the instalment
                    // titles of gerarContasParcelasVenda, which use idtptitulo 1 or 2.
                    objContaParcelaDinheiro.addCampo("idtptitulo", 6, true);
                    objContaParcelaDinheiro.addCampo("vltitulo", venda.nPagoDinheiro, true);
                    objContaParcelaDinheiro.addCampo("vltitulomo", venda.nPagoDinheiro, true);
                    objContaParcelaDinheiro.addCampo("vlfatura", venda.nPagoDinheiro, true);
                    objContaParcelaDinheiro.addCampo("vlfaturamo", venda.nPagoDinheiro, true);
                    objContaParcelaDinheiro.addCampo("idcategoria", 1, true);
                    cTipoCategoria tipoCategoria = new cTipoCategoria(this.trasacao);
                    tipoCategoria.addWhere("idtpcategoria", 1);
                    // The title's idPartida is the accounting account of category 1. Without that
                    // category the method throws, and nothing is inserted for this title.
                    tipoCategoria.Carregar();
                    if (!tipoCategoria.temregistro)
                        throw new Exception("Não foi possível encontrar a conta contabil para a categoria 1");
                    objContaParcelaDinheiro.addCampo("idPartida", tipoCategoria.getValor("idcontacontabil"), true);
                    objContaParcelaDinheiro.addCampo("idcentrocusto", venda.idCentroCusto, true);
                    cContas vCont = new cContas(this.trasacao);
                    vCont.addWhere("idtitulo", venda.idVenda);
                    vCont.addWhere("nrparcelas", nrParcela);
                    vCont.Carregar();
                    // Moves nrParcela past numbers already taken for this idtitulo. Example: with
                    // instalments 1 and 2 already stored and nrParcela = 1, the probe tries 1,
                    // then 2, and stops at 3, which becomes both idparcela and nrparcelas.
                    while (vCont.temregistro)
                    {
                        vCont.WhereClean();
                        vCont.addWhere("idtitulo", venda.idVenda);
                        vCont.addWhere("nrparcelas", ++nrParcela);
                        vCont.Carregar();
                    }
                    objContaParcelaDinheiro.addCampo("idparcela", nrParcela, true);
                    objContaParcelaDinheiro.addCampo("nrparcelas", nrParcela, true);
                    objContaParcelaDinheiro.Insert(idUsuarioSession);
                    nrParcela++;
                }
                if (venda.nPagoChequesPre > 0M)
                {
                    cContas objContaParcelaCheques = new cContas(this.trasacao);
                    objContaParcelaCheques.addCampo("idtitulo", venda.idVenda, true);
                    objContaParcelaCheques.addCampo("idvenda", venda.idVenda, true);
                    // The cheque title takes nrParcela as it stands, with no probe. After a cash
                    // insert that is one past the cash instalment.
                    objContaParcelaCheques.addCampo("idparcela", nrParcela, true);
                    objContaParcelaCheques.addCampo("nrparcelas", nrParcela, true);
                    objContaParcelaCheques.addCampo("dsnfautorizacao", venda.nNotaFiscal, true);
                    objContaParcelaCheques.addCampo("dtemissao", venda.dDataEmissao, true);
                    objContaParcelaCheques.addCampo("dtvencimento", venda.dVencimentoUnico, true);
                    objContaParcelaCheques.addCampo("idmoeda", venda.idMoeda, true);
                    objContaParcelaCheques.addCampo("dsobservacao", venda.dsObsCredito, true);
                    objContaParcelaCheques.addCampo("idbanco", venda.idbanco, true);
                    objContaParcelaCheques.addCampo("idcreddev", venda.idCliente, true);
                    objContaParcelaCheques.addCampo("idservico", venda.IdPacote, true);
                    objContaParcelaCheques.addCampo("idunidade", venda.idEmpresa, true);
                    objContaParcelaCheques.addCampo("idempresa", venda.idEmpresa, true);
                    objContaParcelaCheques.addCampo("naberfech", 0, true);
                    objContaParcelaCheques.addCampo("tpconta", 1, true);
                    objContaParcelaCheques.addCampo("idtptitulo", 6, true);
                    objContaParcelaCheques.addCampo("vltitulo", venda.nPagoChequesPre, true);
                    objContaParcelaCheques.addCampo("vltitulomo", venda.nPagoChequesPre, true);
                    objContaParcelaCheques.addCampo("vlfatura", venda.nPagoChequesPre, true);
                    objContaParcelaCheques.addCampo("vlfaturamo", venda.nPagoChequesPre, true);
                    objContaParcelaCheques.addCampo("idcategoria", 1, true);
                    cTipoCategoria tipoCategoria = new cTipoCategoria(this.trasacao);
                    tipoCategoria.addWhere("idtpcategoria", 1);
                    tipoCategoria.Carregar();
                    if (!tipoCategoria.temregistro)
                        throw new Exception("Não foi possível encontrar a conta contabil para a categoria 1");
                    objContaParcelaCheques.addCampo("idPartida", tipoCategoria.getValor("idcontacontabil"), true);
                    objContaParcelaCheques.addCampo("idcentrocusto", venda.idCentroCusto, true);
                    objContaParcelaCheques.Insert(idUsuarioSession);
                    nrParcela++;
                }
            }
            return nrParcela;
        }
        /// <summary>
        /// Rebuilds the sale's receivable and payable titles from its instalment rows
        /// (cParcelasDaVenda), one contas row per unpaid non-zero instalment. It returns the next
        /// free instalment number.
        /// </summary>
        public int gerarContasParcelasVenda(cVendasEmissivo venda, int nrParcela, int idUsuarioSession)
        {
            string alterarVendaReceb = "0";
            cParametros p = new cParametros();
            p.addWhere("nmparametro", "alterarvendarecebida");
            p.Carregar();
            if (p.temregistro)
            {
                alterarVendaReceb = p.getValorAsString("vlparametro");
            }
            decimal pagoCliente = 0.0M, valor = 0.0M, valorMoeda = 0.0M;
            // When the alterarvendarecebida parameter is missing or "0", existing customer
            // payments block regeneration. With any other value pagoCliente stays 0, and titles
            // are rebuilt even for a sale already received.
            if (alterarVendaReceb == "0")
            {
                pagoCliente = getPagamentosCliente(venda.idVenda, 0, 1);
            }
            // The title type for withheld pass-through rows comes from the idrepasseretido
            // parameter and defaults to "1".
            string idTpRetencao = "1";
            cParametros pr = new cParametros();
            pr.addWhere("nmparametro", "idrepasseretido");
            pr.Carregar();
            if (pr.temregistro)
            {
                idTpRetencao = pr.getValorAsString("vlparametro");
            }
            if (pagoCliente == 0M)
            {
                removeContasParcelas(venda.idVenda);
                // These four objects are reused across rows. objContaParcela, objCont and
                // tipoCategoria are reset with AllClean at the end of each inserted row, so the
                // next row starts from an empty field list and fresh filters.
                cContas objCont = new cContas(trasacao);
                cContas objContaParcela = new cContas(trasacao);
                cTipoCategoria tipoCategoria = new cTipoCategoria(trasacao);
                cParcelasDaVenda vendaparcela = new cParcelasDaVenda(trasacao);
                vendaparcela.addWhere("idVenda", venda.idVenda);
            

                foreach (DataRow row in vendaparcela.getTodosRegistros(false).Rows)
                {
                    // pagoCliente is reused here as the amount already paid on this single
                    // instalment.
                    pagoCliente = Convert.ToDecimal(row["VlPago"]);
                    valor = Convert.ToDecimal(row["nValor"]);
                    valorMoeda = Convert.ToDecimal(row["nValorMoeda"]);

                    // Instalments with a zero value, or with any amount paid, are skipped and
                    // consume no instalment number.
                    if (valor != 0 && pagoCliente == 0)
                    {
                        objContaParcela.addCampo("idtitulo", venda.idVenda, true);
                        objContaParcela.addCampo("idvenda", venda.idVenda, true);
                        objContaParcela.addCampo("dsnfautorizacao", venda.nNotaFiscal, true);
                        objContaParcela.addCampo("dtemissao", venda.dDataEmissao, true);
                        objContaParcela.addCampo("dtvencimento", Convert.ToDateTime(row["dVencimento"]), true);
                        objContaParcela.addCampo("idmoeda", venda.idMoeda, true);
                        objContaParcela.addCampo("dsobservacao", venda.dsObsCredito, true);
                        objContaParcela.addCampo("idbanco", venda.idbanco, true);
                        objContaParcela.addCampo("idcreddev", venda.idCliente, true);
                        objContaParcela.addCampo("idservico", venda.IdPacote, true);
                        objContaParcela.addCampo("idunidade", venda.idEmpresa, true);
                        objContaParcela.addCampo("idempresa", venda.idEmpresa, true);
                        objContaParcela.addCampo("naberfech", 0, true);
                        objContaParcela.addCampo("idVencimentoParcela", row["IdLancamento"], true);
                        // A negative instalment becomes a payable (tpconta 2) stored as a positive
                        // amount. Example: nValor -150.00 and nValorMoeda -30.00 are written as
                        // 150.00 and 30.00.
                        if (Convert.ToDecimal(row["nValor"]) < 0)
                        {
                            objContaParcela.addCampo("tpconta", 2, true);
                            // When the sale's FLREPASSERETICO flag is 1, the title type is the one
                            // read from idrepasseretido. Otherwise it is 2.
                            if (venda.FLREPASSERETICO == 1)
                            {
                                objContaParcela.addCampo("idtptitulo", idTpRetencao, true);
                            }
                            else
                            {
                                objContaParcela.addCampo("idtptitulo", 2, true);
                            }
                            valor *= -1;
                            valorMoeda *= -1;
                            objContaParcela.addCampo("vltitulo", valor, true);
                            objContaParcela.addCampo("vltitulomo", valorMoeda, true);
                            objContaParcela.addCampo("vlfatura", valor, true);
                            objContaParcela.addCampo("vlfaturamo", valorMoeda, true);
                        }
                        else
                        {
                            objContaParcela.addCampo("tpconta", 1, true);
                            objContaParcela.addCampo("idtptitulo", 1, true);
                            objContaParcela.addCampo("vltitulo", valor, true);
                            objContaParcela.addCampo("vltitulomo", valorMoeda, true);
                            // For receivables, the invoice amount is the instalment value.
                            objContaParcela.addCampo("vlfatura", valor, true);
                            objContaParcela.addCampo("vlfaturamo", valorMoeda, true);
                        }                       
                        objContaParcela.addCampo("idcategoria", 1, true);
                        tipoCategoria.addWhere("idtpcategoria", 1);
                        tipoCategoria.Carregar();
                        if (!tipoCategoria.temregistro)
                            throw new Exception("Não foi possível encontrar a conta contabil para a categoria 1");
                        objContaParcela.addCampo("idPartida", tipoCategoria.getValor("idcontacontabil"), true);
                        objContaParcela.addCampo("idcentrocusto", venda.idCentroCusto, true);
                        // Same probe as in gerarContasPagoDinheiroVenda. It raises nrParcela until
                        // no contas row with this idtitulo has that number.
                        objCont.addWhere("idtitulo", venda.idVenda);
                        objCont.addWhere("nrparcelas", nrParcela);
                        objCont.Carregar();
                        while (objCont.temregistro)
                        {
                            objCont.WhereClean();
                            objCont.addWhere("idtitulo", venda.idVenda);
                            objCont.addWhere("nrparcelas", ++nrParcela);
                            objCont.Carregar();
                        }
                        objContaParcela.addCampo("idparcela", nrParcela, true);
                        objContaParcela.addCampo("nrparcelas", nrParcela, true);
                        // Rows tagged RECEBERFATURADO are the ones gerarUpdateClienteContas later
                        // reassigns to a new customer.
                        objContaParcela.addCampo("dsOperacao", "RECEBERFATURADO", true);
                        objContaParcela.Insert(idUsuarioSession);
                        nrParcela++;
                        objContaParcela.AllClean();
                        tipoCategoria.AllClean();
                        objCont.AllClean();
                    }

                }
            }
            return nrParcela;
        }

        /// <summary>
        /// Returns the signed sum of nValor over all of the sale's instalments, paid or not.
        /// Example: instalments of 500, 300 and -150 give 650. A sale with no instalments gives 0.
        /// </summary>
        public decimal conferirContasParcelasVenda(cVendasEmissivo venda)
        {
            decimal valor = 0.0M;
            cContas objCont = new cContas(trasacao);
            cParcelasDaVenda vendaparcela = new cParcelasDaVenda(trasacao);
            vendaparcela.addWhere("idVenda", venda.idVenda);
            foreach (DataRow row in vendaparcela.getTodosRegistros(false).Rows)
            {
                valor += Convert.ToDecimal(row["nValor"]);
            }

            return valor;
        }
    }
}
