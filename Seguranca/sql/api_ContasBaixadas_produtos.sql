-- Settled supplier payables of products, per passenger: the passengers whose supplier was settled (nStatusFornecedor = 1)
-- with payment date (dtPagamento) from @DataInicial to @DataFinal, with the amount paid and the rate it was settled at.
CREATE PROCEDURE dbo.api_ContasBaixadas_produtos
    @DataInicial datetime,
    @DataFinal   datetime
AS
BEGIN
    SET NOCOUNT ON
    SELECT vp.idVenda AS idvenda, vp.idSeqItens AS idseqitens, vp.idSeqPax AS idseqpax,
           LTRIM(ISNULL(vp.dsNome, '') + ' ' + ISNULL(vp.dsSobrenome, '')) AS nomepax,
           vi.IDFORNECEDOR AS idfornecedor, pe.dsrazao AS fornecedor, vi.IDMOEDACOB AS idmoeda, mo.dsSimbolo AS moeda,
           vp.dtPagamento AS dtpagamento, vp.VLPAGOCOB AS vlpago, vp.nCambioBaixado AS ncambiobaixado,
           vp.idFatAgrupada AS idfatagrupada, vp.dsfaturaconferencia
    FROM vendapax vp
    JOIN vendaitens vi ON vi.IDVENDA = vp.idVenda AND vi.IDSEQITENS = vp.idSeqItens
    LEFT JOIN pessoas pe ON pe.idpessoa = vi.IDFORNECEDOR
    LEFT JOIN moedas mo ON mo.IdMoeda = vi.IDMOEDACOB
    WHERE vp.nStatusFornecedor = 1
      AND vp.dtPagamento >= @DataInicial
      AND vp.dtPagamento < DATEADD(day, 1, @DataFinal)
    ORDER BY vp.dtPagamento, vp.idVenda, vp.idSeqItens, vp.idSeqPax
END
GO
