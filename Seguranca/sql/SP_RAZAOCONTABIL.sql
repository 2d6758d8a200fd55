-- General ledger (razão) of an account, or of every account coded between @CONTAI and @CONTAF when @NREDUZIDO is 0: the balance
-- before @DATAI, then each entry of the period with its debit, credit and running balance. The id filters take all at 0;
-- @QUALLANCAMENTO 1 system / 2 manual entries, @QUALDATA 2 competence date (else movement), @QUALMOEDA above 1 the MO values.
CREATE PROCEDURE dbo.SP_RAZAOCONTABIL
    @DATAI          datetime,
    @DATAF          datetime,
    @NREDUZIDO      int,
    @IDEMPRESA      int,
    @IDCENTROCUSTO  int,
    @NEXTERNO       int,
    @IDPACOTE       int,
    @CONTAI         varchar(20),
    @CONTAF         varchar(20),
    @QUALLANCAMENTO int,
    @QUALDATA       int,
    @QUALMOEDA      int
AS
BEGIN
    SET NOCOUNT ON;
    WITH l AS (
        SELECT lan.idlancamento, lan.idreduzido, lan.idreduzidocpartida, lan.idexterno, lan.idvenda, lan.idpacote, lan.dscomplemento,
               CASE WHEN @QUALDATA = 2 THEN lan.dtCompetencia ELSE lan.dtmovimento END AS dtLancamento,
               CASE WHEN lan.dsoperacao = 'D' THEN 1 ELSE -1 END
                   * ISNULL(CASE WHEN @QUALMOEDA > 1 THEN lan.vlvalormo ELSE lan.vlvalor END, 0) AS vlLancamento
        FROM lancamentos lan
        JOIN contascontabeis cc ON cc.idcontacontabil = lan.idreduzido
        WHERE (@NREDUZIDO = 0 OR lan.idreduzido = @NREDUZIDO)
          AND cc.dscodcontabil BETWEEN @CONTAI AND @CONTAF
          AND (@IDEMPRESA = 0 OR lan.idempresa = @IDEMPRESA)
          AND (@IDCENTROCUSTO = 0 OR lan.idcentrocusto = @IDCENTROCUSTO)
          AND (@NEXTERNO = 0 OR lan.idexterno = @NEXTERNO)
          AND (@IDPACOTE = 0 OR lan.idpacote = @IDPACOTE)
          AND (@QUALLANCAMENTO NOT IN (1, 2) OR lan.dssistemagerou = CASE @QUALLANCAMENTO WHEN 1 THEN 'S' ELSE 'N' END))
    SELECT r.idreduzido, cc.dscodcontabil, cc.nmcontacontabil, r.idlancamento, r.dtLancamento,
           r.idreduzidocpartida, cp.nmcontacontabil AS nmcontacpartida, r.idexterno, pe.dsrazao AS nmexterno, r.idvenda, r.idpacote,
           r.dscomplemento,
           CASE WHEN r.vlLancamento > 0 THEN r.vlLancamento ELSE 0 END AS vlDebito,
           CASE WHEN r.vlLancamento < 0 THEN -r.vlLancamento ELSE 0 END AS vlCredito,
           SUM(r.vlLancamento) OVER (PARTITION BY r.idreduzido ORDER BY r.nOrdem, r.dtLancamento, r.idlancamento) AS vlSaldo
    FROM (SELECT 0 AS nOrdem, idreduzido, NULL AS idlancamento, @DATAI AS dtLancamento, NULL AS idreduzidocpartida, NULL AS idexterno,
                 NULL AS idvenda, NULL AS idpacote, 'SALDO ANTERIOR' AS dscomplemento, SUM(vlLancamento) AS vlLancamento
          FROM l
          WHERE dtLancamento < @DATAI
          GROUP BY idreduzido
          UNION ALL
          SELECT 1, idreduzido, idlancamento, dtLancamento, idreduzidocpartida, idexterno, idvenda, idpacote, dscomplemento, vlLancamento
          FROM l
          WHERE dtLancamento >= @DATAI AND dtLancamento < DATEADD(day, 1, @DATAF)) r
    JOIN contascontabeis cc ON cc.idcontacontabil = r.idreduzido
    LEFT JOIN contascontabeis cp ON cp.idcontacontabil = r.idreduzidocpartida
    LEFT JOIN pessoas pe ON pe.idpessoa = r.idexterno
    ORDER BY cc.dscodcontabil, r.nOrdem, r.dtLancamento, r.idlancamento
END
GO
