-- Commission summary per person for the sale items of a period: sales, sold, profit and commission. @QualPessoa picks whose
-- commission (1 promoter, 2 commercial, otherwise the item's issuer); @Qperiodo the date (2 check-in, 3 check-out, otherwise
-- issue); every other filter left at 0 takes all (see dbo.COMISSAOEMISSOR_ITENS for the codes).
CREATE PROCEDURE dbo.COMISSAOEMISSOR_RESUMO
    @DataInicial       datetime,
    @DataFinal         datetime,
    @Filial            int,
    @CentroCusto       int,
    @Emissor           int,
    @Qperiodo          int,
    @QLugarCentroCusto int,
    @Servico           int,
    @Pacote            int,
    @Fornecedor        int,
    @Agrupamento       int,
    @VendasPortal      int,
    @QualPessoa        int,
    @FilContabilizadas int,
    @FilGrupos         int,
    @Ordenacao         int,
    @RegiaoEstado      int,
    @RegiaoPais        int
AS
BEGIN
    SET NOCOUNT ON
    SELECT x.idPessoa, p.dsrazao AS Nome, COUNT(DISTINCT x.idvenda) AS nVendas, SUM(x.vlVendido) AS vlTotalVendido,
           SUM(x.vlLucro) AS vlTotalLucro, SUM(x.vlComissao) AS vlComissao
    FROM dbo.COMISSAOEMISSOR_ITENS(@DataInicial, @DataFinal, @Filial, @CentroCusto, @Qperiodo, @QLugarCentroCusto, @Servico, @Pacote,
                                   @Fornecedor, @Agrupamento, @VendasPortal, @QualPessoa, @FilContabilizadas, @FilGrupos, @RegiaoEstado, @RegiaoPais) x
    LEFT JOIN pessoas p ON p.idpessoa = x.idPessoa
    WHERE ISNULL(x.idPessoa, 0) > 0 AND (@Emissor = 0 OR x.idPessoa = @Emissor)
    GROUP BY x.idPessoa, p.dsrazao
    -- 1 by amount sold, 2 by commission, otherwise by name
    ORDER BY CASE @Ordenacao WHEN 1 THEN SUM(x.vlVendido) WHEN 2 THEN SUM(x.vlComissao) ELSE 0 END DESC, p.dsrazao
END
GO
