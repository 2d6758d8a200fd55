-- Card payments (cartoesdavenda rows with an operator) not yet checked (no dDataConferencia) of
-- processed sales emitted between @Inicio and @Fim; @idEmissor and @filial 0 mean every emitter / branch.
CREATE PROCEDURE dbo.vendas_cartoes_naoconferidos
    @idEmissor int,
    @Inicio    datetime,
    @Fim       datetime,
    @filial    int
AS
BEGIN
    SET NOCOUNT ON
    SELECT  vm.idVenda,
            vm.dDataEmissao,
            emi.dsrazao AS emissor,
            cv.IdLancamento,
            ope.dsrazao AS operadora,
            cv.dsAutorizacao,
            cv.nNumParcelas,
            cv.nValorCartao,
            cv.dPrimeiroVcto
    FROM    cartoesdavenda cv
            JOIN vendames vm ON vm.idVenda = cv.IdVenda
            JOIN pessoas ope ON ope.idpessoa = cv.IdOperadora
            LEFT JOIN pessoas emi ON emi.idpessoa = vm.idEmissor
    WHERE   vm.nSituacao = 0 AND cv.dDataConferencia IS NULL
            AND vm.dDataEmissao >= @Inicio AND vm.dDataEmissao < DATEADD(day, 1, @Fim)
            AND (@idEmissor = 0 OR vm.idEmissor = @idEmissor)
            AND (@filial = 0 OR vm.idEmpresa = @filial)
    ORDER BY vm.dDataEmissao, vm.idVenda
END
GO
