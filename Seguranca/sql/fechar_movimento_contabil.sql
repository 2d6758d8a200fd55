-- Closes an accounting period: records in fechamentocontabil each account (idreduzido) and unit with ledger movement in the period not yet closed
-- for it, for one unit, account and external party (0 = all), and returns that movement per account and unit with debits, credits and balance.
CREATE PROCEDURE dbo.fechar_movimento_contabil
    @PeriodoInicial   datetime,
    @PeriodoFinal     datetime,
    @idUnidade        int,
    @idContaContabil  int,
    @idExterno        int
AS
BEGIN
    SET NOCOUNT ON

    INSERT INTO fechamentocontabil (dtinicial, dtfinal, idcontacontabil, idunidade)
    SELECT DISTINCT @PeriodoInicial, @PeriodoFinal, l.idreduzido, l.idunidade
    FROM lancamentos l
    WHERE l.dtmovimento >= @PeriodoInicial AND l.dtmovimento <= @PeriodoFinal
      AND l.idreduzido IS NOT NULL AND l.idunidade IS NOT NULL
      AND (@idUnidade = 0 OR l.idunidade = @idUnidade)
      AND (@idContaContabil = 0 OR l.idreduzido = @idContaContabil)
      AND (@idExterno = 0 OR l.idexterno = @idExterno)
      AND NOT EXISTS (SELECT 1 FROM fechamentocontabil f
                      WHERE f.idcontacontabil = l.idreduzido AND f.idunidade = l.idunidade
                        AND f.dtinicial = @PeriodoInicial AND f.dtfinal = @PeriodoFinal)

    SELECT l.idunidade, u.nmunidade AS Unidade, l.idreduzido AS idcontacontabil, cc.dscodcontabil, cc.nmcontacontabil,
           SUM(CASE l.dsoperacao WHEN 'D' THEN l.vlvalor ELSE 0 END) AS vlDebito,
           SUM(CASE l.dsoperacao WHEN 'C' THEN l.vlvalor ELSE 0 END) AS vlCredito,
           SUM(CASE l.dsoperacao WHEN 'D' THEN l.vlvalor WHEN 'C' THEN -l.vlvalor ELSE 0 END) AS vlSaldo,
           COUNT(*) AS qtdLancamentos
    FROM lancamentos l
    LEFT JOIN contascontabeis cc ON cc.idcontacontabil = l.idreduzido
    LEFT JOIN unidades u ON u.idunidade = l.idunidade
    WHERE l.dtmovimento >= @PeriodoInicial AND l.dtmovimento <= @PeriodoFinal
      AND (@idUnidade = 0 OR l.idunidade = @idUnidade)
      AND (@idContaContabil = 0 OR l.idreduzido = @idContaContabil)
      AND (@idExterno = 0 OR l.idexterno = @idExterno)
    GROUP BY l.idunidade, u.nmunidade, l.idreduzido, cc.dscodcontabil, cc.nmcontacontabil
    ORDER BY l.idunidade, cc.dscodcontabil, l.idreduzido
END
GO
