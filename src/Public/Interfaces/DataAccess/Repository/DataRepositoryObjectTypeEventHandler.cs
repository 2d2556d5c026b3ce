namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository
{
    /// <summary>Objects of objectType with the given ROIDs changed in the repository.</summary>
    public delegate void DataRepositoryObjectTypeEventHandler(string objectType, string[] roids);
}
