/*
 * Reads the guests of one hotel reservation from the reservaspessoas table through the base class
 * query helper, returning each guest's name, type in parentheses and age. The second constructor
 * lets these reads run inside a caller's transaction.
 */
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;

namespace Seguranca
{
    public  class cReservasPessoas : cGeradorSql
    {
        public cReservasPessoas() : base("reservaspessoas", (SqlTransaction)null, "")
        {
        }
        public int idreservapessoa { get; set; }
        public string dsnomepessoa { get; set; }
        public string dssobrenome { get; set; }
        public string dstipo { get; set; }
        public int idreservahotel { get; set; }
        public int nridade { get; set; }

        /// <summary>
        /// A non-null transaction makes later queries use that transaction and its connection. With
        /// null, the base defaults stay as they are.
        /// </summary>
        public cReservasPessoas(SqlTransaction ttransacao) : base("reservaspessoas")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// A space joins first name and surname. A NULL part makes the whole name NULL. The newest
        /// guests are listed first.
        /// </summary>
        public DataTable dtPessoasReservaHotel(int idreservahotel)
        {
            string csql = @" select dsnomepessoa + ' ' + dssobrenome  as nome,
                            '(' + dstipo +')' as tipo, 
                            nridade from reservaspessoas  
                            where idreservahotel  = {0}
                            order by idreservapessoa desc";

            // The int id is written straight into the text, so 42 gives idreservahotel = 42.
            csql = string.Format(csql, idreservahotel);
            return this.executaQuerySql(csql, true);
        }

    }
}
