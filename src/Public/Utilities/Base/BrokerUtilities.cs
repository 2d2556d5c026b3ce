using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;

namespace Zentevik.EvvaVex.Public.Utilities.Base
{
  /// <summary>
  /// Access to the Broker for code outside the brokering package.
  /// </summary>
  public static class BrokerUtilities
  {
    /// <summary>The broker of the context (one per context name; null means "DEFAULT").</summary>
    public static Broker GetBroker(string context)
    {
      return Broker.GetBroker(context);
    }
  }
}
