-- Open supplier payables of products, per passenger: the item's net cost per pax (NTOTALNETCOB - NVALORPREPAGTOCOB) less what was
-- paid (VLPAGOCOB, VLPARCIALCOB) while the supplier is not settled (nStatusFornecedor <> 1) and the sale not cancelled,
-- issued (@QualPeriodo 0) or due (otherwise; DVENCIMENTOFORNECEDOR, else the item's issue date) from @DataInicial to @DataFinal.
CREATE PROCEDURE dbo.api_ContasAbertas_Produtos
    @DataInicial datetime,
    @DataFinal   datetime,
    @QualPeriodo int
AS
BEGIN
    SET NOCOUNT ON
    SELECT t.idvenda, t.idseqitens, t.idseqpax, t.nomepax, t.idfornecedor, pe.dsrazao AS fornecedor,
           t.idmoeda, mo.dsSimbolo AS moeda, t.dtemissao, t.dtvencimento, t.vlsaldo
    FROM (SELECT vp.idVenda AS idvenda, vp.idSeqItens AS idseqitens, vp.idSeqPax AS idseqpax,
                 LTRIM(ISNULL(vp.dsNome, '') + ' ' + ISNULL(vp.dsSobrenome, '')) AS nomepax,
                 vi.IDFORNECEDOR AS idfornecedor, vi.IDMOEDACOB AS idmoeda,
                 vi.DDATAEMISSAOITEM AS dtemissao,
                 ISNULL(vi.DVENCIMENTOFORNECEDOR, vi.DDATAEMISSAOITEM) AS dtvencimento,
                 CAST((ISNULL(vi.NTOTALNETCOB, 0) - ISNULL(vi.NVALORPREPAGTOCOB, 0)) / ISNULL(NULLIF(vi.NPAX, 0), 1)
                      - ISNULL(vp.VLPAGOCOB, 0) - ISNULL(vp.VLPARCIALCOB, 0) AS decimal(18,2)) AS vlsaldo
          FROM vendapax vp
          JOIN vendaitens vi ON vi.IDVENDA = vp.idVenda AND vi.IDSEQITENS = vp.idSeqItens
          JOIN vendames vm ON vm.idVenda = vp.idVenda
          WHERE ISNULL(vp.nStatusFornecedor, 0) <> 1
            AND ISNULL(vm.nSituacao, 0) <> 3) t
    LEFT JOIN pessoas pe ON pe.idpessoa = t.idfornecedor
    LEFT JOIN moedas mo ON mo.IdMoeda = t.idmoeda
    WHERE t.vlsaldo <> 0
      AND CASE WHEN @QualPeriodo = 0 THEN t.dtemissao ELSE t.dtvencimento END >= @DataInicial
      AND CASE WHEN @QualPeriodo = 0 THEN t.dtemissao ELSE t.dtvencimento END < DATEADD(day, 1, @DataFinal)
    ORDER BY t.dtvencimento, t.idvenda, t.idseqitens, t.idseqpax
END
GO
