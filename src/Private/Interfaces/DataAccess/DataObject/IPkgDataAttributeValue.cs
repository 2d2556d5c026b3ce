using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// Package-level part of an attribute value: its size in bytes and a deep copy.
    /// </summary>
    public interface IPkgDataAttributeValue : IDataAttributeValue
    {
        /// <summary>The size of the value in bytes.</summary>
        int Size { get; }

        /// <summary>Returns a deep copy of the value.</summary>
        IDataAttributeValue Copy();
    }
}
