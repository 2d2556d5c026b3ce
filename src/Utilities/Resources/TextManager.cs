using System.Globalization;
using Zentevik.EvvaVex.Public.Interfaces.Viewing.ResourceManager;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Resources
{
    /// <summary>Broker "DEFAULT" "TextManager": texts from the resources in the ResourceRegistry.</summary>
    public class TextManager : ITextManager
    {
        public string GetText(string id, CultureInfo culture)
        {
            return ResourceRegistry.GetString(id, culture);
        }
    }
}
