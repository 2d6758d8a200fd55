/*
 * Plain data holders: Codigo keeps the five parsed parts of a voucher code, and QrCode keeps the
 * raw code string.
 */
namespace API.Controller
{
    public class Codigo
    {
        public int idVenda { get; set; }
        public int idItem { get; set; }
        public int idSeqItens { get; set; }
        public int escala { get; set; }
        public string chave { get; set; }
    }
    public class QrCode
    {
        public string qrCode { get; set; }
    }
}
