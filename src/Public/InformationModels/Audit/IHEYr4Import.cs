namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// Import event: instances read from media.
    /// </summary>
    public class IHEYr4Import : MediaDescriptionType
    {
    }
}
