-- Commissions generated for one user classification and period (the exact dates they were generated for), with the user
-- and branch names; @Filial 0 or '' lists every branch.
CREATE PROCEDURE dbo.COMISSOES_GERADAS
    @Classificacao int,
    @DataInicial   datetime,
    @DataFinal     datetime,
    @Filial        int
AS
BEGIN
    SET NOCOUNT ON
    SELECT cg.idComissoesGeradas, cg.idUsuario, u.nmusuario, cg.idUnidade, un.nmunidade, cg.idMeta,
           cg.vlTotalVendido, cg.vlTotaldoLucro, cg.vlResultadoAB, cg.perMeta, cg.perComissao, cg.vlComissao,
           cg.idFatura, cg.origem
    FROM comissoesgeradas cg
    LEFT JOIN usuarios u ON u.idusuario = cg.idUsuario
    LEFT JOIN unidades un ON un.idunidade = cg.idUnidade
    WHERE cg.idClassificaoUsuario = @Classificacao
      AND cg.dDataInicial = @DataInicial AND cg.ddDataFinal = @DataFinal
      AND (ISNULL(@Filial, 0) = 0 OR cg.idUnidade = @Filial)
    ORDER BY u.nmusuario
END
GO
