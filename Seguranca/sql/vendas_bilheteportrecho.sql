-- Air tickets issued in the period counted per flight segment (outbound DSORIGEM-DSDESTINOS on DSCIAIN, return the other
-- way on DSCIAOUT): airline, origin, destination and tickets. @idUnidade and @IdFornecedor 0 take all; @IncluirTam 0 leaves
-- the TAM/LATAM segments (JJ, LA) out; @SoGol 1 keeps only the GOL (G3) ones.
CREATE PROCEDURE dbo.vendas_bilheteportrecho
    @PeridoInicial datetime,
    @PeriodoFinal  datetime,
    @idUnidade     int,
    @IdFornecedor  int,
    @IncluirTam    int,
    @SoGol         int = 0
AS
BEGIN
    SET NOCOUNT ON
    SELECT t.Cia, t.Origem, t.Destino, SUM(t.nBilhetes) AS nBilhetes
    FROM (SELECT UPPER(ISNULL(vi.DSCIAIN, '')) AS Cia, vi.DSORIGEM AS Origem, vi.DSDESTINOS AS Destino, ISNULL(vi.NQUANTIDADE, 1) AS nBilhetes
          FROM vendaitens vi
          JOIN vendames vm ON vm.idVenda = vi.IDVENDA
          JOIN servicos s ON s.idservico = vi.IDSERVICO
          WHERE s.dsCateg = 'A' AND vm.nSituacao <> 3
            AND vm.dDataEmissao >= @PeridoInicial AND vm.dDataEmissao < DATEADD(day, 1, @PeriodoFinal)
            AND (@idUnidade = 0 OR vm.idEmpresa = @idUnidade)
            AND (@IdFornecedor = 0 OR vi.IDFORNECEDOR = @IdFornecedor)
          UNION ALL
          SELECT UPPER(ISNULL(vi.DSCIAOUT, '')), vi.DSDESTINOS, vi.DSORIGEM, ISNULL(vi.NQUANTIDADE, 1)
          FROM vendaitens vi
          JOIN vendames vm ON vm.idVenda = vi.IDVENDA
          JOIN servicos s ON s.idservico = vi.IDSERVICO
          WHERE s.dsCateg = 'A' AND vm.nSituacao <> 3 AND ISNULL(vi.DSVOOOUT, '') <> ''
            AND vm.dDataEmissao >= @PeridoInicial AND vm.dDataEmissao < DATEADD(day, 1, @PeriodoFinal)
            AND (@idUnidade = 0 OR vm.idEmpresa = @idUnidade)
            AND (@IdFornecedor = 0 OR vi.IDFORNECEDOR = @IdFornecedor)) t
    WHERE (@IncluirTam = 1 OR t.Cia NOT IN ('JJ', 'LA', 'TAM', 'LATAM')) AND (@SoGol = 0 OR t.Cia IN ('G3', 'GOL'))
    GROUP BY t.Cia, t.Origem, t.Destino
    ORDER BY t.Cia, t.Origem, t.Destino
END
GO
