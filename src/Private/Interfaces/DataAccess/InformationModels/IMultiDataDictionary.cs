using System.Collections;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels
{
    /// <summary>
    /// A stack of dictionaries: a primary one looked up first, secondary ones after it, and a
    /// SOP Class UID to object type mapping.
    /// </summary>
    public interface IMultiDataDictionary : IDataDictionary
    {
        /// <summary>Sets the primary dictionary.</summary>
        void Init(IDataDictionary primary);

        /// <summary>Adds a second-level dictionary.</summary>
        void AddSecondaryDataDictionary(IDataDictionary secondary);

        /// <summary>SOP Class UID to object type mappings given by code rather than configuration, or null.</summary>
        IDictionary PrimaryPredefinedMappings { get; set; }

        /// <summary>Whether the primary dictionary is consulted (default true).</summary>
        bool UsePrimary { get; set; }

        /// <summary>Whether the secondary dictionaries are always consulted, even when the primary knows the item.</summary>
        bool AlwaysUseSecondary { get; set; }
    }
}
