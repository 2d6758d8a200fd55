/*
 * Maps the Pacotes_Itens table and queries package items with their service, supplier, currency
 * and provider names. It also offers a supplier search for autocomplete restricted to one package.
 * Most ids arrive as object and are converted with Convert.ToInt64 before being formatted into the
 * SQL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Seguranca
{
    public class cPacotesItens : cGeradorSql
    {
        /// <summary>
        /// The properties hold one item's column values; Atributo marks idChave as the primary key
        /// and the id properties as foreign keys.
        /// </summary>
        [Atributo(IsPk = true)]
        public int idChave { get; set; }
        [Atributo(IsFk = true)]
        public int idBaseTarifaria { get; set; }
        [Atributo(IsFk = true)]
        public int idDestino { get; set; }
        [Atributo(IsFk = true)]
        public int idFornecedor { get; set; }
        [Atributo(IsFk = true)]
        public int idMoeda { get; set; }
        [Atributo(IsFk = true)]
        public int idPacote { get; set; }
        [Atributo(IsFk = true)]
        public int idRegime { get; set; }
        [Atributo(IsFk = true)]
        public int idServico { get; set; }
        [Atributo(IsFk = true)]
        public int idTipoQuarto { get; set; }
        public DateTime dDataIn { get; set; }
        public DateTime dDataOut { get; set; }
        public string dsDescricao1 { get; set; }
        public string dsDescricao2 { get; set; }
        public string dsDescricao3 { get; set; }
        public string dsDescricao4 { get; set; }
        public string dsDestinos { get; set; }
        public string dsLocalizador { get; set; }
        public string dsOrigem { get; set; }
        public int nEmitirNaInclusao { get; set; }
        public int nNoites { get; set; }
        public decimal nOutrasTaxas { get; set; }
        public decimal nTarifa { get; set; }
        public decimal nTarifaNet { get; set; }
        public decimal nTaxaDU { get; set; }
        public decimal nTaxaEmbarque { get; set; }
        public int nTaxasBRL { get; set; }

        public cPacotesItens() : base("Pacotes_Itens") { }

        public cPacotesItens(SqlTransaction ttransacao) : base("Pacotes_Itens")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Despite the class, this reads the pacotes table itself, returning packages whose
        /// nSistema is 2.
        /// </summary>
        public DataTable encheGridEventos()
        {
            string _sql = @"select * from pacotes where nSistema = 2  ";

            _sql = string.Format(_sql );
            return executaQuerySql(_sql);

        }

        /// <summary>
        /// Convert.ToInt64 turns a null idpacote into 0 and throws on a non-numeric string. The
        /// LEFT JOINs keep items whose service, supplier, currency or provider is missing, with
        /// NULL names.
        /// </summary>
        public DataTable listaItensPorPacotes(object idpacote)
        {

            string _sql = @"SELECT nEmitirNaInclusao, dsLocalizador, nTarifa, idChave, Servicos.dsNome, pessoas.dsRazao, Moedas.dsNome as dsmoeda, nperComissaoRepasse, nperEmissor, nperPromotor, p.dsRazao as Prestador,
                            Pacotes_Itens.dDataIn, Pacotes_Itens.dDataOut,	
	                        case when Servicos.dsCateg = 'A' then Pacotes_Itens.dsDestinos
		                         when Servicos.dsCateg = 'H' or Servicos.dsCateg = 'S' 
		 	                        then (select dscidade from cepcidades c where c.idcepcidade = Pacotes_Itens.idDestino) 
		                        else ''
	                        end as destino
                            FROM Pacotes_Itens 
                            LEFT OUTER JOIN Servicos ON Servicos.idServico = Pacotes_Itens.idServico 
                            LEFT OUTER JOIN pessoas ON Pacotes_Itens.idFornecedor = pessoas.idPessoa 
							LEFT OUTER JOIN Moedas on Moedas.IdMoeda = Pacotes_Itens.idMoeda
                            LEFT OUTER JOIN pessoas as P ON Pacotes_Itens.idPrestador = p.idPessoa
                            WHERE idPacote = {0}
                          ";
            _sql = string.Format(_sql, Convert.ToInt64(idpacote));

            return executaQuerySql(_sql);

        }

        /// <summary>
        /// Lists a package's items newest first, by descending idChave, with service name and
        /// supplier.
        /// </summary>
        public DataTable listaEventosServico(object idpacote)
        {
            string _sql = string.Format(@"
                    select	i.idChave, 
				            i.nTarifaNet,
                            i.dsOpcao,
				            i.nTarifa,  
				            s.dsNome as DescServicos, 
				            p.dsRazao fornecedor
                    from    pacotes_itens i
				            LEFT JOIN servicos	s ON	s.idservico = i.idservico
				            LEFT JOIN	pessoas		p	ON	p.idPessoa	= i.idFornecedor
                    WHERE 	idpacote = {0}
                    order by i.idChave desc", Convert.ToInt64(idpacote));

            return executaQuerySql(_sql);

        }

        /// <summary>
        /// The INNER JOIN with Pacotes returns nothing for an item whose package row does not
        /// exist; service, supplier and provider may be missing.
        /// </summary>
        public DataTable getItem(object idchave)
        {
            string _sql = @"SELECT pi.*, p.DsNome, p.IdPacote, s.dsCateg, s.dsnome as dsServico, forn.dsRazao as dsFornecedor, prest.dsRazao as dsPrestador
                                        FROM Pacotes_Itens AS pi
                                        INNER JOIN Pacotes AS p ON p.IdPacote = pi.idPacote
                                        left join Servicos AS s on s.IdServico = pi.IdServico
                                        left join pessoas as forn on forn.idPessoa = pi.idFornecedor
                                        left join pessoas as prest on prest.idPessoa = pi.idPrestador
                                        WHERE idChave = {0}
                            ";
            _sql = string.Format(_sql, Convert.ToInt64(idchave));
            return executaQuerySql(_sql);
        }

        /// <summary>
        /// Unlike getItem, this also inner-joins Servicos, so items without a matching service are
        /// left out.
        /// </summary>
        public DataTable getItensPacote(object idpacote)
        {
            string _sql = @"
SELECT pi.*, p.DsNome, p.IdPacote, s.dsCateg
                            FROM Pacotes_Itens AS pi
                            INNER JOIN Pacotes AS p ON p.IdPacote = pi.idPacote
                            INNER JOIN Servicos AS s on s.IdServico = pi.IdServico
                            WHERE p.IdPacote = {0}";
            _sql = string.Format(_sql, Convert.ToInt64(idpacote));
            return this.executaQuerySql(_sql, false);
        }

        /// <summary>
        /// Returns the locators of items that match package, service and supplier together; each id
        /// goes through Convert.ToInt64 first.
        /// </summary>
        public DataTable ListaLocalizador(object idpacote, object idservico, object idfornecedor)
        {
            string _sql = string.Format(@"
                    SELECT  dslocalizador
                    FROM    Pacotes_Itens
                    WHERE   idpacote = {0} AND idservico = {1} AND idfornecedor = {2}
                    ", Convert.ToInt64(idpacote), Convert.ToInt64(idservico), Convert.ToInt64(idfornecedor));

            return this.executaQuerySql(_sql, false);

        }

        /// <summary>
        /// Supplier autocomplete: single quotes in the term are doubled, and the same term fills
        /// the three LIKE placeholders. Name matches use Latin1_General_CI_AI, so case and accents
        /// are ignored. Only people whose category contains FAB, FAC, FHO, FRE, FRO or HOT and who
        /// have an item in the given package qualify.
        /// </summary>
        public List<Dictionary<string, string>> ListaFornecedores(string fornecedor, int idpacote)
        {
            string _fornecedor = (fornecedor ?? "").Replace("'", "''");

            string _sql = string.Format(@"
                SELECT 	TOP (10)
		                p.idPessoa AS idpessoa,
		                RTRIM(LTRIM(p.dsRazao)) + ' | '+  (CASE   when p.nmfantasia is null then p.dsRazao else p.nmfantasia end)  + ' - ID: ' + CAST(p.idPessoa AS varchar) + '' AS label
                FROM	pessoas AS                  p 
		                LEFT JOIN   Pacotes_Itens	pi	ON	pi.idfornecedor	=	p.idpessoa		
                WHERE		
		                (p.idPessoa LIKE UPPER('%{0}%') OR
		                 UPPER(RTRIM(LTRIM(p.dsRazao)))     LIKE UPPER('%{1}%') COLLATE Latin1_General_CI_AI or
		                 UPPER(RTRIM(LTRIM(p.nmfantasia)))	LIKE UPPER('%{2}%') COLLATE Latin1_General_CI_AI) AND 
		                (UPPER(p.idCategoria) LIKE '%FAB%' OR
		                 UPPER(p.idCategoria) LIKE '%FAC%' OR
		                 UPPER(p.idCategoria) LIKE '%FHO%' OR
		                 UPPER(p.idCategoria) LIKE '%FRE%' OR
		                 UPPER(p.idCategoria) LIKE '%FRO%' OR
		                 UPPER(p.idCategoria) LIKE '%HOT%')	AND
		                 pi.idpacote	= {3}
                ORDER BY dsRazao", _fornecedor, _fornecedor, _fornecedor, idpacote);

            return executaQuerySqlList(_sql, true);

        }


    }
}
