-- Database schema of the program, in T-SQL as for SQL Server: one table per table the code
-- names, plus the view vendapax_abertas; each statement is followed by a GO line.
-- Columns are spelled as the code reads them back (class property names first). Tables whose
-- key the code reads back after an insert, or whose own id<Table> key is plain, get an IDENTITY key.

CREATE TABLE admcc (
    idadmcc      int IDENTITY(1,1) PRIMARY KEY,
    dsnome       varchar(255),
    idtipotitulo int
)
GO

CREATE TABLE aeroportos (
    idaeroporto int IDENTITY(1,1) PRIMARY KEY,
    dsaeroporto varchar(255),
    dsiata      varchar(255),
    idcidade    int
)
GO

CREATE TABLE afiliadoslog (
    id           int,
    DataInclusão datetime,
    Operacao     varchar(255),
    Json         varchar(max)
)
GO

CREATE TABLE agrupamentopagamento (
    idAgrupamentoPagamento int IDENTITY(1,1) PRIMARY KEY,
    dsAgrupamento          varchar(255),
    tpCategoria            varchar(255)
)
GO

CREATE TABLE arquivoremessa (
    dtvencimento datetime,
    idbanco      int,
    nrnsnumero   varchar(255),
    nrparcela    int
)
GO

CREATE TABLE bancos (
    idbanco         int IDENTITY(1,1) PRIMARY KEY,
    dsbanco         varchar(255),
    idcontacontabil int,
    idunidade       int
)
GO

CREATE TABLE bitrixlog (
    idBitrixLog  int IDENTITY(1,1) PRIMARY KEY,
    DataInclusão datetime,
    idContato    int,
    idDeal       int,
    Json         varchar(max)
)
GO

CREATE TABLE cambios (
    idcambio int IDENTITY(1,1) PRIMARY KEY,
    dtcambio datetime,
    idmoeda  int,
    vlcambio decimal(18,6)
)
GO

CREATE TABLE cartoesdavenda (
    IdLancamento             int IDENTITY(1,1) PRIMARY KEY,
    contrato                 varchar(255),
    dDataConferencia         datetime,
    dDataEmissao             datetime,
    diretoFornecedor         decimal(18,2),
    dPrimeiroVcto            datetime,
    dsAutorizacao            varchar(255),
    dscpfcnpj                varchar(255),
    dsemail                  varchar(255),
    dsnome                   varchar(255),
    dsRazao                  varchar(255),
    dstelefone               varchar(255),
    dsTipo                   varchar(255),
    dsUsuarioConferiu        varchar(255),
    dtHora                   datetime,
    flcontabiliza            int,
    idadmcc                  int,
    idAgrupamentoPagamento   int,
    idcontacontabil          int,
    idcontareembolsos        int,
    IDFORNECEDOR             int,
    idMoeda                  int,
    IdOperadora              int,
    idParametro              int,
    IDSEQITENS               int,
    idtptitulo               int,
    IdVenda                  int,
    juros                    decimal(18,2),
    localizador              varchar(255),
    nCambio                  decimal(18,6),
    NCAMBIOCLIENTE           decimal(18,6),
    NCAMBIOFORNECEDOR        decimal(18,6),
    NCOMISSAONORMALMO        decimal(18,2),
    NCOMISSAONORMALREPASSEMO decimal(18,2),
    ncomissaopromotor        decimal(18,2),
    nDiaVencimentoCC         int,
    nNumeroCartao            varchar(255),
    nNumParcelas             int,
    NossoNumero              varchar(255),
    NPAX                     int,
    NPERCOMISSAO             decimal(18,4),
    NPERCOMISSAOREPASSE      decimal(18,4),
    nragencia                int,
    nrbanco                  int,
    nSituacaoProcessada      int,
    nsu                      varchar(255),
    nTaxaAntecip             decimal(18,4),
    nTaxaCC                  decimal(18,4),
    nValorCartao             decimal(18,2),
    nValorCartaoMO           decimal(18,2),
    NVALORDESCONTO           decimal(18,2),
    NVALORDESCONTOAUTORIZADO decimal(18,2),
    nValorLiquido            decimal(18,2),
    nValorLiquidoMO          decimal(18,2),
    Operacao                 varchar(255),
    operFornecedorLoja       decimal(18,2),
    Origem                   varchar(255),
    pagamentoId              varchar(255),
    SeuNumero                varchar(255),
    statusContrato           varchar(255),
    TotalJuros               decimal(18,2),
    totalPgtos               varchar(255),
    TotalReceber             decimal(18,2),
    tpCategoria              varchar(255),
    tpConta                  int,
    tpRelacionamento         varchar(255),
    valorEntrada             decimal(18,2)
)
GO

CREATE TABLE cartoesdavendavencimento (
    idVencimentoCartao int IDENTITY(1,1) PRIMARY KEY,
    dVencimento        date,
    idLancamento       int,
    nrcheque           int,
    nValorParcela      decimal(18,2)
)
GO

CREATE TABLE centrocusto (
    IdCentroCusto int IDENTITY(1,1) PRIMARY KEY,
    dsNome        varchar(255)
)
GO

CREATE TABLE cepcidades (
    idcepcidade    int IDENTITY(1,1) PRIMARY KEY,
    dscidade       varchar(255),
    IdEstado       int,
    idregiaoestado int
)
GO

CREATE TABLE chamadossuporte (
    idSuporte          int IDENTITY(1,1) PRIMARY KEY,
    dsAssunto          varchar(255),
    dsObservacoes_HTML varchar(max),
    Servidor           varchar(255),
    DataHora           varchar(255),
    Screenshots        varchar(max),
    idusuario          int,
    status             int
)
GO

CREATE TABLE cidades (
    idcidade int IDENTITY(1,1) PRIMARY KEY,
    dscidade varchar(255),
    dsimagem varchar(max),
    dsnome   varchar(255),
    idestado int
)
GO

CREATE TABLE comissoesgeradas (
    idComissoesGeradas   int IDENTITY(1,1) PRIMARY KEY,
    dDataInicial         datetime,
    ddDataFinal          datetime,
    idUnidade            int,
    idClassificaoUsuario int,
    idUsuario            int,
    idMeta               int,
    vlComissao           decimal(18,2),
    perComissao          decimal(18,4),
    perMeta              decimal(18,4),
    idFatura             int,
    vlTotalVendido       decimal(18,2),
    vlTotaldoLucro       decimal(18,2),
    vlResultadoAB        decimal(18,2),
    origem               varchar(255)
)
GO

CREATE TABLE comissoesgeradas_vendas (
    ComissaoEmissor decimal(18,2),
    ddatafinal      datetime,
    dDataInicial    datetime,
    idClassificacao int,
    idEmissor       int,
    idfatura        int,
    idPessoa        int,
    idRegiao        int,
    idseqitens      int,
    idunidade       int,
    idUsuario       int,
    idvenda         int,
    nTotalLucro     decimal(18,2),
    tpcalculo       varchar(255),
    vlTotalRecebido decimal(18,2),
    vlTotalVendido  decimal(18,2)
)
GO

CREATE TABLE conferenciapax (
    dDataConferencia          datetime,
    dsbilhetelocinicial       varchar(255),
    dsfaturaconferencia       varchar(255),
    dsFaturaFornecedor        varchar(255),
    dsNome                    varchar(255),
    dsSobrenome               varchar(255),
    dsTipoPassagem            varchar(255),
    dtPagamento               datetime,
    iditem                    int,
    idseqitens                int,
    idseqpax                  int,
    idusuarioconferiu         int,
    idusuariodesconferiu      int,
    idvenda                   int,
    idVendaPax                int,
    nStatusFornecedor         int,
    nStatusFornecedorComissao int,
    nvalor                    decimal(18,2),
    VLPARCIALCOB              decimal(18,2),
    VLPAGOCOB                 decimal(18,2),
    VLPAGOCOMISSAOCOB         decimal(18,2)
)
GO

CREATE TABLE contas (
    idconta                int IDENTITY(1,1) PRIMARY KEY,
    contabsp               varchar(255),
    DataIn                 datetime,
    DataOut                datetime,
    dsconta                varchar(255),
    dsfaturapessoa         varchar(255),
    dsnfautorizacao        varchar(255),
    dsnumeroboleto         varchar(255),
    dsobservacao           varchar(max),
    dsoperacao             varchar(255),
    dtconferencia          datetime,
    dtemissao              datetime,
    dtpagamento            datetime,
    dtvencimento           datetime,
    faturatemporaria       varchar(255),
    flbaixaparcela         int,
    flprovisao             int,
    idbanco                int,
    idCartoesDaVenda       int,
    idcategoria            int,
    idcentrocusto          int,
    idcontrapartida        int,
    idcreddev              int,
    idempresa              int,
    idescala               int,
    idFatComissao          int,
    idmoeda                int,
    idparcela              int,
    idpartida              int,
    idReembolsoEmissivo    int,
    idreembolsosreceptivos int,
    idseqitens             int,
    idsequenciaparcela     int,
    idservico              int,
    idtitulo               int,
    idtptitulo             int,
    idunidade              int,
    idUsuarioConferiu      int,
    idVencimentoParcela    int,
    idvenda                int,
    naberfech              int,
    nboleto                decimal(18,2),
    nragencia              int,
    nrbanco                int,
    nrconta                int,
    nrfatura               int,
    nrparcelas             int,
    nsituacaovenda         int DEFAULT 0,
    PaxPrincipal           varchar(255),
    PrestadorServico       varchar(255),
    tpcategoria            varchar(255),
    tpconta                int,
    vlfatura               decimal(18,2),
    vlfaturamo             decimal(18,2),
    vlliquidoArq           decimal(18,2),
    vlpagamento            decimal(18,2),
    vlsaldo                decimal(18,2),
    vltaxacobranca         decimal(18,2),
    vltitulo               decimal(18,2),
    vltitulomo             decimal(18,2)
)
GO

CREATE TABLE contasareceber (
    idtitulo int
)
GO

CREATE TABLE contascontabeis (
    idcontacontabil        int IDENTITY(1,1) PRIMARY KEY,
    idAgrupamentoPagamento int,
    idCategoria            varchar(255),
    idcontacontabilpai     int,
    idmoeda                int,
    idnivel                int,
    idunidade              int,
    dscodcontabil          varchar(255),
    dstipo                 varchar(255),
    flcaixa                int,
    flexterno              int,
    nmcontacontabil        varchar(255),
    nrecebenavenda         int,
    idGrupoResultado       int,
    nconsiderafluxo        int,
    nGerarFatura           int,
    nPedirCpf              int
)
GO

CREATE TABLE contasveiculos (
    idContaVeiculo  int IDENTITY(1,1) PRIMARY KEY,
    idConta         int,
    idtitulo        int,
    idunidade       int,
    idVeiculoPessoa int,
    qtdeLitros      int,
    quilometragem   varchar(255),
    valor           decimal(18,2),
    vlPercentual    decimal(18,4)
)
GO

CREATE TABLE contratos (
    idcontrato int IDENTITY(1,1) PRIMARY KEY,
    dsrazao    varchar(255),
    dsstatus   varchar(255),
    idpessoa   int,
    idunidade  int,
    idvendedor int,
    nrcontrato varchar(255)
)
GO

