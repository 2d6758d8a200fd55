namespace API.Model
{
public static partial class IntegracaoFenvaVex
        {
        }
}
