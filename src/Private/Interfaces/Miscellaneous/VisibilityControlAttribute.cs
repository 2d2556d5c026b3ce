using System;

namespace Zentevik.EvvaVex.Private.Interfaces.Miscellaneous
{
    /// <summary>
    /// Marks a type with its visibility outside its package ([VisibilityControl(Visibility = ...)]).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Struct, Inherited = false)]
    public sealed class VisibilityControlAttribute : Attribute
    {
        /// <summary>
        /// The visibility given to the marked type.
        /// </summary>
        public Visibility Visibility { get; set; }
    }
}