CREATE TABLE creditos (
    idCreditos       int IDENTITY(1,1) PRIMARY KEY,
    idCliente        int,
    idAgente         int,
    idOperadora      int,
    idEmissor        int,
    idPacote         int,
    vlvalor          decimal(18,2),
    nParcelas        varchar(255),
    dtEmissao        datetime,
    dtVencimento     datetime,
    nDiaVencimentoCC int,
    idTitulo         int,
    nNumeroCartao    varchar(255),
    dsAutorizacao    varchar(255),
    nTaxaCC          decimal(18,4)
)
GO

CREATE TABLE creditos_log (
    idCreditos_Log   int IDENTITY(1,1) PRIMARY KEY,
    idCliente        int,
    idAgente         int,
    idOperadora      int,
    idEmissor        int,
    idPacote         int,
    vlvalor          varchar(255),
    nParcelas        varchar(255),
    dtEmissao        datetime,
    dtVencimento     datetime,
    nDiaVencimentoCC int,
    idTitulo         int,
    nNumeroCartao    varchar(255),
    dsAutorizacao    varchar(255),
    dtHora           datetime,
    idUsuario        int,
    Operacao         varchar(255)
)
GO

CREATE TABLE crm_atendimentostatus_pacote (
    idatendimento_pacote int,
    idstatusatendimento  int
)
GO

CREATE TABLE crm_pacotes (
    celular              varchar(255),
    dsGrupoOpcao         varchar(255),
    dsInteresse          varchar(255),
    dsObservacao         varchar(max),
    email                varchar(255),
    formaPagamento       varchar(255),
    GrupovlVenda         decimal(18,2),
    idatendimento_pacote int,
    idCampanha           int,
    idComoChegou         int,
    idGrupoOcupacao      int,
    idGrupoTipoQuarto    int,
    idMoedaGrupoOpcao    int,
    idpac_eve            int,
    idPessoa             int,
    idTipoAtendimento    int,
    idTipoTurismo        int,
    nomePessoa           varchar(255),
    nPerDescontoGV       decimal(18,4),
    prazoRespostaCotacao datetime,
    qtdeAdultos          int,
    qtdeCriancas         int,
    sexo                 varchar(255),
    telefone             varchar(255),
    tpPessoa             varchar(255),
    validade             datetime,
    vlCambio             decimal(18,6)
)
GO

CREATE TABLE crm_statusatendimento (
    idstatusatendimento int IDENTITY(1,1) PRIMARY KEY,
    dsstatusatendimento varchar(255)
)
GO

CREATE TABLE dependentespessoa (
    iddependente int IDENTITY(1,1) PRIMARY KEY,
    dsnome       varchar(255)
)
GO

CREATE TABLE distribuicao (
    id    int IDENTITY(1,1) PRIMARY KEY,
    Itens varchar(255)
)
GO

CREATE TABLE documentoslegais (
    vendaFatura varchar(255)
)
GO

CREATE TABLE empresas (
    dsrazao varchar(255)
)
GO

CREATE TABLE estados (
    idestado       int IDENTITY(1,1) PRIMARY KEY,
    dsestado       varchar(255),
    idpais         int,
    IdRegiaoBrasil int
)
GO

CREATE TABLE fatagrupadacontas (
    IDFATAGRUPADA       int IDENTITY(1,1) PRIMARY KEY,
    CAMBIOCONTA1        varchar(255),
    CAMBIOCONTA2        varchar(255),
    CAMBIOCONTA3        varchar(255),
    CAMBIOCONTA4        varchar(255),
    CAMBIOCONTA5        varchar(255),
    CAMBIOCONTA6        varchar(255),
    CONTA1              varchar(255),
    CONTA2              varchar(255),
    CONTA3              varchar(255),
    CONTA4              varchar(255),
    CONTA5              varchar(255),
    CONTA6              varchar(255),
    DSFATURACONFERENCIA varchar(255),
    IDPESSOA            int,
    PAGOVALCONTA1       varchar(255),
    PAGOVALCONTA2       varchar(255),
    PAGOVALCONTA3       varchar(255),
    PAGOVALCONTA4       varchar(255),
    PAGOVALCONTA5       varchar(255),
    PAGOVALCONTA6       varchar(255),
    VALORNAMOEDA1       decimal(18,2),
    VALORNAMOEDA2       decimal(18,2),
    VALORNAMOEDA3       decimal(18,2),
    VALORNAMOEDA4       decimal(18,2),
    VALORNAMOEDA5       decimal(18,2),
    VALORNAMOEDA6       decimal(18,2)
)
GO

CREATE TABLE fatagrupadas_rec (
    dadosinformados varchar(max),
    idfatagrupada   int
)
GO

CREATE TABLE faturacliente (
    dtfinal            datetime,
    dtinicial          datetime,
    dtvencimento       datetime,
    idescala           int,
    idpacote           int,
    idservico          int,
    idTipotitulo       int,
    idtptitulo         int,
    idunidadereceptivo int,
    nrfatura           int,
    opcaoFatura        varchar(255),
    qualPeriodoGerar   varchar(255),
    situacaoreceptivo  varchar(255),
    vltotaldevido      decimal(18,2),
    vltotaldevidomo    decimal(18,2)
)
GO

CREATE TABLE fechamentocontabil (
    idfechamentocontabil int IDENTITY(1,1) PRIMARY KEY,
    dtfinal              datetime,
    dtinicial            datetime,
    idcontacontabil      int,
    idunidade            int
)
GO

CREATE TABLE fluxocaixaconciliacao (
    idFluxoCaixaConciliacao int IDENTITY(1,1) PRIMARY KEY,
    banco                   varchar(255),
    saldoInicial            decimal(18,2),
    creditoTotal            decimal(18,2),
    debitoTotal             decimal(18,2),
    saldoTotal              decimal(18,2),
    arquivo                 varchar(max),
    dtFinal                 datetime,
    dtInicial               datetime,
    excluido                int
)
GO

CREATE TABLE fluxocaixaconciliacaodetalhes (
    idFluxoCaixaConciliacaoDetalhes int IDENTITY(1,1) PRIMARY KEY,
    idFluxoCaixaConciliacao         int,
    data                            varchar(255),
    descricao                       varchar(max),
    documento                       varchar(255),
    creditodebito                   decimal(18,2),
    saldoParcial                    decimal(18,2),
    conciliado                      varchar(255)
)
GO

CREATE TABLE fluxocaixaconciliacaorateios (
    idFluxoCaixaConciliacaoRateios int IDENTITY(1,1) PRIMARY KEY
)
GO

CREATE TABLE fluxocaixalayout (
    idFluxoCaixaLayout int IDENTITY(1,1) PRIMARY KEY,
    nome               varchar(255),
    tipo               int
)
GO

CREATE TABLE formapagamento (
    idformapagamento int IDENTITY(1,1) PRIMARY KEY,
    flpgtofornecedor int
)
GO

CREATE TABLE fornecedores (
    idfornecedor int IDENTITY(1,1) PRIMARY KEY,
    nmfornecedor varchar(255),
    dsemail      varchar(255),
    nrtelefone   varchar(255),
    nrfax        varchar(255),
    idcidade     int,
    dsendereco   varchar(255),
    dsnumero     varchar(255),
    dsbairro     varchar(255),
    dssite       varchar(255)
)
GO

CREATE TABLE gruporesultado (
    IdGrupoResultado int IDENTITY(1,1) PRIMARY KEY,
    dsNome           varchar(255)
)
GO

CREATE TABLE gruposdegruposervico (
    idGrupo    int IDENTITY(1,1) PRIMARY KEY,
    nomeGrupo  varchar(255),
    qtdeLinhas int
)
GO

CREATE TABLE historicos (
    idhistorico  int IDENTITY(1,1) PRIMARY KEY,
    contacredito varchar(255),
    contadebito  varchar(255),
    extcredito   varchar(255),
    extdebito    varchar(255)
)
GO

CREATE TABLE hof_comodidadehotel (
    idhotelcomo int IDENTITY(1,1) PRIMARY KEY,
    dshotelcomo varchar(255)
)
GO

CREATE TABLE hof_hotel (
    idhotel        int IDENTITY(1,1) PRIMARY KEY,
    aba_comodidade varchar(255)
)
GO

CREATE TABLE hof_regimes (
    idregime int IDENTITY(1,1) PRIMARY KEY,
    dsregime varchar(255)
)
GO

CREATE TABLE idiomas (
    ididioma int IDENTITY(1,1) PRIMARY KEY,
    dsNome   varchar(255),
    flidioma int
)
GO

CREATE TABLE impostoscontas (
    idtitulo        int,
    vlimpostoCOFINS decimal(18,2),
    vlimpostoCS     decimal(18,2),
    vlimpostoINSS   decimal(18,2),
    vlimpostoIR     decimal(18,2),
    vlimpostoPIS    decimal(18,2)
)
GO

CREATE TABLE integracao (
    idintegracao int IDENTITY(1,1) PRIMARY KEY,
    dataemissao  datetime,
    DSIGNORAR    varchar(255),
    idVenda      int
)
GO

CREATE TABLE integracao_trechos (
    idintegracao int,
    loc          varchar(255)
)
GO

CREATE TABLE integrador (
    idintegrador        int IDENTITY(1,1) PRIMARY KEY,
    dsintegrador        varchar(255),
    onasys              int,
    agrupamento         int,
    CodigoBriverixInter varchar(255),
    CodigonoIata        varchar(255)
)
GO

CREATE TABLE lancamentohistorico (
    idlancamentohistorico   int IDENTITY(1,1) PRIMARY KEY,
    dscomplemento           varchar(255),
    dscomplemento_ant       varchar(255),
    dscomplementoII         varchar(255),
    dscomplementoII_ant     varchar(255),
    dsoperacao              varchar(255),
    dssistemagerou          varchar(255),
    dtcompetencia           datetime,
    dtcompetencia_ant       datetime,
    dtinclusao              datetime,
    dtinclusao_ant          datetime,
    dtmovimento             datetime,
    dtmovimento_ant         datetime,
    idcentrocusto           int,
    idcentrocusto_ant       int,
    idcontacontabil         varchar(255),
    idcontacontabilcpartida varchar(255),
    idempresa               int,
    idexterno               int,
    idexterno_ant           int,
    idexternocpartida       int,
    idexternocpartida_ant   int,
    idhistorico             int,
    idlancamento            int,
    idlancamentocpartida    int,
    idreduzido              int,
    idreduzido_ant          int,
    idreduzidocpartida      int,
    idreduzidocpartida_ant  int,
    idservico               int,
    idunidade               int,
    idunidade_ant           int,
    idunidadecpartida       int,
    idunidadecpartida_ant   int,
    idusuario               int,
    idusuario_ant           int,
    ipexterno               varchar(255),
    ipexterno_ant           varchar(255),
    ipinterno               varchar(255),
    ipinterno_ant           varchar(255),
    operacao                varchar(255),
    vlvalor                 decimal(18,2),
    vlvalor_ant             decimal(18,2)
)
GO

