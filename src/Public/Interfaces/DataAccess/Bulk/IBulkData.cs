using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk
{
    /// <summary>
    /// A large binary attribute value (mostly pixel data): its size and whether it is sealed for
    /// reading.
    /// </summary>
    public interface IBulkData : IDataAttributeValue
    {
        /// <summary>Number of bytes in the bulk; negative when the length is not known up front.</summary>
        long Size { get; }

        /// <summary>True once the bulk is sealed (fixed) and may be read.</summary>
        bool IsFixed { get; }
    }
}
