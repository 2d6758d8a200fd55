-- Balance of persons between two dates, one row per person, account (idpartida) and currency: balance before @DataInicial,
-- titles issued and payments made in the period and the final balance, receivables positive and payables negative.
-- @idPartida and @idPessoa above 0 keep that account and that person.
CREATE PROCEDURE dbo.SP_CONTAS_SALDORETROATIVO
    @DataInicial datetime,
    @DataFinal   datetime,
    @idPartida   int = 0,
    @idPessoa    int = 0
AS
BEGIN
    SET NOCOUNT ON
    SELECT  t.idcreddev, t.dsrazao, t.idpartida, t.dscodcontabil, t.idmoeda, t.dsSimbolo,
            SUM(t.sinal * (CASE WHEN t.dtemissao < @DataInicial THEN t.vltitulo ELSE 0 END - t.PagoAntes)) AS SaldoAnterior,
            SUM(t.sinal * CASE WHEN t.dtemissao >= @DataInicial THEN t.vltitulo ELSE 0 END) AS Titulos,
            SUM(t.sinal * t.PagoPeriodo) AS Pagamentos,
            SUM(t.sinal * (t.vltitulo - t.PagoAntes - t.PagoPeriodo)) AS SaldoFinal
    FROM   (SELECT  c.idcreddev, ps.dsrazao, c.idpartida, cc.dscodcontabil, c.idmoeda, m.dsSimbolo, c.dtemissao,
                    CASE c.tpconta WHEN 1 THEN 1 ELSE -1 END AS sinal,
                    ISNULL(c.vltitulo, 0) AS vltitulo,
                    ISNULL((SELECT SUM(pg.nvalor) FROM pagamentos pg WHERE pg.idconta = c.idconta AND pg.ddata < @DataInicial), 0) AS PagoAntes,
                    ISNULL((SELECT SUM(pg.nvalor) FROM pagamentos pg WHERE pg.idconta = c.idconta
                            AND pg.ddata >= @DataInicial AND pg.ddata < DATEADD(day, 1, @DataFinal)), 0) AS PagoPeriodo
            FROM    contas c
                    LEFT JOIN pessoas ps ON ps.idpessoa = c.idcreddev
                    LEFT JOIN contascontabeis cc ON cc.idcontacontabil = c.idpartida
                    LEFT JOIN moedas m ON m.IdMoeda = c.idmoeda
            WHERE   c.dtemissao < DATEADD(day, 1, @DataFinal)
                    AND ISNULL(c.nsituacaovenda, 0) <> 3
                    AND (@idPartida = 0 OR c.idpartida = @idPartida)
                    AND (@idPessoa = 0 OR c.idcreddev = @idPessoa)) t
    GROUP BY t.idcreddev, t.dsrazao, t.idpartida, t.dscodcontabil, t.idmoeda, t.dsSimbolo
    ORDER BY t.dsrazao, t.idpartida, t.idmoeda
END
GO
