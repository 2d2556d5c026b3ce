namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// Attribute value holding one a 64-bit integer.
    /// </summary>
    public interface IInt64 : IDataAttributeValue
    {
        /// <summary>Gets or sets the value.</summary>
        long Value { get; set; }
    }
}
