/*
 * Plain holder for one entry of Carros.Protecoes, with quantity limits, net and sale values, audit
 * and soft-delete fields, and no logic.
 */
namespace API.Model
{
public class Protecao
    {
        public object OfflineCarroProtecaoId { get; set; }
        public bool Comodidade { get; set; }
        /// <summary>
        /// Quantidade, QuantidadeMinima and QuantidadeMaxima are not checked against each other, so
        /// a quantity outside the range, or a minimum above the maximum, is accepted.
        /// </summary>
        public int Quantidade { get; set; }
        public bool ControlaPorQuantidade { get; set; }
        public int QuantidadeMinima { get; set; }
        public int QuantidadeMaxima { get; set; }
        public object Extra { get; set; }
        public string Tipo { get; set; }
        public string Codigo { get; set; }
        public string Titulo { get; set; }
        public string Descricao { get; set; }
        /// <summary>
        /// CarroId is an int key with no Carros object beside it and defaults to 0.
        /// </summary>
        public int CarroId { get; set; }
        public double ValorNet { get; set; }
        public double ValorVenda { get; set; }
        public double ValorHoraExtra { get; set; }
        public double ValorNetHoraExtra { get; set; }
        public double TaxaAdm { get; set; }
        public bool Deletado { get; set; }
        public object DeletadoPor { get; set; }
        public object DeletadoEm { get; set; }
        public Alteracoes Alteracoes { get; set; }
        public object JustificativaAlteracao { get; set; }
        public bool ProtecaoObrigatoria { get; set; }
        public int Id { get; set; }
        public System.Collections.Generic.List<object> Erros { get; set; }
    }
}
