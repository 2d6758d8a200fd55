-- Grouped settlements (baixas agrupadas) of titles: one row per grouped bill with payments between the two dates,
-- with its person, number of titles and the amounts paid (receivables positive, payables negative).
-- @Fatura and @Pessoa filter the bill and the person when above 0.
CREATE PROCEDURE dbo.BX_AGRUPADA_CONTAS
    @Fatura      int,
    @Pessoa      int,
    @DataInicial datetime,
    @DataFinal   datetime
AS
BEGIN
    SET NOCOUNT ON
    SELECT  p.Idfatagrupada AS IdFatAgrupada,
            fac.DSFATURACONFERENCIA,
            c.idcreddev AS idpessoa,
            ps.dsrazao,
            MIN(p.ddata) AS ddata,
            COUNT(DISTINCT c.idconta) AS qtdtitulos,
            SUM(CASE c.tpconta WHEN 1 THEN p.nvalor ELSE p.nvalor * -1 END) AS vlpago,
            SUM(CASE c.tpconta WHEN 1 THEN p.nvalormo ELSE p.nvalormo * -1 END) AS vlpagomo
    FROM    pagamentos p
            JOIN contas c ON c.idconta = p.idconta
            LEFT JOIN pessoas ps ON ps.idpessoa = c.idcreddev
            LEFT JOIN FatAgrupadaContas fac ON fac.IDFATAGRUPADA = p.Idfatagrupada
    WHERE   p.Idfatagrupada > 0
            AND p.ddata >= @DataInicial AND p.ddata < DATEADD(day, 1, @DataFinal)
            AND (@Fatura = 0 OR p.Idfatagrupada = @Fatura)
            AND (@Pessoa = 0 OR c.idcreddev = @Pessoa)
    GROUP BY p.Idfatagrupada, fac.DSFATURACONFERENCIA, c.idcreddev, ps.dsrazao
    ORDER BY p.Idfatagrupada
END
GO
