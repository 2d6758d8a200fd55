using System;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Title type of the accounts of each service (tipotituloservico).
    /// </summary>
    public class cTipoTituloServico : cGeradorSql
    {
        public cTipoTituloServico(SqlTransaction ttransacao) : base("tipotituloservico")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// The title type the accounts of a service take; 0 when the service has none.
        /// </summary>
        public int buscaTipoTituloServico(string idServico)
        {
            addParametro("idServico", idServico);
            return Convert.ToInt32(executaEscalar("SELECT ISNULL(MAX(idtipotitulo), 0) FROM tipotituloservico WHERE idservico = @idServico", false));
        }
    }
}
