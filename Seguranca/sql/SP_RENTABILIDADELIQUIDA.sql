-- Net rentability per month for a chart: sales processed (nSituacao 0) and emitted between @DataInicial
-- and @DataFinal, with the per-sale sums of calcularRentabilidadeVenda; @idEmpresa 0 means every branch.
CREATE PROCEDURE dbo.SP_RENTABILIDADELIQUIDA
    @DataInicial datetime,
    @DataFinal   datetime,
    @idEmpresa   int = 0
AS
BEGIN
    SET NOCOUNT ON
    SELECT  ano,
            mes,
            totalvenda,
            totalvenda - totalrepasse - totalfornecedor - totalpagodireto - totaldespesa AS resultado,
            totalvenda - totalrepasse - totalfornecedor - totalpagodireto - totaldespesa - totalemissor AS resultadoliquido,
            CASE WHEN totalvenda = 0 THEN 0
                 ELSE CAST((totalvenda - totalrepasse - totalfornecedor - totalpagodireto - totaldespesa - totalemissor) * 100 / totalvenda AS numeric(15,4))
            END AS perrentabilidade
    FROM    (SELECT YEAR(vm.dDataEmissao) AS ano,
                    MONTH(vm.dDataEmissao) AS mes,
                    SUM(ISNULL(vi.NTOTALITEM, 0)) AS totalvenda,
                    SUM(ISNULL(vi.NCOMISSAOREPASSE, 0) * ISNULL(vi.NQUANTIDADE, 0)) AS totalrepasse,
                    SUM(ISNULL(vi.NTOTALNET, 0)) AS totalfornecedor,
                    SUM(ISNULL(vi.NPAGODIRETO, 0)) AS totalpagodireto,
                    SUM(ISNULL(vi.NVALORIRRF, 0) + ISNULL(vi.NADICBONUS, 0) + ISNULL(vi.NADICBRINDES, 0) + ISNULL(vi.NADICDESPESA, 0) + ISNULL(vi.NTAXAPROVISAO, 0)
                        + (ISNULL(vi.NTAXACCEMPRESA, 0) + ISNULL(vi.NTAXAANTECCCEMPRESA, 0) + ISNULL(vi.NCOMISSAOPROMOTOR, 0) + ISNULL(vi.NTAXACREDITOS, 0)) * ISNULL(vi.NQUANTIDADE, 0)) AS totaldespesa,
                    SUM(ISNULL(vi.NCOMISSAOEMISSOR, 0) * ISNULL(vi.NQUANTIDADE, 0)) AS totalemissor
             FROM   vendames vm
                    JOIN vendaitens vi ON vi.IDVENDA = vm.idVenda
             WHERE  vm.nSituacao = 0
                    AND vm.dDataEmissao >= @DataInicial AND vm.dDataEmissao < DATEADD(day, 1, @DataFinal)
                    AND ISNULL(vi.TIPOVENDA, '') NOT IN ('REEMBOLSO', 'PRODUTO_COMPRA')
                    AND (@idEmpresa = 0 OR vm.idEmpresa = @idEmpresa)
             GROUP BY YEAR(vm.dDataEmissao), MONTH(vm.dDataEmissao)) AS rentabilidade
    ORDER BY ano, mes
END
GO
