-- Passengers marked for a grouped supplier bill (a comma list of idVendaPax; with @idContaFatura above 0 only
-- those of that invoice title), one row each as TITULOS_MARCADOS_CONFERENCIA_PAX gives them; with
-- @ComissaoDepois 1 the commission is settled later, so Apagar includes it.
CREATE PROCEDURE dbo.TITULOS_MARCADOS_FATAGRUPADA_PAX
    @Param1         varchar(max),
    @ComissaoDepois int = 0,
    @idContaFatura  int = 0
AS
BEGIN
    SET NOCOUNT ON
    SELECT  t.*,
            CAST(CASE WHEN t.MoedaCobranca > 1 AND t.CambioFornec > 0 THEN t.Apagar * t.CambioFornec ELSE t.Apagar END AS numeric(15,2)) AS ApagarOriginal
    FROM   (SELECT  p.idVendaPax, p.idVenda, p.idSeqItens, p.idSeqPax, i.IDITEM AS iditem,
                    ISNULL(p.dsSobrenome, '') + ' / ' + ISNULL(p.dsNome, '') AS NomePax,
                    i.IDFORNECEDOR AS idfornecedor, f.dsrazao, m.IdPacote AS idpacote, m.idCentroCusto AS idcentrocusto,
                    m.idEmpresa AS idempresa, pc.nFornece AS idcontacontabil, ct.dscodcontabil AS dsPartida,
                    p.idFatAgrupada AS idfatagrupada, p.dsfaturaconferencia, p.idcontafatura,
                    ISNULL(i.IDMOEDACOB, 0) AS MoedaCobranca, ISNULL(i.IDMOEDA, 0) AS MoedaLancada, mc.dsSimbolo, mc.dsFatorConversao,
                    ISNULL(p.nCambioComprado, 0) AS CambioCompra, ISNULL(i.NCAMBIOFORNECEDOR, 0) AS CambioFornec,
                    ISNULL(i.NCOMISSAOEMPRESACOB, 0) AS TotalComissao,
                    CAST((ISNULL(i.NTOTALNETCOB, 0) - ISNULL(i.NVALORPREPAGTOCOB, 0)) / ISNULL(NULLIF(i.NPAX, 0), 1)
                         - ISNULL(p.VLPARCIALCOB, 0) - ISNULL(p.VLPAGOCOB, 0) - ISNULL(p.VLPAGOCOMISSAOCOB, 0)
                         + CASE WHEN @ComissaoDepois = 1 THEN ISNULL(i.NCOMISSAOEMPRESACOB, 0) ELSE 0 END AS numeric(15,2)) AS Apagar
            FROM    vendapax p
                    JOIN vendaitens i ON i.IDVENDA = p.idVenda AND i.IDSEQITENS = p.idSeqItens
                    LEFT JOIN vendames m ON m.idVenda = p.idVenda
                    LEFT JOIN pessoas f ON f.idpessoa = i.IDFORNECEDOR
                    LEFT JOIN parametroscontabeis pc ON pc.IdUnidade = m.idEmpresa
                    LEFT JOIN contascontabeis ct ON ct.idcontacontabil = pc.nFornece
                    LEFT JOIN moedas mc ON mc.IdMoeda = i.IDMOEDACOB
            WHERE   CHARINDEX(',' + CAST(p.idVendaPax AS varchar(20)) + ',', ',' + REPLACE(@Param1, ' ', '') + ',') > 0
                    AND (@idContaFatura = 0 OR p.idcontafatura = @idContaFatura)) t
    ORDER BY t.idVenda, t.idSeqItens, t.idSeqPax
END
GO
