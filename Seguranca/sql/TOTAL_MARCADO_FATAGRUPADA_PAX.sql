-- Total of the passengers marked for a grouped supplier bill (a comma list of idVendaPax), one row per billing
-- currency (@IdMoeda above 0: that currency only): number of passengers, open amount (Apagar, with the
-- commission when @ComissaoDepois is 1) and the same at the supplier's rate in local currency.
CREATE PROCEDURE dbo.TOTAL_MARCADO_FATAGRUPADA_PAX
    @Param1         varchar(max),
    @ComissaoDepois int = 0,
    @IdMoeda        int = 0
AS
BEGIN
    SET NOCOUNT ON
    SELECT  t.MoedaCobranca, t.dsSimbolo,
            COUNT(*) AS QtdePax,
            SUM(t.Apagar) AS Apagar,
            SUM(CAST(CASE WHEN t.MoedaCobranca > 1 AND t.CambioFornec > 0 THEN t.Apagar * t.CambioFornec ELSE t.Apagar END AS numeric(15,2))) AS ApagarOriginal
    FROM   (SELECT  ISNULL(i.IDMOEDACOB, 0) AS MoedaCobranca, mc.dsSimbolo, ISNULL(i.NCAMBIOFORNECEDOR, 0) AS CambioFornec,
                    CAST((ISNULL(i.NTOTALNETCOB, 0) - ISNULL(i.NVALORPREPAGTOCOB, 0)) / ISNULL(NULLIF(i.NPAX, 0), 1)
                         - ISNULL(p.VLPARCIALCOB, 0) - ISNULL(p.VLPAGOCOB, 0) - ISNULL(p.VLPAGOCOMISSAOCOB, 0)
                         + CASE WHEN @ComissaoDepois = 1 THEN ISNULL(i.NCOMISSAOEMPRESACOB, 0) ELSE 0 END AS numeric(15,2)) AS Apagar
            FROM    vendapax p
                    JOIN vendaitens i ON i.IDVENDA = p.idVenda AND i.IDSEQITENS = p.idSeqItens
                    LEFT JOIN moedas mc ON mc.IdMoeda = i.IDMOEDACOB
            WHERE   CHARINDEX(',' + CAST(p.idVendaPax AS varchar(20)) + ',', ',' + REPLACE(@Param1, ' ', '') + ',') > 0
                    AND (@IdMoeda = 0 OR i.IDMOEDACOB = @IdMoeda)) t
    GROUP BY t.MoedaCobranca, t.dsSimbolo
    ORDER BY t.MoedaCobranca
END
GO
