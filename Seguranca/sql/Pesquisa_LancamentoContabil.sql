-- Ledger entries search for export: movement date from @dtInicio to @dtFinal, account (reduced id or code), text in the
-- complement, value (1.234,56 or 1234.56) and grouped invoice; an empty argument (or idFatAgrupada 0) filters nothing.
CREATE PROCEDURE dbo.Pesquisa_LancamentoContabil
    @dtInicio      varchar(30),
    @dtFinal       varchar(30),
    @conta         varchar(50),
    @dscomp        varchar(255),
    @valor         varchar(30),
    @idFatAgrupada varchar(20)
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @di datetime, @df datetime, @vl decimal(18,2), @fat int
    IF ISNULL(@dtInicio, '') <> '' SET @di = @dtInicio
    IF ISNULL(@dtFinal, '') <> '' SET @df = DATEADD(day, 1, CAST(@dtFinal AS datetime))
    IF ISNULL(@valor, '') <> ''
        SET @vl = CAST(CASE WHEN CHARINDEX(',', @valor) > 0 THEN REPLACE(REPLACE(@valor, '.', ''), ',', '.') ELSE @valor END AS decimal(18,2))
    IF ISNULL(@idFatAgrupada, '') NOT IN ('', '0') SET @fat = @idFatAgrupada
    SET @conta = ISNULL(@conta, '')
    SET @dscomp = ISNULL(@dscomp, '')

    SELECT l.idlancamento, l.dtmovimento, l.dtCompetencia, l.idunidade, l.idempresa,
           l.idreduzido, l.idcontacontabil, c.nmcontacontabil, l.dsoperacao, l.vlvalor, l.vlvalormo, m.dsSimbolo AS moeda,
           l.dscomplemento, l.dscomplementoII, l.idreduzidocpartida, l.idexterno, p.dsrazao,
           l.idvenda, l.idpacote, l.IdFatAgrupada
    FROM lancamentos l
    LEFT JOIN contascontabeis c ON c.idcontacontabil = l.idreduzido
    LEFT JOIN moedas m ON m.IdMoeda = c.idmoeda
    LEFT JOIN pessoas p ON p.idpessoa = l.idexterno
    WHERE (@di IS NULL OR l.dtmovimento >= @di)
      AND (@df IS NULL OR l.dtmovimento < @df)
      AND (@conta = '' OR CAST(l.idreduzido AS varchar(20)) = @conta OR l.idcontacontabil = REPLACE(@conta, '.', ''))
      AND (@dscomp = '' OR l.dscomplemento LIKE '%' + @dscomp + '%')
      AND (@vl IS NULL OR l.vlvalor = @vl)
      AND (@fat IS NULL OR l.IdFatAgrupada = @fat)
    ORDER BY l.dtmovimento, l.idlancamento
END
GO
