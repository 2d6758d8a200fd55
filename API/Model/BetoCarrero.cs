namespace API.Model
{
    /// <summary>
    /// A Beto Carrero park ticket of a Portal/FenvaVex booking (ReservaFenvaVex.BetoCarreroIngressos);
    /// the import reads none of its fields.
    /// </summary>
    public class BetoCarrero
    {
    }
}
