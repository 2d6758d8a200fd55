-- Down payments (cartoesdavenda rows without a card operator) of processed sales whose
-- receivable title in contas is still open (naberfech 0), by due date.
CREATE PROCEDURE dbo.vendas_entradas_naobaixadas
AS
BEGIN
    SET NOCOUNT ON
    SELECT  vm.idVenda,
            vm.dDataEmissao,
            cli.dsrazao AS cliente,
            cv.IdLancamento,
            cv.dsTipo,
            cv.nValorCartao,
            c.idconta,
            c.dtvencimento,
            c.vltitulo
    FROM    cartoesdavenda cv
            JOIN vendames vm ON vm.idVenda = cv.IdVenda
            JOIN contas c ON c.idCartoesDaVenda = cv.IdLancamento
            LEFT JOIN pessoas cli ON cli.idpessoa = vm.idCliente
    WHERE   vm.nSituacao = 0 AND cv.IdOperadora IS NULL AND c.naberfech = 0
    ORDER BY c.dtvencimento, vm.idVenda
END
GO
