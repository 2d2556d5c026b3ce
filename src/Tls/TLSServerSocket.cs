/*
 * Wraps a native TLS listening socket. The constructor resolves the local address, creates an IPv4
 * or IPv6 server handle and turns error codes returned in place of a handle into exceptions.
 * Accept yields TLSSocket objects that carry this socket's certificate name and mode plus the
 * cipher read after the accept. The option properties and Close pass the stored handle to the
 * native library and map TLSInvalidSocket and TLSSocketError to TLSSocketException.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Zentevik.EvvaVex.Private.Base.Utilities.IO;

namespace Zentevik.EvvaVex.Private.Base.Tls
{
	public class TLSServerSocket 
	{
		private string		myCertificate;
		private int			myMode;

		/// <summary>
		/// Set by each Accept and copied into the TLSSocket that Accept returns.
		/// </summary>
		private int			connectionCipher;

		private IPAddress   ip;

		public TLSServerSocket( string cert, int mode, int cipher, int port, string ipaddress, bool useAuthorizedNodeList, bool allowSelfSigned, bool checkCertificateUsage ) 
		{
			myCertificate = cert;
			myMode = mode;
			// A null certificate becomes an empty string, so both the native create call and the
			// error messages below get a string.
			if ( myCertificate == null )
				myCertificate = "";

            // Any result other than Ok throws a TLSException with the resolver's error text before
            // any native socket is created.
            IPResolveResult result = TCPIPUtils.GetServerIPAddress(ipaddress, out ip);

            if (result != IPResolveResult.Ok)
            {
                string error;
                string resolution;
                TCPIPUtils.GetErrorAndResolution(result, out error, out resolution);
                throw new TLSException(error + " IP address = " + ipaddress);
            }

            // Only InterNetwork addresses use the IPv4 create; every other family goes to the IPv6
            // variant.
            if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
            {
                tlsServerSocketHandle = NativeTLS.tls_native_createserversocket(myCertificate, mode, cipher, port, useAuthorizedNodeList, allowSelfSigned, checkCertificateUsage);
            }
            else
            {
                tlsServerSocketHandle = NativeTLS.tls_native_createIPv6serversocket(myCertificate, mode, cipher, port, useAuthorizedNodeList, allowSelfSigned, checkCertificateUsage);
            }
			// The handle doubles as a result code. In an unchecked context the cast keeps the low
			// 32 bits, so a native -208 compares equal to TLSErrBadCertificate. Values matched by
			// none of the tests below are kept as the listening handle.
			int rslt = (int)tlsServerSocketHandle.ToUInt64();
			if ( NativeTLS.TLSErrBadCertificate == rslt )
			{
				throw new TLSException( "Bad Certificate name '" + myCertificate + "' specified" );
			}
			else if ( NativeTLS.TLSErrCertificateNotFound == rslt )
			{
				throw new TLSException( "Certificate '" + myCertificate + "' not found in personal store" );
			}
			else if ( NativeTLS.TLSInvalidSocket == rslt )
			{
				throw new TLSSocketException( "Invalid socket" );
			}
			else if ( NativeTLS.TLSSocketAddressInUse == rslt )
			{
				throw new TLSSocketException( "Socket error: Address in use", rslt );
			}

		}

		/// <summary>
		/// Waits on the native accept, then maps the returned value to an exception. A negotiation
		/// failure raises TLSException, an invalid, zero or error socket raises TLSSocketException,
		/// and the listed authentication codes raise TLSAuthException with that code and the peer
		/// name. Only the codes tested here are turned into exceptions; any other value becomes the
		/// handle of the returned TLSSocket.
		/// </summary>
		virtual public TLSSocket Accept() 
		{
			String peerName = "";
			System.UIntPtr tlsSocketHandle = System.UIntPtr.Zero;
			try
			{
				// Exceptions are swallowed; a failed accept leaves the handle zero, which is
				// reported below as an invalid socket.
				tlsSocketHandle = NativeTLS.tls_native_accept( tlsServerSocketHandle );
				// The peer name and cipher are read through the listening handle before the result
				// is checked, so an authentication exception can still report the peer's
				// certificate name.
				peerName = PeerCertName;
				this.connectionCipher = NativeTLS.tls_native_getconnectioncipher(tlsServerSocketHandle);
			}
			catch(Exception)
			{}

			int rslt = (int)tlsSocketHandle.ToUInt64();
			if ( NativeTLS.TLSErrNegotiate == rslt )
			{
				throw new TLSException( "Negotiation error" );
			}
			else if ( NativeTLS.TLSInvalidSocket == rslt || 0 == rslt )
			{
				// Zero counts as invalid too, because it is the value the handle keeps when the
				// native accept throws.
				throw new TLSSocketException( "Invalid socket" );
			}
			else if ( NativeTLS.TLSSocketError == rslt )
			{
				throw new TLSSocketException( "Socket error" );
			}
			else if ( NativeTLS.TLSErrAuthentication == rslt )
			{
				throw new TLSAuthException("Authentication error", NativeTLS.TLSErrAuthentication, peerName);
			}
			else if ( NativeTLS.TLSErrCertExpired == rslt )
			{
				throw new TLSAuthException("Authentication error: certificate expired", NativeTLS.TLSErrCertExpired, peerName);
			}
			else if ( NativeTLS.TLSErrCertUntrustedRoot == rslt )
			{
				throw new TLSAuthException("Authentication error: untrusted root", NativeTLS.TLSErrCertUntrustedRoot, peerName);
			}
			else if ( NativeTLS.TLSErrAuthUsageWrong == rslt )
			{
				throw new TLSAuthException("Authentication error: wrong usage specified", NativeTLS.TLSErrAuthUsageWrong, peerName);
			}

			else if ( NativeTLS.TLSErrAuthCertNotFound == rslt )
			{
				throw new TLSAuthException("Authentication error: certificate not found", NativeTLS.TLSErrAuthCertNotFound, peerName);
			}
			else if ( NativeTLS.TLSErrAuthCertNotInChain == rslt )
			{
				throw new TLSAuthException("Authentication error: certificate not in chain", NativeTLS.TLSErrAuthCertNotInChain, peerName);
			}
			else if ( NativeTLS.TLSErrAuthCertNotInTrust == rslt )
			{
				throw new TLSAuthException("Authentication error: certificate not in trust store", NativeTLS.TLSErrAuthCertNotInTrust, peerName);
			}
			else if ( NativeTLS.TLSErrAuthSelfsigCertNotAllowed == rslt )
			{
				throw new TLSAuthException("Authentication error: self-signed certificate not allowed", NativeTLS.TLSErrAuthSelfsigCertNotAllowed, peerName);
			}

			// The new connection inherits the certificate name and mode given to this server
			// socket and the cipher read during this accept.
			TLSSocket s = new TLSSocket( tlsSocketHandle );
			s.SetCertificate( myCertificate );
			s.SetMode( myMode );
			s.SetCipherAlgorithm(this.connectionCipher);		
			return s;		
	
		}

		virtual public int SoTimeout
		{
			get
			{
				int rslt = NativeTLS.tls_native_getSoTimeout( tlsServerSocketHandle );
				if ( NativeTLS.TLSInvalidSocket == rslt )
				{
					throw new TLSSocketException( "Invalid socket" );
				}
				if ( NativeTLS.TLSSocketError == rslt )
				{
					throw new TLSSocketException( "Socket error" );
				}

				return rslt;
			}
			set
			{
				// Unlike ReceiveBufferSize, the timeout setter passes any value, including zero or
				// negatives, to the native call unchecked.
				int rslt = NativeTLS.tls_native_setSoTimeout( tlsServerSocketHandle, value );
				if ( NativeTLS.TLSInvalidSocket == rslt )
				{
					throw new TLSSocketException( "Invalid socket" );
				}
				if ( NativeTLS.TLSSocketError == rslt )
				{
					throw new TLSSocketException( "Socket error" );
				}
				
			}
		}

		virtual public int ReceiveBufferSize 
		{
			get
			{
				int rslt = NativeTLS.tls_native_getReceiveBufferSize( tlsServerSocketHandle );
				if ( NativeTLS.TLSInvalidSocket == rslt )
				{
					throw new TLSSocketException("Invalid socket");
				}
				if ( NativeTLS.TLSSocketError == rslt ) 
				{
					throw new TLSSocketException( "Socket error");
				}

				return rslt;
			}
			set
			{
				// Zero or negative sizes are rejected before the native call; for example, setting
				// 0 throws ArgumentException and leaves the socket unchanged.
				if (0 >= value)
				{
					throw new System.ArgumentException("Illegal argument");
				}
				int rslt = NativeTLS.tls_native_setReceiveBufferSize( tlsServerSocketHandle, value );
				if ( NativeTLS.TLSInvalidSocket == rslt )
				{
					throw new TLSSocketException("Invalid socket");
				}
				if ( NativeTLS.TLSSocketError == rslt )
				{
					throw new TLSSocketException("Socket error");
				}
			} 
		}

		virtual public void Close() 
		{
			int rslt = NativeTLS.tls_native_closesocket( tlsServerSocketHandle );
			// The handle is zeroed before the result is checked, so even when Close throws, this
			// object no longer holds the old handle.
			tlsServerSocketHandle = new System.UIntPtr(0);

			if ( NativeTLS.TLSInvalidSocket == rslt )
			{
				throw new TLSSocketException( "Invalid socket" );
			}
			if ( NativeTLS.TLSSocketError == rslt )
			{
				throw new TLSSocketException( "Socket error" );
			}
		}

		override public String ToString()
		{
			// The buffer's capacity of 256 is passed along as the limit for the native text.
			StringBuilder s = new StringBuilder (256);
			NativeTLS.tls_native_toString( tlsServerSocketHandle, s, s.Capacity );
			return s.ToString();			
		}

		virtual public String PeerCertName 
		{	get
			{
				// Queries the listening handle, not an accepted connection's handle, with the same
				// 256-character limit as ToString.
				StringBuilder s = new StringBuilder (256);
				NativeTLS.tls_native_getpeercertname(tlsServerSocketHandle, s, s.Capacity);
				return s.ToString();
			}
		}


		/// <summary>
		/// Holds either a native handle or, after Close, zero; every native call in this class uses
		/// it.
		/// </summary>
		private System.UIntPtr tlsServerSocketHandle;		
	} //class TLSServerSocket
}//namespace Tls
