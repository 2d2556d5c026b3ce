namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository
{
    /// <summary>A connection wrapper that gives the native connection it wraps.</summary>
    public interface IGetNativeRepositoryConnection
    {
    }
}
