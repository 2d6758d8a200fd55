namespace API.Model
{
    /// <summary>
    /// A traveller of a sale item as the API sends it out.
    /// </summary>
    public class VendaPax
    {
        public int idSeqItens { get; set; }
        public int idSeqPax { get; set; }
        public string dsNome { get; set; }
        public string dsSobrenome { get; set; }
        public string dsBilheteLocInicial { get; set; }
        public int idVenda { get; set; }
        public string dsTipoPax { get; set; }
        public string nimportadorvenda { get; set; }
    }
}