CREATE TABLE lancamentos (
    idlancamento                    int IDENTITY(1,1) PRIMARY KEY,
    idcentrocusto                   int,
    idconta                         int,
    idcontacontabil                 varchar(255),
    idcontacontabilcpartida         varchar(255),
    idcontrolelancamento            int,
    idempresa                       int,
    idescala                        int,
    idexterno                       int,
    idexternocpartida               int,
    IdFatAgrupada                   int,
    idhistorico                     int,
    idItem                          int,
    idlancamentocpartida            int,
    idlancamentodavenda             int,
    idlancorigem                    int,
    idmoeda                         int,
    idpacote                        int,
    idpagamento                     int,
    idpagamentopax                  int,
    idreduzido                      int,
    idreduzidocpartida              int,
    idreembolsolucro                int,
    idreembolsopago                 int,
    idreembolsorecebido             int,
    idservico                       int,
    idtitulo                        int,
    idunidade                       int,
    idunidadecpartida               int,
    idusuario                       int,
    idvenda                         int,
    dscomplemento                   varchar(255),
    dscomplementoII                 varchar(255),
    dsoperacao                      varchar(255),
    dsoperacaocontas                varchar(255),
    dssistemagerou                  varchar(255),
    dtCompetencia                   datetime,
    dtinclusao                      datetime,
    dtmovimento                     datetime,
    dtvencimento                    datetime,
    dtvenvimento                    datetime,
    flstatusconfirmacao             int,
    ipexterno                       varchar(255),
    ipinterno                       varchar(255),
    nClassificacaoUsuario           int,
    nrparcela                       int,
    vlcambio                        decimal(18,6),
    vlvalor                         decimal(18,2),
    vlvalormo                       decimal(18,2),
    vlvalormoeda                    decimal(18,2),
    flrateio                        int,
    idcartoesdavenda                int,
    idFluxoCaixaConciliacaoDetalhes int,
    idreduzidocpartidaAuxiliar      int,
    idReembolsoEmissivoPagamento    int,
    vloutrosrateios                 decimal(18,2)
)
GO

CREATE TABLE lancamentos_lograteio (
    dscomplemento              varchar(255),
    dsoperacao                 varchar(255),
    dssistemagerou             varchar(255),
    dtcompetencia              datetime,
    dtinclusao                 datetime,
    dtmovimento                datetime,
    flrateio                   int,
    idconta                    int,
    idcontacontabil            varchar(255),
    idempresa                  int,
    idexterno                  int,
    idlancamento               int,
    idmoeda                    int,
    idpagamento                int,
    idreduzido                 int,
    idreduzidocpartida         int,
    idreduzidocpartidaAuxiliar int,
    idtitulo                   int,
    idunidade                  int,
    idusuario                  int,
    idvenda                    int,
    nrparcela                  int,
    vloutrosrateios            decimal(18,2),
    vlvalor                    decimal(18,2)
)
GO

CREATE TABLE leadspdv (
    idLeadsPdv  int IDENTITY(1,1) PRIMARY KEY,
    dsdescricao varchar(max)
)
GO

CREATE TABLE leadspdvgeral (
    idLeadsPdvGeral int IDENTITY(1,1) PRIMARY KEY,
    descricao       varchar(max)
)
GO

CREATE TABLE mapaservicoslog (
    idMapaServicosLog int IDENTITY(1,1) PRIMARY KEY
)
GO

CREATE TABLE moedas (
    IdMoeda                 int IDENTITY(1,1) PRIMARY KEY,
    cultureinfo             varchar(255),
    dsFatorConversao        varchar(255),
    dsfatorconversaoinverso varchar(255),
    dsNome                  varchar(255),
    dssigla                 varchar(255),
    dsSimbolo               varchar(255)
)
GO

-- Currency 1 is the local currency: the code converts and checks exchange rates only above it.
INSERT INTO moedas (dsNome, dssigla, dsSimbolo, dsFatorConversao, dsfatorconversaoinverso, cultureinfo) VALUES ('REAL', 'BRL', 'R$', '*', '/', 'pt-BR')
GO

CREATE TABLE ocorrencias (
    idocorrencia int IDENTITY(1,1) PRIMARY KEY,
    dsdescricao  varchar(max)
)
GO

CREATE TABLE ocorrenciasmotivo (
    idocorrenciamotivo int IDENTITY(1,1) PRIMARY KEY,
    dsmotivo           varchar(255),
    idmotivo           int
)
GO

CREATE TABLE ocupacaoquartos (
    idOcupacaoQuarto int IDENTITY(1,1) PRIMARY KEY,
    dsDescricao      varchar(max)
)
GO

CREATE TABLE oficiootica (
    idoficiootica       int IDENTITY(1,1) PRIMARY KEY,
    idoficio            int,
    idoticasirregulares int
)
GO

CREATE TABLE os (
    idos              int IDENTITY(1,1) PRIMARY KEY,
    dsos              varchar(255),
    dstitulo          varchar(255),
    dthoraabertura    datetime,
    idnivel           int,
    idusuarioabertura int
)
GO

CREATE TABLE osanexos (
    dsarquivo      varchar(max),
    dthoraanexo    datetime,
    idmovimentacao int
)
GO

CREATE TABLE osmovimentacoes (
    idmovimentacao          int IDENTITY(1,1) PRIMARY KEY,
    dsmovimentacao          varchar(255),
    dthoramovimentacaosaida datetime,
    idetapadestino          int,
    idos                    int,
    idusuariodestino        int,
    idusuariomovimentacao   int
)
GO

CREATE TABLE ostemplates (
    idtemplate       int IDENTITY(1,1) PRIMARY KEY,
    dsfrequencia     varchar(255),
    dshora           varchar(255),
    dsmovimentacao   varchar(255),
    dsos             varchar(255),
    dsperiodicidade  varchar(255),
    dstitulo         varchar(255),
    flativo          int,
    idetapadadestino int,
    idnivel          int,
    idusuariocriacao int,
    idusuariodestino int
)
GO

CREATE TABLE ostemplatesanexos (
    dsarquivo varchar(max),
    idos      int
)
GO

CREATE TABLE otabanners (
    idbanner     int IDENTITY(1,1) PRIMARY KEY,
    dsbanner     varchar(255),
    dslink       varchar(255),
    dtperidode   datetime,
    dtperiodoate datetime,
    flativo      int,
    imgbanner    varchar(255)
)
GO

CREATE TABLE otacidadeaereosugestao (
    idaereosugestao int IDENTITY(1,1) PRIMARY KEY
)
GO

CREATE TABLE otacidadehotelariasugestao (
    idcidadehotelariasugestao int IDENTITY(1,1) PRIMARY KEY,
    flativo                   int,
    idcidade                  int,
    nradt                     int
)
GO

CREATE TABLE otaslider (
    idslider     int IDENTITY(1,1) PRIMARY KEY,
    dslink       varchar(255),
    dsslider     varchar(255),
    dstipo       varchar(255),
    dtperiodoate datetime,
    dtperiodode  datetime,
    flativo      int,
    imgslider    varchar(255)
)
GO

CREATE TABLE otasugestaoaereo (
    idsugestaoaereo    int IDENTITY(1,1) PRIMARY KEY,
    dtfinal            datetime,
    dtinicial          datetime,
    idaereosugestao    int,
    idaeroportodestino int,
    idaeroportoorigem  int,
    vltarifa           decimal(18,2)
)
GO

CREATE TABLE otasugestaohotel (
    idhsugestaohotel          int IDENTITY(1,1) PRIMARY KEY,
    dshotel                   varchar(255),
    dtfinal                   datetime,
    dtinicial                 datetime,
    idcidade                  int,
    idcidadehotelariasugestao int,
    idhotel                   int,
    nradt                     int,
    vldiaria                  varchar(50)
)
GO

CREATE TABLE oticasirregulares (
    idoticasirregulares int IDENTITY(1,1) PRIMARY KEY,
    dsendereco          varchar(255),
    dsTelefones         varchar(255),
    nmfantasia          varchar(255)
)
GO

CREATE TABLE pacotes (
    IdPacote          int IDENTITY(1,1) PRIMARY KEY,
    aditivoHotel      varchar(255),
    aditivoPacote     varchar(255),
    descricaoCompleta varchar(max),
    DsNome            varchar(255),
    dtfim             datetime,
    dtinicio          datetime,
    nativo            int,
    nNacInt           int,
    nSistema          int,
    qtdias            int
)
GO

CREATE TABLE pacotes_itens (
    idChave             int IDENTITY(1,1) PRIMARY KEY,
    idBaseTarifaria     int,
    idDestino           int,
    idFornecedor        int,
    idMoeda             int,
    idPacote            int,
    idRegime            int,
    idServico           int,
    idTipoQuarto        int,
    dDataIn             datetime,
    dDataOut            datetime,
    dsDescricao1        varchar(max),
    dsDescricao2        varchar(max),
    dsDescricao3        varchar(max),
    dsDescricao4        varchar(max),
    dsDestinos          varchar(255),
    dsLocalizador       varchar(255),
    dsOrigem            varchar(255),
    nEmitirNaInclusao   int,
    nNoites             int,
    nOutrasTaxas        decimal(18,2),
    nTarifa             decimal(18,2),
    nTarifaNet          decimal(18,2),
    nTaxaDU             decimal(18,2),
    nTaxaEmbarque       decimal(18,2),
    nTaxasBRL           int,
    dsOpcao             varchar(255),
    idPrestador         int,
    nperComissaoRepasse decimal(18,4),
    nperEmissor         decimal(18,4),
    nperPromotor        decimal(18,4)
)
GO

CREATE TABLE pacotes_tarifahotel (
    idPacoteBloqHotel int,
    nOrdemPrecos      int
)
GO

CREATE TABLE pacotes_valorvenda (
    dsOpcao            varchar(255),
    dsOpcaoPacote      varchar(255),
    idPacote           int,
    idTipoQuarto       int,
    nTipoValorComissao decimal(18,2),
    nValorComissao     decimal(18,2)
)
GO

CREATE TABLE pagamentos (
    idpagamento                  int IDENTITY(1,1) PRIMARY KEY,
    ddata                        datetime,
    ddatahorabaixa               datetime,
    dsbaixapartot                varchar(255),
    dsobs                        varchar(max),
    dthora                       datetime,
    idconta                      int,
    Idfatagrupada                int,
    idmoeda                      int,
    idReembolsoEmissivoPagamento int,
    idusuario                    int,
    nconta                       int,
    njurosdesc                   decimal(18,2),
    ntaxacambio                  decimal(18,6),
    nvalor                       decimal(18,2),
    nvalormo                     decimal(18,2),
    operacao                     varchar(255)
)
GO

CREATE TABLE pagamentoscommoeda (
    idlancamentocontabil int,
    vlvalorutilizado     decimal(18,2)
)
GO

CREATE TABLE pagamentosdistribuidos (
    Item      varchar(255),
    Pagamento varchar(255),
    valor     decimal(18,2)
)
GO

CREATE TABLE pagamentospax (
    Apagar                decimal(18,2),
    ApagarOriginal        decimal(18,2),
    dDataPagamento        datetime,
    dsbilhetelocinicial   varchar(255),
    dsfaturaconferencia   varchar(255),
    dsNome                varchar(255),
    dsSobrenome           varchar(255),
    dsTipoPassagem        varchar(255),
    idContaFatura         int,
    IdFatAgrupada         int,
    IdFatAgrupadaComissao int,
    idPagamento           int,
    idseqitens            int,
    idseqpax              int,
    idvenda               int,
    idVendaPax            int,
    MoedaCobranca         varchar(255),
    nBaixaParcial         decimal(18,2),
    ncambio               decimal(18,6),
    nDiferencaCambio      decimal(18,2),
    nvalor                decimal(18,2),
    nvalorMO              decimal(18,2),
    utilcambiocomprado    varchar(255),
    valorcambio           decimal(18,6),
    ValorNetCambeado      decimal(18,2)
)
GO

