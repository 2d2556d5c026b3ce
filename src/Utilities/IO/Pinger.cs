/*
 * Pings a host once over ICMP echo and reports the outcome as a number code plus a text for the
 * caller's messages.
 */
using System;
using System.Net.NetworkInformation;
using Zentevik.EvvaVex.Private.Interfaces.Utilities.IO;

namespace Zentevik.EvvaVex.Private.Base.Utilities.IO
{
  /// <summary>
  /// IPinger over ICMP echo (System.Net.NetworkInformation.Ping).
  /// </summary>
  public class Pinger : IPinger
  {
    private const int TimeoutMilliseconds = 2000;

    public int Pingv6(string host, out string result)
    {
      try
      {
        using (Ping ping = new Ping())
        {
          PingReply reply = ping.Send(host, TimeoutMilliseconds);
          result = reply.Status.ToString();
          // Success gives 0; any other status gives its own nonzero IPStatus value.
          return reply.Status == IPStatus.Success ? 0 : (int) reply.Status;
        }
      }
      catch (Exception e)
      {
        // -1 marks a failure with no reply status; the innermost exception's message becomes the
        // text.
        result = e.GetBaseException().Message;
        return -1;
      }
    }
  }
}
