namespace Zentevik.EvvaVex.Private.Interfaces.Utilities.IO
{
    /// <summary>
    /// Reads a file region into memory in the background, completing an IAsyncResult.
    /// </summary>
    public interface IFastFileLoader
    {
    }
}
