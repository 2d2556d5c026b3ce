namespace Zentevik.EvvaVex.Private.Base.Utilities.IO
{
  /// <summary>
  /// Outcome of resolving the address a server listens on (TCPIPUtils.GetServerIPAddress).
  /// </summary>
  public enum IPResolveResult
  {
    Ok,
    HostNotFound,
    NotLocalAddress
  }
}
