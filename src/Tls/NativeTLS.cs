/*
 * Declares the entry points of the native TLS library and the integer codes those functions
 * return. Sockets are opaque UIntPtr handles: the create functions give a server or client handle,
 * and accept turns a server handle into a connection handle. The send, receive, option and query
 * functions all take a handle. A failed create or accept returns a negative code in place of a
 * handle, so callers cast the handle to int and compare it with the constants below. TlsInit and
 * TlsFree wrap the library-wide init and free calls.
 */
using System;
using System.Text;
using System.Net.Sockets;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Public.Exceptions;
using System.Runtime.InteropServices;
using Zentevik.EvvaVex.Private.Base.Utilities.IO;

namespace Zentevik.EvvaVex.Private.Base.Tls
{
	public class NativeTLS
	{
		/// <summary>
		/// Takes the store selector and store path from a TLSConfig through TlsInit and returns the
		/// native result as an int.
		/// </summary>
		[DllImport("Zentevik.EvvaVex.Private.Base.Native.TLS.dll")]
		public static extern int tls_native_init( int certificateStore, [MarshalAs(UnmanagedType.LPStr)] string certificateStorePath );
		[DllImport("Zentevik.EvvaVex.Private.Base.Native.TLS.dll")]
		public static extern void tls_native_free();

		/// <summary>
		/// The IPv4 and IPv6 variants take identical parameters, and TLSServerSocket picks one by
		/// the address family of the resolved local IP. The returned UIntPtr is either a socket
		/// handle or an error code from the constants below.
		/// </summary>
		[DllImport("Zentevik.EvvaVex.Private.Base.Native.TLS.dll")]
		public static extern System.UIntPtr tls_native_createserversocket( string cert, int mode, int cipher, int port, bool useAuthorizedNodeList, bool allowSelfSigned, bool checkCertificateUsage );
		[DllImport("Zentevik.EvvaVex.Private.Base.Native.TLS.dll")]
		public static extern System.UIntPtr tls_native_createIPv6serversocket(string cert, int mode, int cipher, int port, bool useAuthorizedNodeList, bool allowSelfSigned, bool checkCertificateUsage);

		/// <summary>
		/// Takes a listening handle and returns either a connection handle or an error code in the
		/// same UIntPtr.
		/// </summary>
		[DllImport("Zentevik.EvvaVex.Private.Base.Native.TLS.dll")]
		public static extern System.UIntPtr tls_native_accept( System.UIntPtr s );

		/// <summary>
		/// Returns TLSInvalidSocket or TLSSocketError on failure; TLSServerSocket.Close turns both
		/// into TLSSocketException.
		/// </summary>
		[DllImport("Zentevik.EvvaVex.Private.Base.Native.TLS.dll")]
		public static extern int tls_native_closesocket( System.UIntPtr s );

		/// <summary>
		/// CharSet.Ansi marshals cert and host as ANSI strings. The caller allocates peerName as a
		/// StringBuilder and passes its size as peerNameSize, which bounds what the native side may
		/// write into it.
		/// </summary>
		[DllImport("Zentevik.EvvaVex.Private.Base.Native.TLS.dll", CharSet = CharSet.Ansi )]
		public static extern System.UIntPtr tls_native_createclientsocket( string cert, int mode, int cipher, string host, int port, int timeout, bool checkHostName, bool useAuthorizedNodeList, bool allowSelfSigned, bool checkCertificateUsage, System.Text.StringBuilder peerName, int peerNameSize );
		[DllImport("Zentevik.EvvaVex.Private.Base.Native.TLS.dll", CharSet = CharSet.Ansi )]
		public static extern System.UIntPtr tls_native_createIPv6clientsocket(string cert, int mode, int cipher, string host, int port, int timeout, bool checkHostName, bool useAuthorizedNodeList, bool allowSelfSigned, bool checkCertificateUsage, System.Text.StringBuilder peerName, int peerNameSize);
		

		/// <summary>
		/// The whole array is marshalled, and off and len pick the slice to send, so off plus len
		/// must stay within b.
		/// </summary>
		[DllImport("Zentevik.EvvaVex.Private.Base.Native.TLS.dll", CharSet = CharSet.Auto )]
		public static extern int tls_native_send( System.UIntPtr s, [In, MarshalAs(UnmanagedType.LPArray)] byte[] b, int off, int len );

