namespace Seguranca
{
    /// <summary>
    /// Users of the program (usuarios).
    /// </summary>
    public class cUsuarioFenix : cGeradorSql
    {
        public cUsuarioFenix() : base("usuarios", null, "")
        {
        }
    }
}
