/*
 * Inserts a labeled SequenciaControle_NF row to obtain a number for a nota fiscal, reading the
 * inherited chave after the insert, optionally inside a caller's transaction.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public class cSequenciaControle_NF : cGeradorSql
    {
        public cSequenciaControle_NF() : base("SequenciaControle_NF", null, "")
        {
        }

        public cSequenciaControle_NF(SqlTransaction ttransacao) : base("SequenciaControle_NF")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// The customer text is stored as the dsprocedimento label, then chave is returned once
        /// Insert has run.
        /// </summary>
        public static int gerarSeqNotaFiscal(SqlTransaction transacao, int? idUsuario, string dscliente)
        {
            cSequenciaControle_NF seq = new cSequenciaControle_NF(transacao);
            seq.addCampo("dsprocedimento", dscliente, true);
            seq.Insert(idUsuario);
            return seq.chave;
        }
    }
}
