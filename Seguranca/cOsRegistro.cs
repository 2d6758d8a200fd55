using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Rows of a service order (cOs, cOsMovimentacoes, cOsAnexos). Without a live transaction of
    /// the caller (geraOsPeriodicas hands none on) each row is saved at once, or undone when its
    /// insert fails.
    /// </summary>
    public abstract class cOsRegistro : cGeradorSql
    {
        private readonly bool semTransacaoDoChamador;

        protected cOsRegistro(string tabela, SqlTransaction ttransacao) : base(tabela)
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
            semTransacaoDoChamador = ttransacao == null || ttransacao.Connection == null;
        }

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