CREATE TABLE pagamentospixpagseguro (
    idpagamentopix int IDENTITY(1,1) PRIMARY KEY,
    idvenda        int,
    vldesconto     decimal(18,2)
)
GO

CREATE TABLE paises (
    idpais int IDENTITY(1,1) PRIMARY KEY,
    dspais varchar(255)
)
GO

CREATE TABLE parametro (
    nCliente      int,
    nclienteantec int,
    nmparametro   varchar(255) NOT NULL,
    vlparametro   varchar(255)
)
GO

CREATE TABLE parametroscontabeis (
    categoriaEstacionamento         varchar(255),
    categoriaGuia                   varchar(255),
    categoriaTransporte             varchar(255),
    contaFornecedorReceptivo        varchar(255),
    contaReceitaReceptivo           varchar(255),
    dscontabilizapagocartaoloja     int,
    dscontabilizapagodireto         int,
    dscontabilizapagoprazo          int,
    dscontabilizapagovista          int,
    dsGerarContasPagoDinheiro       int,
    idcancelamento                  int,
    idempresa                       int,
    IdUnidade                       int,
    nAdicDespesaEmissor             int,
    nAdicDespesaGeral               int,
    nAntecVendasFaturadas           decimal(18,4),
    nBonus                          int,
    nBrindes                        int,
    nCaixa                          int,
    nCartaoCC                       int,
    nCheques                        int,
    nCliente                        int,
    nClienteAntec                   int,
    nComComercial                   int,
    nComEmissor                     int,
    nComEmissorExterno              int,
    nComissaoBonus                  int,
    nComissaoPorLiberacao           int,
    nComPromotor                    int,
    nComRepasse                     int,
    nContaCreditoProvisao           int,
    nContaDebitoProvisao            int,
    nContaIss                       int,
    nContaIva                       int,
    nContaJurosProvisao             int,
    ncontaJurosProvisaoCredito      int,
    nContaOutrosAdic                int,
    nContaProvisaoCreditoRecep      int,
    nContaProvisaoCreditoRecepTodas int,
    nContaProvisaoDebitoRecep       int,
    nContaProvisaoDebitoRecepTodas  int,
    nDescConce                      int,
    nDescConceVendas                int,
    nDescRece                       int,
    nDespesaEstac                   int,
    nDespesaGuia                    int,
    nDiasRepasse                    int,
    nDifCambiodaVenda               int,
    nDifeCambio                     int,
    nForBonus                       int,
    nForIRRF                        int,
    nFornece                        int,
    nForneceAntec                   int,
    nForneceNaoDefinido             int,
    nJurosPag                       int,
    nJurosRec                       int,
    nMoedaCartaoCredito             int,
    nProcessaPrejuizo               int,
    nPromotor                       int,
    nreembolsoRecep                 int,
    nTaxaProvisaoEmiss              decimal(18,4),
    nTaxaProvisaoRecep              decimal(18,4),
    nTaxasCC                        int,
    nVcto1Cliente                   int,
    nVcto1Fornec                    int,
    nVcto2Cliente                   int,
    nVcto2Fornec                    int,
    nVcto3Cliente                   int,
    nVcto3Fornec                    int,
    tituloEstacionamento            varchar(255),
    tituloGuia                      varchar(255),
    tituloParada                    varchar(255),
    tituloResgate                   varchar(255),
    tituloTransfer                  varchar(255)
)
GO

CREATE TABLE parametroscontabeis_financeira (
    dsGeraValorLiquido    varchar(255),
    idadmcc               int,
    idempresa             int,
    idpessoa              int,
    nContaCreditoJuros    int,
    nContaCreditoProvisao int,
    nContaDebitoJuros     int,
    nContaDebitoProvisao  int
)
GO

CREATE TABLE parcelasdavenda (
    IdLancamento int IDENTITY(1,1) PRIMARY KEY,
    dvencimento datetime,
    idVenda     int,
    nDias       int,
    nValor      decimal(18,2),
    nValorMoeda decimal(18,2),
    VlPago      decimal(18,2)
)
GO

CREATE TABLE passageirogrupo (
    idpassageirogrupo int IDENTITY(1,1) PRIMARY KEY,
    idvenda           int
)
GO

CREATE TABLE paxreceptivo (
    idPaxReceptivo int IDENTITY(1,1) PRIMARY KEY,
    dsTelefone     varchar(255),
    email          varchar(255),
    flPrincipal    varchar(255),
    idVenda        int,
    nmPax          varchar(255),
    tpPax          varchar(255)
)
GO

CREATE TABLE peremissordife (
    idperemissordife    int IDENTITY(1,1) PRIMARY KEY,
    idEmissor           int NOT NULL,
    idCategoriaComissao int,
    idFornecedor        int,
    idServico           int,
    idTarifaServico     int,
    nPercentual         decimal(18,4)
)
GO

CREATE TABLE perempresa (
    IdEmpresa    int,
    IdFornecedor int,
    idPrestador  int,
    IdServico    int,
    nPercentual  decimal(18,4)
)
GO

CREATE TABLE perpromotor (
    idpromotor  int,
    percomissao decimal(18,4)
)
GO

CREATE TABLE pessoas (
    idpessoa                         int IDENTITY(1,1) PRIMARY KEY,
    DDD                              varchar(255),
    DDI                              varchar(255),
    dsCelular                        varchar(255),
    dscnpjcpf                        varchar(255),
    dsEmail                          varchar(255),
    dsEndereco                       varchar(255),
    dsfatura                         varchar(255),
    dsrazao                          varchar(255),
    dsSexo                           varchar(255),
    dsTelefones                      varchar(255),
    flativo                          varchar(255),
    flcobraimposto                   int,
    flcredenciadorede                int,
    flDesconsiderarRepasseAdicionais int,
    idagrupador                      int,
    idCategoria                      varchar(255),
    idCidade                         int,
    idcomercial                      int,
    idmoedacobranca                  int,
    IDUNIDADE                        int,
    ndiasPrazo                       int,
    nDiaVencimento                   int,
    nFormaRecComissao                int,
    nLimiteCredito                   decimal(18,2),
    nmfantasia                       varchar(255),
    nPerImposto                      decimal(18,4),
    nrcep                            int,
    tpimposto                        varchar(255),
    tppessoa                         varchar(255)
)
GO

CREATE TABLE rateioscontas (
    idconta         int,
    idunidade       int,
    idVeiculoPessoa int,
    valor           decimal(18,2),
    vlPercentual    decimal(18,4)
)
GO

CREATE TABLE recebimentoantecipado (
    idLancamentoAntecipado int,
    nvalor                 decimal(18,2)
)
GO

CREATE TABLE reembolsos (
    idreembolso   int IDENTITY(1,1) PRIMARY KEY,
    idfatagrupada int,
    idcliente     int,
    idempresa     int,
    idvenda       int,
    nvalor        decimal(18,2)
)
GO

CREATE TABLE reembolsos_emissivo_pagamentos (
    id_reemb_emissivo_pagamentos int IDENTITY(1,1) PRIMARY KEY,
    agenciaDeposito              varchar(255),
    bancoDeposito                varchar(255),
    contaDeposito                varchar(255),
    digitoDeposito               varchar(255),
    documentoConta               varchar(255),
    flBaixaContasAberto          int,
    idCartoesVenda               int,
    idContaCliente               int,
    idpessoa                     int,
    idReembolsosEmissivo         int,
    nFormaPagamento              int,
    nTaxaAntecip                 decimal(18,4),
    nTaxaCC                      decimal(18,4),
    tipoPagto                    varchar(255),
    titularConta                 varchar(255),
    vldevolver                   decimal(18,2),
    vltaxaantec                  decimal(18,2),
    vltaxacc                     decimal(18,2)
)
GO

CREATE TABLE reembolsos_outros (
    idoutrosreembolsos  int IDENTITY(1,1) PRIMARY KEY,
    idcontacontabil     int,
    idempresa           int,
    idfatagrupada       int,
    idfornecedor        int,
    ddata               datetime,
    dsfaturafornecedor  varchar(255),
    dsfaturaconferencia varchar(255),
    dsobservacao        varchar(max),
    dsoperacao          varchar(255),
    nvalor              decimal(18,2),
    nvalormo            decimal(18,2),
    idmoedacob          int,
    idpacote            int,
    idconta             int,
    idcliente           int
)
GO

CREATE TABLE reembolsosemissivo (
    idReembolsosEmissivo int IDENTITY(1,1) PRIMARY KEY,
    idpessoa             int
)
GO

CREATE TABLE reembolsosreceptivos (
    idreembolsosreceptivos   int IDENTITY(1,1) PRIMARY KEY,
    dtDataReemboso           datetime,
    idusuariosolicitou       int,
    valortaxas               varchar(255),
    valorreembolsado         varchar(255),
    formadevolucao           int,
    contapix                 varchar(255),
    contaidbanco             varchar(255),
    contaidagencia           varchar(255),
    contaidcontacorrente     varchar(255),
    contapoupanca            varchar(255),
    documento                varchar(255),
    titularconta             varchar(255),
    motivocancelamento       varchar(255),
    tipovenda                varchar(255),
    idvenda                  int,
    status                   int,
    idusuarioautorizou       int,
    dthoradataautorizacao    datetime,
    idusuariodesautorizou    int,
    dthoradatadesautorizacao datetime,
    ADT_NEW                  int,
    CHD_NEW                  int,
    INF_NEW                  int,
    SNR_NEW                  int,
    RED_NEW                  int,
    pagto_caixa              varchar(255),
    pagto_pix_deposito       varchar(255),
    pagto_trocar_servico     varchar(255),
    pagto_cancelar_cartao    varchar(255),
    idconta                  int
)
GO

CREATE TABLE reembolsosreceptivos_itens (
    idreembolsosreceptivositem int IDENTITY(1,1) PRIMARY KEY,
    iditem                     int,
    idreembolsosreceptivos     int,
    idItemOriginal             int
)
GO

CREATE TABLE reembolsosreceptivos_paxs (
    idreembolsosreceptivos_paxs int IDENTITY(1,1) PRIMARY KEY,
    idreembolsosreceptivos      int,
    idvenda                     int,
    idvendapax                  int,
    iditem                      int,
    idseqitem                   int,
    iditemoriginal              int,
    idseqitensoriginal          int,
    idSeqPaxoriginal            int,
    tipopax                     varchar(255)
)
GO

CREATE TABLE regimehotel (
    IdRegimeHotel int IDENTITY(1,1) PRIMARY KEY,
    dsNome        varchar(255)
)
GO

CREATE TABLE regioesbrasil (
    IdRegiaoBrasil int IDENTITY(1,1) PRIMARY KEY
)
GO

CREATE TABLE regioesestado (
    idregiaoestado int IDENTITY(1,1) PRIMARY KEY,
    dsnome         varchar(255)
)
GO

CREATE TABLE reservanaoimportada (
    email   varchar(255),
    nome    varchar(255),
    reserva varchar(255)
)
GO

CREATE TABLE reservapagamentos (
    idReservaPagamentos int IDENTITY(1,1) PRIMARY KEY
)
GO

