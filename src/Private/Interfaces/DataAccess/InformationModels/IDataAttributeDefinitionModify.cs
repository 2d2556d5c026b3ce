using System.Collections.Generic;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels
{
    /// <summary>
    /// An attribute definition that is still being built: it can be copied, have its nested
    /// object type references repaired, and be fixated.
    /// </summary>
    public interface IDataAttributeDefinitionModify : IDataAttributeDefinition
    {
        /// <summary>An unfixated copy sharing the nested object type references.</summary>
        IDataAttributeDefinitionModify Copy();

        /// <summary>Freezes the definition; later changes throw.</summary>
        void Fixate();

        /// <summary>Replaces each nested object type placeholder by the definition registered under its name.</summary>
        void RepairReferences(IDictionary<string, IDataObjectTypeDefinition> nameToDataObjTypeDef);
    }
}
