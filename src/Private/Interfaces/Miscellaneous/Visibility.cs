namespace Zentevik.EvvaVex.Private.Interfaces.Miscellaneous
{
    /// <summary>
    /// Visibility of a type outside its package, as marked by VisibilityControlAttribute.
    /// </summary>
    public enum Visibility
    {
        /// <summary>Visible to the package's own code only.</summary>
        PKG_VISIBLE,
    }
}
