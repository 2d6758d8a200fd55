using System.Collections.Generic;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Users of the program (usuarios).
    /// </summary>
    public class cUsuario : cGeradorSql
    {
        public cUsuario() : base("usuarios", null, "")
        {
        }

        public cUsuario(SqlTransaction transacao) : base("usuarios")
        {
            if (transacao != null)
            {
                this.trasacao = transacao;
                this.conexao = transacao.Connection;
            }
        }

        /// <summary>
        /// The user with that password, with the largest discount percentage he may grant; an
        /// empty dictionary when the user or the password doesn't match.
        /// </summary>
        public Dictionary<string, dynamic> DadosUsuario(int idUsuario, string senha, bool fechaConexao)
        {
            addParametro("idUsuario", idUsuario);
            addParametro("senha", senha ?? "");
            var usuarios = executaQuerySqlListDynamic("SELECT idusuario, nmusuario, ISNULL(percentualMaximoDesconto, 0) AS percentualMaximoDesconto FROM usuarios WHERE idusuario = @idUsuario AND dssenha = @senha", fechaConexao);
            return usuarios.Count > 0 ? usuarios[0] : new Dictionary<string, dynamic>();
        }
    }
}