CREATE TABLE reservas (
    nimportdorvenda int
)
GO

CREATE TABLE reservaspessoas (
    idreservapessoa int IDENTITY(1,1) PRIMARY KEY,
    dsnomepessoa    varchar(255),
    dssobrenome     varchar(255),
    dstipo          varchar(255),
    idreservahotel  int,
    nridade         int
)
GO

CREATE TABLE retornoocorrencia (
    idretornoerro int IDENTITY(1,1) PRIMARY KEY,
    idbanco       int,
    dsmotivo      varchar(255),
    dsocorrencia  varchar(255),
    dtocorrencia  datetime,
    nmarquivo     varchar(255),
    idcontrato    int,
    idmotivo      int,
    nrnsnumero    varchar(255),
    ocorrencia    varchar(255)
)
GO

CREATE TABLE roomlist_eventos (
    idRoomlist_Eventos int IDENTITY(1,1) PRIMARY KEY
)
GO

CREATE TABLE sequenciacontrole (
    idSequenciaControle int IDENTITY(1,1) PRIMARY KEY,
    dsprocedimento      varchar(255)
)
GO

CREATE TABLE sequenciacontrole_nf (
    idSequenciaControle_NF int IDENTITY(1,1) PRIMARY KEY,
    dsprocedimento         varchar(255)
)
GO

CREATE TABLE sequenciaescala (
    idEscala              int IDENTITY(1,1) PRIMARY KEY,
    idUsuario             int,
    idStatusServicoEscala int
)
GO

CREATE TABLE servicos (
    idservico         int IDENTITY(1,1) PRIMARY KEY,
    corservico        varchar(255),
    DescritivoVoucher varchar(max),
    dsCateg           varchar(255),
    dsDescricaoNF     varchar(max),
    dsNome            varchar(255),
    idcidade          int,
    ncontacon         int,
    nNacInt           int
)
GO

CREATE TABLE statusservicos (
    idstatusservico int IDENTITY(1,1) PRIMARY KEY,
    corstatus       varchar(255),
    dsstatusservico varchar(255)
)
GO

CREATE TABLE tarifario (
    idTarifario     int IDENTITY(1,1) PRIMARY KEY,
    TipoTarifario   int,
    idServico       int,
    idForncedor     int,
    dtDatainicial   datetime,
    dtDataFinal     datetime,
    dtVendaInicial  datetime,
    dtVendaFinal    datetime,
    observacao      varchar(max),
    capacidadeTotal int
)
GO

CREATE TABLE tarifarioguia (
    ididioma int,
    valor    decimal(18,2)
)
GO

CREATE TABLE tarifarioitem (
    idTarifarioItem      int IDENTITY(1,1) PRIMARY KEY,
    idTarifario          int,
    idTipoTransfer       int,
    TipoPax              varchar(255),
    QuantideMinima       int,
    QuantidadeMax        int,
    idMoedaNet           int,
    ValorNet             decimal(18,2),
    ValorNetBase         decimal(18,2),
    IdadeMinima          int,
    IdadeMaxima          int,
    idMoeda              int,
    valorVenda           decimal(18,2),
    observacaoTarifaItem varchar(max)
)
GO

CREATE TABLE tarifarioitemhotel (
    idTarifarioItemHotel int IDENTITY(1,1) PRIMARY KEY,
    idMoedaNet           int,
    idMoedaVenda         int,
    idSeqItensHotel      int,
    idTarifario          int,
    idTipoQuarto         int,
    idTipoRegime         int,
    nValorNetDpl         decimal(18,2),
    nValorNetQdp         decimal(18,2),
    nValorNetQui         decimal(18,2),
    nValorNetSex         decimal(18,2),
    nValorNetSgl         decimal(18,2),
    nValorNetTpl         decimal(18,2),
    nValorVendaDpl       decimal(18,2),
    nValorVendaQdp       decimal(18,2),
    nValorVendaQui       decimal(18,2),
    nValorVendaSex       decimal(18,2),
    nValorVendaSgl       decimal(18,2),
    nValorVendaTpl       decimal(18,2)
)
GO

CREATE TABLE tarifariomarkup (
    idTarifarioMarckup int IDENTITY(1,1) PRIMARY KEY,
    idTipoTransfer     int,
    Markup             decimal(18,4),
    idTarifario        int
)
GO

CREATE TABLE tarifariopacote (
    idTarifarioPacote int IDENTITY(1,1) PRIMARY KEY,
    dsDescricao       varchar(max),
    dtDataFinal       datetime,
    dtDatainicial     datetime
)
GO

CREATE TABLE tarifariopacoteitem (
    idTarifarioPacoteItem    int IDENTITY(1,1) PRIMARY KEY,
    IdadeMaxima              int,
    IdadeMinima              int,
    idmoeda                  int,
    idTarifarioPacoteServico int,
    idtipotransfer           int,
    observacaoTarifaItem     varchar(max),
    QuantidadeMax            int,
    QuantidadeMinima         int,
    TipoPax                  varchar(255),
    ValorNet                 decimal(18,2),
    ValorNetBase             decimal(18,2),
    ValorVenda               decimal(18,2)
)
GO

CREATE TABLE tarifariopacoteitem_tempo (
    idTarifarioPacoteItem_Tempo int IDENTITY(1,1) PRIMARY KEY,
    dataApresentacao            datetime,
    idMoeda                     int,
    idTarifarioPacoteServico    int,
    idTipoTransfer              int,
    idVenda                     int,
    valorUnitarioServico        decimal(18,2)
)
GO

CREATE TABLE tarifariopacoteservico (
    idTarifarioPacoteServico int IDENTITY(1,1) PRIMARY KEY,
    idTarifarioPacote        int,
    idTarifario              int,
    idServico                int,
    idFornecedor             int
)
GO

CREATE TABLE tarifaservicospacotes (
    idtarifapacotes int IDENTITY(1,1) PRIMARY KEY,
    dsDescricao     varchar(max)
)
GO

CREATE TABLE taxasjurosopercc (
    idoperadora      int NOT NULL,
    idparcela        int NOT NULL,
    ntaxaantecipacao decimal(18,4),
    ntaxaoperacao    decimal(18,4)
)
GO

CREATE TABLE tipocategoria (
    idtpcategoria    int IDENTITY(1,1) PRIMARY KEY,
    idcontacontabil  int,
    idtipotitulo     int,
    siglatpcategoria varchar(255)
)
GO

CREATE TABLE tipoquartos (
    IdTipoQuarto int IDENTITY(1,1) PRIMARY KEY,
    dsNome       varchar(255)
)
GO

CREATE TABLE tipotarifario (
    Id            int IDENTITY(1,1) PRIMARY KEY,
    TipoTarifario varchar(255)
)
GO

CREATE TABLE tipotitulo (
    idtipotitulo int IDENTITY(1,1) PRIMARY KEY,
    dstipotitulo varchar(255),
    idadmcc      int
)
GO

CREATE TABLE tipotituloservico (
    idtipotituloservico int IDENTITY(1,1) PRIMARY KEY,
    idservico           int,
    idtipotitulo        int
)
GO

CREATE TABLE tipotransfer (
    idtipotransfer int IDENTITY(1,1) PRIMARY KEY,
    dsnome         varchar(255)
)
GO

CREATE TABLE tipoturismo (
    idTipoTurismo int IDENTITY(1,1) PRIMARY KEY,
    dsnome        varchar(255)
)
GO

CREATE TABLE token (
    idToken    int IDENTITY(1,1) PRIMARY KEY,
    criado     datetime,
    expira_em  int,
    integrador varchar(255),
    token      varchar(max),
    token_type varchar(255),
    validade   datetime,
    StatusCode varchar(255),
    Erro       varchar(max)
)
GO

CREATE TABLE transporte (
    idTransporte int IDENTITY(1,1) PRIMARY KEY,
    dsNome       varchar(255)
)
GO

CREATE TABLE unidades (
    idunidade int IDENTITY(1,1) PRIMARY KEY,
    dsRazao   varchar(255),
    nmunidade varchar(255)
)
GO

-- Unit 1 is the head office, whose settings the code reads for the whole company in places.
INSERT INTO unidades (nmunidade) VALUES ('MATRIZ')
GO

CREATE TABLE usuarios (
    idusuario                int IDENTITY(1,1) PRIMARY KEY,
    dssenha                  varchar(255),
    idpessoa                 int,
    mnusuario                varchar(255),
    nmusuario                varchar(255),
    percentualMaximoDesconto decimal(18,4)
)
GO

CREATE TABLE usuariospermissoes (
    concededescontos int,
    contabilizavenda int,
    idusuario        int,
    ncontaadicionais int,
    tipovenda        varchar(255)
)
GO

CREATE TABLE veiculos (
    idveiculo   int IDENTITY(1,1) PRIMARY KEY,
    anomodelo   varchar(255),
    dsveiculo   varchar(255),
    flativo     int,
    idpessoa    int,
    marca       varchar(255),
    observacao  varchar(max),
    passageiros int,
    placa       varchar(255)
)
GO

CREATE TABLE vencimentosiatas (
    Ano          int NOT NULL,
    idunidade    int NOT NULL,
    Mes          int NOT NULL,
    VectoSemana1 int,
    VectoSemana2 int,
    VectoSemana3 int,
    VectoSemana4 int
)
GO

