/*
 * Checks that a configured server address, given as an IP address or a host name, belongs to this
 * machine, and turns the outcome into error and resolution texts. GetServerIPAddress resolves the
 * candidates and tests each with IsLocal, and GetErrorAndResolution explains its result.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Zentevik.EvvaVex.Private.Base.Utilities.IO
{
  /// <summary>
  /// Address helpers for servers: the address to listen on must belong to this machine.
  /// </summary>
  public static class TCPIPUtils
  {
    /// <summary>
    /// Resolves an address or host name to an address of this machine; none or an empty one
    /// means any address (IPv4).
    /// </summary>
    public static IPResolveResult GetServerIPAddress(string address, out IPAddress ip)
    {
      // ip stays IPAddress.Any on every failure path, so the out value is always usable.
      ip = IPAddress.Any;
      if (string.IsNullOrWhiteSpace(address))
        return IPResolveResult.Ok;
      IPAddress[] candidates;
      // A literal address skips DNS; a name goes through Dns.GetHostAddresses, and a lookup
      // failure counts as not found.
      if (IPAddress.TryParse(address.Trim(), out IPAddress parsed))
        candidates = new[] { parsed };
      else
      {
        try
        {
          candidates = Dns.GetHostAddresses(address.Trim());
        }
        catch (SocketException)
        {
          candidates = new IPAddress[0];
        }
        if (candidates.Length == 0)
          return IPResolveResult.HostNotFound;
      }
      // The first candidate owned by this machine wins, so a name that resolves to both a remote
      // and a local address still succeeds.
      IPAddress local = candidates.FirstOrDefault(IsLocal);
      if (local == null)
        return IPResolveResult.NotLocalAddress;
      ip = local;
      return IPResolveResult.Ok;
    }

    public static void GetErrorAndResolution(IPResolveResult result, out string error, out string resolution)
    {
      switch (result)
      {
        case IPResolveResult.Ok:
          error = "No error.";
          resolution = "None needed.";
          break;
        case IPResolveResult.HostNotFound:
          error = "The host name could not be resolved.";
          resolution = "Configure an IP address, or a host name that DNS or the hosts file resolves.";
          break;
        // NotLocalAddress and any other value end up here.
        default:
          error = "The address does not belong to this machine.";
          resolution = "Configure an address of one of this machine's network interfaces.";
          break;
      }
    }

    private static bool IsLocal(IPAddress ip)
    {
      // Wildcard addresses count as local because listening on them binds every interface; any
      // other address must equal a unicast address of some interface.
      if (IPAddress.IsLoopback(ip) || ip.Equals(IPAddress.Any) || ip.Equals(IPAddress.IPv6Any))
        return true;
      return NetworkInterface.GetAllNetworkInterfaces()
        .SelectMany(n => n.GetIPProperties().UnicastAddresses)
        .Any(u => u.Address.Equals(ip));
    }
  }
}
