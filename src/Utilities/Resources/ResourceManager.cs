using System.Globalization;
using Zentevik.EvvaVex.Public.Interfaces.Viewing.ResourceManager;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Resources
{
    /// <summary>
    /// Broker "DEFAULT" "ResourceManager": the resources in the ResourceRegistry in the current
    /// UI culture.
    /// </summary>
    public class ResourceManager : IResourceManager
    {
        public CultureInfo Culture
        {
            get { return CultureInfo.CurrentUICulture; }
        }

        public string GetString(string id)
        {
            return ResourceRegistry.GetString(id, Culture);
        }
    }
}
