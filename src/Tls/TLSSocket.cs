/*
 * Wraps a native TLS client connection in a Socket subclass. The client constructor asks the
 * native layer to open the connection and keeps the returned value as the handle. It turns listed
 * error values into TLSException, TLSSocketException or TLSAuthException. Every later member
 * passes that handle to a NativeTLS call, so reads, writes and options go through the handle, not
 * the base Socket. The streams are built lazily around the handle and then cached. The option
 * properties map the native results -16 and -1 to TLSSocketException.
 */
namespace Zentevik.EvvaVex.Private.Base.Tls;

using Zentevik.EvvaVex.Public.Exceptions;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

public class TLSSocket : Socket
{
    /// <summary>
    /// Native handle passed to every NativeTLS call; the client constructor stores the raw create
    /// result here before checking it, and Close and Dispose reset it to 0.
    /// </summary>
    private nuint tlsSocketHandle;

    /// <summary>
    /// TLS socket input stream
    /// </summary>
    private Stream tlsinputStream = null;

    /// <summary>
    /// TLS socket output stream
    /// </summary>
    private Stream tlsoutputStream = null;

    /// <summary>
    /// Local Certificate
    /// </summary>
    private string myCertificate = null;

    /// <summary>
    /// Mode
    /// </summary>
    private int myMode = 0;

    /// <summary>
    /// Cipher Algorithm
    /// </summary>
    private int myCipherAlgorithm = 0;

    /// <summary>
    /// Default constructor
    /// </summary>
    private TLSSocket()
        : base(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)
    {
    }

    /// <summary>
    /// Handle-based constructor used by TLSServerSocket
    /// </summary>
    /// <param name="tlsHandle"></param>
    protected internal TLSSocket(nuint tlsHandle)
        : base(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)
    {
        // The handle is stored without the error-value check the client constructor performs;
        // certificate, mode and cipher keep their defaults until the Set methods are called.
        this.tlsSocketHandle = tlsHandle;
    }

