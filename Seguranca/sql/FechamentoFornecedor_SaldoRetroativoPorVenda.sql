-- Supplier balance on a date per sale, one row per sale, supplier and billing currency with a balance: passengers whose
-- date (@QualPeriodo 0 issue, 1 supplier due date, 2 check-in, 3 check-out) is by @DataFinal, owed, paid by then, balance.
-- @Fornecedor and @Venda above 0 keep that supplier and that sale.
CREATE PROCEDURE dbo.FechamentoFornecedor_SaldoRetroativoPorVenda
    @DataFinal   datetime,
    @Fornecedor  int = 0,
    @Venda       int = 0,
    @QualPeriodo int = 0
AS
BEGIN
    SET NOCOUNT ON
    SELECT  t.idvenda, t.idfornecedor, t.NomeFornecedor, t.MoedaCobranca, t.NomeMoeda,
            COUNT(*) AS QtdePax, SUM(t.ValorDevido) AS ValorDevido, SUM(t.vlPago) AS vlPago, SUM(t.ValorDevido - t.vlPago) AS Saldo
    FROM   (SELECT  p.idVenda AS idvenda, i.IDFORNECEDOR AS idfornecedor, f.dsrazao AS NomeFornecedor, ISNULL(i.IDMOEDACOB, 0) AS MoedaCobranca,
                    mc.dsSimbolo AS NomeMoeda,
                    CAST((ISNULL(i.NTOTALNETCOB, 0) - ISNULL(i.NVALORPREPAGTOCOB, 0)) / ISNULL(NULLIF(i.NPAX, 0), 1) AS numeric(15,2)) AS ValorDevido,
                    ISNULL((SELECT SUM(pp.nvalor) FROM pagamentospax pp
                            WHERE pp.idvenda = p.idVenda AND pp.idseqitens = p.idSeqItens AND pp.idseqpax = p.idSeqPax
                                  AND pp.dDataPagamento < DATEADD(day, 1, @DataFinal)), 0) AS vlPago
            FROM    vendapax p
                    JOIN vendaitens i ON i.IDVENDA = p.idVenda AND i.IDSEQITENS = p.idSeqItens
                    JOIN vendames m ON m.idVenda = p.idVenda
                    LEFT JOIN pessoas f ON f.idpessoa = i.IDFORNECEDOR
                    LEFT JOIN moedas mc ON mc.IdMoeda = i.IDMOEDACOB
            WHERE   CASE @QualPeriodo WHEN 1 THEN i.DVENCIMENTOFORNECEDOR WHEN 2 THEN i.DDATAIN WHEN 3 THEN i.DDATAOUT
                                      ELSE i.DDATAEMISSAOITEM END < DATEADD(day, 1, @DataFinal)
                    AND (ISNULL(m.nSituacao, 0) <> 3 OR m.dDataCancelamento >= DATEADD(day, 1, @DataFinal))
                    AND (@Fornecedor = 0 OR i.IDFORNECEDOR = @Fornecedor)
                    AND (@Venda = 0 OR p.idVenda = @Venda)) t
    WHERE   t.ValorDevido <> t.vlPago
    GROUP BY t.idvenda, t.idfornecedor, t.NomeFornecedor, t.MoedaCobranca, t.NomeMoeda
    ORDER BY t.idvenda, t.NomeFornecedor
END
GO
