using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Interfaces.Utilities
{
    /// <summary>
    /// Sort order for collections: compares two items.
    /// </summary>
    public interface ICompareSort
    {
        /// <summary>Compares the first item with the second.</summary>
        CompareResult Compare(object object1, object object2);
    }
}
