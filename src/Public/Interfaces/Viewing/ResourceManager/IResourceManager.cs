using System.Globalization;

namespace Zentevik.EvvaVex.Public.Interfaces.Viewing.ResourceManager
{
    /// <summary>The registered resources in the user's culture.</summary>
    public interface IResourceManager
    {
        /// <summary>The culture texts are shown in.</summary>
        CultureInfo Culture { get; }

        /// <summary>The string of the identifier in Culture, or null.</summary>
        string GetString(string id);
    }
}
