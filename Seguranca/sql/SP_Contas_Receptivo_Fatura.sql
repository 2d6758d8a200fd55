-- Accounts (contas) of receptive sale items for invoicing/provisioning, one row per account, filtered as cContas.grid2 does:
-- period (@QualPeriodo 0 reservation, 1 presentation, 3 sale's first presentation, else due date), schedules, person, title types, branches,
-- service, package (0 or '' = all) or the accounts of @Fatura, then @Situacao (0 open, 10 invoiced, 20/30 not invoiced with/without schedule, 40 not invoiced, 50 closed).
CREATE PROCEDURE dbo.SP_Contas_Receptivo_Fatura
    @DataInicial  datetime,
    @DataFinal    datetime,
    @Pessoa       int,
    @TipoTitulo   varchar(max),
    @Situacao     int,
    @Filial       varchar(max),
    @Servico      int,
    @QualPeriodo  int,
    @Fatura       int,
    @idEscala     varchar(max),
    @idPacote     int
AS
BEGIN
    SET NOCOUNT ON

    SELECT c.idconta, c.idtitulo, c.idparcela, c.idvenda, c.idseqitens, vi.IDITEM AS iditem, vi.IDESCALA AS idEscala,
           s.dsNome AS Servico, CONVERT(varchar(10), vi.DATAAPRESENTACAO, 103) AS dataServico, vi.NPAX AS totalPax,
           c.idcreddev, pes.dsrazao AS NomePessoa, tp.dstipotitulo AS TipoTitulo, c.dsoperacao, c.nrfatura AS Fatura,
           CONVERT(varchar(10), c.dtvencimento, 103) AS dtvencimento, c.idmoeda, mo.dsSimbolo AS Moeda, c.vltitulo, c.vltitulomo,
           ISNULL((SELECT SUM(pg.nvalor) FROM pagamentos pg WHERE pg.idconta = c.idconta), 0) AS VlPago,
           c.vltitulo - ISNULL((SELECT SUM(pg.nvalor) FROM pagamentos pg WHERE pg.idconta = c.idconta), 0) AS Saldo,
           c.naberfech, c.dtconferencia, c.dsobservacao
    FROM contas c
    JOIN vendaitens vi ON vi.IDVENDA = c.idvenda AND vi.IDSEQITENS = c.idseqitens
    LEFT JOIN vendames vm ON vm.idVenda = c.idvenda
    LEFT JOIN tipotitulo tp ON tp.idtipotitulo = c.idtptitulo
    LEFT JOIN pessoas pes ON pes.idpessoa = c.idcreddev
    LEFT JOIN servicos s ON s.idservico = vi.IDSERVICO
    LEFT JOIN moedas mo ON mo.IdMoeda = c.idmoeda
    WHERE ISNULL(vm.nSituacao, 0) <> 3
      AND ((    ((@QualPeriodo = 0 AND vi.DDATARESERVA BETWEEN @DataInicial AND @DataFinal)
              OR (@QualPeriodo = 1 AND vi.DATAAPRESENTACAO BETWEEN @DataInicial AND @DataFinal)
              OR (@QualPeriodo = 3 AND (SELECT MIN(x.DATAAPRESENTACAO) FROM vendaitens x WHERE x.IDVENDA = c.idvenda) BETWEEN @DataInicial AND @DataFinal)
              OR (@QualPeriodo NOT IN (0, 1, 3) AND c.dtvencimento BETWEEN @DataInicial AND @DataFinal))
            AND (@idEscala IN ('', '0') OR ',' + REPLACE(@idEscala, ' ', '') + ',' LIKE '%,' + CAST(vi.IDESCALA AS varchar(10)) + ',%')
            AND (@Pessoa = 0 OR c.idcreddev = @Pessoa)
            AND (@Filial IN ('', '0') OR ',' + REPLACE(@Filial, ' ', '') + ',' LIKE '%,' + CAST(vi.IDUNIDADE AS varchar(10)) + ',%')
            AND (@Servico = 0 OR vi.IDSERVICO = @Servico)
            AND (@idPacote = 0 OR vm.IdPacote = @idPacote)
            AND (@TipoTitulo = '' OR ',' + REPLACE(@TipoTitulo, ' ', '') + ',' LIKE '%,' + CAST(c.idtptitulo AS varchar(10)) + ',%'))
        OR (@Fatura <> 0 AND c.nrfatura = @Fatura))
      AND (   (@Situacao = 0 AND c.naberfech IN (0, 2) AND (@Fatura = 0 OR c.nrfatura IS NULL OR c.nrfatura = @Fatura))
           OR (@Situacao = 10 AND c.naberfech IN (0, 2) AND ((@Fatura = 0 AND c.nrfatura IS NOT NULL) OR c.nrfatura = @Fatura))
           OR (@Situacao = 20 AND c.naberfech = 0 AND c.nrfatura IS NULL AND vi.IDESCALA IS NOT NULL)
           OR (@Situacao = 30 AND c.naberfech = 0 AND c.nrfatura IS NULL AND vi.IDESCALA IS NULL)
           OR (@Situacao = 40 AND c.naberfech = 0 AND c.nrfatura IS NULL)
           OR (@Situacao = 50 AND c.naberfech = 1 AND (@Fatura = 0 OR c.nrfatura = @Fatura))
           OR @Situacao NOT IN (0, 10, 20, 30, 40, 50))
    ORDER BY pes.dsrazao, c.idcreddev, vi.IDESCALA, c.idconta
END
GO
