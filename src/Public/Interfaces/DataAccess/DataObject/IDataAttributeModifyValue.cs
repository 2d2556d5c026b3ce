namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// Replaces the value of a data attribute, or clears it.
    /// </summary>
    public interface IDataAttributeModifyValue
    {
        /// <summary>Sets the value.</summary>
        IDataAttributeValue Value { set; }

        /// <summary>Leaves the attribute present without a value.</summary>
        void SetNoValue();
    }
}
