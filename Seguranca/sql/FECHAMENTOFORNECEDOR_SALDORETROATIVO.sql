-- Supplier balance between two dates, one row per supplier and billing currency (@Fornecedor above 0: that one):
-- balance before @DataInicial, passengers issued in the period (net less prepaid), paid to the supplier in it, final balance.
CREATE PROCEDURE dbo.FECHAMENTOFORNECEDOR_SALDORETROATIVO
    @DataInicial datetime,
    @DataFinal   datetime,
    @Fornecedor  int = 0
AS
BEGIN
    SET NOCOUNT ON
    SELECT  t.idfornecedor, t.NomeFornecedor, t.MoedaCobranca, t.NomeMoeda,
            SUM(CASE WHEN t.DataEmissao < @DataInicial THEN t.ValorDevido ELSE 0 END) - SUM(t.PagoAntes) AS SaldoAnterior,
            SUM(CASE WHEN t.DataEmissao >= @DataInicial THEN t.ValorDevido ELSE 0 END) AS Compras,
            SUM(t.PagoPeriodo) AS Pagamentos,
            SUM(t.ValorDevido) - SUM(t.PagoAntes) - SUM(t.PagoPeriodo) AS SaldoFinal
    FROM   (SELECT  i.IDFORNECEDOR AS idfornecedor, f.dsrazao AS NomeFornecedor, ISNULL(i.IDMOEDACOB, 0) AS MoedaCobranca, mc.dsSimbolo AS NomeMoeda,
                    i.DDATAEMISSAOITEM AS DataEmissao,
                    CAST((ISNULL(i.NTOTALNETCOB, 0) - ISNULL(i.NVALORPREPAGTOCOB, 0)) / ISNULL(NULLIF(i.NPAX, 0), 1) AS numeric(15,2)) AS ValorDevido,
                    ISNULL((SELECT SUM(pp.nvalor) FROM pagamentospax pp
                            WHERE pp.idvenda = p.idVenda AND pp.idseqitens = p.idSeqItens AND pp.idseqpax = p.idSeqPax
                                  AND pp.dDataPagamento < @DataInicial), 0) AS PagoAntes,
                    ISNULL((SELECT SUM(pp.nvalor) FROM pagamentospax pp
                            WHERE pp.idvenda = p.idVenda AND pp.idseqitens = p.idSeqItens AND pp.idseqpax = p.idSeqPax
                                  AND pp.dDataPagamento >= @DataInicial AND pp.dDataPagamento < DATEADD(day, 1, @DataFinal)), 0) AS PagoPeriodo
            FROM    vendapax p
                    JOIN vendaitens i ON i.IDVENDA = p.idVenda AND i.IDSEQITENS = p.idSeqItens
                    JOIN vendames m ON m.idVenda = p.idVenda
                    LEFT JOIN pessoas f ON f.idpessoa = i.IDFORNECEDOR
                    LEFT JOIN moedas mc ON mc.IdMoeda = i.IDMOEDACOB
            WHERE   i.DDATAEMISSAOITEM < DATEADD(day, 1, @DataFinal)
                    AND (ISNULL(m.nSituacao, 0) <> 3 OR m.dDataCancelamento >= DATEADD(day, 1, @DataFinal))
                    AND (@Fornecedor = 0 OR i.IDFORNECEDOR = @Fornecedor)) t
    GROUP BY t.idfornecedor, t.NomeFornecedor, t.MoedaCobranca, t.NomeMoeda
    ORDER BY t.NomeFornecedor, t.MoedaCobranca
END
GO
