-- Advance paid to a supplier still to be deducted from what is owed to it: its debit entries (lancamentos 'D', idexterno = supplier) on the
-- supplier-advance account of branch @filial (parametroscontabeis.nForneceAntec) less what RecebimentoAntecipado already used of them; 0 when none.
CREATE PROCEDURE dbo.saldo_antecipado_fornecedor
    @fornecedor  int,
    @filial      int
AS
BEGIN
    SET NOCOUNT ON

    SELECT ISNULL(SUM(l.vlvalor - ISNULL(ra.vlusado, 0)), 0) AS saldo
    FROM lancamentos l
    LEFT JOIN (SELECT idLancamentoAntecipado, SUM(nvalor) AS vlusado FROM RecebimentoAntecipado GROUP BY idLancamentoAntecipado) AS ra
           ON ra.idLancamentoAntecipado = l.idlancamento
    WHERE l.idexterno = @fornecedor
      AND l.dsoperacao = 'D'
      AND l.idreduzido = (SELECT TOP(1) pc.nForneceAntec FROM parametroscontabeis pc WHERE pc.IdUnidade = @filial)
END
GO
