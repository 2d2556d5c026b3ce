/*
 * Syslog clients made through the broker, with context SYSLOG_UDP or SYSLOG_TCP, send to loopback
 * receivers on ports the OS picks. AssertLine splits each received line with the regex into PRI,
 * log name and message. The expected PRI is the first Log argument times eight plus Severity. The
 * tests also cover range checks, Close, reconnection through IsAlive, and an Init whose host does
 * not resolve.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using Zentevik.EvvaVex.Private.Interfaces.SysLog;

namespace Zentevik.EvvaVex.Tests
{
  public class SyslogTests
  {
    // <PRI>MMM dd HH:mm:ss logName msg, with a space-padded day below 10.
    private static readonly Regex line = new Regex(@"^<(\d+)>[A-Z][a-z]{2} [ \d]\d \d\d:\d\d:\d\d (\S+) (.*)$");

    private static ISyslog MakeClient(string context)
    {
      // As AuditTrailComponent makes it.
      return (ISyslog) Broker.GetBroker(context).CreateInstance("ISyslog");
    }

    /// <summary>
    /// Group 1 is the PRI digits, group 2 the log name up to the first space, and group 3 the rest
    /// of the line as the message.
    /// </summary>
    private static void AssertLine(string received, int pri, string logName, string msg)
    {
      Match m = line.Match(received);
      Assert.True(m.Success, received);
      Assert.Equal(pri.ToString(), m.Groups[1].Value);
      Assert.Equal(logName, m.Groups[2].Value);
      Assert.Equal(msg, m.Groups[3].Value);
    }

    /// <summary>
    /// Returns what a single read brings, up to 1024 bytes; with no data within five seconds the
    /// read throws instead of blocking the test.
    /// </summary>
    private static string Read(TcpClient accepted)
    {
      accepted.ReceiveTimeout = 5000;
      byte[] buffer = new byte[1024];
      int n = accepted.GetStream().Read(buffer, 0, buffer.Length);
      return Encoding.ASCII.GetString(buffer, 0, n);
    }

    [Fact]
    public void UdpClientDeliversPriAndText()
    {
      // Port 0 lets the OS choose a free port, which is then read back from LocalEndPoint for
      // Init.
      using (UdpClient receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
      {
        receiver.Client.ReceiveTimeout = 5000;
        int port = ((IPEndPoint) receiver.Client.LocalEndPoint).Port;
        ISyslog syslog = MakeClient("SYSLOG_UDP");
        // The first Init argument is an IP address and the second a host name, as the
        // unresolvable-host test passes null and a name.
        Assert.True(syslog.Init("127.0.0.1", null, port, "auditTest"));
        syslog.Facility = 10;
        syslog.Severity = 5;
        syslog.Log(13, "hello udp");
        IPEndPoint from = null;
        string received = Encoding.ASCII.GetString(receiver.Receive(ref from));
        // With Log(13, ...) and Severity 5 the PRI is 13 * 8 + 5 = 109.
        AssertLine(received, 13 * 8 + 5, "auditTest", "hello udp");
        // IsAlive pings the server through Broker "DEFAULT" "IPinger".
        Assert.True(syslog.IsAlive);
        // Severity above 7, Facility above 23 and an empty message are refused, and after Close,
        // Log throws FailException.
        Assert.Throws<Zentevik.EvvaVex.Public.Exceptions.InConstraintException>(() => syslog.Severity = 8);
        Assert.Throws<Zentevik.EvvaVex.Public.Exceptions.InConstraintException>(() => syslog.Facility = 24);
        Assert.Throws<Zentevik.EvvaVex.Public.Exceptions.InConstraintException>(() => syslog.Log(13, ""));
        syslog.Close();
        Assert.Throws<Zentevik.EvvaVex.Public.Exceptions.FailException>(() => syslog.Log(13, "closed"));
      }
    }

    [Fact]
    public void TcpClientDeliversPriAndTextAndReconnectsAfterClose()
    {
      TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      try
      {
        int port = ((IPEndPoint) listener.LocalEndpoint).Port;
        ISyslog syslog = MakeClient("SYSLOG_TCP");
        Assert.True(syslog.Init("127.0.0.1", null, port, "auditTest"));
        // The TCP client connects during Init, so the listener has a connection waiting to be
        // accepted.
        using (TcpClient accepted = listener.AcceptTcpClient())
        {
          syslog.Severity = 6;
          syslog.Log(16, "hello tcp");
          Assert.True(syslog.IsAlive);
          // Facility 16 and Severity 6 give PRI 16 * 8 + 6 = 134.
          AssertLine(Read(accepted), 16 * 8 + 6, "auditTest", "hello tcp");
        }
        // Close drops the connection; IsAlive opens a new one, which carries the next message.
        syslog.Close();
        Assert.True(syslog.IsAlive);
        using (TcpClient accepted = listener.AcceptTcpClient())
        {
          syslog.Log(16, "again");
          AssertLine(Read(accepted), 16 * 8 + 6, "auditTest", "again");
        }
        syslog.Close();
      }
      finally
      {
        // Stopping in finally frees the port even when an assertion fails.
        listener.Stop();
      }
    }

    [Fact]
    public void InitFailsForHostThatDoesNotResolveAndLogThenRefuses()
    {
      ISyslog syslog = MakeClient("SYSLOG_UDP");
      // The .invalid domain never resolves, so Init returns false; Log then throws
      // InConstraintException, not the FailException seen after Close.
      Assert.False(syslog.Init(null, "no-such-host.invalid", 514, "auditTest"));
      Assert.Throws<Zentevik.EvvaVex.Public.Exceptions.InConstraintException>(() => syslog.Log(16, "lost"));
    }
  }
}
