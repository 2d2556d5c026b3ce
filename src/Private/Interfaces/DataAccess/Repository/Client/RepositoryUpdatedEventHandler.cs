namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository.Client
{
    /// <summary>The repository changed as a whole (refresh what is shown).</summary>
    public delegate void RepositoryUpdatedEventHandler(object sender);
}
