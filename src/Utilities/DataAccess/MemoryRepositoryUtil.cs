using System;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository;

namespace Zentevik.EvvaVex.Private.Base.Utilities.DataAccess
{
    /// <summary>Tells repositories kept in process memory from others.</summary>
    public static class MemoryRepositoryUtil
    {
        private const uint RepositoryClassTag = 0x30011061;

        /// <summary>True when the definition's repository class (0x30011061) is an in-memory repository.</summary>
        public static bool IsMemoryRepository(IRepositoryDefinition definition)
        {
            string repositoryClass = definition != null && definition.Definition != null ? DAIUtil.GetStringValue(definition.Definition, RepositoryClassTag) : null;
            return repositoryClass != null && repositoryClass.IndexOf("InMemory", StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
