using System;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

namespace Zentevik.EvvaVex.Private.Base.SysLog
{
    using System;
    using System.Net.Sockets;
	using Zentevik.EvvaVex.Private.Interfaces.Utilities.IO;
	using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;

    /// <summary>
    /// This class is a wrapper around UdpClient from the base class library. The 
    /// purpose of the wrapper class is to implement notion of UDP connection to 
    /// error handling, to extend the error handling for .Net errors and also for this class
    /// </summary>
	public class SyslogUDPClient : SyslogClientBase
	{
		// the connection exists when its related UdpClient exists
		private System.Net.Sockets.UdpClient udpSocket;
		// pinger provides the ability to ping a server
		private IPinger pinger;

        /// <summary>
        /// Opens a Syslog UDP session with the specified server.
        /// </summary>
        /// <param name="ipAddress">The IP address of the Syslog server</param>
        /// <param name="hostName">The host name of the Syslog server</param>
        /// <param name="portNumber">The port number (UDP) of the Syslog server</param>
        /// <param name="logName">The application's logger name</param>
        /// <returns>true if session open otherwise false</returns>
		public override bool Init (string ipAddress, string hostName, long portNumber, string logName)
		{
			// Stop at once when the base setup fails, since ipEndPoint and the saved server
			// settings are then not usable.
			if ( !base.Init(ipAddress, hostName, portNumber, logName) )
				return false;

			try
			{
				// create a new UDP socket for the address family of the server
				udpSocket = new System.Net.Sockets.UdpClient(ipEndPoint.AddressFamily);
			}
			catch(System.Net.Sockets.SocketException sx)
			{
				// Creation fails only on a socket error here, so the session counts as not open
				// and Init reports false.
				String msg = "Error creating Syslog UDP socket: " + sx.Message ;
				if (LogEvent.syslogClient.isOn) 
				{
					Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogNonRecoverableError(LogEvent.syslogClient, msg, sx);
				}

				// this is a bad condition since we cannot feasibly create a UdpClient, return false indicating failure
				return false;
			}

            try
            {
                // The pinger comes from the broker; any failure to create it, including a missing
                // library, makes Init fail even though the socket already exists.
                pinger = (IPinger)Broker.GetBroker("DEFAULT").CreateInstance("IPinger");                    
            }
            catch (System.Exception cx)
			{
                Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogUserRecoverableError(LogEvent.syslogClient, "Connectivity.dll not found in system path", cx);
                return false;
			}

			return true;
		}			


        /// <summary>
        /// Closes the session with the Syslog server.
        /// </summary>
		public override void Close ()
		{
			// close and toss it away...it will be opened later only with a call to Init
			if ( udpSocket != null )
				udpSocket.Close();
		}

		/// <summary>
		/// Verifies the server is still available.
		/// </summary>
		/// <returns>true if all okay</returns>
		public override bool IsAlive
		{
			// A null pinger means Init has not yet succeeded, so the getter first retries Init
			// with the saved settings and checks the server only when that works.
			get
			{
				bool ret = false;

				// if the pinger already exists, use it to test the server
				if (pinger != null)
					ret = CheckPinger();
					
				// otherwise initialize the session first
				else if (Init(serverIPAddress, serverHostName, serverPortNumber, loggerName))
					ret = CheckPinger();

				return ret;
			}
		}
		
        /// <summary>
        /// Actual test of the server to see if it exists on the network.
        /// </summary>
        /// <returns>true if all okay, otherwise false</returns>
		private bool CheckPinger()
		{
			bool ret = false;
			String resultStr = null;
		
			if (pinger != null)
			{
                // The host name is preferred over the IP address when one was given; only a zero
                // result counts as reachable.
                if (pinger.Pingv6((serverHostName == null ? serverIPAddress : serverHostName), out resultStr) == 0)
                {
                    ret = true;
                }
			}
			return ret;		            
		}

        /// <summary>
        /// Sends a message to the server.
        /// </summary>
        /// <param name="faci">Syslog value of the facility</param>
        /// <param name="msg">the message</param>
		public override void Log(int faci, String msg)
		{
            // serialize Syslog server writes
            // this is required because we use the same socket for all writes versuss creating a new one each time (which
            // is not efficient
			lock(this)
			{
				// save off setting for session
				facility = faci;

				// Facility is stored before the message is built so the session keeps the last
				// value a caller used.
				byte[] arrBytesToSend = ConstructMsg(msg, faci);;
				// send the packet through the UDP socket opened earlier
				try
				{
					// UDP has no connection, so the endpoint is passed on every send; a lost
					// packet raises no error here.
					udpSocket.Send(arrBytesToSend, arrBytesToSend.Length, ipEndPoint);
				}
				catch(System.Net.Sockets.SocketException sx)
				{
					// try to trap errors indicating the link is no longer up or
					// the network can no longer service requests of some nature
					String msgExc = "error sending message to syslog server: '" + sx.Message + "'";
					if (LogEvent.syslogClient.isOn) 
					{
						Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogWarning(LogEvent.syslogClient, msgExc, sx);
					}

					// Both socket and state errors are logged and rethrown as FailException, so
					// callers see one exception type; the socket stays open for the next message.
					throw new FailException(msgExc, sx);
				}
                catch(System.InvalidOperationException ixe)
                {
                    String msgExc = "error sending message to syslog server: '" + ixe.Message + "'";
                    if (LogEvent.syslogClient.isOn) 
                    {
                        Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogWarning(LogEvent.syslogClient, msgExc, ixe);
                    }

                    throw new FailException(msgExc, ixe);
                }
			}
		}

	}//class SyslogUDPClient
	

}//namespace SysLog
