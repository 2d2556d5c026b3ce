namespace Zentevik.EvvaVex.Private.Interfaces.SysLog
{
  /// <summary>
  /// A client that sends RFC 3164 syslog messages to one server.
  /// </summary>
  public interface ISyslog
  {
    /// <summary>Resolves the server and opens the session; false when that fails.</summary>
    bool Init(string ipAddress, string hostName, long portNumber, string logName);

    /// <summary>Sends one message with the given facility.</summary>
    void Log(int faci, string msg);

    void Close();

    /// <summary>0 to 23.</summary>
    int Facility { get; set; }

    /// <summary>0 to 7.</summary>
    int Severity { get; set; }

    bool IsAlive { get; }
  }
}
