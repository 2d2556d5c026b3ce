namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository.Client
{
    /// <summary>Takes the ROIDs of the objects to pull.</summary>
    public interface ISetSelection
    {
    }
}
