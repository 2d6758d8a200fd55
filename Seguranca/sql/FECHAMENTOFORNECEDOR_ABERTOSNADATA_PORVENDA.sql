-- Supplier payables open on a date, one row per sale, supplier and billing currency (@idPessoa above 0: that supplier):
-- passengers issued by @Data in sales not cancelled by then, owed (net less prepaid), paid by @Data and the balance.
CREATE PROCEDURE dbo.FECHAMENTOFORNECEDOR_ABERTOSNADATA_PORVENDA
    @Data     datetime,
    @idPessoa int = 0
AS
BEGIN
    SET NOCOUNT ON
    SELECT  t.idvenda, t.idfornecedor, t.NomeFornecedor, t.MoedaCobranca, t.NomeMoeda, MIN(t.DataEmissao) AS DataEmissao,
            COUNT(*) AS QtdePax, SUM(t.ValorDevido) AS ValorDevido, SUM(t.vlPago) AS vlPago, SUM(t.ValorDevido - t.vlPago) AS Saldo
    FROM   (SELECT  p.idVenda AS idvenda, i.IDFORNECEDOR AS idfornecedor, f.dsrazao AS NomeFornecedor, ISNULL(i.IDMOEDACOB, 0) AS MoedaCobranca,
                    mc.dsSimbolo AS NomeMoeda, i.DDATAEMISSAOITEM AS DataEmissao,
                    CAST((ISNULL(i.NTOTALNETCOB, 0) - ISNULL(i.NVALORPREPAGTOCOB, 0)) / ISNULL(NULLIF(i.NPAX, 0), 1) AS numeric(15,2)) AS ValorDevido,
                    ISNULL((SELECT SUM(pp.nvalor) FROM pagamentospax pp
                            WHERE pp.idvenda = p.idVenda AND pp.idseqitens = p.idSeqItens AND pp.idseqpax = p.idSeqPax
                                  AND pp.dDataPagamento < DATEADD(day, 1, @Data)), 0) AS vlPago
            FROM    vendapax p
                    JOIN vendaitens i ON i.IDVENDA = p.idVenda AND i.IDSEQITENS = p.idSeqItens
                    JOIN vendames m ON m.idVenda = p.idVenda
                    LEFT JOIN pessoas f ON f.idpessoa = i.IDFORNECEDOR
                    LEFT JOIN moedas mc ON mc.IdMoeda = i.IDMOEDACOB
            WHERE   i.DDATAEMISSAOITEM < DATEADD(day, 1, @Data)
                    AND (ISNULL(m.nSituacao, 0) <> 3 OR m.dDataCancelamento >= DATEADD(day, 1, @Data))
                    AND (@idPessoa = 0 OR i.IDFORNECEDOR = @idPessoa)) t
    WHERE   t.ValorDevido <> t.vlPago
    GROUP BY t.idvenda, t.idfornecedor, t.NomeFornecedor, t.MoedaCobranca, t.NomeMoeda
    ORDER BY t.idvenda, t.NomeFornecedor
END
GO
