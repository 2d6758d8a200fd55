-- Income statement (DRE) month by month: per result account (dstipo @TIPO, 'R' when empty; parents sum their descendants) the result
-- (credits - debits) of each month of @DATAI..@DATAF (at most 12) in the columns JAN..DEZ (NULL outside the period) and TOTAL;
-- @ACUMULADO = 1 gives the result accumulated since @DATAI. @PIVOT = 'N' lists one row per account and month (mes yyyy-MM, debito, credito, resultado) instead.
CREATE PROCEDURE dbo.SP_DR_MESMES_PIVOT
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
    @RATEIO          int,
    @TIPO            varchar(10),
    @PIVOT           varchar(max)
AS
BEGIN
    SET NOCOUNT ON
    IF DATEDIFF(month, @DATAI, @DATAF) > 11
    BEGIN
        RAISERROR('A DRE mês a mês abrange no máximo 12 meses.', 16, 1)
        RETURN
    END
    DECLARE @fim datetime = DATEADD(day, 1, @DATAF)
    DECLARE @mes datetime = DATEADD(day, 1 - DAY(@DATAI), @DATAI)
    DECLARE @ultimo varchar(7) = CONVERT(varchar(7), @DATAF, 120)
    DECLARE @passo int = 0
    SET @CONTAI = REPLACE(ISNULL(@CONTAI, ''), '.', '')
    SET @CONTAF = REPLACE(ISNULL(@CONTAF, ''), '.', '')
    IF @CONTAF <> '' SET @CONTAF = LEFT(@CONTAF + '99999999999', 11)
    SET @idempresa = ',' + REPLACE(ISNULL(@idempresa, ''), ' ', '') + ','
    IF ISNULL(@TIPO, '') = '' SET @TIPO = 'R'

    -- the months of the period, the first and the last cut at @DATAI and @DATAF
    CREATE TABLE #meses (mes int, anomes varchar(7), inicio datetime, fim datetime)
    WHILE @mes < @fim
    BEGIN
        INSERT INTO #meses (mes, anomes, inicio, fim)
        VALUES (MONTH(@mes), CONVERT(varchar(7), @mes, 120),
                CASE WHEN @mes < @DATAI THEN @DATAI ELSE @mes END,
                CASE WHEN DATEADD(month, 1, @mes) > @fim THEN @fim ELSE DATEADD(month, 1, @mes) END)
        SET @mes = DATEADD(month, 1, @mes)
    END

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
      AND (ISNULL(@RATEIO, 0) = 0 OR l.flrateio = 1)
      AND c.dstipo = @TIPO
      AND CASE WHEN @QUALDATA = 2 THEN l.dtCompetencia ELSE l.dtmovimento END >= @DATAI
      AND CASE WHEN @QUALDATA = 2 THEN l.dtCompetencia ELSE l.dtmovimento END < @fim

    -- every account with entries, in every month of the period
    SELECT a.idancestral AS idconta, l.idpacote, m.mes, m.anomes,
           SUM(CASE WHEN l.dtlanc >= m.inicio AND l.dtlanc < m.fim AND l.dsoperacao = 'D' THEN l.valor ELSE 0.00 END) AS debito,
           SUM(CASE WHEN l.dtlanc >= m.inicio AND l.dtlanc < m.fim AND l.dsoperacao = 'C' THEN l.valor ELSE 0.00 END) AS credito,
           SUM(CASE WHEN l.dtlanc >= m.fim OR (@ACUMULADO <> 1 AND l.dtlanc < m.inicio) THEN 0.00
                    WHEN l.dsoperacao = 'C' THEN l.valor WHEN l.dsoperacao = 'D' THEN -l.valor ELSE 0.00 END) AS resultado
    INTO #valores
    FROM #lanc l
    JOIN #arvore a ON a.idconta = l.idconta
    CROSS JOIN #meses m
    GROUP BY a.idancestral, l.idpacote, m.mes, m.anomes

    IF @PIVOT = 'N'
        SELECT c.idcontacontabil, c.idcontacontabilpai, c.idnivel, c.dscodcontabil, c.nmcontacontabil, c.dstipo,
               c.idGrupoResultado, ISNULL(g.dsNome, '') AS dsGrupoResultado,
               v.idpacote, ISNULL(p.DsNome, '') AS dspacote, v.anomes AS mes, v.debito, v.credito, v.resultado
        FROM #valores v
        JOIN contascontabeis c ON c.idcontacontabil = v.idconta
        LEFT JOIN gruporesultado g ON g.IdGrupoResultado = c.idGrupoResultado
        LEFT JOIN pacotes p ON p.IdPacote = v.idpacote
        WHERE (@CONTAI = '' OR c.dscodcontabil >= @CONTAI)
          AND (@CONTAF = '' OR c.dscodcontabil <= @CONTAF)
        ORDER BY v.idpacote, c.dscodcontabil, v.anomes
    ELSE
        SELECT c.idcontacontabil, c.idcontacontabilpai, c.idnivel, c.dscodcontabil, c.nmcontacontabil, c.dstipo,
               c.idGrupoResultado, ISNULL(g.dsNome, '') AS dsGrupoResultado,
               v.idpacote, ISNULL(p.DsNome, '') AS dspacote,
               SUM(CASE WHEN v.mes = 1 THEN v.resultado END) AS JAN,
               SUM(CASE WHEN v.mes = 2 THEN v.resultado END) AS FEV,
               SUM(CASE WHEN v.mes = 3 THEN v.resultado END) AS MAR,
               SUM(CASE WHEN v.mes = 4 THEN v.resultado END) AS ABR,
               SUM(CASE WHEN v.mes = 5 THEN v.resultado END) AS MAI,
               SUM(CASE WHEN v.mes = 6 THEN v.resultado END) AS JUN,
               SUM(CASE WHEN v.mes = 7 THEN v.resultado END) AS JUL,
               SUM(CASE WHEN v.mes = 8 THEN v.resultado END) AS AGO,
               SUM(CASE WHEN v.mes = 9 THEN v.resultado END) AS [SET],
               SUM(CASE WHEN v.mes = 10 THEN v.resultado END) AS [OUT],
               SUM(CASE WHEN v.mes = 11 THEN v.resultado END) AS NOV,
               SUM(CASE WHEN v.mes = 12 THEN v.resultado END) AS DEZ,
               SUM(CASE WHEN @ACUMULADO <> 1 OR v.anomes = @ultimo THEN v.resultado ELSE 0.00 END) AS TOTAL
        FROM #valores v
        JOIN contascontabeis c ON c.idcontacontabil = v.idconta
        LEFT JOIN gruporesultado g ON g.IdGrupoResultado = c.idGrupoResultado
        LEFT JOIN pacotes p ON p.IdPacote = v.idpacote
        WHERE (@CONTAI = '' OR c.dscodcontabil >= @CONTAI)
          AND (@CONTAF = '' OR c.dscodcontabil <= @CONTAF)
        GROUP BY c.idcontacontabil, c.idcontacontabilpai, c.idnivel, c.dscodcontabil, c.nmcontacontabil, c.dstipo, c.idGrupoResultado, g.dsNome, v.idpacote, p.DsNome
        ORDER BY v.idpacote, c.dscodcontabil

    DROP TABLE #valores
    DROP TABLE #lanc
    DROP TABLE #arvore
    DROP TABLE #meses
END
GO
