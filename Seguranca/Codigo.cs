/*
 * Plain data holder with three integer ids and a string chave.
 */
namespace Seguranca
{
    public class Codigo
    {
        public int idVenda { get; set; }
        public int idItem { get; set; }
        public int idSeqItens { get; set; }
        public string chave { get; set; }
    }
}