		/// <summary>
		/// [Out] makes bytes that the native side writes into b visible in the caller's array,
		/// starting at off for at most len bytes.
		/// </summary>
		[DllImport("Zentevik.EvvaVex.Private.Base.Native.TLS.dll", CharSet = CharSet.Auto )]
		public static extern int tls_native_recv( System.UIntPtr s, [Out, MarshalAs(UnmanagedType.LPArray)] byte[] b, int off, int len );

		/// <summary>
		/// Each option getter and setter returns an int. TLSServerSocket treats TLSInvalidSocket
		/// and TLSSocketError as failures and any other value from a getter as the option's value.
		/// </summary>
		[DllImport("Zentevik.EvvaVex.Private.Base.Native.TLS.dll")]
		public static extern int tls_native_setSoTimeout( System.UIntPtr s, int timeout );

		[DllImport("Zentevik.EvvaVex.Private.Base.Native.TLS.dll")]
		public static extern int tls_native_getSoTimeout( System.UIntPtr s );

		[DllImport("Zentevik.EvvaVex.Private.Base.Native.TLS.dll")]
		public static extern int tls_native_setSendBufferSize( System.UIntPtr s, int size );

		[DllImport("Zentevik.EvvaVex.Private.Base.Native.TLS.dll")]
		public static extern int tls_native_getSendBufferSize( System.UIntPtr s );

		[DllImport("Zentevik.EvvaVex.Private.Base.Native.TLS.dll")]
		public static extern int tls_native_setReceiveBufferSize( System.UIntPtr s, int size );

		[DllImport("Zentevik.EvvaVex.Private.Base.Native.TLS.dll")]
		public static extern int tls_native_getReceiveBufferSize( System.UIntPtr s );

		/// <summary>
		/// The flags go in as bool, but the getters report them back as int, not bool.
		/// </summary>
		[DllImport("Zentevik.EvvaVex.Private.Base.Native.TLS.dll")]
		public static extern int tls_native_setKeepAlive( System.UIntPtr s, bool on );

		[DllImport("Zentevik.EvvaVex.Private.Base.Native.TLS.dll")]
		public static extern int tls_native_getKeepAlive( System.UIntPtr s );

		[DllImport("Zentevik.EvvaVex.Private.Base.Native.TLS.dll")]
		public static extern int tls_native_setTcpNoDelay( System.UIntPtr s, bool on );

		[DllImport("Zentevik.EvvaVex.Private.Base.Native.TLS.dll")]
		public static extern int tls_native_getTcpNoDelay( System.UIntPtr s );

		/// <summary>
		/// The text getters write into a caller-sized StringBuilder whose capacity is passed
		/// alongside; TLSServerSocket uses a 256-character buffer.
		/// </summary>
		[DllImport("Zentevik.EvvaVex.Private.Base.Native.TLS.dll", CharSet = CharSet.Ansi )]
		public static extern void tls_native_toString( System.UIntPtr s, StringBuilder outString, int capacity );

		[DllImport("Zentevik.EvvaVex.Private.Base.Native.TLS.dll", CharSet = CharSet.Ansi )]
		public static extern void tls_native_getpeercertname( System.UIntPtr s, System.Text.StringBuilder peerCertName, int capacity );

		[DllImport("Zentevik.EvvaVex.Private.Base.Native.TLS.dll")]
		public static extern int tls_native_getconnectioncipher( System.UIntPtr s );

		[DllImport("Zentevik.EvvaVex.Private.Base.Native.TLS.dll", CharSet = CharSet.Ansi)]
		public static extern void tls_native_getpeeraddress( System.UIntPtr s, System.Text.StringBuilder peerAddress, int capacity );

		[DllImport("Zentevik.EvvaVex.Private.Base.Native.TLS.dll")]
		public static extern int tls_native_getpeerport( System.UIntPtr s );

		/// <summary>
		/// Unlike the other text getters, here the capacity comes before the output buffer and the
		/// address is passed in as a string.
		/// </summary>
		[DllImport("Zentevik.EvvaVex.Private.Base.Native.TLS.dll")]
		public static extern void tls_native_gethostnamefromip(string addr, int capacity, int type, System.Text.StringBuilder hostName);


		/// <summary>
		/// Unpacks a TLSConfig into the two arguments of the native init call and returns its
		/// result code unchanged.
		/// </summary>
		public static int TlsInit( TLSConfig config )
		{
			string csp = config.CertificateStorePath;
			// A null store path is replaced by an empty string, so the native init always receives
			// a string.
			if(csp == null)
				csp = "";

			return tls_native_init( config.CertificateStore, csp );
		}

