-- Titles open on a date summed per sale, person, account and currency (@idCliente and @idPartida above 0 keep that
-- person and that account): issued by @Data less paid by @Data, receivables positive and payables negative.
CREATE PROCEDURE dbo.SP_Contas_ABERTOSNADATA_PORVENDA
    @Data      datetime,
    @idCliente int = 0,
    @idPartida int = 0
AS
BEGIN
    SET NOCOUNT ON
    SELECT  t.idvenda, t.idcreddev, t.dsrazao, t.idpartida, t.idmoeda, t.dsSimbolo,
            COUNT(*) AS qtdtitulos,
            SUM(t.sinal * t.vltitulo) AS vltitulo,
            SUM(t.sinal * t.vlpago) AS vlpago,
            SUM(t.sinal * (t.vltitulo - t.vlpago)) AS saldo,
            SUM(t.sinal * (t.vltitulomo - t.vlpagomo)) AS saldomo
    FROM   (SELECT  ISNULL(c.idvenda, 0) AS idvenda, c.idcreddev, ps.dsrazao, c.idpartida, c.idmoeda, m.dsSimbolo,
                    CASE c.tpconta WHEN 1 THEN 1 ELSE -1 END AS sinal,
                    ISNULL(c.vltitulo, 0) AS vltitulo,
                    CASE WHEN c.idmoeda = 1 THEN ISNULL(c.vltitulo, 0) ELSE ISNULL(c.vltitulomo, 0) END AS vltitulomo,
                    ISNULL((SELECT SUM(pg.nvalor) FROM pagamentos pg WHERE pg.idconta = c.idconta AND pg.ddata < DATEADD(day, 1, @Data)), 0) AS vlpago,
                    ISNULL((SELECT SUM(CASE WHEN c.idmoeda = 1 THEN pg.nvalor ELSE pg.nvalormo END) FROM pagamentos pg
                            WHERE pg.idconta = c.idconta AND pg.ddata < DATEADD(day, 1, @Data)), 0) AS vlpagomo
            FROM    contas c
                    LEFT JOIN pessoas ps ON ps.idpessoa = c.idcreddev
                    LEFT JOIN moedas m ON m.IdMoeda = c.idmoeda
            WHERE   c.dtemissao < DATEADD(day, 1, @Data)
                    AND ISNULL(c.nsituacaovenda, 0) <> 3
                    AND (@idCliente = 0 OR c.idcreddev = @idCliente)
                    AND (@idPartida = 0 OR c.idpartida = @idPartida)) t
    WHERE   t.vltitulo <> t.vlpago
    GROUP BY t.idvenda, t.idcreddev, t.dsrazao, t.idpartida, t.idmoeda, t.dsSimbolo
    ORDER BY t.idvenda, t.dsrazao
END
GO
