namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// Export event: instances written to media.
    /// </summary>
    public class IHEYr4Export : MediaDescriptionType
    {
    }
}
