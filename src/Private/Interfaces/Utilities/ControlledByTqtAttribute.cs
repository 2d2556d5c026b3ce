using System;

namespace Zentevik.EvvaVex.Private.Interfaces.Utilities
{
    /// <summary>
    /// Marks a type whose breaking changes need review; the text says why.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Struct | AttributeTargets.Enum, Inherited = false)]
    public sealed class ControlledByTqtAttribute : Attribute
    {
        public ControlledByTqtAttribute(string reason)
        {
        }
    }
}
