/*
 * Reads CRM package service records with their package, room, currency and status details, and
 * looks up a person's contact data. Both methods build SQL text and hand it to the inherited
 * executaQuerySqlListObj, which returns a list of dictionaries. The transactional constructor lets
 * them share a caller's connection.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cCrmPacotes : cGeradorSql
    {
        public cCrmPacotes()
            : base("crm_pacotes")
        {

        }

        public cCrmPacotes(SqlTransaction ttransacao) : base("crm_pacotes")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// With the default 0, or any value not above zero, it returns every service record; a
        /// positive id adds a WHERE on pac.idatendimento_pacote.
        /// </summary>
        public List<Dictionary<string, object>> listaCrmAtendimentoPacote(int idAtendimentoPacote = 0)
        {
            // The inner join to Pacotes drops records with no matching package, while the left
            // joins keep records that lack a price, currency, room or status, and each matching
            // status row yields its own result row. Null prices, discounts and rates become 0, and
            // dates come back as dd/mm/yyyy text through style 103.
            String sql = @"SELECT
								pac.idatendimento_pacote,
								idpac_eve,
								p.DsNome as Pacote,
								dsGrupoOpcao as GrupoOpcao,
								idGrupoOcupacao,
								o.dsDescricao as GrupoOcupacao,
								idGrupoTipoQuarto,
								t.dsNome as GrupoTipoQuarto,
								idMoedaGrupoOpcao,
								m.dsNome as Moeda,
								ISNULL(GrupovlVenda,0) as GrupovlVenda,
								ISNULL(nPerDescontoGV,0) as nPerDescontoGV,
								ISNULL(vlCambio,0) as vlCambio,
								idPessoa,
								tpPessoa,
								nomePessoa,
								telefone,
								celular,
								email,
								sexo,
								idComoChegou,
								idTipoAtendimento,
								idTipoTurismo,
								dsInteresse,
								idCampanha,
								convert(varchar(10), prazoRespostaCotacao, 103) as prazoRespostaCotacao,
								qtdeAdultos,
								qtdeCriancas,
								convert(varchar(10), validade, 103) as validade,
								formaPagamento,
								dsObservacao,
								cap.idstatusatendimento,
								cs.dsstatusatendimento 
							FROM crm_pacotes pac
							JOIN Pacotes p on p.IdPacote = pac.idpac_eve
							LEFT JOIN Pacotes_ValorVenda pv on pv.idPacote = pac.idpac_eve and pv.dsOpcao = pac.dsGrupoOpcao and pv.idTipoQuarto = pac.idGrupoTipoQuarto
							LEFT OUTER JOIN Moedas m on m.IdMoeda = pac.idMoedaGrupoOpcao
							LEFT OUTER JOIN OcupacaoQuartos o on o.idOcupacaoQuarto = pac.idGrupoOcupacao
							LEFT OUTER JOIN TipoQuartos t on t.IdTipoQuarto = pac.idGrupoTipoQuarto
							LEFT OUTER JOIN crm_atendimentostatus_pacote cap on cap.idatendimento_pacote = pac.idatendimento_pacote 
							LEFT OUTER JOIN crm_statusatendimento cs on cs.idstatusatendimento = cap.idstatusatendimento ";

            if (idAtendimentoPacote > 0)
            {
                sql += String.Format(" WHERE pac.idatendimento_pacote = {0}", idAtendimentoPacote);
            }
            return executaQuerySqlListObj(sql, false);
        }

        public List<Dictionary<string, object>> buscarPessoasAtendimento(int idPessoa)
        {
            // Selects only the contact columns of the person with this idPessoa.
            String sql = String.Format("SELECT idPessoa, dsCelular, dsTelefones, dsSexo, dsEmail, tppessoa FROM pessoas WHERE idPessoa = {0} ", idPessoa);
            return executaQuerySqlListObj(sql, false);
        }
    }
}
