/*
 * Maps a sale record onto the vendames table through cGeradorSql, and adds the queries and
 * due-date arithmetic that work with it. The properties mirror table columns, and Atributo flags
 * mark the key and the foreign keys. The three constructors choose between the default connection,
 * a named connection string, or an open SqlTransaction whose connection is reused. Query methods
 * build SQL text and run it with executaQuerySql, executaEscalar or executaQuerySqlList, sending
 * object-typed integer arguments through formataInteiroSql first. calculaDataVencimento is static
 * and reads no instance state: it loads the client or supplier and the accounting parameters, then
 * applies one due-date rule chosen by diaVencimento.
 */
using System.Data.SqlClient;
using System.Data;
using System.Collections.Generic;
using System.Globalization;
using System;

namespace Seguranca
{
    public partial class cVendasEmissivo : cGeradorSql
    {

        /// <summary>
        /// codVenda is the only property flagged IsPk. idVenda, though named like an identifier,
        /// carries no flag, yet the card and profitability queries filter on idVenda rather than
        /// codVenda.
        /// </summary>
        [Atributo(IsPk = true)]
        public Int32 codVenda { get; set; }
        public Int32 idVenda { get; set; }
        /// <summary>
        /// Every property from here to idTransporteSaida is flagged IsFk. Plain Int32 properties
        /// default to 0 when not set.
        /// </summary>
        [Atributo(IsFk = true)]
        public Int32 idAgente { get; set; }
        [Atributo(IsFk = true)]
        public Int32 idbanco { get; set; }
        [Atributo(IsFk = true)]
        public Int32 idCartaoTerceiro { get; set; }
        [Atributo(IsFk = true)]
        public Int32 idCentroCusto { get; set; }
        [Atributo(IsFk = true)]
        public Int32 idchegadaitem { get; set; }
        [Atributo(IsFk = true)]
        public Int32 idCliente { get; set; }
        [Atributo(IsFk = true)]
        public Int32 idComercial { get; set; }
        [Atributo(IsFk = true)]
        public Int32 idEmissor { get; set; }
        [Atributo(IsFk = true)]
        public Int32 idEmpresa { get; set; }
        [Atributo(IsFk = true)]
        public Int32 idfinanceira { get; set; }
        [Atributo(IsFk = true)]
        public Int32 idHotel { get; set; }
        [Atributo(IsFk = true)]
        public Int32 idIdioma { get; set; }
        [Atributo(IsFk = true)]
        public Int32 idLancamentoItem { get; set; }
        [Atributo(IsFk = true)]
        public Int32 idLocalChegada { get; set; }
        [Atributo(IsFk = true)]
        public Int32 idLocalSaida { get; set; }
        [Atributo(IsFk = true)]
        public Int32 idMoeda { get; set; }
        [Atributo(IsFk = true)]
        public Int32 IdPacote { get; set; }
        [Atributo(IsFk = true)]
        public Int32 idPromotor { get; set; }
        [Atributo(IsFk = true)]
        public Int32 idsaidaitem { get; set; }
        [Atributo(IsFk = true)]
        public Int32 idTipoQuarto { get; set; }
        [Atributo(IsFk = true)]
        public Int32 idTipoReserva { get; set; }
        [Atributo(IsFk = true)]
        public Int32 idTipoTurismo { get; set; }
        [Atributo(IsFk = true)]
        public Int32 idTransporteChegada { get; set; }
        [Atributo(IsFk = true)]
        public Int32 idTransporteSaida { get; set; }
        public String aeroportoChegadaVenda { get; set; }
        public String aeroportoSaidaVenda { get; set; }
        /// <summary>
        /// The nullable dates may be left empty. dDataEmissao, dVencimentoRepasse, dVencimentoUnico
        /// and dtHora are not nullable, so they hold DateTime.MinValue until assigned.
        /// </summary>
        public DateTime? dDataChegada { get; set; }
        public DateTime? dDataConferenciaFP { get; set; }
        public DateTime? dPrimeiroProcessamento { get; set; }
        public DateTime? dDataContabil { get; set; }
        public DateTime dDataEmissao { get; set; }
        public DateTime? dDataPagamentoEmissor { get; set; }
        public DateTime? dDataSaida { get; set; }
        public String dsAlterou { get; set; }
        public String dsAutorizouPrejuizo { get; set; }
        public String dsCobrarTaxaCliente { get; set; }
        public String dsGerouRecibo { get; set; }
        public String dsHoraChegada { get; set; }
        public String dsHoraSaida { get; set; }
        public String dsIncluiu { get; set; }
        public String dsliberadaalteracao { get; set; }
        public String dsLiberouCredito { get; set; }
        public String dsNomePax { get; set; }
        public String dsObsCredito { get; set; }
        public String dsObservacoes1 { get; set; }
        public String dsObservacoes2 { get; set; }
        public String dsObservacoes3 { get; set; }
        public String dsSolicitante { get; set; }
        public String dsEmailSolicitante { get; set; }
        public String dsTransporteChegada { get; set; }
        public String dsTransporteSaida { get; set; }
        public String dsUsuarioConferioFP { get; set; }
        public DateTime dVencimentoRepasse { get; set; }
        public DateTime dVencimentoUnico { get; set; }
        public Int32 flImportado { get; set; }
        public Int32 nAdt { get; set; }
        public Decimal nCambio { get; set; }
        public Decimal nCambioCartao { get; set; }
        public Decimal nCambioDinheiro { get; set; }
        public Int32 nChd { get; set; }
        public Int32 nColo { get; set; }
        public Int32 RED { get; set; }
        public Int32 nContaRecDinheiro { get; set; }
        public Decimal nCreditoAutorizado { get; set; }
        public Decimal nDescontoAutorizado { get; set; }
        public String nFileCliente { get; set; }
        public Int32 NIMPORTADORVENDA { get; set; }
        public Int32 nMidade { get; set; }
        public Int32 nNotaFiscal { get; set; }
        public Int32 nNumeroNF { get; set; }
        public Decimal nPagoCartaoCccf { get; set; }
        public Decimal nPagoCartaoLoja { get; set; }
        public Decimal nPagoCartaoLojaMo { get; set; }
        public Decimal nPagoChequesPre { get; set; }
        public Decimal nPagoCreditoLoja { get; set; }
        public Decimal nPagoDinheiro { get; set; }
        public Decimal nPagoDinheiroMoeda { get; set; }
        public Decimal nPagoFinanceira { get; set; }
        public Int32 nParcelasCartaoTerceiro { get; set; }
        public Int32 nparcelasCredLoja { get; set; }
        public Decimal nPerAntecVenda { get; set; }
        public Int32 nProcessaPrejuizo { get; set; }
        public Int32 nrfatura { get; set; }
        public Int32 nrfaturabonus { get; set; }
        public Int32 nSistema { get; set; }
        public Int32 nsituaca_bkp { get; set; }
        public Int32 nSituacao { get; set; }
        /// <summary>
        /// Unlike nSituacao, this status can be null, so callers must handle the absent case.
        /// </summary>
        public Int32? nSituacaoProcessada { get; set; }
        public Decimal nTotalAntecCCEmpresa { get; set; }
        public Decimal nTotaldaVenda { get; set; }
        public Decimal nTotalTaxasCCEmpresa { get; set; }
        public Decimal nValorImposto { get; set; }
        public Decimal nValorIRRF { get; set; }
        public Decimal nValorNetQuarto { get; set; }
        public Decimal nValorQuarto { get; set; }
        public Int32 nQtdeQuartos { get; set; }
        public Decimal nValorRepasse { get; set; }
        public String vPortalImportador { get; set; }
        public Decimal TOTALEXTRA { get; set; }
        public Int32 nDiaVencimento { get; set; }
        public Int32 idUsuario { get; set; }
        public DateTime dtHora { get; set; }
        public Int32 FREE { get; set; }
        public Decimal nPerImposto { get; set; }
        public Decimal nPerDesconto { get; set; }
        public Decimal nPerMarkup { get; set; }
        public Decimal nPerRepasse { get; set; }
        public Decimal vlValorPacote { get; set; }
        public Int32 idOcupacaoPacote { get; set; }
        public Int32 idOcupacaoQuartos { get; set; }
        public Int32 idTipoQuartoPacote { get; set; }
        public Int32 idMoedaPacote { get; set; }
        public string dsOpcaoPacote { get; set; }

