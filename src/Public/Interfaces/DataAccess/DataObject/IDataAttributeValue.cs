namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// The value of a data attribute: a typed scalar, an array, a data object or bulk data.
    /// </summary>
    public interface IDataAttributeValue
    {
        /// <summary>The number of elements in the value.</summary>
        int NrOfElements { get; }

        /// <summary>Compares this value with another.</summary>
        CompareResult Compare(IDataAttributeValue compareValue);

        /// <summary>Initializes this value as a copy of another value of the same kind.</summary>
        void InitFrom(IDataAttributeValue dataAttributeValue);
    }
}
