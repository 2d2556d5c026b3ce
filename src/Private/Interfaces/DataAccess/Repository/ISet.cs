using System.Collections;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository
{
    /// <summary>A set of objects (keys, storable objects, object types).</summary>
    public interface ISet : ICollection
    {
        /// <summary>Adds o; false when it was there already.</summary>
        bool Add(object o);
        void AddAll(ICollection other);
        /// <summary>True when the set holds nothing.</summary>
        bool Empty { get; }
    }
}
