-- Titles (contas) settled by one grouped bill, one row per title, with what the bill paid on each.
CREATE PROCEDURE dbo.BX_AGRUPADA_CONTAS_TITULOS_RES
    @IdFatAgrupada int
AS
BEGIN
    SET NOCOUNT ON
    SELECT  c.idconta AS IdConta, c.idtitulo, c.idparcela, c.tpconta, c.idcreddev, ps.dsrazao, c.idmoeda,
            c.vltitulo, c.vltitulomo,
            SUM(p.nvalor) AS vlpago,
            SUM(p.nvalormo) AS vlpagomo
    FROM    pagamentos p
            JOIN contas c ON c.idconta = p.idconta
            LEFT JOIN pessoas ps ON ps.idpessoa = c.idcreddev
    WHERE   p.Idfatagrupada = @IdFatAgrupada
    GROUP BY c.idconta, c.idtitulo, c.idparcela, c.tpconta, c.idcreddev, ps.dsrazao, c.idmoeda, c.vltitulo, c.vltitulomo
    ORDER BY c.idtitulo, c.idparcela
END
GO
