-- Supplier closing summed per product: one row per supplier, service and billing currency with the passengers,
-- net, commission, prepaid, paid and still to pay (Apagar, with the commission when @ComissaoDepois is 1), over the
-- passengers FECHAMENTOFORNECEDOR lists for the same filters (@AberFech: 0 open, 1 paid, 2 conferred, 3, 4, 6 as there).
CREATE PROCEDURE dbo.Fechamento_ContasAbertas_Produtos_Fornecedor
    @DataInicial       datetime,
    @DataFinal         datetime,
    @Fornecedor        int = 0,
    @Servico           int = 0,
    @Pacote            int = 0,
    @Filial            int = 0,
    @Moeda             int = 0,
    @AberFech          int = 0,
    @Bsp               int = 2,
    @QualPeriodo       int = 0,
    @PagtoIVCC         int = 2,
    @ComissaoDepois    int = 0,
    @FaturaConferencia varchar(255) = '',
    @Venda             int = 0
AS
BEGIN
    SET NOCOUNT ON
    SELECT  i.IDFORNECEDOR AS idfornecedor, f.dsrazao AS NomeFornecedor, i.IDSERVICO AS idservico, s.dsNome AS Servico,
            ISNULL(i.IDMOEDACOB, 0) AS MoedaCobranca, mc.dsSimbolo AS NomeMoeda,
            COUNT(*) AS QtdePax,
            SUM(CAST(ISNULL(i.NTOTALNETCOB, 0) / ISNULL(NULLIF(i.NPAX, 0), 1) AS numeric(18,2))) AS ValorNet,
            SUM(ISNULL(i.NCOMISSAOEMPRESACOB, 0)) AS TotalComissao,
            SUM(CAST(ISNULL(i.NVALORPREPAGTOCOB, 0) / ISNULL(NULLIF(i.NPAX, 0), 1) + ISNULL(p.VLPARCIALCOB, 0) AS numeric(15,2))) AS PrePagto,
            SUM(ISNULL(p.VLPAGOCOB, 0) + ISNULL(p.VLPAGOCOMISSAOCOB, 0)) AS vlPago,
            SUM(CAST((ISNULL(i.NTOTALNETCOB, 0) - ISNULL(i.NVALORPREPAGTOCOB, 0)) / ISNULL(NULLIF(i.NPAX, 0), 1)
                     - ISNULL(p.VLPARCIALCOB, 0) - ISNULL(p.VLPAGOCOB, 0) - ISNULL(p.VLPAGOCOMISSAOCOB, 0)
                     + CASE WHEN @ComissaoDepois = 1 THEN ISNULL(i.NCOMISSAOEMPRESACOB, 0) ELSE 0 END AS numeric(15,2))) AS Apagar
    FROM    vendapax p
            JOIN vendaitens i ON i.IDVENDA = p.idVenda AND i.IDSEQITENS = p.idSeqItens
            JOIN vendames m ON m.idVenda = p.idVenda
            LEFT JOIN pessoas f ON f.idpessoa = i.IDFORNECEDOR
            LEFT JOIN servicos s ON s.idservico = i.IDSERVICO
            LEFT JOIN moedas mc ON mc.IdMoeda = i.IDMOEDACOB
    WHERE   (ISNULL(m.nSistema, 0) <> 1 OR s.dsCateg IN ('A', 'H'))
            AND ((@AberFech = 6 AND m.nSituacao IN (1, 2)) OR (@AberFech <> 6 AND ISNULL(m.nSituacao, 0) <> 3))
            AND ((@AberFech = 0 AND ISNULL(p.nStatusFornecedor, 0) = 0 AND ISNULL(p.nStatusFornecedorComissao, 0) = 0)
              OR (@AberFech = 1 AND p.nStatusFornecedor = 1)
              OR (@AberFech = 2 AND p.nStatusFornecedor = 2 AND p.nStatusFornecedorComissao = 2)
              OR (@AberFech = 3 AND p.nStatusFornecedor = 1 AND ISNULL(p.nStatusFornecedorComissao, 0) <> 1)
              OR (@AberFech = 4 AND (p.nStatusFornecedor = 2 OR p.nStatusFornecedorComissao = 2
                                     OR (ISNULL(p.nStatusFornecedor, 0) = 0 AND ISNULL(p.nStatusFornecedorComissao, 0) = 0)))
              OR (@AberFech = 6 AND (p.nStatusFornecedor = 2 OR p.nStatusFornecedorComissao = 2))
              OR @AberFech NOT IN (0, 1, 2, 3, 4, 6))
            AND ((@FaturaConferencia <> '' OR @Venda > 0) AND @AberFech <> 4
              OR (@QualPeriodo = 0 AND i.DDATAEMISSAOITEM >= @DataInicial AND i.DDATAEMISSAOITEM <= @DataFinal)
              OR (@QualPeriodo = 1 AND i.DVENCIMENTOFORNECEDOR >= @DataInicial AND i.DVENCIMENTOFORNECEDOR <= @DataFinal)
              OR (@QualPeriodo = 2 AND i.DDATAIN >= @DataInicial AND i.DDATAIN <= @DataFinal)
              OR (@QualPeriodo = 3 AND i.DDATAOUT >= @DataInicial AND i.DDATAOUT <= @DataFinal)
              OR @QualPeriodo NOT IN (0, 1, 2, 3))
            AND (@FaturaConferencia = '' OR p.dsfaturaconferencia = @FaturaConferencia
                 OR (@AberFech = 4 AND ISNULL(p.dsfaturaconferencia, '') = ''))
            AND (@Fornecedor = 0 OR i.IDFORNECEDOR = @Fornecedor)
            AND (@Servico = 0 OR i.IDSERVICO = @Servico)
            AND (@Pacote = 0 OR m.IdPacote = @Pacote)
            AND (@Filial = 0 OR m.idEmpresa = @Filial)
            AND (@Moeda = 0 OR i.IDMOEDACOB = @Moeda)
            AND (@Venda = 0 OR m.idVenda = @Venda)
            AND (@Bsp = 2 OR (@Bsp = 0 AND f.idCategoria LIKE '%-FAB-%') OR (@Bsp = 1 AND ISNULL(f.idCategoria, '') NOT LIKE '%-FAB-%'))
            AND (@PagtoIVCC = 2 OR (@PagtoIVCC = 0 AND i.NPAGODIRETO > 0) OR (@PagtoIVCC = 1 AND i.NPAGOOUTROS > 0))
    GROUP BY i.IDFORNECEDOR, f.dsrazao, i.IDSERVICO, s.dsNome, ISNULL(i.IDMOEDACOB, 0), mc.dsSimbolo
    ORDER BY f.dsrazao, s.dsNome
END
GO
