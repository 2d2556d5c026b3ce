using System.Collections;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels
{
    /// <summary>
    /// The dictionary's SOP Class UID to object type mapping: data objects carrying the SOP
    /// Class UID at 0x30011034 and the object type at 0x30011035.
    /// </summary>
    public interface IObjectMapping
    {
        /// <summary>The mapping objects; settable until the dictionary is fixated.</summary>
        IDataObjectArray ObjectMapping { get; set; }

        /// <summary>The object type values mapped to a SOP Class UID (empty list when none).</summary>
        IList GetObjectTypesForSOP(string sopClassUID);
    }
}
