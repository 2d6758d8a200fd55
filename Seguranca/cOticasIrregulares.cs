/*
 * Queries the oticasirregulares table: one record by id, all records by name, or the records
 * linked to an oficio through oficiootica.
 */
using System.Data;
using System.Data.SqlClient;


namespace Seguranca
{
    public class cOticasIrregulares : cGeradorSql
    {
        public cOticasIrregulares() : base("oticasirregulares") { }

        public cOticasIrregulares(SqlTransaction ttransacao) : base("oticasirregulares")
        {
            if(ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// The int id is formatted inside quotes and compared with the key column. The result is
        /// one row, or an empty table when the id does not exist.
        /// </summary>
        public DataTable buscaOticairregular(int idoticasirregulares )
        {
            string _sql = "SELECT  OI.idoticasirregulares,OI.nmfantasia,OI.dsTelefones,OI.dsendereco\r\n                          FROM   oticasirregulares AS OI                    \r\n                          WHERE  OI.idoticasirregulares = '{0}'                   \r\n                        ";
            _sql = string.Format(_sql, idoticasirregulares);

            return executaQuerySql(_sql);
        }


        public DataTable ListaOticas()
        {
            // Returns every record, unfiltered, sorted by nmfantasia.
            string _sql = @"SELECT idoticasirregulares, nmfantasia,dsTelefones,dsendereco
							FROM oticasirregulares	                            
                            order by nmfantasia asc						
							";
            return executaQuerySql(_sql);

        }

        /// <summary>
        /// Inner join with oficiootica, so only records linked to the given oficio come back, each
        /// with its link id idoficiootica.
        /// </summary>
        public DataTable ListaOticasOficio(int idoficio)
        {
            string _sql = @"SELECT oticasirregulares.idoticasirregulares, oticasirregulares.nmfantasia,oticasirregulares.dsendereco,oticasirregulares.dsTelefones,oo.idoficiootica
							FROM oticasirregulares	
                            INNER JOIN oficiootica oo ON oo.idoticasirregulares = oticasirregulares.idoticasirregulares
                            WHERE oo.idoficio = '{0}'
                            order by nmfantasia asc							
							";
            _sql = string.Format(_sql, idoficio);
            return executaQuerySql(_sql);

        }
    }
}