		public static void TlsFree()
		{
			tls_native_free();
		}

		/// <summary>
		/// TLS result codes are offsets from this base. For example, TLSErrNegotiate is -256 + 1 =
		/// -255 and TLSErrBadCertificate is -256 + 48 = -208. TLSOk is the base itself, -256, not
		/// zero.
		/// </summary>
		public const int TlsErrBase			     = -256;
		public const int TLSOk                       = TlsErrBase;		/* No error */
		public const int TLSErrNegotiate             = TlsErrBase+1;	/* Negotiation error */
		public const int TLSErrAuthentication        = TlsErrBase+2;	/* Authentication error */
		public const int TLSErrSend                  = TlsErrBase+3;	/* Send error */
		public const int TLSErrRecv                  = TlsErrBase+4;	/* Receive error */
		public const int TLSErrInit                  = TlsErrBase+5;	/* Initialisation error */
		public const int TLSErrBadCertificate        = TlsErrBase+48;	/* Bad Certificate error */
		public const int TLSErrCertificateNotFound   = TlsErrBase+49;	/* Certificate not found error */
		/// <summary>
		/// These two are small negatives outside the base-offset range, so they cannot clash with
		/// the TLS codes from -256 upward.
		/// </summary>
		public const int TLSInvalidSocket            = -16;              /* Invalid socket */
		public const int TLSSocketError              = -1;               /* Socket error */
		/// <summary>
		/// Certificate verification codes run from -176 to -173, and peer authentication codes from
		/// -160 to -156.
		/// </summary>
		public const int TLSErrCertUnknown	         = TlsErrBase+80;	/* Certificate unknown */
		public const int TLSErrCertExpired	         = TlsErrBase+81;	/* Certificate has expired */
		public const int TLSErrCertUntrustedRoot     = TlsErrBase+82;	/* Certificate chain contains untrusted root  */
		public const int TLSErrCertCnNoMatch		 = TlsErrBase+83;	/* Certificate subject does not match */
		public const int TLSErrAuthUsageWrong        = TlsErrBase+96;	/* Expected different usage than what the certificate says */
		public const int TLSErrAuthCertNotFound	     = TlsErrBase+97;	/* when verifying a peer cert, could not find the cert */
		public const int TLSErrAuthCertNotInChain    = TlsErrBase+98;	/* the peer cert was valid in itself, but the chain was not valid */
		public const int TLSErrAuthCertNotInTrust    = TlsErrBase+99;	/* self signed cert is not valid because it is not in the trust store */
		public const int TLSErrAuthSelfsigCertNotAllowed  = TlsErrBase+100; /* the peer cert was valid but self-signed */

		// Winsock error codes
		public const int TLSOperationNotSupported		= 10045;			// Unsupported operation on socket
		/// <summary>
		/// The Winsock codes are positive, so they never equal a negative TLS code. TLSServerSocket
		/// compares a freshly created handle against TLSSocketAddressInUse, 10048.
		/// </summary>
		public const int TLSSocketAccess				= 10013;			// Access denied
		public const int TLSSocketInvalid				= 10022;			// Invalid argument
		public const int TLSSocketManySocketsOpen		= 10024;			// Too many open sockets
		public const int TLSSocketBlockedSocket			= 10035;			// Resource temporarily unavailable
		public const int TLSSocketNotSocket				= 10038;			// Socket operation on nonsocket
		public const int TLSSocketReqAddr				= 10039;			// Destination address required
		public const int TLSSocketAddressInUse			= 10048;			// Address already in use
		public const int TLSSocketInvalidAddress		= 10049;			// Cannot assign requested address
		public const int TLSSocketNetDown				= 10050;			// Network is down
		public const int TLSSocketUnreachable			= 10051;			// Network unreachable
		public const int TLSSocketNetReset				= 10052;			// Network dropped connection on reset
		public const int TLSSocketConAborted			= 10053;			// Software caused connection abort
		public const int TLSSocketConReset				= 10054;			// Connection reset by peer
		public const int TLSSocketTimedOut				= 10060;			// Connection timed out
		public const int TLSSocketConRefused			= 10061;			// Connection refused
		public const int TLSSocketRemoteDown			= 10064;			// Remote address is down
		public const int TLSSocketHostUnreachable		= 10065;			// Host is unreachable
	}
}
