-- GOL (G3) air tickets issued in the period counted per flight segment: vendas_bilheteportrecho with @SoGol 1.
-- @idUnidade and @IdFornecedor 0 take all.
CREATE PROCEDURE dbo.vendas_bilheteportrechoGOL
    @PeridoInicial datetime,
    @PeriodoFinal  datetime,
    @idUnidade     int,
    @IdFornecedor  int
AS
BEGIN
    SET NOCOUNT ON
    EXEC dbo.vendas_bilheteportrecho @PeridoInicial, @PeriodoFinal, @idUnidade, @IdFornecedor, @IncluirTam = 1, @SoGol = 1
END
GO
