namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository
{
    /// <summary>Size figures of a repository: capacity in bytes and free space in percent.</summary>
    public interface IDataRepositoryAdmin
    {
        /// <summary>Capacity for objects, in bytes.</summary>
        long AdminCapacity { get; }

        /// <summary>Capacity for bulk data, in bytes.</summary>
        long BulkCapacity { get; }

        /// <summary>Free space for objects, in percent.</summary>
        float AdminFree { get; }

        /// <summary>Free space for bulk data, in percent.</summary>
        float BulkFree { get; }
    }
}
