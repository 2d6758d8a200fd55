-- Trial balance: per account (and per package when @COMQUEBRAPACOTE = 1) the balance before @DATAI (only with @ACUMULADO = 1),
-- the debits and credits of @DATAI..@DATAF and the closing balance (debits - credits); a parent account (idcontacontabilpai)
-- carries the sum of its descendants. @QUALDATA 2 dates entries by dtCompetencia, else dtmovimento; @IDMOEDA > 0 takes that currency's accounts in vlvalormo.
CREATE PROCEDURE dbo.SP_BALANCETE_N
    @CONTAI          varchar(20),
    @CONTAF          varchar(20),
    @DATAI           datetime,
    @DATAF           datetime,
    @idempresa       varchar(500),
    @PACOTE          int,
    @QUALDATA        int,
    @COMQUEBRAPACOTE int,
    @ACUMULADO       int,
    @IDMOEDA         int,
    @DSEMPRESA       varchar(255) = ''
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @fim datetime = DATEADD(day, 1, @DATAF)
    DECLARE @passo int = 0
    SET @CONTAI = REPLACE(ISNULL(@CONTAI, ''), '.', '')
    SET @CONTAF = REPLACE(ISNULL(@CONTAF, ''), '.', '')
    IF @CONTAF <> '' SET @CONTAF = LEFT(@CONTAF + '99999999999', 11)
    SET @idempresa = ',' + REPLACE(ISNULL(@idempresa, ''), ' ', '') + ','

    -- each account with itself and every ancestor
    SELECT idcontacontabil AS idconta, idcontacontabil AS idancestral, 0 AS passo
    INTO #arvore
    FROM contascontabeis
    WHILE @passo < 10
    BEGIN
        INSERT INTO #arvore (idconta, idancestral, passo)
        SELECT a.idconta, c.idcontacontabilpai, @passo + 1
        FROM #arvore a
        JOIN contascontabeis c ON c.idcontacontabil = a.idancestral
        WHERE a.passo = @passo AND c.idcontacontabilpai > 0 AND c.idcontacontabilpai <> c.idcontacontabil
        IF @@ROWCOUNT = 0 BREAK
        SET @passo = @passo + 1
    END

    SELECT l.idreduzido AS idconta,
           CASE WHEN @COMQUEBRAPACOTE = 1 THEN ISNULL(l.idpacote, 0) ELSE 0 END AS idpacote,
           CASE WHEN @QUALDATA = 2 THEN l.dtCompetencia ELSE l.dtmovimento END AS dtlanc,
           l.dsoperacao,
           CASE WHEN @IDMOEDA > 0 THEN l.vlvalormo ELSE l.vlvalor END AS valor
    INTO #lanc
    FROM lancamentos l
    JOIN contascontabeis c ON c.idcontacontabil = l.idreduzido
    WHERE (@idempresa IN (',,', ',0,') OR @idempresa LIKE '%,' + CAST(l.idempresa AS varchar(10)) + ',%')
      AND (ISNULL(@PACOTE, 0) = 0 OR l.idpacote = @PACOTE)
      AND (ISNULL(@IDMOEDA, 0) = 0 OR c.idmoeda = @IDMOEDA)
      AND CASE WHEN @QUALDATA = 2 THEN l.dtCompetencia ELSE l.dtmovimento END < @fim
      AND (@ACUMULADO = 1 OR CASE WHEN @QUALDATA = 2 THEN l.dtCompetencia ELSE l.dtmovimento END >= @DATAI)

    SELECT c.idcontacontabil, c.idcontacontabilpai, c.idnivel, c.dscodcontabil, c.nmcontacontabil, c.dstipo,
           m.idpacote, ISNULL(p.DsNome, '') AS dspacote,
           m.saldoanterior, m.debito, m.credito, m.saldoanterior + m.debito - m.credito AS saldoatual,
           @DSEMPRESA AS dsempresa
    FROM (SELECT a.idancestral AS idconta, l.idpacote,
                 SUM(CASE WHEN l.dtlanc >= @DATAI THEN 0.00 WHEN l.dsoperacao = 'D' THEN l.valor WHEN l.dsoperacao = 'C' THEN -l.valor ELSE 0.00 END) AS saldoanterior,
                 SUM(CASE WHEN l.dtlanc >= @DATAI AND l.dsoperacao = 'D' THEN l.valor ELSE 0.00 END) AS debito,
                 SUM(CASE WHEN l.dtlanc >= @DATAI AND l.dsoperacao = 'C' THEN l.valor ELSE 0.00 END) AS credito
          FROM #lanc l
          JOIN #arvore a ON a.idconta = l.idconta
          GROUP BY a.idancestral, l.idpacote) m
    JOIN contascontabeis c ON c.idcontacontabil = m.idconta
    LEFT JOIN pacotes p ON p.IdPacote = m.idpacote
    WHERE (@CONTAI = '' OR c.dscodcontabil >= @CONTAI)
      AND (@CONTAF = '' OR c.dscodcontabil <= @CONTAF)
    ORDER BY m.idpacote, c.dscodcontabil

    DROP TABLE #lanc
    DROP TABLE #arvore
END
GO
