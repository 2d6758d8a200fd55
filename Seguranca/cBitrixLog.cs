namespace Seguranca
{
    /// <summary>
    /// Log of the Bitrix webhook calls (bitrixlog): deal, contact, time and the JSON received.
    /// </summary>
    public class cBitrixLog : cGeradorSql
    {
        public cBitrixLog() : base("bitrixlog", null, "")
        {
        }
    }
}
