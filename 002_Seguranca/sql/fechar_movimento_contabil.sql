-- Grid for closing an accounting period: the period's ledger movement (lancamentos by dtmovimento) per account (idreduzido) with debits,
-- credits and their balance, for one unit, account and external party (0 = all).
CREATE PROCEDURE dbo.fechar_movimento_contabil
    @PeriodoInicial   datetime,
    @PeriodoFinal     datetime,
    @idUnidade        int,
    @idContaContabil  int,
    @idExterno        int
AS
BEGIN
    SET NOCOUNT ON

    SELECT l.idreduzido AS idcontacontabil, cc.dscodcontabil, cc.nmcontacontabil,
           SUM(CASE l.dsoperacao WHEN 'D' THEN l.vlvalor ELSE 0 END) AS vlDebito,
           SUM(CASE l.dsoperacao WHEN 'C' THEN l.vlvalor ELSE 0 END) AS vlCredito,
           SUM(CASE l.dsoperacao WHEN 'D' THEN l.vlvalor WHEN 'C' THEN -l.vlvalor ELSE 0 END) AS vlSaldo,
           COUNT(*) AS qtdLancamentos
    FROM lancamentos l
    LEFT JOIN contascontabeis cc ON cc.idcontacontabil = l.idreduzido
    WHERE l.dtmovimento >= @PeriodoInicial AND l.dtmovimento <= @PeriodoFinal
      AND (@idUnidade = 0 OR l.idunidade = @idUnidade)
      AND (@idContaContabil = 0 OR l.idreduzido = @idContaContabil)
      AND (@idExterno = 0 OR l.idexterno = @idExterno)
    GROUP BY l.idreduzido, cc.dscodcontabil, cc.nmcontacontabil
    ORDER BY cc.dscodcontabil, l.idreduzido
END
GO
