namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository
{
    /// <summary>
    /// Version read locks through locked ancestors.
    /// </summary>
    public interface IPkgDataVersionReadLock
    {
        /// <summary>The versions of the objects under the locked ancestor versions.</summary>
        string[] GetVersionRoids(string[] roids, string[] lockedAncestorROIDs);
    }
}
