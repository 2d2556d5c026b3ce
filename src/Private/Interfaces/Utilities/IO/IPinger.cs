namespace Zentevik.EvvaVex.Private.Interfaces.Utilities.IO
{
  /// <summary>
  /// Checks whether a host answers on the network.
  /// </summary>
  public interface IPinger
  {
    /// <summary>Pings an IPv4 or IPv6 host by name or address: 0 when it answers, else an error code;
    /// result tells what happened.</summary>
    int Pingv6(string host, out string result);
  }
}
