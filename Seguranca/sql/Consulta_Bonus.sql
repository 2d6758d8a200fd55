-- Processed sales (nSituacao 0) issued in the period with bonus (sum of the items' NADICBONUS, of @Fornecedor's items when given),
-- filtered by issuer, client, branch, requester and package (0 or '' = all); @Ordem 1 orders by client, 2 by requester, else by issue date.
CREATE PROCEDURE dbo.Consulta_Bonus
    @DataInicial  datetime,
    @DataFinal    datetime,
    @Emissor      int,
    @Cliente      int,
    @Fornecedor   int,
    @Filial       int,
    @Solicitante  varchar(255),
    @Ordem        int,
    @Pacote       int
AS
BEGIN
    SET NOCOUNT ON

    SELECT vm.idVenda AS idvenda, CONVERT(varchar(10), vm.dDataEmissao, 103) AS dDataEmissao,
           vm.idEmpresa AS idempresa, u.nmunidade AS Filial, vm.idCliente AS idcliente, cli.dsrazao AS Cliente,
           vm.dsSolicitante AS dssolicitante, vm.idEmissor AS idemissor, emi.dsrazao AS Emissor,
           SUM(vi.NADICBONUS) AS vlBonus, vm.nrfaturabonus
    FROM vendames vm
    JOIN vendaitens vi ON vi.IDVENDA = vm.idVenda
    LEFT JOIN unidades u ON u.idunidade = vm.idEmpresa
    LEFT JOIN pessoas cli ON cli.idpessoa = vm.idCliente
    LEFT JOIN pessoas emi ON emi.idpessoa = vm.idEmissor
    WHERE vm.nSituacao = 0
      AND vm.dDataEmissao >= @DataInicial AND vm.dDataEmissao <= @DataFinal
      AND (@Emissor = 0 OR vm.idEmissor = @Emissor)
      AND (@Cliente = 0 OR vm.idCliente = @Cliente)
      AND (@Fornecedor = 0 OR vi.IDFORNECEDOR = @Fornecedor)
      AND (@Filial = 0 OR vm.idEmpresa = @Filial)
      AND (@Solicitante = '' OR vm.dsSolicitante = @Solicitante)
      AND (@Pacote = 0 OR vm.IdPacote = @Pacote)
    GROUP BY vm.idVenda, vm.dDataEmissao, vm.idEmpresa, u.nmunidade, vm.idCliente, cli.dsrazao, vm.dsSolicitante, vm.idEmissor, emi.dsrazao, vm.nrfaturabonus
    HAVING SUM(vi.NADICBONUS) > 0
    ORDER BY CASE @Ordem WHEN 1 THEN cli.dsrazao WHEN 2 THEN vm.dsSolicitante ELSE NULL END, vm.dDataEmissao, vm.idVenda
END
GO
