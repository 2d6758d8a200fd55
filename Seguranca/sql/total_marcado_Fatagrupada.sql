-- Total of the titles marked for a grouped bill (a comma list of idconta), one row per currency:
-- number of titles and open balance, receivables positive and payables negative.
CREATE PROCEDURE dbo.total_marcado_Fatagrupada
    @Param1 varchar(max)
AS
BEGIN
    SET NOCOUNT ON
    SELECT  c.idmoeda, m.dsSimbolo,
            COUNT(*) AS qtdtitulos,
            SUM(CASE c.tpconta WHEN 1 THEN 1 ELSE -1 END * (c.vltitulo - ISNULL(pg.vlpago, 0))) AS saldo,
            SUM(CASE c.tpconta WHEN 1 THEN 1 ELSE -1 END
                * CASE WHEN c.idmoeda = 1 THEN c.vltitulo - ISNULL(pg.vlpago, 0) ELSE c.vltitulomo - ISNULL(pg.vlpagomo, 0) END) AS saldomo
    FROM    contas c
            LEFT JOIN (SELECT idconta, SUM(nvalor) AS vlpago, SUM(nvalormo) AS vlpagomo FROM pagamentos GROUP BY idconta) pg ON pg.idconta = c.idconta
            LEFT JOIN moedas m ON m.IdMoeda = c.idmoeda
    WHERE   CHARINDEX(',' + CAST(c.idconta AS varchar(20)) + ',', ',' + REPLACE(@Param1, ' ', '') + ',') > 0
    GROUP BY c.idmoeda, m.dsSimbolo
    ORDER BY c.idmoeda
END
GO
