-- Status of a passenger's sale in the sale lists (STATUSREEMBOLSO): 1 for a draft with no nSituacaoProcessada,
-- 10 for a draft with nSituacaoProcessada 0, 11 when the passenger asked for a refund, else the sale's nSituacao.
CREATE FUNCTION dbo.fncStatusVenda(@idVendaPax int)
RETURNS int
AS
BEGIN
    RETURN (SELECT CASE WHEN vm.nSituacao = 1 AND vm.nSituacaoProcessada IS NULL THEN 1
                        WHEN vm.nSituacao = 1 AND vm.nSituacaoProcessada = 0 THEN 10
                        WHEN vp.dssolicitoureembolso = 'S' THEN 11
                        ELSE vm.nSituacao END
            FROM vendapax vp JOIN vendames vm ON vm.idVenda = vp.idVenda
            WHERE vp.idVendaPax = @idVendaPax)
END
GO
