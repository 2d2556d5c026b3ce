namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// Handles attributes added, removed or changed on a data object: the tags and their values.
    /// </summary>
    public delegate void DataAttributeEventHandler(IDataObject dataObject, uint[] tags, IDataAttributeValue[] values);
}
