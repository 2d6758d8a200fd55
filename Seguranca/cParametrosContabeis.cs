/*
 * Reads one unit's row of parametroscontabeis through the generic SQL builder. carregarParametros
 * filters by IdUnidade and loads the row. Each property then reads one column of that loaded row
 * as an int through getValorAsInt, so read them only after carregarParametros. There are two
 * constructors. The parameterless one hands null and an empty string to the base. The other takes
 * a caller's transaction and its connection, so the load runs inside that transaction.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Accounting settings of each unit (parametroscontabeis): the ledger accounts and the rules the sale's accounts and entries follow.
    /// </summary>
    public class cParametrosContabeis : cGeradorSql
    {
        public cParametrosContabeis() : base("parametroscontabeis", null, "")
        {
        }

        /// <summary>
        /// With a null transaction only the table name reaches the base, and the instance keeps
        /// whatever transaction and connection the base sets up.
        /// </summary>
        public cParametrosContabeis(SqlTransaction ttransacao) : base("parametroscontabeis")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Loads the settings of the unit.
        /// </summary>
        public void carregarParametros(int idUnidade)
        {
            // AllClean comes before addWhere, as in the other loaders here, so a reused instance
            // starts from a fresh filter instead of adding a second IdUnidade condition.
            AllClean();
            addWhere("IdUnidade", idUnidade);
            // Carregar fills the values that every property below reads; calling it again for
            // another unit replaces what they return.
            Carregar();
        }

        public int dsGerarContasPagoDinheiro
        {
            get { return getValorAsInt("dsGerarContasPagoDinheiro"); }
        }

        public int dscontabilizapagovista
        {
            get { return getValorAsInt("dscontabilizapagovista"); }
        }

        public int dscontabilizapagoprazo
        {
            get { return getValorAsInt("dscontabilizapagoprazo"); }
        }

        public int dscontabilizapagocartaoloja
        {
            get { return getValorAsInt("dscontabilizapagocartaoloja"); }
        }

        public int dscontabilizapagodireto
        {
            get { return getValorAsInt("dscontabilizapagodireto"); }
        }

        /// <summary>
        /// This property and those after it read the same loaded row; each gives the stored column
        /// as an int, with no default applied here.
        /// </summary>
        public int nCliente
        {
            get { return getValorAsInt("nCliente"); }
        }

        public int nComissaoPorLiberacao
        {
            get { return getValorAsInt("nComissaoPorLiberacao"); }
        }

        public int nDiasRepasse
        {
            get { return getValorAsInt("nDiasRepasse"); }
        }

        public int nDifeCambio
        {
            get { return getValorAsInt("nDifeCambio"); }
        }

        public int nForBonus
        {
            get { return getValorAsInt("nForBonus"); }
        }

        public int nForIRRF
        {
            get { return getValorAsInt("nForIRRF"); }
        }

        public int nFornece
        {
            get { return getValorAsInt("nFornece"); }
        }

        public int nForneceNaoDefinido
        {
            get { return getValorAsInt("nForneceNaoDefinido"); }
        }

        public int nMoedaCartaoCredito
        {
            get { return getValorAsInt("nMoedaCartaoCredito"); }
        }

        /// <summary>
        /// The three client due-date settings, and the three supplier ones after them, are separate
        /// columns read one by one, each as an int.
        /// </summary>
        public int nVcto1Cliente
        {
            get { return getValorAsInt("nVcto1Cliente"); }
        }

        public int nVcto2Cliente
        {
            get { return getValorAsInt("nVcto2Cliente"); }
        }

        public int nVcto3Cliente
        {
            get { return getValorAsInt("nVcto3Cliente"); }
        }

        public int nVcto1Fornec
        {
            get { return getValorAsInt("nVcto1Fornec"); }
        }

        public int nVcto2Fornec
        {
            get { return getValorAsInt("nVcto2Fornec"); }
        }

        public int nVcto3Fornec
        {
            get { return getValorAsInt("nVcto3Fornec"); }
        }
    }
}
