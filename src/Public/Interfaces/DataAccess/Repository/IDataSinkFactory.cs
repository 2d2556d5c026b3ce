namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository
{
    /// <summary>
    /// Creates configured data sinks by repository id.
    /// </summary>
    public interface IDataSinkFactory
    {
        /// <summary>Creates and initializes the sink configured under the id.</summary>
        IDataSink CreateDataSink(string repositoryId);
    }
}
