/*
 * Data access for packages (Pacotes): the properties mirror package columns, and the methods build
 * SQL text, fill in ids and search terms with String.Format or concatenation, and run it through
 * the inherited executaQuerySql, returning DataTables. Queries cover package lookup and
 * active-package search, package items joined with supplier, service, regime, room and destination
 * data plus commission figures, accounting entries for closing, a closing stored procedure, and a
 * list for an events grid. Text arguments have single quotes doubled before they go into literals.
 * An optional transaction passed to the constructor is shared by every query made afterwards.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.Script.Serialization;

namespace Seguranca
{
    public  class cPacotes : cGeradorSql
    {
        public cPacotes() : base("Pacotes", (SqlTransaction)null, "")
        {
        }

        /// <summary>
        /// A non-null transaction and its connection are stored in trasacao and conexao; a null one
        /// leaves the base defaults in place.
        /// </summary>
        public cPacotes(SqlTransaction ttransacao) : base("Pacotes")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// The Atributo IsPk flag marks IdPacote as this table's key for cGeradorSql.
        /// </summary>
        [Atributo(IsPk = true)]
        public int IdPacote { get; set; }

        public string aditivoHotel { get; set; }

        public string aditivoPacote { get; set; }

        public string descricaoCompleta { get; set; }

        public string DsNome { get; set; }

        public DateTime dtfim { get; set; }

        public DateTime dtinicio { get; set; }

        public int nativo { get; set; }

        public int nNacInt { get; set; }

        public int nSistema { get; set; }

        public int qtdias { get; set; }

        /// <summary>
        /// Returns the accounting entries (lancamentos) of one package, with the account name when
        /// the reduced code matches an account.
        /// </summary>
        public DataTable gridFecha(int idPacote)
        {
            // The left outer join keeps entries whose idreduzido has no matching contascontabeis
            // row, leaving nmcontacontabil null for them.
            string csql = String.Format(@"select lan.idvenda,idpacote, idlancamento, con.idcontacontabil, dtmovimento, lan.idunidade,
                                        idreduzido , con.nmcontacontabil, dscomplemento,vlvalor, dsoperacao from lancamentos lan
                                        left outer join contascontabeis con on lan.idreduzido = con.idcontacontabil
                                        where idpacote = {0}
                                        ", idPacote);

            csql = string.Format(csql, idPacote);
            return this.executaQuerySql(csql, true);
        }

        /// <summary>
        /// Runs the Grupo_Fechamento stored procedure for a package and closing type, returning its
        /// result set.
        /// </summary>
        public DataTable gridFechamento(int idPacote, int tpFechamento)
        {
            // The procedure name is the first statement of the batch, so SQL Server runs it
            // without EXEC. Both arguments are sent as quoted literals, for example '12', '2'.
            string csql = String.Format(@" [dbo].[Grupo_Fechamento] '{0}', '{1}'  ", idPacote, tpFechamento);

            csql = string.Format(csql, idPacote, tpFechamento);
            return this.executaQuerySql(csql, false);
        }

        /// <summary>
        /// Searches active packages whose name contains term, returning id, name as label, system
        /// flag and dates, sorted by name.
        /// </summary>
        public DataTable listaPacotesAtivos(string term)
        {
            // ISNULL(nativo, 0) = 1 counts a package with a null nativo as inactive.
            string csql = @"SELECT    IdPacote, DsNome AS label, nSistema, dtfim,dtinicio
                            FROM            Pacotes
                            WHERE        (ISNULL(nativo, 0) = 1) AND (DsNome LIKE '%{0}%')
                            ORDER BY label
                          ";

            // A null term becomes an empty string, giving LIKE '%%', which matches every active
            // package. Quotes are doubled, so a'b becomes a''b inside the literal.
            csql = string.Format(csql, (term ?? "").Replace("'", "''"));
            return this.executaQuerySql(csql, false);
        }

        /// <summary>
        /// Fetches every column of one package by id.
        /// </summary>
        public DataTable getPacote(object idpacote)
        {
            string csql = @"SELECT * FROM Pacotes WHERE IdPacote = '{0}'";
            // Convert.ToString turns a null id into an empty string. The id is quoted, so SQL
            // Server converts the text to compare it with IdPacote.
            csql = String.Format(csql, Convert.ToString(idpacote).Replace("'", "''"));
            return this.executaQuerySql(csql, true);
        }
        
        /// <summary>
        /// Returns the hotel tariff rows of one package hotel block, ordered by nOrdemPrecos.
        /// </summary>
        public DataTable getTarifasItens(object idPacoteBloqHotel)
        {
            string csql = @"SELECT * FROM Pacotes_TarifaHotel 
                         WHERE idPacoteBloqHotel = '{0}' order by nOrdemPrecos ";
            csql = String.Format(csql, Convert.ToString(idPacoteBloqHotel).Replace("'", "''"));
            return this.executaQuerySql(csql, true);
        }

        /// <summary>
        /// Returns the items of one active package that share a locator, with supplier tax and
        /// currency data, service, provider, regime, room type, destination, fares, taxes and
        /// commission percentages.
        /// </summary>
        public DataTable getDadosPacoteItem(int idPacote, string dsLocalizador, int idPromotor)
        {
            // Placeholders follow the Format arguments, not the parameter order: {0} is
            // idPromotor, {1} idPacote, {2} the locator. Inner joins drop items without a service
            // or supplier, while provider, regime, room and destination are optional. The locator
            // matches case-insensitively through UPPER. Commission is nTarifa minus nTarifaNet: a
            // fare of 200 with a net of 150 gives vlcomissao 50 and percomissao 25.00, and a fare
            // of 0 gives 0 instead of dividing by zero. nperPromotorConsiderar takes one
            // perpromotor row's percomissao for the promoter, or 0 when none exists.
            string csql = string.Format(
                @"
                    SELECT	Forn.tpimposto,
				            Forn.nPerImposto,
				            Forn.idmoedacobranca,  
				            p.IdPacote, 
				            p.DsNome, 
				            p.nNacInt, 
				            p.nativo, 
				            s.IdServico, 
				            s.dsNome AS nmServico, 
				            s.dsCateg, 
				            Forn.idPessoa, 
				            Forn.dsRazao, 
				            Forn.dsfatura AS dsTipoBilhete,
				            pres.idpessoa idprestador,
				            pres.dsRazao prestador, 
				            s.nNacInt as nNacIntItem,
				            ISNULL(pi.nEmitirNaInclusao, 0) AS nEmitirNaInclusao, 
				            pi.dsLocalizador, 
				            pi.idMoeda, 
				            pi.nTarifaNet, 
				            ISNULL(pi.nTaxasBRL, 0) AS nTaxasBRL, 
				            pi.nTaxaDU,
				            pi.nTaxaEmbarque, 
				            pi.nOutrasTaxas, 
				            pi.dDataIn, 
				            pi.dDataOut, 
				            pi.dsDescricao1, 
				            pi.dsDescricao2, 
				            pi.dsDescricao3, 
				            pi.dsDescricao4, 
				            pi.dsOrigem, 
				            pi.dsDestinos,
				            pi.idBaseTarifaria, 
				            pi.nNoites, 
				            cc.idcepcidade, 
				            cc.dscidade, 
				            rh.IdRegimeHotel, 
				            rh.dsNome AS regimeHotel, 
				            tq.IdTipoQuarto, 
				            tq.dsNome AS tipoQuarto, 
				            pi.nTarifa,
				            (pi.nTarifa - pi.nTarifaNet) as vlcomissao,	
				            pi.nTaxasBRL,
				            cast( case  pi.nTarifa  when 0  then 0						 
						              else
						                (pi.nTarifa - pi.nTarifaNet) * 100 / pi.nTarifa 
				            end  as numeric(8,2) )as percomissao, 
				            isnull(nperComissaoRepasse,0) nperComissaoRepasse, 
				            isnull(nperPromotor,0) nperPromotor,
				            isnull(nperEmissor,0) nperEmissor, 
				            isnull((select top(1) percomissao from perpromotor where idpromotor = {0}),0) as nperPromotorConsiderar
                    FROM	Pacotes AS 	p 
				            JOIN	    Pacotes_Itens	AS pi 	ON p.IdPacote 		=	 pi.idPacote 
                            JOIN	    Servicos 		AS s 	ON pi.idServico 	= s.IdServico 
                            JOIN	    pessoas 		AS Forn ON pi.idFornecedor 	= Forn.idPessoa 
                            LEFT JOIN	    pessoas 		AS pres ON pi.idPrestador 	= pres.idPessoa 
                            LEFT JOIN 	RegimeHotel 	AS rh 	ON pi.idRegime 		= rh.IdRegimeHotel 
                            LEFT JOIN 	TipoQuartos 	AS tq 	ON pi.idTipoQuarto 	= tq.IdTipoQuarto 
                            LEFT JOIN 	cepcidades 		AS cc 	ON pi.idDestino 	= cc.idcepcidade
                    WHERE   (ISNULL(p.nativo, 0) = 1) AND 
				                    (p.IdPacote = {1}) 			AND 
				                    UPPER(pi.dsLocalizador) = UPPER('{2}')
                ", idPromotor, idPacote, (dsLocalizador ?? "").Replace("'", "''"));

            return this.executaQuerySql(csql, false);
        }

        /// <summary>
        /// Returns only the descriptive texts of one package: the full description and the package
        /// and hotel addenda.
        /// </summary>
        public DataTable listaDescritivosPorPacotes(object idpacote)
        {
            string csql = @"SELECT IdPacote, descricaoCompleta, aditivoPacote, aditivoHotel
                            FROM Pacotes 
                            WHERE idPacote = '{0}'
                          ";
            csql = String.Format(csql, Convert.ToString(idpacote).Replace("'", "''"));
            return this.executaQuerySql(csql, true);
        }

        /// <summary>
        /// Lists all packages, active or not, sorted by name, with flags turned into display text
        /// for a grid.
        /// </summary>
        public DataTable encheGridEventosDadosGerais()
        {
            // CASE value WHEN 0 sends NULL to ELSE, so a null nNacInt shows as Internacional and a
            // null nativo as Sim.
            string csql = @"select   IdPacote,
                                    DsNome,
                                    case nNacInt
										when 0	then 'Nacional'	else 'Internacional'
									end nNacInt,                                    
                                    case nativo
										when 0	then 'Não'	else 'Sim'
									end nativo,
                                    dtinicio,
                                    dtfim 
                            from    pacotes order by dsNome";
            csql = string.Format(csql);
            return this.executaQuerySql(csql, true);
        }
    }
}
