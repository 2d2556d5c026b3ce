/*
 * Bulk data owned by an in-memory cluster object. It sizes itself through the base Init, and when
 * disposed explicitly it removes itself from that cluster before the base cleanup runs.
 */
#region using

using Zentevik.EvvaVex.Private.Base.DataAccess.Bulk;

#endregion

namespace Zentevik.EvvaVex.Private.Base.Repository.InMemory
{
    internal class InMemoryBulkData : BulkData
    {
        private InMemoryPersistentDataObject cluster;

        internal InMemoryBulkData(InMemoryPersistentDataObject cluster, long size)
        {
            this.cluster = cluster;
            Init(size);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                cluster.RemoveBulk(this);
            }
            base.Dispose(disposing);
        }
    }
}
