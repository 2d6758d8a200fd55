namespace Seguranca
{
    /// <summary>
    /// Company settings of the integrations (perempresa).
    /// </summary>
    public class cPerEmpresa : cGeradorSql
    {
        public cPerEmpresa() : base("perempresa", null, "")
        {
        }
    }
}
