namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// Attribute value holding one a 32-bit integer.
    /// </summary>
    public interface IInt32 : IDataAttributeValue
    {
        /// <summary>Gets or sets the value.</summary>
        int Value { get; set; }
    }
}
