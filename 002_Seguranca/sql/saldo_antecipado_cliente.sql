-- Advance credit a client still has to be deducted from later instalments: its credit entries (lancamentos 'C', idexterno = client) on the
-- client-advance account of branch @filial (parametroscontabeis.nClienteAntec) less what RecebimentoAntecipado already used of them; 0 when none.
CREATE PROCEDURE dbo.saldo_antecipado_cliente
    @cliente  int,
    @filial   int
AS
BEGIN
    SET NOCOUNT ON

    SELECT ISNULL(SUM(l.vlvalor - ISNULL((SELECT SUM(ra.nvalor) FROM RecebimentoAntecipado ra WHERE ra.idLancamentoAntecipado = l.idlancamento), 0)), 0) AS saldo
    FROM lancamentos l
    WHERE l.idexterno = @cliente
      AND l.dsoperacao = 'C'
      AND l.idreduzido = (SELECT TOP(1) pc.nClienteAntec FROM parametroscontabeis pc WHERE pc.IdUnidade = @filial)
END
GO