CREATE TABLE vendaitens (
    IDITEM                        int IDENTITY(1,1) PRIMARY KEY,
    IDBASETARIFARIA               int,
    IDCATEGORIACOMISSAO           int,
    IDCIDADE                      int,
    idcidadedestino               int,
    idEmissorItem                 int,
    IDESCALA                      int,
    IDFATCOMISSAO                 int,
    IDFATCOMISSAOGERENTE          int,
    IDFORMAPAGAMENTO              int,
    IDFORNECEDOR                  int,
    IDGUIA                        int,
    idhotel_item_teste            int,
    IDHOTELITEM                   int,
    IDLANCAPGTO                   int,
    IDLEADSPDV                    int,
    idLocalChegada                int,
    idLocalSaida                  int,
    IDMETA                        int,
    IDMETAGERENTE                 int,
    IDMOEDA                       int,
    IDMOEDACOB                    int,
    IDMOEDANET                    int,
    IDMOEDAPREPAGTO               int,
    idMotorista                   int,
    IDOCUPACAO                    int,
    IDPACOTE_ITEM                 varchar(255),
    idPacoteItem                  int,
    IDPRESTADOR                   int,
    IDREGIME                      int,
    idReserva                     int,
    IDSEQITENS                    int,
    IDSERVICO                     int,
    IDSTATUSSERVICO               int,
    IDTARIFASERVICO               int,
    IDTIPOAPARTAMENTO             int,
    idTipoTransfer                int,
    idtipovenda                   int,
    idTranporteChegada            int,
    idTranporteSaida              int,
    IDUNIDADE                     int,
    idUsuario                     int,
    idUsuarioImpressao            int,
    IDVEICULO                     int,
    IDVENDA                       int,
    IDVENDARELACIONADA            int,
    AEROPORTOCHEGADA              varchar(255),
    AEROPORTOSAIDA                varchar(255),
    BASECOMISSAO                  decimal(18,2) DEFAULT 0,
    BASECOMISSAOMO                decimal(18,2) DEFAULT 0,
    DATAAPRESENTACAO              datetime,
    DDATAEMISSAOITEM              datetime,
    DDATAENVIO_ROOM               datetime,
    DDATAIN                       datetime,
    DDATAOUT                      datetime,
    DDATAPREPAGTO                 datetime,
    DDATARESERVA                  datetime,
    DSAUTORIZACAO                 varchar(255),
    DSCIAIN                       varchar(255),
    DSCIAOUT                      varchar(255),
    DSCIDADEPRESTADOR             varchar(255),
    DSCONEXOES                    varchar(255),
    dsdecolar                     varchar(255),
    DSDESCRICAO1                  varchar(max),
    DSDESCRICAO2                  varchar(max),
    DSDESCRICAO3                  varchar(max),
    DSDESCRICAO4                  varchar(max),
    DSDESCRICAOAPARTAMENTO        varchar(max),
    DSDESTINO1                    varchar(255),
    DSDESTINO2                    varchar(255),
    DSDESTINO3                    varchar(255),
    DSDESTINO4                    varchar(255),
    DSDESTINOHOTEL                varchar(255),
    DSDESTINOS                    varchar(255),
    DSFILECLIENTE                 varchar(255),
    DSHORAIN                      varchar(255),
    DSHORAOUT                     varchar(255),
    DSLOCALIZADORHOTEL            varchar(255),
    DSNOMEPRESTADOR               varchar(255),
    DSOBSINTERNA                  varchar(max),
    DSOBSPREPAGAMENTO             varchar(max),
    DSOCUPACAO                    varchar(255),
    DSORDEMCOMPRA                 varchar(255),
    DSORIGEM                      varchar(255),
    DSPESSOACONFIRMOU             varchar(255),
    DSREGIME                      varchar(255),
    DSRESERVA                     varchar(255),
    DSSERVICO                     varchar(255),
    DSTAXABRL                     varchar(255),
    DSTIPOAPARTAMENTO             varchar(255),
    DSTIPOPAX                     varchar(255),
    dsTransporteChegada           varchar(255),
    dsTransporteSaida             varchar(255),
    DSUSUAUTORIZOUDESCONTO        varchar(255),
    DSVOOIN                       varchar(255),
    DSVOOOUT                      varchar(255),
    dthora                        datetime,
    dtHoraImpressao               varchar(255),
    DVENCIMENTOFORNECEDOR         datetime,
    DVENCIMENTOPROMOTOR           datetime,
    flaplicativo                  int,
    FLBLOQUEIODESCONTO            int,
    FLEVENTO                      int,
    FLFREE                        int,
    flGeradaAuto                  int,
    flValido                      int,
    FREE                          int,
    gruposervicos                 varchar(255),
    guid                          varchar(255),
    HORAAPRESENTACAO              varchar(255),
    HORARETORNO                   varchar(max),
    LoteNfe                       varchar(255),
    NADICBONUS                    decimal(18,2) DEFAULT 0,
    NADICBONUSMO                  decimal(18,2) DEFAULT 0,
    NADICBRINDES                  decimal(18,2) DEFAULT 0,
    NADICBRINDESMO                decimal(18,2) DEFAULT 0,
    NADICDESPESA                  decimal(18,2) DEFAULT 0,
    NADICDESPESAMO                decimal(18,2) DEFAULT 0,
    NADICEXTRAS                   decimal(18,2) DEFAULT 0,
    NADICEXTRASCLIENTE            decimal(18,2) DEFAULT 0,
    NADICEXTRASCLIENTEMO          decimal(18,2) DEFAULT 0,
    NADICEXTRASLUCRO              decimal(18,2) DEFAULT 0,
    NADICEXTRASLUCROMO            decimal(18,2) DEFAULT 0,
    NADICEXTRASMO                 decimal(18,2) DEFAULT 0,
    NADICLUCRO                    decimal(18,2) DEFAULT 0,
    NADICLUCROMO                  decimal(18,2) DEFAULT 0,
    NADT                          int,
    NBASECOMISSAO                 decimal(18,2) DEFAULT 0,
    NBASECOMISSAOMO               decimal(18,2) DEFAULT 0,
    NBASEREPASSE                  decimal(18,2) DEFAULT 0,
    NBASEREPASSEMO                decimal(18,2) DEFAULT 0,
    NCAMBIOCLIENTE                decimal(18,6) DEFAULT 0,
    NCAMBIOFORNECEDOR             decimal(18,6) DEFAULT 0,
    NCHD                          int,
    NCOLO                         int DEFAULT 0,
    RED                           int,
    NCOMISSAOBONUSREPASSE         decimal(18,2) DEFAULT 0,
    NCOMISSAOBONUSREPASSEMO       decimal(18,2) DEFAULT 0,
    NCOMISSAOCOMERCIAL            decimal(18,2) DEFAULT 0,
    NCOMISSAOCOMERCIALMO          decimal(18,2) DEFAULT 0,
    NCOMISSAOEMISSOR              decimal(18,2) DEFAULT 0,
    NCOMISSAOEMISSORMO            decimal(18,2) DEFAULT 0,
    NCOMISSAOEMPRESA              decimal(18,2) DEFAULT 0,
    NCOMISSAOEMPRESACOB           decimal(18,2) DEFAULT 0,
    NCOMISSAOEMPRESAMO            decimal(18,2) DEFAULT 0,
    NCOMISSAOGERENTE              decimal(18,2) DEFAULT 0,
    NCOMISSAOGERENTEMO            decimal(18,2) DEFAULT 0,
    NCOMISSAONORMAL               decimal(18,2) DEFAULT 0,
    NCOMISSAONORMALCOB            decimal(18,2) DEFAULT 0,
    NCOMISSAONORMALMO             decimal(18,2) DEFAULT 0,
    NCOMISSAONORMALREPASSE        decimal(18,2) DEFAULT 0,
    NCOMISSAONORMALREPASSEMO      decimal(18,2) DEFAULT 0,
    NCOMISSAOOVER                 decimal(18,2) DEFAULT 0,
    NCOMISSAOOVERCOB              decimal(18,2) DEFAULT 0,
    NCOMISSAOOVERMO               decimal(18,2) DEFAULT 0,
    NCOMISSAOOVERREPASSE          decimal(18,2) DEFAULT 0,
    NCOMISSAOOVERREPASSEMO        decimal(18,2) DEFAULT 0,
    NCOMISSAOPROMOTOR             decimal(18,2) DEFAULT 0,
    NCOMISSAOPROMOTORMO           decimal(18,2) DEFAULT 0,
    NCOMISSAOREMARCREPASSE        decimal(18,2) DEFAULT 0,
    NCOMISSAOREMARCREPASSEMO      decimal(18,2) DEFAULT 0,
    NCOMISSAOREPASSE              decimal(18,2) DEFAULT 0,
    NCOMISSAOREPASSEMO            decimal(18,2) DEFAULT 0,
    NCOTIZACAO                    int,
    NDEFLATOR                     decimal(18,2) DEFAULT 0,
    NDEFLATORREPASSE              decimal(18,2) DEFAULT 0,
    NDIFERENCACAMBIO              decimal(18,2) DEFAULT 0,
    NDIFERENCACAMBIOMO            decimal(18,2) DEFAULT 0,
    NETCLIENTE                    decimal(18,2) DEFAULT 0,
    NETCLIENTEMO                  decimal(18,2) DEFAULT 0,
    nFileCliente                  varchar(255),
    NFLAGCOMISSAOEMISSORCOMERCIAL int,
    NFORMACALCULOCOMERCIAL        varchar(255),
    NFORMACALCULOEMISSOR          varchar(255),
    NFORMACALCULOPROMOTOR         varchar(255),
    NFORMALANCAMENTO              int,
    NFORMAPAGAMENTO               int,
    nlucroteste                   decimal(18,2) DEFAULT 0,
    nlucrotestemo                 decimal(18,2) DEFAULT 0,
    NLUCROVENDA                   decimal(18,2) DEFAULT 0,
    NLUCROVENDAMO                 decimal(18,2) DEFAULT 0,
    NMARKUP                       decimal(18,2) DEFAULT 0,
    NMIDADE                       int DEFAULT 0,
    NNOITES                       int,
    nNotaFiscal                   int,
    NNRQUARTOS                    int,
    NNUMEROAPARTAMENTO            int,
    NNUMERONOTACLIENTE            int,
    NOUTRASTAXAS                  decimal(18,2) DEFAULT 0,
    NOUTRASTAXASCOB               decimal(18,2) DEFAULT 0,
    NOUTRASTAXASMO                decimal(18,2) DEFAULT 0,
    novolucro                     decimal(18,2) DEFAULT 0,
    novolucroMO                   decimal(18,2) DEFAULT 0,
    novonet                       decimal(18,2) DEFAULT 0,
    NPAGOCCCREDITO                decimal(18,2) DEFAULT 0,
    NPAGOCCCREDITOMO              decimal(18,2) DEFAULT 0,
    NPAGODIRETO                   decimal(18,2) DEFAULT 0,
    NPAGODIRETOCOB                decimal(18,2) DEFAULT 0,
    NPAGODIRETOMO                 decimal(18,2) DEFAULT 0,
    NPAGOOUTROS                   decimal(18,2) DEFAULT 0,
    NPAGOOUTROSMO                 decimal(18,2) DEFAULT 0,
    NPAX                          int,
    NPERCOMERCIAL                 decimal(18,4) DEFAULT 0,
    NPERCOMISSAO                  decimal(18,4) DEFAULT 0,
    NPERCOMISSAOEMISSOR           decimal(18,4) DEFAULT 0,
    NPERCOMISSAOGUIA              decimal(18,4) DEFAULT 0,
    NPERCOMISSAOREPASSE           decimal(18,4) DEFAULT 0,
    NPERCOMISSAOTRANSPORTE        decimal(18,4) DEFAULT 0,
    NPERDESCONTO                  decimal(18,4) DEFAULT 0,
    NPEREMISSOR                   decimal(18,4) DEFAULT 0,
    NPERGERENTE                   decimal(18,4) DEFAULT 0,
    NPERIRRF                      decimal(18,4) DEFAULT 0,
    NPERNETPORTAL                 decimal(18,4) DEFAULT 0,
    NPERORIGINAL                  decimal(18,4) DEFAULT 0,
    NPEROVER                      decimal(18,4) DEFAULT 0,
    NPEROVER2                     decimal(18,4) DEFAULT 0,
    NPEROVERREPASSE               decimal(18,4) DEFAULT 0,
    NPEROVERREPASSE2              decimal(18,4) DEFAULT 0,
    NPERPROMOTOR                  decimal(18,4) DEFAULT 0,
    NPERTAXACCCF                  decimal(18,4) DEFAULT 0,
    NPREPAGAMENTO                 decimal(18,2) DEFAULT 0,
    NQUANTIDADE                   int,
    NRAV                          decimal(18,2) DEFAULT 0,
    NRAVMO                        decimal(18,2) DEFAULT 0,
    NSEGUROS                      decimal(18,2) DEFAULT 0,
    NSEGUROSCOB                   decimal(18,2) DEFAULT 0,
    NSEGUROSMO                    decimal(18,2) DEFAULT 0,
    NSTATUSFORNECEDOR             int,
    NSTATUSFORNECEDORCOMISSAO     int,
    NTARIFA                       decimal(18,2) DEFAULT 0,
    NTARIFAADT                    decimal(18,2) DEFAULT 0,
    NTARIFAADTMO                  decimal(18,2) DEFAULT 0,
    NTARIFACHD                    decimal(18,2) DEFAULT 0,
    NTARIFACHDMO                  decimal(18,2) DEFAULT 0,
    NTARIFACOB                    decimal(18,2) DEFAULT 0,
    NTARIFACOLO                   decimal(18,2) DEFAULT 0,
    NTARIFACOLOMO                 decimal(18,2) DEFAULT 0,
    NTARIFAMIDADE                 decimal(18,2) DEFAULT 0,
    NTARIFAMIDADEMO               decimal(18,2) DEFAULT 0,
    NTARIFARED                    decimal(18,2) DEFAULT 0,
    NTARIFAREDMO                  decimal(18,2) DEFAULT 0,
    NTARIFAMO                     decimal(18,2) DEFAULT 0,
    NTARIFANET                    decimal(18,2) DEFAULT 0,
    NTARIFANETADT                 decimal(18,2) DEFAULT 0,
    NTARIFANETADTBASE             decimal(18,2) DEFAULT 0,
    NTARIFANETADTBASEMO           decimal(18,2) DEFAULT 0,
    NTARIFANETADTMO               decimal(18,2) DEFAULT 0,
    NTARIFANETCHD                 decimal(18,2) DEFAULT 0,
    NTARIFANETCHDBASE             decimal(18,2) DEFAULT 0,
    NTARIFANETCHDBASEMO           decimal(18,2) DEFAULT 0,
    NTARIFANETCHDMO               decimal(18,2) DEFAULT 0,
    NTARIFANETCOB                 decimal(18,2) DEFAULT 0,
    NTARIFANETCOLO                decimal(18,2) DEFAULT 0,
    NTARIFANETCOLOBASE            decimal(18,2) DEFAULT 0,
    NTARIFANETCOLOBASEMO          decimal(18,2) DEFAULT 0,
    NTARIFANETCOLOMO              decimal(18,2) DEFAULT 0,
    NTARIFANETFREE                decimal(18,2) DEFAULT 0,
    NTARIFANETFREEMO              decimal(18,2) DEFAULT 0,
    NTARIFANETREDBASE             decimal(18,2) DEFAULT 0,
    NTARIFANETMIBASE              decimal(18,2) DEFAULT 0,
    NTARIFANETREDBASEMO           decimal(18,2) DEFAULT 0,
    NTARIFANETMIBASEMO            decimal(18,2) DEFAULT 0,
    NTARIFANETRED                 decimal(18,2) DEFAULT 0,
    NTARIFANETMIDADE              decimal(18,2) DEFAULT 0,
    NTARIFANETREDMO               decimal(18,2) DEFAULT 0,
    NTARIFANETMIDADEMO            decimal(18,2) DEFAULT 0,
    NTARIFANETMO                  decimal(18,2) DEFAULT 0,
    NTAXAANTECCCEMPRESA           decimal(18,2) DEFAULT 0,
    NTAXAANTECCCEMPRESAMO         decimal(18,2) DEFAULT 0,
    NTAXACCCF                     decimal(18,2) DEFAULT 0,
    NTAXACCCFCOB                  decimal(18,2) DEFAULT 0,
    NTAXACCCFMO                   decimal(18,2) DEFAULT 0,
    NTAXACCEMPRESA                decimal(18,2) DEFAULT 0,
    NTAXACCEMPRESAMO              decimal(18,2) DEFAULT 0,
    NTAXADU                       decimal(18,2) DEFAULT 0,
    NTAXADUCOB                    decimal(18,2) DEFAULT 0,
    NTAXADUMO                     decimal(18,2) DEFAULT 0,
    NTAXAEMBARQUE                 decimal(18,2) DEFAULT 0,
    NTAXAEMBARQUECOB              decimal(18,2) DEFAULT 0,
    NTAXAEMBARQUEMO               decimal(18,2) DEFAULT 0,
    NTOTALACRESCIMO               decimal(18,2) DEFAULT 0,
    NTOTALACRESCIMOMO             decimal(18,2) DEFAULT 0,
    NTOTALDESCONTO                decimal(18,2) DEFAULT 0,
    NTOTALDESCONTOMO              decimal(18,2) DEFAULT 0,
    NTOTALDESCONTOS               decimal(18,2) DEFAULT 0,
    NTOTALDESCONTOSMO             decimal(18,2) DEFAULT 0,
    NTOTALITEM                    decimal(18,2) DEFAULT 0,
    NTOTALITEMMO                  decimal(18,2) DEFAULT 0,
    NTOTALNET                     decimal(18,2) DEFAULT 0,
    ntotalnet_confere             decimal(18,2) DEFAULT 0,
    NTOTALNETCOB                  decimal(18,2) DEFAULT 0,
    NTOTALNETCOMISSAOMO           decimal(18,2) DEFAULT 0,
    NTOTALNETMO                   decimal(18,2) DEFAULT 0,
    NTOTALREPASSE                 decimal(18,2) DEFAULT 0,
    NTOTALREPASSEMO               decimal(18,2) DEFAULT 0,
    NVALORDESCONTO                decimal(18,2) DEFAULT 0,
    NVALORDESCONTOAUTORIZADO      decimal(18,2) DEFAULT 0,
    NVALORDESCONTOMO              decimal(18,2) DEFAULT 0,
    NVALORIRRF                    decimal(18,2) DEFAULT 0,
    NVALORIRRFMO                  decimal(18,2) DEFAULT 0,
    NVALORPREPAGTO                decimal(18,2) DEFAULT 0,
    NVALORPREPAGTOCOB             decimal(18,2) DEFAULT 0,
    OCUPACAO                      varchar(255),
    ondegravou                    varchar(255),
    ondegravouitem                varchar(255),
    Operacao                      varchar(255),
    ORIGEM                        varchar(255),
    PERMETA                       decimal(18,4) DEFAULT 0,
    PERMETAGERENTE                decimal(18,4) DEFAULT 0,
    qrCode                        varchar(max),
    QTDADTACRESCIMO               int,
    QTDADTDESCONTO                int,
    QTDCHDACRESCIMO               int,
    QTDCHDDESCONTO                int,
    QTDCOLOACRESCIMO              int,
    QTDCOLODESCONTO               int,
    QTDMIACRESCIMO                int,
    QTDMIDESCONTO                 int,
    reserva                       varchar(255),
    TIPOVENDA                     varchar(255),
    TPCONTAREEMBOLSO              int,
    VLADTACRESCIMO                decimal(18,2) DEFAULT 0,
    VLADTACRESCIMOMO              decimal(18,2) DEFAULT 0,
    VLADTDESCONTO                 decimal(18,2) DEFAULT 0,
    VLADTDESCONTOMO               decimal(18,2) DEFAULT 0,
    VLADULTOVENDABASEMO           decimal(18,2) DEFAULT 0,
    VLCHDACRESCIMO                decimal(18,2) DEFAULT 0,
    VLCHDACRESCIMOMO              decimal(18,2) DEFAULT 0,
    VLCHDDESCONTO                 decimal(18,2) DEFAULT 0,
    VLCHDDESCONTOMO               decimal(18,2) DEFAULT 0,
    VLCHDVENDABASEMO              decimal(18,2) DEFAULT 0,
    VLCOLOACRESCIMO               decimal(18,2) DEFAULT 0,
    VLCOLOACRESCIMOMO             decimal(18,2) DEFAULT 0,
    VLCOLODESCONTO                decimal(18,2) DEFAULT 0,
    VLCOLODESCONTOMO              decimal(18,2) DEFAULT 0,
    VLESTACIONAMENTO              decimal(18,2) DEFAULT 0,
    VLESTACIONAMENTOMO            decimal(18,2) DEFAULT 0,
    VLGUIA                        decimal(18,2) DEFAULT 0,
    VLGUIAMO                      decimal(18,2) DEFAULT 0,
    VLINFVENDABASEMO              decimal(18,2) DEFAULT 0,
    VLMIACRESCIMO                 decimal(18,2) DEFAULT 0,
    VLMIACRESCIMOMO               decimal(18,2) DEFAULT 0,
    VLMIDESCONTO                  decimal(18,2) DEFAULT 0,
    VLMIDESCONTOMO                decimal(18,2) DEFAULT 0,
    VLNETADTDESCONTO              decimal(18,2) DEFAULT 0,
    VLREDDESCONTO                 decimal(18,2) DEFAULT 0,
    VLREDDESCONTOMO               decimal(18,2) DEFAULT 0,
    VLNETADTDESCONTOBASE          decimal(18,2) DEFAULT 0,
    VLNETADTDESCONTOBASEMO        decimal(18,2) DEFAULT 0,
    VLNETADTDESCONTOMO            decimal(18,2) DEFAULT 0,
    VLNETCHDDESCONTO              decimal(18,2) DEFAULT 0,
    VLNETCHDDESCONTOBASE          decimal(18,2) DEFAULT 0,
    VLNETCHDDESCONTOBASEMO        decimal(18,2) DEFAULT 0,
    VLNETCHDDESCONTOMO            decimal(18,2) DEFAULT 0,
    VLNETCOLODESCONTO             decimal(18,2) DEFAULT 0,
    VLNETCOLODESCONTOBASE         decimal(18,2) DEFAULT 0,
    VLNETCOLODESCONTOBASEMO       decimal(18,2) DEFAULT 0,
    VLNETCOLODESCONTOMO           decimal(18,2) DEFAULT 0,
    VLNETMIDESCONTO               decimal(18,2) DEFAULT 0,
    VLNETMIDESCONTOBASE           decimal(18,2) DEFAULT 0,
    VLNETMIDESCONTOBASEMO         decimal(18,2) DEFAULT 0,
    VLNETMIDESCONTOMO             decimal(18,2) DEFAULT 0,
    VLREDVENDABASEMO              decimal(18,2) DEFAULT 0,
    VLSENIORVENDABASEMO           decimal(18,2) DEFAULT 0,
    voucherValidado               int DEFAULT 0,
    idProdutoAfiliados            int,
    idReservaAfiliados            int,
    PROCESSADA                    int,
    CAPACIDADETOTAL               int,
    tipoEntradaADT                varchar(255),
    tipoEntradaCHD                varchar(255),
    tipoEntradaINF                varchar(255),
    tipoEntradaRED                varchar(255),
    tipoEntradaSNR                varchar(255),
    tipoEntradaFREE               varchar(255),
    justificativaADT              varchar(max),
    justificativaCHD              varchar(max),
    justificativaFREE             varchar(max),
    justificativaINF              varchar(max),
    justificativaRED              varchar(max),
    justificativaSNR              varchar(max),
    NTAXAPROVISAO                 decimal(18,2) DEFAULT 0,
    NTAXAPROVISAOMO               decimal(18,2) DEFAULT 0,
    IDCOMERCIALITEM               int,
    IDPROMOTORITEM                int,
    NIMPORTADORVENDA              varchar(255),
    VLPARADA                      decimal(18,2) DEFAULT 0,
    VLPARADAMO                    decimal(18,2) DEFAULT 0,
    VLRESGATE                     decimal(18,2) DEFAULT 0,
    VLRESGATEMO                   decimal(18,2) DEFAULT 0,
    IDTIPOTARIFARIO               int,
    TIPOITEM                      int,
    dataValidacao                 datetime,
    DescritivoVoucher             varchar(max),
    DPRAZOCANCELAMENTO            datetime,
    DSPOLICITACANCELAMENTO        varchar(max),
    flcancelado                   int,
    IDFATCOMISSAOCANCELADA        int,
    NCOMISSAOEMISSORCANCELADA     decimal(18,2) DEFAULT 0,
    NCOMISSAOEMISSORCANCELADAMO   decimal(18,2) DEFAULT 0,
    nImportadorTurpag             varchar(255),
    NPERIOF                       decimal(18,4) DEFAULT 0,
    NTAXACREDITOS                 decimal(18,2) DEFAULT 0,
    NTAXACREDITOSMO               decimal(18,2) DEFAULT 0,
    NVALORIOF                     decimal(18,2) DEFAULT 0,
    NVALORIOFMO                   decimal(18,2) DEFAULT 0,
    situacao                      varchar(255),
    TAXAMARKUP                    decimal(18,4) DEFAULT 0
)
GO

