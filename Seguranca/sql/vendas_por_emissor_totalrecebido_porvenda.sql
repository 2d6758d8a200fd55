-- Per sale: what its receivable titles received in the period (payments dated between the two dates), the sale's total,
-- its issuer and branch and the period, in the column order of cComissoesGeradas.GetRecebidosdoPeriodo's INSERT … EXEC.
-- Cancelled sales and sales whose row for the same period is already in a commission invoice are left out.
CREATE PROCEDURE dbo.vendas_por_emissor_totalrecebido_porvenda
    @DataInicial_1 datetime,
    @DataFinal_1   datetime
AS
BEGIN
    SET NOCOUNT ON
    SELECT vm.idVenda AS idvenda,
           SUM(p.nvalor) AS vlTotalRecebido,
           vm.nTotaldaVenda AS vlTotalVendido,
           vm.idEmissor AS idemissor,
           vm.idEmpresa AS idunidade,
           @DataInicial_1 AS dDataInicial,
           @DataFinal_1 AS dDataFinal
    FROM vendames vm
    JOIN contas c ON c.idvenda = vm.idVenda AND c.tpconta = 1
    JOIN pagamentos p ON p.idconta = c.idconta
    WHERE p.ddata >= @DataInicial_1 AND p.ddata < DATEADD(day, 1, @DataFinal_1)
      AND vm.nSituacao <> 3
      AND NOT EXISTS (SELECT 1 FROM ComissoesGeradas_vendas g
                      WHERE g.idvenda = vm.idVenda AND g.idClassificacao IS NULL AND g.idfatura IS NOT NULL
                        AND g.dDataInicial = @DataInicial_1 AND g.ddatafinal = @DataFinal_1)
    GROUP BY vm.idVenda, vm.nTotaldaVenda, vm.idEmissor, vm.idEmpresa
    ORDER BY vm.idVenda
END
GO
