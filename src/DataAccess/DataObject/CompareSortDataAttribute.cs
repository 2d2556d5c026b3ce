using Zentevik.EvvaVex.Private.Interfaces.Utilities;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.DataObject
{
    /// <summary>To compare data-item inside a cluster</summary>
    public class CompareSortDataAttribute : ICompareSort
    {
        #region ICompareSort Members
        /// <summary>Compare dataAttributes using its <see cref="IDataAttribute">IDataAttribute.Tag</see> as comparekey.</summary>
        /// <param name="object1">an <see cref="IDataAttribute" />  </param>
        /// <param name="object2">another <see cref="IDataAttribute" /></param>
        /// <returns>IS_GREATER if <paramref name="object1" /> IDataAttribute.Tag larger than <paramref name="object2" /> IDataAttribute.Tag,<br />
        /// IS_SMALLER if <paramref name="object1" /> IDataAttribute.Tag smaller than <paramref name="object2" /> IDataAttribute.Tag, <br />
        /// EQUALS if equal IDataAttribute.Tag .</returns>
        public virtual CompareResult Compare(object object1, object object2)
        {
            // Both arguments must be IDataAttribute. Any other type throws InvalidCastException,
            // and null throws when Tag is read.
            uint dataAttributeID1 = ((IDataAttribute)object1).Tag;
            uint dataAttributeID2 = ((IDataAttribute)object2).Tag;
            // Tags compare as unsigned values, so 0x80000000 sorts after 0x7FFFFFFF. Equal tags
            // give EQUALS with no further tie-breaker.
            if (dataAttributeID1 < dataAttributeID2)
            {
                return CompareResult.IS_SMALLER;
            }
            if (dataAttributeID1 > dataAttributeID2)
            {
                return CompareResult.IS_GREATER;
            }
            return CompareResult.EQUALS;
        }
        #endregion
    }
}
