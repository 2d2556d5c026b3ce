namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// Attribute value holding one a 64-bit float.
    /// </summary>
    public interface IDouble : IDataAttributeValue
    {
        /// <summary>Gets or sets the value.</summary>
        double Value { get; set; }
    }
}
