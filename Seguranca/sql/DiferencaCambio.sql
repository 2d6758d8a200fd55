-- Exchange differences of the payments made between two dates: foreign-currency titles paid at a rate other than the
-- title's own (Origem TITULO) and supplier passenger payments with a recorded difference (Origem PAX), one row each.
CREATE PROCEDURE dbo.DiferencaCambio
    @DataInicial datetime,
    @DataFinal   datetime
AS
BEGIN
    SET NOCOUNT ON
    SELECT  t.*
    FROM   (SELECT  'TITULO' AS Origem, pg.idpagamento, pg.ddata, c.idconta, c.idtitulo, c.idparcela, c.tpconta, c.idvenda,
                    c.idcreddev AS idpessoa, ps.dsrazao, c.idmoeda, m.dsSimbolo,
                    pg.nvalormo AS vlMoeda,
                    CAST(c.vltitulo / c.vltitulomo AS numeric(18,6)) AS CambioOrigem,
                    pg.ntaxacambio AS CambioPagamento,
                    CAST(pg.nvalormo * c.vltitulo / c.vltitulomo AS numeric(18,2)) AS vlOrigem,
                    pg.nvalor AS vlPago,
                    pg.nvalor - CAST(pg.nvalormo * c.vltitulo / c.vltitulomo AS numeric(18,2)) AS vlDiferenca
            FROM    pagamentos pg
                    JOIN contas c ON c.idconta = pg.idconta
                    LEFT JOIN pessoas ps ON ps.idpessoa = c.idcreddev
                    LEFT JOIN moedas m ON m.IdMoeda = c.idmoeda
            WHERE   pg.ddata >= @DataInicial AND pg.ddata < DATEADD(day, 1, @DataFinal)
                    AND c.idmoeda > 1 AND c.vltitulomo <> 0
            UNION ALL
            SELECT  'PAX', pp.idPagamento, pp.dDataPagamento, pp.idContaFatura, 0, 0, 2, pp.idvenda,
                    i.IDFORNECEDOR, f.dsrazao, i.IDMOEDACOB, m.dsSimbolo,
                    pp.nvalor,
                    ISNULL(i.NCAMBIOFORNECEDOR, 0),
                    pp.ncambio,
                    pp.ApagarOriginal,
                    pp.ValorNetCambeado,
                    pp.nDiferencaCambio
            FROM    pagamentospax pp
                    LEFT JOIN vendaitens i ON i.IDVENDA = pp.idvenda AND i.IDSEQITENS = pp.idseqitens
                    LEFT JOIN pessoas f ON f.idpessoa = i.IDFORNECEDOR
                    LEFT JOIN moedas m ON m.IdMoeda = i.IDMOEDACOB
            WHERE   pp.dDataPagamento >= @DataInicial AND pp.dDataPagamento < DATEADD(day, 1, @DataFinal)) t
    WHERE   t.vlDiferenca <> 0
    ORDER BY t.ddata, t.Origem, t.idpessoa
END
GO
