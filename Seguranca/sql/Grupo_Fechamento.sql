-- Closing of a package group: the package's ledger entries totalled per account (debit, credit, balance = debit - credit);
-- @tpFechamento 1 keeps only the result accounts (dstipo 'R', expenses and revenues), any other value every account.
CREATE PROCEDURE dbo.Grupo_Fechamento
    @idPacote     int,
    @tpFechamento int
AS
BEGIN
    SET NOCOUNT ON
    SELECT lan.idreduzido, cc.dscodcontabil, cc.nmcontacontabil, cc.dstipo,
           SUM(CASE WHEN lan.dsoperacao = 'D' THEN lan.vlvalor ELSE 0 END) AS vlDebito,
           SUM(CASE WHEN lan.dsoperacao = 'C' THEN lan.vlvalor ELSE 0 END) AS vlCredito,
           SUM(CASE WHEN lan.dsoperacao = 'D' THEN lan.vlvalor WHEN lan.dsoperacao = 'C' THEN -lan.vlvalor ELSE 0 END) AS vlSaldo
    FROM lancamentos lan
    LEFT JOIN contascontabeis cc ON cc.idcontacontabil = lan.idreduzido
    WHERE lan.idpacote = @idPacote
      AND (@tpFechamento <> 1 OR cc.dstipo = 'R')
    GROUP BY lan.idreduzido, cc.dscodcontabil, cc.nmcontacontabil, cc.dstipo
    ORDER BY cc.dscodcontabil
END
GO
