-- Titles paid by grouped bills between two dates, one row per payment, to post their accounting again:
-- each row carries what cFatAgrupadaContas.reContabilizaContasAgrupada reads, with saldo/saldomo the
-- title's balance just before that payment and vlcambio the payment's rate.
CREATE PROCEDURE dbo.RECONTABIL_FATAGRUPADA_CONTAS
    @DataInicial datetime,
    @DataFinal   datetime
AS
BEGIN
    SET NOCOUNT ON
    SELECT  p.Idfatagrupada AS idfatagrupada, p.idpagamento, p.ddata AS DataPagamento, p.ntaxacambio AS vlcambio,
            p.nconta, p.nvalor AS vlpagamento, p.nvalormo AS vlpagamentomo, fac.CONTA1 AS idcontapagamento,
            c.idconta, c.idtitulo, c.idparcela, c.tpconta, c.flprovisao, c.idcreddev, ps.dsrazao, c.dsobservacao,
            c.idcategoria, c.idcentrocusto, c.idempresa, c.idmoeda, c.idservico, c.idvenda,
            c.idpartida, partida.dscodcontabil AS dspartida,
            c.idcontrapartida, contrapartida.dscodcontabil AS dscontrapartida,
            c.vltitulo, c.vltitulomo, c.vlfaturamo, c.vltaxacobranca,
            c.vltitulo - ISNULL((SELECT SUM(a.nvalor) FROM pagamentos a WHERE a.idconta = c.idconta AND a.idpagamento < p.idpagamento), 0) AS saldo,
            CASE WHEN c.idmoeda = 1
                 THEN c.vltitulo - ISNULL((SELECT SUM(a.nvalor) FROM pagamentos a WHERE a.idconta = c.idconta AND a.idpagamento < p.idpagamento), 0)
                 ELSE c.vltitulomo - ISNULL((SELECT SUM(a.nvalormo) FROM pagamentos a WHERE a.idconta = c.idconta AND a.idpagamento < p.idpagamento), 0)
            END AS saldomo,
            pc.nDifeCambio, difcambio.dscodcontabil AS dsDifeCambio, difcambio.flexterno AS flexternodifecambio, pc.nJurosRec
    FROM    pagamentos p
            JOIN contas c ON c.idconta = p.idconta
            LEFT JOIN FatAgrupadaContas fac ON fac.IDFATAGRUPADA = p.Idfatagrupada
            LEFT JOIN pessoas ps ON ps.idpessoa = c.idcreddev
            LEFT JOIN contascontabeis partida ON partida.idcontacontabil = c.idpartida
            LEFT JOIN contascontabeis contrapartida ON contrapartida.idcontacontabil = c.idcontrapartida
            LEFT JOIN parametroscontabeis pc ON pc.IdUnidade = c.idunidade
            LEFT JOIN contascontabeis difcambio ON difcambio.idcontacontabil = pc.nDifeCambio
    WHERE   p.Idfatagrupada > 0
            AND p.ddata >= @DataInicial AND p.ddata < DATEADD(day, 1, @DataFinal)
    ORDER BY p.Idfatagrupada, p.idpagamento
END
GO
