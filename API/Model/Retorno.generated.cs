namespace API.Model
{
    using System.Xml.Serialization;

    /// <remarks/>
    public enum ItemChoiceType
    {
        /// <remarks/>
        Cnpj,
        /// <remarks/>
        Cpf,
    }
}
