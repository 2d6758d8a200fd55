-- Titles marked for a grouped bill (a comma list of idconta), one row per title with its open balance
-- (saldo in local currency, saldomo in the title's currency) and the accounts and fields the bill's
-- accounting (cFatAgrupadaContas.reContabilizaContasAgrupada) reads from each row.
CREATE PROCEDURE dbo.TITULOS_MARCADOS_FATAGRUPADA
    @Param1 varchar(max)
AS
BEGIN
    SET NOCOUNT ON
    SELECT  c.idconta, c.idtitulo, c.idparcela, c.tpconta, c.flprovisao, c.idcreddev, ps.dsrazao, c.dsobservacao,
            c.idcategoria, c.idcentrocusto, c.idempresa, c.idmoeda, c.idservico, c.idvenda, c.dtvencimento,
            c.idpartida, partida.dscodcontabil AS dspartida,
            c.idcontrapartida, contrapartida.dscodcontabil AS dscontrapartida,
            c.vltitulo, c.vltitulomo, c.vlfaturamo, c.vltaxacobranca,
            ISNULL(pg.vlpago, 0) AS vlpago,
            ISNULL(pg.vlpagomo, 0) AS vlpagomo,
            c.vltitulo - ISNULL(pg.vlpago, 0) AS saldo,
            CASE WHEN c.idmoeda = 1 THEN c.vltitulo - ISNULL(pg.vlpago, 0) ELSE c.vltitulomo - ISNULL(pg.vlpagomo, 0) END AS saldomo,
            pc.nDifeCambio, difcambio.dscodcontabil AS dsDifeCambio, difcambio.flexterno AS flexternodifecambio, pc.nJurosRec
    FROM    contas c
            LEFT JOIN (SELECT idconta, SUM(nvalor) AS vlpago, SUM(nvalormo) AS vlpagomo FROM pagamentos GROUP BY idconta) pg ON pg.idconta = c.idconta
            LEFT JOIN pessoas ps ON ps.idpessoa = c.idcreddev
            LEFT JOIN contascontabeis partida ON partida.idcontacontabil = c.idpartida
            LEFT JOIN contascontabeis contrapartida ON contrapartida.idcontacontabil = c.idcontrapartida
            LEFT JOIN parametroscontabeis pc ON pc.IdUnidade = c.idunidade
            LEFT JOIN contascontabeis difcambio ON difcambio.idcontacontabil = pc.nDifeCambio
    WHERE   CHARINDEX(',' + CAST(c.idconta AS varchar(20)) + ',', ',' + REPLACE(@Param1, ' ', '') + ',') > 0
    ORDER BY c.idtitulo, c.idparcela
END
GO
