using System.Collections.Generic;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>A hierarchical data object that knows the object types its children may have.</summary>
    public interface IHierarchicalDataObjectChildTypes
    {
        IList<string> GetChildObjectTypes();
        IList<IDataObjectTypeDefinition> GetChildObjectTypeDefinitions();
    }
}
