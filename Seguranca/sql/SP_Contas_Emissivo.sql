-- Accounts (contas) of emissive sales for the invoice screen: with @Fatura those of that invoice, otherwise the open ones not yet invoiced,
-- filtered by currency, title number, authorisation, period (@QualPeriodo 0 emission, 1 due date), person, branches, clients, title types,
-- card grouping and kind (@TipoConta 1 receivable, 2 payable, 3 payable of sales whose client receivables are all closed); 0 or '' = all.
CREATE PROCEDURE dbo.SP_Contas_Emissivo
    @Fatura       int,
    @idMoeda      int,
    @QualPeriodo  int,
    @NumTitulo    int,
    @Autorizacao  varchar(100),
    @DataInicial  datetime,
    @DataFinal    datetime,
    @Pessoa       int,
    @Filial       varchar(max),
    @Cliente      varchar(max),
    @TipoTitulo   varchar(max),
    @Agrupamento  int,
    @TipoConta    int
AS
BEGIN
    SET NOCOUNT ON

    SELECT c.idconta, c.idtitulo, c.idparcela, c.idvenda, c.nrfatura, c.tpconta,
           CASE c.tpconta WHEN 1 THEN 'R' ELSE 'P' END AS TC,
           c.dsnfautorizacao,
           CONVERT(varchar(10), c.dtemissao, 103) AS dtemissao,
           CONVERT(varchar(10), c.dtvencimento, 103) AS dtvencimento,
           c.idcreddev, p.dsrazao AS NomePessoa, vm.idcliente, cve.dsrazao AS NomeClientedaVenda,
           t.dstipotitulo AS TipoTitulo, c.idmoeda, m.dsSimbolo AS Moeda, c.vltitulo, c.vltitulomo,
           ISNULL((SELECT SUM(CASE c.idmoeda WHEN 1 THEN pg.nvalor ELSE pg.nvalormo END) FROM pagamentos pg WHERE pg.idconta = c.idconta), 0) AS VlPago,
           CASE c.idmoeda WHEN 1 THEN c.vltitulo ELSE c.vltitulomo END
             - ISNULL((SELECT SUM(CASE c.idmoeda WHEN 1 THEN pg.nvalor ELSE pg.nvalormo END) FROM pagamentos pg WHERE pg.idconta = c.idconta), 0) AS Saldo,
           u.nmunidade AS Filial, ISNULL(a.dsnome, at.dsnome) AS Agrupamento, c.PaxPrincipal, c.naberfech
    FROM contas c
    LEFT JOIN tipotitulo t ON t.idtipotitulo = c.idtptitulo
    LEFT JOIN moedas m ON m.IdMoeda = c.idmoeda
    LEFT JOIN unidades u ON u.idunidade = c.idunidade
    LEFT JOIN vendames vm ON vm.idVenda = c.idvenda
    LEFT JOIN pessoas cve ON cve.idpessoa = vm.idCliente
    LEFT JOIN pessoas p ON p.idpessoa = c.idcreddev
    LEFT JOIN parametroscontabeis_financeira pf ON pf.idpessoa = c.idcreddev AND pf.idempresa = c.idunidade
    LEFT JOIN admcc a ON a.idadmcc = pf.idadmcc
    LEFT JOIN admcc at ON at.idadmcc = t.idadmcc
    LEFT JOIN cartoesdavenda cv ON cv.IdLancamento = c.idCartoesDaVenda
    WHERE (c.nsituacaovenda IS NULL OR c.nsituacaovenda = 0 OR (c.nsituacaovenda = 3 AND vm.dDataCancelamento IS NOT NULL))
      AND (vm.nSituacao IS NULL OR vm.nSituacao <> 3 OR vm.dDataCancelamento IS NOT NULL)
      AND ((@Fatura <> 0 AND c.nrfatura = @Fatura)
        OR (@Fatura = 0 AND c.naberfech = 0 AND c.nrfatura IS NULL
            AND (@idMoeda = 0 OR c.idmoeda = @idMoeda)
            AND (@NumTitulo = 0 OR c.idtitulo = @NumTitulo)
            AND (@NumTitulo <> 0 OR @Autorizacao <> ''
                 OR (@QualPeriodo = 1 AND c.dtvencimento >= @DataInicial AND c.dtvencimento <= @DataFinal)
                 OR (@QualPeriodo <> 1 AND c.dtemissao >= @DataInicial AND c.dtemissao <= @DataFinal))
            AND (@Pessoa = 0 OR c.idcreddev = @Pessoa)
            AND (@Agrupamento = 0 OR a.idadmcc = @Agrupamento OR t.idadmcc = @Agrupamento)
            AND (@TipoConta NOT IN (1, 2, 3) OR c.tpconta = CASE @TipoConta WHEN 1 THEN 1 ELSE 2 END)
            AND (@TipoConta <> 3 OR NOT EXISTS (SELECT 1 FROM contas r
                                                WHERE r.idvenda = c.idvenda AND r.tpconta = 1 AND r.naberfech = 0 AND r.idCartoesDaVenda IS NULL))
            AND (@Filial IN ('', '0') OR ',' + REPLACE(@Filial, ' ', '') + ',' LIKE '%,' + CAST(c.idempresa AS varchar(10)) + ',%')
            AND (@Cliente = '' OR ',' + REPLACE(@Cliente, ' ', '') + ',' LIKE '%,' + CAST(vm.idCliente AS varchar(10)) + ',%')
            AND (@TipoTitulo = '' OR ',' + REPLACE(@TipoTitulo, ' ', '') + ',' LIKE '%,' + CAST(c.idtptitulo AS varchar(10)) + ',%')
            AND (@Autorizacao = '' OR c.dsnfautorizacao LIKE '%' + @Autorizacao + '%' OR cv.dscpfcnpj LIKE '%' + @Autorizacao + '%')))
    ORDER BY c.nrfatura DESC, CASE WHEN @QualPeriodo = 1 THEN c.dtvencimento ELSE c.dtemissao END, c.idconta
END
GO