    /// <summary>
    /// Constructor that supports both IPV4 connection and IPV6 connection
    /// </summary>
    /// <param name="cert">certificate</param>
    /// <param name="mode">mode</param>
    /// <param name="cipher">cipher algorithm</param>
    /// <param name="host">host name</param>
    /// <param name="port">port</param>
    /// <param name="negotiationTimeout">negotiationTimeout</param>
    /// <param name="checkHostName">checkHostName</param>
    /// <param name="useAuthorizedNodeList">useAuthorizedNodeList</param>
    /// <param name="allowSelfSigned">allowSelfSigned</param>
    /// <param name="checkCertificateUsage">checkCertificateUsage</param>
    /// <exception cref="TLSSocketException"></exception>
    public TLSSocket(string cert, int mode, int cipher, string host, int port, int negotiationTimeout, bool checkHostName, bool useAuthorizedNodeList, bool allowSelfSigned, bool checkCertificateUsage)
        : base(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)
    {
        IPAddress ipaddress = null;
        nuint socket = 0; /*IVCShandle to the socket */

        myCertificate = cert;
        myMode = mode;
        myCipherAlgorithm = cipher;
        // A null certificate becomes an empty string, so the native call and the error messages
        // below receive a non-null value.
        if (myCertificate == null)
            myCertificate = "";

        // The host is checked only after the certificate, mode and cipher fields are set; a null
        // host throws FailException with ErrorCode 6 before any native call.
        if (host == null)
        {
            var missingHostException = new FailException("hostname is need to be specified");
            missingHostException.ErrorCode = 6;
            throw missingHostException;
        }
        try
        {
            ipaddress = IPAddress.Parse(host);
        }
        catch (Exception)
        {
            // The first resolved address is used; a failed lookup or an empty address list is not
            // caught here, so that exception leaves the constructor.
            ipaddress = Dns.GetHostEntry(host).AddressList[0];
        }

        // The native call fills this 256-character buffer with the peer certificate text, given
        // its capacity as the length; the text is attached to each TLSAuthException below.
        StringBuilder peerCertifcate = new StringBuilder(256);
        // Only an IPv4 address takes the first call, and every other family takes the IPv6 call;
        // either way the native layer receives the original host string, not the parsed address.
        if (ipaddress.AddressFamily == AddressFamily.InterNetwork)
            socket = NativeTLS.tls_native_createclientsocket(myCertificate, mode, cipher, host, port, negotiationTimeout, checkHostName, useAuthorizedNodeList, allowSelfSigned, checkCertificateUsage, peerCertifcate, peerCertifcate.Capacity);
        else
            socket = NativeTLS.tls_native_createIPv6clientsocket(myCertificate, mode, cipher, host, port, negotiationTimeout, checkHostName, useAuthorizedNodeList, allowSelfSigned, checkCertificateUsage, peerCertifcate, peerCertifcate.Capacity);

        this.tlsSocketHandle = socket;

        string peerCert = peerCertifcate.ToString();

        // The same nuint carries either a handle or an error value; the unchecked cast keeps the
        // low 32 bits, so a value whose low bits are 0xFFFFFF30 becomes -208 here.
        int info = (int)socket.ToUInt64();
        // Each listed value throws; any other value, positive or negative, is kept as a valid
        // handle and the constructor returns normally.
        switch (info)
        {
            // negative TLS error values
            case -208:
            {
                // These three cases report certificate lookup and negotiation failures as
                // TLSException carrying the value as its code.
                throw new TLSException("Bad certificate name (" + myCertificate + ") specified", -208);
            }
            case -207:
            {
                throw new TLSException("Certificate " + myCertificate + " not found in personal store", -207);
            }
            case -255:
            {
                throw new TLSException("Negotiation error", -255);
            }
            case -16:
            {
                // -16 is also the invalid-socket value that Close and the option properties check
                // for.
                throw new TLSSocketException("Invalid socket", -16);
            }
            case 10060:
            {
                // Each positive value in this group throws TLSSocketException with info as Reason,
                // so callers can read the exact value, for example 10060 for a timeout.
                throw new TLSSocketException("Socket error: Timed out", info);
            }
            case 10013:
            {
                throw new TLSSocketException("Socket error: Access denied", info);
            }
            case 10048:
            {
                throw new TLSSocketException("Socket error: Address in use", info);
            }
            case 10035:
            {
                throw new TLSSocketException("Socket error: Socket blocked", info);
            }
            case 10053:
            {
                throw new TLSSocketException("Socket error: Connection aborted", info);
            }
            case 10061:
            {
                throw new TLSSocketException("Socket error: connection refused", info);
            }
            case 10054:
            {
                throw new TLSSocketException("Socket error: connection reset", info);
            }
            case 10065:
            {
                throw new TLSSocketException("Socket error: host unreachable", info);
            }
            case 10022:
            {
                throw new TLSSocketException("Socket error: socket invalid", info);
            }
            case 10049:
            {
                throw new TLSSocketException("Socket error: invalid address", info);
            }
            case 10024:
            {
                throw new TLSSocketException("Socket error: many sockets open", info);
            }
            case 10050:
            {
                throw new TLSSocketException("Socket error: network down", info);
            }
            case 10052:
            {
                throw new TLSSocketException("Socket error: network reset", info);
            }
            case 10038:
            {
                throw new TLSSocketException("Socket error: not a socket", info);
            }
            case 10064:
            {
                throw new TLSSocketException("Socket error: remote network down", info);
            }
            case 10039:
            {
                throw new TLSSocketException("Socket error: required address not found", info);
            }
            case 10051:
            {
                throw new TLSSocketException("Socket error: unreachable host", info);
            }
            case -254:
            {
                // Authentication failures throw TLSAuthException carrying whatever text the native
                // call wrote into the certificate buffer.
                throw new TLSAuthException("Authentication error", -254, peerCert);
            }
            case -173:
            {
                throw new TLSAuthException("Authentication error: server certificate CN does not match", -173, peerCert);
            }
            case -175:
            {
                throw new TLSAuthException("Authentication error: certificate expired", -175, peerCert);
            }
            case -174:
            {
                throw new TLSAuthException("Authentication error: untrusted root", -174, peerCert);
            }
            case -160:
            {
                throw new TLSAuthException("Authentication error: wrong usage specified", -160, peerCert);
            }
            case -159:
            {
                throw new TLSAuthException("Authentication error: certificate not found", -159, peerCert);
            }
            case -158:
            {
                throw new TLSAuthException("Authentication error: certificate not in chain", -158, peerCert);
            }
            case -157:
            {
                throw new TLSAuthException("Authentication error: certificate not in trust store", -157, peerCert);
            }
            case -156:
            {
                throw new TLSAuthException("Authentication error: self-signed certificate not allowed", -156, peerCert);
            }
        }
    }

