/*
 * Builds the HTML price grids of room types against occupancies for a tariff's hotel items, and
 * runs the SQL reads on the TarifarioItemHotel table. Each grid builder loads room types from the
 * given cTipoQuartos and occupancies from a cOcupacaoQuartos that shares its transaction. It emits
 * one header row of occupancy names and one row per room type. In edit paths each cell is filled
 * from the stored row for that room type, found by linhaDoQuarto. The queries add WHERE clauses to
 * the common SELECT from consulta(), or run scalar lookups, and pass every numeric id through
 * valorInteiro before it is written into the SQL text.
 */
using System;
using System.Data;


namespace Seguranca
{
    /// <summary>
    /// Bound to the TarifarioItemHotel table name through the base constructor; grid builders and
    /// queries share only the inherited transaction and connection fields.
    /// </summary>
    public class cTarifarioItemHotel : cGeradorSql
    {
        public cTarifarioItemHotel()
            : base("TarifarioItemHotel")
        {
        }

        public cTarifarioItemHotel(System.Data.SqlClient.SqlTransaction ttransacao)
            : base("TarifarioItemHotel")
        {
            // A null transaction leaves the inherited transaction and connection as the base
            // constructor set them; otherwise both come from the caller's transaction.
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Retorna o campo de input com os quartos ocupacao na edicao
        /// </summary>
        /// <param name="_quartos"></param>
        /// <param name="tipoMoeda"></param>
        /// <returns></returns>
        public string getQuartosXocupacao(cTipoQuartos _quartos, string tipoMoeda, DataTable dtAlt)
        {
            // Picked whenever a third argument is given, even a null one; with a null dtAlt,
            // linhaDoQuarto finds no row and every input shows "0", as in the inclusion grid.
            return createQuartosXocupacaoParaEdicao(_quartos,tipoMoeda, dtAlt);
        }

        /// <summary>
        /// Retorna o campo de input com os quartos ocupacao na inclusao
        /// </summary>
        /// <param name="_quartos"></param>
        /// <param name="tipoMoeda"></param>
        /// <returns></returns>
        public string getQuartosXocupacao(cTipoQuartos _quartos, string tipoMoeda)
        {
            return createQuartosXocupacaoParaInclusao(_quartos, tipoMoeda);
        }

        /// <summary>
        /// Cria camp de input dos quartos x ocupação para ediçao
        /// </summary>
        /// <param name="_quartos"></param>
        /// <param name="tipoMoeda"></param>
        /// <returns></returns>
        private string createQuartosXocupacaoParaEdicao(cTipoQuartos _quartos, string tipoMoeda, DataTable dtAlt)
        {
            // Built with the room type object's transaction, so both lists are read in the same
            // transaction as the caller.
            cOcupacaoQuartos _ocupacao = new cOcupacaoQuartos(_quartos.trasacao);

            string idTipoQuarto = "";
            if (dtAlt != null && dtAlt.Rows.Count > 0)
                idTipoQuarto = dtAlt.Rows[0]["idTipoQuarto"].ToString();

            // dtQuartos gives the grid rows and dtOcupacoes the columns, so the grid always has
            // rooms × occupancies inputs.
            DataTable dtQuartos = _quartos.listaCadastroTipoQuarto();
            DataTable dtOcupacoes = _ocupacao.getTodosRegistros(false);
            string style_campo = "style=\"font-size:11px;font-weight:bold;\"";
            string style_div_linha = "style=\"margin-bottom:10px;\"";


            string s_start_div_global = "<div class='col-md-12 row'>\r\n";
            // The currency select is rendered with no options; its id and name join tipoMoeda into
            // the text, e.g. "VENDA" gives idMoedaVENDAHotel.
            string s_moedas = $@"                                <div class=""col-md-2"">
                                    <span>Moeda {tipoMoeda}</span>
                                    <select class=""form-control moeda"" id=""idMoeda{tipoMoeda}Hotel"" name=""idMoeda{tipoMoeda}Hotel"" required=""required""></select>
                                </div>
                              </div><br />";

            string s_d_html = "";
            // Header row starts with the QUARTOS label; occupancy cells are added on the first
            // room pass and the row is closed after the loop.
            string s_linha_1_cabecalho = $@"<div class=""col-md-12 row"" {style_div_linha}><div class=""col-md-1"" {style_campo}>QUARTOS</div>";

            string s_linha_qunato_ocupacao = "";


            // Each room type reads the dtAlt row with its own idTipoQuarto; a room type with no
            // stored row keeps "0" in every input.
            for (int i = 0; i < dtQuartos.Rows.Count; i++)
            {
                // Matching is by the text form of the id, so an int 3 in one table and a decimal 3
                // in the other would not match.
                DataRow drAlt = linhaDoQuarto(dtAlt, dtQuartos.Rows[i]["IdTipoQuarto"]);
                s_linha_qunato_ocupacao += "<div class='col-md-12 row'>";
                // The label id uses the loop index, not the room type id, so ids follow the order
                // that listaCadastroTipoQuarto returns.
                s_linha_qunato_ocupacao += string.Format("<div class=\"col-md-1\" {0} id=\"idQuarto{1}\" >{2}</div>", style_campo, i, dtQuartos.Rows[i]["dsNome"].ToString().ToUpper());

                for (int o = 0; o < dtOcupacoes.Rows.Count; o++)
                {
                    // Upper-cased before the fixed name checks below, so "Duplo" and "DUPLO" both
                    // match; any other description keeps "0".
                    var o_des = dtOcupacoes.Rows[o]["dsDescricao"].ToString().ToUpper();

                    // Header cells are added only on the first room row, so the header has one
                    // cell per occupancy; with no room types the header holds only QUARTOS.
                    if (i == 0)
                    {
                        s_linha_1_cabecalho += $@" <div class=""col-md-2"" {style_campo}><span>{o_des}</span></div>";
                    }

                    string _nValor = "0";

                    // tipoMoeda "VENDA" reads the nValorVenda* columns, any other value reads
                    // nValorNet*; e.g. tipoMoeda "NET" with "DUPLO" reads nValorNetDpl.
                    if (drAlt != null && o_des == "SINGLE")
                        _nValor = tipoMoeda == "VENDA" ? drAlt["nValorVendaSgl"].ToString() : drAlt["nValorNetSgl"].ToString();

                    if (drAlt != null && o_des == "DUPLO")
                        _nValor = tipoMoeda == "VENDA" ? drAlt["nValorVendaDpl"].ToString() : drAlt["nValorNetDpl"].ToString();

                    if (drAlt != null && o_des == "TRIPLO")
                        _nValor = tipoMoeda == "VENDA" ? drAlt["nValorVendaTpl"].ToString() : drAlt["nValorNetTpl"].ToString();

                    if (drAlt != null && o_des == "QUADRUPLO")
                        _nValor = tipoMoeda == "VENDA" ? drAlt["nValorVendaQdp"].ToString() : drAlt["nValorNetQdp"].ToString();

                    if (drAlt != null && o_des == "QUINTUPLO")
                        _nValor = tipoMoeda == "VENDA" ? drAlt["nValorVendaQui"].ToString() : drAlt["nValorNetQui"].ToString();

                    if (drAlt != null && o_des == "SEXTUPLO")
                        _nValor = tipoMoeda == "VENDA" ? drAlt["nValorVendaSex"].ToString() : drAlt["nValorNetSex"].ToString();

                    // Input name joins currency type, occupancy and row index, e.g.
                    // nValor-VENDA-DUPLO0 for the first room; the class nValor{tipoMoeda}{o_des}
                    // marks one occupancy column across all rooms.
                    s_linha_qunato_ocupacao += $@"<div class='col-md-2'>
                                    <input id='nValor-{tipoMoeda}-{o_des}{i}' 
                                           name='nValor-{tipoMoeda}-{o_des}{i}'
                                           value='{_nValor}'  
                                           type='text' 
                                           class='form-control nValor{tipoMoeda}{o_des} obdavia-decimal-2-N'  
                                    autocomplete='off'>
                                </div>";
                }

                // Each room row ends with an empty col-md-6 spacer, the same as the header row.
                s_linha_qunato_ocupacao += "<div class='col-md-6'></div></div>";
            }

            s_linha_1_cabecalho += "<div class=\"col-md-6\"></div></div>";
            string s_end_div_global = "</div>";

            // Pieces are joined in order: outer div, currency select, header, room rows, closing
            // div.
            return s_d_html + s_start_div_global + s_moedas + s_linha_1_cabecalho + s_linha_qunato_ocupacao + s_end_div_global;
        }

        /// <summary>
        /// Cria camp de input dos quartos x ocupação para inclusao
        /// </summary>
        /// <param name="_quartos"></param>
        /// <param name="tipoMoeda"></param>
        /// <returns></returns>
        private string createQuartosXocupacaoParaInclusao(cTipoQuartos _quartos, string tipoMoeda)
        {
            // Same layout and input names as the edit grid, so a form built by either one posts
            // the same keys; only the values differ.
            cOcupacaoQuartos _ocupacao = new cOcupacaoQuartos(_quartos.trasacao);

            DataTable dtQuartos = _quartos.listaCadastroTipoQuarto();
            DataTable dtOcupacoes = _ocupacao.getTodosRegistros(false);
            string style_campo = "style=\"font-size:11px;font-weight:bold;\"";
            string style_div_linha = "style=\"margin-bottom:10px;\"";


            string s_start_div_global = "<div class='col-md-12 row'>\r\n";
            string s_moedas = $@"                                <div class=""col-md-2"">
                                    <span>Moeda {tipoMoeda}</span>
                                    <select class=""form-control moeda"" id=""idMoeda{tipoMoeda}Hotel"" name=""idMoeda{tipoMoeda}Hotel"" required=""required""></select>
                                </div>
                              </div><br />";

            string s_d_html = "";
            string s_linha_1_cabecalho = $@"<div class=""col-md-12 row"" {style_div_linha}><div class=""col-md-1"" {style_campo}>QUARTOS</div>";

            string s_linha_qunato_ocupacao = "";


            //create body
            for (int i = 0; i < dtQuartos.Rows.Count; i++)
            {
                var i_nome = dtQuartos.Rows[i]["dsNome"].ToString();
                s_linha_qunato_ocupacao += "<div class='col-md-12 row'>";
                s_linha_qunato_ocupacao += string.Format("<div class=\"col-md-1\" {0} id=\"idQuarto{1}\" >{2}</div>", style_campo, i, dtQuartos.Rows[i]["dsNome"].ToString().ToUpper());

                for (int o = 0; o < dtOcupacoes.Rows.Count; o++)
                {
                    var o_des = dtOcupacoes.Rows[o]["dsDescricao"].ToString().ToUpper();
                    var o_ocupacao = dtOcupacoes.Rows[o]["idOcupacaoQuarto"].ToString().ToUpper();

                    // As in the edit grid, the header cells come from the first room pass only.
                    if (i == 0)
                    {
                        s_linha_1_cabecalho += $@" <div class=""col-md-2"" {style_campo}><span>{o_des}</span></div>";
                    }

                    // Every input starts at '0', whatever the occupancy.
                    s_linha_qunato_ocupacao += $@"<div class='col-md-2'>
                                    <input id='nValor-{tipoMoeda}-{o_des}{i}' 
                                           name='nValor-{tipoMoeda}-{o_des}{i}'
                                           value='0'  
                                           type='text' 
                                           class='form-control nValor{tipoMoeda}{o_des} obdavia-decimal-2-N'  
                                    autocomplete='off'>
                                </div>";
                }
                // Closes the room row after the spacer.
                s_linha_qunato_ocupacao += "<div class='col-md-6'></div></div>";
            }

            s_linha_1_cabecalho += "<div class=\"col-md-6\"></div></div>";

            string s_end_div_global = "</div>";

            return s_d_html + s_start_div_global + s_moedas + s_linha_1_cabecalho + s_linha_qunato_ocupacao + s_end_div_global;
        }

        /// <summary>
        /// Cria quartesxoucação com checkbox
        /// </summary>
        /// <param name="_quartos"></param>
        /// <param name="tipoMoeda"></param>
        /// <returns></returns>
        public string createQuartosXocupacaoComCheckbox(cTipoQuartos _quartos, string tipoMoeda, DataTable dtAlt = null)
        {
            // Builds a read-only grid: each cell has a checkbox whose id carries the sale price
            // and room data, next to a label showing that price; there is no currency select and
            // no outer wrapper.
            cOcupacaoQuartos _ocupacao = new cOcupacaoQuartos(_quartos.trasacao);            

            bool _isEdicao = false;
            // Edit mode needs only one row; each room type then reads the dtAlt row with its own
            // id, and one without a row shows "0,00".
            if (dtAlt != null && dtAlt.Rows.Count > 0)
            {
                _isEdicao = true;
            }

            DataTable dtQuartos = _quartos.listaCadastroTipoQuarto();
            DataTable dtOcupacoes = _ocupacao.getTodosRegistros(false);            
            string style_campo = "style=\"font-size:11px;font-weight:bold;\"";
            string style_div_linha = "style=\"margin-bottom:10px;\"";


            string s_d_html = "";
            // The header row uses the same layout as the input grids.
            string s_linha_1_cabecalho = $@"<div class=""col-md-12 row"" {style_div_linha}>
                                        <div class=""col-md-1"" {style_campo}>QUARTOS</div>";

            string s_linha_qunato_ocupacao = "";

            string s_checkbox = "";

            //create body
            for (int i = 0; i < dtQuartos.Rows.Count; i++)
            {
                // Found by room type id through linhaDoQuarto, as in the edit grid.
                DataRow drAlt = linhaDoQuarto(dtAlt, dtQuartos.Rows[i]["IdTipoQuarto"]);
                s_linha_qunato_ocupacao += "<div class='col-md-12 row'>";
                s_linha_qunato_ocupacao += string.Format("<div class=\"col-md-1\" {0} id=\"idQuarto{1}\" >{2}</div>", style_campo, i, dtQuartos.Rows[i]["dsNome"].ToString().ToUpper());

                for (int o = 0; o < dtOcupacoes.Rows.Count; o++)
                {
                    var o_des = dtOcupacoes.Rows[o]["dsDescricao"].ToString().ToUpper();
                    // Defaults use a comma decimal; stored values come from ToString, so their
                    // format follows the current culture.
                    string _valor = "0,00";
                    string _valorNet = "0,00";

                    if (_isEdicao && drAlt != null)
                    {
                        // Unlike the input grids, one cell reads both sale and net values;
                        // descriptions outside the six names keep "0,00".
                        switch (o_des)
                        {
                            case "SINGLE":
                                _valor = drAlt["nValorVendaSgl"].ToString();
                                _valorNet = drAlt["nValorNetSgl"].ToString();
                                break;
                            case "DUPLO":
                                _valor = drAlt["nValorVendaDpl"].ToString();
                                _valorNet = drAlt["nValorNetDpl"].ToString();
                                break;
                            case "TRIPLO":
                                _valor = drAlt["nValorVendaTpl"].ToString();
                                _valorNet = drAlt["nValorNetTpl"].ToString();
                                break;
                            case "QUADRUPLO":
                                _valor = drAlt["nValorVendaQdp"].ToString();
                                _valorNet = drAlt["nValorNetQdp"].ToString();
                                break;
                            case "QUINTUPLO":
                                _valor = drAlt["nValorVendaQui"].ToString();
                                _valorNet = drAlt["nValorNetQui"].ToString();
                                break;
                            case "SEXTUPLO":
                                _valor = drAlt["nValorVendaSex"].ToString();
                                _valorNet = drAlt["nValorNetSex"].ToString();
                                break;
                        }
                    }

                    // Header cells are again added on the first room only.
                    if (i == 0)
                    {
                        s_linha_1_cabecalho += $@" <div class=""col-md-2"" {style_campo}><span>{o_des}</span></div>";
                    }

                    // The checkbox id holds currency type, occupancy, row index, sale value with
                    // commas turned to dots, room type id and upper-cased room name, e.g.
                    // cbxValor-VENDA-DUPLO-0-150.00-3-STANDARD for "150,00"; the net value goes
                    // unchanged into data-valorNet, and all checkboxes of one currency type share
                    // the name cbxValor-{tipoMoeda}.
                    s_checkbox = string.Format(@"<input type=""checkbox"" 
                                         id='cbxValor-{0}-{1}-{2}-{3}-{4}-{5}' 
                                         data-valorNet='{6}' 
                                         name='cbxValor-{7}' 
                                         style=""margin-right: 2px;"" />",
                                tipoMoeda, o_des, i, _valor.Replace(",", "."),
                                dtQuartos.Rows[i]["IdTipoQuarto"].ToString(),
                                dtQuartos.Rows[i]["dsNome"].ToString().ToUpper(),
                                _valorNet,
                                tipoMoeda
                                );

                    // The label shows the sale value as stored, with its comma kept, and its id
                    // follows the input grids' pattern with a cbxValor prefix.
                    s_linha_qunato_ocupacao += string.Format(@"<div class='col-md-2' style=""display: flex;align-items: flex-start;"">
                                    {0}
                                    <label id='cbxValor-{1}-{2}{3}'                                                                                     
                                           class='form-control obdavia-decimal-2-N' style=""border: none;"">{4}</label>
                                </div>",
                                s_checkbox,
                                tipoMoeda, o_des, i, _valor
                    );
                }
                // Room rows here close without the col-md-6 spacer used in the other grids.
                s_linha_qunato_ocupacao += "</div>";
            }

            s_linha_1_cabecalho += "<div class=\"col-md-6\"></div></div>";

            string s_end_div_global = "";

            // The result starts with the header row.
            return s_end_div_global + s_d_html + s_linha_1_cabecalho + s_linha_qunato_ocupacao;
        }

        /// <summary>
        /// Shared SELECT with no WHERE clause; callers append " WHERE ...". The inner joins drop
        /// items whose tariff, regime, room type or either currency row is missing. Each *Value
        /// column joins id, symbol, conversion factor and culture with '|', and under SQL Server's
        /// default null handling it becomes NULL if any part is NULL.
        /// </summary>
        private string consulta()
        {
            string sSql = @"SELECT
	                    th.idTarifarioItemHotel,
					    th.idTarifario,
                        th.idSeqItensHotel,
	                    th.idTipoRegime, rh.dsNome as tipoRegime,
	                    th.idTipoQuarto, tq.dsNome as tipoQuarto,
	                    th.idMoedaVenda, 
                        mVenda.dsNome as moedaVenda,
                        cast(mVenda.IdMoeda as varchar) + '|' + mVenda.dsSimbolo + '|' + mVenda.dsFatorConversao + '|' + mVenda.cultureinfo as idMoedaVendaValue,
	                    th.nValorVendaSgl, 
	                    th.nValorVendaDpl,
	                    th.nValorVendaTpl,
	                    th.nValorVendaQdp,
	                    th.nValorVendaQui,
	                    th.nValorVendaSex,
	                    th.idMoedaNet,
                        mNet.dsNome as moedaNet,
                        cast(mNet.IdMoeda as varchar) + '|' + mNet.dsSimbolo + '|' + mNet.dsFatorConversao + '|' + mNet.cultureinfo as idMoedaNetValue,
	                    th.nValorNetSgl,
	                    th.nValorNetDpl,
	                    th.nValorNetTpl,
	                    th.nValorNetQdp,
	                    th.nValorNetQui,
	                    th.nValorNetSex
                    FROM
	                    TarifarioItemHotel th
                    JOIN Tarifario t on t.idTarifario = th.idTarifario    
                    JOIN RegimeHotel rh on rh.IdRegimeHotel = th.idTipoRegime
                    JOIN TipoQuartos tq on tq.IdTipoQuarto = th.idTipoQuarto
                    JOIN Moedas mVenda on mVenda.IdMoeda = th.idMoedaVenda
                    JOIN Moedas mNet on mnet.IdMoeda = th.idMoedaNet";



            return sSql;
        }

        public DataTable listaTodosItensHotel(object idTarifario, int idSeqItensHotel)
        {
            // Tariff t is joined in consulta(), which lets the other list methods filter on tariff
            // columns.
            var sSql = consulta();

            sSql += string.Format(" WHERE th.idTarifario = {0}", valorInteiro(idTarifario));

            // Zero or a negative sequence lists every hotel item of the tariff; a positive one
            // narrows the list to that sequence.
            if(idSeqItensHotel > 0)
            {
                sSql += string.Format(" AND th.idSeqItensHotel = {0}", idSeqItensHotel);
            }

            return executaQuerySql(sSql, false);
        }

        public DataTable listaTodosItensHotelPorServico(object idServico)
        {
            var sSql = consulta();

            // Filters through the joined Tarifario row, so this lists items of every tariff of the
            // service.
            sSql += string.Format(" WHERE t.idServico = {0}", valorInteiro(idServico));

            return executaQuerySql(sSql, false);
        }

        public DataTable listaTodosItensHotelPorRegime(object idServico, object idTipoRegime, object IDFORNECEDORTARHOTEL, string dtInicialVenda)
        {
            var sSql = consulta();

            // The sale date goes in as a quoted literal with quotes doubled; BETWEEN includes both
            // end dates, so a date equal to the final sale date still matches.
            sSql += string.Format(@" WHERE  '{0}'  BETWEEN t.dtVendaInicial AND	dtVendaFinal	                                                   
                                                    and t.idServico = {1} 
                                                    and th.idTipoRegime = {2} 
                                                    and t.idForncedor = {3}", 
                                                    dtInicialVenda?.Replace("'", "''"), valorInteiro(idServico), valorInteiro(idTipoRegime), valorInteiro(IDFORNECEDORTARHOTEL));

            return executaQuerySql(sSql, false);
        }

        public int listaIdTarifarioItemHotelPorIDQuarto(object idTarifario, object idTipoRegime, object idTipoQuarto)
        {
            // Yields the id of the item for that tariff, regime and room type, or 0 when no row
            // comes back or it is empty.
            object retorno = executaEscalar(string.Format(
                @" select tih.idTarifarioItemHotel from TarifarioItemHotel tih
                             where tih.idTarifario = {0}                          
                             and tih.idTipoRegime = {1}
                             and tih.idTipoQuarto = {2};", valorInteiro(idTarifario), valorInteiro(idTipoRegime), valorInteiro(idTipoQuarto)), false);

            if (retorno != null && retorno.ToString().Length > 0)
            {
                return Convert.ToInt32(retorno.ToString());
            }

            return 0;
        }

        public bool verificaRegimeCadastrado(object idTarifario, object idTipoRegime)
        {
            // True when at least one item of the tariff already uses the regime; top(1) stops at
            // the first match.
            object retorno = executaEscalar(string.Format(@"
                select top(1) tih.idTipoRegime from TarifarioItemHotel tih where  tih.idTarifario = {0} and tih.idTipoRegime = {1};", valorInteiro(idTarifario), valorInteiro(idTipoRegime)), false);

            if (retorno != null && retorno.ToString().Length > 0)
            {
                return true;
            }

            return false;
        }

        public int getIdSeqItensHotel(object idTarifario)
        {
            // Next sequence is the tariff's highest idSeqItensHotel plus one, so a tariff with no
            // items gets 1; ISNULL covers that empty case.
            object retorno = executaEscalar(string.Format("select ISNULL(MAX(tih.idSeqItensHotel),0)+1 as idSeqItensHotel from TarifarioItemHotel tih where tih.idTarifario = {0};", valorInteiro(idTarifario)),false);

            if(retorno != null && retorno.ToString().Length > 0)
            {
                return Convert.ToInt32(retorno);
            }

            // Reached only when the scalar comes back null or empty.
            return 0;
        }

        /// <summary>
        /// Ids are written into the SQL text as Int64 values.
        /// </summary>
        private static long valorInteiro(object valor)
        {
            // Invariant culture: "42" gives 42 and null gives 0; "4.2" or "abc" throw
            // FormatException, and a double 4.6 rounds to 5.
            return Convert.ToInt64(valor, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns the first stored row for the given room type id, or null when there is none.
        /// </summary>
        private static DataRow linhaDoQuarto(DataTable dtAlt, object idTipoQuarto)
        {
            // A null table means there is no stored data, so no room has a row.
            if (dtAlt == null)
                return null;

            // Both sides are compared as text, so an int 5 and a string "5" match; the first
            // matching row wins when a room type has more than one row.
            string id = Convert.ToString(idTipoQuarto);
            foreach (DataRow dr in dtAlt.Rows)
            {
                if (Convert.ToString(dr["idTipoQuarto"]) == id)
                    return dr;
            }

            return null;
        }
    }
}
