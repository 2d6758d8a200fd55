-- Ledger export of the result accounts (dstipo 'R', revenues and expenses): their entries moved from @periodoinicial to @periodofinal.
CREATE PROCEDURE dbo.api_LancamentosContabeis_resultado
    @periodoinicial datetime,
    @periodofinal   datetime
AS
BEGIN
    SET NOCOUNT ON
    EXEC dbo.api_LancamentosContabeisTodos @periodoinicial = @periodoinicial, @periodofinal = @periodofinal, @tipoconta = 'R'
END
GO