    /// <summary>
    /// This hides the base Close, which is not virtual; a call through a Socket reference reaches
    /// the native close through Dispose.
    /// </summary>
    public void Close()
    {
        // Unlike Dispose, this issues the native close even when the handle is already 0.
        int retVal = NativeTLS.tls_native_closesocket(tlsSocketHandle);
        // The handle is cleared and the base socket released before the result is checked, so
        // both happen even when Close throws.
        tlsSocketHandle = 0;
        // Socket.Close disposes, which reaches the Dispose override below; the handle is already 0
        // there, so the native close is not issued a second time.
        base.Close();
        // Only -16 and -1 throw; any other native result counts as success.
        switch (retVal)
        {
            case -16:
            {
                throw new TLSSocketException("Invalid socket");
            }
            case -1:
            {
                throw new TLSSocketException("Socket error");
            }
        }
    }

    /// <summary>
    /// Disposing through the base Socket also closes the native handle.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        // Only an explicit dispose closes the native handle, and a handle already zeroed by Close
        // is skipped; a finalizer call with disposing false leaves it open, and the native result
        // is ignored here.
        if (disposing && tlsSocketHandle != 0)
        {
            NativeTLS.tls_native_closesocket(tlsSocketHandle);
            tlsSocketHandle = 0;
        }
        base.Dispose(disposing);
    }

    public virtual string PeerAddress
    {
        get
        {
            // The native layer writes the peer address into a 128-character buffer; its return
            // value is not checked, so the result is whatever text the buffer holds.
            StringBuilder address = new StringBuilder(128);
            NativeTLS.tls_native_getpeeraddress(tlsSocketHandle, address, address.Capacity); 
            return address.ToString();
        }
    }

    public virtual Stream InputStream
    {
        get
        {
            // Created on first access around the handle value at that moment, then reused; a
            // stream first requested after Close wraps handle 0.
            Stream tmp = this.tlsinputStream;
            if (tmp == null) {
                tlsinputStream = new TLSInputStream(tlsSocketHandle);
                tmp = tlsinputStream;
            }
            return tmp;
        }
    }

    public virtual bool KeepAlive
    {
        get
        {
            // Only -16 and -1 throw; the remaining result is read as a flag.
            int retVal = NativeTLS.tls_native_getKeepAlive(tlsSocketHandle); 
            switch (retVal)
            {
                case -16:
                {
                    throw new TLSSocketException("Invalid socket");
                }
                case -1:
                {
                    throw new TLSSocketException("Socket error");
                }
            }

            // Zero means off; any other non-error value, such as 1, means on.
            if (retVal == 0)
                return false;
            else
                return true;
        }
        set
        {
            int retVal = NativeTLS.tls_native_setKeepAlive(tlsSocketHandle, value); 
            switch (retVal)
            {
                case -16:
                {
                    throw new TLSSocketException("Invalid socket");
                }
                case -1:
                {
                    throw new TLSSocketException("Socket error");
                }
            }
        }
    }

    public virtual Stream OutputStream
    {
        get
        {
            Stream tmp = this.tlsoutputStream;
            if (tmp == null) {
                // Built and cached the same way as InputStream, with the same handle snapshot.
                tlsoutputStream = new TLSOutputStream(tlsSocketHandle);
                tmp = tlsoutputStream;
            }
            return tmp;
        }
    }

    public virtual int Port
    {
        get
        {
            // Returned straight from the native call with no error mapping, unlike the option
            // properties.
            return NativeTLS.tls_native_getpeerport(tlsSocketHandle); 
        }
    }

    /// <summary>
    /// This hides Socket.ReceiveBufferSize, so a call through a Socket-typed reference reads the
    /// base socket, not the native one.
    /// </summary>
    public int ReceiveBufferSize
    {
        get
        {
            int retVal = NativeTLS.tls_native_getReceiveBufferSize(tlsSocketHandle); 
            switch (retVal)
            {
                case -16:
                {
                    throw new TLSSocketException("Invalid socket");
                }
                case -1:
                {
                    throw new TLSSocketException("Socket error");
                }
            }
            // Negative values other than -16 and -1 are returned as the size.
            return retVal;
        }
        set
        {
            // Zero and negative sizes are rejected before any native call, so 0 throws
            // ArgumentException and leaves the native setting unchanged.
            if (0 >= value)
                throw new ArgumentException("Illegal argument");

            int retVal = NativeTLS.tls_native_setReceiveBufferSize(tlsSocketHandle, value); 
            switch (retVal)
            {
                case -16:
                {
                    throw new TLSSocketException("Invalid socket");
                }
                case -1:
                {
                    throw new TLSSocketException("Socket error");
                }
            }
        }
    }

    /// <summary>
    /// This hides Socket.SendBufferSize in the same way as ReceiveBufferSize, and follows the same
    /// error mapping.
    /// </summary>
    public int SendBufferSize
    {
        get
        {
            int retVal = NativeTLS.tls_native_getSendBufferSize(tlsSocketHandle);
            switch (retVal)
            {
                case -16:
                {
                    throw new TLSSocketException("Invalid socket");
                }
                case -1:
                {
                    throw new TLSSocketException("Socket error");
                }
            }
            return retVal;
        }
        set
        {
            // Same range rule as ReceiveBufferSize: only sizes of 1 or more reach the native
            // layer.
            if (0 >= value)
                throw new ArgumentException("Illegal argument");

            int retVal = NativeTLS.tls_native_setSendBufferSize(tlsSocketHandle, value);
            switch (retVal)
            {
                case -16:
                {
                    throw new TLSSocketException("Invalid socket");
                }
                case -1:
                {
                    throw new TLSSocketException("Socket error");
                }
            }
        }
    }


    public virtual int SoLinger
    {
        get
        {
            // Always throws; no linger value is read from the native layer.
            throw new TLSSocketException("This functionality is not implemented");
        }
    }

    public virtual int SoTimeout
    {
        get
        {
            int retVal = NativeTLS.tls_native_getSoTimeout(tlsSocketHandle); 
            switch (retVal)
            {
                case -16:
                {
                    throw new TLSSocketException("Invalid socket");
                }
                case -1:
                {
                    throw new TLSSocketException("Socket error");
                }
            }
            return retVal;
        }
        set
        {
            // Unlike the buffer sizes, any int, including zero or negative, is passed to the
            // native layer; only its -16 and -1 results throw.
            int retVal = NativeTLS.tls_native_setSoTimeout(tlsSocketHandle, value); 
            switch (retVal)
            {
                case -16:
                {
                    throw new TLSSocketException("Invalid socket");
                }
                case -1:
                {
                    throw new TLSSocketException("Socket error");
                }
            }
        }
    }

    public virtual bool TcpNoDelay
    {
        get
        {
            int retVal = NativeTLS.tls_native_getTcpNoDelay(tlsSocketHandle);
            switch (retVal)
            {
                case -16:
                {
                    throw new TLSSocketException("Invalid socket");
                }
                case -1:
                {
                    throw new TLSSocketException("Socket error");
                }
            }

            // Same reading as KeepAlive: zero is false and any other non-error result is true.
            if (retVal == 0)
                return false;
            else
                return true;
        }

        set
        {
            int retVal = NativeTLS.tls_native_setTcpNoDelay(tlsSocketHandle, value);
            switch (retVal)
            {
                case -16:
                {
                    throw new TLSSocketException("Invalid socket");
                }
                case -1:
                {
                    throw new TLSSocketException("Socket error");
                }
            }
        }
    }

    public override string ToString()
    {
        System.Text.StringBuilder result = new System.Text.StringBuilder(256);
        // Overrides object.ToString with the native layer's description of the handle, written
        // into a 256-character buffer; no error value is checked.
        NativeTLS.tls_native_toString(tlsSocketHandle, result, result.Capacity);
        return result.ToString();
    }

    public virtual string PeerCertName
    {
        get
        {
            System.Text.StringBuilder result = new System.Text.StringBuilder(256);
            // Same buffer pattern as ToString, filled from the handle rather than from the
            // certificate text captured during construction.
            NativeTLS.tls_native_getpeercertname(tlsSocketHandle, result, result.Capacity);
            return result.ToString();
        }
    }

    protected internal virtual void SetCertificate(string cert)
    {
        // These setters only store values for the Get methods below; nothing in this class sends
        // them to the native handle after construction.
        this.myCertificate = cert;
    }

    protected internal virtual void SetMode(int mode)
    {
        this.myMode = mode;
    }

    protected internal virtual void SetCipherAlgorithm(int cipher)
    {
        this.myCipherAlgorithm = cipher;
    }

    public virtual string GetCertificate()
    {
        // After the client constructor this is never null, since a null certificate became an
        // empty string; after the handle constructor it is null until SetCertificate is called.
        return this.myCertificate;
    }

    public virtual int GetMode()
    {
        return this.myMode;
    }

    public virtual int GetCipherAlgorithm()
    {
        return this.myCipherAlgorithm;
    }
}
