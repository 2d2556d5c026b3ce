namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// Attribute value holding one a 32-bit float.
    /// </summary>
    public interface ISingle : IDataAttributeValue
    {
        /// <summary>Gets or sets the value.</summary>
        float Value { get; set; }
    }
}
