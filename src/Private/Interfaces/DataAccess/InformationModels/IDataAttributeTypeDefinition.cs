using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels
{
    /// <summary>
    /// An attribute as used within a module or object type: the attribute definition plus its
    /// mandatoriness and queryable flag there.
    /// </summary>
    public interface IDataAttributeTypeDefinition
    {
        /// <summary>The tag of the underlying attribute definition, or 0 when none is set.</summary>
        uint Tag { get; }

        /// <summary>The mandatoriness (0 Type 1, 1 Type 1C, 2 Type 2, 3 Type 2C, 4 not mandatory).</summary>
        int Mandatoriness { get; }

        /// <summary>Whether the attribute can be queried on.</summary>
        bool Queryable { get; }

        /// <summary>The underlying attribute definition.</summary>
        IDataAttributeDefinition AttributeDefinition { get; }

        /// <summary>A copy with the given queryable flag and mandatoriness.</summary>
        IDataAttributeTypeDefinition Copy(bool queryable, int mandatoriness);

        /// <summary>Sets definition, flag and mandatoriness once, then fixates.</summary>
        void Init(IDataAttributeDefinition attributeDefinition, bool queryable, int mandatoriness);
    }
}
