namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// Attribute value holding one an unsigned 32-bit integer.
    /// </summary>
    public interface IUInt32 : IDataAttributeValue
    {
        /// <summary>Gets or sets the value.</summary>
        uint Value { get; set; }
    }
}
