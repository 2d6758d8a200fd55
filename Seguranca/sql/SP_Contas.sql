-- Titles search (cFatAgrupadaContas.pesqAbertosResumidos), one row per title with paid and balance; @Situacao 0 open, 1 settled,
-- 2 all; @Periodo 0 issue date, 1 due date, other no date filter; a 0 or '' filter means all. With @AtualizarValores 1 a
-- foreign balance is also valued at the last payment rate of its currency by @DataCambio (saldoatualizado).
CREATE PROCEDURE dbo.SP_Contas
    @DataInicial      datetime,
    @DataFinal        datetime,
    @Categoria        int = 0,
    @Pessoa           int = 0,
    @Portador         int = 0,
    @TipoTitulo       int = 0,
    @Emissor          int = 0,
    @Filial           int = 0,
    @Pacote           int = 0,
    @NumTitulo        int = 0,
    @Autorizacao      varchar(255) = '',
    @Moeda            int = 0,
    @Periodo          int = 0,
    @Situacao         int = 0,
    @Bsp              varchar(50) = '',
    @CentroCusto      int = 0,
    @TipoConta        int = 0,
    @Filtro           int = 0,
    @AtualizarValores int = 0,
    @DataCambio       datetime = NULL,
    @ClienteVenda     int = 0
AS
BEGIN
    SET NOCOUNT ON
    IF @DataCambio IS NULL OR YEAR(@DataCambio) <= 1900
        SET @DataCambio = GETDATE()
    SELECT  t.*,
            t.vltitulo - t.vlpago AS saldo,
            t.vltitulomo - t.vlpagomo AS saldomo,
            CASE WHEN @AtualizarValores = 1 AND t.idmoeda > 1 AND t.CambioAtual > 0 THEN CAST((t.vltitulomo - t.vlpagomo) * t.CambioAtual AS numeric(18,2))
                 ELSE t.vltitulo - t.vlpago END AS saldoatualizado
    FROM   (SELECT  c.idconta, c.idtitulo, c.idparcela, c.tpconta, CASE c.tpconta WHEN 1 THEN 'RECEBER' ELSE 'PAGAR' END AS dstpconta,
                    c.idcreddev, ps.dsrazao, c.idtptitulo, tt.dstipotitulo, c.dtemissao, c.dtvencimento, c.idvenda, c.dsnfautorizacao,
                    c.idpartida, c.idmoeda, m.dsSimbolo,
                    ISNULL(c.vltitulo, 0) AS vltitulo,
                    CASE WHEN c.idmoeda = 1 THEN ISNULL(c.vltitulo, 0) ELSE ISNULL(c.vltitulomo, 0) END AS vltitulomo,
                    ISNULL((SELECT SUM(pg.nvalor) FROM pagamentos pg WHERE pg.idconta = c.idconta), 0) AS vlpago,
                    ISNULL((SELECT SUM(CASE WHEN c.idmoeda = 1 THEN pg.nvalor ELSE pg.nvalormo END) FROM pagamentos pg WHERE pg.idconta = c.idconta), 0) AS vlpagomo,
                    (SELECT TOP(1) pg.ntaxacambio FROM pagamentos pg JOIN contas cm ON cm.idconta = pg.idconta
                     WHERE cm.idmoeda = c.idmoeda AND pg.ntaxacambio > 0 AND pg.ddata < DATEADD(day, 1, @DataCambio)
                     ORDER BY pg.ddata DESC, pg.idpagamento DESC) AS CambioAtual
            FROM    contas c
                    LEFT JOIN pessoas ps ON ps.idpessoa = c.idcreddev
                    LEFT JOIN tipotitulo tt ON tt.idtipotitulo = c.idtptitulo
                    LEFT JOIN moedas m ON m.IdMoeda = c.idmoeda
                    LEFT JOIN vendames vm ON vm.idVenda = c.idvenda
                    LEFT JOIN contascontabeis cp ON cp.idcontacontabil = c.idpartida
            WHERE   (@Periodo NOT IN (0, 1)
                     OR (@Periodo = 0 AND c.dtemissao >= @DataInicial AND c.dtemissao < DATEADD(day, 1, @DataFinal))
                     OR (@Periodo = 1 AND c.dtvencimento >= @DataInicial AND c.dtvencimento < DATEADD(day, 1, @DataFinal)))
                    AND (@Categoria = 0 OR c.idcategoria = @Categoria)
                    AND (@Pessoa = 0 OR c.idcreddev = @Pessoa)
                    AND (@Portador = 0 OR c.idbanco = @Portador)
                    AND (@TipoTitulo = 0 OR c.idtptitulo = @TipoTitulo)
                    AND (@Emissor = 0 OR vm.idEmissor = @Emissor)
                    AND (@Filial = 0 OR c.idempresa = @Filial)
                    AND (@Pacote = 0 OR CASE WHEN c.idvenda > 0 THEN vm.IdPacote ELSE c.idservico END = @Pacote)
                    AND (@NumTitulo = 0 OR c.idtitulo = @NumTitulo)
                    AND (@Autorizacao = '' OR c.dsnfautorizacao LIKE '%' + @Autorizacao + '%')
                    AND (@Moeda = 0 OR c.idmoeda = @Moeda)
                    AND (@Bsp IN ('', '2') OR (@Bsp = '1' AND ISNULL(c.contabsp, '') NOT IN ('', '0')) OR (@Bsp = '0' AND ISNULL(c.contabsp, '') IN ('', '0')))
                    AND (@CentroCusto = 0 OR c.idcentrocusto = @CentroCusto)
                    AND (@TipoConta = 0 OR c.tpconta = @TipoConta)
                    AND (@Filtro = 0 OR cp.idAgrupamentoPagamento = @Filtro)
                    AND (@ClienteVenda = 0 OR vm.idCliente = @ClienteVenda)) t
    WHERE   @Situacao = 2 OR (@Situacao = 1 AND t.vltitulo = t.vlpago) OR (@Situacao NOT IN (1, 2) AND t.vltitulo <> t.vlpago)
    ORDER BY t.dtvencimento, t.idtitulo, t.idparcela
END
GO
