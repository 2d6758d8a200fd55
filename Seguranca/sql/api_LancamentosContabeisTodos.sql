-- Ledger export: every entry moved from @periodoinicial to @periodofinal whose account is of type @tipoconta
-- (contascontabeis.dstipo; empty for every type), with the account, counter-account and person.
CREATE PROCEDURE dbo.api_LancamentosContabeisTodos
    @periodoinicial datetime,
    @periodofinal   datetime,
    @tipoconta      varchar(10) = ''
AS
BEGIN
    SET NOCOUNT ON
    SELECT l.idlancamento, l.dtmovimento, l.dtCompetencia, l.idempresa,
           l.idreduzido, c.dscodcontabil, c.nmcontacontabil, c.dstipo, l.dsoperacao, l.vlvalor, c.idmoeda, l.vlvalormo,
           l.idreduzidocpartida, cp.dscodcontabil AS dscodcontabilcpartida,
           l.idexterno, p.dsrazao, l.idvenda, l.idpacote, l.dscomplemento
    FROM lancamentos l
    JOIN contascontabeis c ON c.idcontacontabil = l.idreduzido
    LEFT JOIN contascontabeis cp ON cp.idcontacontabil = l.idreduzidocpartida
    LEFT JOIN pessoas p ON p.idpessoa = l.idexterno
    WHERE l.dtmovimento >= @periodoinicial
      AND l.dtmovimento < DATEADD(day, 1, @periodofinal)
      AND (ISNULL(@tipoconta, '') = '' OR c.dstipo = @tipoconta)
    ORDER BY l.dtmovimento, l.idlancamento
END
GO
