-- Weekly cash flow for a chart: titles in contas falling due between @DataInicial and @DataFinal, summed
-- per week (Sunday to Saturday) into receivables (tpconta 1) and payables (2); @idEmpresa 0 means every branch.
CREATE PROCEDURE dbo.SP_FLUXOSEMANA
    @DataInicial datetime,
    @DataFinal   datetime,
    @idEmpresa   int = 0
AS
BEGIN
    SET NOCOUNT ON
    SELECT  semana,
            CONVERT(varchar(10), semana, 103) AS dsSemana,
            SUM(CASE WHEN tpconta = 1 THEN vltitulo ELSE 0 END) AS vlReceber,
            SUM(CASE WHEN tpconta = 2 THEN vltitulo ELSE 0 END) AS vlPagar,
            SUM(CASE WHEN tpconta = 1 THEN vltitulo ELSE 0 END) - SUM(CASE WHEN tpconta = 2 THEN vltitulo ELSE 0 END) AS vlSaldo
    FROM    (SELECT CAST(DATEADD(day, 1 - DATEPART(weekday, c.dtvencimento), c.dtvencimento) AS date) AS semana,
                    c.tpconta,
                    ISNULL(c.vltitulo, 0) AS vltitulo
             FROM   contas c
             WHERE  c.dtvencimento >= @DataInicial AND c.dtvencimento < DATEADD(day, 1, @DataFinal)
                    AND c.tpconta IN (1, 2)
                    AND (@idEmpresa = 0 OR c.idempresa = @idEmpresa)) AS fluxo
    GROUP BY semana
    ORDER BY semana
END
GO
