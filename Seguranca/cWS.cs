namespace Seguranca
{
    /// <summary>
    /// Web services of the partners: address, credentials and codes of each integration (ws).
    /// </summary>
    public class cWS : cGeradorSql
    {
        public cWS() : base("ws", null, "")
        {
        }

        public string dsurl { get; set; }
        public string dsurl2 { get; set; }
        public string dsuser { get; set; }
        public string dssenha { get; set; }
        public string client_id { get; set; }
        public string codintegrador { get; set; }
        public string CodigoAcesso { get; set; }
        public string Token { get; set; }
    }
}
