-- What a client still owes, per currency: its open receivables (contas tpconta 1, naberfech 0, sale not cancelled) with their value,
-- what was paid, the balance and the part of it already due; values in the account's currency.
CREATE PROCEDURE dbo.saldo_devedorclienteWeb
    @cliente  int
AS
BEGIN
    SET NOCOUNT ON

    SELECT t.idmoeda, m.dsSimbolo AS Moeda, SUM(t.vltitulo) AS ValorTitulos, SUM(t.vlpago) AS ValorPago,
           SUM(t.vltitulo - t.vlpago) AS SaldoDevedor,
           SUM(CASE WHEN t.dtvencimento < CAST(GETDATE() AS date) THEN t.vltitulo - t.vlpago ELSE 0 END) AS SaldoVencido
    FROM (SELECT c.idmoeda, c.dtvencimento,
                 CASE c.idmoeda WHEN 1 THEN c.vltitulo ELSE c.vltitulomo END AS vltitulo,
                 ISNULL((SELECT SUM(CASE c.idmoeda WHEN 1 THEN pg.nvalor ELSE pg.nvalormo END) FROM pagamentos pg WHERE pg.idconta = c.idconta), 0) AS vlpago
          FROM contas c
          WHERE c.idcreddev = @cliente AND c.tpconta = 1 AND c.naberfech = 0 AND ISNULL(c.nsituacaovenda, 0) <> 3) AS t
    LEFT JOIN moedas m ON m.IdMoeda = t.idmoeda
    GROUP BY t.idmoeda, m.dsSimbolo
    ORDER BY t.idmoeda
END
GO
