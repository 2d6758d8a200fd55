/*
 * Reads and updates sale items in VendaItens and their sale headers in vendames, using the query
 * helpers and parameter list that cGeradorSql provides. Each query method first adds its named
 * parameters with addParametro and then runs one statement, so adding and executing belong
 * together on the same instance. A transaction passed to the constructor sets the instance's
 * transaction and connection, so its commands can join a caller's open transaction. Besides lists
 * and counts, the class computes item sequences and keeps a sale's approval state in step with
 * discount-blocked items. It also records store-credit decisions, computes profit and provisions
 * from item values, and matches imported booking locators against existing items.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Items of the sales (VendaItens): the lists, counts, sequences and approvals that
    /// cVendaItensReceptivo hands on to this class, and the item export of the API.
    /// </summary>
    public class cVendaItensEmissivo : cGeradorSql
    {
        public cVendaItensEmissivo() : base("VendaItens", null, "")
        {
        }

        /// <summary>
        /// Taking the transaction and its connection lets this instance's commands run inside the
        /// caller's open transaction; a null transaction leaves the base class's own connection in
        /// place.
        /// </summary>
        public cVendaItensEmissivo(SqlTransaction ttransacao) : base("VendaItens")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Item columns as typed properties; getMoedaItem reads IDMOEDA, and CalculaLucroVendaItem
        /// reads many of these on the item it is given, together with the few declared at the end
        /// of the class.
        /// </summary>
        public DateTime DATAAPRESENTACAO { get; set; }
        public DateTime DDATAEMISSAOITEM { get; set; }
        public DateTime? DDATAIN { get; set; }
        public DateTime? DDATAOUT { get; set; }
        public DateTime DDATARESERVA { get; set; }
        public string DSLOCALIZADORHOTEL { get; set; }
        public DateTime DVENCIMENTOFORNECEDOR { get; set; }
        public int FREE { get; set; }
        [Atributo(IsFk = true)]
        public int IDCATEGORIACOMISSAO { get; set; }
        [Atributo(IsFk = true)]
        public int IDFATCOMISSAO { get; set; }
        [Atributo(IsFk = true)]
        public int IDFORNECEDOR { get; set; }
        [Atributo(IsPk = true)]
        public int IDITEM { get; set; }
        [Atributo(IsFk = true)]
        public int IDMOEDA { get; set; }
        [Atributo(IsFk = true)]
        public int IDSEQITENS { get; set; }
        [Atributo(IsFk = true)]
        public int IDSERVICO { get; set; }
        [Atributo(IsFk = true)]
        public int IDTARIFASERVICO { get; set; }
        [Atributo(IsFk = true)]
        public int IDVENDA { get; set; }
        public decimal NADICEXTRASLUCROMO { get; set; }
        public decimal NADICLUCROMO { get; set; }
        public int NADT { get; set; }
        public decimal NCAMBIOCLIENTE { get; set; }
        public decimal NCAMBIOFORNECEDOR { get; set; }
        public int NCHD { get; set; }
        public int NCOLO { get; set; }
        public decimal NCOMISSAOEMISSOR { get; set; }
        public decimal NCOMISSAOEMISSORMO { get; set; }
        public decimal NCOMISSAOEMPRESA { get; set; }
        public decimal NCOMISSAOEMPRESAMO { get; set; }
        public decimal NCOMISSAONORMAL { get; set; }
        public decimal NCOMISSAONORMALMO { get; set; }
        public decimal NCOMISSAONORMALREPASSEMO { get; set; }
        public decimal NCOMISSAOOVER { get; set; }
        public decimal NCOMISSAOOVERMO { get; set; }
        public decimal NCOMISSAOOVERREPASSEMO { get; set; }
        public decimal NCOMISSAOPROMOTOR { get; set; }
        public decimal NCOMISSAOPROMOTORMO { get; set; }
        public decimal NCOMISSAOREPASSE { get; set; }
        public decimal NDIFERENCACAMBIOMO { get; set; }
        public int NFORMALANCAMENTO { get; set; }
        public string NIMPORTADORVENDA { get; set; }
        public decimal NLUCROVENDA { get; set; }
        public decimal NLUCROVENDAMO { get; set; }
        public decimal NMARKUP { get; set; }
        public int NMIDADE { get; set; }
        public int NNOITES { get; set; }
        public decimal NOUTRASTAXAS { get; set; }
        public decimal NOUTRASTAXASMO { get; set; }
        public decimal NPAGODIRETO { get; set; }
        public decimal NPAGODIRETOMO { get; set; }
        public decimal NPAGOOUTROS { get; set; }
        public decimal NPAGOOUTROSMO { get; set; }
        public int NPAX { get; set; }
        public decimal NPEREMISSOR { get; set; }
        public int NQUANTIDADE { get; set; }
        public decimal NSEGUROS { get; set; }
        public decimal NSEGUROSMO { get; set; }
        public decimal NTARIFA { get; set; }
        public decimal NTARIFAMO { get; set; }
        public decimal NTARIFANET { get; set; }
        public decimal NTARIFANETADTBASE { get; set; }
        public decimal NTARIFANETCHDBASE { get; set; }
        public decimal NTARIFANETCOLOBASE { get; set; }
        public decimal NTARIFANETMIBASE { get; set; }
        public decimal NTARIFANETMO { get; set; }
        public decimal NTARIFANETREDBASE { get; set; }
        public decimal NTAXAANTECCCEMPRESA { get; set; }
        public decimal NTAXAANTECCCEMPRESAMO { get; set; }
        public decimal NTAXACCCF { get; set; }
        public decimal NTAXACCCFMO { get; set; }
        public decimal NTAXACCEMPRESA { get; set; }
        public decimal NTAXACCEMPRESAMO { get; set; }
        public decimal NTAXADU { get; set; }
        public decimal NTAXADUMO { get; set; }
        public decimal NTAXAEMBARQUE { get; set; }
        public decimal NTAXAEMBARQUEMO { get; set; }
        public decimal NTAXAPROVISAO { get; set; }
        public decimal NTAXAPROVISAOMO { get; set; }
        public decimal NTOTALITEM { get; set; }
        public decimal NTOTALITEMMO { get; set; }
        public decimal NTOTALNET { get; set; }
        public decimal NTOTALNETMO { get; set; }
        public decimal NVALORDESCONTO { get; set; }
        public decimal NVALORDESCONTOMO { get; set; }
        public int RED { get; set; }
        public string TIPOVENDA { get; set; }
        public decimal VLESTACIONAMENTO { get; set; }
        public decimal VLESTACIONAMENTOMO { get; set; }
        public decimal VLGUIA { get; set; }
        public decimal VLGUIAMO { get; set; }
        public decimal VLPARADA { get; set; }
        public decimal VLRESGATE { get; set; }
        [Atributo(IsFk = true)]
        public int idEmissorItem { get; set; }
        public string ondegravouitem { get; set; }
        public decimal NTAXACREDITOSMO { get; set; }

        /// <summary>
        /// The items of one sale, in sequence order, with NULLs as 0 or "" (dates stay NULL).
        /// </summary>
        public List<Dictionary<string, dynamic>> getVendaItensAPI(int idVenda, bool fechaConexao)
        {
            // ISNULL turns missing numbers into 0 and missing text into '', so to the caller a
            // NULL and a stored zero look the same; the date columns stay NULL, so an unset date
            // is not mistaken for a real one. Several columns here, such as IDPRESTADOR or the COB
            // values, have no property on this class and reach the caller only through the
            // dictionaries.
            string sql = @"
                SELECT
                        ISNULL(vi.IDITEM, 0) IDITEM,
                        ISNULL(vi.IDVENDA, 0) IDVENDA,
                        ISNULL(vi.IDSEQITENS, 0) IDSEQITENS,
                        ISNULL(vi.DSLOCALIZADORHOTEL, '') DSLOCALIZADORHOTEL,
                        vi.DDATAEMISSAOITEM DDATAEMISSAOITEM,
                        vi.DVENCIMENTOFORNECEDOR DVENCIMENTOFORNECEDOR,
                        ISNULL(vi.IDSERVICO, 0) IDSERVICO,
                        ISNULL(vi.IDFORNECEDOR, 0) IDFORNECEDOR,
                        ISNULL(vi.IDPRESTADOR, 0) IDPRESTADOR,
                        ISNULL(vi.DSNOMEPRESTADOR, '') DSNOMEPRESTADOR,
                        ISNULL(vi.DSDESTINOHOTEL, '') DSDESTINOHOTEL,
                        ISNULL(vi.DSCIDADEPRESTADOR, '') DSCIDADEPRESTADOR,
                        vi.DDATAIN DDATAIN,
                        vi.DDATAOUT DDATAOUT,
                        ISNULL(vi.DSTIPOAPARTAMENTO, '') DSTIPOAPARTAMENTO,
                        ISNULL(vi.DSDESCRICAO1, '') DSDESCRICAO1,
                        ISNULL(vi.DSDESTINOS, '') DSDESTINOS,
                        ISNULL(vi.DSORIGEM, '') DSORIGEM,
                        ISNULL(vi.NNOITES, 0) NNOITES,
                        ISNULL(vi.DSREGIME, '') DSREGIME,
                        ISNULL(vi.NADT, 0) NADT,
                        ISNULL(vi.NCHD, 0) NCHD,
                        ISNULL(vi.NPAX, 0) NPAX,
                        ISNULL(vi.NQUANTIDADE, 0) NQUANTIDADE,
                        ISNULL(vi.DSTAXABRL, '') DSTAXABRL,
                        ISNULL(vi.IDMOEDA, 0) IDMOEDA,
                        ISNULL(vi.NADICLUCRO, 0) NADICLUCRO,
                        ISNULL(vi.NADICLUCROMO, 0) NADICLUCROMO,
                        ISNULL(vi.NTARIFA, 0) NTARIFA,
                        ISNULL(vi.NTARIFAMO, 0) NTARIFAMO,
                        ISNULL(vi.NTARIFANET, 0) NTARIFANET,
                        ISNULL(vi.NTARIFANETMO, 0) NTARIFANETMO,
                        ISNULL(vi.NTAXAEMBARQUE, 0) NTAXAEMBARQUE,
                        ISNULL(vi.NTAXAEMBARQUEMO, 0) NTAXAEMBARQUEMO,
                        ISNULL(vi.NCOMISSAOOVERREPASSE, 0) NCOMISSAOOVERREPASSE,
                        ISNULL(vi.NCOMISSAOOVERREPASSEMO, 0) NCOMISSAOOVERREPASSEMO,
                        ISNULL(vi.NPERCOMISSAOREPASSE, 0) NPERCOMISSAOREPASSE,
                        ISNULL(vi.NCOMISSAONORMALREPASSE, 0) NCOMISSAONORMALREPASSE,
                        ISNULL(vi.NCOMISSAONORMALREPASSEMO, 0) NCOMISSAONORMALREPASSEMO,
                        ISNULL(vi.NCOMISSAOREPASSE, 0) NCOMISSAOREPASSE,
                        ISNULL(vi.NCOMISSAOREPASSEMO, 0) NCOMISSAOREPASSEMO,
                        ISNULL(vi.NVALORDESCONTOMO, 0) NVALORDESCONTOMO,
                        ISNULL(vi.NVALORDESCONTO, 0) NVALORDESCONTO,
                        ISNULL(vi.NCOMISSAOOVER, 0) NCOMISSAOOVER,
                        ISNULL(vi.NCOMISSAOOVERMO, 0) NCOMISSAOOVERMO,
                        ISNULL(vi.NPERCOMISSAO, 0) NPERCOMISSAO,
                        ISNULL(vi.NCOMISSAONORMAL, 0) NCOMISSAONORMAL,
                        ISNULL(vi.NCOMISSAONORMALMO, 0) NCOMISSAONORMALMO,
                        ISNULL(vi.NCOMISSAOEMPRESA, 0) NCOMISSAOEMPRESA,
                        ISNULL(vi.NCOMISSAOEMPRESAMO, 0) NCOMISSAOEMPRESAMO,
                        ISNULL(vi.NBASECOMISSAO, 0) NBASECOMISSAO,
                        ISNULL(vi.NBASECOMISSAOMO, 0) NBASECOMISSAOMO,
                        ISNULL(vi.NBASEREPASSE, 0) NBASEREPASSE,
                        ISNULL(vi.NBASEREPASSEMO, 0) NBASEREPASSEMO,
                        ISNULL(vi.NTOTALNET, 0) NTOTALNET,
                        ISNULL(vi.NTOTALNETMO, 0) NTOTALNETMO,
                        ISNULL(vi.NCOMISSAOREMARCREPASSE, 0) NCOMISSAOREMARCREPASSE,
                        ISNULL(vi.NCOMISSAOREMARCREPASSEMO, 0) NCOMISSAOREMARCREPASSEMO,
                        ISNULL(vi.NADICBONUS, 0) NADICBONUS,
                        ISNULL(vi.NADICBONUSMO, 0) NADICBONUSMO,
                        ISNULL(vi.NRAV, 0) NRAV,
                        ISNULL(vi.NRAVMO, 0) NRAVMO,
                        ISNULL(vi.NLUCROVENDA, 0) NLUCROVENDA,
                        ISNULL(vi.NLUCROVENDAMO, 0) NLUCROVENDAMO,
                        ISNULL(vi.NFORMAPAGAMENTO, 0) NFORMAPAGAMENTO,
                        ISNULL(vi.NFORMALANCAMENTO, 0) NFORMALANCAMENTO,
                        ISNULL(vi.NTOTALITEM, 0) NTOTALITEM,
                        ISNULL(vi.NTOTALITEMMO, 0) NTOTALITEMMO,
                        ISNULL(vi.NCAMBIOCLIENTE, 0) NCAMBIOCLIENTE,
                        ISNULL(vi.NCAMBIOFORNECEDOR, 0) NCAMBIOFORNECEDOR,
                        ISNULL(vi.NPERIRRF, 0) NPERIRRF,
                        ISNULL(vi.NVALORIRRF, 0) NVALORIRRF,
                        ISNULL(vi.NVALORIRRFMO, 0) NVALORIRRFMO,
                        ISNULL(vi.NADICEXTRASMO, 0) NADICEXTRASMO,
                        ISNULL(vi.NADICEXTRAS, 0) NADICEXTRAS,
                        ISNULL(vi.NADICEXTRASLUCROMO, 0) NADICEXTRASLUCROMO,
                        ISNULL(vi.NADICEXTRASLUCRO, 0) NADICEXTRASLUCRO,
                        ISNULL(vi.NOUTRASTAXAS, 0) NOUTRASTAXAS,
                        ISNULL(vi.NOUTRASTAXASCOB, 0) NOUTRASTAXASCOB,
                        ISNULL(vi.NOUTRASTAXASMO, 0) NOUTRASTAXASMO,
                        ISNULL(vi.NSEGUROS, 0) NSEGUROS,
                        ISNULL(vi.NSEGUROSMO, 0) NSEGUROSMO,
                        ISNULL(vi.NPAGOOUTROSMO, 0) NPAGOOUTROSMO,
                        ISNULL(vi.NPAGOOUTROS, 0) NPAGOOUTROS,
                        ISNULL(vi.NETCLIENTEMO, 0) NETCLIENTEMO,
                        ISNULL(vi.NETCLIENTE, 0) NETCLIENTE,
                        ISNULL(vi.IDMOEDACOB, 0) IDMOEDACOB,
                        ISNULL(vi.NTARIFACOB, 0) NTARIFACOB,
                        ISNULL(vi.NTARIFANETCOB, 0) NTARIFANETCOB,
                        ISNULL(vi.NTAXADUCOB, 0) NTAXADUCOB,
                        ISNULL(vi.NTAXAEMBARQUECOB, 0) NTAXAEMBARQUECOB,
                        ISNULL(vi.NSEGUROSCOB, 0) NSEGUROSCOB,
                        ISNULL(vi.NCOMISSAOOVERCOB, 0) NCOMISSAOOVERCOB,
                        ISNULL(vi.NCOMISSAONORMALCOB, 0) NCOMISSAONORMALCOB,
                        ISNULL(vi.NTAXACCCFCOB, 0) NTAXACCCFCOB,
                        ISNULL(vi.NTOTALNETCOB, 0) NTOTALNETCOB,
                        ISNULL(vi.NIMPORTADORVENDA, '') NIMPORTADORVENDA
                FROM    VendaItens vi
                WHERE   vi.IDVENDA = @idVenda
                ORDER BY vi.IDSEQITENS";
            // The parameter is added after the SQL text is built but before execution, which is
            // when it is read.
            addParametro("idVenda", idVenda);
            return executaQuerySqlListDynamic(sql, fechaConexao);
        }

        /// <summary>
        /// The highest item sequence of the sale, 0 when it has no items.
        /// </summary>
        public int BuscarSequenciaDeItens(int idVenda)
        {
            // Passes false, so the connection is left open for the caller.
            return MaiorSequencia(idVenda, false);
        }

        /// <summary>
        /// The next item sequence of the sale.
        /// </summary>
        public int geraSeqItem(string idvenda, bool fecharConexao)
        {
            // Example: a sale whose items use sequences 1, 2 and 5 gives 6, and a sale with no
            // items gives 0 + 1 = 1. Nothing is written here, so the number is only read, not
            // stored.
            return MaiorSequencia(idvenda, fecharConexao) + 1;
        }

        /// <summary>
        /// Takes object so that the int id from BuscarSequenciaDeItens and the string id from
        /// geraSeqItem both go to the same parameter; ISNULL(MAX(...), 0) makes a sale without
        /// items return 0 rather than NULL, so the scalar is always a number for Convert.ToInt32.
        /// </summary>
        private int MaiorSequencia(object idVenda, bool fecharConexao)
        {
            addParametro("idVenda", idVenda);
            return Convert.ToInt32(executaEscalar("SELECT ISNULL(MAX(IDSEQITENS), 0) FROM VendaItens WHERE IDVENDA = @idVenda", fecharConexao));
        }

        /// <summary>
        /// Board types whose name contains the term.
        /// </summary>
        public DataTable getRegime(object term)
        {
            // The term is wrapped in % for a contains match. Convert.ToString turns a null term
            // into an empty string, so "%%" lists every board type that has a name, and any % or _
            // in the term act as LIKE wildcards.
            addParametro("termo", "%" + Convert.ToString(term) + "%");
            return executaQuerySql("SELECT idregime, dsregime FROM hof_regimes WHERE dsregime LIKE @termo ORDER BY dsregime");
        }

        /// <summary>
        /// How many items the sale has; with estado, only those not cancelled.
        /// </summary>
        public int getItemVenda(int idvenda, bool estado)
        {
            addParametro("idVenda", idvenda);
            // estado is sent as 1 or 0. With 0 the first OR branch is true for every row, so
            // nothing is filtered; with 1, an item whose flcancelado is NULL counts as not
            // cancelled.
            addParametro("estado", estado ? 1 : 0);
            return Convert.ToInt32(executaEscalar("SELECT COUNT(*) FROM VendaItens WHERE IDVENDA = @idVenda AND (@estado = 0 OR ISNULL(flcancelado, 0) = 0)"));
        }

        /// <summary>
        /// The page query and the count share this FROM and WHERE, so both see the same rows. The
        /// LEFT JOIN keeps items without a service, but their NULL dsNome never matches LIKE, so
        /// they need a match in the description or the locator; an item with all three columns NULL
        /// is left out even for an empty filter.
        /// </summary>
        private const string filtroItens = @"
                FROM    VendaItens vi
                        LEFT JOIN servicos s ON s.IdServico = vi.IDSERVICO
                WHERE   vi.IDVENDA = @idVenda AND
                        (s.dsNome LIKE @filtro OR vi.DSDESCRICAO1 LIKE @filtro OR vi.DSLOCALIZADORHOTEL LIKE @filtro)";

        /// <summary>
        /// One page (iDisplayStart rows skipped, iDisplayLength rows) of the sale's items whose
        /// service, description or locator contains dsfiltro.
        /// </summary>
        public DataTable listaVendaItens(string dsfiltro, int iDisplayStart, int iDisplayLength, string idvenda)
        {
            // ROW_NUMBER numbers only the items that pass the filter, in sequence order, so page
            // boundaries follow the filtered list.
            string sql = @"
                SELECT * FROM (
                    SELECT  ROW_NUMBER() OVER (ORDER BY vi.IDSEQITENS) AS RowNumber,
                            vi.IDITEM, vi.IDVENDA, vi.IDSEQITENS, s.dsNome Servico, vi.DSDESCRICAO1,
                            vi.DSLOCALIZADORHOTEL, vi.DDATAIN, vi.DDATAOUT, vi.NPAX, vi.NTOTALITEM" + filtroItens + @"
                ) itens
                WHERE RowNumber BETWEEN @primeira AND @ultima
                ORDER BY RowNumber";
            addParametro("idVenda", idvenda);
            // A null dsfiltro concatenates as empty and gives "%%", which matches any non-null
            // value.
            addParametro("filtro", "%" + dsfiltro + "%");
            // iDisplayStart is a zero-based offset while RowNumber starts at 1. For example, a
            // start of 20 with a length of 10 gives rows 21 to 30, both ends included by BETWEEN.
            addParametro("primeira", iDisplayStart + 1);
            addParametro("ultima", iDisplayStart + iDisplayLength);
            return executaQuerySql(sql);
        }

        /// <summary>
        /// How many items listaVendaItens finds for the same filter, over all pages.
        /// </summary>
        public int countListaVendaItens(string dsfiltro, string idvenda)
        {
            addParametro("idVenda", idvenda);
            addParametro("filtro", "%" + dsfiltro + "%");
            // Appending filtroItens to SELECT COUNT(*) counts the same rows listaVendaItens pages
            // through, which gives the total a paged list needs.
            return Convert.ToInt32(executaEscalar("SELECT COUNT(*)" + filtroItens));
        }

        /// <summary>
        /// The item of the sale with that sequence.
        /// </summary>
        public DataTable getVendaItens(string idvenda, string idseqitens)
        {
            addParametro("idVenda", idvenda);
            addParametro("idSeqItens", idseqitens);
            // Returns every VendaItens column of the matching rows.
            return executaQuerySql("SELECT * FROM VendaItens WHERE IDVENDA = @idVenda AND IDSEQITENS = @idSeqItens");
        }

        /// <summary>
        /// Every item with its service name, by sale and sequence.
        /// </summary>
        public DataTable listaItensVenda()
        {
            // There is no filter, so every item of every sale is read.
            return executaQuerySql(@"
                SELECT  vi.IDITEM, vi.IDVENDA, vi.IDSEQITENS, s.dsNome Servico, vi.NTOTALITEM
                FROM    VendaItens vi
                        LEFT JOIN servicos s ON s.IdServico = vi.IDSERVICO
                ORDER BY vi.IDVENDA, vi.IDSEQITENS");
        }

        /// <summary>
        /// Items whose discount is blocked (FLBLOQUEIODESCONTO = 1) until someone approves it.
        /// </summary>
        public DataTable getItensAguardandoAprovacaoDesconto()
        {
            // The inner JOIN to vendames supplies the passenger name and leaves out items whose
            // sale has no header row; the LEFT JOIN to servicos keeps items without a service,
            // with a NULL name.
            return executaQuerySql(@"
                SELECT  vi.IDITEM, vi.IDVENDA, vi.IDSEQITENS, s.dsNome Servico, vi.NTOTALITEM,
                        vi.NVALORDESCONTO, vi.NPERDESCONTO, vm.dsNomePax
                FROM    VendaItens vi
                        JOIN vendames vm ON vm.idVenda = vi.IDVENDA
                        LEFT JOIN servicos s ON s.IdServico = vi.IDSERVICO
                WHERE   vi.FLBLOQUEIODESCONTO = 1
                ORDER BY vi.IDVENDA, vi.IDSEQITENS");
        }

        /// <summary>
        /// How many items of the sale wait for a discount approval.
        /// </summary>
        public int getNumItensAguardandoDesconto(string idVenda)
        {
            addParametro("idVenda", idVenda);
            // Passing false leaves the connection open for the caller.
            return Convert.ToInt32(executaEscalar("SELECT COUNT(*) FROM VendaItens WHERE IDVENDA = @idVenda AND FLBLOQUEIODESCONTO = 1", false));
        }

        /// <summary>
        /// A confirmed sale (nSituacao 1) waits for approval (2) while one of its items waits for
        /// a discount approval, and goes back to 1 when none does.
        /// </summary>
        public void atualizaSituacaoVenda(string idVenda)
        {
            addParametro("idVenda", idVenda);
            // The IN (1, 2) condition leaves sales in any other situation untouched, so this can
            // run after any change to an item's FLBLOQUEIODESCONTO. Example: a sale in 1 with one
            // blocked item moves to 2, and once that item is released it returns to 1.
            executaNaoQuery(@"
                UPDATE  vendames
                SET     nSituacao = CASE WHEN EXISTS (SELECT 1 FROM VendaItens WHERE IDVENDA = @idVenda AND FLBLOQUEIODESCONTO = 1) THEN 2 ELSE 1 END
                WHERE   idVenda = @idVenda AND nSituacao IN (1, 2)", false);
        }

        /// <summary>
        /// Sales waiting for approval (nSituacao 2) that use more store credit than was
        /// authorized, of one company (idEmpresa "0" gives every company).
        /// </summary>
        public DataTable getItensAguardandoAprovacaoCredito(string idEmpresa)
        {
            addParametro("idEmpresa", idEmpresa);
            // ISNULL makes a missing value count as 0, so a sale that used any store credit with
            // none authorized is listed; @idEmpresa = 0 makes the company test true for every
            // sale.
            return executaQuerySql(@"
                SELECT  vm.idVenda, vm.dDataEmissao, vm.idCliente, vm.dsNomePax, vm.nTotaldaVenda,
                        vm.nPagoCreditoLoja, vm.nCreditoAutorizado
                FROM    vendames vm
                WHERE   vm.nSituacao = 2 AND
                        ISNULL(vm.nPagoCreditoLoja, 0) > ISNULL(vm.nCreditoAutorizado, 0) AND
                        (@idEmpresa = 0 OR vm.idEmpresa = @idEmpresa)
                ORDER BY vm.idVenda");
        }

        /// <summary>
        /// acao "A" authorizes vlCredito of store credit for the sale and confirms it (nSituacao
        /// 1); any other acao withdraws the credit and keeps the sale waiting (2). The user is
        /// recorded in dsLiberouCredito and, with idUsuario, in dsObsCredito.
        /// </summary>
        public void aprovarEDesaprovarCredito(string idVenda, string acao, string vlCredito, string nmUsuario, int idUsuario)
        {
            // The comparison is exact and case-sensitive: only "A" approves, while "a", an empty
            // string or null all take the denial branch.
            bool aprovar = acao == "A";
            addParametro("idVenda", idVenda);
            // vlCredito is parsed only when approving, using the current culture. Text that is not
            // a number throws FormatException before the UPDATE runs, and a null string gives 0.
            addParametro("credito", aprovar ? Convert.ToDecimal(vlCredito) : 0m);
            addParametro("situacao", aprovar ? 1 : 2);
            addParametro("usuario", nmUsuario);
            // Example: a denial by nmUsuario "op" with idUsuario 7 writes "Crédito negado por op
            // (7)".
            addParametro("obs", (aprovar ? "Crédito aprovado por " : "Crédito negado por ") + nmUsuario + " (" + idUsuario + ")");
            // Unlike atualizaSituacaoVenda, this has no nSituacao condition, so a sale in any
            // situation is set to 1 or 2.
            executaNaoQuery(@"
                UPDATE  vendames
                SET     nCreditoAutorizado = @credito, nSituacao = @situacao,
                        dsLiberouCredito = @usuario, dsObsCredito = @obs
                WHERE   idVenda = @idVenda");
        }

        /// <summary>
        /// The sale's items with their service and totals; with somenteAtivos, only those not
        /// cancelled.
        /// </summary>
        public DataTable listaVendaItensAgregados(string idvenda, bool somenteAtivos)
        {
            addParametro("idVenda", idvenda);
            // As in getItemVenda, a value of 0 turns off the cancellation filter.
            addParametro("ativos", somenteAtivos ? 1 : 0);
            return executaQuerySql(@"
                SELECT  vi.IDITEM, vi.IDSEQITENS, s.dsNome Servico, vi.NPAX, vi.NTOTALITEM, vi.NTOTALITEMMO, vi.IDMOEDA
                FROM    VendaItens vi
                        LEFT JOIN servicos s ON s.IdServico = vi.IDSERVICO
                WHERE   vi.IDVENDA = @idVenda AND (@ativos = 0 OR ISNULL(vi.flcancelado, 0) = 0)
                ORDER BY vi.IDSEQITENS");
        }

        /// <summary>
        /// The currency of the item (IDMOEDA), loaded.
        /// </summary>
        public cMoeda getMoedaItem()
        {
            // The currency object is built on this instance's transaction, so it can read inside
            // the same open transaction. IDMOEDA must be set before the call, since an unset one
            // is 0.
            cMoeda moeda = new cMoeda(trasacao);
            moeda.addWhere("idmoeda", IDMOEDA);
            moeda.CarregarObj();
            return moeda;
        }

        /// <summary>
        /// The whole profit of an item in local currency, as the outbound sale computes it: the
        /// company commission less the pass-throughs (the normal one net of the CF card fee), the
        /// promoter, the discount and the card, advance and credit fees, times the quantity, plus the
        /// extra profit and exchange difference, less guide, parking and the stored provision.
        /// </summary>
        public decimal CalculaLucroVendaItem(cVendaItensEmissivo item)
        {
            // The CF card fee is deducted only from a non-zero normal pass-through, so with no
            // normal pass-through the fee is ignored rather than added as a negative. Example: a
            // pass-through of 30 with a fee of 5 counts as 25.
            decimal repasseNormal = item.NCOMISSAONORMALREPASSE != 0 ? item.NCOMISSAONORMALREPASSE - item.NTAXACCCF : 0;
            // Reads the item argument, not this instance. Example: company commission 100, with a
            // normal pass-through of 25 after the fee, over pass-through 10, promoter 5, discount
            // 10 and other fees 0, gives 100 - 50 = 50. Times a quantity of 2 that is 100, and
            // adding NADICLUCRO 20 and subtracting VLGUIA 15 gives 105.
            return (item.NCOMISSAOEMPRESA - (repasseNormal + item.NCOMISSAOOVERREPASSE + item.NCOMISSAOPROMOTOR + item.NVALORDESCONTO
                    + item.NTAXACCEMPRESA + item.NTAXAANTECCCEMPRESA + item.NTAXACREDITOS)) * item.NQUANTIDADE
                + item.NADICLUCRO + item.NDIFERENCACAMBIO - item.VLGUIA - item.VLESTACIONAMENTO + item.NADICEXTRASLUCRO - item.NTAXAPROVISAO;
        }

        /// <summary>
        /// The provision of an item of an outbound sale: nTaxaProvisaoEmiss percent of its net fare
        /// nValorLiquido, for a sale emitted from the date inicioImposto on; 0 for one emitted
        /// before it.
        /// </summary>
        public decimal calcularReservaProvisaoEmissivo(decimal nValorLiquido, decimal nTaxaProvisaoEmiss, DateTime dtEmissao, string inicioImposto)
        {
            DateTime inicio;
            // When inicioImposto does not parse in the current culture (empty, null or another
            // format), the cut-off is ignored and the provision is always computed. A sale emitted
            // exactly at the cut-off instant is charged.
            if (DateTime.TryParse(inicioImposto, out inicio) && dtEmissao < inicio)
            {
                return 0;
            }
            // Example: a net of 1000 at 2.5 percent gives 25.00. Math.Round on decimals rounds
            // halves to even, so 12.345 becomes 12.34.
            return Math.Round(nValorLiquido * nTaxaProvisaoEmiss / 100, 2);
        }

        /// <summary>
        /// The provision of an item of an inbound sale, on its total nTotalItem: the unit's rate
        /// nTaxaProvisaoRecep for a booking imported from a partner (nIMPORTADORVENDA), plus the
        /// unit's rate for invoiced sales nAntecVendasFaturadas for an invoiced item (TIPOVENDA
        /// FAT…), plus, for a booking made from 2025-03-01 on, the rate of every partner
        /// nTaxaProvisaoRecepTodas, which the ledger posts apart.
        /// </summary>
        public decimal calcularReservaProvisaoReceptivo(string nIMPORTADORVENDA, decimal nTotalItem, DateTime dDATARESERVA, decimal nTaxaProvisaoRecep, decimal nAntecVendasFaturadas, string tipoVenda, decimal nTaxaProvisaoRecepTodas)
        {
            // The partner rate applies only when the item carries an importer reference; an empty
            // or null one starts the rate at 0.
            decimal taxa = string.IsNullOrEmpty(nIMPORTADORVENDA) ? 0 : nTaxaProvisaoRecep;
            // A null tipoVenda is treated as empty. The prefix test is case-sensitive, so only
            // values starting with upper-case FAT add the invoiced rate.
            if ((tipoVenda ?? "").StartsWith("FAT"))
            {
                taxa += nAntecVendasFaturadas;
            }
            // Example: with an importer set, a total of 2000, a partner rate of 1.5 and an
            // invoiced rate of 2 give 3.5 percent, which is 70.00.
            decimal provisao = Math.Round(nTotalItem * taxa / 100, 2);
            // The all-partner rate is rounded and added on its own, so the sum can differ by a
            // cent from rounding the combined rate once. Continuing the example, a rate of 1 on a
            // booking made on or after the cut-over date adds 20.00, for 90.00; a booking before
            // it, or a rate of 0, adds nothing.
            if (nTaxaProvisaoRecepTodas > 0 && dDATARESERVA >= new DateTime(2025, 3, 1))
            {
                provisao += Math.Round(nTotalItem * nTaxaProvisaoRecepTodas / 100, 2);
            }
            return provisao;
        }

        /// <summary>
        /// Travel Compositor bookings against the sales. "Importação Automática" takes a batch that
        /// fills #temp_reservas_TC (reserva) and gives the bookings no item holds yet (situacao and
        /// venda empty); any other type takes the locator and gives the sales not cancelled whose
        /// items hold it (reserva, venda, situacao), or the locator alone when none does.
        /// </summary>
        public List<Dictionary<string, object>> SelecionarReservasNaoImportadas(string localizador, string tipoImportacao, bool fechaConexao)
        {
            if (tipoImportacao == "Importação Automática")
            {
                // The temp table lives only in this database session, so the create, the batch and
                // the query all pass false and run on one open connection; only the drop closes
                // it, when fechaConexao asks for that.
                executaNaoQuery("CREATE TABLE #temp_reservas_TC (reserva varchar(50))", false);
                // In this mode localizador holds a SQL batch rather than a locator, and running it
                // fills #temp_reservas_TC.
                executaNaoQuery(localizador, false);
                // GROUP BY removes locators the batch inserted more than once; the NULL situacao
                // and venda columns give these rows the same keys as the other branch.
                var reservas = executaQuerySqlListObj(@"
                    SELECT  t.reserva, NULL situacao, NULL venda
                    FROM    #temp_reservas_TC t
                    WHERE   NOT EXISTS (SELECT 1 FROM vendaitens vi WHERE vi.nimportadorvenda = t.reserva)
                    GROUP BY t.reserva
                    ORDER BY t.reserva DESC", false);
                // Dropping the table before returning lets a later call on the same connection
                // create it again, since CREATE TABLE fails on a name that already exists.
                executaNaoQuery("DROP TABLE #temp_reservas_TC", fechaConexao);
                return reservas;
            }
            addParametro("localizador", localizador);
            // Sales in situation 3 are left out as cancelled; GROUP BY collapses the many items of
            // one sale into one row per locator and sale.
            var vendas = executaQuerySqlListObj(@"
                SELECT  vi.nimportadorvenda reserva, vm.idVenda venda, vm.nSituacao situacao
                FROM    vendaitens vi
                        JOIN vendames vm ON vm.idVenda = vi.IDVENDA
                WHERE   vm.nSituacao <> 3 AND vi.nimportadorvenda = @localizador
                GROUP BY vi.nimportadorvenda, vm.idVenda, vm.nSituacao
                ORDER BY vm.idVenda", fechaConexao);
            if (vendas.Count == 0)
            {
                // When nothing matches, a single row holding the locator with NULL sale and
                // situation tells the caller the booking is in no active sale, in the same shape
                // as the automatic branch returns.
                vendas.Add(new Dictionary<string, object> { { "reserva", localizador }, { "situacao", null }, { "venda", null } });
            }
            return vendas;
        }

        /// <summary>
        /// Further item values that CalculaLucroVendaItem reads.
        /// </summary>
        public decimal NCOMISSAONORMALREPASSE { get; set; }
        public decimal NCOMISSAOOVERREPASSE { get; set; }
        public decimal NTAXACREDITOS { get; set; }
        public decimal NADICLUCRO { get; set; }
        public decimal NDIFERENCACAMBIO { get; set; }
        public decimal NADICEXTRASLUCRO { get; set; }
    }
}
