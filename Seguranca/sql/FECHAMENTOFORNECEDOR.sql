-- Supplier closing: one row per sold passenger with the item's values in the billing currency, prepaid, paid and still to pay
-- (Apagar; ApagarOrigem at the supplier's rate, ApagarRecalculado at the purchase rate or @Cambio, in local currency).
-- @AberFech: 0 open, 1 paid, 2 conferred, 3 paid with commission pending, 4 conferred or open for an invoice, 6 conferred in RAS/APR sales.
CREATE PROCEDURE dbo.FECHAMENTOFORNECEDOR
    @DataInicial       datetime,
    @DataFinal         datetime,
    @Fornecedor        int = 0,
    @Servico           int = 0,
    @Pacote            int = 0,
    @Filial            int = 0,
    @Moeda             int = 0,
    @AberFech          int = 0,
    @Bsp               int = 2,
    @TipoPassagem      varchar(255) = 'T',
    @QualPeriodo       int = 0,
    @PagtoIVCC         int = 2,
    @Cambio            decimal(18,6) = 0,
    @NdigBilhete       int = 0,
    @ComissaoDepois    int = 0,
    @AtualizarValores  int = 0,
    @FaturaConferencia varchar(255) = '',
    @Venda             int = 0,
    @QualOrdem         int = 0
AS
BEGIN
    SET NOCOUNT ON
    -- @TipoPassagem '4:text' (or '4:NN:surname/name') is a search, and @NdigBilhete then says what it searches:
    -- 1 surname/name, 2 name or surname, 3 locator, 4 ticket, 5 integrator code, 6 sale number, 10 an invalid sale number.
    DECLARE @Pesquisa varchar(255) = ''
    DECLARE @QualPesquisa int = 0
    DECLARE @Sobrenome varchar(255) = ''
    DECLARE @Nome varchar(255) = ''
    DECLARE @pos int = 0
    IF LEFT(@TipoPassagem, 2) = '4:'
    BEGIN
        SET @Pesquisa = SUBSTRING(@TipoPassagem, 3, 255)
        SET @pos = CHARINDEX(':', @Pesquisa)
        IF @pos BETWEEN 2 AND 4 AND CHARINDEX('/', @Pesquisa) > @pos
            SET @Pesquisa = SUBSTRING(@Pesquisa, @pos + 1, 255)
        SET @QualPesquisa = @NdigBilhete
        SET @pos = CHARINDEX('/', @Pesquisa)
        IF @pos > 0
        BEGIN
            SET @Sobrenome = LTRIM(RTRIM(LEFT(@Pesquisa, @pos - 1)))
            SET @Nome = LTRIM(RTRIM(SUBSTRING(@Pesquisa, @pos + 1, 255)))
        END
    END

    SELECT  t.*,
            CAST(CASE WHEN t.MoedaCobranca > 1 AND t.CambioFornec > 0 THEN t.Apagar * t.CambioFornec ELSE t.Apagar END AS numeric(15,2)) AS ApagarOrigem,
            CAST(CASE WHEN t.MoedaCobranca <= 1 THEN t.Apagar
                      WHEN @AtualizarValores = 1 AND @Cambio > 0 THEN t.Apagar * @Cambio
                      WHEN t.CambioCompra > 0 THEN t.Apagar * t.CambioCompra
                      ELSE t.Apagar * t.CambioFornec END AS numeric(15,2)) AS ApagarRecalculado
    FROM   (SELECT  p.idVendaPax, m.idVenda AS idvenda, i.IDSEQITENS AS idseqitens, p.idSeqPax AS idseqpax, i.IDITEM AS iditem,
                    m.idEmpresa AS idempresa, u.nmunidade AS Filial,
                    CASE m.nSituacao WHEN 0 THEN 'PRO' WHEN 1 THEN 'RAS' WHEN 2 THEN 'APR' WHEN 3 THEN 'CAN' ELSE 'X' END AS SituacaodaVenda,
                    i.DSLOCALIZADORHOTEL AS Localizador, i.NIMPORTADORVENDA AS nImportador, p.dsBilheteLocInicial,
                    CASE WHEN @NdigBilhete > 0 AND @QualPesquisa = 0 THEN RIGHT(p.dsBilheteLocInicial, @NdigBilhete) ELSE p.dsBilheteLocInicial END AS Etickt,
                    p.dsTipoPassagem AS dstipoPassagem, p.dsAcompanhante AS Acompanhante,
                    CASE WHEN @ComissaoDepois = 1 AND p.nStatusFornecedor = 1 AND ISNULL(p.nStatusFornecedorComissao, 0) <> 1 THEN 3
                         ELSE ISNULL(p.nStatusFornecedor, 0) END AS nstatusfornecedor,
                    i.IDFORNECEDOR AS idfornecedor, f.dsrazao AS NomeFornecedor, i.IDPRESTADOR AS idPrestador, i.DSNOMEPRESTADOR AS dsnomePrestador,
                    i.DDATAEMISSAOITEM AS DataEmissao, i.DVENCIMENTOFORNECEDOR AS vencimento, i.DDATAIN AS ddatain, i.DDATAOUT AS ddataout,
                    ISNULL(p.dsSobrenome, '') + ' / ' + ISNULL(p.dsNome, '') AS NomePax,
                    p.idFatAgrupada, p.idFatAgrupadaComissao, p.dsfaturaconferencia, p.dsFaturaFornecedor, p.dDataConferencia,
                    CASE WHEN p.nStatusFornecedor = 1 THEN p.dtPagamento ELSE p.dDataConferencia END AS dDataPagto,
                    ISNULL(i.IDMOEDACOB, 0) AS MoedaCobranca, mc.dsSimbolo AS NomeMoeda,
                    ISNULL(i.NCAMBIOFORNECEDOR, 0) AS CambioFornec, ISNULL(p.nCambioComprado, 0) AS CambioCompra,
                    ISNULL(i.NTARIFACOB, 0) AS Tarifa, ISNULL(i.NTARIFACOB, 0) AS TarifaMoeda, ISNULL(i.NTAXADUCOB, 0) AS TaxaDu,
                    ISNULL(i.NTAXAEMBARQUECOB, 0) + ISNULL(i.NSEGUROSCOB, 0) + ISNULL(i.NOUTRASTAXASCOB, 0) AS Taxas,
                    ISNULL(i.NCOMISSAOOVERCOB, 0) AS ComissaoOver, ISNULL(i.NCOMISSAONORMALCOB, 0) AS Comissao, ISNULL(i.NTAXACCCFCOB, 0) AS TaxaAdm,
                    ISNULL(i.NCOMISSAOEMPRESACOB, 0) AS TotalComissao, ISNULL(i.NCOMISSAOEMPRESA, 0) AS TotalComissaoOrigem,
                    CAST(ISNULL(i.NPAGODIRETOCOB, 0) / ISNULL(NULLIF(i.NPAX, 0), 1) AS numeric(18,2)) AS PagoDireto,
                    CAST(ISNULL(i.NTOTALNETCOB, 0) / ISNULL(NULLIF(i.NPAX, 0), 1) AS numeric(18,2)) AS ValorNet,
                    CAST(ISNULL(i.NTOTALNET, 0) / ISNULL(NULLIF(i.NPAX, 0), 1) AS numeric(18,2)) AS ValorNetOrigem,
                    CAST(ISNULL(i.NVALORPREPAGTOCOB, 0) / ISNULL(NULLIF(i.NPAX, 0), 1) + ISNULL(p.VLPARCIALCOB, 0) AS numeric(15,2)) AS PrePagto,
                    ISNULL(p.VLPARCIALCOB, 0) + ISNULL(p.VLPAGOCOB, 0) + ISNULL(p.VLPAGOCOMISSAOCOB, 0) AS nTotalPago,
                    CAST((ISNULL(i.NTOTALNETCOB, 0) - ISNULL(i.NVALORPREPAGTOCOB, 0)) / ISNULL(NULLIF(i.NPAX, 0), 1)
                         - ISNULL(p.VLPARCIALCOB, 0) - ISNULL(p.VLPAGOCOB, 0) - ISNULL(p.VLPAGOCOMISSAOCOB, 0) AS numeric(15,2)) AS Apagar,
                    ISNULL((SELECT SUM(pg.nvalor) FROM pagamentos pg JOIN contas ct ON ct.idconta = pg.idconta
                            WHERE ct.idvenda = m.idVenda AND ct.tpconta = 1), 0) AS PgtoCliente
            FROM    vendapax p
                    JOIN vendaitens i ON i.IDVENDA = p.idVenda AND i.IDSEQITENS = p.idSeqItens
                    JOIN vendames m ON m.idVenda = p.idVenda
                    LEFT JOIN pessoas f ON f.idpessoa = i.IDFORNECEDOR
                    LEFT JOIN unidades u ON u.idunidade = m.idEmpresa
                    LEFT JOIN servicos s ON s.idservico = i.IDSERVICO
                    LEFT JOIN moedas mc ON mc.IdMoeda = i.IDMOEDACOB
            WHERE   (ISNULL(m.nSistema, 0) <> 1 OR s.dsCateg IN ('A', 'H'))
                    AND ((@AberFech = 6 AND m.nSituacao IN (1, 2)) OR (@AberFech <> 6 AND ISNULL(m.nSituacao, 0) <> 3))
                    AND ((@AberFech = 0 AND ISNULL(p.nStatusFornecedor, 0) = 0 AND ISNULL(p.nStatusFornecedorComissao, 0) = 0)
                      OR (@AberFech = 1 AND p.nStatusFornecedor = 1)
                      OR (@AberFech = 2 AND p.nStatusFornecedor = 2 AND p.nStatusFornecedorComissao = 2)
                      OR (@AberFech = 3 AND p.nStatusFornecedor = 1 AND ISNULL(p.nStatusFornecedorComissao, 0) <> 1)
                      OR (@AberFech = 4 AND (p.nStatusFornecedor = 2 OR p.nStatusFornecedorComissao = 2
                                             OR (ISNULL(p.nStatusFornecedor, 0) = 0 AND ISNULL(p.nStatusFornecedorComissao, 0) = 0)))
                      OR (@AberFech = 6 AND (p.nStatusFornecedor = 2 OR p.nStatusFornecedorComissao = 2))
                      OR @AberFech NOT IN (0, 1, 2, 3, 4, 6))
                    AND ((@FaturaConferencia <> '' OR @Venda > 0) AND @AberFech <> 4
                      OR (@QualPeriodo = 0 AND i.DDATAEMISSAOITEM >= @DataInicial AND i.DDATAEMISSAOITEM <= @DataFinal)
                      OR (@QualPeriodo = 1 AND i.DVENCIMENTOFORNECEDOR >= @DataInicial AND i.DVENCIMENTOFORNECEDOR <= @DataFinal)
                      OR (@QualPeriodo = 2 AND i.DDATAIN >= @DataInicial AND i.DDATAIN <= @DataFinal)
                      OR (@QualPeriodo = 3 AND i.DDATAOUT >= @DataInicial AND i.DDATAOUT <= @DataFinal)
                      OR @QualPeriodo NOT IN (0, 1, 2, 3))
                    AND (@FaturaConferencia = '' OR p.dsfaturaconferencia = @FaturaConferencia
                         OR (@AberFech = 4 AND ISNULL(p.dsfaturaconferencia, '') = ''))
                    AND (@Fornecedor = 0 OR i.IDFORNECEDOR = @Fornecedor)
                    AND (@Servico = 0 OR i.IDSERVICO = @Servico)
                    AND (@Pacote = 0 OR m.IdPacote = @Pacote)
                    AND (@Filial = 0 OR m.idEmpresa = @Filial)
                    AND (@Moeda = 0 OR i.IDMOEDACOB = @Moeda)
                    AND (@Venda = 0 OR m.idVenda = @Venda)
                    AND (@Bsp = 2 OR (@Bsp = 0 AND f.idCategoria LIKE '%-FAB-%') OR (@Bsp = 1 AND ISNULL(f.idCategoria, '') NOT LIKE '%-FAB-%'))
                    AND (@PagtoIVCC = 2 OR (@PagtoIVCC = 0 AND i.NPAGODIRETO > 0) OR (@PagtoIVCC = 1 AND i.NPAGOOUTROS > 0))
                    AND (@TipoPassagem IN ('', 'T') OR LEFT(@TipoPassagem, 2) = '4:' OR p.dsTipoPassagem = @TipoPassagem)
                    AND (@QualPesquisa = 0
                      OR (@QualPesquisa = 1 AND p.dsSobrenome LIKE '%' + @Sobrenome + '%' AND p.dsNome LIKE '%' + @Nome + '%')
                      OR (@QualPesquisa = 2 AND (p.dsNome LIKE '%' + @Pesquisa + '%' OR p.dsSobrenome LIKE '%' + @Pesquisa + '%'))
                      OR (@QualPesquisa = 3 AND i.DSLOCALIZADORHOTEL LIKE '%' + @Pesquisa + '%')
                      OR (@QualPesquisa = 4 AND p.dsBilheteLocInicial LIKE '%' + @Pesquisa + '%')
                      OR (@QualPesquisa = 5 AND i.NIMPORTADORVENDA LIKE '%' + @Pesquisa + '%')
                      OR (@QualPesquisa = 6 AND CAST(p.idVenda AS varchar(20)) = @Pesquisa))) t
    ORDER BY CASE WHEN @AberFech = 4 THEN t.dsfaturaconferencia END DESC,
             CASE WHEN @AberFech <> 4 THEN t.idPrestador END,
             CASE WHEN @AberFech <> 4 THEN t.dsnomePrestador END,
             CASE WHEN @QualOrdem = 0 THEN t.dsBilheteLocInicial END,
             CASE WHEN @QualOrdem = 1 THEN t.dsBilheteLocInicial END DESC,
             CASE WHEN @QualOrdem = 2 THEN t.Localizador END,
             CASE WHEN @QualOrdem = 3 THEN t.Localizador END DESC,
             CASE WHEN @QualOrdem = 4 THEN t.NomePax END,
             CASE WHEN @QualOrdem = 5 THEN t.NomePax END DESC,
             CASE WHEN @QualOrdem = 6 THEN t.idvenda END,
             CASE WHEN @QualOrdem = 7 THEN t.idvenda END DESC
END
GO
