using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Attachments of the service orders (osanexos).
    /// </summary>
    public class cOsAnexos : cGeradorSql
    {
        public cOsAnexos(SqlTransaction ttransacao) : base("osanexos")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
            semTransacaoDoChamador = ttransacao == null || ttransacao.Connection == null;
        }

        private readonly bool semTransacaoDoChamador;

        /// <summary>
        /// Without a live transaction of the caller (geraOsPeriodicas hands none on) each row is
        /// saved at once, or undone when its insert fails.
        /// </summary>
        public new void Insert(int? idUsuario = null)
        {
            try
            {
                base.Insert(idUsuario);
            }
            catch
            {
                if (semTransacaoDoChamador) cancelaTransacao();
                throw;
            }
            if (semTransacaoDoChamador) fechaTransacao();
        }
    }
}
