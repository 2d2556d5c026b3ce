using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// Change counters of the package's own data object: one for attribute changes and one for
    /// transient changes. Only that data object implements this, so it also carries the package-level
    /// data object interface.
    /// </summary>
    public interface IDataObjectVersion : IPkgDataObject
    {
    }
}
