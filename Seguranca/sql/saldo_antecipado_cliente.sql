-- Advance credit a client still has to be deducted from later instalments: its credit entries (lancamentos 'C', idexterno = client) on the
-- client-advance account of branch @filial (parametroscontabeis.nClienteAntec) less what RecebimentoAntecipado already used of them; 0 when none.
CREATE PROCEDURE dbo.saldo_antecipado_cliente
    @cliente  int,
    @filial   int
AS
BEGIN
    SET NOCOUNT ON

    SELECT ISNULL(SUM(l.vlvalor - ISNULL(ra.vlusado, 0)), 0) AS saldo
    FROM lancamentos l
    LEFT JOIN (SELECT idLancamentoAntecipado, SUM(nvalor) AS vlusado FROM RecebimentoAntecipado GROUP BY idLancamentoAntecipado) AS ra
           ON ra.idLancamentoAntecipado = l.idlancamento
    WHERE l.idexterno = @cliente
      AND l.dsoperacao = 'C'
      AND l.idreduzido = (SELECT TOP(1) pc.nClienteAntec FROM parametroscontabeis pc WHERE pc.IdUnidade = @filial)
END
GO
