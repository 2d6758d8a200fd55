/*
 * Calculates and validates the money fields of a receptive sale item, and runs the SQL lookups
 * that list receptive sales, items, passengers and unpaid extras. The calculation methods read and
 * write the item's own properties, so they share state through the object. calcularDiferencaCambio
 * feeds calcularComissaoRepasse, calcularCambio copies converted foreign-currency values into
 * their national counterparts, and calcularTotalItem derives totals, commission and profit from
 * tariff, tax, discount and quantity. getMoedaItem loads the currency used for conversion once and
 * then reuses it. The query methods build SQL text by interpolation or concatenation, pass text
 * values through escaparTextoSql, and hand the text to the base class executors.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using static Seguranca.cGeradorSql;

namespace Seguranca
{
    public partial class cVendaItensReceptivo : cGeradorSql
    {

        /// <summary>
        /// Lists the items of one sale that have zero passengers and appear as the original item in
        /// at least one refund row of reembolsosreceptivos_paxs, matched on sale, item id and
        /// sequence, ordered by presentation date.
        /// </summary>
        public List<Dictionary<string, string>> consultaItensReceptivoReembolsados(int idVenda)
        {
            // SUBSTRING from position 0 keeps at most 19, 14, 19 and 3 characters of the supplier,
            // seller, service and sale-type texts. TOTALITEM comes back as text with dots turned
            // into commas, and the credit and direct paid amounts are summed into one column per
            // currency.
            string qr = $@"
                SELECT      vi.idItem,
                            vi.IDSEQITENS,
                            vi.IDVENDA,
                            vi.IDESCALA,
                            CONVERT(varchar(10), vi.DATAAPRESENTACAO, 103) DATAAPRESENTACAO,
                            vi.HORAAPRESENTACAO,
                            vi.idEmissorItem,
                            substring(p.dsRazao,0,20) AS nmFornecedor,
                            substring(ven.dsRazao,0,15) as nmVendedor,
                            substring(S.dsNome,0,20) AS dsServico,
                            vi.NTARIFA,
                            vi.NTAXADU,
                            vi.NTARIFAMO,
                            vi.NTARIFANETMO,
                            REPLACE(dbo.TotalItemPorMoedas(vi.iditem, vi.idmoeda, vi.NTOTALITEM, vi.NTOTALITEMMO), '.', ',') TOTALITEM,
                            vi.NTOTALITEMMO,
                            vi.NCAMBIOCLIENTE,
                            vi.NCOMISSAOREPASSEMO,
                            vi.NPAGOOUTROSMO,
                            vm.nPagoCartaoCccf,
                            vi.NTOTALITEM,
                            vi.NADT,
                            vi.NCHD,
                            vi.NCOLO,
                            vi.NMIDADE,
                            vi.FREE,
                            vi.NTARIFAMIDADE,
                            vi.NTARIFACOLO,
                            vi.NTARIFACHD,
                            vi.NTARIFAADT,
                            vi.NTARIFANETADTMO,
                            vi.NTARIFAADTMO,
                            vi.IDMOEDA,
                            vi.NNRQUARTOS,
                            vi.DSREGIME,
                            vi.DSTIPOAPARTAMENTO,
                            vi.DSLOCALIZADORHOTEL,
                            vi.DSRESERVA,
                            vi.DSFILECLIENTE,
                            substring(vi.TIPOVENDA,0,4) TIPOVENDA,
                            vi.NPAX,
                            vi.ORIGEM,
                            vi.NPAGOCCCREDITOMO + vi.NPAGODIRETOMO NPAGOCCCREDITOMO,
                            vi.NPAGOCCCREDITO + vi.NPAGODIRETO NPAGOCCCREDITO,
                            pdv.dsdescricao STATUSLEADS,
                            st.dsstatusservico,
                            st.idstatusservico,
                            DSAUTORIZACAO, 
                            vi.nimportadorvenda LocPortal,
                            vi.PROCESSADA,
                            isnull(s.dsCateg, '') dsCateg,
			 vi.idPacoteItem idPacote
             FROM VendaMes AS vm INNER JOIN
             VendaItens AS vi ON vm.idVenda = vi.IDVENDA
             left outer JOIN Servicos AS S ON S.IdServico = vi.IDSERVICO
             left outer join pessoas AS p ON p.idPessoa = vi.IDFORNECEDOR
             LEFT OUTER JOIN pessoas ven on ven.idpessoa = vi.idemissoritem
             LEFT OUTER JOIN LeadsPdv pdv on pdv.idLeadsPdv = vi.IDLEADSPDV
             LEFT JOIN statusservicos st on st.idstatusservico = vi.IDSTATUSSERVICO
             WHERE       vi.IDVENDA = {idVenda} 
            and vi.npax = 0
            and exists (select top(1) r.idvenda from reembolsosreceptivos_paxs r where r.idvenda = {idVenda} and r.iditemoriginal = vi.idItem and r.idseqitensoriginal = vi.IDSEQITENS)
            order by vi.DATAAPRESENTACAO "; 

            return this.executaQuerySqlList(qr, false);
        }

        /// <summary>
        /// Returns the currency of IDMOEDA and loads it through the current transaction only on the
        /// first call. Later calls return the cached object, so changing IDMOEDA after the first
        /// call does not load a different currency.
        /// </summary>
        public cMoeda getMoedaItem()
        {
            if (moedaItem == null)
            {
                moedaItem = new cMoeda(trasacao);
                moedaItem.addWhere("idMoeda", IDMOEDA);
                moedaItem.CarregarObj();
            }

            return moedaItem;
        }

        /// <summary>
        /// Throws on the first rule broken, in this order: missing service; then, for any currency
        /// other than 1, a missing client or supplier rate, or a supplier rate above the client
        /// rate; and, for currency 1, a service flagged nNacInt = 1. For example, a client rate of
        /// 5.00 with a supplier rate of 5.20 throws the "não pode ser maior" message.
        /// </summary>
        public void validarItem()
        {
            if (this.IDSERVICO == 0)
            {
                throw new Exception("Informe o serviço");
            }
            // The service is loaded for every item that has a service id, although only the
            // currency-1 branch reads its nNacInt flag.
            cServico servico = new cServico(trasacao);
            servico.addWhere("IdServico", this.IDSERVICO);
            servico.Carregar();

            if (this.IDMOEDA != 1)
            {

                if (this.NCAMBIOFORNECEDOR == 0 || this.NCAMBIOCLIENTE == 0)
                {
                    throw new Exception("Deve-se informar os valores dos cambios Cliente e Fornecedor");
                }
                if (this.NCAMBIOFORNECEDOR > this.NCAMBIOCLIENTE)
                {
                    throw new Exception("Câmbio Fornecedor não pode ser maior que o câmbio Cliente");
                }
            }
            else
            {
                if (servico.getValorAsInt("nNacInt") == 1)
                {
                    throw new Exception("Para serviços internacionais não pode ser utilizada a moeda Real!");
                }
            }
        }

        /// <summary>
        /// Derives the discount percentage from the foreign-currency discount and tariff; for
        /// example, 15 on a tariff of 300 gives 5. A zero tariff returns early and leaves
        /// NPERDESCONTO unchanged, which avoids dividing by zero.
        /// </summary>
        public void calcularMarkup()
        {
            if (this.NTARIFAMO == 0)
            {
                return;
            }

            this.NPERDESCONTO = (NVALORDESCONTOMO * 100) / this.NTARIFAMO;
        }

        /// <summary>
        /// Converts NTARIFAMO into NTARIFA with the client rate, or with 1 when the currency is 1
        /// or the rate is zero. It then converts the remaining MO fields through cambioValoresMO.
        /// </summary>
        public void calcularCambio()
        {
            cMoeda moeda = getMoedaItem();
            decimal vlCambio = this.IDMOEDA == 1 ? 1 : this.NCAMBIOCLIENTE;
            if (vlCambio == 0)
            {
                vlCambio = 1;
            }

            NTARIFA = moeda.calcularCambio(this.NTARIFAMO, vlCambio);
            // When NFORMALANCAMENTO is 1, every other MO field is converted with a rate of 1,
            // while NTARIFA keeps the value it got above with the real rate.
            if (this.NFORMALANCAMENTO == 1)
            {
                vlCambio = 1;
            }
            cambioValoresMO(moeda, vlCambio);
        }

        /// <summary>
        /// Uses reflection to pair each public property whose name ends in "MO" with the property
        /// of the same name minus that suffix, for example NTOTALITEMMO with NTOTALITEM, and writes
        /// the converted MO value into that partner. Properties with no partner are skipped.
        /// NTARIFA is excluded so the value set in calcularCambio survives.
        /// </summary>
        private void cambioValoresMO(cMoeda moeda, decimal vlCambio)
        {
            var fieldMos = GetType().GetProperties().Select(o => o).Where(o => o.Name.EndsWith("MO"));
            foreach (var fieldMo in fieldMos)
            {
                string fieldName = fieldMo.Name.Substring(0, fieldMo.Name.Length - 2);
                PropertyInfo fieldValue = GetType().GetProperty(fieldName);
                if ((fieldValue != null) && (fieldValue != null) && (fieldValue.Name != "NTARIFA"))
                {
                    // A null MO value converts to 0. The partner property must accept a decimal,
                    // because SetValue on a property of another type throws.
                    decimal valorMO = Convert.ToDecimal(fieldMo.GetValue(this, null));
                    decimal valorCambiado = moeda.calcularCambio(valorMO, vlCambio);
                    fieldValue.SetValue(this, valorCambiado, null);
                    var v = fieldMo.GetValue(this);
                }
            }
        }

        /// <summary>
        /// Builds the item total in foreign (MO) and national currency and multiplies it by
        /// quantity. It then derives per-unit company commission and profit, and only after that
        /// adds the extra expenses to the totals. This order matters because commission and profit
        /// are computed from the totals before the extras are added.
        /// </summary>
        public void calcularTotalItem()
        {
            cMoeda moeda = getMoedaItem();
            // Same rate rule as calcularCambio: currency 1 or a zero client rate falls back to 1.
            decimal cambio = this.IDMOEDA == 1 ? 1 : this.NCAMBIOCLIENTE;
            if (cambio == 0)
            {
                cambio = 1;
            }

            decimal vlDifCambio;
            decimal vlOutrasDespesas;
            // With NFORMALANCAMENTO 0, the MO total is tariff plus boarding tax minus discount,
            // and both the national total and the extras are converted with the rate. Otherwise,
            // the tariff is converted first and added to the MO tax minus discount; the national
            // total equals that MO total, and the extras stay unconverted.
            if (this.NFORMALANCAMENTO == 0)
            {
                // Example: tariff 100, tax 10 and discount 5 give an MO total of 105 per unit.
                this.NTOTALITEMMO = (this.NTARIFAMO) + (this.NTAXAEMBARQUEMO) - this.NVALORDESCONTOMO;
                vlOutrasDespesas = this.NADICLUCROMO + this.NADICDESPESAMO + this.NDIFERENCACAMBIOMO;
                vlDifCambio = moeda.calcularCambio(vlOutrasDespesas, cambio);
                this.NTOTALITEM = moeda.calcularCambio(this.NTOTALITEMMO, cambio);
            }
            else
            {
                decimal vlTarifaMoedaNacional = moeda.calcularCambio(this.NTARIFAMO, cambio);
                NTOTALITEMMO = (this.NTAXAEMBARQUEMO - this.NVALORDESCONTOMO) + vlTarifaMoedaNacional;
                vlOutrasDespesas = this.NADICLUCROMO + this.NADICDESPESAMO + this.NDIFERENCACAMBIOMO;
                vlDifCambio = vlOutrasDespesas;
                this.NTOTALITEM = this.NTOTALITEMMO;
            }

            // With quantity 2, the unit total of 105 becomes 210. Quantity 0 zeroes both totals,
            // and the method stops before any division by quantity.
            this.NTOTALITEM *= this.NQUANTIDADE;
            this.NTOTALITEMMO *= this.NQUANTIDADE;

            if (this.NQUANTIDADE == 0)
            {
                return;
            }
            // Continuing the example with NTOTALNETMO 160: commission is (210 - 160) / 2 = 25 per
            // unit. With no repasse, extra profit or exchange difference, profit is ((25 - 0 + 5)
            // * 2 + 0 + 0) / 2 = 30, rounded to two decimals.
            this.NCOMISSAOEMPRESAMO = (this.NTOTALITEMMO - this.NTOTALNETMO) / this.NQUANTIDADE;
            this.NCOMISSAOEMPRESA = (this.NTOTALITEM - this.NTOTALNET) / this.NQUANTIDADE;
            decimal vlLucro = ((this.NCOMISSAOEMPRESAMO - this.NCOMISSAOREPASSEMO + this.NVALORDESCONTOMO) * this.NQUANTIDADE) + this.NADICLUCROMO + this.NDIFERENCACAMBIOMO;
            this.NLUCROVENDAMO = Math.Round((vlLucro / this.NQUANTIDADE), 2);
            // The extras raise the totals here, after commission and profit were taken. The MO
            // total gets the raw extras, while the national total gets vlDifCambio, which was
            // converted only in the NFORMALANCAMENTO 0 branch.
            this.NTOTALITEMMO += vlOutrasDespesas;
            this.NTOTALITEM += vlDifCambio;
        }

        /// <summary>
        /// Keeps NCOMISSAONORMALMO and NPERCOMISSAO consistent over the base from
        /// calcularBaseComissao. When the changed field is NPERCOMISSAO, the value is computed from
        /// the percentage and rounded to cents; in every case the percentage is then recomputed
        /// from the value. Example: tariff 250 with index 1.25 gives a base of 200, and 10% gives a
        /// value of 20, which maps back to 10%. A zero base forces the percentage to 0.
        /// </summary>
        public void calcularComissaoEmpresa(string temTaxaDu, decimal indiceComissao, string nmCampoAlterado = "")
        {
            decimal vlBaseComissao = calcularBaseComissao(indiceComissao);
            if (nmCampoAlterado == "NPERCOMISSAO")
            {
                this.NCOMISSAONORMALMO = Math.Round((vlBaseComissao * this.NPERCOMISSAO / 100), 2);
            }
            if (vlBaseComissao != 0)
            {
                this.NPERCOMISSAO = this.NCOMISSAONORMALMO / vlBaseComissao * 100;
            }
            else
            {
                this.NPERCOMISSAO = 0;
            }
            // The company commission is overwritten with the normal commission value, replacing
            // whatever calcularTotalItem stored there.
            this.NCOMISSAOEMPRESAMO = NCOMISSAONORMALMO;
        }

        /// <summary>
        /// Applies the same value/percentage pairing as calcularComissaoEmpresa to the pass-on
        /// commission, but without an index and without rounding. Its base adds the exchange
        /// difference, extra profit and extra expense to the tariff.
        /// </summary>
        public void calcularComissaoRepasse(string nmCampoAlterado = "")
        {
            decimal vlBaseComissao = this.NTARIFA;
            if (this.NFORMALANCAMENTO == 0)
            {
                vlBaseComissao = this.NTARIFAMO;
            }
            // Recomputes NDIFERENCACAMBIOMO first so the base includes the current exchange
            // difference instead of the one stored earlier.
            calcularDiferencaCambio();
            vlBaseComissao += this.NDIFERENCACAMBIOMO + this.NADICLUCROMO + this.NADICDESPESAMO;
            if (nmCampoAlterado == "NPERCOMISSAOREPASSE")
            {
                this.NCOMISSAONORMALREPASSEMO = vlBaseComissao * this.NPERCOMISSAOREPASSE / 100;
            }
            if (vlBaseComissao != 0)
            {
                this.NPERCOMISSAOREPASSE = this.NCOMISSAONORMALREPASSEMO / vlBaseComissao * 100;
            }
            else
            {
                this.NPERCOMISSAOREPASSE = 0;
            }
        }

        /// <summary>
        /// Example: quantity 2, MO tariff 100, client rate 5.50 and supplier rate 5.20 give 2 * 100
        /// * 0.30 = 60. The difference is set to zero when either currency id is 1 or either rate
        /// is zero. When IDMOEDANET is 0 or below and the other checks pass, the previous value is
        /// left in place.
        /// </summary>
        public void calcularDiferencaCambio()
        {
            if (this.IDMOEDA == 1 || this.IDMOEDANET == 1 || this.NCAMBIOCLIENTE == 0 || this.NCAMBIOFORNECEDOR == 0)
            {
                this.NDIFERENCACAMBIOMO = 0;
                return;
            }
            if (this.IDMOEDANET > 1)
            {
                this.NDIFERENCACAMBIOMO = this.NQUANTIDADE * this.NTARIFAMO * (this.NCAMBIOCLIENTE - this.NCAMBIOFORNECEDOR);
            }
        }

        /// <summary>
        /// The base is NTARIFAMO when NFORMALANCAMENTO is 0 and NTARIFA otherwise. It is divided by
        /// the index only when the index is positive, so an index of 0 or below leaves the tariff
        /// as is.
        /// </summary>
        public decimal calcularBaseComissao(decimal indiceComissao)
        {
            decimal vlBaseComissao = this.NTARIFA;
            if (this.NFORMALANCAMENTO == 0)
            {
                vlBaseComissao = this.NTARIFAMO;
            }
            if (indiceComissao > 0)
            {
                vlBaseComissao = vlBaseComissao / indiceComissao;
            }
            return vlBaseComissao;
        }

        /// <summary>
        /// Pairs NVALORDESCONTOMO with NPERDESCONTO against the current NTOTALITEMMO, which already
        /// includes quantity and extras if calcularTotalItem ran before. Example: a total of 200 at
        /// 10% gives a discount of 20. The percentage is then recomputed from the value, and a zero
        /// total sets it to 0.
        /// </summary>
        public void calcularDesconto(string nmCampoAlterado = "")
        {
            decimal vlTotalItemMoedaExt = this.NTOTALITEMMO;
            if (nmCampoAlterado == "NPERDESCONTO")
            {
                this.NVALORDESCONTOMO = (vlTotalItemMoedaExt * this.NPERDESCONTO) / 100;
            }
            if (vlTotalItemMoedaExt != 0)
            {
                this.NPERDESCONTO = (this.NVALORDESCONTOMO / vlTotalItemMoedaExt) * 100;
            }
            else
            {
                this.NPERDESCONTO = 0;
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal; for example,
        /// d'agua becomes d''agua. Null stays null and concatenates as empty text.
        /// </summary>
        private static string escaparTextoSql(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        /// <summary>
        /// Splits a comma list, trims each entry and keeps only entries that parse as int, so "1,
        /// x, 3" becomes "1,3".
        /// </summary>
        private static string filtrarListaInteiros(string valores)
        {
            int numero;
            return string.Join(",", valores.Split(',').Select(v => v.Trim()).Where(v => int.TryParse(v, out numero)));
        }

        /// <summary>
        /// Returns the ids of sales that have an item with exactly this hotel locator, excluding
        /// sales whose nSituacao is 3.
        /// </summary>
        public DataTable VerificaLocalizador(string loc)
        {
            string qr = @"
                SELECT  vi.idvenda
                FROM	VendaItens vi
                JOIN VendaMes vm on vi.idvenda = vm.idvenda
                where	vm.nSituacao <> 3 and vi.DSLOCALIZADORHOTEL = '" + escaparTextoSql(loc) + @"'
            ";

            return this.executaQuerySql(qr, true);
        }

        /// <summary>
        /// Works like VerificaLocalizador, but matches the trimmed reservation code and also
        /// returns the item sequence; a null reserva throws on Trim.
        /// </summary>
        public List<Dictionary<string, object>> VerificaReserva(string reserva)
        {
            string qr = @"
                SELECT  vi.idvenda, vi.idseqitens
                FROM	VendaItens vi
                JOIN VendaMes vm on vi.idvenda = vm.idvenda
                where	vm.nSituacao <> 3 and vi.DSRESERVA = '" + escaparTextoSql(reserva.Trim()) + @"' ";
            return this.executaQuerySqlListDynamic(qr, true, false);
        }

        /// <summary>
        /// Lists the sale's items whose sequence is not yet linked to the given passenger, together
        /// with any other passenger already linked through VendaPax. An item linked to several
        /// other passengers appears once per link.
        /// </summary>
        public DataTable ListaItemPaxReceptivo(int idvenda, int idpaxreceptivo)
        {
            string qr = string.Format(@"
                SELECT  vi.iditem, vi.idseqitens, vp.idpaxreceptivo
                FROM	VendaItens vi
                        LEFT JOIN VendaPax vp on vp.idvenda = vi.idvenda and vi.idSeqItens = vp.idSeqItens
                WHERE	vi.idvenda = {0} and not vi.idseqitens In (SELECT vpp.idseqitens from vendapax vpp where  vpp.idvenda = {1} and vpp.idpaxreceptivo = {2})
            ", idvenda, idvenda, idpaxreceptivo);

            return this.executaQuerySql(qr, false);
        }

        /// <summary>
        /// Lists every item of the sale with each of its VendaPax links; an item without a link
        /// appears once with null passenger columns.
        /// </summary>
        public DataTable ListaItemPaxReceptivo(int idvenda)
        {
            string qr = string.Format(@"
                SELECT  vi.iditem, vi.idseqitens, vp.idvendapax, idpaxreceptivo
                FROM	VendaItens vi
                        LEFT JOIN VendaPax vp on vp.idvenda = vi.idvenda and vi.idSeqItens = vp.idSeqItens
                WHERE	vi.idvenda = {0}
            ", idvenda);

            return this.executaQuerySql(qr, false);
        }

        /// <summary>
        /// Lists sales whose flprospectar equals prospectar, one row per principal passenger, with
        /// optional filters for PDV, period, issuer and a text search.
        /// </summary>
        public List<Dictionary<string, string>> listaVendasProspectar(
            bool verVendasTodosEmissores, int idusuarioSession, string idLeadsPdv, int qualPeriodo,
            string periodoInicial, string periodoFinal, string txtPesquisa, string tpFiltro, int prospectar)
        {
            string caseIdPdv = "";
            // "0" selects sales with no PDV. A list that includes id 0 selects those as well as the
            // listed ids. Any other non-empty value filters by the listed ids only, and an empty
            // string adds no filter.
            if (idLeadsPdv == "0")
            {
                caseIdPdv = " AND (vm.idLeadsPdvGeral is null or vm.idLeadsPdvGeral = 0)";
            }
            else if (idLeadsPdv.Split(',').Select(v => v.Trim()).Contains("0"))
            {
                caseIdPdv = " AND ((vm.idLeadsPdvGeral is null or vm.idLeadsPdvGeral = 0) or " +
                    " (vm.idLeadsPdvGeral IN(" + filtrarListaInteiros(idLeadsPdv) + "))) ";
            }
            else if (idLeadsPdv != "")
            {
                caseIdPdv = " AND (vm.idLeadsPdvGeral IN(" + filtrarListaInteiros(idLeadsPdv) + "))";
            }


            // When not all issuers may be seen, only sales whose issuer person belongs to the
            // session user are returned.
            string withRestrictions = verVendasTodosEmissores ? "" : string.Format(" AND usu.idusuario = {0}", idusuarioSession);
            string withQualPeriodo = "";
            // qualPeriodo 1 filters by arrival date and 2 by issue date; any other value applies
            // no period filter. In both cases the two bounds are inclusive.
            if (qualPeriodo == 1)
            {
                withQualPeriodo = "AND vm.dDataChegada between '" + escaparTextoSql(periodoInicial) + "' and '" + escaparTextoSql(periodoFinal) + "'";
            }
            else if (qualPeriodo == 2)
            {
                withQualPeriodo = "AND vm.ddataemissao between '" + escaparTextoSql(periodoInicial) + "' and '" + escaparTextoSql(periodoFinal) + "'";
            }


            // When the sale has no arrival or departure date, the query falls back to DDATAIN of
            // the lowest-sequence item and DDATAOUT of the highest-sequence item. Dates are
            // formatted as dd/mm/yyyy by style 103.
            string qr = string.Format(@"select ld.descricao as StatusLeads,
	vm.idemissor,
	emis.dsRazao as nomeEmissor, 
	pes.dsrazao, 
	pax.nmPax, 
	vm.idVenda, 
	CASE	WHEN vm.dDataChegada IS NULL 
		THEN (select top(1)convert(varchar(10), vendaitens.DDATAIN, 103)  from VendaItens where vendaitens.idvenda = vm.idVenda order by IDSEQITENS) 
			ELSE convert(varchar(10), COALESCE(vm.dDataChegada,  '0001-01-01'), 103)
		END AS dDataChegada,
	CASE	WHEN vm.dDataSaida IS NULL
		THEN (select top(1)convert(varchar(10), vendaitens.DDATAOUT, 103)  from VendaItens where vendaitens.idvenda = vm.idVenda order by IDSEQITENS desc) 
			ELSE convert(varchar(10), COALESCE(vm.dDataSaida,  '0001-01-01'), 103)
		END AS dDataSaida,
		vm.nAdt,
		vm.nChd,
		vm.nColo,
		vm.nMidade,
		vm.idIdioma,
		idi.dsNome as Idioma,
		pax.dsTelefone,
		vm.dsemail,  
		(select top(1)IDSEQITENS from    VendaItens where vendaitens.idvenda = vm.idVenda order by IDSEQITENS) as idseqitens ,
		CASE WHEN hot.nmfantasia IS NULL 
			THEN hot.dsrazao
			ELSE hot.nmfantasia
			END Hotel


		from vendaMes vm
		left outer join paxReceptivo pax on pax.idVenda = vm.idVenda
		left outer join pessoas emis on vm.idemissor = emis.idpessoa
		left outer join pessoas pes on pes.idpessoa = vm.idCliente
		left outer join pessoas hot on hot.idpessoa = vm.idHotel
		LEFT JOIN   usuarios usu ON  usu.idpessoa = vm.idemissor
		left outer join idiomas idi on idi.idIdioma = vm.idIdioma 
		left outer join LeadsPdvGeral ld on ld.idLeadsPdvGeral = vm.idLeadsPdvGeral     
		WHERE (vm.nSituacao <> 3) AND pax.flPrincipal = 'SIM'
AND  (vm.flprospectar = {0}) 
{1}
{2} 
{3}", prospectar, caseIdPdv, withQualPeriodo, withRestrictions);



            // The search clause is appended after the first string.Format so that its {0}
            // placeholder survives, and the second Format then fills it. An unknown tpFiltro adds
            // no clause. The search text is upper-cased so it matches the UPPER applied to the
            // column.
            if (txtPesquisa.Trim() != "")
            {
                switch (tpFiltro)
                {
                    case "nomePax":
                        qr += " AND (UPPER(vm.dsNomePax) LIKE '%{0}%')";
                        break;
                    case "cliente":
                        qr += " AND (UPPER(pes.dsRazao) LIKE '%{0}%') ";
                        break;
                    case "venda":
                        qr += " AND (vm.idvenda LIKE '%{0}%') ";
                        break;
                    case "emissor":
                        qr += " AND (UPPER(emis.dsrazao) LIKE '%{0}%') ";
                        break;
                    case "email":
                        qr += " AND (UPPER(vm.dsemail) LIKE '%{0}%') ";
                        break;
                }
                qr = string.Format(qr, escaparTextoSql(txtPesquisa.Trim().ToUpper()));
            }
            return this.executaQuerySqlList(qr, false);
        }

        /// <summary>
        /// Returns only the item id and sequence of every item of the sale.
        /// </summary>
        public List<Dictionary<string, string>> ListaItemReceptivo(int idvenda)
        {
            string qr = string.Format(@"
                SELECT  vi.IDITEM, vi.IDSEQITENS
                FROM	VendaItens vi
                WHERE	vi.idvenda = {0}
            ", idvenda);

            return this.executaQuerySqlList(qr, false);
        }

        /// <summary>
        /// Filters by sale when idvenda is positive. Otherwise it filters by item dthora, from
        /// dataInicial up to but not including the day after dataFinal, so the whole final day is
        /// included whatever its time. Only sales with nsistema 1 are returned, one row per item
        /// joined with the sale header.
        /// </summary>
        public List<Dictionary<string, string>> CarregarVendasReceptivo(int idvenda, DateTime dataInicial, DateTime dataFinal)
        {
            string wherePorVenda = $"vm.idvenda = {idvenda}";
            string wherePorData = "vi.dthora >= '" + dataInicial.ToString("yyyy-MM-dd") + "' and vi.dthora < '" + dataFinal.Date.AddDays(1).ToString("yyyy-MM-dd") + "' ";
            string whereCondicao = idvenda > 0 ? wherePorVenda : wherePorData;

            string qr = @" SELECT vi.idItem, vi.idVenda, vi.idSeqItens,
                                ser.dsNome servico, frn.dsrazao fornecedor,  hot.dsrazao hotel,
                                CONVERT(varchar, vi.DDATAIN, 103) dataIn, DSVOOIN vooIN, DSHORAIN horaIn, CONVERT(varchar, vi.DDATAOUT, 103) dataOut,
                                DSVOOOUT vooOut,  DSHORAOUT horaOut, CONVERT(varchar, DATAAPRESENTACAO, 103) dataApreserntacao,
                                horaApresentacao, vi.DSDESCRICAO1 descricao,
                                gui.dsrazao guia,  mot.dsrazao motorista, 
                                ttf.dsnome tipoTransfer,  vi.NADT nADT,
                                vi.NCHD nCHD, vi.NCOLO nINF,
                                vi.NMIDADE nMI, vi.FREE nFREE, vm.idVenda,
                        CONVERT(varchar, dsIncluiu, 103)        dataInclusao,
                        CONVERT(varchar, dDataEmissao, 103)     dataEmissao,
                        CONVERT(varchar, dDataContabil, 103)    dataContabil,
                        vm.idEmpresa idEmpresa,
                        nmunidade           unidade,
                        vm.idEmissor idEmissor,
                        emi.dsrazao emissor,
                        vm.idTipoTurismo idTipoTurismo,
                        tpt.dsnome tipoTurismo,
                        vm.idcliente idCliente,
                        cli.dsrazao cliente,
                        vm.IdPacote idPacote,
                        pct.dsnome pacote,
                        vm.dsObservacoes1 observacoes,
                    ser.DescritivoVoucher
                        from vendames    vm
                        LEFT JOIN unidades    uni ON  uni.idunidade		=	vm.IdEmpresa
                        LEFT JOIN pessoas     emi ON  emi.idPessoa		=	vm.idEmissor
                        LEFT JOIN TipoTurismo tpt ON  tpt.idTipoTurismo   =	vm.idTipoTurismo
                        LEFT JOIN pessoas     cli ON  cli.idPessoa		=	vm.idcliente
                        LEFT JOIN Pacotes     pct ON  pct.IdPacote		=   vm.idpacote
                        LEFT JOIN vendaitens vi on vi.idvenda = vm.idvenda
                        LEFT JOIN Servicos      ser ON  ser.IdServico		=   vi.IDSERVICO
                        LEFT JOIN pessoas       frn ON  frn.idpessoa		=	vi.IDFORNECEDOR
                        LEFT JOIN pessoas       hot ON  hot.idpessoa		=	vi.IDHOTELITEM
                        LEFT JOIN pessoas       gui ON  gui.idpessoa		=	vi.IDGUIA
                        LEFT JOIN pessoas       mot ON  mot.idpessoa		=	vi.idMotorista
                        LEFT JOIN Veiculos      vei ON  vei.IDVEICULO		=	vi.IDVEICULO
                        LEFT JOIN TipoTransfer  ttf ON  ttf.idTipoTransfer  =   vi.idTipoTransfer
                        where  	vm.nsistema = 1 and " + whereCondicao + @"   order by vm.idvenda asc
            ";

            return this.executaQuerySqlList(qr, false);
        }

        /// <summary>
        /// Returns sale headers only, with the same choice of filter: by id when idvenda is
        /// positive, otherwise by dDataEmissao between the two day strings, inclusive. Only sales
        /// with nsistema 1 are returned.
        /// </summary>
        public List<Dictionary<string, string>> CarregarDadosGeraisDaVenda(int idvenda, DateTime dataInicial, DateTime dataFinal)
        {
            string wherePorVenda = $"idvenda = {idvenda}";
            string wherePorData = "dDataEmissao between '" + dataInicial.ToString("yyyy-MM-dd") + "' and '" + dataFinal.ToString("yyyy-MM-dd") + "' ";
            string whereCondicao = idvenda > 0 ? wherePorVenda : wherePorData;

            string qr = @"
                select  idVenda,
                        CONVERT(varchar, dsIncluiu, 103)        dataInclusao,
                        CONVERT(varchar, dDataEmissao, 103)     dataEmissao,
                        CONVERT(varchar, dDataContabil, 103)    dataContabil,
                        vm.idEmpresa		idEmpresa,
                        nmunidade			unidade,
                        vm.idEmissor		idEmissor,
                        emi.dsrazao 		emissor,
                        vm.idTipoTurismo	idTipoTurismo,
                        tpt.dsnome			tipoTurismo,
                        vm.idcliente		idCliente,
                        cli.dsrazao			cliente,
                        vm.IdPacote			idPacote,
                        pct.dsnome			pacote,
                        vm.dsObservacoes1   observacoes
                from   	vendames    vm
                        LEFT JOIN	unidades	uni	ON	uni.idunidade		=	vm.IdEmpresa
                        LEFT JOIN	pessoas		emi	ON	emi.idPessoa		=	vm.idEmissor
                        LEFT JOIN	TipoTurismo tpt	ON	tpt.idTipoTurismo   =	vm.idTipoTurismo
                        LEFT JOIN	pessoas		cli	ON	cli.idPessoa		=	vm.idcliente
                        LEFT JOIN	Pacotes		pct	ON	pct.IdPacote		=   vm.idpacote
                where  	vm.nsistema = 1 and
                        " + whereCondicao + @"
                order by idvenda asc
            ";

            return this.executaQuerySqlList(qr, false);
        }

        /// <summary>
        /// idvenda is converted with Convert.ToInt64, so a non-numeric value throws and null
        /// becomes 0. Items come back in sequence order.
        /// </summary>
        public List<Dictionary<string, string>> CarregarDadosItensReceptivo(object idvenda)
        {
            long nrVenda = Convert.ToInt64(idvenda);
            string qr = $@"
                        SELECT	vi.idItem,
                                vi.idVenda,
                                vi.idSeqItens,
                                ser.dsNome servico,
                                frn.dsrazao fornecedor,
                                hot.dsrazao hotel,
                                CONVERT(varchar, vi.DDATAIN, 103) dataIn,
                                DSVOOIN vooIN,
                                DSHORAIN horaIn,
                                CONVERT(varchar, vi.DDATAOUT, 103) dataOut,
                                DSVOOOUT vooOut,
                                DSHORAOUT horaOut,
                                CONVERT(varchar, DATAAPRESENTACAO, 103) dataApreserntacao,
                                horaApresentacao,
                                vi.DSDESCRICAO1 descricao,
                                gui.dsrazao guia,
                                mot.dsrazao motorista,
                                vei.dsveiculo,
                                ttf.dsnome tipoTransfer,
                                vi.NADT nADT,
                                vi.NCHD nCHD,
                                vi.NCOLO nINF,
                                vi.NMIDADE nMI,
                                vi.FREE nFREE
                        FROM	VendaItens	vi
                                LEFT JOIN Servicos		ser	ON	ser.IdServico		=   vi.IDSERVICO
                                LEFT JOIN pessoas		frn	ON	frn.idpessoa		=	vi.IDFORNECEDOR
                                LEFT JOIN pessoas		hot	ON	hot.idpessoa		=	vi.IDHOTELITEM
                                LEFT JOIN pessoas		gui	ON	gui.idpessoa		=	vi.IDGUIA
                                LEFT JOIN pessoas		mot	ON	mot.idpessoa		=	vi.idMotorista
                                LEFT JOIN Veiculos      vei	ON	vei.IDVEICULO		=	vi.IDVEICULO
                                LEFT JOIN TipoTransfer	ttf	ON	ttf.idTipoTransfer  =   vi.idTipoTransfer
                        WHERE	IDVENDA = {nrVenda}
                        order by idseqitens asc
            ";

            return this.executaQuerySqlList(qr, false);
        }

        /// <summary>
        /// Lists EXTRA items of sales whose nSituacao is not 3 and whose total minus NPAGOCCCREDITO
        /// is still above what was paid on RECEBEREXTRA accounts for the same sale and sequence.
        /// Example: total 500 with credit 200 leaves a VLEXTRA of 300; if 100 was paid, 300 is
        /// above 100, so the item is listed.
        /// </summary>
        public List<Dictionary<string, string>> ListaItensExtraSemPagamento(bool verVendasTodosEmissores, int flclassificacao, int idusuarioSession)
        {
            string restriction = verVendasTodosEmissores ? "" : string.Format(" AND usu.idusuario = {0}", idusuarioSession);
            // When flclassificacao is 0, results are restricted to the session user's items even
            // if all issuers may be seen.
            if (flclassificacao == 0)
            {
                restriction = string.Format(" AND usu.idusuario = {0}", idusuarioSession);
            }

            // The pg subquery sums payments per sale and sequence. The ISNULL around vlPago makes
            // an item with no payments compare against 0.
            string qr = @"
                SELECT	vi.idVenda Venda,
                        vi.IDSEQITENS,
                        u.nmunidade Unidade,
                        nmPax Pax,
                        case when vm.nSituacao = 0 then 'P' when vm.nSituacao = 1 then 'R' when nSituacao = 2 then 'AA' else 'C' end Situacao,
                        fon.dsrazao Fornecedor,
                        cli.dsrazao Cliente,
                        gui.dsrazao Guia,
                        ven.dsrazao Vendedor,
                        s.dsnome Servico,
                        CONVERT(varchar, vm.dDataEmissao, 103) AS Emissao,
                        CONVERT(varchar, vi.ddatareserva, 103) AS Reserva,
                        pg.vlPago,
                        vi.NTARIFAMO,
                        vi.NCAMBIOFORNECEDOR,
                        vi.NTARIFA,
                        vi.NTOTALNETMO,
                        vi.NTOTALITEM,
                        vi.DSLOCALIZADORHOTEL,
                        vi.idItem,
                        (vi.NTOTALITEM - vi.NPAGOCCCREDITO) as VLEXTRA,
vi.NPAGOCCCREDITO
                FROM    VendaMes 				    vm
                        LEFT JOIN	VendaItens		vi	ON	vi.idvenda		= vm.idvenda
                        LEFT JOIN unidades 			u	ON	u.idunidade		= vm.idempresa
                        LEFT JOIN	paxReceptivo    pr	ON	pr.idVenda		= vm.idvenda	AND	pr.flPrincipal	= 'SIM'
                        LEFT JOIN	pessoas			fon ON  fon.idpessoa 	= vi.IDFORNECEDOR
                        LEFT JOIN	pessoas			cli ON  cli.idpessoa	= vm.idCliente
                        LEFT JOIN	pessoas			gui ON  gui.idpessoa	= vi.IDGUIA
                        LEFT JOIN	pessoas			ven ON  ven.idpessoa	= vi.idemissoritem
                        LEFT JOIN   usuarios        usu ON  usu.idpessoa    = vi.idEmissorItem
                        LEFT JOIN	Servicos		s   ON	s.IdServico		= vi.IDSERVICO
                        LEFT JOIN (	SELECT	ISNULL(SUM(ISNULL(p.nvalor, 0)), 0) AS vlPago, c.idvenda, c.idseqitens
                                    FROM    contas AS c
                                            JOIN Pagamentos P ON P.IdConta = c.idconta
                                    WHERE 	c.dsoperacao = 'RECEBEREXTRA'
                                            AND NOT	c.idvenda 		IS NULL
                                            AND NOT c.IDSEQITENS 	IS NULL
                                    GROUP BY c.idvenda, c.idseqitens
                                  )   pg on pg.idvenda = vi.IDVENDA and pg.idseqitens = vi.IDSEQITENS
                WHERE   vm.nSituacao 		!=	3
                        AND	vi.TIPOVENDA	=	'EXTRA'
                        AND	(vi.NTOTALITEM - vi.NPAGOCCCREDITO)  >   isnull(pg.vlPago,0) 
                        " + restriction + @"
            ";

            return this.executaQuerySqlList(qr, false);
        }
    }
}
