/*
 * Holds creator and last-modifier names with timestamps; only AlteradoEm can be null.
 */
namespace API.Model
{
public class Alteracoes
    {
        public string CriadoPor { get; set; }
        public string AlteradoPor { get; set; }
        public System.DateTime CriadoEm { get; set; }
        public System.Nullable<System.DateTime> AlteradoEm { get; set; }
    }
}
