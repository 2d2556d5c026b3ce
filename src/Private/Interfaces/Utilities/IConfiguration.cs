using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Interfaces.Utilities
{
    /// <summary>
    /// An object that carries configuration data as a data object.
    /// </summary>
    public interface IConfiguration
    {
        /// <summary>The configuration data object, or null when none is present.</summary>
        IDataObject ConfigurationData { get; }
    }
}
