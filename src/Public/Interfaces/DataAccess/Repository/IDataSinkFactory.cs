namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository
{
    /// <summary>
    /// Creates configured data sinks by repository id.
    /// </summary>
    public interface IDataSinkFactory
    {
    }
}
