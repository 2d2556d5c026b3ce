namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository
{
    /// <summary>The kind of store behind a repository definition (from its object type).</summary>
    public enum RepositoryType
    {
        Unknown,
        Tera,
        QueryRetrieveServiceClass,
        CmrCamera,
        NetworkDicom
    }
}
