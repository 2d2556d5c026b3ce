using System.Collections.Generic;

namespace Zentevik.EvvaVex.Private.Interfaces.Utilities.Collections.Generic
{
    /// <summary>A set of elements (e.g. the ROIDs whose hierarchy is kept in a cache).</summary>
    public interface ISet<T> : ICollection<T>
    {
    }
}
