-- Statement of the client receivables (contas tpconta 1) of the sales of group packages: per package, client and account, value, paid and balance.
-- Filters: package and client (0 = all), @AbertoFechado (0 open, 1 closed, else all), @StatusPacote (1 active packages, 2 inactive, else all).
CREATE PROCEDURE dbo.CTAS_EXTRATO_GRUPOS_PACOTES
    @idPacote       int,
    @idCliente      int,
    @AbertoFechado  int,
    @StatusPacote   int
AS
BEGIN
    SET NOCOUNT ON

    SELECT pc.IdPacote AS idpacote, pc.DsNome AS Pacote, vm.idCliente AS idcliente, cli.dsrazao AS Cliente,
           c.idvenda, c.idconta, c.idtitulo, c.idparcela, c.nrfatura,
           CONVERT(varchar(10), c.dtvencimento, 103) AS dtvencimento, c.idmoeda, m.dsSimbolo AS Moeda,
           CASE c.idmoeda WHEN 1 THEN c.vltitulo ELSE c.vltitulomo END AS vltitulo,
           ISNULL((SELECT SUM(CASE c.idmoeda WHEN 1 THEN pg.nvalor ELSE pg.nvalormo END) FROM pagamentos pg WHERE pg.idconta = c.idconta), 0) AS VlPago,
           CASE c.idmoeda WHEN 1 THEN c.vltitulo ELSE c.vltitulomo END
             - ISNULL((SELECT SUM(CASE c.idmoeda WHEN 1 THEN pg.nvalor ELSE pg.nvalormo END) FROM pagamentos pg WHERE pg.idconta = c.idconta), 0) AS Saldo,
           CASE c.naberfech WHEN 1 THEN 'Liquidado' ELSE 'Pendente' END AS Situacao
    FROM contas c
    JOIN vendames vm ON vm.idVenda = c.idvenda
    JOIN pacotes pc ON pc.IdPacote = vm.IdPacote
    LEFT JOIN pessoas cli ON cli.idpessoa = vm.idCliente
    LEFT JOIN moedas m ON m.IdMoeda = c.idmoeda
    WHERE c.tpconta = 1 AND ISNULL(vm.nSituacao, 0) <> 3
      AND (@idPacote = 0 OR pc.IdPacote = @idPacote)
      AND (@idCliente = 0 OR vm.idCliente = @idCliente)
      AND (@AbertoFechado NOT IN (0, 1) OR (@AbertoFechado = 0 AND c.naberfech <> 1) OR (@AbertoFechado = 1 AND c.naberfech = 1))
      AND (@StatusPacote NOT IN (1, 2) OR (@StatusPacote = 1 AND pc.nativo = 1) OR (@StatusPacote = 2 AND ISNULL(pc.nativo, 0) <> 1))
    ORDER BY pc.DsNome, cli.dsrazao, c.idvenda, c.dtvencimento, c.idconta
END
GO
