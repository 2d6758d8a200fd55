-- Per sale, the commission rows generated for a period (the exact dates they were generated for): the person paid, the
-- branch, sold, received, profit and commission, and the commission invoice once there is one; @Filial 0 or '' lists every branch.
CREATE PROCEDURE dbo.COMISSAO_GERADAPORVENDA
    @DataInicial datetime,
    @DataFinal   datetime,
    @Filial      int
AS
BEGIN
    SET NOCOUNT ON
    SELECT g.idvenda, g.idseqitens, g.idClassificacao, ISNULL(g.idEmissor, g.idPessoa) AS idPessoa, p.dsrazao AS Nome,
           g.idunidade, un.nmunidade, g.vlTotalVendido, g.vlTotalRecebido, g.nTotalLucro, g.ComissaoEmissor, g.idfatura
    FROM ComissoesGeradas_vendas g
    LEFT JOIN pessoas p ON p.idpessoa = ISNULL(g.idEmissor, g.idPessoa)
    LEFT JOIN unidades un ON un.idunidade = g.idunidade
    WHERE g.dDataInicial = @DataInicial AND g.ddatafinal = @DataFinal
      AND (ISNULL(@Filial, 0) = 0 OR g.idunidade = @Filial)
    ORDER BY g.idvenda, g.idseqitens
END
GO
