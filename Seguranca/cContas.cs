/*
 * Builds and runs SQL for the contas table, which holds receivable and payable entries. The
 * constructors bind the object to that table and, optionally, to a caller's transaction. Static
 * helpers return UPDATE or DELETE text that the caller must run, while instance methods run their
 * queries through inherited executors. Free-text inputs pass through escapaSql before they are
 * concatenated, and several comma-separated id lists pass through listaNumerica. The naberfech
 * column carries an entry's state: the close helper sets it to 1, the open helper sets it to 0,
 * and marking an invoice with item accounts sets it to 2.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Seguranca
{
    public partial class cContas : cGeradorSql
    {
        /// <summary>
        /// Binds to the contas table with no transaction, passing null and an empty string for the
        /// base's other two arguments.
        /// </summary>
        public cContas()
           : base("contas", null, "")
        {
        }

        /// <summary>
        /// Used by every entry-building method in this class, so all of their reads and inserts
        /// share the caller's transaction.
        /// </summary>
        public cContas(SqlTransaction ttransacao)
            : base("contas")
        {
            // The connection is taken from the transaction, so commands issued through this object
            // run on the same connection and inside the same unit of work. With null, the base's
            // defaults stay in place.
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Accepts only digits, commas and spaces, so a value can be placed straight into an IN
        /// (...) list or a numeric comparison. Example: "12, 15" comes back unchanged, and "1a"
        /// throws ArgumentException. Null and the empty string are returned as they are, with no
        /// check.
        /// </summary>
        private static string listaNumerica(string valor)
        {
            if (valor != null && valor.Any(ch => (ch < '0' || ch > '9') && ch != ',' && ch != ' '))
            {
                throw new ArgumentException("Valor inválido.");
            }
            return valor;
        }

        /// <summary>
        /// Returns the statement instead of running it, so the caller decides when and in which
        /// transaction it runs. With operador "IN", idContasSelecionadas may be a list such as
        /// "3,4". With any other value it is compared as a single id.
        /// </summary>
        public static string fecharContaPorIdContas(string idContasSelecionadas, string operador = "")
        {
            if (operador == "IN")
            {
                return "update contas set naberfech=1 where idconta in (" + listaNumerica(idContasSelecionadas) + ");";
            }
            else
            {
                return "update contas set naberfech=1 where idconta = " + listaNumerica(idContasSelecionadas) + ";";
            }
        }

        /// <summary>
        /// Mirrors fecharContaPorIdContas, but writes naberfech 0 so the entries count as open
        /// again.
        /// </summary>
        public static string abrirContaPorIdContas(string idContasSelecionadas, string operador = "")
        {
            if (operador == "IN")
            {
                return "update contas set naberfech=0 where idconta in (" + listaNumerica(idContasSelecionadas) + ");";
            }
            else
            {
                return "update contas set naberfech=0 where idconta = " + listaNumerica(idContasSelecionadas) + ";";
            }
        }

        /// <summary>
        /// Because idconta is a single int, both branches match one row. Example: 7 with "IN" gives
        /// DELETE CONTAS WHERE IDCONTA in (7);.
        /// </summary>
        public static string removerContasPorIdContas(int idconta, string operador = "")
        {
            if (operador == "IN")
            {
                return string.Format("DELETE CONTAS WHERE IDCONTA in ({0}); ", idconta);
            }
            else
            {
                return string.Format("DELETE CONTAS WHERE IDCONTA = {0}; ", idconta);
            }
        }

        /// <summary>
        /// Marks entries as checked against an invoice when conferido is 0, and unmarks them
        /// otherwise. registros is the comma list of idconta values that is checked by
        /// listaNumerica.
        /// </summary>
        public DataTable marcarConferidos(int fatura, string registros, int conferido, string dtVencimento, string dtConferencia, string faturaPessoa, string usuario, int gerarContasItens)
        {
            string qr = "";
            registros = listaNumerica(registros);
            dtVencimento = escapaSql(dtVencimento);
            dtConferencia = escapaSql(dtConferencia);
            faturaPessoa = escapaSql(faturaPessoa);
            usuario = escapaSql(usuario);

            // Marking touches only rows that are still open (naberfech 0) and not yet on an
            // invoice. Rows that already carry an nrfatura keep it, so one call cannot move
            // entries from one invoice to another.
            if (conferido == 0)
            {
                // With gerarContasItens 1, the marked rows also move to naberfech 2. The Situacao
                // filters in grid2 count this as still open alongside 0.
                if (gerarContasItens == 1)
                {
                    qr = string.Format("UPDATE contas set nrfatura = {0}, dtvencimento = '{1}', dtconferencia = '{2}', dsfaturapessoa = '{3}', idUsuarioConferiu = '{4}', naberfech = 2 where naberfech = 0 and nrfatura is null and idconta in ({5})", fatura, dtVencimento, dtConferencia, faturaPessoa, usuario, registros);
                }
                else
                {
                    qr = string.Format("UPDATE contas set nrfatura = {0}, dtvencimento = '{1}', dtconferencia = '{2}', dsfaturapessoa = '{3}', idUsuarioConferiu = '{4}' where naberfech = 0 and nrfatura is null and idconta in ({5})", fatura, dtVencimento, dtConferencia, faturaPessoa, usuario, registros);
                }
            }
            else
            {
                // Unmarking clears only rows that belong to the given invoice, and puts them back
                // to naberfech 0. dtvencimento and idUsuarioConferiu are not reset, so they keep
                // the values written when the row was marked.
                qr = string.Format("UPDATE contas set nrfatura = NULL,  dtconferencia = NULL, dsfaturapessoa = NULL, naberfech = 0 where idconta in ({0}) and nrfatura = {1} ", registros, fatura);
            }

            qr = string.Format(qr, fatura, registros, dtVencimento, dtConferencia, faturaPessoa, usuario);

            return this.executaQuerySql(qr, false);
        }

        /// <summary>
        /// Builds a per-scale report from sale items left-joined to their entries, runs it, and
        /// hands the final SQL text back through sqlretorno.
        /// </summary>
        public DataTable grid2(string DataInicial, string DataFinal, string Escala, int Pessoa, string TipoTitulo, string Filial, int Servico, int QualPeriodo, string Fatura, int Situacao, int idPacote, out string sqlretorno)
        {
            string qr = "";
            string like = "";
            DataInicial = escapaSql(DataInicial);
            DataFinal = escapaSql(DataFinal);
            Escala = listaNumerica(Escala);
            TipoTitulo = listaNumerica(TipoTitulo);
            Filial = listaNumerica(Filial);
            Fatura = listaNumerica(Fatura);
            // Each row calls three database functions with the item's scale and the entry's
            // creditor/debtor. The totals below are sums over each group of the GROUP BY.
            string select = " select dbo.fnc_vendasdaescala(vit.idescala, c.idcreddev, '', '') as vendasdaescala,\r\n            dbo.fnc_vtptitulosdaescala(vit.idescala, c.idcreddev,'','') as titulosdaescala, \r\n\t        dbo.fnc_vlpagodaescala(vit.idescala, c.idcreddev,'','')as vlpagodaescala, ";
            select += " vit.IDESCALA idEscala, s.dsnome as Servico, c.dtconferencia, usu.nmusuario, isNull(sum(vIt.NPAX),0) totalPax, isNull(sum(c.vltitulo),0) total, mo.dsSimbolo, isNull(sum(c.vltitulomo),0) totalMoeda,\r\n            c.dtconferencia dataConferencia, c.nrfatura Fatura, pes.dsRazao, vIt.DATAAPRESENTACAO as dataServico, c.dsobservacao\r\n            from vendaItens as vIt \r\n            LEFT OUTER JOIN contas c on c.idvenda = vIt.IDVENDA and c.idseqitens = vIt.IDSEQITENS \r\n            LEFT OUTER JOIN VendaMes vM on vM.idVenda = vIt.IDVENDA and vm.nsituacao <> 3\r\n            LEFT OUTER JOIN tipotitulo tP on tp.idtipotitulo = c.idtptitulo \r\n            LEFT OUTER JOIN pessoas pes on pes.idPessoa = c.idcreddev  \r\n            LEFT OUTER JOIN servicos s on s.IdServico = vit.idservico \r\n            LEFT OUTER JOIN moedas mo on mo.IdMoeda = c.idmoeda  \r\n            left outer join Pacotes pc on pc.IdPacote = vM.idpacote\r\n            left outer join usuarios usu on usu.idusuario = c.idUsuarioConferiu";
            // The WHERE opens two parentheses. The filters added next stay inside the inner one,
            // so an invoice number given later can be OR-ed against all of them together.
            select += " WHERE (( 0=0 ";

            // QualPeriodo picks the date that bounds the range: 0 uses the item's reservation
            // date, 1 its presentation date, 2 the entry's due date, and 3 the earliest
            // presentation date among the sale's items. Any other value falls back to the due
            // date.
            if (QualPeriodo == 0)
            {
                select += " AND vIt.DDATARESERVA between '" + DataInicial + "' and '" + DataFinal + "' ";
            }
            else if (QualPeriodo == 1)
            {
                select += " AND  vIt.DATAAPRESENTACAO between '" + DataInicial + "' and '" + DataFinal + "' ";
            }
            else if (QualPeriodo == 2)
            {
                select += " AND  c.dtvencimento between '" + DataInicial + "' and '" + DataFinal + "' ";
            }
            else if (QualPeriodo == 3)
            {
                select += " AND ((select min(DATAAPRESENTACAO) from vendaitens where idvenda = vm.idvenda) between '" + DataInicial + "' and '" + DataFinal + "' )";
            }
            else
            {
                select += " AND  c.dtvencimento between '" + DataInicial + "' and '" + DataFinal + "' ";
            }

            if (Escala != "")
            {
                select += " AND vIt.IDESCALA in(" + Escala + ")";
            }

            if (Pessoa != 0)
            {
                select += string.Format(" AND c.idcreddev = {0}", Pessoa);
            }

            if (Filial != "")
            {
                select += " AND vIt.idunidade in (" + Filial + ") ";
            }

            if (Servico != 0)
            {
                select += string.Format(" AND s.idservico = {0}", Servico);
            }

            if (idPacote != 0)
            {
                select += string.Format(" and (vM.IDPACOTE = {0}) ", idPacote);
            }

            if (TipoTitulo != "")
            {
                qr = " AND tp.idtipotitulo in (" + TipoTitulo + ") ";
            }

            // The title-type filter is held in qr and appended here, after the other filters, so
            // it is still inside the inner parenthesis.
            select = select + " " + qr + " ";

            // With no invoice, or invoice "0", both parentheses are closed. Otherwise rows of that
            // invoice are included even when they fall outside the period and the other filters.
            // Example: Fatura "15" gives WHERE (( 0=0 AND ... ) or c.nrfatura = 15 ).
            if (Fatura == "" || Fatura == "0")
            {
                select += " ))";
            }
            else
            {
                select = select + ") or c.nrfatura = " + Fatura + " )";
            }

            // The Situacao condition is appended after the closing parentheses, so it also limits
            // rows that the invoice OR brought in. For 0, open or checked rows are kept, and with
            // an invoice only rows that are unbilled or on that invoice. Values other than 0, 10,
            // 20, 30, 40 and 50 add no status filter.
            if (Situacao == 0)
            {
                if (Fatura == "" || Fatura == "0")
                {
                    like = " AND (c.naberfech = 0 or c.naberfech = 2) ";
                }
            }
            if (Situacao == 0 && (Fatura != "" && Fatura != "0"))
            {
                like = " AND (c.nrfatura is null or c.nrfatura = " + Fatura + ") and (c.naberfech = 0 or c.naberfech = 2)  ";
            }

            // Situacao 10 keeps rows that already have an invoice number, or, when Fatura is
            // given, only rows on that invoice. Either way the rows must still be open or checked.
            if (Situacao == 10)
            {
                if (Fatura == "" || Fatura == "0")
                {
                    like = " AND c.nrfatura is not null and (c.naberfech = 0 or c.naberfech = 2)  ";
                }
            }

            if (Situacao == 10 && (Fatura != "" && Fatura != "0"))
            {
                like = " AND (c.nrfatura = " + Fatura + ") and (c.naberfech = 0 or c.naberfech = 2)  ";
            }

            // Situacao 20 and 30 both keep open, unbilled rows and split them by scale: 20 keeps
            // items that have one, 30 items that have none. 40 keeps every open, unbilled row.
            if (Situacao == 20)
            {
                like = " AND c.nrfatura is null and vIt.idescala is not null and c.naberfech = 0 ";
            }

            if (Situacao == 30)
            {
                like = " AND c.nrfatura is null and vIt.idescala is null and c.naberfech = 0  ";
            }

            if (Situacao == 40)
            {
                like = " AND c.nrfatura is null and c.naberfech = 0 ";
            }

            // Situacao 50 keeps closed rows (naberfech 1), narrowed to the given invoice when
            // there is one.
            if (Situacao == 50)
            {
                if (Fatura == "" || Fatura == "0")
                {
                    like = " AND  c.naberfech = 1 ";
                }
            }
            if (Situacao == 50 && (Fatura != "" && Fatura != "0"))
            {
                like = " AND (c.nrfatura = " + Fatura + ") and c.naberfech =1 ";
            }

            select += like;
            select += "  group by vit.IDESCALA, s.dsnome, mo.dsSimbolo, usu.nmusuario,c.dtconferencia, c.nrfatura, c.idcreddev,pes.dsRazao, vIt.DATAAPRESENTACAO, c.dsobservacao order by pes.dsRazao,c.idcreddev, vit.idescala";

            select = string.Format(select, DataInicial, DataFinal, Pessoa, TipoTitulo, Filial, Servico, QualPeriodo, Fatura, idPacote);
            // The caller receives the exact text that was run, after the final Format.
            sqlretorno = select;

            return this.executaQuerySql(select, true);
        }

        /// <summary>
        /// Runs the SP_Contas_Receptivo_Fatura procedure. Arguments are passed by position, so
        /// their order here decides which parameter each value fills.
        /// </summary>
        public DataTable provisionarContas(string DataInicial, string DataFinal, int Pessoa, string TipoTitulo, int Situacao, string Filial, int Servico, int QualPeriodo, string Fatura, string idEscala, int idPacote)
        {

            // The literal text "undefined" is treated as no scale at all.
            if (idEscala == "undefined")
            {
                idEscala = "";
            }
            DataInicial = escapaSql(DataInicial);
            DataFinal = escapaSql(DataFinal);
            TipoTitulo = escapaSql(TipoTitulo);
            Filial = escapaSql(Filial);
            Fatura = escapaSql(Fatura);
            idEscala = escapaSql(idEscala);
            // Every argument, the numeric ones included, is sent as a quoted literal.
            string qr = string.Format("SP_Contas_Receptivo_Fatura '{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', '{9}', '{10}' ", DataInicial, DataFinal, Pessoa, TipoTitulo, Situacao, Filial, Servico, QualPeriodo, Fatura, idEscala, idPacote);
            qr = string.Format(
                qr,
                DataInicial,
                DataFinal,
                Pessoa,
                TipoTitulo,
                Situacao,
                Filial,
                Servico,
                QualPeriodo,
                Fatura,
                idEscala,
                idPacote);

            return this.executaQuerySql(qr, true);
        }

        /// <summary>
        /// idcontas is passed as a quoted string. nrfatura and idpessoa are written unquoted, after
        /// the digit check.
        /// </summary>
        public List<Dictionary<string, string>> ContasTitulosMarcados(string idcontas, string nrfatura, string idpessoa)
        {
            string sql = "sp_contas_titulos_marcados '" + escapaSql(idcontas) + "'," + listaNumerica(nrfatura) + ", " + listaNumerica(idpessoa);

            return this.executaQuerySqlList(sql, false);
        }

        /// <summary>
        /// Returns idtitulo as text when at least one entry carries it as its invoice number. When
        /// none does, it returns "". Example: "120" comes back as "120" if any row has nrfatura
        /// 120.
        /// </summary>
        public string verificaTituloDeFaturaAgrupada(string idtitulo)
        {
            string sql = "select top(1) c.nrfatura\r\n                                        from contas c  \r\n                                        where c.nrfatura = " + listaNumerica(idtitulo) + ";";

            object ret = this.executaEscalar(sql, false);

            // The length check turns both "no row", where ret is null, and a database null, whose
            // ToString is empty, into "".
            if ((ret != null) && (ret.ToString().Length > 0))
            {
                return ret.ToString();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Returns an UPDATE that sets naberfech to opCaixa on every entry of the affected
        /// invoices. It returns "" when neither item-account parameter is above zero, or when no
        /// invoice source is given.
        /// </summary>
        public string atualizaCaixaPorFatura(cParametros cParametros, string idFaturaBaixa, int opCaixa, int idfatagrupada, string idContasSelecionadas)
        {
            int gerarcontasitens = cParametros.getParametroPorChaveInt(cParametros, "gerarcontasitensreceptivo");
            int gerarcontasitensFaturamentoEmissivo = cParametros.getParametroPorChaveInt(cParametros, "gerarcontasitensFaturamentoEmissivo");

            if ((gerarcontasitens > 0) || (gerarcontasitensFaturamentoEmissivo > 0))
            {
                // A grouped-invoice id takes precedence. The invoices are the idtitulo values of
                // entries that have payments recorded under that grouped invoice.
                if (idfatagrupada > 0)
                {
                    return string.Format(" update contas set naberfech = {0} where nrfatura in\r\n(select ct.idtitulo from pagamentos pg\r\njoin contas ct on ct.idconta = pg.idconta\r\nwhere pg.idfatagrupada = {1}) ", opCaixa, idfatagrupada);
                }
                else if (!string.IsNullOrEmpty(idContasSelecionadas))
                {
                    // Without a grouped invoice, the invoices are the idtitulo values of the
                    // selected entries. Example: selecting entries 3 and 4 whose idtitulo is 50
                    // updates every row with nrfatura 50.
                    return string.Format(" update contas set naberfech = {0} where nrfatura in\r\n(select idtitulo from contas\r\nwhere idconta in ({1})) ", opCaixa, listaNumerica(idContasSelecionadas));
                }
            }

            return "";
        }

        /// <summary>
        /// Runs the SP_Contas_Emissivo procedure with thirteen positional, quoted arguments.
        /// </summary>
        public List<Dictionary<string, string>> ContasEmissivoFatura(string Fatura, int idMoeda, int qualPeriodo, string numTitulo, string Autorizacao, string dataInicial, string dataFinal, int Pessoa, string Filial, string Cliente, string TipoTitulo, int Agrupamento, int TipoConta, string bsp, out string sqlretorno)
        {
            string qr = "";

            qr = string.Format("SP_Contas_Emissivo '{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', '{9}', '{10}','{11}','{12}' ", escapaSql(Fatura), idMoeda, qualPeriodo, escapaSql(numTitulo), escapaSql(Autorizacao), escapaSql(dataInicial), escapaSql(dataFinal), Pessoa, escapaSql(Filial), escapaSql(Cliente), escapaSql(TipoTitulo), Agrupamento, TipoConta);

            // The procedure call text is returned to the caller alongside the rows.
            sqlretorno = qr;

            return this.executaQuerySqlList(qr, true);
        }


         /// <summary>
         /// Builds the emissive-invoice listing inline as one SELECT wrapped in an outer query,
         /// runs it, and returns the final text through sqlretorno.
         /// </summary>
         public List<Dictionary<string, string>> ContasEmissivoFatura_bkp08_09(string Fatura, int idMoeda, int qualPeriodo, string numTitulo, string Autorizacao, string dataInicial, string dataFinal, int Pessoa, string Filial, string Cliente, string TipoTitulo, int Agrupamento, int TipoConta, string bsp, out string sqlretorno)
        {
            string qr = "";
            string bspsql = "FAB";
            Fatura = listaNumerica(Fatura);
            Filial = listaNumerica(Filial);
            Cliente = listaNumerica(Cliente);
            TipoTitulo = listaNumerica(TipoTitulo);
            dataInicial = escapaSql(dataInicial);
            dataFinal = escapaSql(dataFinal);
            Autorizacao = escapaSql(Autorizacao);

            // dsrazao comes from the first row of empresas. The financed party and its document
            // come from the sale's card when the entry has idCartoesDaVenda, and from the
            // creditor/debtor otherwise.
            qr = "select   (select top(1) dsrazao from empresas) as dsrazao,  case vm.nsituacao when 0 then\r\n'PRO' when 1 then 'RAS'  when 2 then 'AA' else 'MAN' end as nsituacao, '0' as NumIntegrador, c.nrfatura, \r\ncase when c.idCartoesDaVenda is null then p.dsrazao else cv.dsnome end as Nomefinanciado,  \r\ncase when cv.idcontacontabil is null then p.dsRazao else ct.nmcontacontabil end as ContaEntrada, \r\ncase when c.idCartoesDaVenda is null then p.dscnpjcpf else cv.dscpfcnpj end as Docfinanciado,  ";
            qr = qr + "c.contabsp,c.idconta, c.tpconta,c.idtitulo,c.idparcela, idsequenciaparcela, c.idvenda, \r\ncase c.dsnfautorizacao when  '' then\r\nc.dsobservacao\r\nelse\r\nc.dsnfautorizacao end as dsnfautorizacao,\r\ncv.nNumeroCartao,\r\n\tconvert(varchar(10),dtemissao,103) as dtemissao,\r\n\tconvert(varchar(10),dtvencimento,103) as dtvencimento,\r\n\tvltitulo,\t\r\nvm.idcliente,\r\n\tc.idmoeda,\r\n\tc.vltitulomo,\t\r\n\tc.dsobservacao,\r\n\tc.nboleto,\r\n\tc.idbanco,\r\n\tc.idtptitulo, dsoperacao,\r\n\tvltaxacobranca,\r\n\tc.idservico,\r\n\tc.idunidade,\r\n\tnaberfech,\r\n\tc.idcentrocusto, \r\n\tcve.dsrazao as NomeClientedaVenda, c.idcreddev,p.dsRazao NomePessoa,  (vm.dssolicitante) as Solicitante, \tp.dsTelefones, p.dscelular,\r\n\tp.dsEmail, t.dstipotitulo TipoTitulo, \tm.dsSimbolo Moeda,\r\n\tcase when a.dsnome is null then at.dsnome\r\n    else a.dsnome end as Banco,\r\n\tcase when a.dsnome is null then at.dsnome else a.dsnome  end as Agrupamento,\r\n\tcase when c.idcartoesdavenda is null then b.dsbanco else ap.dsAgrupamento end as Cobranca,\r\n\ts.DsNome Pacote,\r\n\tu.nmunidade Filial,\r\n\tcc.dsNome CentroCusto,\r\n\tvm.idemissor,\r\n\tusu.nmfantasia as NomeEmissor,";

            qr = qr + "\tcase c.tpconta when 1 then\r\n\t'R'\r\n\tELSE\r\n\t'P'\r\n\tend as TC, ";

            // Payment totals use the local-currency amounts (nvalor) when idmoeda is 1 and the
            // foreign ones (nvalormo) otherwise. The balance is the matching title amount minus
            // that sum. Example: vltitulo 300 with payments of 100 and 50 gives VlPago 150 and
            // Saldo 150.
            qr = qr + @"CASE c.idmoeda WHEN 1 THEN 
	 isnull((select isnull(sum(nvalor),0) from Pagamentos Pg 
	 where pg.idconta = c.idconta),0) 
	 ELSE 
	 isnull((select isnull(sum(nvalormo),0) from Pagamentos Pg 
	 where pg.idconta = c.idconta),0) 
	 END as VlPago,
    CASE c.idmoeda WHEN 1 THEN 
	(isnull((c.vltitulo - (select isnull(sum(nvalor),0) from Pagamentos Pg 
	 where pg.idconta = c.idconta)),0))
	ELSE 
	(isnull((c.vltitulomo - (select isnull(sum(nvalormo),0) from Pagamentos Pg 
	where pg.idconta = c.idconta)),0)) 
	END as Saldo, ";

            qr += @"
       CASE c.idmoeda WHEN 1 THEN 
	   isnull((c.vltitulo - (select isnull(sum(nvalor),0) from Pagamentos Pg 
	   where pg.idconta = c.idconta)),0)	 
	    ELSE 
	   (isnull((c.vltitulomo - (select isnull(sum(nvalormo),0) from Pagamentos Pg 
	   where pg.idconta = c.idconta)),0))   
	  
	  END as SaldoAtualizado ,  ";

            qr = qr + @"0 as nCambioEmpesa,  
     (select convert(varchar(10),max(ddata),103) as dtPago from Pagamentos Pg  where pg.idconta = c.idconta) as dtPago,
	  c.PaxPrincipal, 
	  c.DataIn,
	  c.DataOut,

	ROW_NUMBER() OVER (order by  c.idconta) as RowNumber, ";

            // For TipoConta 3, NumAbertos counts the sale's open receivables that did not come
            // from a card, narrowed to title type 1 when a title-type filter is given. The outer
            // query later keeps only rows where this count is 0.
            if (TipoConta == 3)
            {
                qr += @" isnull((select count(idconta) from contas where contas.idvenda = c.idvenda and naberfech=0 and contas.tpconta=1 and idcartoesdavenda is null ";
                if (!string.IsNullOrEmpty(TipoTitulo))
                {
                    qr += "  and contas.idtptitulo = 1 ";
                }
                qr += "),0) as NumAbertos ";
            }
            else
            {
                qr += " 0 as NumAbertos ";
            }

            string from = @"from contas c  left outer join tipotitulo t on idtipotitulo = c.idtptitulo
left outer join Moedas m on m.idmoeda = c.idmoeda
left outer join bancos b on b.idbanco = c.idbanco
left outer join Pacotes s on s.IdPacote = c.Idservico
left outer join unidades u on u.idunidade = c.idunidade
left outer join centroCusto cc on cc.IdCentroCusto = c.idcentrocusto
left outer join vendames vm on vm.idvenda = c.idvenda 
left outer join Pessoas cve on cve.idpessoa= vm.idcliente 
left outer join pessoas usu on usu.idpessoa = vm.idemissor 
left outer join parametroscontabeis_financeira pf on pf.idpessoa= c.idcreddev and pf.idempresa = c.idunidade
left outer join admcc a on a.idadmcc = pf.idadmcc 
left outer join admcc at on at.idadmcc = t.idadmcc 
left outer join cartoesdavenda cv on cv.idlancamento = c.idCartoesDaVenda 
left outer join contascontabeis ct on ct.idcontacontabil  = cv.idcontacontabil  
left outer join agrupamentopagamento ap on ap.idagrupamentopagamento = cv.idagrupamentopagamento  
left outer join Pessoas p on p.IdPessoa = c.idcreddev";

            // The base conditions always apply. They keep rows whose own sale status is 0, null,
            // or 3 with a cancellation date on the sale, and they leave out sales in status 3
            // unless a cancellation date is set.
            string where = " where 0=0 ";
            where += " and ((c.nsituacaovenda = 0 or c.nsituacaovenda is null  or (c.nsituacaovenda = 3 and vm.dDataCancelamento is not null))) and((vm.nsituacao<> 3 or vm.nsituacao is null or vm.dDataCancelamento is not null)) ";
            // An invoice number replaces every other filter: all rows of that invoice are listed,
            // open or not. Without one, only open, uninvoiced rows are listed, and the filters
            // below apply.
            if (Fatura != "")
            {
                where = where + "  AND (c.nrfatura = " + Fatura + " )";
            }
            else if (Fatura == "")
            {
                where += " AND naberfech = 0 AND (c.nrfatura = '' or c.nrfatura is null)";

                if (idMoeda > 0)
                {
                    where += string.Format(" and c.idmoeda = '{0}' ", idMoeda);
                }

                // The date range applies only when no title number and no authorization are given.
                // qualPeriodo 0 bounds the emission date, and 1 bounds the due date.
                if (qualPeriodo == 0 && (numTitulo == "" || numTitulo == "0") && Autorizacao == "")
                {
                    where = where + " and (dtemissao >= '" + dataInicial + "' and dtemissao <= '" + dataFinal + "')";
                }
                else if (qualPeriodo == 1 && (numTitulo == "" || numTitulo == "0") && Autorizacao == "")
                {
                    where = where + " and(dtvencimento >= '" + dataInicial + "' and dtvencimento <= '" + dataFinal + "')";
                }

                if (Pessoa != 0)
                {
                    where += string.Format(" and (c.idcreddev = Cast({0} as varchar(10)) ) ", Pessoa); ;
                }

                // A grouping matches either the admcc set for the creditor and branch in the
                // financial parameters, or the admcc of the title type.
                if (Agrupamento != 0)
                {
                    where += string.Format(" and (a.idadmcc = {0} or t.idadmcc = {1}) ", Agrupamento, Agrupamento);
                }

                // TipoConta 1 keeps receivables. Both 2 and 3 keep payables, and 3 is narrowed
                // further by NumAbertos.
                if (TipoConta == 1)
                {
                    where += " and (c.tpconta = 1) ";
                }
                else if (TipoConta == 2 || TipoConta == 3)
                {
                    where += " and (c.tpconta = 2) ";
                }

                if (Filial != "" && Filial != "0")
                {
                    where = where + " and (c.idempresa IN(" + Filial + ")) ";
                }
                if (Cliente != "")
                {
                    where = where + " and (vm.idcliente IN(" + Cliente + ")) ";
                }
                if (Fatura == "" && !string.IsNullOrEmpty(TipoTitulo))
                {
                    where = where + " and (c.idtptitulo IN(" + TipoTitulo + "))";
                }
                if (Fatura == "")
                {
                    where = where + " and (c.nrfatura is null) ";
                }
                // The authorization text is searched as a substring of either the entry's
                // authorization number or the card's CPF/CNPJ.
                if (Autorizacao != "")
                {
                    where = where + " and ((upper(c.dsnfautorizacao) like '%" + Autorizacao + "%') or ";
                    where = where + "  (upper(cv.dscpfcnpj) like '%" + Autorizacao + "%')) ";
                }
                // bsp "0" keeps sales with at least one item whose supplier category equals
                // bspsql, since the LIKE has no wildcards. bsp "1" keeps sales with at least one
                // supplier whose category does not contain FAB. Any other value adds no filter.
                if (bsp == "0")
                {
                    where = where + "and (exists (select top(1) pessoas.idcategoria from vendaitens \r\nleft outer join pessoas on pessoas.idpessoa = vendaitens.idfornecedor\r\nwhere vendaitens.idvenda = c.idvenda and pessoas.idcategoria like '" + bspsql + "')) ";
                }
                else if (bsp == "1")
                {
                    where = where + "and (exists (select top(1) pessoas.idcategoria from vendaitens \r\n            left outer join pessoas on pessoas.idpessoa = vendaitens.idfornecedor\r\n            where vendaitens.idvenda = c.idvenda and pessoas.idcategoria not like '%FAB%'))";
                }
            }

            string select = "";

            // Wrapping the query lets NumAbertos, a computed column, be filtered. Example: a
            // payable whose sale still has two open receivables gets NumAbertos 2 and is dropped.
            if (TipoConta == 3)
            {
                select = "select S.* from (" + qr + from + where + ") as s where s.NumAbertos = 0 ";
            }
            else
            {
                select = "select S.* from (" + qr + from + where + ") as s  ";
            }

            // qualPeriodo 0 sorts by due date. Otherwise an invoice search sorts newest invoice
            // first, and anything else sorts by emission date.
            if (qualPeriodo == 0)
            {
                select += "  order by dtvencimento";
            }
            else if (Fatura != "")
            {
                select += "  order by nrfatura desc, dtvencimento";
            }
            else
            {
                select += " order by dtemissao";
            }

            sqlretorno = select;

            return this.executaQuerySqlList(select, true);
        }

        /// <summary>
        /// Counts the sale's open receivables other than idconta, and returns one row with the
        /// temaberto column. A count of 0 means that account is the last open receivable. Sales
        /// without a VendaMes row count nothing because of the inner join.
        /// </summary>
        public List<Dictionary<string, string>> verificarVendaAberta(object idvenda, object idconta, object vlparametro)
        {
            string sql = string.Format(@"select count(naberfech) temaberto 
                            from contas c
                            join VendaMes vm on vm.idVenda = c.idvenda
                            where c.tpconta=1 
                            and c.idvenda = {0} 
                            and c.idconta <> {1}  
                            and c.naberfech=0 ",
           idvenda,
           idconta);

            // With parameter value "FRTPY", only title type 1 is counted.
            if ("FRTPY".Equals(vlparametro))
            {
                sql += " and c.idtptitulo = 1 ";
            }

            return this.executaQuerySqlList(sql, false);
        }

        /// <summary>
        /// Returns every row of contas with the listed columns, with no filter.
        /// </summary>
        public DataTable listaConta()
        {
            string query = @"
							SELECT  idconta, dsconta, vlsaldo, nrbanco, nragencia, nrconta
							FROM    contas
						  ";

            return this.executaQuerySql(query, true);
        }

        /// <summary>
        /// Returns one row per entry matching idconta, or an empty table when none matches. The id
        /// is compared as a quoted literal.
        /// </summary>
        public DataTable listaConta(string idconta)
        {
            string query = @"
							SELECT  ISNULL(idconta,0)AS idconta
							FROM    contas
							WHERE   idconta = '{0}'
						  ";
            query = string.Format(query, escapaSql(idconta));
            return this.executaQuerySql(query, true);
        }
    }
}
