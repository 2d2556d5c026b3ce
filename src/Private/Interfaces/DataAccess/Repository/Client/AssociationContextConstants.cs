/*
 * Defines named association usage strings as compile-time constants.
 */
namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository.Client
{
    /// <summary>Association usages.</summary>
    public static class AssociationContextConstants
    {
        /// <summary>
        /// The value is the same text as the name.
        /// </summary>
        public const string Default = "Default";
    }
}