        public Int32 flprospectar { get; set; }
        public Int32 idLeadsPdvGeral { get; set; }
        public String dsemail { get; set; }
        public Int32 contrato { get; set; }
        public Int32 pagamentoId { get; set; }
        public String statusContrato { get; set; }
        public Int32 FLRECEPTIVO { get; set; }
        public Int32 flLiberarComissao { get; set; }
        public String referenciaContato { get; set; }
        public Int32 FLREPASSERETICO { get; set; }
        public Int32 idDealBitrix { get; set; }
        public Int32 idContatoBitrix { get; set; }
        public String DDI { get; set; }
        public Decimal TotalPortal { get; set; }
        public Decimal DiferencaVenda { get; set; }
        public Decimal DifFaturamento { get; set; }
        
        public Int32 flTipoVendaPacote { get; set; }
        /// <summary>
        /// Binds to the vendames table with an empty connection string and no transaction.
        /// </summary>
        public cVendasEmissivo() : base("vendames", null, "") { }
        /// <summary>
        /// Same table, but opens on the given connection string.
        /// </summary>
        public cVendasEmissivo(string conexaoBancodedados) : base("vendames", null, conexaoBancodedados) { }
        /// <summary>
        /// With a non-null transaction, the object joins that transaction and uses its connection,
        /// so its statements commit or roll back with the caller's work. A null transaction leaves
        /// the base defaults unchanged.
        /// </summary>
        public cVendasEmissivo(SqlTransaction ttransacao) : base("vendames") { if (ttransacao != null) { trasacao = ttransacao; conexao = ttransacao.Connection; } }

