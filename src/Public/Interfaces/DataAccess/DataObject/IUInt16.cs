namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// Attribute value holding one an unsigned 16-bit integer.
    /// </summary>
    public interface IUInt16 : IDataAttributeValue
    {
        /// <summary>Gets or sets the value.</summary>
        ushort Value { get; set; }
    }
}