CREATE TABLE vendaitensleads (
    DATAAPRESENTACAO   datetime,
    ddatain            datetime,
    DDATAOUT           datetime,
    DDATARESERVA       datetime,
    DSFILECLIENTE      varchar(255),
    DSLOCALIZADORHOTEL varchar(255),
    DSRESERVA          varchar(255),
    dtHoraImpressao    datetime,
    FREE               int,
    idEmissorItem      int,
    IDFORNECEDOR       int,
    IDITEM             int,
    IDLEADSPDV         int,
    IDSEQITENS         int,
    IDSERVICO          int,
    idUsuarioImpressao int,
    idVenda            int,
    NADT               int,
    NCAMBIOFORNECEDOR  decimal(18,6),
    NCHD               int,
    NCOLO              int,
    NCOMISSAOEMPRESAMO decimal(18,2),
    nImportadorTurpag  varchar(255),
    nimportadorvenda   varchar(255),
    NMIDADE            int,
    NOUTRASTAXASMO     decimal(18,2),
    NSEGUROSMO         decimal(18,2),
    NTARIFA            decimal(18,2),
    NTARIFAMO          decimal(18,2),
    NTAXADUMO          decimal(18,2),
    NTAXAEMBARQUEMO    decimal(18,2),
    NTOTALITEM         decimal(18,2),
    NTOTALNETMO        decimal(18,2),
    ORIGEM             varchar(255),
    QTDADTDESCONTO     int,
    QTDCHDDESCONTO     int,
    QTDCOLODESCONTO    int,
    QTDMIDESCONTO      int,
    VLADTDESCONTO      decimal(18,2),
    VLCHDDESCONTO      decimal(18,2),
    VLCOLODESCONTO     decimal(18,2),
    VLMIDESCONTO       decimal(18,2)
)
GO

