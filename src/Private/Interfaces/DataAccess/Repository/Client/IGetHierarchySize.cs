namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository.Client
{
    /// <summary>Estimated pull sizes of selected objects and of the children of one.</summary>
    public interface IGetHierarchySize
    {
    }
}
