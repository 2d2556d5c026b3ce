/*
 * Orders two data objects using a list of sort attributes, where earlier attributes take priority
 * over later ones. For each attribute, the tag is looked up in each object's hierarchy and the two
 * values are compared. The first result that is not equal decides the order, and it is reversed
 * when that attribute's SortOrder is nonzero.
 */
using System.Collections;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Query;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Interfaces.Utilities;

namespace Zentevik.EvvaVex.Private.Base.Repository.Query
{
	/// <summary>
	/// Class which implements the ICompareSort interface for the purpose
	/// of sorting data objects.
	/// </summary>
	public class DataQuerySort : ICompareSort
	{		
		/// <summary>
		/// Each item is cast to IDataSortAttribute in Compare, so the list must hold only that
		/// type.
		/// </summary>
		private IList sortAttributes;

		/// <summary>
		/// Creates a new DataQuerySort.
		/// </summary>
		/// <param name="theSortAttributes">The list of IDataSortAttributes</param>
		public DataQuerySort(IList theSortAttributes)
		{
			sortAttributes = theSortAttributes;
		}

		/// <summary>
		/// Compares the 2 objects
		/// </summary>
		/// <param name="theObject1">The first object</param>
		/// <param name="theObject2">The second object</param>
		/// <returns>The result of comparison.</returns>
		public CompareResult Compare(object theObject1, object theObject2)
		{			
			// A reference check, so the same object, or two nulls, compare as equal without any
			// lookup.
			if (theObject1 == theObject2)
			{
				return CompareResult.EQUAL;
			}
			
			IDataObject dObj1 = (IDataObject) theObject1;
			IDataObject dObj2 = (IDataObject) theObject2;
			int nrOfAttributes = sortAttributes.Count;
			
			for (int i = 0; i < nrOfAttributes; i++)
			{
				IDataSortAttribute sortAttr = (IDataSortAttribute) sortAttributes[i];
				uint tag = sortAttr.Tag;
				int sortOrder = sortAttr.SortOrder;
					
				IDataObject hObj1 = DAIUtil.FindTagInHierarchy(dObj1, tag);
				IDataObject hObj2 = DAIUtil.FindTagInHierarchy(dObj2, tag);

				IDataAttributeValue attr1 = DAIUtil.GetAttributeValue(hObj1, tag);
				IDataAttributeValue attr2 = DAIUtil.GetAttributeValue(hObj2, tag);
					
				CompareResult cResult = CompareResult.EQUAL;
					
				// In ascending order a missing value sorts after a present one: if attr1 is null
				// and attr2 is present, the result is GREATER.
				if (attr1 != null && attr2 != null)
				{
					cResult = attr1.Compare(attr2);
				}
				else if (attr1 == attr2)
				{
					cResult = CompareResult.EQUAL;
				}
				else if (attr1 == null)
				{
					cResult = CompareResult.GREATER;
				}
				else
				{
					cResult = CompareResult.LESS;
				}
					
					
				if (cResult == CompareResult.EQUAL)
				{
					continue;
				}
					
				// A SortOrder of zero keeps the result as it is. Any other value swaps GREATER and
				// LESS, so LESS becomes GREATER.
				if (sortOrder == 0)
				{
					return cResult;
				}
				if (cResult == CompareResult.GREATER)
				{
					cResult = CompareResult.LESS;
				}
				else if (cResult == CompareResult.LESS)
				{
					cResult = CompareResult.GREATER;
				}
				return cResult;
				}
			// Reached when every attribute compares equal or the list is empty.
			return CompareResult.EQUAL;       
		}
	}
}
