-- Titles open on a date, one row per title: titles whose issue date (@FFperiodoSR 0) or due date (1) is by @DataFinal,
-- with what was paid on them by then and the balance; @idtptitulo (a title type or a comma list; '' or 0 all) filters the type.
CREATE PROCEDURE dbo.SP_Contas_SaldoRetroativoPorTitulo
    @DataFinal   datetime,
    @idtptitulo  varchar(max) = '',
    @FFperiodoSR int = 0
AS
BEGIN
    SET NOCOUNT ON
    SELECT  t.*, t.vltitulo - t.vlpago AS saldo, t.vltitulomo - t.vlpagomo AS saldomo
    FROM   (SELECT  c.idconta, c.idtitulo, c.idparcela, c.tpconta, c.idtptitulo, tt.dstipotitulo, c.idcreddev, ps.dsrazao,
                    c.dtemissao, c.dtvencimento, c.idvenda, c.idmoeda, m.dsSimbolo,
                    ISNULL(c.vltitulo, 0) AS vltitulo,
                    CASE WHEN c.idmoeda = 1 THEN ISNULL(c.vltitulo, 0) ELSE ISNULL(c.vltitulomo, 0) END AS vltitulomo,
                    ISNULL((SELECT SUM(pg.nvalor) FROM pagamentos pg WHERE pg.idconta = c.idconta AND pg.ddata < DATEADD(day, 1, @DataFinal)), 0) AS vlpago,
                    ISNULL((SELECT SUM(CASE WHEN c.idmoeda = 1 THEN pg.nvalor ELSE pg.nvalormo END) FROM pagamentos pg
                            WHERE pg.idconta = c.idconta AND pg.ddata < DATEADD(day, 1, @DataFinal)), 0) AS vlpagomo
            FROM    contas c
                    LEFT JOIN tipotitulo tt ON tt.idtipotitulo = c.idtptitulo
                    LEFT JOIN pessoas ps ON ps.idpessoa = c.idcreddev
                    LEFT JOIN moedas m ON m.IdMoeda = c.idmoeda
            WHERE   CASE WHEN @FFperiodoSR = 1 THEN c.dtvencimento ELSE c.dtemissao END < DATEADD(day, 1, @DataFinal)
                    AND ISNULL(c.nsituacaovenda, 0) <> 3
                    AND (REPLACE(@idtptitulo, ' ', '') IN ('', '0')
                         OR CHARINDEX(',' + CAST(c.idtptitulo AS varchar(20)) + ',', ',' + REPLACE(@idtptitulo, ' ', '') + ',') > 0)) t
    WHERE   t.vltitulo <> t.vlpago
    ORDER BY t.dtvencimento, t.idtitulo, t.idparcela
END
GO
