using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Settings of the program by name (parametro: nmparametro, vlparametro).
    /// </summary>
    public class cParametros : cGeradorSql
    {
        public cParametros() : base("parametro", null, "")
        {
        }

        public cParametros(SqlTransaction ttransacao) : base("parametro")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// The value of the loaded parameter ("" when none is loaded).
        /// </summary>
        public string vlparametro
        {
            get { return getValorAsString("vlparametro"); }
        }

        /// <summary>
        /// Loads the parameter named chave into parametros and gives its value as a whole number;
        /// 0 when it is missing or not a number.
        /// </summary>
        public int getParametroPorChaveInt(cParametros parametros, string chave)
        {
            parametros.AllClean();
            parametros.addWhere("nmparametro", chave);
            parametros.Carregar();
            int valor;
            return int.TryParse(parametros.vlparametro, out valor) ? valor : 0;
        }
    }
}
