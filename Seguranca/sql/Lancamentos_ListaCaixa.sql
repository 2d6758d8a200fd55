-- Cash book: the entries of the cash accounts (contascontabeis.flcaixa = 1) moved from @DataInicial to @DataFinal,
-- debits as entrada and credits as saida, in date order.
CREATE PROCEDURE dbo.Lancamentos_ListaCaixa
    @DataInicial datetime,
    @DataFinal   datetime
AS
BEGIN
    SET NOCOUNT ON
    SELECT l.idlancamento, l.dtmovimento, l.idunidade, u.nmunidade, l.idreduzido, c.nmcontacontabil,
           l.dscomplemento, l.dsoperacao,
           CASE WHEN l.dsoperacao = 'D' THEN l.vlvalor ELSE 0.00 END AS entrada,
           CASE WHEN l.dsoperacao = 'C' THEN l.vlvalor ELSE 0.00 END AS saida
    FROM lancamentos l
    JOIN contascontabeis c ON c.idcontacontabil = l.idreduzido
    LEFT JOIN unidades u ON u.idunidade = l.idunidade
    WHERE c.flcaixa = 1
      AND l.dtmovimento >= @DataInicial
      AND l.dtmovimento < DATEADD(day, 1, @DataFinal)
    ORDER BY l.dtmovimento, l.idlancamento
END
GO
