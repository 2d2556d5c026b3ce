using System.Collections;
using Zentevik.EvvaVex.Public.Interfaces.Miscellaneous;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// A typed, tag-keyed collection of data attributes, with context objects, change events and a
    /// transient scope. Attributes are read through IDataObjectReadAccess and written through the
    /// write and modify interfaces.
    /// </summary>
    public interface IDataObject
        : IDataObjectReadAccess, IDataObjectWriteAccess, IDataObjectAttributeModify, IDataObjectModify,
          IContextAccess, ITransientState, IActiveDataObjectEvents
    {
        /// <summary>The object type.</summary>
        string Type { get; }

        /// <summary>Initializes an empty object of the type.</summary>
        void Init(string dataObjectType);

        /// <summary>Initializes this object as a copy of another.</summary>
        void InitFrom(IDataObject dataObject);

        /// <summary>True when the object's type is the type or derives from it.</summary>
        bool IsKindOfType(string type);

        /// <summary>The number of attributes.</summary>
        int NumberOfAttributes { get; }

        /// <summary>The attributes (IDataAttribute items).</summary>
        IList Attributes { get; }

        /// <summary>The tags of the attributes.</summary>
        uint[] AttributeTags { get; }
    }
}
