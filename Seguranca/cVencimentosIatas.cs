namespace Seguranca
{
    /// <summary>
    /// Due dates of the IATA settlement periods (vencimentosiatas).
    /// </summary>
    public class cVencimentosIatas : cGeradorSql
    {
        public cVencimentosIatas() : base("vencimentosiatas", null, "")
        {
        }
    }
}
