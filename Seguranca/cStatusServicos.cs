namespace Seguranca
{
    /// <summary>
    /// Statuses of the services of a sale (statusservicos).
    /// </summary>
    public class cStatusServicos : cGeradorSql
    {
        public cStatusServicos() : base("statusservicos", null, "")
        {
        }
    }
}
