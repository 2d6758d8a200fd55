-- Titles open on a date summed per person, account (idpartida) and currency: titles issued by @Data, less what was paid
-- on them by @Data, receivables positive and payables negative. @idUnidade above 0 keeps that branch's titles.
CREATE PROCEDURE dbo.SP_Contas_ABERTOSNADATA
    @Data      datetime,
    @idUnidade int = 0
AS
BEGIN
    SET NOCOUNT ON
    SELECT  t.idcreddev, t.dsrazao, t.idpartida, t.dscodcontabil, t.nmcontacontabil, t.idmoeda, t.dsSimbolo,
            COUNT(*) AS qtdtitulos,
            SUM(t.sinal * (t.vltitulo - t.vlpago)) AS saldo,
            SUM(t.sinal * (t.vltitulomo - t.vlpagomo)) AS saldomo
    FROM   (SELECT  c.idcreddev, ps.dsrazao, c.idpartida, cc.dscodcontabil, cc.nmcontacontabil, c.idmoeda, m.dsSimbolo,
                    CASE c.tpconta WHEN 1 THEN 1 ELSE -1 END AS sinal,
                    ISNULL(c.vltitulo, 0) AS vltitulo,
                    CASE WHEN c.idmoeda = 1 THEN ISNULL(c.vltitulo, 0) ELSE ISNULL(c.vltitulomo, 0) END AS vltitulomo,
                    ISNULL((SELECT SUM(pg.nvalor) FROM pagamentos pg WHERE pg.idconta = c.idconta AND pg.ddata < DATEADD(day, 1, @Data)), 0) AS vlpago,
                    ISNULL((SELECT SUM(CASE WHEN c.idmoeda = 1 THEN pg.nvalor ELSE pg.nvalormo END) FROM pagamentos pg
                            WHERE pg.idconta = c.idconta AND pg.ddata < DATEADD(day, 1, @Data)), 0) AS vlpagomo
            FROM    contas c
                    LEFT JOIN pessoas ps ON ps.idpessoa = c.idcreddev
                    LEFT JOIN contascontabeis cc ON cc.idcontacontabil = c.idpartida
                    LEFT JOIN moedas m ON m.IdMoeda = c.idmoeda
            WHERE   c.dtemissao < DATEADD(day, 1, @Data)
                    AND ISNULL(c.nsituacaovenda, 0) <> 3
                    AND (@idUnidade = 0 OR c.idempresa = @idUnidade)) t
    WHERE   t.vltitulo <> t.vlpago
    GROUP BY t.idcreddev, t.dsrazao, t.idpartida, t.dscodcontabil, t.nmcontacontabil, t.idmoeda, t.dsSimbolo
    ORDER BY t.dsrazao, t.idpartida, t.idmoeda
END
GO