CREATE TABLE vendames (
    codVenda                int IDENTITY(1,1) PRIMARY KEY,
    idVenda                 int NOT NULL,
    idAgente                int,
    idbanco                 int,
    idCartaoTerceiro        int,
    idCentroCusto           int,
    idchegadaitem           int,
    idCliente               int,
    idComercial             int,
    idEmissor               int,
    idEmpresa               int,
    idfinanceira            int,
    idHotel                 int,
    idIdioma                int,
    idLancamentoItem        int,
    idLocalChegada          int,
    idLocalSaida            int,
    idMoeda                 int,
    IdPacote                int,
    idPromotor              int,
    idsaidaitem             int,
    idTipoQuarto            int,
    idTipoReserva           int,
    idTipoTurismo           int,
    idTransporteChegada     int,
    idTransporteSaida       int,
    aeroportoChegadaVenda   varchar(255),
    aeroportoSaidaVenda     varchar(255),
    dDataChegada            datetime,
    dDataConferenciaFP      datetime,
    dPrimeiroProcessamento  datetime,
    dDataContabil           datetime,
    dDataEmissao            datetime,
    dDataPagamentoEmissor   datetime,
    dDataSaida              datetime,
    dsAlterou               varchar(255),
    dsAutorizouPrejuizo     varchar(255),
    dsCobrarTaxaCliente     varchar(255),
    dsGerouRecibo           varchar(255),
    dsHoraChegada           varchar(255),
    dsHoraSaida             varchar(255),
    dsIncluiu               varchar(255),
    dsliberadaalteracao     varchar(255),
    dsLiberouCredito        varchar(255),
    dsNomePax               varchar(255),
    dsObsCredito            varchar(max),
    dsObservacoes1          varchar(max),
    dsObservacoes2          varchar(max),
    dsObservacoes3          varchar(max),
    dsSolicitante           varchar(255),
    dsEmailSolicitante      varchar(255),
    dsTransporteChegada     varchar(255),
    dsTransporteSaida       varchar(255),
    dsUsuarioConferioFP     varchar(255),
    dVencimentoRepasse      datetime,
    dVencimentoUnico        datetime,
    flImportado             int,
    nAdt                    int,
    nCambio                 decimal(18,6),
    nCambioCartao           decimal(18,6),
    nCambioDinheiro         decimal(18,6),
    nChd                    int,
    nColo                   int,
    RED                     int,
    nContaRecDinheiro       int,
    nCreditoAutorizado      decimal(18,2),
    nDescontoAutorizado     decimal(18,2),
    nFileCliente            varchar(255),
    NIMPORTADORVENDA        int,
    nMidade                 int,
    nNotaFiscal             int,
    nNumeroNF               int,
    nPagoCartaoCccf         decimal(18,2),
    nPagoCartaoLoja         decimal(18,2),
    nPagoCartaoLojaMo       decimal(18,2),
    nPagoChequesPre         decimal(18,2),
    nPagoCreditoLoja        decimal(18,2),
    nPagoDinheiro           decimal(18,2),
    nPagoDinheiroMoeda      decimal(18,2),
    nPagoFinanceira         decimal(18,2),
    nParcelasCartaoTerceiro int,
    nparcelasCredLoja       int,
    nPerAntecVenda          decimal(18,4),
    nProcessaPrejuizo       int,
    nrfatura                int,
    nrfaturabonus           int,
    nSistema                int,
    nsituaca_bkp            int,
    nSituacao               int,
    nSituacaoProcessada     int,
    nTotalAntecCCEmpresa    decimal(18,2),
    nTotaldaVenda           decimal(18,2),
    nTotalTaxasCCEmpresa    decimal(18,2),
    nValorImposto           decimal(18,2),
    nValorIRRF              decimal(18,2),
    nValorNetQuarto         decimal(18,2),
    nValorQuarto            decimal(18,2),
    nQtdeQuartos            int,
    nValorRepasse           decimal(18,2),
    vPortalImportador       varchar(255),
    TOTALEXTRA              decimal(18,2),
    nDiaVencimento          int,
    idUsuario               int,
    dtHora                  datetime,
    FREE                    int,
    nPerImposto             decimal(18,4),
    nPerDesconto            decimal(18,4),
    nPerMarkup              decimal(18,4),
    nPerRepasse             decimal(18,4),
    vlValorPacote           decimal(18,2),
    idOcupacaoPacote        int,
    idOcupacaoQuartos       int,
    idTipoQuartoPacote      int,
    idMoedaPacote           int,
    dsOpcaoPacote           varchar(255),
    flprospectar            int,
    idLeadsPdvGeral         int,
    dsemail                 varchar(255),
    contrato                int,
    pagamentoId             int,
    statusContrato          varchar(255),
    FLRECEPTIVO             int,
    flLiberarComissao       int,
    referenciaContato       varchar(255),
    FLREPASSERETICO         int,
    idDealBitrix            int,
    idContatoBitrix         int,
    DDI                     varchar(255),
    TotalPortal             decimal(18,2),
    DiferencaVenda          decimal(18,2),
    DifFaturamento          decimal(18,2),
    flTipoVendaPacote       int,
    dDataCancelamento       datetime,
    Desconto                decimal(18,2),
    faturatemporaria        varchar(255),
    justificativaDesconto   varchar(max),
    percentualDesconto      decimal(18,4),
    pessoascomissionadas    varchar(255),
    TotalVenda              varchar(255),
    usuariodesconto         varchar(255),
    vencimentoExtra         varchar(255)
)
GO

CREATE TABLE vendapax (
    idVendaPax                int IDENTITY(1,1) PRIMARY KEY,
    dDataCompraMoeda          datetime,
    dDataConferencia          datetime,
    dDatain                   datetime,
    ddataout                  datetime,
    dDataVencimento           datetime,
    dNascimento               datetime,
    dsAcompanhante            varchar(255),
    dsBilheteLocFinal         varchar(255),
    dsBilheteLocInicial       varchar(255),
    dsDocumento               varchar(255),
    dsEmail                   varchar(255),
    dsfaturaconferencia       varchar(255),
    dsFaturaFornecedor        varchar(255),
    dsLocalizador             varchar(255),
    dsNome                    varchar(255),
    dsSobrenome               varchar(255),
    dssolicitoureembolso      varchar(255),
    dsTelefone                varchar(255),
    dsTipoPassagem            varchar(255),
    dsTipoPax                 varchar(255),
    dtPagamento               datetime,
    EntradaEvento             varchar(255),
    idcontafatura             int,
    idcontafaturacomissao     int,
    idFatAgrupada             int,
    idFatAgrupadaComissao     int,
    IDITEM                    int,
    idPaxReceptivo            int,
    idSeqItens                int,
    idSeqPax                  int,
    idusuarioconferiu         int,
    idVenda                   int,
    idVendaPaxOriginal        int,
    LoteNfe                   varchar(255),
    nCambioBaixado            decimal(18,6),
    nCambioComprado           decimal(18,6),
    nControleQuarto           int,
    nimportadorvenda          varchar(255),
    nStatusFornecedor         int,
    nStatusFornecedorComissao int,
    tipoPaxAnterior           varchar(255),
    VLPAGOCOB                 decimal(18,2),
    VLPAGOCOMISSAOCOB         decimal(18,2),
    VLPARCIALCOB              decimal(18,2),
    idusuariodesconferiu      int
)
GO

CREATE TABLE ws (
    client_id     varchar(255),
    CodigoAcesso  varchar(255),
    codintegrador varchar(255),
    dssenha       varchar(255),
    dssigla       varchar(255),
    dsurl         varchar(max),
    dsurl2        varchar(max),
    dsuser        varchar(255),
    dsws          varchar(255),
    flativo       int,
    Token         varchar(max)
)
GO

-- Passengers not yet settled with the supplier (neither the fare nor the commission status set).
CREATE VIEW vendapax_abertas AS
SELECT idVendaPax, idVenda, idSeqItens, idSeqPax, IDITEM, dsNome, dsSobrenome, dsTipoPassagem, dsBilheteLocInicial,
       dsfaturaconferencia, dsFaturaFornecedor, dDataConferencia, dtPagamento, idusuarioconferiu, idusuariodesconferiu,
       ISNULL(nStatusFornecedor, 0) AS nStatusFornecedor, ISNULL(nStatusFornecedorComissao, 0) AS nStatusFornecedorComissao,
       CAST(NULL AS decimal(18,2)) AS nvalor, VLPARCIALCOB, VLPAGOCOB, VLPAGOCOMISSAOCOB
FROM vendapax
WHERE ISNULL(nStatusFornecedor, 0) = 0 AND ISNULL(nStatusFornecedorComissao, 0) = 0
GO
