using System;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

namespace Zentevik.EvvaVex.Private.Base.SysLog
{
    using System;
    using System.Net;
    using System.Net.Sockets;

    /// <summary>
    /// This class is a wrapper around TcpClient from the base class library. The 
    /// purpose of the wrapper class is to implement notion of TCP connection to 
    /// error handling, to extend the error handling for .Net errors and also for this class
    /// </summary>
	public class SyslogTCPClient : SyslogClientBase
	{
		private System.Net.Sockets.TcpClient		tcpSocket = null;
		private NetworkStream						stream = null;
		
        /// <summary>
        /// Open a syslog TCP connection with specified server.
        /// </summary>
        /// <param name="ipAddress">The IP address of the Syslog server</param>
        /// <param name="hostName">The host name of the Syslog server</param>
        /// <param name="portNumber">The port number (TCP) of the Syslog server</param>
        /// <param name="logName">The application's logger name</param>
        /// <returns>true if session open otherwise false</returns>
		public override bool Init (string ipAddress, string hostName, long portNumber, string logName)
		{
			// The base setup has to succeed first, because it fills ipEndPoint and the saved
			// server settings that the connect uses.
			if (!base.Init(ipAddress, hostName, portNumber, logName))
				return (false);

			bool connected = false;

			try
			{
				// create the client only if none exists yet
				if (tcpSocket == null)
					tcpSocket = new System.Net.Sockets.TcpClient(ipEndPoint.AddressFamily);

				// The stream is taken only after a successful connect; on timeout the client is
				// already closed and the stream stays null.
				connected = AsynchConnect(tcpSocket, ipEndPoint);

				if (connected)
					stream = tcpSocket.GetStream();
				else
					tcpSocket = null;
			}
			catch(Exception tcpClientEx)
			{
				// Any failure drops both the client and the stream so that IsAlive later sees a
				// null client and calls Init again from the start.
				if (LogEvent.syslogClient.isOn) 
				{
					string msg = "Error creating Syslog TCP socket: " + tcpClientEx.Message;
					Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogInfo(LogEvent.syslogClient, msg, tcpClientEx);
				}
				if (tcpSocket != null)
					tcpSocket.Close();
				tcpSocket = null;
				if (stream != null)
				{
					stream.Close();
					stream = null;
				}
				connected = false;
			}
		
			return connected;
		}	


        /// <summary>
        /// Intent of function opens TCP connection to server not blocking indefinitely in case of server missing.
        /// </summary>
        /// <param name="tcp"></param>
        /// <param name="ipEndPoint"></param>
        /// <returns></returns>
        private bool AsynchConnect(System.Net.Sockets.TcpClient tcp, IPEndPoint ipEndPoint)
		{
			// BeginConnect with a bounded wait keeps Init from hanging when the server is missing.
			IAsyncResult asyncResult = tcp.BeginConnect(ipEndPoint.Address, ipEndPoint.Port, null, null);
			System.Threading.WaitHandle wh = asyncResult.AsyncWaitHandle;
			try
			{
				// timeout will be 2 seconds...this will prevent blocking indefinitely
				if (!asyncResult.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(2), false)) // boolean flag means don't release lock before returning
				{
					// On timeout the client is closed to abandon the pending connect; Init then
					// drops the closed object, so that a later IsAlive call rebuilds it.
					tcp.Close();
					return false;
				}
				// EndConnect rethrows any connect error, such as a refusal, which Init catches.
				tcp.EndConnect(asyncResult);
				return true;
			}
			finally
			{
				// The wait handle is released on every path, including when EndConnect throws.
				wh.Close();
			}

		}

        /// <summary>
        /// Closes the session with the Syslog server.
        /// </summary>
		public override void Close()
		{
			// close and toss it away...it will be opened later only with a call to Init
			if (tcpSocket != null)
			{
				if (stream != null)
				{
					stream.Close();
					stream = null;
				}
				tcpSocket.Close();
				tcpSocket = null;
			}
		}


        /// <summary>
        /// Verifies the server is still available.
        /// </summary>
        /// <returns>true if all okay</returns>
        public override bool IsAlive
		{
			// Only a null client counts as dead; a client whose server has gone away still reports
			// true until a write fails.
			get
			{
				// not the efficient way for testing server connectivity, universe is full of
				// protocols don't even mention about ping. 
				bool ret = true;

				// check TCP connection exists.
				if (tcpSocket == null)
					ret = Init(serverIPAddress, serverHostName, serverPortNumber, loggerName);
			
				return ret;
			}
		}

        /// <summary>
        /// Sends a message to the server.
        /// </summary>
        /// <param name="faci">Syslog value of the facility</param>
        /// <param name="msg">the message</param>
		public override void Log(int faci, String msg)
		{
			// serialize Syslog server writes
			// this is required because we use the same socket for all writes versus creating a new one each time (which
			// is not efficient
			lock(this)
			{
				// save off setting for session
				facility = faci;

				byte[] arrBytesToSend = ConstructMsg(msg,faci);

				try
				{
					// A write error here also covers a null stream, since that throws as well and
					// takes the same reset path.
					stream.Write(arrBytesToSend, 0, arrBytesToSend.Length);
				}
				catch(Exception e)
				{
					String msgExc = "error while sending message to syslog server";
					if (LogEvent.syslogClient.isOn) 
					{
						Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogWarning(LogEvent.syslogClient, msgExc, e);
					}
					// close the links and reset the fields, so that a later initialize call
					// from client code creates the needed objects again
					if (tcpSocket != null)
						tcpSocket.Close();
					// Clearing the client lets the next IsAlive call rebuild the connection
					// through Init.
					tcpSocket=null;
					if (stream != null)
						stream.Close();
					stream=null;
					// if we close the link, we throw the exception so they know the server will
					// never receive the message

					throw new FailException(msgExc, e);
				}
			}
		}



	}//class SyslogTCPClient

}//namespace SysLog
