using System.Globalization;

namespace Zentevik.EvvaVex.Public.Interfaces.Viewing.ResourceManager
{
    /// <summary>Texts by resource identifier, from the registered resources.</summary>
    public interface ITextManager
    {
        /// <summary>The text of the identifier in the culture (falling back to the invariant one), or null.</summary>
        string GetText(string id, CultureInfo culture);
    }
}
