-- Settled titles export: the payments (pagamentos) made from @DataInicial to @DataFinal on titles, with the title,
-- its person and the ledger account the payment went through (nconta).
CREATE PROCEDURE dbo.api_ContasBaixadas
    @DataInicial datetime,
    @DataFinal   datetime
AS
BEGIN
    SET NOCOUNT ON
    SELECT pg.idpagamento, pg.ddata AS dtpagamento, ct.idconta, ct.idtitulo, ct.idparcela,
           CASE ct.tpconta WHEN 1 THEN 'RECEBER' ELSE 'PAGAR' END AS TC,
           ct.idcreddev, pe.dsrazao, ct.idtptitulo, tp.dstipotitulo, ct.idunidade, ct.dtvencimento,
           pg.idmoeda, mo.dsSimbolo AS moeda, pg.nvalor, pg.nvalormo, pg.njurosdesc,
           pg.nconta, cc.nmcontacontabil
    FROM pagamentos pg
    JOIN contas ct ON ct.idconta = pg.idconta
    LEFT JOIN pessoas pe ON pe.idpessoa = ct.idcreddev
    LEFT JOIN tipotitulo tp ON tp.idtipotitulo = ct.idtptitulo
    LEFT JOIN moedas mo ON mo.IdMoeda = pg.idmoeda
    LEFT JOIN contascontabeis cc ON cc.idcontacontabil = pg.nconta
    WHERE pg.ddata >= @DataInicial
      AND pg.ddata < DATEADD(day, 1, @DataFinal)
    ORDER BY pg.ddata, pg.idpagamento
END
GO
