/*
 * Reads hotel suggestions. Some methods pick random suggestion cities from
 * OtaCidadeHotelariaSugestao, while others return the hotels, latest suggestion or cheapest
 * current offer held in OtaSugestaoHotel for a city or hotel.
 */
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cOtaSugestaoHotel : cGeradorSql
    {
        public cOtaSugestaoHotel() : base("OtaSugestaoHotel") { }
        public cOtaSugestaoHotel(SqlTransaction ttransacao) : base("OtaSugestaoHotel")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }


        /// <summary>
        /// Returns up to six random active suggestion cities with their state and country. Cities
        /// for which dbo.fnVlTarifaCidade gives NULL are filtered out after the function runs in
        /// the inner query.
        /// </summary>
        public DataTable getListaSugestaoHotel()
        {
            DataTable _dt = new DataTable();

            string _sql = @"SELECT TOP 6 * FROM (SELECT cidades.idcidade, cidades.dscidade, estados.idestado, estados.dsestado, paises.idpais,paises.dspais,cidades.dsimagem, OtaCidadeHotelariaSugestao.flativo, OtaCidadeHotelariaSugestao.nradt,
                            dbo.fnVlTarifaCidade(OtaCidadeHotelariaSugestao.idcidade) vldiaria
                            FROM OtaCidadeHotelariaSugestao 
                            INNER JOIN cidades ON OtaCidadeHotelariaSugestao.idcidade = cidades.idcidade 
                            INNER JOIN estados ON cidades.idestado = estados.idestado 
                            INNER JOIN paises ON estados.idpais = paises.idpais
                            WHERE OtaCidadeHotelariaSugestao.flativo = 1
                            ) AS segestoes
                            WHERE NOT vldiaria IS NULL
                                 ORDER BY NEWID()
                        ";

            _dt = this.executaQuerySql(_sql);

            return _dt;
        }

        /// <summary>
        /// Picks one random city from OtaCidadeHotelariaSugestao, with no flativo filter, and
        /// returns its name and id; the result is empty when the table has no rows.
        /// </summary>
        public DataTable getCidadeSugestao()
        {
            DataTable _dt = new DataTable();

            string _sql = @"SELECT TOP (1) cidades.dscidade,OtaCidadeHotelariaSugestao.idcidade
                            FROM OtaCidadeHotelariaSugestao 
                            INNER JOIN cidades ON OtaCidadeHotelariaSugestao.idcidade = cidades.idcidade
                            ORDER BY NEWID()
                        ";

            _dt = this.executaQuerySql(_sql);
            return _dt;
        }

        /// <summary>
        /// The inner query keeps the 10 newest suggestions, by idhsugestaohotel, of the city whose
        /// vldiaria text is not '0,00'. The outer query returns the 6 lowest ids of those 10. For
        /// example, with ids 1 to 20 the inner query keeps 11 to 20 and the method returns 11 to
        /// 16.
        /// </summary>
        public DataTable getListaHoteisSugestao(int idcidade)
        {
            DataTable _dt = new DataTable();

            string _sql = @"SELECT TOP 6 * FROM (SELECT TOP (10) OtaSugestaoHotel.idcidadehotelariasugestao, OtaSugestaoHotel.idcidade,OtaSugestaoHotel.idhotel, OtaSugestaoHotel.dshotel, OtaSugestaoHotel.vldiaria, 
                            OtaSugestaoHotel.idhsugestaohotel
                            FROM         OtaSugestaoHotel 
                            INNER JOIN cidades ON OtaSugestaoHotel.idcidade = cidades.idcidade
                            WHERE (OtaSugestaoHotel.idcidade = {0})
                            AND OtaSugestaoHotel.vldiaria <> '0,00'
                            ORDER BY OtaSugestaoHotel.idhsugestaohotel DESC
                            ) AS sugestao
                            ORDER BY idhsugestaohotel ASC
                        ";

            // idcidade is an int, so the formatted value is always a plain number.
            _sql = string.Format(_sql, idcidade);
            _dt = this.executaQuerySql(_sql);

            return _dt;
        }



        /// <summary>
        /// Returns the latest suggestion row of a city, meaning the one with the highest
        /// idhsugestaohotel, or an empty table when the city has none.
        /// </summary>
        public DataTable sugestaoCidade(int idcidade)
        {

            DataTable _dt = new DataTable();

            string _sql = @"SELECT TOP (1) nradt, idcidade, idhotel, dtinicial, dtfinal
                            FROM OtaSugestaoHotel
                            WHERE idcidade = {0}
                            ORDER BY idhsugestaohotel DESC
                        ";

            _sql = string.Format(_sql, idcidade);

            _dt = this.executaQuerySql(_sql);
            return _dt;

        }

        /// <summary>
        /// Same lookup as sugestaoCidade, but keyed on the idhotel column.
        /// </summary>
        public DataTable sugestaoHotel(int idhotelhoteisnet)
        {

            DataTable _dt = new DataTable();

            string _sql = @"SELECT TOP (1) nradt, idcidade, idhotel, dtinicial, dtfinal
                            FROM OtaSugestaoHotel
                            WHERE idhotel = {0}
                            ORDER BY idhsugestaohotel DESC
                        ";

            _sql = string.Format(_sql, idhotelhoteisnet);

            _dt = this.executaQuerySql(_sql);
            return _dt;
        }

        /// <summary>
        /// Chooses 3 random suggestion groups. For each, it picks the cheapest entry whose dtfinal
        /// is still in the future, where vldiaria text is converted by removing "." and turning ","
        /// into ".", e.g. "1.234,50" becomes 1234.50. Groups with no current entry drop out of the
        /// inner join, so fewer than 3 rows can come back.
        /// </summary>
        public DataTable getSugestaoHotelHome()
        {
            string _sql = @"                              
                                   SELECT        OtaSugestaoHotel.vldiaria, OtaSugestaoHotel.idcidade, cidades.dscidade, OtaSugestaoHotel.nradt, OtaSugestaoHotel.dtinicial, OtaSugestaoHotel.dtfinal, 
                                                         OtaSugestaoHotel.idhotel
                                FROM            (SELECT        TOP (3)
                                                                                        (SELECT        TOP (1) idhsugestaohotel
                                                                                          FROM            OtaSugestaoHotel AS b
                                                                                          WHERE        (idcidadehotelariasugestao = a.idcidadehotelariasugestao) AND (dtfinal > GETDATE())
                                                                                          ORDER BY CAST(REPLACE(REPLACE(vldiaria, '.', ''), ',', '.') AS decimal(18,2))) AS vl
                                                          FROM            OtaCidadeHotelariaSugestao AS a
                                                          ORDER BY NEWID()) AS tmp INNER JOIN
                                                         OtaSugestaoHotel ON OtaSugestaoHotel.idhsugestaohotel = tmp.vl INNER JOIN
                                                         cidades ON OtaSugestaoHotel.idcidade = cidades.idcidade
                                ORDER BY OtaSugestaoHotel.vldiaria asc";

            return this.executaQuerySql(_sql);
        }
    }
}
