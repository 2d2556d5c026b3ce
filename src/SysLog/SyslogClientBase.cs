using System;
using System.Globalization;
using System.Net;
using System.Text;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Interfaces.SysLog;
using Zentevik.EvvaVex.Public.Exceptions;
using LogUtil = Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log;

namespace Zentevik.EvvaVex.Private.Base.SysLog
{
  /// <summary>
  /// Endpoint; A logical port at each end of the connection
  /// has one address: The IP address  that is statically bound to the device
  /// has one port number : dynamically or statically allocated ports. each system serivce has a well
  /// known port number
  /// Port numbers range from 1 through 1023  0 is reserved
  ///
  /// Developed based on our RFC 3164 compliant syslog daemon. This class provides methods to generate a well-formed
  /// syslog message (refer section 4.1 of RFC 3164 for details).
  /// </summary>
  public abstract class SyslogClientBase : ISyslog
  {
    /// <summary>
    /// Init; Initializes the syslog client
    /// </summary>
    /// <param name="ipAddress"></param>
    /// <param name="hostName"></param>
    /// <param name="portNumber"></param>
    /// <param name="logName"></param>
    ///
    ///
    /// <returns></returns>
    public virtual bool Init(string ipAddress, string hostName, Int64 portNumber, string logName)
    {
      bool rtnVal = false;

      try
      {
        if (ipAddress != null)
        {
          // The host name is used only when the IP string does not parse.
          if (!IPAddress.TryParse(ipAddress, out this.serverBoundAddress))
          {
            // Returns null on timeout, which makes Init return false.
            this.serverBoundAddress = AsynchGetHostEntry(hostName);
          }
        }
        else if (hostName != null)
        {
          this.serverBoundAddress = AsynchGetHostEntry(hostName);
        }
      }
      catch (Exception e)
      {
        if (LogEvent.syslogClient.isOn)
        {
          string log = "Could not initiate a connection to host:'" + (String.IsNullOrEmpty(hostName) ? "<empty>" : hostName) + "' and IPAddress '" + (String.IsNullOrEmpty(ipAddress) ? "<empty>" : ipAddress) + e.Message;
          LogUtil.LogInfo(LogEvent.syslogClient, log, e);
        }
        return rtnVal;
      }

      // Settings are stored only once an address resolves, so a failed Init leaves the earlier
      // settings in place.
      if (this.serverBoundAddress != null)
      {
        this.serverIPAddress = ipAddress;
        this.serverHostName = hostName;
        this.serverPortNumber = portNumber;
        this.loggerName = logName;
        // The cast truncates any port above int range.
        this.ipEndPoint = new IPEndPoint(this.serverBoundAddress, (int) portNumber);
        rtnVal = true;
      }
      return rtnVal;
    }

    private IPAddress AsynchGetHostEntry(string hostName)
    {
      var ar = Dns.BeginGetHostEntry(hostName, null, null);
      var handle = ar.AsyncWaitHandle;

      try
      {
        // Waits at most 2 seconds. On timeout the lookup is left pending, but the handle is still
        // closed in finally.
        if (!ar.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(2), false))
        {
          return null;
        }

        var iphost = Dns.EndGetHostEntry(ar);
        // Only the first resolved address is used, whatever its address family.
        return iphost.AddressList[0];
      }
      finally
      {
        handle.Close();
      }
    }

    /// <summary>
    /// Log; Logs a syslog message
    /// </summary>
    /// <param name="faci"></param>
    /// <param name="msg"></param>
    public abstract void Log(int faci, string msg);

    /// <summary>
    /// Close; Closes the syslog client
    /// </summary>
    public virtual void Close()
    {
    }

    /// <summary>
    /// Facility
    /// </summary>
    public virtual int Facility
    {
      get { return this.facility; }
      set
      {
        // 0 to 23 is the RFC 3164 facility range, which lets it fit in PRI after the shift.
        if (value < 0 || value > 23)
        {
          string log = "Value of facility is outside permissible range of 0 to 23";
          if (LogEvent.syslogClient.isOn)
            LogUtil.LogWarning(LogEvent.syslogClient, log);
          throw new InConstraintException(log);
        }
        this.facility = value;
      }
    }

    /// <summary>
    /// Severity
    /// </summary>
    public virtual int Severity
    {
      get { return this.severity; }
      set
      {
        // Severity occupies the low 3 bits of PRI, so 0 to 7.
        if (value < 0 || value > 7)
        {
          string log = "Value of severity is outside permissible range of 0 to 7";
          if (LogEvent.syslogClient.isOn)
            LogUtil.LogWarning(LogEvent.syslogClient, log);
          throw new InConstraintException(log);
        }
        this.severity = value;
      }
    }

    private Byte[] ToByteArray(String sourceString)
    {
      // Each char is cut to its low byte; characters above 255 lose their high bits.
      Byte[] byteArray = new Byte[sourceString.Length];
      for (int i = 0; i < sourceString.Length; i++)
        byteArray[i] = (Byte) sourceString[i];

      return byteArray;
    }

    protected byte[] ConstructMsg(string msg, Int32 faci)
    {
      string log;
      if (msg.Length == 0)
      {
        log = "Length of syslog message string is zero";
        if (LogEvent.syslogClient.isOn)
        {
          LogUtil.LogWarning(LogEvent.syslogClient, log);
        }
        throw new InConstraintException(log);
      }

      // PRI = facility * 8 + severity; for example, facility 4 and severity 2 give 34, written as
      // "<34>". The faci argument is not range-checked here.
      int priValue = faci << 3 | this.severity;

      // The check is on loggerName, which Init sets only after an address resolves.
      if (this.loggerName == null)
      {
        throw new InConstraintException("hostName or IPAddress has to be specified");
      }

      StringBuilder syslogMsgBldr = new StringBuilder();
      syslogMsgBldr.Append('<');
      syslogMsgBldr.Append(priValue.ToString());
      syslogMsgBldr.Append('>');

      byte[] syslogMsg;

      DateTime now = DateTime.Now;
      // For days under 10, RFC 3164 pads the day with a space, as in "Mar  5". The second
      // DateTime.Now call can differ from now if midnight passes between the two calls.
      if (now.Day < 10)
      {
        syslogMsgBldr.Append(DateTime.Now.ToString(oneDigitDayDateFormat, this.culture));
      }
      else
      {
        syslogMsgBldr.Append(DateTime.Now.ToString(twoDigitDayDateFormat, this.culture));
      }

      syslogMsgBldr.Append(this.loggerName);
      syslogMsgBldr.Append(' ');
      syslogMsgBldr.Append(msg);

      syslogMsg = new Byte[syslogMsgBldr.ToString().Length];

      syslogMsg = ToByteArray(syslogMsgBldr.ToString());
      return syslogMsg;
    }

    /// <summary>
    /// IsAlive; Checks for the SyslogClient life
    /// </summary>
    public abstract bool IsAlive { get; }

    protected long serverPortNumber = 514;

    //Since Unix Syslog adds and additional space in case the single digit for day is less than 10
    //Following two constants defines the format for writing date in syslog message.
    protected string oneDigitDayDateFormat = "MMM  d HH:mm:ss ";
    protected string twoDigitDayDateFormat = "MMM dd HH:mm:ss ";
    protected CultureInfo culture = new CultureInfo("en-US");

    //begin attributes 
    protected string serverIPAddress;
    protected string serverHostName;
    protected IPAddress serverBoundAddress;
    protected string loggerName;
    protected int severity;
    protected int facility;
    protected IPEndPoint ipEndPoint;

    //end attributes 

    //end class SyslogClientBase 
  }
}
