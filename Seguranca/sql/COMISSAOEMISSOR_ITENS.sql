-- The sale items COMISSAOEMISSOR_RESUMO and COMISSAOEMISSOR_RESUMO_MOEDAS add up, with their filters (see the WHERE clause
-- for the codes): the sale, the person whose commission it is (@QualPessoa 1 promoter, 2 commercial, otherwise the item's
-- issuer), the item's currency and its amount sold, profit and commission, also in that currency (the MO columns).
CREATE FUNCTION dbo.COMISSAOEMISSOR_ITENS(@DataInicial datetime, @DataFinal datetime, @Filial int, @CentroCusto int, @Qperiodo int,
    @QLugarCentroCusto int, @Servico int, @Pacote int, @Fornecedor int, @Agrupamento int, @VendasPortal int, @QualPessoa int,
    @FilContabilizadas int, @FilGrupos int, @RegiaoEstado int, @RegiaoPais int)
RETURNS TABLE
AS
RETURN (SELECT vi.IDVENDA AS idvenda, vi.IDMOEDA AS idMoeda,
               CASE @QualPessoa WHEN 1 THEN vi.IDPROMOTORITEM WHEN 2 THEN vi.IDCOMERCIALITEM ELSE ISNULL(vi.idEmissorItem, vm.idEmissor) END AS idPessoa,
               ISNULL(vi.NTOTALITEM, 0) AS vlVendido, ISNULL(vi.NTOTALITEMMO, 0) AS vlVendidoMO,
               ISNULL(vi.NLUCROVENDA, 0) * ISNULL(vi.NQUANTIDADE, 1) AS vlLucro,
               ISNULL(vi.NLUCROVENDAMO, 0) * ISNULL(vi.NQUANTIDADE, 1) AS vlLucroMO,
               ISNULL(CASE @QualPessoa WHEN 1 THEN vi.NCOMISSAOPROMOTOR WHEN 2 THEN vi.NCOMISSAOCOMERCIAL ELSE vi.NCOMISSAOEMISSOR END, 0)
                   * ISNULL(vi.NQUANTIDADE, 1) AS vlComissao,
               ISNULL(CASE @QualPessoa WHEN 1 THEN vi.NCOMISSAOPROMOTORMO WHEN 2 THEN vi.NCOMISSAOCOMERCIALMO ELSE vi.NCOMISSAOEMISSORMO END, 0)
                   * ISNULL(vi.NQUANTIDADE, 1) AS vlComissaoMO
        FROM vendaitens vi
        JOIN vendames vm ON vm.idVenda = vi.IDVENDA
        LEFT JOIN pessoas f ON f.idpessoa = vi.IDFORNECEDOR
        LEFT JOIN pessoas cli ON cli.idpessoa = vm.idCliente
        LEFT JOIN cepcidades cid ON cid.idcepcidade = cli.idCidade
        LEFT JOIN estados est ON est.idestado = cid.IdEstado
        WHERE vm.nSituacao <> 3
          AND CASE @Qperiodo WHEN 2 THEN vi.DDATAIN WHEN 3 THEN vi.DDATAOUT ELSE vm.dDataEmissao END >= @DataInicial
          AND CASE @Qperiodo WHEN 2 THEN vi.DDATAIN WHEN 3 THEN vi.DDATAOUT ELSE vm.dDataEmissao END < DATEADD(day, 1, @DataFinal)
          AND (@Filial = 0 OR vm.idEmpresa = @Filial)
          -- cost centre of the sale, or with @QLugarCentroCusto = 2 of the sale's ledger entries
          AND (@CentroCusto = 0
               OR (@QLugarCentroCusto <> 2 AND vm.idCentroCusto = @CentroCusto)
               OR (@QLugarCentroCusto = 2 AND EXISTS (SELECT 1 FROM lancamentos l WHERE l.idvenda = vm.idVenda AND l.idcentrocusto = @CentroCusto)))
          AND (@Servico = 0 OR vi.IDSERVICO = @Servico)
          AND (@Pacote = 0 OR vm.IdPacote = @Pacote)
          AND (@Fornecedor = 0 OR vi.IDFORNECEDOR = @Fornecedor)
          AND (@Agrupamento = 0 OR f.idagrupador = @Agrupamento)
          -- 0 sales typed in, 1 sales imported from a portal
          AND (@VendasPortal NOT IN (0, 1)
               OR (@VendasPortal = 0 AND ISNULL(vi.NIMPORTADORVENDA, '') IN ('', '0'))
               OR (@VendasPortal = 1 AND ISNULL(vi.NIMPORTADORVENDA, '') NOT IN ('', '0')))
          -- 1 sales posted to the ledger, 2 sales not posted
          AND (@FilContabilizadas NOT IN (1, 2)
               OR (@FilContabilizadas = 1 AND EXISTS (SELECT 1 FROM lancamentos l WHERE l.idvenda = vm.idVenda))
               OR (@FilContabilizadas = 2 AND NOT EXISTS (SELECT 1 FROM lancamentos l WHERE l.idvenda = vm.idVenda)))
          -- 1 group (package) sales, 2 other sales
          AND (@FilGrupos NOT IN (1, 2)
               OR (@FilGrupos = 1 AND ISNULL(vm.IdPacote, 0) > 0)
               OR (@FilGrupos = 2 AND ISNULL(vm.IdPacote, 0) = 0))
          -- the client's city region and the country region of its state
          AND (@RegiaoEstado = 0 OR cid.idregiaoestado = @RegiaoEstado)
          AND (@RegiaoPais = 0 OR est.IdRegiaoBrasil = @RegiaoPais))
GO