        /// <summary>
        /// Runs the stored procedure vendas_nao_contabilizadas by name with no parameters. The true
        /// argument is the same flag the profitability methods expose as fechatransacao.
        /// </summary>
        public System.Data.DataTable executaProcedure0()
        {
            string mySql = "vendas_nao_contabilizadas";
            // The text has no placeholders, so Format returns it unchanged.
            mySql = string.Format(mySql);

            return executaQuerySql(mySql, true);
        }

        /// <summary>
        /// Runs vendas_entradas_naobaixadas the same way, with no parameters and passing true.
        /// </summary>
        public System.Data.DataTable vendas_entradas_naobaixadas()
        {
            string mySql = "vendas_entradas_naobaixadas";
            mySql = string.Format(mySql);

            return executaQuerySql(mySql, true);
        }

        /// <summary>
        /// Runs vendas_FormaPagto_NaoConferido with no parameters and passing true.
        /// </summary>
        public System.Data.DataTable executaProcedure1()
        {
            string mySql = "vendas_FormaPagto_NaoConferido";
            mySql = string.Format(mySql);

            return executaQuerySql(mySql, true);
        }

        /// <summary>
        /// Calls vendas_cartoes_naoconferidos with an emitter filter, a date range and a branch.
        /// The two dates are sent as quoted yyyy-MM-dd strings, so any time of day is dropped.
        /// </summary>
        public System.Data.DataTable executaProcedure2(object filtro, DateTime dtInicio, DateTime dtFim, object filial)
        {
            // A null filter becomes emitter 0. filial gets no such default, but Convert.ToInt64
            // turns null into 0 as well.
            if (filtro == null)
                filtro = 0;
            string mySql = "vendas_cartoes_naoconferidos {0}, '{1}', '{2}', {3}"; ///@idEmissor, @Inicio, @Fim, @filial
            // Example: filtro 7, 1 March to 31 March, filial 2 gives vendas_cartoes_naoconferidos
            // 7, '2024-03-01', '2024-03-31', 2 for those days of a year.
            mySql = string.Format(mySql, formataInteiroSql(filtro), dtInicio.ToString("yyyy-MM-dd"), dtFim.ToString("yyyy-MM-dd"), formataInteiroSql(filial));

            return executaQuerySql(mySql, true);
        }

