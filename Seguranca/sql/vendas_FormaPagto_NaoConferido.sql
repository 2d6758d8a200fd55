-- Processed sales (nSituacao 0) whose payment methods were never checked (no dDataConferenciaFP),
-- oldest first.
CREATE PROCEDURE dbo.vendas_FormaPagto_NaoConferido
AS
BEGIN
    SET NOCOUNT ON
    SELECT  vm.idVenda,
            vm.dDataEmissao,
            uni.nmunidade,
            cli.dsrazao AS cliente,
            emi.dsrazao AS emissor,
            vm.nTotaldaVenda
    FROM    vendames vm
            LEFT JOIN unidades uni ON uni.idunidade = vm.idEmpresa
            LEFT JOIN pessoas cli ON cli.idpessoa = vm.idCliente
            LEFT JOIN pessoas emi ON emi.idpessoa = vm.idEmissor
    WHERE   vm.nSituacao = 0 AND vm.dDataConferenciaFP IS NULL
    ORDER BY vm.dDataEmissao, vm.idVenda
END
GO
