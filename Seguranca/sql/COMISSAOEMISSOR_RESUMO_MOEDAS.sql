-- COMISSAOEMISSOR_RESUMO per person and item currency: sales, sold, profit and commission in the item's own currency
-- (the MO columns), with the same arguments and filters.
CREATE PROCEDURE dbo.COMISSAOEMISSOR_RESUMO_MOEDAS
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
    SELECT x.idPessoa, p.dsrazao AS Nome, x.idMoeda, mo.dsSimbolo, COUNT(DISTINCT x.idvenda) AS nVendas,
           SUM(x.vlVendidoMO) AS vlTotalVendido,
           SUM(x.vlLucroMO) AS vlTotalLucro, SUM(x.vlComissaoMO) AS vlComissao
    FROM dbo.COMISSAOEMISSOR_ITENS(@DataInicial, @DataFinal, @Filial, @CentroCusto, @Qperiodo, @QLugarCentroCusto, @Servico, @Pacote,
                                   @Fornecedor, @Agrupamento, @VendasPortal, @QualPessoa, @FilContabilizadas, @FilGrupos, @RegiaoEstado, @RegiaoPais) x
    LEFT JOIN pessoas p ON p.idpessoa = x.idPessoa
    LEFT JOIN moedas mo ON mo.IdMoeda = x.idMoeda
    WHERE ISNULL(x.idPessoa, 0) > 0 AND (@Emissor = 0 OR x.idPessoa = @Emissor)
    GROUP BY x.idPessoa, p.dsrazao, x.idMoeda, mo.dsSimbolo
    -- 1 by amount sold, 2 by commission, otherwise by name
    ORDER BY CASE @Ordenacao WHEN 1 THEN SUM(x.vlVendidoMO) WHEN 2 THEN SUM(x.vlComissaoMO) ELSE 0 END DESC, p.dsrazao, x.idMoeda
END
GO
