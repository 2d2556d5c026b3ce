namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository
{
    /// <summary>Whether full access to stored objects is cheap (e.g. in process) or allowed at all.</summary>
    public interface ICheapAccess
    {
        bool FullAccessCheap { get; }
        bool FullAccessAllowed { get; }
    }
}
