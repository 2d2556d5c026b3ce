using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Query;

using System;
using System.Collections;

namespace Zentevik.EvvaVex.Private.Base.Repository.Query
{
    /// <summary>
    /// Adapts DataQuerySort to IComparer so result lists can be sorted with the sort attributes.
    /// </summary>
    public class DataQueryComparator: IComparer
    {
        private DataQuerySort querySorter;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataQueryComparator"/> class.
        /// </summary>
        /// <param name="sortAttributes">The sort attributes.</param>
        public DataQueryComparator(IList sortAttributes)
        {
            querySorter = new DataQuerySort(sortAttributes);
        }

        /// <summary>
        /// Compares two IDataObjects or Strings against each other with
        /// the logic set by the sortcriteria
        /// </summary>
        /// <param name="theObject1"></param>
        /// <param name="theObject2"></param>
        /// <returns>-1 when object1 before object2, 0 when they are equal,
        /// 1 when object1 after object2</returns>
        public int Compare(Object theObject1, Object theObject2)
        {
            Public.Interfaces.DataAccess.DataObject.CompareResult theResult = querySorter.Compare(theObject1, theObject2);
            switch (theResult)
            {
                case Public.Interfaces.DataAccess.DataObject.CompareResult.LESS: return -1;
                case Public.Interfaces.DataAccess.DataObject.CompareResult.EQUAL: return 0;
                case Public.Interfaces.DataAccess.DataObject.CompareResult.GREATER: return 1;
                // Any result other than the three known values is treated as less than.
                default: return -1;
            }
        }
    }
}
