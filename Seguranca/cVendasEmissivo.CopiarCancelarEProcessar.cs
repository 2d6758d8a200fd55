/*
 * Copies, cancels, validates and processes payments for a sale record, all on the transaction
 * carried by the class. Copying takes a new id from the sequence table. It then builds one batch
 * of INSERT…SELECT statements that duplicate the header, items, passengers and card rows under
 * that id. Cancelling runs its checks first, then deletes the sale's accounts and ledger entries
 * and marks the header cancelled. Payment processing picks a path by nSistema. The receptive path
 * reconciles the stored totals against the payment tables, sums card fees, chooses processed or
 * awaiting approval, saves the header and, when automatic, generates accounts and entries. Two
 * helpers derive net supplier and client amounts for one item row, converting currency when
 * NFORMALANCAMENTO is "0".
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace Seguranca
{
    public partial class cVendasEmissivo : cGeradorSql
    {
        /// <summary>
        /// Returns the id of the new sale. The copy is one SQL batch, so the header, items,
        /// passengers and cards are inserted in a single command, in that order, on the caller's
        /// transaction. If any step throws, the transaction is cancelled through the user object
        /// before the exception reaches the caller.
        /// </summary>
        public int copiarVenda(int idVenda, int idUsuarioLogado, SqlTransaction trasacao, int idForn, int idEmis, int idClie, int idPax, int idPagamento)
        {
            cUsuario usuario = new cUsuario(trasacao);
            // The sequence object is built on the user object's transaction, so the id reservation
            // and the copy batch belong to the same unit of work.
            cSequenciaControle sequenciaEventos = new cSequenciaControle(usuario.trasacao);
            int novoIDVenda = 0;

            try
            {
                // Inserting a sequence row is what produces the new sale id; the procedure text is
                // stored with that row.
                sequenciaEventos.addCampo("dsprocedimento", "VENDA COPIADA DE ", true);
                sequenciaEventos.InsertObj(idUsuarioLogado);

                // The key is converted through its string form, so any numeric key type that
                // prints as an integer is accepted.
                novoIDVenda = Convert.ToInt32(sequenciaEventos.chave.ToString());

                string dsValorAlterado = Convert.ToString(DateTime.Now);

                usuario.addWhere("idusuario", idUsuarioLogado);
                usuario.Carregar();

                // The stamp is the current date-time followed by the logged user's "mnusuario"
                // value. It is written into dsIncluiu on the new header, with single quotes
                // doubled because it is placed inside a SQL string literal.
                dsValorAlterado = dsValorAlterado + " " + usuario.getValor("mnusuario").ToString();
                // ISO-style date used as the new header's emission date and as every copied item's
                // ddataemissaoitem.
                string dataAtual = DateTime.Now.ToString("yyyy-MM-dd");

                StringBuilder strSqlInsert = new StringBuilder();

                // Copies the source header column for column, except for four values. IDVENDA
                // takes the new id, DDATAEMISSAO takes today, nSituacao is forced to 1 and
                // dsIncluiu takes the stamp. If the source id has no header row, nothing is
                // inserted and the batch still continues.
                string strSql = string.Format(@" INSERT INTO VENDAMES 
                                                (IDVENDA, DDATAEMISSAO, dDataContabil,
                                                dsObservacoes1, dsObservacoes2, dsObservacoes3, nSituacao, nTotaldaVenda, 
                                                nPagoDinheiro, nPagoChequesPre, nPagoCreditoLoja, nPagoFinanceira, nPagoCartaoLoja, nPagoCartaoCccf, 
                                                nparcelasCredLoja, nContaRecDinheiro, idEmissor, idCliente,   idPromotor, idEmpresa, idfinanceira, 
                                                nPerImposto, nValorImposto, nNotaFiscal, nTotalTaxasCCEmpresa, dsCobrarTaxaCliente,   dsObsCredito, 
                                                idCentroCusto, IdPacote, dsIncluiu,   dVencimentoRepasse, dVencimentoUnico, idbanco, nCambio, idMoeda, 
                                                idCartaoTerceiro, nParcelasCartaoTerceiro, nValorRepasse,  nCambioDinheiro, nPagoDinheiroMoeda, 
                                                idComercial,   nTotalAntecCCEmpresa, nCambioCartao, 
                                                nPerAntecVenda, nPagoCartaoLojaMo,  nValorIRRF,   nFileCliente, idTipoReserva, idTipoTurismo, idIdioma, idHotel, 
                                                dDataChegada, dDataSaida, dsHoraChegada, dsHoraSaida, nAdt, nChd, nColo, nMidade, dsNomePax, idTransporteChegada, 
                                                idLocalChegada, idLocalSaida, idTransporteSaida, nSistema,  dsTransporteChegada, dsTransporteSaida   )
                                         SELECT '{0}', '{1}',dDataContabil,
                                                dsObservacoes1, dsObservacoes2, dsObservacoes3, 1, nTotaldaVenda, 
                                                nPagoDinheiro, nPagoChequesPre, nPagoCreditoLoja, nPagoFinanceira, nPagoCartaoLoja, nPagoCartaoCccf, 
                                                nparcelasCredLoja, nContaRecDinheiro, IDEMISSOR,idCliente,   idPromotor, idEmpresa, idfinanceira, 
                                                nPerImposto, nValorImposto, nNotaFiscal, nTotalTaxasCCEmpresa, dsCobrarTaxaCliente,   dsObsCredito, 
                                                idCentroCusto, IdPacote, '{2}',   dVencimentoRepasse, dVencimentoUnico, idbanco, nCambio, idMoeda, 
                                                idCartaoTerceiro, nParcelasCartaoTerceiro,  nValorRepasse,  nCambioDinheiro, nPagoDinheiroMoeda, 
                                                idComercial,  nTotalAntecCCEmpresa, nCambioCartao, 
                                                nPerAntecVenda, nPagoCartaoLojaMo,   nValorIRRF,  nFileCliente, idTipoReserva, idTipoTurismo, idIdioma, idHotel, 
                                                dDataChegada, dDataSaida, dsHoraChegada, dsHoraSaida, nAdt, nChd, nColo, nMidade, dsNomePax, idTransporteChegada, 
                                                idLocalChegada, idLocalSaida, idTransporteSaida, nSistema,  dsTransporteChegada, dsTransporteSaida   
                                        FROM VENDAMES WHERE IDVENDA = '{3}' ;", novoIDVenda, dataAtual, dsValorAlterado.Replace("'", "''"), idVenda);

                strSqlInsert.Append(strSql);

                // Items keep their idseqitens so the passenger copy below can find them. The
                // supplier status and commission status are reset to 0 and the item emission date
                // becomes today. IDITEM is not in the column list, so the new rows get whatever
                // the table assigns.
                string strSqlItens = string.Format(@"insert into vendaitens
		                                            (idvenda, idseqitens, idfornecedor, idservico, idprestador, ncotizacao,dsdescricao1,dsdescricao2,dsdescricao3,dsdescricao4,
		                                            dsobsinterna,idmoeda,dstaxabrl,ncambiofornecedor,ncambiocliente,
		                                            npax,nnoites,nquantidade,ntarifamo,ntaxadumo,ntaxaembarquemo,nsegurosmo,
		                                            noutrastaxasmo,nperdesconto,nvalordescontomo,nadiclucromo,nadicdespesamo,
		                                            nadicbrindesmo,nadicbonusmo,npagodiretomo,npagooutrosmo,ntarifanetmo,
		                                            ntotalnetmo,ntarifa,ntaxadu,ntaxaembarque,nseguros,noutrastaxas,
		                                            nvalordesconto,nadiclucro,nadicdespesa,nadicbrindes,nadicbonus,
		                                            npagodireto,npagooutros,ntarifanet,ntotalnet,ndeflator,nbasecomissaomo,
		                                            nbasecomissao,nperover,nperover2,ncomissaoovermo,ncomissaoover,npercomissao,
		                                            ncomissaonormalmo,ncomissaonormal,ncomissaoempresamo,ncomissaoempresa,ndeflatorrepasse,
		                                            nbaserepassemo,nbaserepasse,nperoverrepasse,ncomissaooverrepassemo,ncomissaooverrepasse,
		                                            npercomissaorepasse,ncomissaorepassemo,ncomissaorepasse,nperpromotor,nformacalculopromotor,ncomissaopromotormo,
		                                            ncomissaopromotor,ntaxaccempresamo,ntaxaccempresa,npertaxacccf,ntaxacccf,
		                                            dsorigem,dsdestinos,nadt,nchd,ncolo,nnrquartos,ddatain,ddataout,dsdescricaoapartamento,
		                                            dshorain,dsvooin,dsciain,dshoraout,dsvooout,dsciaout,dvencimentofornecedor,dstipoapartamento,
		                                            idbasetarifaria,dsregime,dsnomeprestador,dsdestino1,dsdestino2,dsdestino3,dsdestino4,
		                                            nstatusfornecedor,nformapagamento,nformalancamento,	ncomissaoremarcrepasse,ncomissaoremarcrepassemo,
		                                            ncomissaobonusrepasse,ncomissaobonusrepassemo,ndiferencacambio,ndiferencacambiomo,ncomissaonormalrepasse,
		                                            ncomissaonormalrepassemo,nperoverrepasse2,ntaxacccfmo,dslocalizadorhotel,idformapagamento,
		                                            tpcontareembolso,ntotalitem,ntotalitemmo,nlucrovenda,netcliente,netclientemo,dsreserva,
		                                            nrav,nravmo,npercomercial,nformacalculocomercial,ncomissaocomercialmo,ncomissaocomercial,
		                                            nmarkup,dsdestinohotel,idcidade,npercomissaoemissor,reserva         ,ddataemissaoitem,
		                                            nflagcomissaoemissorcomercial,nvalordescontoautorizado,dsusuautorizoudesconto,ntaxaantecccempresamo,
		                                            ntaxaantecccempresa,nlucrovendamo,dscidadeprestador,dsservico,nstatusfornecedorcomissao,nperirrf,
		                                            nvalorirrf,nvalorirrfmo,nnumeroapartamento,dstipopax,nprepagamento,nvalorprepagto,
		                                            idmoedaprepagto,ddataprepagto,npagodiretocob,ntarifacob,ntarifanetcob,ntaxaducob,
		                                            ntaxaembarquecob,nseguroscob,noutrastaxascob,ncomissaoovercob,ncomissaonormalcob,ntaxacccfcob,
		                                            ncomissaoempresacob,ntotalnetcob,dspessoaconfirmou,ddatareserva,idveiculo,idguia,
		                                            idmoedacob,nvalorprepagtocob,dsordemcompra,DPRAZOCANCELAMENTO,DSPOLICITACANCELAMENTO)
                                            select 
		                                            '{0}',idseqitens,idfornecedor,idservico,idprestador,
		                                            ncotizacao,dsdescricao1,dsdescricao2,dsdescricao3,dsdescricao4,
		                                            dsobsinterna,idmoeda,dstaxabrl,ncambiofornecedor,ncambiocliente,
		                                            npax,nnoites,nquantidade,ntarifamo,ntaxadumo,ntaxaembarquemo,nsegurosmo,
		                                            noutrastaxasmo,nperdesconto,nvalordescontomo,nadiclucromo,nadicdespesamo,
		                                            nadicbrindesmo,nadicbonusmo,npagodiretomo,npagooutrosmo,ntarifanetmo,
		                                            ntotalnetmo,ntarifa,ntaxadu,ntaxaembarque,nseguros,noutrastaxas,
		                                            nvalordesconto,nadiclucro,nadicdespesa,nadicbrindes,nadicbonus,
		                                            npagodireto,npagooutros,ntarifanet,ntotalnet,ndeflator,nbasecomissaomo,
		                                            nbasecomissao,nperover,nperover2,ncomissaoovermo,ncomissaoover,npercomissao,
		                                            ncomissaonormalmo,ncomissaonormal,ncomissaoempresamo,ncomissaoempresa,ndeflatorrepasse,
		                                            nbaserepassemo,nbaserepasse,nperoverrepasse,ncomissaooverrepassemo,	ncomissaooverrepasse,
		                                            npercomissaorepasse,ncomissaorepassemo,ncomissaorepasse,nperpromotor,nformacalculopromotor,	ncomissaopromotormo,
		                                            ncomissaopromotor,ntaxaccempresamo,ntaxaccempresa,npertaxacccf,ntaxacccf,
		                                            dsorigem,dsdestinos,nadt,nchd,ncolo,nnrquartos,ddatain,ddataout,dsdescricaoapartamento,
		                                            dshorain,dsvooin,dsciain,dshoraout,dsvooout,dsciaout,dvencimentofornecedor,dstipoapartamento,
		                                            idbasetarifaria,dsregime,dsnomeprestador,dsdestino1,dsdestino2,dsdestino3,dsdestino4,
		                                            0,nformapagamento,nformalancamento,ncomissaoremarcrepasse,ncomissaoremarcrepassemo,
		                                            ncomissaobonusrepasse,ncomissaobonusrepassemo,ndiferencacambio,ndiferencacambiomo,ncomissaonormalrepasse
		                                            ,ncomissaonormalrepassemo,nperoverrepasse2,ntaxacccfmo,dslocalizadorhotel,idformapagamento,
		                                            tpcontareembolso,ntotalitem,ntotalitemmo,nlucrovenda,netcliente,netclientemo,dsreserva,
		                                            nrav,nravmo,npercomercial,nformacalculocomercial,ncomissaocomercialmo,ncomissaocomercial,
		                                            nmarkup,dsdestinohotel,idcidade,npercomissaoemissor,reserva,'{1}'
		                                            ,nflagcomissaoemissorcomercial,nvalordescontoautorizado,dsusuautorizoudesconto,ntaxaantecccempresamo,
		                                            ntaxaantecccempresa,nlucrovendamo,dscidadeprestador,dsservico,0,nperirrf,
		                                            nvalorirrf,nvalorirrfmo	,nnumeroapartamento,dstipopax,nprepagamento,nvalorprepagto,
		                                            idmoedaprepagto,ddataprepagto,npagodiretocob,	ntarifacob,ntarifanetcob,ntaxaducob,
		                                            ntaxaembarquecob,nseguroscob,noutrastaxascob,ncomissaoovercob,ncomissaonormalcob,ntaxacccfcob,
		                                            ncomissaoempresacob,ntotalnetcob,dspessoaconfirmou,	ddatareserva,idveiculo,idguia,
		                                            idmoedacob,nvalorprepagtocob,dsordemcompra,DPRAZOCANCELAMENTO,DSPOLICITACANCELAMENTO
                                            from vendaitens where idvenda = '{2}';", novoIDVenda, dataAtual, idVenda);

                strSqlInsert.Append(strSqlItens);

                // Passengers are reset to status 0 with no grouped invoice ids. Each one's IDITEM
                // is looked up among the new sale's items with the same idSeqItens, taking the
                // smallest. For example, if the new items with idSeqItens 2 have IDITEM 501 and
                // 502, a passenger on sequence 2 gets 501. This only works because the item insert
                // comes earlier in the same batch; with no matching item the subquery yields NULL.
                string strSqlVendaPax = string.Format(@"INSERT INTO VendaPax
                                                   (idVenda,idSeqItens,idSeqPax,dsNome,
		                                           dsTipoPassagem,dDatain,ddataout,dsBilheteLocInicial,dsBilheteLocFinal,
		                                           dsDocumento,dNascimento,nControleQuarto,dsTelefone,dsEmail,dsLocalizador,
		                                           dsSobrenome,nStatusFornecedor,idFatAgrupada,IDITEM,IdFatAgrupadaComissao,
		                                           nStatusFornecedorComissao,dsAcompanhante,dsTipoPax,dDataVencimento,nimportadorvenda,idPaxReceptivo)
                                        SELECT 
                                                   '{0}',idSeqItens,idSeqPax,dsNome,
		                                           dsTipoPassagem,dDatain,ddataout,dsBilheteLocInicial,dsBilheteLocFinal,
		                                           dsDocumento,dNascimento,nControleQuarto,dsTelefone,dsEmail,dsLocalizador,
		                                           dsSobrenome,0,0,(SELECT MIN(IDITEM) FROM vendaitens vi WHERE vi.idvenda = '{0}' AND vi.idseqitens = vendapax.idSeqItens),0,
		                                           0,dsAcompanhante,dsTipoPax,dDataVencimento,nimportadorvenda,idPaxReceptivo 
                                        FROM vendapax WHERE idvenda = '{1}';", novoIDVenda, idVenda);


                strSqlInsert.Append(strSqlVendaPax);

                // Card payment rows are copied unchanged apart from IdVenda. Both ids are integers
                // and are written without quotes.
                string strSqlCartoes = string.Format(@"INSERT INTO CartoesDaVenda
		                                                (IdVenda, IdOperadora,  nNumParcelas, nTaxaCC, nTaxaAntecip, nValorCartao, nValorLiquido, 
		                                                dsTipo, dPrimeiroVcto,  nValorCartaoMO, nValorLiquidoMO, 
		                                                idAgrupamentoPagamento, idContaContabil, idMoeda, nCambio, dDataEmissao, tpConta, dscpfcnpj, nrbanco, nragencia, 
		                                                Operacao, nDiaVencimentoCC, dstelefone, dsemail, juros, valorEntrada)
                                                SELECT 
		                                                {0}, IdOperadora, nNumParcelas, nTaxaCC, nTaxaAntecip, nValorCartao, nValorLiquido, 
		                                                dsTipo, dPrimeiroVcto,   nValorCartaoMO, nValorLiquidoMO, 
		                                                idAgrupamentoPagamento, idContaContabil, idMoeda, nCambio, dDataEmissao, tpConta, dscpfcnpj, nrbanco, nragencia, 
		                                                Operacao, nDiaVencimentoCC, dstelefone, dsemail, juros, valorEntrada  
                                                        FROM CartoesDaVenda where IdVenda = {1};", novoIDVenda, idVenda);

                strSqlInsert.Append(strSqlCartoes);

                if (strSqlInsert.Length > 0)
                {
                    // All four statements go to the database in this one call.
                    usuario.executaNaoQuery(strSqlInsert.ToString(), false);
                }
            }
            catch (Exception ex)
            {
                // The user object owns the transaction here, so the rollback goes through it and
                // the exception is then passed on to the caller.
                usuario.cancelaTransacao();
                throw ex;
            }

            return novoIDVenda;

        }

        /// <summary>
        /// Every rejection (open payments or a scheduled item) is thrown before anything is deleted
        /// or updated, so a refused cancellation leaves the sale untouched. After the checks,
        /// accounts of type 1 and ledger entries for the sale are removed. The header is then
        /// reloaded, set to CANCELADA and stamped with the time and user.
        /// </summary>
        public void cancelarVenda(int idVenda, int idUsuarioLogado, string origem, int idSeqItens, int idPromotor)
        {
            // The header is updated through a separate instance loaded by id on the same
            // transaction, not through this object.
            cVendasEmissivo venda = new cVendasEmissivo(this.trasacao);
            cContas contas = new cContas(this.trasacao);
            cLancamentos lancamentos = new cLancamentos(this.trasacao);
            cVendaItensReceptivo cvir = new cVendaItensReceptivo();

            cUsuario usuario = new cUsuario(this.trasacao);
            usuario.addWhere("idusuario", idUsuarioLogado);
            usuario.Carregar();

            // The payment check runs first but its message is only raised after the schedule
            // check. A scheduled item therefore takes precedence when both apply.
            string erro = verificaPagamentosVenda(idVenda, idSeqItens, idPromotor, trasacao);

            // Any positive count of scheduled items on the sale blocks the cancellation.
            var escalas = cvir.VerificarEscalaNaVenda(idVenda);

            if (escalas > 0)
            {
                throw new Exception("<b>PROIBIDO CANCELAMENTO! ITEM ESCALADO NA VENDA!</b>");
            }


            if (!String.IsNullOrEmpty(erro))
            {
                throw new Exception(erro);
            }

            contas.deletacontas(idVenda, 1);
            lancamentos.deletaLancamento(idVenda);

            venda.addWhere("idVenda", idVenda);
            venda.CarregarObj();
            venda.nSituacao = CANCELADA;
            // Stamp format is two-digit day/month/year with 24-hour time, followed by the
            // upper-cased "nmusuario" of the logged user.
            venda.dsAlterou = $"{DateTime.Now.ToString("dd/MM/yy HH:mm:ss")} {usuario.getValorAsString("nmusuario").ToUpper()}";
            venda.UpdateObj(idUsuarioLogado);
            // Exact, case-sensitive match on the origin text.
            if (origem == "INTEGRACAO")
            {
                cIntegracao integracao = new cIntegracao(venda.trasacao);
                integracao.addWhere("idVenda", idVenda);
                // Sets idVenda to null on the integration rows filtered by this sale, which
                // detaches them from the cancelled sale.
                integracao.addCampo("idVenda", null, true);
                integracao.Update(idUsuarioLogado);
            }


        }

        /// <summary>
        /// Each failure throws an Exception whose message starts with "#", and checks stop at the
        /// first failure. The client and branch are always required. The default "receptivo" system
        /// checks that any arrival and departure hours parse as times, and other systems require an
        /// emissor instead. Passenger counts are read from the submitted form rather than from the
        /// object. For an existing sale linked to a package, the package and the package items
        /// matching each sale item's supplier and service are then loaded.
        /// </summary>
        public void validarDadosVenda(CTX ctx, string sistema = "receptivo")
        {
            if (idCliente == 0)
            {
                throw new Exception("#É necessário informar o cliente para a venda.");
            }

            if (idEmpresa == 0)
            {
                throw new Exception("#Selecione uma filial.");
            }

            if (sistema == "receptivo")
            {

                DateTime dHora;
                // An empty string skips the check. A null value does not equal "" and goes to
                // TryParse, which returns false and raises the error.
                if (dsHoraChegada != "" && !DateTime.TryParse(dsHoraChegada, out dHora))
                {
                    throw new Exception("#A Hora de Chegada inválida.");
                }

                if (dsHoraSaida != "" && !DateTime.TryParse(dsHoraSaida, out dHora))
                {
                    throw new Exception("#A Hora de Saida é inválida.");
                }
            }
            else
            {
                if (idEmissor == 0)
                {
                    throw new Exception("#É necessário informar o emissor para a venda.");
                }
            }

            // Missing form values are taken as whatever getInt32 returns for them. The "RED" field
            // counts as a passenger quantity like the other four.
            Int32 nAdt = ctx.Form.getInt32("nAdt");
            Int32 nChd = ctx.Form.getInt32("nChd");
            Int32 nColo = ctx.Form.getInt32("nColo");
            Int32 nMidade = ctx.Form.getInt32("nMidade");
            Int32 nRed = ctx.Form.getInt32("RED");

            // Rejects only when all five counts are zero; one passenger of any kind is enough.
            if (nAdt == 0 && nChd == 0 && nColo == 0 && nMidade == 0 && nRed == 0)
            {
                throw new Exception("#Não foi informado nenhuma quantidade de pax nos dados da Venda.");
            }

            // A sale with no id yet stops here, so the package lookups only run for sales that
            // already exist.
            if (idVenda == 0)
            {
                return;
            }

            if (this.IdPacote != 0)
            {
                cPacotes p = new cPacotes(trasacao);
                p.addWhere("IdPacote", this.IdPacote);
                p.Carregar();

                cVendaItensEmissivo v = new cVendaItensEmissivo(trasacao);
                v.addWhere("idVenda", idVenda);
                foreach (DataRow row in v.getTodosRegistros(false).Rows)
                {
                    cPacotesItens i = new cPacotesItens(trasacao);
                    i.addWhere("idPacote", this.IdPacote);
                    i.addWhere("idFornecedor", row["IDFORNECEDOR"]);
                    i.addWhere("idServico", row["IDSERVICO"]);
                    i.Carregar();
                }


            }

        }

        /// <summary>
        /// Builds and loads a new person object on each call, filtered by the current idEmissor and
        /// bound to the current transaction.
        /// </summary>
        public cPessoas getEmissorVenda()
        {
            cPessoas emissor = new cPessoas(trasacao);
            emissor.addWhere("idPessoa", idEmissor);
            emissor.Carregar();

            return emissor;
        }

        /// <summary>
        /// nSistema equal to EMISSIVO goes to the emissive routine; every other value, including
        /// unknown ones, goes to the receptive routine.
        /// </summary>
        public void processarPagamentosVenda(int idUsuarioSession, string diretorio)
        {
            if (this.nSistema == EMISSIVO)
            {
                processarPagamentosVendaEmissivo(idUsuarioSession, diretorio);
            }
            else
            {
                this.ProcessarPagamentosVendaReceptivo(idUsuarioSession, diretorio);
            }
        }

        /// <summary>
        /// The order matters. Totals are refreshed from calcularRentabilidadeVenda and checked
        /// against the payment tables, then card fees are summed and the situation chosen, and the
        /// header is saved. Accounts, ledger entries and unit updates are generated only when no
        /// credit approval is needed. Any failed check throws before UpdateObj, so the header is
        /// left unsaved.
        /// </summary>
        public void ProcessarPagamentosVendaReceptivo(int idUsuarioSession, string diretorio)
        {

            bool lAutoriza = true;
            decimal totalPagos = 0;

            cUsuarioPermissoes perm = new cUsuarioPermissoes(this.trasacao);
            perm.carregarPermissoes(idUsuarioSession);

            cParametrosContabeis regras = new cParametrosContabeis(this.trasacao);
            regras.carregarParametros(idEmpresa);

            nPerAntecVenda = 0;

            // Stored reports for the sale in the given directory are removed before any totals
            // change.
            removerRelatoriosDaVenda(diretorio);

            DataTable dtVenda = calcularRentabilidadeVenda(idVenda);


            // The header totals are overwritten from the first row of the rentability table, which
            // must therefore have at least one row.
            nTotaldaVenda = Convert.ToDecimal(dtVenda.Rows[0]["totalvenda"]);
            nValorRepasse = Convert.ToDecimal(dtVenda.Rows[0]["totalrepasse"]);
            nPagoCartaoCccf = Convert.ToDecimal(dtVenda.Rows[0]["totalpagodireto"]);
            // Sum of payments already distributed to items, used below to cross-check the card
            // table.
            totalPagos = new cVendaItensReceptivo(trasacao).TotalPagamentoCCCCredito(idVenda);

            // The item count is checked after the totals above have been assigned to the object.
            if (Convert.ToInt32(dtVenda.Rows[0]["itens"]) == 0)
            {
                throw new Exception("#Não foi informado item para a venda.");
            }

            DataTable dtPgto = new cCartoesDaVenda(trasacao).ValorTotalPgto(idVenda);

            // A DBNull total, meaning no card rows, is read as 0.
            decimal totalPago = dtPgto.Rows[0]["totalPgtos"] == DBNull.Value ? 0 : Convert.ToDecimal(dtPgto.Rows[0]["totalPgtos"]);
            decimal diretoCCCF = dtPgto.Rows[0]["diretoFornecedor"] == DBNull.Value ? 0 : Convert.ToDecimal(dtPgto.Rows[0]["diretoFornecedor"]);

            // A distributed sum of 0 skips this check. Otherwise both sums must match exactly:
            // with 500 distributed and 480 on cards, it throws.
            if (totalPagos > 0 && totalPagos != totalPago)
            {
                throw new Exception($"#A soma dos valores distribuidos de pagamento: {totalPagos}  não condizem com o valor total Cartão/deposito:{totalPago}");
            }

            // The sale total must equal store credit plus TOTALEXTRA plus direct supplier payments
            // plus card payments. Prefixing "0" turns a DBNull, which prints as empty, into "0"
            // and leaves 480.50 as "0480.50", which parses to 480.50. For example, 1000 = 200 + 0
            // + 300 + 500 passes.
            if (nTotaldaVenda != nPagoCreditoLoja + TOTALEXTRA + diretoCCCF + Convert.ToDecimal($"0{dtPgto.Rows[0]["totalPgtos"]}"))
            {
                throw new Exception($"#A soma dos valores de pagamento não condizem com o valor total da venda: {nTotaldaVenda}.  Total pago: {nPagoCreditoLoja + TOTALEXTRA + Convert.ToDecimal(dtPgto.Rows[0]["totalPgtos"])}");
            }

            // The card total becomes the store-card paid amount on the header.
            nPagoCartaoLoja = Convert.ToDecimal($"0{dtPgto.Rows[0]["totalPgtos"]}");

            // Equals on the boxed column is true only when it holds a decimal equal to
            // nPagoCartaoCccf. A DBNull value never matches and so always raises this error.
            if (!dtPgto.Rows[0]["diretoFornecedor"].Equals(nPagoCartaoCccf))
            {
                throw new Exception($"A soma dos valores do pagamento Direto não condizem com a soma dos pagaemntos ao fornecedor. Pgto Direto: {nPagoCartaoCccf}. - Pgto Fornecedor: {dtPgto.Rows[0]["totalFornecedor"]}");
            }

            cVendaPax p = new cVendaPax(trasacao);
            p.addWhere("idVenda", idVenda);
            DataTable dtpax = p.getTodosRegistros(false);

            cVendaItensEmissivo i = new cVendaItensEmissivo(trasacao);
            i.addWhere("idVenda", idVenda);
            DataTable dtitens = i.getTodosRegistros(false);

            int nPaxVenda = 0;
            // For each item, counts the passenger rows whose idSeqItens matches the item's
            // IDSEQITENS. The "0" prefix maps null ids to 0.
            foreach (DataRow rowitens in dtitens.Rows)
            {
                nPaxVenda = 0;
                int idseq = Convert.ToInt32($"0{rowitens["NPAX"]}");

                foreach (DataRow paxp in dtpax.Rows)
                {
                    if (Convert.ToInt32($"0{paxp["idSeqItens"]}") == Convert.ToInt32($"0{rowitens["IDSEQITENS"]}"))
                    {
                        nPaxVenda++;
                    }
                }

                decimal nValorDesconto = Convert.ToDecimal(rowitens["NVALORDESCONTO"]);
                decimal nValorDescontoCalculado = Convert.ToDecimal(rowitens["NVALORDESCONTOAUTORIZADO"]);
            }

            // The card currency comes from the accounting parameters loaded for idEmpresa.
            int nMoedaCartao = regras.nMoedaCartaoCredito;
            cCartoesDaVenda cpgtos = new cCartoesDaVenda(trasacao);

            // Card values are recalculated with the header's card exchange rate only when nSistema
            // is EMISSIVO.
            if (this.nSistema == EMISSIVO)
            {
                cpgtos.recalcularValores(idVenda, nMoedaCartao, nCambioCartao, idUsuarioSession);
            }

            DataTable dtPgtos = cpgtos.getDadosCartoesVenda(idVenda);

            // Both fee totals are rebuilt from scratch from the card rows on each call.
            nTotalTaxasCCEmpresa = 0;
            nTotalAntecCCEmpresa = 0;

            decimal nValorParcelasRow = 0;
            decimal nTxCc = 0;
            decimal nTxAntCc = 0;
            decimal nTotalLiquido = 0;

            foreach (DataRow row in dtPgtos.Rows)
            {
                nValorParcelasRow = Convert.ToDecimal(row["nValorCartao"]);
                nTxCc = Convert.ToDecimal(row["nTaxaCC"]);
                nTxAntCc = Convert.ToDecimal(row["nTaxaAntecip"]);

                // Despite its name, this holds the card fee: value × rate / 100. Anticipation is
                // charged on what remains. For example, 1000 at 3% gives a fee of 30, and 970 at
                // 2% gives 19.40 of anticipation.
                nTotalLiquido = nValorParcelasRow * nTxCc / 100;

                // Only rows whose juros is filled in and at most 1 add to the company fee totals.
                // Rows with a blank juros or a value above 1 add nothing.
                if (!string.IsNullOrEmpty(row["juros"].ToString()))
                {
                    if (Convert.ToDecimal(row["juros"]) <= 1)
                    {
                        nTotalTaxasCCEmpresa += nTotalLiquido;
                        nTotalAntecCCEmpresa += (nValorParcelasRow - nTotalLiquido) * nTxAntCc / 100;
                    }
                }

                nTotalLiquido = 0;
            }


            // Processed and automatic by default. A switch to awaiting approval needs both
            // conditions below.
            bool lautomatico = true;
            nSituacao = PROCESSADA;

            // The credit needed is store credit minus repasse. For example, 800 − 300 = 500. With
            // 400 authorized, 401 < 500; if the client's balance for the company is also below
            // 500, the sale waits for approval and no accounts are generated.
            if ((nCreditoAutorizado + 1 < (nPagoCreditoLoja - nValorRepasse)) && (new cPessoas(this.trasacao).getValorSaldo(idCliente, idEmpresa) < (nPagoCreditoLoja - nValorRepasse)))
            {
                lautomatico = false;
                nSituacao = AGUARDANDO_APROVACAO;
            }

            // Cash payments are handled before installment payments for the sale's card rows.
            cpgtos.PagamentoAvista(idVenda);
            cpgtos.PagamentoParcelado(idVenda);

            // When the accounting date prints as empty, the emission date is used in its place.
            if (string.IsNullOrEmpty(dDataContabil.ToString()))
                dDataContabil = dDataEmissao;

            this.AllClean();

            this.UpdateObj(idUsuarioSession);

            // Order inside the block: card fees and emissor data are updated first, then accounts
            // are generated with authorization on, then ledger entries, and finally the items'
            // unit updates.
            if (lautomatico)
            {
                cContas contas = new cContas(this.trasacao);

                atualizarTaxaCartaoeEmissor(idUsuarioSession, 1, 0, IdPacote, dsOpcaoPacote, dDataEmissao);

                contas.gerarContasVenda(this, idUsuarioSession, lAutoriza);
                gerarLancamentos(idUsuarioSession);

                contas.gerarUpdateUnidadesItens(idVenda);
            }
        }

        /// <summary>
        /// The company commission per unit is over plus normal commission minus the CCCF fee. The
        /// net total is (tariff + DU tax + boarding + insurance + other taxes − that commission) ×
        /// quantity, minus what was paid directly. The net tariff is the per-unit tariff minus the
        /// commission. Example: over 5, normal 10, fee 1 give 14; (100 + 20 − 14) × 2 = 212, minus
        /// 12 paid directly = 200; net tariff 86.
        /// </summary>
        public CamposNetFornecedor CalculaCampoNetFornecedor(DataRow drItem)
        {
            CamposNetFornecedor campos = new CamposNetFornecedor();
            campos.NCOMISSAOEMPRESAMO = Convert.ToDecimal(drItem["NCOMISSAOOVERMO"]) + Convert.ToDecimal(drItem["NCOMISSAONORMALMO"]) - Convert.ToDecimal(drItem["NTAXACCCFMO"]);
            campos.NTOTALNETMO = (Convert.ToDecimal(drItem["NTARIFAMO"]) + Convert.ToDecimal(drItem["NTAXADUMO"]) + Convert.ToDecimal(drItem["NTAXAEMBARQUEMO"]) + Convert.ToDecimal(drItem["NSEGUROSMO"]) + Convert.ToDecimal(drItem["NOUTRASTAXASMO"]) - campos.NCOMISSAOEMPRESAMO) * Convert.ToInt32(drItem["NQUANTIDADE"]);
            campos.NTOTALNETMO = campos.NTOTALNETMO - Convert.ToDecimal(drItem["NPAGODIRETOMO"]);
            campos.NTARIFANETMO = Convert.ToDecimal(drItem["NTARIFAMO"]) - campos.NCOMISSAOEMPRESAMO;

            // When NFORMALANCAMENTO is "0", the three amounts are converted with the item's
            // conversion factor and supplier exchange rate. Otherwise they are copied unchanged.
            if (drItem["NFORMALANCAMENTO"].ToString() == "0")
            {
                campos.NCOMISSAOEMPRESA = funcoes.calculacambio(drItem["DSFATORCONVERSAO"].ToString(), campos.NCOMISSAOEMPRESAMO, Convert.ToDecimal(drItem["NCAMBIOFORNECEDOR"]));
                campos.NTOTALNET = funcoes.calculacambio(drItem["DSFATORCONVERSAO"].ToString(), campos.NTOTALNETMO, Convert.ToDecimal(drItem["NCAMBIOFORNECEDOR"]));
                campos.NTARIFANET = funcoes.calculacambio(drItem["DSFATORCONVERSAO"].ToString(), campos.NTARIFANETMO, Convert.ToDecimal(drItem["NCAMBIOFORNECEDOR"]));
            }
            else
            {
                campos.NCOMISSAOEMPRESA = campos.NCOMISSAOEMPRESAMO;
                campos.NTOTALNET = campos.NTOTALNETMO;
                campos.NTARIFANET = campos.NTARIFANETMO;
            }

            return campos;
        }


        /// <summary>
        /// RAV starts from the row's stored values. When the item has extras, the extras profit is
        /// extras × perextralucro and RAV is rebuilt from the extras minus that profit. With extras
        /// but a quantity of 0 or less, NRAVMO becomes 0 while NRAV keeps the row's stored value.
        /// </summary>
        public CamposNetCliente CalculaCampoNetCliente(DataRow drItem, decimal perextralucro)
        {
            CamposNetCliente campos = new CamposNetCliente();
            campos.NRAVMO = Convert.ToDecimal(drItem["NRAVMO"]);
            campos.NRAV = Convert.ToDecimal(drItem["NRAV"]);

            if (Convert.ToDecimal(drItem["NADICEXTRASMO"]) != 0)
            {

                campos.NADICEXTRASLUCROMO = Convert.ToDecimal(drItem["NADICEXTRASMO"]) * perextralucro;

                campos.NRAVMO = 0;

                if (Convert.ToDecimal(drItem["NQUANTIDADE"]) > 0)
                {
                    // RAV is the extras minus the extras profit computed above, spread per unit and
                    // rounded to two places. Example: (90 - 10) / 4 = 20.00. A quantity of 0
                    // leaves RAV at 0.
                    campos.NRAVMO = Math.Round((Convert.ToDecimal(drItem["NADICEXTRASMO"]) - campos.NADICEXTRASLUCROMO) / Convert.ToInt32(drItem["NQUANTIDADE"]), 2);
                    if (drItem["NFORMALANCAMENTO"].ToString() == "0")
                    {
                        campos.NRAV = funcoes.calculacambio(drItem["DSFATORCONVERSAO"].ToString(), campos.NRAVMO, Convert.ToDecimal(drItem["NCAMBIOFORNECEDOR"]));
                    }
                    else
                    {
                        campos.NRAV = campos.NRAVMO;
                    }
                }

            }

            // The repasse commission is normal plus over plus RAV. The CCCF fee is subtracted only
            // when that sum is non-zero, so an item without commission stays at 0 instead of going
            // negative. Example: 10 + 5 + 20 = 35, minus a fee of 1 = 34.
            campos.NCOMISSAOREPASSEMO = Convert.ToDecimal(drItem["NCOMISSAONORMALREPASSEMO"]) + Convert.ToDecimal(drItem["NCOMISSAOOVERREPASSEMO"]) + campos.NRAVMO;
            if (campos.NCOMISSAOREPASSEMO != 0)
            {
                campos.NCOMISSAOREPASSEMO = campos.NCOMISSAOREPASSEMO - Convert.ToDecimal(drItem["NTAXACCCFMO"]);
            }

            // Same conversion rule as the supplier net fields, applied to the repasse commission.
            if (drItem["NFORMALANCAMENTO"].ToString() == "0")
            {
                campos.NCOMISSAOREPASSE = funcoes.calculacambio(drItem["DSFATORCONVERSAO"].ToString(), campos.NCOMISSAOREPASSEMO, Convert.ToDecimal(drItem["NCAMBIOFORNECEDOR"]));
            }
            else
            {
                campos.NCOMISSAOREPASSE = campos.NCOMISSAOREPASSEMO;
            }

            return campos;
        }
    }
}
