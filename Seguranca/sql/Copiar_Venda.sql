-- Copies sale @idVenda (header, items, passengers, card payments) to the new sale @idVendaNova as a draft
-- emitted today, as cVendasEmissivo.copiarVenda does; @idFornecedor / @idEmissor / @idCliente other than 0
-- replace the items' supplier / the emitter / the client, @idPax other than 0 copies only that passenger.
CREATE PROCEDURE dbo.Copiar_Venda
    @idVenda      int,
    @idUsuario    int,
    @dsIncluiu    varchar(255),
    @idVendaNova  int,
    @idFornecedor int = 0,
    @idEmissor    int = 0,
    @idCliente    int = 0,
    @idPax        int = 0
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @hoje datetime
    SET @hoje = CAST(GETDATE() AS date)

    INSERT INTO vendames
           (idVenda, dDataEmissao, dDataContabil, dsObservacoes1, dsObservacoes2, dsObservacoes3, nSituacao, nTotaldaVenda,
            nPagoDinheiro, nPagoChequesPre, nPagoCreditoLoja, nPagoFinanceira, nPagoCartaoLoja, nPagoCartaoCccf,
            nparcelasCredLoja, nContaRecDinheiro, idEmissor, idCliente, idPromotor, idEmpresa, idfinanceira,
            nPerImposto, nValorImposto, nNotaFiscal, nTotalTaxasCCEmpresa, dsCobrarTaxaCliente, dsObsCredito,
            idCentroCusto, IdPacote, dsIncluiu, dVencimentoRepasse, dVencimentoUnico, idbanco, nCambio, idMoeda,
            idCartaoTerceiro, nParcelasCartaoTerceiro, nValorRepasse, nCambioDinheiro, nPagoDinheiroMoeda,
            idComercial, nTotalAntecCCEmpresa, nCambioCartao,
            nPerAntecVenda, nPagoCartaoLojaMo, nValorIRRF, nFileCliente, idTipoReserva, idTipoTurismo, idIdioma, idHotel,
            dDataChegada, dDataSaida, dsHoraChegada, dsHoraSaida, nAdt, nChd, nColo, nMidade, dsNomePax, idTransporteChegada,
            idLocalChegada, idLocalSaida, idTransporteSaida, nSistema, dsTransporteChegada, dsTransporteSaida,
            FLRECEPTIVO, idUsuario, dtHora)
    SELECT  @idVendaNova, @hoje, dDataContabil, dsObservacoes1, dsObservacoes2, dsObservacoes3, 1, nTotaldaVenda,
            nPagoDinheiro, nPagoChequesPre, nPagoCreditoLoja, nPagoFinanceira, nPagoCartaoLoja, nPagoCartaoCccf,
            nparcelasCredLoja, nContaRecDinheiro,
            CASE WHEN @idEmissor = 0 THEN idEmissor ELSE @idEmissor END,
            CASE WHEN @idCliente = 0 THEN idCliente ELSE @idCliente END,
            idPromotor, idEmpresa, idfinanceira,
            nPerImposto, nValorImposto, nNotaFiscal, nTotalTaxasCCEmpresa, dsCobrarTaxaCliente, dsObsCredito,
            idCentroCusto, IdPacote, @dsIncluiu, dVencimentoRepasse, dVencimentoUnico, idbanco, nCambio, idMoeda,
            idCartaoTerceiro, nParcelasCartaoTerceiro, nValorRepasse, nCambioDinheiro, nPagoDinheiroMoeda,
            idComercial, nTotalAntecCCEmpresa, nCambioCartao,
            nPerAntecVenda, nPagoCartaoLojaMo, nValorIRRF, nFileCliente, idTipoReserva, idTipoTurismo, idIdioma, idHotel,
            dDataChegada, dDataSaida, dsHoraChegada, dsHoraSaida, nAdt, nChd, nColo, nMidade, dsNomePax, idTransporteChegada,
            idLocalChegada, idLocalSaida, idTransporteSaida, nSistema, dsTransporteChegada, dsTransporteSaida,
            FLRECEPTIVO, @idUsuario, GETDATE()
    FROM    vendames
    WHERE   idVenda = @idVenda

    -- Items get new IDITEM keys (IDENTITY) and keep their IDSEQITENS, which links the passengers below.
    INSERT INTO vendaitens
           (idvenda, idseqitens, idfornecedor, idservico, idprestador, ncotizacao, dsdescricao1, dsdescricao2, dsdescricao3, dsdescricao4,
            dsobsinterna, idmoeda, dstaxabrl, ncambiofornecedor, ncambiocliente,
            npax, nnoites, nquantidade, ntarifamo, ntaxadumo, ntaxaembarquemo, nsegurosmo,
            noutrastaxasmo, nperdesconto, nvalordescontomo, nadiclucromo, nadicdespesamo,
            nadicbrindesmo, nadicbonusmo, npagodiretomo, npagooutrosmo, ntarifanetmo,
            ntotalnetmo, ntarifa, ntaxadu, ntaxaembarque, nseguros, noutrastaxas,
            nvalordesconto, nadiclucro, nadicdespesa, nadicbrindes, nadicbonus,
            npagodireto, npagooutros, ntarifanet, ntotalnet, ndeflator, nbasecomissaomo,
            nbasecomissao, nperover, nperover2, ncomissaoovermo, ncomissaoover, npercomissao,
            ncomissaonormalmo, ncomissaonormal, ncomissaoempresamo, ncomissaoempresa, ndeflatorrepasse,
            nbaserepassemo, nbaserepasse, nperoverrepasse, ncomissaooverrepassemo, ncomissaooverrepasse,
            npercomissaorepasse, ncomissaorepassemo, ncomissaorepasse, nperpromotor, nformacalculopromotor, ncomissaopromotormo,
            ncomissaopromotor, ntaxaccempresamo, ntaxaccempresa, npertaxacccf, ntaxacccf,
            dsorigem, dsdestinos, nadt, nchd, ncolo, nnrquartos, ddatain, ddataout, dsdescricaoapartamento,
            dshorain, dsvooin, dsciain, dshoraout, dsvooout, dsciaout, dvencimentofornecedor, dstipoapartamento,
            idbasetarifaria, dsregime, dsnomeprestador, dsdestino1, dsdestino2, dsdestino3, dsdestino4,
            nstatusfornecedor, nformapagamento, nformalancamento, ncomissaoremarcrepasse, ncomissaoremarcrepassemo,
            ncomissaobonusrepasse, ncomissaobonusrepassemo, ndiferencacambio, ndiferencacambiomo, ncomissaonormalrepasse,
            ncomissaonormalrepassemo, nperoverrepasse2, ntaxacccfmo, dslocalizadorhotel, idformapagamento,
            tpcontareembolso, ntotalitem, ntotalitemmo, nlucrovenda, netcliente, netclientemo, dsreserva,
            nrav, nravmo, npercomercial, nformacalculocomercial, ncomissaocomercialmo, ncomissaocomercial,
            nmarkup, dsdestinohotel, idcidade, npercomissaoemissor, reserva, ddataemissaoitem,
            nflagcomissaoemissorcomercial, nvalordescontoautorizado, dsusuautorizoudesconto, ntaxaantecccempresamo,
            ntaxaantecccempresa, nlucrovendamo, dscidadeprestador, dsservico, nstatusfornecedorcomissao, nperirrf,
            nvalorirrf, nvalorirrfmo, nnumeroapartamento, dstipopax, nprepagamento, nvalorprepagto,
            idmoedaprepagto, ddataprepagto, npagodiretocob, ntarifacob, ntarifanetcob, ntaxaducob,
            ntaxaembarquecob, nseguroscob, noutrastaxascob, ncomissaoovercob, ncomissaonormalcob, ntaxacccfcob,
            ncomissaoempresacob, ntotalnetcob, dspessoaconfirmou, ddatareserva, idveiculo, idguia,
            idmoedacob, nvalorprepagtocob, dsordemcompra, DPRAZOCANCELAMENTO, DSPOLICITACANCELAMENTO)
    SELECT  @idVendaNova, idseqitens, CASE WHEN @idFornecedor = 0 THEN idfornecedor ELSE @idFornecedor END,
            idservico, idprestador, ncotizacao, dsdescricao1, dsdescricao2, dsdescricao3, dsdescricao4,
            dsobsinterna, idmoeda, dstaxabrl, ncambiofornecedor, ncambiocliente,
            npax, nnoites, nquantidade, ntarifamo, ntaxadumo, ntaxaembarquemo, nsegurosmo,
            noutrastaxasmo, nperdesconto, nvalordescontomo, nadiclucromo, nadicdespesamo,
            nadicbrindesmo, nadicbonusmo, npagodiretomo, npagooutrosmo, ntarifanetmo,
            ntotalnetmo, ntarifa, ntaxadu, ntaxaembarque, nseguros, noutrastaxas,
            nvalordesconto, nadiclucro, nadicdespesa, nadicbrindes, nadicbonus,
            npagodireto, npagooutros, ntarifanet, ntotalnet, ndeflator, nbasecomissaomo,
            nbasecomissao, nperover, nperover2, ncomissaoovermo, ncomissaoover, npercomissao,
            ncomissaonormalmo, ncomissaonormal, ncomissaoempresamo, ncomissaoempresa, ndeflatorrepasse,
            nbaserepassemo, nbaserepasse, nperoverrepasse, ncomissaooverrepassemo, ncomissaooverrepasse,
            npercomissaorepasse, ncomissaorepassemo, ncomissaorepasse, nperpromotor, nformacalculopromotor, ncomissaopromotormo,
            ncomissaopromotor, ntaxaccempresamo, ntaxaccempresa, npertaxacccf, ntaxacccf,
            dsorigem, dsdestinos, nadt, nchd, ncolo, nnrquartos, ddatain, ddataout, dsdescricaoapartamento,
            dshorain, dsvooin, dsciain, dshoraout, dsvooout, dsciaout, dvencimentofornecedor, dstipoapartamento,
            idbasetarifaria, dsregime, dsnomeprestador, dsdestino1, dsdestino2, dsdestino3, dsdestino4,
            0, nformapagamento, nformalancamento, ncomissaoremarcrepasse, ncomissaoremarcrepassemo,
            ncomissaobonusrepasse, ncomissaobonusrepassemo, ndiferencacambio, ndiferencacambiomo, ncomissaonormalrepasse,
            ncomissaonormalrepassemo, nperoverrepasse2, ntaxacccfmo, dslocalizadorhotel, idformapagamento,
            tpcontareembolso, ntotalitem, ntotalitemmo, nlucrovenda, netcliente, netclientemo, dsreserva,
            nrav, nravmo, npercomercial, nformacalculocomercial, ncomissaocomercialmo, ncomissaocomercial,
            nmarkup, dsdestinohotel, idcidade, npercomissaoemissor, reserva, @hoje,
            nflagcomissaoemissorcomercial, nvalordescontoautorizado, dsusuautorizoudesconto, ntaxaantecccempresamo,
            ntaxaantecccempresa, nlucrovendamo, dscidadeprestador, dsservico, 0, nperirrf,
            nvalorirrf, nvalorirrfmo, nnumeroapartamento, dstipopax, nprepagamento, nvalorprepagto,
            idmoedaprepagto, ddataprepagto, npagodiretocob, ntarifacob, ntarifanetcob, ntaxaducob,
            ntaxaembarquecob, nseguroscob, noutrastaxascob, ncomissaoovercob, ncomissaonormalcob, ntaxacccfcob,
            ncomissaoempresacob, ntotalnetcob, dspessoaconfirmou, ddatareserva, idveiculo, idguia,
            idmoedacob, nvalorprepagtocob, dsordemcompra, DPRAZOCANCELAMENTO, DSPOLICITACANCELAMENTO
    FROM    vendaitens
    WHERE   idvenda = @idVenda
    ORDER BY IDITEM

    -- Passengers point at the copied item of their IDSEQITENS, with supplier status and grouped billing reset.
    INSERT INTO vendapax
           (idVenda, idSeqItens, idSeqPax, dsNome, dsTipoPassagem, dDatain, ddataout, dsBilheteLocInicial, dsBilheteLocFinal,
            dsDocumento, dNascimento, nControleQuarto, dsTelefone, dsEmail, dsLocalizador,
            dsSobrenome, nStatusFornecedor, idFatAgrupada, IDITEM, IdFatAgrupadaComissao,
            nStatusFornecedorComissao, dsAcompanhante, dsTipoPax, dDataVencimento, nimportadorvenda, idPaxReceptivo)
    SELECT  @idVendaNova, vp.idSeqItens, vp.idSeqPax, vp.dsNome, vp.dsTipoPassagem, vp.dDatain, vp.ddataout, vp.dsBilheteLocInicial, vp.dsBilheteLocFinal,
            vp.dsDocumento, vp.dNascimento, vp.nControleQuarto, vp.dsTelefone, vp.dsEmail, vp.dsLocalizador,
            vp.dsSobrenome, 0, 0, (SELECT MIN(vi.IDITEM) FROM vendaitens vi WHERE vi.idvenda = @idVendaNova AND vi.idseqitens = vp.idSeqItens), 0,
            0, vp.dsAcompanhante, vp.dsTipoPax, vp.dDataVencimento, vp.nimportadorvenda, vp.idPaxReceptivo
    FROM    vendapax vp
    WHERE   vp.idVenda = @idVenda AND (@idPax = 0 OR vp.idVendaPax = @idPax)

    INSERT INTO cartoesdavenda
           (IdVenda, IdOperadora, nNumParcelas, nTaxaCC, nTaxaAntecip, nValorCartao, nValorLiquido,
            dsTipo, dPrimeiroVcto, nValorCartaoMO, nValorLiquidoMO,
            idAgrupamentoPagamento, idContaContabil, idMoeda, nCambio, dDataEmissao, tpConta, dscpfcnpj, nrbanco, nragencia,
            Operacao, nDiaVencimentoCC, dstelefone, dsemail, juros, valorEntrada)
    SELECT  @idVendaNova, IdOperadora, nNumParcelas, nTaxaCC, nTaxaAntecip, nValorCartao, nValorLiquido,
            dsTipo, dPrimeiroVcto, nValorCartaoMO, nValorLiquidoMO,
            idAgrupamentoPagamento, idContaContabil, idMoeda, nCambio, dDataEmissao, tpConta, dscpfcnpj, nrbanco, nragencia,
            Operacao, nDiaVencimentoCC, dstelefone, dsemail, juros, valorEntrada
    FROM    cartoesdavenda
    WHERE   IdVenda = @idVenda
END
GO
