-- Settled titles search, one row per payment with its title; @Periodo 0 issue date, 1 due date, other payment date;
-- @Situacao 1 total settlements, 2 partial ones, other all; every other 0 or '' filter means all (as SP_Contas).
CREATE PROCEDURE dbo.ContasBaixadas
    @DataInicial  datetime,
    @DataFinal    datetime,
    @Categoria    int = 0,
    @Pessoa       int = 0,
    @Portador     int = 0,
    @TipoTitulo   int = 0,
    @Emissor      int = 0,
    @Filial       int = 0,
    @Pacote       int = 0,
    @NumTitulo    int = 0,
    @Autorizacao  varchar(255) = '',
    @Moeda        int = 0,
    @Periodo      int = 2,
    @Situacao     int = 0,
    @Bsp          varchar(50) = '',
    @CentroCusto  int = 0,
    @TipoConta    int = 0,
    @Filtro       int = 0,
    @ClienteVenda int = 0
AS
BEGIN
    SET NOCOUNT ON
    SELECT  pg.idpagamento, pg.ddata AS dtpagamento, pg.Idfatagrupada,
            c.idconta, c.idtitulo, c.idparcela, c.tpconta, CASE c.tpconta WHEN 1 THEN 'RECEBIDO' ELSE 'PAGO' END AS dstpconta,
            c.idcreddev, ps.dsrazao, c.idtptitulo, tt.dstipotitulo, c.dtemissao, c.dtvencimento, c.idvenda, c.dsnfautorizacao,
            c.idmoeda, m.dsSimbolo, c.vltitulo, c.vltitulomo,
            pg.nvalor, pg.nvalormo, pg.ntaxacambio, ISNULL(pg.njurosdesc, 0) AS njurosdesc,
            CASE pg.dsbaixapartot WHEN 'T' THEN 'TOTAL' WHEN 'P' THEN 'PARCIAL' END AS dsbaixa,
            pg.nconta, cx.nmcontacontabil AS nmconta
    FROM    pagamentos pg
            JOIN contas c ON c.idconta = pg.idconta
            LEFT JOIN pessoas ps ON ps.idpessoa = c.idcreddev
            LEFT JOIN tipotitulo tt ON tt.idtipotitulo = c.idtptitulo
            LEFT JOIN moedas m ON m.IdMoeda = c.idmoeda
            LEFT JOIN vendames vm ON vm.idVenda = c.idvenda
            LEFT JOIN contascontabeis cp ON cp.idcontacontabil = c.idpartida
            LEFT JOIN contascontabeis cx ON cx.idcontacontabil = pg.nconta
    WHERE   ((@Periodo = 0 AND c.dtemissao >= @DataInicial AND c.dtemissao < DATEADD(day, 1, @DataFinal))
             OR (@Periodo = 1 AND c.dtvencimento >= @DataInicial AND c.dtvencimento < DATEADD(day, 1, @DataFinal))
             OR (@Periodo NOT IN (0, 1) AND pg.ddata >= @DataInicial AND pg.ddata < DATEADD(day, 1, @DataFinal)))
            AND (@Situacao NOT IN (1, 2) OR (@Situacao = 1 AND pg.dsbaixapartot = 'T') OR (@Situacao = 2 AND pg.dsbaixapartot = 'P'))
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
            AND (@ClienteVenda = 0 OR vm.idCliente = @ClienteVenda)
    ORDER BY pg.ddata, c.idtitulo, c.idparcela
END
GO
