-- Sale items issued in the period with the commission of one class of person (@ClassificacaoUsuario 1 promoter, 2 commercial,
-- otherwise the issuer): per item in the column order of cComissoesGeradas.GetComissaoPorVendaPeriodo's INSERT … EXEC
-- when @getVendas = 1, else totals per person. Cancelled sales and items already invoiced for the class and period are left out.
CREATE PROCEDURE dbo.vendas_por_outros_metas
    @DataInicial         datetime,
    @DataFinal           datetime,
    @ClassificacaoUsuario int,
    @getVendas           int = 1
AS
BEGIN
    SET NOCOUNT ON
    IF @getVendas = 1
        SELECT x.idvenda, x.idseqitens, x.idRegiao, x.tpcalculo, x.idUnidade, u.idusuario AS idUsuario, x.idPessoa,
               x.vlTotalVendido, x.nTotalLucro, x.ComissaoEmissor, @DataInicial AS dDataInicial, @DataFinal AS dDataFinal,
               @ClassificacaoUsuario AS idClassificacao
        FROM (SELECT vi.IDVENDA AS idvenda, vi.IDSEQITENS AS idseqitens, est.IdRegiaoBrasil AS idRegiao, vm.idEmpresa AS idUnidade,
                     CASE @ClassificacaoUsuario WHEN 1 THEN vi.NFORMACALCULOPROMOTOR WHEN 2 THEN vi.NFORMACALCULOCOMERCIAL ELSE vi.NFORMACALCULOEMISSOR END AS tpcalculo,
                     CASE @ClassificacaoUsuario WHEN 1 THEN vi.IDPROMOTORITEM WHEN 2 THEN vi.IDCOMERCIALITEM ELSE ISNULL(vi.idEmissorItem, vm.idEmissor) END AS idPessoa,
                     ISNULL(vi.NTOTALITEM, 0) AS vlTotalVendido,
                     ISNULL(vi.NLUCROVENDA, 0) * ISNULL(vi.NQUANTIDADE, 1) AS nTotalLucro,
                     ISNULL(CASE @ClassificacaoUsuario WHEN 1 THEN vi.NCOMISSAOPROMOTOR WHEN 2 THEN vi.NCOMISSAOCOMERCIAL ELSE vi.NCOMISSAOEMISSOR END, 0)
                         * ISNULL(vi.NQUANTIDADE, 1) AS ComissaoEmissor
              FROM vendaitens vi
              JOIN vendames vm ON vm.idVenda = vi.IDVENDA
              LEFT JOIN pessoas cli ON cli.idpessoa = vm.idCliente
              LEFT JOIN cepcidades cid ON cid.idcepcidade = cli.idCidade
              LEFT JOIN estados est ON est.idestado = cid.IdEstado
              WHERE vm.dDataEmissao >= @DataInicial AND vm.dDataEmissao < DATEADD(day, 1, @DataFinal)
                AND vm.nSituacao <> 3
                AND NOT EXISTS (SELECT 1 FROM ComissoesGeradas_vendas g
                                WHERE g.idvenda = vi.IDVENDA AND g.idseqitens = vi.IDSEQITENS AND g.idClassificacao = @ClassificacaoUsuario
                                  AND g.idfatura IS NOT NULL AND g.dDataInicial = @DataInicial AND g.ddatafinal = @DataFinal)) x
        LEFT JOIN usuarios u ON u.idpessoa = x.idPessoa
        WHERE ISNULL(x.idPessoa, 0) > 0
        ORDER BY x.idvenda, x.idseqitens
    ELSE
        SELECT u.idusuario AS idUsuario, x.idPessoa, p.dsrazao AS Nome, SUM(x.vlTotalVendido) AS vlTotalVendido,
               SUM(x.nTotalLucro) AS nTotalLucro, SUM(x.ComissaoEmissor) AS ComissaoEmissor
        FROM (SELECT CASE @ClassificacaoUsuario WHEN 1 THEN vi.IDPROMOTORITEM WHEN 2 THEN vi.IDCOMERCIALITEM ELSE ISNULL(vi.idEmissorItem, vm.idEmissor) END AS idPessoa,
                     ISNULL(vi.NTOTALITEM, 0) AS vlTotalVendido,
                     ISNULL(vi.NLUCROVENDA, 0) * ISNULL(vi.NQUANTIDADE, 1) AS nTotalLucro,
                     ISNULL(CASE @ClassificacaoUsuario WHEN 1 THEN vi.NCOMISSAOPROMOTOR WHEN 2 THEN vi.NCOMISSAOCOMERCIAL ELSE vi.NCOMISSAOEMISSOR END, 0)
                         * ISNULL(vi.NQUANTIDADE, 1) AS ComissaoEmissor
              FROM vendaitens vi
              JOIN vendames vm ON vm.idVenda = vi.IDVENDA
              WHERE vm.dDataEmissao >= @DataInicial AND vm.dDataEmissao < DATEADD(day, 1, @DataFinal)
                AND vm.nSituacao <> 3) x
        LEFT JOIN usuarios u ON u.idpessoa = x.idPessoa
        LEFT JOIN pessoas p ON p.idpessoa = x.idPessoa
        WHERE ISNULL(x.idPessoa, 0) > 0
        GROUP BY u.idusuario, x.idPessoa, p.dsrazao
        ORDER BY p.dsrazao
END
GO
