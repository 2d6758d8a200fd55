-- Open titles export: the titles still open (naberfech = 0) issued (@qualPeriodo 0) or due (otherwise) from @periodoInicial
-- to @periodoFinal, with their value, what was paid so far (pagamentos) and the open balance, in the title's currency.
CREATE PROCEDURE dbo.NK_apiContasAbertas
    @periodoInicial datetime,
    @periodoFinal   datetime,
    @qualPeriodo    int
AS
BEGIN
    SET NOCOUNT ON
    SELECT ct.idconta, ct.idtitulo, ct.idparcela,
           CASE ct.tpconta WHEN 1 THEN 'RECEBER' ELSE 'PAGAR' END AS TC,
           ct.idcreddev, pe.dsrazao, ct.idtptitulo, tp.dstipotitulo, ct.idunidade,
           ct.idmoeda, mo.dsSimbolo AS moeda, ct.dtemissao, ct.dtvencimento,
           ct.vltitulomo AS vltitulo, ISNULL(pg.vlpago, 0.00) AS vlpago,
           ISNULL(ct.vltitulomo, 0.00) - ISNULL(pg.vlpago, 0.00) AS vlsaldo
    FROM contas ct
    LEFT JOIN (SELECT idconta, SUM(nvalormo) AS vlpago FROM pagamentos GROUP BY idconta) pg ON pg.idconta = ct.idconta
    LEFT JOIN pessoas pe ON pe.idpessoa = ct.idcreddev
    LEFT JOIN tipotitulo tp ON tp.idtipotitulo = ct.idtptitulo
    LEFT JOIN moedas mo ON mo.IdMoeda = ct.idmoeda
    WHERE ct.naberfech = 0
      AND CASE WHEN @qualPeriodo = 0 THEN ct.dtemissao ELSE ct.dtvencimento END >= @periodoInicial
      AND CASE WHEN @qualPeriodo = 0 THEN ct.dtemissao ELSE ct.dtvencimento END < DATEADD(day, 1, @periodoFinal)
      AND ISNULL(ct.vltitulomo, 0.00) - ISNULL(pg.vlpago, 0.00) <> 0
    ORDER BY ct.dtvencimento, ct.idtitulo, ct.idparcela
END
GO
