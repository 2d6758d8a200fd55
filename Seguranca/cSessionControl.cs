namespace Seguranca
{
    /// <summary>
    /// Base of the API's import jobs.
    /// </summary>
    public class cSessionControl
    {
    }
}
