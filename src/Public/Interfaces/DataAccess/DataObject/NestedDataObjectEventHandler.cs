namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// Handles nested data objects added, removed or changed below a data object: per tag the
    /// nested objects concerned.
    /// </summary>
    public delegate void NestedDataObjectEventHandler(IDataObject dataObject, uint[] tags, IDataObject[][] nestedDataObjects);
}
