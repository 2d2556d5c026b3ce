namespace Zentevik.EvvaVex.Private.Base.DataAccess.DataObject
{
	using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

	/// <summary>
	/// Modifiable hierarchical data object.
	/// </summary>
	public class HierarchicalDataObjectModify : HierarchicalDataObject, IHierarchicalDataObjectModify
	{



	}

}