        /// <summary>
        /// Turns a boxed number or numeric string into invariant integer text. Input that is not a
        /// number throws instead of being copied into the SQL. Example: "42" gives 42, and a double
        /// 2.5 gives 2, because Convert rounds halves to even.
        /// </summary>
        private static string formataInteiroSql(object valor)
        {
            return Convert.ToInt64(valor, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }



        /// <summary>
        /// Works out a due date from the emission date. Client or supplier settings override the
        /// passed diasPrazo, diaVencimento and vct values. idUnidade must have a value, because
        /// .Value on null throws InvalidOperationException.
        /// </summary>
        public static DateTime calculaDataVencimento(
            SqlTransaction transacao
            , int? idUnidade
            , DateTime dtEmissaoItem
            , int idFornecedor
            , int idCliente
            , string datainItem = ""
            , string dataoutItem = ""
            , int diasPrazo = 0
            , int diaVencimento = 0
            , int vct1 = 0
            , int vct2 = 0
            , int vct3 = 0
            , int VectoSemana1 = 0
            , int VectoSemana2 = 0
            , int VectoSemana3 = 0
            , int VectoSemana4 = 0
            , string dataApresentacao = "")
        {
            // dtEmissao is the working date that most branches move and then return.
            DateTime dtEmissao = dtEmissaoItem.AddDays(0);
            DateTime dtChegada = dtEmissao;
            DateTime dtSaida = dtEmissao;
            // Arrival and departure fall back on each other. If only one is given, both take it;
            // if neither is given, both stay on the emission date. Both parse with
            // Convert.ToDateTime under the current culture.
            if (datainItem != "")
                dtChegada = Convert.ToDateTime(datainItem);
            if (dataoutItem != "")
                dtSaida = Convert.ToDateTime(dataoutItem);
            if (dataoutItem == "" && datainItem != "")
                dtSaida = Convert.ToDateTime(datainItem);
            if (datainItem == "" && dataoutItem != "")
                dtChegada = Convert.ToDateTime(dataoutItem);

            cVencimentosIatas xDataVenctoIatas = new cVencimentosIatas();
            cParametrosContabeis parametrosContabeis = new cParametrosContabeis();
            // The accounting parameters for the unit supply the three fixed due days, vct1 to
            // vct3, for clients or suppliers.
            parametrosContabeis.carregarParametros(idUnidade.Value);

            // A client's term and due rule replace the arguments. An empty nDiaVencimento means
            // rule 8.
            if (idCliente != 0)
            {
                cPessoas xcliente = new cPessoas(transacao);
                xcliente.addWhere("idpessoa", idCliente);
                xcliente.Carregar();
                diasPrazo = xcliente.getValorAsInt("ndiasPrazo");
                diaVencimento = xcliente.getValorAsString("nDiaVencimento") != "" ? xcliente.getValorAsInt("nDiaVencimento") : 8;
                vct1 = parametrosContabeis.nVcto1Cliente;
                vct2 = parametrosContabeis.nVcto2Cliente;
                vct3 = parametrosContabeis.nVcto3Cliente;

            }
            // Runs after the client block, so when both ids are non-zero the supplier's term, rule
            // and vct days win.
            if (idFornecedor != 0)
            {
                cPessoas xfornecedor = new cPessoas();
                xfornecedor.addWhere("idpessoa", idFornecedor);
                xfornecedor.Carregar();
                diasPrazo = xfornecedor.getValorAsInt("ndiasPrazo");
                diaVencimento = xfornecedor.getValorAsString("nDiaVencimento") != "" ? xfornecedor.getValorAsInt("nDiaVencimento") : 8;
                vct1 = parametrosContabeis.nVcto1Fornec;
                vct2 = parametrosContabeis.nVcto2Fornec;
                vct3 = parametrosContabeis.nVcto3Fornec;

                // Looks for weekly due days for this unit, year and month. If none exist, it falls
                // back to the row with unit 0 and month 0 for the year. If neither exists,
                // VectoSemana1 to VectoSemana4 keep their passed values.
                xDataVenctoIatas.AllClean();
                xDataVenctoIatas.addWhere("idunidade", idUnidade);
                xDataVenctoIatas.addWhere("Ano", dtEmissao.Year);
                xDataVenctoIatas.addWhere("Mes", dtEmissao.Month);
                xDataVenctoIatas.Carregar();
                if (!xDataVenctoIatas.temregistro)
                {
                    xDataVenctoIatas.AllClean();
                    xDataVenctoIatas.addWhere("idunidade", 0);
                    xDataVenctoIatas.addWhere("Ano", dtEmissao.Year);
                    xDataVenctoIatas.addWhere("Mes", 0);
                    xDataVenctoIatas.Carregar();
                }

                if (xDataVenctoIatas.temregistro)
                {
                    VectoSemana1 = xDataVenctoIatas.getValorAsInt("VectoSemana1");
                    VectoSemana2 = xDataVenctoIatas.getValorAsInt("VectoSemana2");
                    VectoSemana3 = xDataVenctoIatas.getValorAsInt("VectoSemana3");
                    VectoSemana4 = xDataVenctoIatas.getValorAsInt("VectoSemana4");
                }
            }

            // Rule 8 with no weekly days uses the three fixed days. Emission day 10 or earlier
            // falls due on vct1 of the same month. Later days move one month ahead and take vct2
            // (day 11 to 20) or vct3 (day 21 on). Example: 5 March with vct1 20 gives 20 March; 25
            // March with vct3 5 gives 25 April and then 5 April.
            if (diaVencimento == 8 && VectoSemana1 == 0)
            {
                if (dtEmissao.Day <= 10)
                {
                    dtEmissao = dtEmissao.AddDays((-dtEmissao.Day) + vct1);
                }
                else
                {
                    // AddMonths clamps at month end, so 31 January becomes 28 or 29 February
                    // before the day is tested.
                    dtEmissao = dtEmissao.AddMonths(1);
                    if (dtEmissao.Day < 21)
                    {
                        dtEmissao = dtEmissao.AddDays((-dtEmissao.Day) + vct2);
                    }
                    else
                    {
                        dtEmissao = dtEmissao.AddDays((-dtEmissao.Day) + vct3);
                    }
                }
                return dtEmissao;
            }
            else if (diaVencimento == 8)
            {
                int diaBase = 0;

                if (dtEmissao.Day <= 8)
                    diaBase = VectoSemana1;
                else if (dtEmissao.Day >= 9 && dtEmissao.Day <= 15)
                    diaBase = VectoSemana2;
                else if (dtEmissao.Day >= 16 && dtEmissao.Day <= 23)
                    diaBase = VectoSemana3;
                else if (dtEmissao.Day >= 24)
                    diaBase = VectoSemana4;

                // A chosen day earlier than VectoSemana1 is placed in the next month, otherwise in
                // the emission month. Example: VectoSemana1 10 and VectoSemana2 5 on 12 March
                // gives 5 March, then 5 April.
                if (diaBase < VectoSemana1)
                {
                    dtEmissao = dtEmissao.AddDays((-dtEmissao.Day) + diaBase);
                    dtEmissao = dtEmissao.AddMonths(1);
                }
                else
                {
                    dtEmissao = dtEmissao.AddDays((-dtEmissao.Day) + diaBase);
                }
                return dtEmissao;
            }
            else if (diaVencimento == 9)
            {
                if (dtEmissao.Day <= 15)
                {
                    dtEmissao = dtEmissao.AddDays((-dtEmissao.Day) + 15);
                    return dtEmissao.AddDays(diasPrazo);
                }
                else
                {
                    dtEmissao = dtEmissao.AddDays((-dtEmissao.Day) + 1);
                    return dtEmissao.AddMonths(1).AddDays(diasPrazo - 1);
                }
            }
            else if (diaVencimento == 10)
            {
                dtEmissao = dtEmissao.AddDays((-dtEmissao.Day) + 1);
                return dtEmissao.AddMonths(1).AddDays(diasPrazo - 1);
            }
            else if (diaVencimento == 11)
            {
                return dtEmissao.AddDays(diasPrazo);
            }
            else if (diaVencimento == 12)
            {
                return dtChegada.AddDays(diasPrazo);
            }
            else if (diaVencimento == 13)
            {
                return dtSaida.AddDays(diasPrazo);
            }
            else if (diaVencimento == 14)
            {
                dtEmissao = Convert.ToDateTime(dataApresentacao);
                return dtEmissao.AddDays(diasPrazo);
            }
            else
            {
                while ((int)dtEmissao.DayOfWeek == diaVencimento)
                {
                    dtEmissao = dtEmissao.AddDays(1);
                }

                while ((int)dtEmissao.DayOfWeek != diaVencimento)
                {
                    dtEmissao = dtEmissao.AddDays(1);
                }
                return dtEmissao.AddDays(diasPrazo);
            }
        }

        /// <summary>
        /// Returns the latest conference date recorded on this sale's card rows, looked up by
        /// idVenda. SQL MAX yields NULL when there are no card rows, and any exception returns
        /// null.
        /// </summary>
        internal object BuscadDataConferenciaGravada()
        {
            object dataconferencia = null;
            try
            {
                // idVenda is an Int32, so the concatenation can only add digits, or a leading
                // minus, to the statement.
                string mysql = " select  max(ddataconferencia) from CartoesDaVenda where idvenda = " + this.idVenda;

                dataconferencia = executaEscalar(mysql, false);

                return dataconferencia;
            }
            catch (Exception)
            {
                return dataconferencia;
            }
        }

        /// <summary>
        /// Returns one row of profitability totals in the sale's base currency. Reimbursement and
        /// purchase items are left out, and the join to VendaMes adds the portal total. Because of
        /// the GROUP BY, a sale with no qualifying items returns no rows.
        /// </summary>
        public DataTable calcularRentabilidadeVenda(object IDVENDA, bool fechatransacao = true)
        {
            // resultadoliquido is totalvenda less repasse, fornecedor, pagodireto, despesa and
            // emissor. perrentabilidade is that amount as a percent of totalvenda, or 0 when the
            // sale is zero. Example: 1000 - 100 - 600 - 0 - 50 - 50 = 200, which gives 20.0000.
            // Repasse, emissor and the card, promoter and credit fees are multiplied by quantity,
            // while item totals are summed as stored.
            string mySql = @"SELECT
                        (totalvenda-TotalPortal) as DiferencaVenda,
                        TotalPortal, 
						TemVendaManual,
                        itens,
                        totalvenda,
                        totalpagodireto,
                        totalrepasse,
                        totalfornecedor,
                        totaldespesa,
                        totalemissor,
                        totalvenda - totalrepasse AS totalcliente,
                        totalvenda - totalrepasse - totalfornecedor - totalpagodireto - totaldespesa AS resultado,
                        totalvenda - totalrepasse - totalfornecedor - totalpagodireto - totaldespesa - totalemissor AS resultadoliquido,
                        totalpagodiretoloja,
                        totalpagodireto - totalpagodiretoloja AS diretoFornecedor,               
                        CASE
                            WHEN totalvenda = 0 THEN 0 
                            ELSE CAST(((totalvenda - totalrepasse - totalfornecedor - totalpagodireto - totaldespesa - totalemissor) * 100) / totalvenda AS NUMERIC(15,4))
                        END AS perrentabilidade
                    FROM
                        (SELECT 
                            isnull(vm.TotalPortal,0) TotalPortal, 
						    isnull((select count(iditem) from VendaItens vii where vii.idvenda= {0} and isnull(vii.TIPOVENDA,'') != 'REEMBOLSO' and ISNULL(vii.TIPOVENDA,'') != 'PRODUTO_COMPRA' and vii.nimportadorvenda is null group by vii.idvenda),0) as TemVendaManual,                          
                            count(ven.idvenda) itens,
                            ISNULL(SUM(ISNULL(NTOTALITEM, 0)), 0) AS totalvenda,		
                            ISNULL(SUM(ISNULL(NCOMISSAOREPASSE, 0) * ISNULL(NQUANTIDADE, 0)), 0) AS totalrepasse,
                            ISNULL(SUM(ISNULL(NTOTALNET, 0)), 0) AS totalfornecedor,
                            ISNULL(SUM(ISNULL(ven.NVALORIRRF, 0)) + SUM((ISNULL(NADICBONUS, 0) + ISNULL(NADICBRINDES, 0) + ISNULL(NADICDESPESA, 0) +  ISNULL(NTAXAPROVISAO, 0)) +
                                      (ISNULL(NTAXACCEMPRESA, 0) + ISNULL(NTAXAANTECCCEMPRESA, 0) + ISNULL(NCOMISSAOPROMOTOR, 0) + ISNULL(NTAXACREDITOS,0)) * ISNULL(NQUANTIDADE, 0)), 0) AS totaldespesa,
                            cast(ISNULL(SUM(ISNULL(NCOMISSAOEMISSOR, 0) * ISNULL(NQUANTIDADE, 0)), 0) as numeric(15,2)) AS totalemissor,
                            ISNULL(SUM(ISNULL(NPAGODIRETO, 0)), 0) AS totalpagodireto,
                            (SELECT ISNULL(SUM(ISNULL(NPAGODIRETO, 0)), 0)  FROM  vendaitens vii JOIN FORMAPAGAMENTO fp on fp.idformapagamento = vii.NFORMAPAGAMENTO
                              WHERE vii.idvenda = {0} AND isnull(vii.TIPOVENDA,'') != 'REEMBOLSO' AND ISNULL(vii.TIPOVENDA,'') != 'PRODUTO_COMPRA' AND fp.flpgtofornecedor = 1) AS totalpagodiretoloja
        
                        FROM
                                 VendaItens ven join VendaMes vm on vm.idVenda = ven.idvenda                     
                        WHERE
                            (ven.IDVENDA = {0} AND isnull(ven.TIPOVENDA,'') != 'REEMBOLSO' and ISNULL(ven.TIPOVENDA,'') != 'PRODUTO_COMPRA')  group by vm.TotalPortal  ) AS calculaRentabilidade";

            // Every {0} receives the same formatted sale id.
            mySql = string.Format(mySql, formataInteiroSql(IDVENDA));

            return executaQuerySql(mySql, fechatransacao);
        }

        /// <summary>
        /// Same calculation on the MO columns, but with no item-type filter and no VendaMes join.
        /// Having no GROUP BY, it returns exactly one row even for a sale with no items, and then
        /// all totals and the percentage are 0.
        /// </summary>
        public DataTable calcularRentabilidadeVendaPorMoeda(object IDVENDA, bool fechatransacao = true)
        {
            string mySql = @"SELECT
                        itens,
                        totalvenda,
                        totalpagodireto,
                        totalrepasse,
                        totalfornecedor,
                        totaldespesa,
                        totalemissor,
                        totalvenda - totalrepasse AS totalcliente,
                        totalvenda - totalrepasse - totalfornecedor - totalpagodireto - totaldespesa AS resultado,
                        totalvenda - totalrepasse - totalfornecedor - totalpagodireto - totaldespesa - totalemissor AS resultadoliquido,
                        totalpagodiretoloja,
                        totalpagodireto - totalpagodiretoloja AS diretoFornecedor,               
                        CASE
                            WHEN totalvenda = 0 THEN 0 
                            ELSE CAST(((totalvenda - totalrepasse - totalfornecedor - totalpagodireto - totaldespesa - totalemissor) * 100) / totalvenda AS NUMERIC(10,4))
                        END AS perrentabilidade
                    FROM
                        (SELECT 
                            count(idvenda) itens,
                            ISNULL(SUM(ISNULL(NTOTALITEMMO, 0)), 0) AS totalvenda,		
                            ISNULL(SUM(ISNULL(NCOMISSAOREPASSEMO, 0) * ISNULL(NQUANTIDADE, 0)), 0) AS totalrepasse,
                            ISNULL(SUM(ISNULL(NTOTALNETMO, 0)), 0) AS totalfornecedor,
                            ISNULL(SUM(ISNULL(NVALORIRRFMO, 0)) + SUM((ISNULL(NADICBONUSMO, 0) + ISNULL(NADICBRINDESMO, 0) + ISNULL(NADICDESPESAMO, 0)  +  ISNULL(NTAXAPROVISAOMO, 0)) +
                                      (ISNULL(NTAXACCEMPRESAMO, 0) + ISNULL(NTAXAANTECCCEMPRESAMO, 0) + ISNULL(NCOMISSAOPROMOTORMO, 0) + ISNULL(NTAXACREDITOSMO,0)) * ISNULL(NQUANTIDADE, 0)), 0) AS totaldespesa,
                            ISNULL(SUM(ISNULL(NCOMISSAOEMISSORMO, 0) * ISNULL(NQUANTIDADE, 0)), 0) AS totalemissor,
                            ISNULL(SUM(ISNULL(NPAGODIRETOMO, 0)), 0) AS totalpagodireto,
                            (SELECT ISNULL(SUM(ISNULL(NPAGODIRETOMO, 0)), 0)  FROM  vendaitens vii JOIN FORMAPAGAMENTO fp on fp.idformapagamento = vii.NFORMAPAGAMENTO
                              WHERE vii.idvenda = {0} AND fp.flpgtofornecedor = 1) AS totalpagodiretoloja
        
                        FROM
                            VendaItens
                        WHERE
                            (IDVENDA = {0})) AS calculaRentabilidade";

            // Every {0} receives the same formatted sale id.
            mySql = string.Format(mySql, formataInteiroSql(IDVENDA));

            return executaQuerySql(mySql, fechatransacao);
        }
        
        /// <summary>
        /// Breaks a sale down by currency and returns the rows through executaQuerySqlList as
        /// string dictionaries. IDVENDA is already an int, so the string.Format slots receive only
        /// digits or a minus sign.
        /// </summary>
        public List<Dictionary<string, string>> CalcularRentabilidadePorMoeda (int IDVENDA ,int vendaslite ,bool fechatransacao = true)
        {
            string mySql = "";
            // With vendaslite 1, three UNION ALL parts are combined. Currency 1 gets the item
            // total, the distributed amount from direct and card payments, and falta as the gap
            // between them. Currencies present on both cards and items get their item and card
            // totals. Card currencies absent from the items get a sales total of 0. ncambio comes
            // from one item of the sale.
            if(vendaslite == 1){
                mySql = string.Format(@"select (select top(1) ncambiocliente from vendaitens where idvenda = {0}) as ncambio,idmoeda,moeda,totalvenda,totaldistribuido,totalvenda-totaldistribuido as falta, 
                    totalvendamo, totaldistribuidomo,dsfatorconversaoinverso from (
                    select dsfatorconversaoinverso,mo.idmoeda,mo.dsnome as moeda, isnull(sum(vi.ntotalitem),0) totalvenda, 
                    (select sum(vi.npagodireto)+isnull(sum(nvalorcartao),0) 
                    from CartoesDaVenda where CartoesDaVenda.idvenda= vi.idvenda) as totaldistribuido,                 
                    0 totalvendamo, 0 totaldistribuidomo
                    from vendaitens vi 
                    join moedas mo on mo.idmoeda = 1
                    where vi.idvenda = {1} and (vi.TIPOVENDA IS null or vi.TIPOVENDA != 'PRODUTO_COMPRA')
                    group by idvenda,mo.dsNome,mo.IdMoeda,dsfatorconversaoinverso
                    -- lendo distruicao comparando com as moedas lancadas
                    union all
                    select dsfatorconversaoinverso,m.idmoeda, m.dsNome moeda, 
                    0 totalvenda, 0 totaldistruido ,
                    isnull(max(vi.totalvendamo),0) as totalvendamo,
                    isnull(sum(nvalorcartaomo),0) as totaldistribuidomo 
                    from CartoesDaVenda cv 
                    join (select idmoeda, sum(ntotalitemmo) totalvendamo from vendaitens where idvenda = {2} and (TIPOVENDA IS null or TIPOVENDA != 'PRODUTO_COMPRA') group by idmoeda) vi on vi.idmoeda=cv.idmoeda
                    join moedas m on m.idmoeda = vi.idMoeda
                    where cv.idmoeda <> 1 and cv.idvenda = {2} group by m.dsNome, m.IdMoeda,dsfatorconversaoinverso
                    union all
                    -- lendo distruicao de outras moedas
                    select dsfatorconversaoinverso,m.idmoeda, m.dsNome moeda, 
                     0 totalvenda, 0 totaldistruido ,
                    0 as totalvendamo,
                    isnull(sum(nvalorcartaomo),0) as totaldistribuidomo  
                    from CartoesDaVenda cv 
                    join moedas m on m.idmoeda = cv.idMoeda
                    where cv.idmoeda <> 1 and cv.idmoeda not in (select idmoeda from vendaitens where  (tipovenda is null or tipovenda != 'PRODUTO_COMPRA') AND idvenda =  {3}
                    group by idmoeda) and cv.idvenda = {4} 
                    group by m.dsNome, m.IdMoeda,dsfatorconversaoinverso

                    ) as t ", IDVENDA, IDVENDA, IDVENDA, IDVENDA, IDVENDA);
            }else{
                // Otherwise, each currency used by the items yields one row with its MO totals and
                // its card distribution in that currency. faltadistribuirMO is vendaMO -
                // distribuidoMO - pagodiretoMO, so 500 - 300 - 50 = 150. vlCambio is fixed at 1,
                // and itens counts all items of the sale, not only those in the currency.
                mySql = string.Format(@"SELECT	idmoeda,simbolo,moeda,vlCambio,itens,
                        totaldistribuidoMO,
                        totalvendaMO -totaldistribuidoMO - totalpagodiretoMO as faltadistribuirMO, 
                        totalvendaMO,
                        totalpagodiretoMO,
                        totalrepasseMO,
                        totalfornecedorMO,
                        totaldespesaMO,
                        totalemissorMO,
                        totalvendaMO - totalrepasseMO AS totalclienteMO,
                        totalvendaMO - totalrepasseMO - totalfornecedorMO - totalpagodiretoMO - totaldespesaMO AS resultadoMO,
                        totalvendaMO - totalrepasseMO - totalfornecedorMO - totalpagodiretoMO - totaldespesaMO - totalemissorMO AS resultadoliquidoMO,
                        totalpagodiretolojaMO,
                        totalpagodiretoMO - totalpagodiretolojaMO AS diretoFornecedorMO,
                        CASE
                            WHEN totalvendaMO = 0 THEN 0 
                            ELSE CAST(((totalvendaMO - totalrepasseMO - totalfornecedorMO - totalpagodiretoMO - totaldespesaMO - totalemissorMO) * 100) / totalvendaMO AS NUMERIC(10,4))
                        END AS perrentabilidadeMO
                FROM	(
                            SELECT 	VendaItens.IDMOEDA idmoeda,
                                    m.dsSimbolo simbolo,
                                    m.dsNome moeda,
                                    1 as vlCambio,
                                    isnull((select sum(nvalorcartaoMO) from cartoesdavenda where cartoesdavenda.idmoeda = vendaitens.idmoeda and cartoesdavenda.idvenda= vendaitens.idvenda),0) as totaldistribuidoMO,					         
                                    (SELECT count(idvenda) FROM	VendaItens WHERE	idvenda = {0})  itens, 
                                    ISNULL(SUM(ISNULL(NTOTALITEMMO, 0)), 0) AS totalvendaMO,										
                                    ISNULL(SUM(ISNULL(NCOMISSAOREPASSEMO, 0) * ISNULL(NQUANTIDADE, 0)), 0) AS totalrepasseMO,
                                    ISNULL(SUM(ISNULL(NTOTALNETMO, 0)), 0) AS totalfornecedorMO,									
                                    ISNULL(SUM(ISNULL(NVALORIRRFMO, 0)) + SUM((ISNULL(NADICBONUSMO, 0) + ISNULL(NADICBRINDESMO, 0) + ISNULL(NADICDESPESAMO, 0)) +  
                                    (ISNULL(NTAXACCEMPRESAMO, 0) + ISNULL(NTAXAANTECCCEMPRESAMO, 0) + ISNULL(NCOMISSAOPROMOTORMO, 0)) * ISNULL(NQUANTIDADE, 0)), 0) AS totaldespesaMO,
                                    ISNULL(SUM(ISNULL(NCOMISSAOEMISSORMO, 0) * ISNULL(NQUANTIDADE, 0)), 0) AS totalemissorMO,
                                    ISNULL(SUM(ISNULL(NPAGODIRETOMO, 0)), 0) AS totalpagodiretoMO,
                                    (	SELECT	ISNULL(SUM(ISNULL(NPAGODIRETOMO, 0)), 0)  
                                        FROM		vendaitens vii 
                                                        JOIN FORMAPAGAMENTO fp on fp.idformapagamento = vii.NFORMAPAGAMENTO
                                        WHERE 	vii.idvenda = {1} AND 
                                                fp.flpgtofornecedor = 1
                                    ) AS totalpagodiretolojaMO
                            FROM		VendaItens
                                    LEFT JOIN Moedas m ON m.IdMoeda = VendaItens.idmoeda
                            WHERE		IDVENDA = {2}
                            GROUP BY Vendaitens.idvenda,VendaItens.idmoeda, m.dsSimbolo, m.dsNome 
                        ) calculaRentabilidade
                ORDER BY IDMOEDA ", IDVENDA,IDVENDA,IDVENDA);
            }
            
            // The fechatransacao argument is passed straight to the query runner.
            return executaQuerySqlList(mySql, fechatransacao);
        }
    }

}
