-- Revenues (credits) and expenses (debits) per result account (dstipo 'R') and package, moved from @dtInicial to @dtFinal;
-- @idFilial (company), @idReduzido (account) and @idPacote filter when not 0.
CREATE PROCEDURE dbo.sp_receitasDespesas
    @dtInicial  datetime,
    @dtFinal    datetime,
    @idFilial   int,
    @idReduzido int,
    @idPacote   int
AS
BEGIN
    SET NOCOUNT ON
    SELECT l.idreduzido, c.dscodcontabil, c.nmcontacontabil, ISNULL(l.idpacote, 0) AS idpacote, ISNULL(p.DsNome, '') AS dspacote,
           SUM(CASE WHEN l.dsoperacao = 'C' THEN l.vlvalor ELSE 0.00 END) AS receita,
           SUM(CASE WHEN l.dsoperacao = 'D' THEN l.vlvalor ELSE 0.00 END) AS despesa,
           SUM(CASE WHEN l.dsoperacao = 'C' THEN l.vlvalor WHEN l.dsoperacao = 'D' THEN -l.vlvalor ELSE 0.00 END) AS saldo
    FROM lancamentos l
    JOIN contascontabeis c ON c.idcontacontabil = l.idreduzido
    LEFT JOIN pacotes p ON p.IdPacote = l.idpacote
    WHERE c.dstipo = 'R'
      AND l.dtmovimento >= @dtInicial
      AND l.dtmovimento < DATEADD(day, 1, @dtFinal)
      AND (ISNULL(@idFilial, 0) = 0 OR l.idempresa = @idFilial)
      AND (ISNULL(@idReduzido, 0) = 0 OR l.idreduzido = @idReduzido)
      AND (ISNULL(@idPacote, 0) = 0 OR l.idpacote = @idPacote)
    GROUP BY l.idreduzido, c.dscodcontabil, c.nmcontacontabil, ISNULL(l.idpacote, 0), ISNULL(p.DsNome, '')
    ORDER BY c.dscodcontabil, ISNULL(l.idpacote, 0)
END
GO
