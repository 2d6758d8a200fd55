-- Profitability per sale item: sale value (NTOTALITEM), net cost (NTOTALNET), profit (NLUCROVENDA per unit x NQUANTIDADE) and margin
-- of the items of sales not cancelled, by sale date (@QualPeriodo 0), check-in (1) or check-out (2) from @DataInicial to @DataFinal;
-- @nSistema (0 outbound, 1 inbound; NULL both) and @nLote (the item's NF-e lot, 0 any) filter.
CREATE PROCEDURE dbo.api_VendasRentabilidade_itens
    @DataInicial datetime,
    @DataFinal   datetime,
    @QualPeriodo int,
    @nSistema    int,
    @nLote       int = 0
AS
BEGIN
    SET NOCOUNT ON
    SELECT vm.idVenda AS idvenda, vi.IDSEQITENS AS idseqitens, vm.dDataEmissao, vi.DDATAIN, vi.DDATAOUT, vm.nSistema,
           vm.idCliente AS idcliente, cl.dsrazao AS cliente, vi.IDSERVICO AS idservico, s.dsNome AS servico,
           vi.IDFORNECEDOR AS idfornecedor, fo.dsrazao AS fornecedor, vm.IdPacote AS idpacote, pc.DsNome AS pacote,
           vi.NQUANTIDADE AS nquantidade, vi.NTOTALITEM AS vlvenda, vi.NTOTALNET AS vlcusto,
           CAST(ISNULL(vi.NLUCROVENDA, 0) * ISNULL(vi.NQUANTIDADE, 1) AS decimal(18,2)) AS vllucro,
           CAST(ISNULL(vi.NLUCROVENDA, 0) * ISNULL(vi.NQUANTIDADE, 1) * 100 / NULLIF(vi.NTOTALITEM, 0) AS decimal(18,2)) AS margem
    FROM vendaitens vi
    JOIN vendames vm ON vm.idVenda = vi.IDVENDA
    LEFT JOIN pessoas cl ON cl.idpessoa = vm.idCliente
    LEFT JOIN pessoas fo ON fo.idpessoa = vi.IDFORNECEDOR
    LEFT JOIN servicos s ON s.idservico = vi.IDSERVICO
    LEFT JOIN pacotes pc ON pc.IdPacote = vm.IdPacote
    WHERE ISNULL(vm.nSituacao, 0) <> 3
      AND (@nSistema IS NULL OR ISNULL(vm.nSistema, 0) = @nSistema)
      AND (ISNULL(@nLote, 0) = 0 OR vi.LoteNfe = CAST(@nLote AS varchar(20)))
      AND CASE @QualPeriodo WHEN 1 THEN vi.DDATAIN WHEN 2 THEN vi.DDATAOUT ELSE vm.dDataEmissao END >= @DataInicial
      AND CASE @QualPeriodo WHEN 1 THEN vi.DDATAIN WHEN 2 THEN vi.DDATAOUT ELSE vm.dDataEmissao END < DATEADD(day, 1, @DataFinal)
    ORDER BY vm.idVenda, vi.IDSEQITENS
END
GO
