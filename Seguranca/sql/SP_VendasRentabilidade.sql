-- Rentability of processed sales (nSituacao 0) in a period, grouped by two chosen keys (such as month and
-- currency), with the per-sale sums of calcularRentabilidadeVenda; every id filter of 0 or '' means all.
CREATE PROCEDURE dbo.SP_VendasRentabilidade
    @DataInicial    datetime,
    @DataFinal      datetime,
    @Filial         int,
    @CentroCusto    int,
    @Emissor        int,
    @Cliente        int,
    @Fornecedor     int,
    @Servico        int,
    @Solicitante    varchar(255),
    @Pacote         int,
    @Promotor       int,
    @Comercial      int,
    @TipoTurismo    int,
    @FileCliente    varchar(255),
    @Moeda          int,
    @TipoReserva    int,
    @VendasPortal   int,  -- 1 only sales imported from a portal, 2 only the others
    @Agrupamento    int,  -- 1 branch, 2 emitter, 3 client, 4 supplier, 5 month (yyyy-MM), 6 currency
    @SubAgrupamento int,  -- same codes
    @QualData       int   -- 1 emission date, 2 accounting date
AS
BEGIN
    SET NOCOUNT ON
    SELECT  grupo,
            subgrupo,
            COUNT(*) AS itens,
            SUM(totalvenda) AS totalvenda,
            SUM(totalvendamo) AS totalvendamo,
            SUM(totalfornecedor) AS totalfornecedor,
            SUM(totalrepasse) AS totalrepasse,
            SUM(totaldespesa) AS totaldespesa,
            SUM(totalemissor) AS totalemissor,
            SUM(totalvenda - totalrepasse - totalfornecedor - totalpagodireto - totaldespesa) AS resultado,
            SUM(totalvenda - totalrepasse - totalfornecedor - totalpagodireto - totaldespesa - totalemissor) AS resultadoliquido,
            CASE WHEN SUM(totalvenda) = 0 THEN 0
                 ELSE CAST(SUM(totalvenda - totalrepasse - totalfornecedor - totalpagodireto - totaldespesa - totalemissor) * 100 / SUM(totalvenda) AS numeric(15,4))
            END AS perrentabilidade
    FROM    (SELECT CASE @Agrupamento WHEN 1 THEN uni.nmunidade WHEN 2 THEN emi.dsrazao WHEN 3 THEN cli.dsrazao WHEN 4 THEN forn.dsrazao
                                      WHEN 5 THEN CONVERT(varchar(7), CASE WHEN @QualData = 2 THEN vm.dDataContabil ELSE vm.dDataEmissao END, 120)
                                      WHEN 6 THEN m.dsNome ELSE '' END AS grupo,
                    CASE @SubAgrupamento WHEN 1 THEN uni.nmunidade WHEN 2 THEN emi.dsrazao WHEN 3 THEN cli.dsrazao WHEN 4 THEN forn.dsrazao
                                         WHEN 5 THEN CONVERT(varchar(7), CASE WHEN @QualData = 2 THEN vm.dDataContabil ELSE vm.dDataEmissao END, 120)
                                         WHEN 6 THEN m.dsNome ELSE '' END AS subgrupo,
                    ISNULL(vi.NTOTALITEM, 0) AS totalvenda,
                    ISNULL(vi.NTOTALITEMMO, 0) AS totalvendamo,
                    ISNULL(vi.NCOMISSAOREPASSE, 0) * ISNULL(vi.NQUANTIDADE, 0) AS totalrepasse,
                    ISNULL(vi.NTOTALNET, 0) AS totalfornecedor,
                    ISNULL(vi.NPAGODIRETO, 0) AS totalpagodireto,
                    ISNULL(vi.NVALORIRRF, 0) + ISNULL(vi.NADICBONUS, 0) + ISNULL(vi.NADICBRINDES, 0) + ISNULL(vi.NADICDESPESA, 0) + ISNULL(vi.NTAXAPROVISAO, 0)
                        + (ISNULL(vi.NTAXACCEMPRESA, 0) + ISNULL(vi.NTAXAANTECCCEMPRESA, 0) + ISNULL(vi.NCOMISSAOPROMOTOR, 0) + ISNULL(vi.NTAXACREDITOS, 0)) * ISNULL(vi.NQUANTIDADE, 0) AS totaldespesa,
                    ISNULL(vi.NCOMISSAOEMISSOR, 0) * ISNULL(vi.NQUANTIDADE, 0) AS totalemissor
             FROM   vendames vm
                    JOIN vendaitens vi ON vi.IDVENDA = vm.idVenda
                    LEFT JOIN unidades uni ON uni.idunidade = vm.idEmpresa
                    LEFT JOIN pessoas emi ON emi.idpessoa = vm.idEmissor
                    LEFT JOIN pessoas cli ON cli.idpessoa = vm.idCliente
                    LEFT JOIN pessoas forn ON forn.idpessoa = vi.IDFORNECEDOR
                    LEFT JOIN moedas m ON m.IdMoeda = vi.IDMOEDA
             WHERE  vm.nSituacao = 0
                    AND ISNULL(vi.TIPOVENDA, '') NOT IN ('REEMBOLSO', 'PRODUTO_COMPRA')
                    AND CASE WHEN @QualData = 2 THEN vm.dDataContabil ELSE vm.dDataEmissao END >= @DataInicial
                    AND CASE WHEN @QualData = 2 THEN vm.dDataContabil ELSE vm.dDataEmissao END < DATEADD(day, 1, @DataFinal)
                    AND (@Filial = 0 OR vm.idEmpresa = @Filial)
                    AND (@CentroCusto = 0 OR vm.idCentroCusto = @CentroCusto)
                    AND (@Emissor = 0 OR vm.idEmissor = @Emissor)
                    AND (@Cliente = 0 OR vm.idCliente = @Cliente)
                    AND (@Fornecedor = 0 OR vi.IDFORNECEDOR = @Fornecedor)
                    AND (@Servico = 0 OR vi.IDSERVICO = @Servico)
                    AND (@Solicitante = '' OR vm.dsSolicitante = @Solicitante)
                    AND (@Pacote = 0 OR vm.IdPacote = @Pacote)
                    AND (@Promotor = 0 OR vm.idPromotor = @Promotor)
                    AND (@Comercial = 0 OR vm.idComercial = @Comercial)
                    AND (@TipoTurismo = 0 OR vm.idTipoTurismo = @TipoTurismo)
                    AND (@FileCliente = '' OR vm.nFileCliente = @FileCliente)
                    AND (@Moeda = 0 OR vi.IDMOEDA = @Moeda)
                    AND (@TipoReserva = 0 OR vm.idTipoReserva = @TipoReserva)
                    AND (@VendasPortal = 0 OR (@VendasPortal = 1 AND vm.NIMPORTADORVENDA IS NOT NULL)
                                           OR (@VendasPortal = 2 AND vm.NIMPORTADORVENDA IS NULL))) AS rentabilidade
    GROUP BY grupo, subgrupo
    ORDER BY grupo, subgrupo
END
GO
