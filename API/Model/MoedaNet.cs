/*
 * Currency record with Nome, Simbolo, Sigla and Id; Erros stays null until assigned.
 */
namespace API.Model
{
public class MoedaNet
    {
        public string Nome { get; set; }
        public string Simbolo { get; set; }
        public string Sigla { get; set; }
        public int Id { get; set; }
        public System.Collections.Generic.List<object> Erros { get; set; }
    }
}
