/*
 * Plain holder for a markup description, two double rates, a WebService link and soft-delete
 * fields.
 */
namespace API.Model
{
public class Markup
    {
        public string Descricao { get; set; }
        public double MarkupDireto { get; set; }
        public double MarkupInternacional { get; set; }
        public int WebServiceId { get; set; }
        /// <summary>
        /// WebService.Markups can hold this instance back, so the two may form a reference cycle.
        /// </summary>
        public WebService WebService { get; set; }
        public bool Deletado { get; set; }
        public object DeletadoPor { get; set; }
        public object DeletadoEm { get; set; }
        public int Id { get; set; }
        public System.Collections.Generic.List<object> Erros { get; set; }
    }
}
