-- Accounts marked on the invoice screen (@idcontas, a list "12,15") together with those already on invoice @nrfatura,
-- of person @idpessoa (0 = any), with what was paid and the balance in the account's currency.
CREATE PROCEDURE dbo.sp_contas_titulos_marcados
    @idcontas  varchar(max),
    @nrfatura  int,
    @idpessoa  int
AS
BEGIN
    SET NOCOUNT ON

    SELECT c.idconta, c.idtitulo, c.idparcela, c.idvenda, c.nrfatura, c.tpconta, c.dsnfautorizacao,
           CONVERT(varchar(10), c.dtvencimento, 103) AS dtvencimento, c.idcreddev, p.dsrazao AS NomePessoa,
           c.idmoeda, m.dsSimbolo AS Moeda, CASE c.idmoeda WHEN 1 THEN c.vltitulo ELSE c.vltitulomo END AS vltitulo,
           ISNULL((SELECT SUM(CASE c.idmoeda WHEN 1 THEN pg.nvalor ELSE pg.nvalormo END) FROM pagamentos pg WHERE pg.idconta = c.idconta), 0) AS VlPago,
           CASE c.idmoeda WHEN 1 THEN c.vltitulo ELSE c.vltitulomo END
             - ISNULL((SELECT SUM(CASE c.idmoeda WHEN 1 THEN pg.nvalor ELSE pg.nvalormo END) FROM pagamentos pg WHERE pg.idconta = c.idconta), 0) AS Saldo
    FROM contas c
    LEFT JOIN pessoas p ON p.idpessoa = c.idcreddev
    LEFT JOIN moedas m ON m.IdMoeda = c.idmoeda
    WHERE (',' + REPLACE(@idcontas, ' ', '') + ',' LIKE '%,' + CAST(c.idconta AS varchar(10)) + ',%'
           OR (@nrfatura <> 0 AND c.nrfatura = @nrfatura))
      AND (@idpessoa = 0 OR c.idcreddev = @idpessoa)
    ORDER BY c.dtvencimento, c.idconta
END
GO
