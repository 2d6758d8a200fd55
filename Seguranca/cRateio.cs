namespace Seguranca
{
    /// <summary>
    /// Cost-centre apportionment of the accounts (rateioscontas).
    /// </summary>
    public class cRateio : cGeradorSql
    {
        public cRateio() : base("rateioscontas", null, "")
        {
        }
    }
}
