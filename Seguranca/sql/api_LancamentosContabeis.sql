-- Ledger export of the balance-sheet accounts (dstipo 'A'): their entries moved from @periodoinicial to @periodofinal.
CREATE PROCEDURE dbo.api_LancamentosContabeis
    @periodoinicial datetime,
    @periodofinal   datetime
AS
BEGIN
    SET NOCOUNT ON
    EXEC dbo.api_LancamentosContabeisTodos @periodoinicial = @periodoinicial, @periodofinal = @periodofinal, @tipoconta = 'A'
END
GO
