namespace Zentevik.EvvaVex.Private.Interfaces.Config.Setting
{
    /// <summary>What a processing transfer turns its input into.</summary>
    public enum ProcessingTask
    {
        None,
        ImageToImage,
        SeriesToSeries
    }
}
