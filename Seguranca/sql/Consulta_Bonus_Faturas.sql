-- Bonus invoices (vendames.nrfaturabonus) of sales issued in the period, one row per invoice with its sales count, the value of its
-- bonus accounts (contas idtptitulo 3 with that nrfatura), paid amount and due date; filtered by branch, invoice number, client and
-- requester (0 or '' = all) and @Situacao (1 with open accounts, 2 all accounts closed, else all).
CREATE PROCEDURE dbo.Consulta_Bonus_Faturas
    @DataInicial  datetime,
    @DataFinal    datetime,
    @Filial       int,
    @Situacao     int,
    @QualFatura   int,
    @Cliente      int,
    @Solicitante  varchar(255)
AS
BEGIN
    SET NOCOUNT ON

    SELECT vm.nrfaturabonus AS nrfatura, vm.idEmpresa AS idempresa, u.nmunidade AS Filial, vm.idCliente AS idcliente,
           cli.dsrazao AS Cliente, vm.dsSolicitante AS dssolicitante, COUNT(DISTINCT vm.idVenda) AS qtdVendas,
           ISNULL((SELECT SUM(c.vltitulo) FROM contas c WHERE c.nrfatura = vm.nrfaturabonus AND c.idtptitulo = 3), 0) AS vlFatura,
           ISNULL((SELECT SUM(pg.nvalor) FROM pagamentos pg JOIN contas c ON c.idconta = pg.idconta
                   WHERE c.nrfatura = vm.nrfaturabonus AND c.idtptitulo = 3), 0) AS vlPago,
           (SELECT CONVERT(varchar(10), MAX(c.dtvencimento), 103) FROM contas c WHERE c.nrfatura = vm.nrfaturabonus AND c.idtptitulo = 3) AS dtvencimento
    FROM vendames vm
    LEFT JOIN unidades u ON u.idunidade = vm.idEmpresa
    LEFT JOIN pessoas cli ON cli.idpessoa = vm.idCliente
    WHERE vm.nrfaturabonus IS NOT NULL AND vm.nrfaturabonus <> 0
      AND vm.dDataEmissao >= @DataInicial AND vm.dDataEmissao <= @DataFinal
      AND (@Filial = 0 OR vm.idEmpresa = @Filial)
      AND (@QualFatura = 0 OR vm.nrfaturabonus = @QualFatura)
      AND (@Cliente = 0 OR vm.idCliente = @Cliente)
      AND (@Solicitante = '' OR vm.dsSolicitante = @Solicitante)
      AND (@Situacao NOT IN (1, 2)
           OR (@Situacao = 1 AND EXISTS (SELECT 1 FROM contas c WHERE c.nrfatura = vm.nrfaturabonus AND c.idtptitulo = 3 AND c.naberfech = 0))
           OR (@Situacao = 2 AND NOT EXISTS (SELECT 1 FROM contas c WHERE c.nrfatura = vm.nrfaturabonus AND c.idtptitulo = 3 AND c.naberfech = 0)))
    GROUP BY vm.nrfaturabonus, vm.idEmpresa, u.nmunidade, vm.idCliente, cli.dsrazao, vm.dsSolicitante
    ORDER BY vm.nrfaturabonus
END
GO
