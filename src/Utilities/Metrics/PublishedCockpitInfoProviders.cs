using System.Collections.Generic;
using Zentevik.EvvaVex.Private.Interfaces.Utilities.Metrics;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Metrics
{
    /// <summary>The statistics providers published in the process, by short name.</summary>
    public static class PublishedCockpitInfoProviders
    {
        private static readonly Dictionary<string, ICockpitInfoProvider> providers = new Dictionary<string, ICockpitInfoProvider>();

        /// <summary>Publishes the provider; a later one with the same short name replaces it.</summary>
        public static void Publish(ICockpitInfoProvider provider)
        {
            lock (providers)
            {
                providers[provider.ShortName] = provider;
            }
        }
    }
}
