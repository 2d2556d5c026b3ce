using System.Reflection;

namespace Zentevik.EvvaVex.Private.InformationModels
{
    /// <summary>
    /// Locates the information models' resources: the assembly that ships the dictionary files
    /// (beside it) and the code-dictionary resources (inside it). Readers use it as the fallback
    /// when a file is not found relative to the install directory.
    /// </summary>
    public static class InfoModelResourceLocator
    {
        /// <summary>The assembly holding the information models.</summary>
        public static readonly Assembly assembly = typeof(InfoModelResourceLocator).Assembly;
    }
}
