namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository
{
    /// <summary>
    /// A repository connection that read-locks versions of objects, so they stay as they are while
    /// a job uses them.
    /// </summary>
    public interface IDataVersionReadLock
    {
        /// <summary>Locks the objects; lockedROIDs holds the ROIDs of the locked versions.</summary>
        void VersionReadLocks(string[] roids, out string[] lockedROIDs);

        /// <summary>Releases the locked versions.</summary>
        void VersionReadUnlocks(string[] lockedROIDs);
    }
}
