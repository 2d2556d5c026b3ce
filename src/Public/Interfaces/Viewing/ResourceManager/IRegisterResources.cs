using System.Reflection;

namespace Zentevik.EvvaVex.Public.Interfaces.Viewing.ResourceManager
{
    /// <summary>Registers the resources the text and resource managers read.</summary>
    public interface IRegisterResources
    {
        /// <summary>Registers the resources with this base name (e.g. "Ns.File" for Ns.File.resources) in the assembly.</summary>
        void RegisterAssembly(string baseName, Assembly assembly);
    }
}
