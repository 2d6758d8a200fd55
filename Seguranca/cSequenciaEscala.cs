/*
 * Maps SequenciaEscala rows (escala key, user, service status) and creates a new row to obtain an
 * escala number, inside the caller's transaction when one is given.
 */
using System;
using System.Web;
using System.Data.SqlClient;

namespace Seguranca
{
    public  class cSequenciaEscala : cGeradorSql
    {
        public cSequenciaEscala() : base("SequenciaEscala", null, "")
        {
        }

        public cSequenciaEscala(SqlTransaction ttransacao) : base("SequenciaEscala")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        [Atributo(IsPk = true)]
        public int idEscala { get; set; }
        [Atributo(IsFk = true)]
        public int idUsuario { get; set; }

        public int idStatusServicoEscala { get; set; }


        /// <summary>
        /// Builds and inserts a separate instance rather than this one, so this object's properties
        /// are neither used nor changed. The chave of that new instance is returned.
        /// </summary>
        public int GeraSequenciaEscala(SqlTransaction transacao, int? idUsuario)
        {
            // Convert.ToInt32 on a null int? returns 0, so a missing user is stored as 0, while
            // the original nullable value is still passed to InsertObj.
            cSequenciaEscala seq = new cSequenciaEscala(transacao) { idUsuario = Convert.ToInt32(idUsuario) };
            seq.InsertObj(idUsuario, true);
            return seq.chave;
        }
    }
}
