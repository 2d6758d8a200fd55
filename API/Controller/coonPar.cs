/*
 * Public fields for database connection settings: server, database, user and password.
 */
namespace API.Controller
{
    public class coonPar
    {
        public string Servidor;
        public string BancodeDados;
        public string Usuario;
        public string Senha;
    }
}
