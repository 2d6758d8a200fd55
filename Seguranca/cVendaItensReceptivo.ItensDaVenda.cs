/*
 * Runs SQL against sale items (VendaItens) and related tables, and recalculates and saves the
 * money totals of one item. Most methods build SQL text with interpolated values and run it
 * through executaEscalar or executaQuerySqlList, returning a number or a list of string
 * dictionaries keyed by column name. Integer ids are interpolated directly, and string arguments
 * are embedded after their single quotes are doubled. CalcularTotaisItem works inside the caller's
 * transaction. It loads one item into one instance and derives tariff, net, commission, markup and
 * profit figures in both currencies. It checks direct payments, then writes the results through a
 * second instance using addCampo, addWhere and Update.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Seguranca
{
public partial class cVendaItensReceptivo : cGeradorSql
{
    /**********************************************************************************
    * QuantidadeDePaxPorTipo
    **********************************************************************************/
    public int QuantidadeDePaxPorTipo(int idVenda, int idItem, string tpPax)
    {
        // Counts the sale item's rows that join to passengers of type tpPax. The WHERE test on
        // pr.tpPax makes the LEFT JOINs act as inner joins, so an item with no passenger of that
        // type gives 0. For example, an item with three VendaPax rows, two of them typed ADT,
        // returns 2 for "ADT".
        string strSql = $@"
                    SELECT	COUNT(vi.IDITEM) qtdPax
                    FROM	VendaItens	vi
                            LEFT JOIN	VendaPax		vp	ON	vp.IDITEM			=	vi.IDITEM
                            LEFT JOIN	paxReceptivo	pr 	ON	pr.idPaxReceptivo	= vp.idPaxReceptivo
                    WHERE	vi.IDVENDA	    =   {idVenda}
                            AND	vi.IDITEM	=   {idItem}
                            AND	pr.tpPax	=   '{tpPax?.Replace("'", "''")}'
            ";

        // COUNT always yields exactly one row, so the scalar is a number for Convert.ToInt32.
        return Convert.ToInt32(executaEscalar(strSql, false));
    }

    /**********************************************************************************
    * ListaSevicosDosItens
    * Metodo retorna uma lista dos servicos presentes nos itens da venda
    **********************************************************************************/
    public List<Dictionary<string, string>> ListaSevicosDosItens(int escala)
    {
        // Groups the items of one escala by service, keeping only services of category R, S, TI or
        // TO. FOR XML PATH('') concatenates ",id" for every item of the same service and escala,
        // and STUFF removes the leading comma, so items 10 and 12 give "10,12". totalPax sums NPAX
        // for the group.
        string strSql = $@"
                    SELECT	vi.IDSERVICO,
                            STUFF((
                                SELECT  ',' + CONVERT(varchar(10), vendaI.IDITEM)
                                FROM	VendaItens	vendaI
                                WHERE	vendaI.IDSERVICO	= vi.IDSERVICO and vendaI.IDESCALA	= vi.IDESCALA
                            FOR XML PATH('')), 1, 1, '') IDITEM,
                            sum(vi.NPAX) totalPax
                    FROM    VendaItens vi
                            LEFT JOIN	Servicos	s ON	s.IDSERVICO	=	vi.idservico
                    WHERE	vi.IDESCALA	= {escala}	AND
                            s.dsCateg in ('R', 'S', 'TI', 'TO')
                    GROUP BY vi.IDSERVICO , vi.IDESCALA
            ";

        // Each dictionary holds IDSERVICO, IDITEM (the comma list) and totalPax.
        return executaQuerySqlList(strSql, false);
    }

    /**********************************************************************************
    * ListaItensDaVenda
    * Metodo retorna uma lista dos servicos presentes nas vendas em comum ao idVenda ou lista de id vendas
    **********************************************************************************/
    public List<Dictionary<string, string>> ListaItensDaVenda(int IdVenda, string dataIn, string dataOut)
    {
        // BETWEEN includes both dates. dataIn and dataOut are passed as text literals, so SQL
        // Server must be able to convert them to the column's type.
        string strSql = $@"
            SELECT  IDITEM, IDHOTELITEM
            FROM	VendaItens
            WHERE	idVenda = {IdVenda}	AND
                    DATAAPRESENTACAO BETWEEN '{dataIn?.Replace("'", "''")}' AND	'{dataOut?.Replace("'", "''")}'
            ";

        return executaQuerySqlList(strSql, false);
    }

    public void BuscaHotelAtual(int idVenda, string DATAAPRESENTACAO, ref string idHotel, ref string hotel, ref string idCidade)
    {
        // The first choice is a hotel item of the sale whose DDATAIN..DDATAOUT range contains the
        // given date and whose pessoas category contains "HOT".
        string strSql = $@"
                SELECT	vi.IDHOTELITEM  idHotel, p.nmfantasia hotel, p.idCidade
                FROM	VendaItens vi
                        LEFT JOIN pessoas 	 p 	ON	p.idPessoa	= vi.IDHOTELITEM
                WHERE	vi.idvenda = {idVenda} AND
                        '{DATAAPRESENTACAO?.Replace("'", "''")}'	BETWEEN	vi.DDATAIN	and vi.DDATAOUT AND
                        p.idCategoria	like '%HOT%'
            ";
        var dados = executaQuerySqlList(strSql, false);

        // The fallback is the hotel stored on the sale's VendaMes row. The name and city come from
        // the same pessoas row through two aliases.
        string strSqlMes = $@"
                SELECT 	vm.idHotel, pnm.nmfantasia hotel, pcid.idCidade
                FROM	VendaMes vm
                        LEFT JOIN  pessoas 	pnm		ON	pnm.idpessoa	= vm.idhotel
                        LEFT JOIN  pessoas 	pcid	ON	pcid.idpessoa   = vm.idhotel
                WHERE		vm.IDVENDA	= {idVenda}
            ";

        // Both queries always run, even when the first one found a hotel. Only this second call
        // passes true.
        var resultMes = executaQuerySqlList(strSqlMes, true);

        // Item hotels win over VendaMes, and only the first row of either result is used. When
        // both are empty, the ref arguments keep the caller's values.
        if (dados.Count > 0)
        {
            idHotel     = dados[0]["idHotel"];
            hotel       = dados[0]["hotel"];
            idCidade    = dados[0]["idCidade"];
        }
        else if (resultMes.Count > 0)
        {
            idHotel     = resultMes[0]["idHotel"];
            hotel       = resultMes[0]["hotel"];
            idCidade    = resultMes[0]["idCidade"];
        }

    }
    /**********************************************************************************
 * DadosDoItemEServico
 * Metodo retorna dos dados do item e seu servico valido para criar requisicao
 **********************************************************************************/
    public List<Dictionary<string, string>> DadosDoItemEServico(string idIten)
    {
        // Trims each comma-separated entry and keeps only those that parse as long, so " 5, x,7"
        // becomes "5,7". At least one numeric id must survive for the IN list to be valid SQL.
        string idsItens = string.Join(",", (idIten ?? "").Split(',').Select(id => id.Trim()).Where(id => long.TryParse(id, out _)));

        // Returns items with no driver assigned. For category S, the item must also have no guide.
        // Items of any other category are excluded.
        string strSql = $@"
                SELECT	vi.IDVENDA, vi.IDSERVICO, s.dsnome, s.dsCateg, vi.idTipoTransfer
                FROM    VendaItens vi	
                        LEFT JOIN	Servicos s	ON	s.IDSERVICO	= vi.IDSERVICO
                WHERE	vi.iditem	IN ({idsItens})	AND
                        (	
                            (s.dsCateg IN ('R', 'TI', 'TO') AND vi.idMotorista is null) OR
                            (s.dsCateg = 'S' AND  (vi.idMotorista is null   AND vi.IDGUIA IS NULL))
                        )
            ";

        return executaQuerySqlList(strSql, true);
    }

    /**********************************************************************************
 * VerifcaSeItemTemEscala
 * Metodo retorna se o item passado tem escala
 **********************************************************************************/
    public bool VerifcaSeItemTemEscala(int idvenda)
    {
        // Checks every item of sale idvenda and returns true when at least one has a non-null
        // IDESCALA.
        string strSql = $@"
                SELECT	ISNULL(IDESCALA, 0) escala
                FROM    VendaItens vi
                WHERE	IDVENDA	= {idvenda}	AND
                        NOT	IDESCALA	IS	NULL
            ";

        return executaQuerySqlList(strSql, false).Count > 0 ? true : false;
    }


    /**********************************************************************************
* ListaItensParaDistribuir
* Metodo retorna dos dados do item e seu servico valido para criar requisicao
**********************************************************************************/
    public List<Dictionary<string, string>> ListaItensParaDistribuir(int idEscala)
    {
        // Returns one row per R, TI or TO item of the escala. TOTALNTOTALITEMMO is the sum over
        // all items of the escala, whatever their category, and is repeated on every row. The
        // tariff columns are unit tariff times pax count, so NTARIFAADT 50 with NADT 2 gives 100.
        string strSql = $@"
                    SELECT	vi.IDITEM,
                            vi.idvenda,
                            vi.IDSEQITENS,
                            vi.idmoeda,
                            vi.NADT,
                            vi.NCHD,
                            vi.NCOLO,
                            vi.NMIDADE,
                            (SELECT sum(NTOTALITEMMO) FROM vendaitens WHERE IDESCALA	= {idEscala}) TOTALNTOTALITEMMO,
                            vi.NTARIFAADT    * NADT NTARIFAADT,
                            vi.NTARIFACHD    * NCHD NTARIFACHD,
                            vi.NTARIFACOLO   * NCOLO NTARIFACOLO,
                            vi.NTARIFAMIDADE * NMIDADE NTARIFAMIDADE
                    FROM	vendaitens 		vi
                            LEFT JOIN servicos	s		on s.IDSERVICO	= vi.IDSERVICO
                    WHERE   vi.IDESCALA	=	{idEscala}
                            AND	s.dsCateg	IN ('R', 'TI', 'TO')
            ";
         

        return executaQuerySqlList(strSql, false);
    }

    public int geraSeqItens(int idVenda, bool fecharConexao = true)
    {
        // The next sequence is computed as max+1 separately in VendaItens and VendaItensLeads. A
        // sale with no rows gives 1.
        string strSql = $@"
                SELECT  ISNULL(MAX(IDSEQITENS),0)+1 IDSEQITENS 
                FROM    VendaItens 
                WHERE   IDVENDA = {idVenda}
                ";

        string strSql2 = $@"
                SELECT  ISNULL(MAX(IDSEQITENS),0)+1 IDSEQITENS 
                FROM    VendaItensLeads 
                WHERE   IDVENDA = {idVenda}";

        // fecharConexao is passed only to the second query, so the first always runs with false.
        int SeqItemVenda    = Convert.ToInt32(executaEscalar(strSql, false));
        int SeqItemLead     = Convert.ToInt32(executaEscalar(strSql2, fecharConexao));

        // Taking the larger value gives a number free in both tables. For example, a max of 3 in
        // items and 5 in leads gives 4 and 6, so 6 is returned.
        if(SeqItemVenda > SeqItemLead) { return SeqItemVenda; }
        else { return SeqItemLead; }
    }
     
    /**********************************************************************************
* TotalPagamentoCCCCredito
* Metodo retorna o total de pagamento do item com a conta cc
**********************************************************************************/
    public decimal TotalPagamentoCCCCredito(int idVenda)
    {
        // COALESCE returns 0 when the sale has no items or every NPAGOCCCREDITO is null.
        string strSql = $@"
                    SELECT	COALESCE(sum(NPAGOCCCREDITO), 0) TOTALNPAGOCCCREDITO
                        FROM    VendaItens
                        WHERE	IDVENDA	= {idVenda}
            ";

        return Convert.ToDecimal(executaEscalar(strSql, false));
    }


    /**********************************************************************************
 * ListaQuantidadePaxItemVenda
 * Metodo retorna um lista com a quantidade de paxs disponiveis obtidos pelo item passado
 **********************************************************************************/
    public List<Dictionary<string, string>> ListaQuantidadePaxItemVenda(int idvenda, int idSeqItem, string origem)
    {
        // Returns item pax counts and discount quantities, plus the sale-level counts from
        // VendaMes. The LEFT JOIN leaves the VendaMes columns null when that row is absent.
        string strSql = $@"
                    SELECT	vi.NADT NADT2, 
                            vi.NCHD NCHD2, 
                            vi.NCOLO NCOLO2, 
                            vi.NMIDADE NMIDADE2, 
                            vi.FREE FREE2, 
                            vi.QTDADTDESCONTO, 
                            vi.QTDCHDDESCONTO, 
                            vi.QTDCOLODESCONTO, 
                            vi.QTDMIDESCONTO,
                            vm.nAdt, 
                            vm.nChd, 
                            vm.nColo, 
                            vm.nMidade
                    FROM    VendaItens	vi
                            LEFT JOIN VendaMes	vm ON	vm.IDVENDA	= vi.IDVENDA
                    WHERE	vi.IDVENDA			= {idvenda}	AND
                            vi.IDSEQITENS		= {idSeqItem}
            ";

        // Only the exact value "ITENS" keeps VendaItens. Any other origem, including null,
        // replaces every "VendaItens" in the text with "VendaItensLeads"; VendaMes is not
        // affected.
        strSql = origem == "ITENS" ? strSql : strSql.Replace("VendaItens", "VendaItensLeads");

        return executaQuerySqlList(strSql, false);
    }

    /// <summary>
    /// The flow is: load the item, build totals, compute commissions and profit, check payments,
    /// then update. o carries the loaded values and some in-memory changes, but only fields added
    /// to oup are written.
    /// </summary>
    public void CalcularTotaisItem(SqlTransaction transacao, int idItem, int idusuarioSession, int idEmissor = 0, decimal nTaxaProvisaoRecep = 0, bool isReembolso = false)
    {
        //objetos
        var o = new cVendaItensReceptivo(transacao);
        // oup starts empty, so the Update at the end touches only the columns passed to addCampo.
        var oup = new cVendaItensReceptivo(transacao);
        var oCon = new cContas(transacao);

        //paramentronde servidor
        cParametros parametroServidor;
        // The parameter named "Servidor" is loaded here. Its vlparametro decides below whether the
        // loaded discounts are subtracted from the tariffs.
        using (parametroServidor = new cParametros())
        {
            parametroServidor.addWhere("nmparametro", "Servidor");
            parametroServidor.CarregarObj();
        }

        //carrega informacoes do item
        o.addWhere("idItem", idItem);
        o.CarregarObj();

        //busca dados do servico para calcular a conta
        cServicos oServico = new cServicos(this.trasacao);
        oServico.addWhere("IdServico", o.IDSERVICO.ToString());
        oServico.Carregar();
        string categoria = "X";
        if (oServico.temregistro)
            categoria = oServico.getValorAsString("dsCateg");

        //BUSCA O TOTAL
        //******************VALORES EM MOEDA DO FORNECEDOR*******************//
        int npax = 1;
        // noites is at least 1. For example, NPAX 2 with NNOITES 3 gives npax 6, while NNOITES 0
        // gives noites 1 and npax 2.
        int noites = (o.NNOITES > 0 ? o.NNOITES : 1);
        npax = (o.NNOITES > 0 ? o.NPAX * noites : o.NPAX);
        //total tarifa
        decimal ntarifa = ((o.NTARIFAADTMO * o.NADT)
                              + (o.NTARIFACHDMO * o.NCHD)
                              + (o.NTARIFACOLOMO * o.NCOLO)
                              + (o.NTARIFAREDMO * o.RED)
                              + (o.NTARIFAMIDADEMO * o.NMIDADE)
                              );
        // For example, ADT 100×2 plus CHD 50×1 gives 250, times 3 nights gives 750. Minus a
        // discount of 30, unless vlparametro is "MMC", that makes 720.
        ntarifa *= noites;
        if (parametroServidor.vlparametro != "MMC")
            ntarifa += -o.NTOTALDESCONTOMO;

        //******************VALORES EM MOEDA LOCAL*******************//
        decimal ntarifalocal = ((o.NTARIFAADT * o.NADT)
                            + (o.NTARIFACHD * o.NCHD)
                            + (o.NTARIFACOLO * o.NCOLO)
                            + (o.NTARIFARED * o.RED)
                            + (o.NTARIFAMIDADE * o.NMIDADE)
                            );
        // The same sum is built from the local tariff fields, scaled by nights, with the local
        // discount subtracted under the same parameter rule.
        ntarifalocal *= noites;
        if (parametroServidor.vlparametro != "MMC")
            ntarifalocal += -o.NTOTALDESCONTO;

        //***************************************GERA BASES NA TABELA ORIGINAL****************************************
        if (o.NTARIFANETADTBASE == 0)
        {
            oup.NTARIFANETADTBASE = o.NTARIFANETADT;
            oup.NTARIFANETADTBASEMO = o.NTARIFANETADTMO;
            oup.addCampo("NTARIFANETADTBASE", oup.NTARIFANETADTBASE);
            oup.addCampo("NTARIFANETADTBASEMO", oup.NTARIFANETADTBASEMO);
        }


        if (o.NTARIFANETCHDBASE == 0)
        {
            oup.NTARIFANETCHDBASE = o.NTARIFANETCHD;
            oup.NTARIFANETCHDBASEMO = o.NTARIFANETCHDMO;
            oup.addCampo("NTARIFANETCHDBASE", oup.NTARIFANETCHDBASE);
            oup.addCampo("NTARIFANETCHDBASEMO", oup.NTARIFANETCHDBASEMO);
        }

        if (o.NTARIFANETCOLOBASE == 0)
        {
            oup.NTARIFANETCOLOBASE = o.NTARIFANETCOLO;
            oup.NTARIFANETCOLOBASEMO = o.NTARIFANETCOLOMO;
            oup.addCampo("NTARIFANETCOLOBASE", oup.NTARIFANETCOLOBASE);
            oup.addCampo("NTARIFANETCOLOBASEMO", oup.NTARIFANETCOLOBASEMO);
        }

        if (o.NTARIFANETMIBASE == 0)
        {
            oup.NTARIFANETMIBASE = o.NTARIFANETMIDADE;
            oup.NTARIFANETMIBASEMO = o.NTARIFANETMIDADEMO;
            oup.addCampo("NTARIFANETMIBASE", oup.NTARIFANETMIBASE);
            oup.addCampo("NTARIFANETMIBASEMO", oup.NTARIFANETMIBASEMO);
        }

        if (o.NTARIFANETREDBASE == 0)
        {
            oup.NTARIFANETREDBASE = o.NTARIFANETRED;
            oup.NTARIFANETREDBASEMO = o.NTARIFANETREDMO;
            oup.addCampo("NTARIFANETREDBASE", oup.NTARIFANETREDBASE);
            oup.addCampo("NTARIFANETREDBASEMO", oup.NTARIFANETREDBASEMO);
        }

        // This uses o's BASE fields as loaded. A BASE field that is still 0 is replaced by the
        // current net tariff, the same value just set on oup.
        decimal ntotallocalbase = (o.NTARIFANETADTBASE == 0 ? o.NTARIFANETADT : o.NTARIFANETADTBASE) * o.NADT;
        ntotallocalbase += (o.NTARIFANETCHDBASE == 0 ? o.NTARIFANETCHD : o.NTARIFANETCHDBASE) * o.NCHD;
        ntotallocalbase += (o.NTARIFANETCOLOBASE == 0 ? o.NTARIFANETCOLO : o.NTARIFANETCOLOBASE) * o.NCOLO;
        ntotallocalbase += (o.NTARIFANETMIBASE == 0 ? o.NTARIFANETMIDADE : o.NTARIFANETMIBASE) * o.NMIDADE;
        ntotallocalbase += (o.NTARIFANETREDBASE == 0 ? o.NTARIFANETRED : o.NTARIFANETREDBASE) * o.RED;
        ntotallocalbase *= noites;
        //*************************************************************************************************************

        //valor tarifa net
        decimal ntarifanetmo = ((o.NTARIFANETADTMO * o.NADT)
                           + (o.NTARIFANETCHDMO * o.NCHD)
                           + (o.NTARIFANETCOLOMO * o.NCOLO)
                           + (o.NTARIFANETMIDADEMO * o.NMIDADE)
                           + (o.NTARIFANETREDMO * o.RED)
                           + (o.NTARIFANETFREEMO * o.FREE)
                           );
        ntarifanetmo *= noites;

        // ntarifanetmoconv is derived from ntarifanetmo and NCAMBIOFORNECEDOR through
        // funcoes.calculacambio, and is used only for the per-pax NTARIFA.
        decimal ntarifanetmoconv = funcoes.calculacambio("*", ntarifanetmo, o.NCAMBIOFORNECEDOR, 3);

        //TOTAL TAXAS
        decimal ntaxas = (o.NTAXADUMO + o.NTAXAEMBARQUEMO + o.NOUTRASTAXASMO) * o.NQUANTIDADE;

        //total netnm
        decimal ntotalnetmo = ntarifanetmo + ntaxas;
        decimal ntotalnetlocal = funcoes.calculacambio("*", ntotalnetmo, o.NCAMBIOFORNECEDOR, 3);

        // For categories A and H, direct payments are subtracted. The supplier-currency net is
        // then recomputed as local net divided by NCAMBIOFORNECEDOR, which replaces the
        // subtraction on the line above. A zero rate there would throw DivideByZeroException.
        if (categoria == "A" || categoria == "H") //para acompanhamento e hoteis desconta
        {
            ntotalnetmo -= o.NPAGODIRETOMO;
            ntotalnetlocal -= o.NPAGODIRETO;

            ntotalnetmo = ntotalnetlocal / o.NCAMBIOFORNECEDOR;
        }


        //total item
        decimal ntotallocal = ntarifa + ((o.NADICLUCROMO + o.NDIFERENCACAMBIOMO + o.NTAXADUMO + o.NTAXAEMBARQUEMO + o.NOUTRASTAXASMO) * npax);
        decimal ntotallocalinfo = ntarifalocal + ((o.NADICLUCRO + o.NDIFERENCACAMBIO + o.NTAXADU + o.NTAXAEMBARQUE + o.NOUTRASTAXAS) * npax);

        //COMISSAO
        decimal NCOMISSAONORMALMO = o.NCOMISSAONORMALMO;
        decimal NCOMISSAONORMAL = o.NCOMISSAONORMAL;

        //CALCULA A COMISSAO NORMAL
        //TARIFAX.COMISSAO
        //TARIFAFIXO

        decimal cNCOMISSAONORMALMO = 0;
        decimal NCOMISSAONORMALTEMP = 0;

        // A zero client rate becomes 1 so the divisions by NCAMBIOCLIENTE below are defined.
        o.NCAMBIOCLIENTE = (o.NCAMBIOCLIENTE == 0 ? 1 : o.NCAMBIOCLIENTE);

        //CALCULA REPASSE DE COMISSAO
        o.NTOTALREPASSE = ((ntarifalocal * o.NPERCOMISSAOREPASSE) / 100);
        o.NTOTALREPASSEMO = ((ntarifa * o.NPERCOMISSAOREPASSE) / 100);


        o.NCOMISSAOREPASSE = npax > 0 ? ((o.NTOTALREPASSE / npax)) : 0;
        o.NCOMISSAOREPASSEMO = npax > 0 ? (o.NTOTALREPASSEMO / npax) : 0;

        //CALCULA COMISSAO TEOTRICA SE REPASSE !=0
        o.NCOMISSAONORMALREPASSE = npax > 0 ? ((o.NTOTALREPASSE / npax)) : 0;
        o.NCOMISSAONORMALREPASSEMO = npax > 0 ? (o.NTOTALREPASSEMO / npax) : 0;



        // Category A takes the loaded commission plus over commission minus card fee. Other
        // categories use the per-pax gap between total and net. For example, total 900, net 600
        // and npax 6 give 50; with a client rate of 5, the MO value is 10.
        if (categoria == "A")
        {
            cNCOMISSAONORMALMO = NCOMISSAONORMALMO + o.NCOMISSAOOVERMO - o.NTAXACCCFMO;
            NCOMISSAONORMALTEMP = NCOMISSAONORMAL + o.NCOMISSAOOVER - o.NTAXACCCF;
        }
        else
        {
            NCOMISSAONORMAL = npax > 0 ? (Math.Round(((ntotallocalinfo - ntotalnetlocal) / (npax)), 2)) : 0;
            NCOMISSAONORMALMO = NCOMISSAONORMAL / o.NCAMBIOCLIENTE;
            cNCOMISSAONORMALMO = NCOMISSAONORMALMO;
            NCOMISSAONORMALTEMP = NCOMISSAONORMAL;
        }

        //Calcula markup
        decimal nmarkup = new decimal(0.00);
        if (ntotallocalinfo > 0)
        {
            // For example, base 600 against total 900 gives a markup of 100 − 66.67 = 33.33. A
            // total of zero or less leaves the markup at 0.
            nmarkup = Math.Round((100 - (ntotallocalbase / (ntotallocalinfo) * 100)), 2);
        }


        decimal NLUCROVENDAMO = 0;
        decimal NLUCROVENDA = 0;
        // Per-pax commission, repasse, promoter and card fees are scaled by npax, then fixed item
        // costs are subtracted. The promoter commission used here is the loaded value, before the
        // promoter recalculation below.
        NLUCROVENDAMO = (NCOMISSAONORMALTEMP * npax) - (o.NCOMISSAOREPASSE * npax)
            - (o.NCOMISSAOPROMOTOR * npax) - ((o.NTAXAANTECCCEMPRESA + o.NTAXACCEMPRESA) * npax)
            - o.VLGUIA - o.VLESTACIONAMENTO - o.NTAXAPROVISAO - o.VLRESGATE - o.VLPARADA;

        //converte para moeda local

        NLUCROVENDA = o.NCAMBIOCLIENTE > 0 ? (Math.Round(NLUCROVENDAMO / o.NCAMBIOCLIENTE, 2)) : NLUCROVENDAMO;
        NLUCROVENDAMO = npax > 0 ? (Math.Round(NLUCROVENDAMO / (npax), 2)) : 0;
        NLUCROVENDA = npax > 0 ? (Math.Round(NLUCROVENDA / (npax), 2)) : 0;

        cPerEmissorDife cpedife = new cPerEmissorDife(o.trasacao);

        cContas cc = new cContas(o.trasacao);

        // Emissor commission is recalculated only while no emissor payment exists, so it is not
        // changed once a payment has been made. The guard checks NQUANTIDADE, the divisor.
        if (cc.GetPagamentoEmissor(o.IDVENDA, o.IDSEQITENS) == 0)
        {
            //coloca percentual emissor
            cPerEmissorDife.DadosComissaoEmissor dadosComissaoEmissor =
              cpedife.Calculacomissaotarifario
              (o.IDTARIFASERVICO.ToString(),
              o.IDCATEGORIACOMISSAO.ToString(),
              o.NTOTALITEM,
              ntotallocalbase,
              o.NCAMBIOFORNECEDOR,
              o.IDSERVICO.ToString(),
              o.DDATARESERVA.ToString("yyyy-MM-dd"),
              o.TIPOVENDA,
              o.idEmissorItem);

            // The emissor commission is divided by NQUANTIDADE as loaded and rounded to 2 places.
            // A quantity of 0 gives 0.
            decimal nperOriginal = dadosComissaoEmissor.peroriginal;
            decimal nperemissorlocal = dadosComissaoEmissor.percentual;

            decimal cNCOMISSAOEMISSOR = o.NQUANTIDADE > 0 ? (Math.Round(dadosComissaoEmissor.comissao / (o.NQUANTIDADE), 2)) : 0;
            decimal cNCOMISSAOEMISSORMO = o.NQUANTIDADE > 0 ? (Math.Round(dadosComissaoEmissor.comissaomo / (o.NQUANTIDADE), 2)) : 0;

            oup.addCampo("NPERORIGINAL", nperOriginal);
            oup.addCampo("NPEREMISSOR", nperemissorlocal);
            oup.addCampo("NCOMISSAOEMISSOR", cNCOMISSAOEMISSOR);
            oup.addCampo("NCOMISSAOEMISSORMO", cNCOMISSAOEMISSORMO);
        }

        // The promoter commission is recomputed only when the item has a promoter and either no
        // promoter payment exists or its percent is 0.
        if (o.IDPROMOTORITEM > 0)
        {

            if (oCon.getPagamentosPromotor(o.IDVENDA, o.IDSEQITENS, o.IDPROMOTORITEM) == 0 || o.NPERPROMOTOR == 0)
            {
                //VERIFICA O PERCENTUAL DO PROMOTOR CASO
                //O COM O VALOR SEJA ZERO
                cPerPromotor promotor = new cPerPromotor(transacao);
                (decimal NCOMISSAOPROMOTOR, decimal cNCOMISSAOPROMOTORMO) calculcomissao;

                // A zero percent is replaced by PerPromotor from the first row for that promoter,
                // or by 0 when there is none.
                if (o.NPERPROMOTOR == 0)
                {

                    DataTable dtPromotor = new DataTable();
                    dtPromotor = promotor.getPerPromotor(o.IDPROMOTORITEM.ToString(), false);

                    o.NPERPROMOTOR = dtPromotor.Rows.Count > 0 ? Convert.ToDecimal(dtPromotor.Rows[0]["PerPromotor"]) : 0;
                }

                // The tuple is split per unit only when NQUANTIDADE > 0. Otherwise the loaded
                // promoter values remain and are written below.
                calculcomissao = promotor.calcularComissaoPromotor(o.NPERPROMOTOR, ntotallocalinfo, ntotallocal);
                if (o.NQUANTIDADE > 0)
                {
                    o.NCOMISSAOPROMOTOR = calculcomissao.Item1 / o.NQUANTIDADE;
                    o.NCOMISSAOPROMOTORMO = calculcomissao.Item2 / o.NQUANTIDADE;
                }
            }

        }

        // The exception message starts with "#".
        if (o.NPAGODIRETOMO > ntotallocal)
        {
            throw new Exception((string.Format("#O valor do Pagamento Direto: {0} é maior que o Total do Item {1}", o.NPAGODIRETOMO, ntotallocal)));
        }

        cPagamentosDistribuidos cPagDist = new cPagamentosDistribuidos(transacao);
        List<Dictionary<string, object>> pagDist = cPagDist.BuscarPagamentosDistribuidoDoItem(o.IDITEM, false);
        // dynamic holds either the first row's Valor or int 0. The addition and comparison below
        // are resolved at run time.
        dynamic pagamentosDistribuidos = (pagDist.Any()) ? pagDist[0]["Valor"] : 0;

        if (o.NPAGODIRETOMO > ntotallocal)
        {
            throw new Exception((string.Format("#O valor do Pagamento Direto: {0} é maior que o Total do Item {1}", o.NPAGODIRETOMO, ntotallocal)));
        }

        // On refund, the distributed amount is set to the full item total, so the check below
        // throws whenever NPAGODIRETO is greater than zero.
        if (isReembolso) { pagamentosDistribuidos = ntotallocalinfo; }
        if (o.NPAGODIRETO + pagamentosDistribuidos > ntotallocalinfo)
        {
            throw new Exception((string.Format("#Pagamento Direto: {0} com o Pagamento Distribuido: {1} é maior que o Total do Item {2}", o.NPAGODIRETO, pagamentosDistribuidos, ntotallocalinfo)));
        }


        // Net totals are stored as computed, including the A/H adjustment.
        oup.addCampo("NTOTALNETMO", ntotalnetmo);
        oup.addCampo("NTOTALNET", ntotalnetlocal);

        // Per-pax values are rounded to 2 places and are 0 when npax is 0.
        oup.addCampo("NTARIFANETMO", (npax > 0 ? (Math.Round(ntarifanetmo / (npax), 2)) : 0));
        oup.addCampo("NTARIFANET", (npax > 0 ? (Math.Round(ntarifanetmoconv / (npax), 2)) : 0));
        oup.addCampo("NTOTALNETMO", ntotalnetmo);
        oup.addCampo("NTOTALNET", ntotalnetlocal);

        oup.addCampo("NTOTALITEMMO", ntotallocal);
        oup.addCampo("NTOTALITEM", ntotallocalinfo);

        oup.addCampo("NTARIFAMO", (npax > 0 ? Math.Round(ntarifa / npax, 2) : 0));
        oup.addCampo("NTARIFA", (npax > 0 ? (Math.Round(ntarifalocal / (npax), 2)) : 0));

        oup.addCampo("NCOMISSAONORMALMO", NCOMISSAONORMALMO);
        oup.addCampo("NCOMISSAONORMAL", NCOMISSAONORMAL);
        oup.addCampo("NCOMISSAOEMPRESA", NCOMISSAONORMALTEMP);
        oup.addCampo("NCOMISSAOEMPRESAMO", cNCOMISSAONORMALMO);


        //grava repasse
        oup.addCampo("NLUCROVENDAMO", NLUCROVENDA);
        oup.addCampo("NLUCROVENDA", NLUCROVENDAMO);
        // The repasse totals come from o's in-memory recalculation made above, not from the loaded
        // row.
        oup.addCampo("NTOTALREPASSEMO", o.NTOTALREPASSEMO);
        oup.addCampo("NTOTALREPASSE", o.NTOTALREPASSE);
        oup.addCampo("NCOMISSAOREPASSE", o.NCOMISSAOREPASSE);
        oup.addCampo("NCOMISSAOREPASSEMO", o.NCOMISSAOREPASSEMO);

        oup.addCampo("NCOMISSAONORMALREPASSE", o.NCOMISSAOREPASSE);
        oup.addCampo("NCOMISSAONORMALREPASSEMO", o.NCOMISSAOREPASSEMO);


        //gravamarkup
        oup.addCampo("NMARKUP", nmarkup);
        // NQUANTIDADE is overwritten with npax (pax times nights). Later runs then multiply taxes
        // and divide emissor and promoter commissions by this value.
        oup.addCampo("NQUANTIDADE", npax);
        oup.addCampo("NNOITES", noites);


        oup.addCampo("NCOMISSAOPROMOTOR", o.NCOMISSAOPROMOTOR);
        oup.addCampo("NCOMISSAOPROMOTORMO", o.NCOMISSAOPROMOTORMO);
        oup.addCampo("NPERPROMOTOR", o.NPERPROMOTOR);

        // The update is limited to this one item and runs under the given user id, inside the
        // transaction oup was created with.
        oup.addWhere("idItem", idItem);
        oup.Update(idusuarioSession);

    }

}
}
