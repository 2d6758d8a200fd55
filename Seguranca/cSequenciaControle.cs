/*
 * Hands out control numbers by inserting a SequenciaControle row labeled with the procedure it
 * serves and returning the inherited chave afterwards. Each static helper creates its own instance
 * bound to the given transaction, so the insert takes part in the caller's unit of work. Each call
 * inserts one new row.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public  class cSequenciaControle : cGeradorSql
    {
        public cSequenciaControle() : base("SequenciaControle", null, "")
        {
        }

        public cSequenciaControle(SqlTransaction ttransacao) : base("SequenciaControle")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
        
        /// <summary>
        /// The steps must run in order: bind the transaction, add dsprocedimento, call Insert, then
        /// read chave, which is read only after the insert.
        /// </summary>
        public static int gerarSeqVenda(SqlTransaction transacao, int? idUsuario){
            cSequenciaControle seq = new cSequenciaControle(transacao);
            seq.addCampo("dsprocedimento", "Venda", true);
            seq.Insert(idUsuario);
            return seq.chave;
        }

        public static int gerarSeqInclusaoTitulo(SqlTransaction transacao, int? idUsuario){
            cSequenciaControle seq = new cSequenciaControle(transacao);
            seq.addCampo("dsprocedimento", "Inclusão titulo", true);
            seq.Insert(idUsuario);
            return seq.chave;
        }
        /// <summary>
        /// Overload that takes the procedure label from the caller instead of a fixed text.
        /// </summary>
        public static int gerarSeqInclusaoTitulo(SqlTransaction transacao, int? idUsuario, string dsprocedimento ){
            cSequenciaControle seq = new cSequenciaControle(transacao);
            seq.addCampo("dsprocedimento", dsprocedimento, true);
            seq.Insert(idUsuario);
            return seq.chave;
        }

        public static int gerarSeqAtendimento(SqlTransaction transacao, int? idUsuario)
        {
            cSequenciaControle seq = new cSequenciaControle(transacao);
            seq.addCampo("dsprocedimento", "Atendimento", true);
            seq.Insert(idUsuario);
            return seq.chave;
        }
        
        public static int gerarSeqFaturaConferencia(SqlTransaction transacao, int? idUsuario){
            cSequenciaControle seq = new cSequenciaControle(transacao);
            seq.addCampo("dsprocedimento", "Fatura Conferencia", true);
            seq.Insert(idUsuario);
            return seq.chave;
        }

        public static int geraSeqBoleto(SqlTransaction transacao, int? idUsuario)
        {
            cSequenciaControle seq = new cSequenciaControle(transacao);
            seq.addCampo("dsprocedimento", "Boleto", true);
            seq.Insert(idUsuario);
            return seq.chave;
        }

        /// <summary>
        /// Same insert as the other helpers, but the chave is returned as its decimal string, for
        /// example 1024 becomes "1024".
        /// </summary>
        public static string gerarSeqInclusaoFaturaComissao(SqlTransaction transacao, int? idUsuario)
        {
            cSequenciaControle seq = new cSequenciaControle(transacao);
            seq.addCampo("dsprocedimento", "Fatura comissao", true);
            seq.Insert(idUsuario);
            return seq.chave.ToString();
        }
    }
}
