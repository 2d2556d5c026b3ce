/*
 * Builds a throwaway certificate store in a unique temp directory and exercises the native TLS
 * sockets against it over loopback. The constructor writes a CA under trusted/ plus leaf
 * certificates and keys, then calls TlsInit on that store; Dispose calls TlsFree and deletes the
 * directory. Each test gets a free port and starts the server's Accept on a background task before
 * building the client, because the client constructor itself connects and handshakes, as the
 * refusals it throws show. Results are checked as peer names, cipher numbers and exception
 * reasons.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using Zentevik.EvvaVex.Private.Base.Tls;

namespace Zentevik.EvvaVex.Tests
{
  /// <summary>
  /// TLS over the native library, with a certificate store made here: a CA in trusted/,
  /// "localhost" and "client" signed by it, "other" (for otherhost) signed by it, "selfsigned".
  /// </summary>
  public class TlsTests : IDisposable
  {
    /// <summary>
    /// Shared mode and suite for the refusal tests, which vary only the certificates or the port.
    /// </summary>
    private const int AuthENCR = (int) SocketModeConfig.ModeAuthENCR;
    private const int Cipher = (int) EncryptionAlgorithm.RSA_3DES_SHA;
    /// <summary>
    /// A new GUID per instance keeps each test's store apart from every other test's store.
    /// </summary>
    private readonly string store = Path.Combine(Path.GetTempPath(), "tls-" + Guid.NewGuid().ToString("N"));

    public TlsTests()
    {
      Directory.CreateDirectory(Path.Combine(store, "trusted"));
      using ECDsa caKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
      var caRequest = new CertificateRequest("CN=Test CA", caKey, HashAlgorithmName.SHA256);
      // Marks the certificate as a CA, with the extension flagged critical, so it may sign the
      // leaf certificates.
      caRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
      caRequest.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign, true));
      using X509Certificate2 ca = caRequest.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
      // Only the CA goes under trusted/, so the leaves are accepted through the chain rather than
      // one by one.
      File.WriteAllText(Path.Combine(store, "trusted", "ca.pem"), ca.ExportCertificatePem());
      Write("localhost", "localhost", ca);
      Write("client", "client", ca);
      // Signed by the trusted CA but issued for otherhost, so a client dialling "localhost" can
      // reject it only on the name.
      Write("other", "otherhost", ca);
      // Carries the right host name but no issuer, so only the self-signed rule can reject it.
      Write("selfsigned", "localhost", null);
      Assert.Equal(NativeTLS.TLSOk, NativeTLS.TlsInit(new TLSConfig { CertificateStore = 0, CertificateStorePath = store }));
    }

    public void Dispose()
    {
      NativeTLS.TlsFree();
      Directory.Delete(store, true);
    }

    private void Write(string name, string host, X509Certificate2 issuer)
    {
      using ECDsa key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
      // The host goes into both the CN and a DNS SAN entry.
      var request = new CertificateRequest("CN=" + host, key, HashAlgorithmName.SHA256);
      var san = new SubjectAlternativeNameBuilder();
      san.AddDnsName(host);
      request.CertificateExtensions.Add(san.Build());
      // Leaf validity runs from one hour before now to one hour after.
      DateTimeOffset from = DateTimeOffset.UtcNow.AddHours(-1), to = DateTimeOffset.UtcNow.AddHours(1);
      using X509Certificate2 cert = issuer == null
        ? request.CreateSelfSigned(from, to)
        : request.Create(issuer, from, to, RandomNumberGenerator.GetBytes(8));
      // The certificate and key file names (name.pem, name.key) are the names that Server and
      // Client pass as cert.
      File.WriteAllText(Path.Combine(store, name + ".pem"), cert.ExportCertificatePem());
      File.WriteAllText(Path.Combine(store, name + ".key"), key.ExportPkcs8PrivateKeyPem());
    }

    private static int FreePort()
    {
      // Port 0 makes the OS choose a free port; it is read back and the listener stopped so the
      // TLS server can bind it.
      var listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      int port = ((IPEndPoint) listener.LocalEndpoint).Port;
      listener.Stop();
      return port;
    }

    private static TLSServerSocket Server(string cert, int mode, int cipher, int port, bool allowSelfSigned)
    {
      var server = new TLSServerSocket(cert, mode, cipher, port, "127.0.0.1", false, allowSelfSigned, true);
      server.SoTimeout = 10000;
      return server;
    }

    private static TLSSocket Client(string cert, int mode, int cipher, int port, bool allowSelfSigned)
    {
      // The host name "localhost" is what the server certificate's name is matched against.
      return new TLSSocket(cert, mode, cipher, "localhost", port, 5000, true, false, allowSelfSigned, true);
    }

    private static string ReadText(Stream stream, int length)
    {
      byte[] buffer = new byte[length];
      // Read may return fewer bytes than asked, so it loops; the assert ends the test on end of
      // stream instead of looping forever.
      for (int done = 0, n; done < length; done += n)
        Assert.True((n = stream.Read(buffer, done, length - done)) > 0);
      return Encoding.ASCII.GetString(buffer);
    }

    // A loopback server accepts a client; bytes both ways; peer and cipher reported.
    // A NULL suite is reported as RSA_NULL_SHA, any other by its IANA number
    // (0x1302: TLS_AES_256_GCM_SHA384).
    [Theory]
    [InlineData(SocketModeConfig.ModeAuthENCR, EncryptionAlgorithm.RSA_3DES_SHA, 0x1302)]
    [InlineData(SocketModeConfig.ModeAuthOnly, EncryptionAlgorithm.RSA_NULL_SHA, (int) EncryptionAlgorithm.RSA_NULL_SHA)]
    public async Task ServerAndClientExchangeBytes(SocketModeConfig mode, EncryptionAlgorithm cipher, int reported)
    {
      int port = FreePort();
      TLSServerSocket server = Server("localhost", (int) mode, (int) cipher, port, false);
      Task<TLSSocket> accepting = Task.Run(server.Accept);
      TLSSocket client = Client("client", (int) mode, (int) cipher, port, false);
      // The 10-second limit fails the test if the handshake never completes.
      TLSSocket accepted = await accepting.WaitAsync(TimeSpan.FromSeconds(10));

      client.OutputStream.Write(Encoding.ASCII.GetBytes("ping"));
      Assert.Equal("ping", ReadText(accepted.InputStream, 4));
      accepted.OutputStream.Write(Encoding.ASCII.GetBytes("pong!"));
      Assert.Equal("pong!", ReadText(client.InputStream, 5));

      Assert.Equal("localhost", client.PeerCertName);
      Assert.Equal("client", accepted.PeerCertName);
      Assert.Equal("client", server.PeerCertName);
      Assert.Equal("127.0.0.1", accepted.PeerAddress);
      Assert.Equal(port, client.Port);
      Assert.Equal(reported, accepted.GetCipherAlgorithm());

      client.Close();
      // After Close, the Socket base reports itself disposed.
      Assert.Throws<ObjectDisposedException>(() => ((Socket) client).Available);
      // A read returning 0 is end of stream once the peer has closed.
      Assert.Equal(0, accepted.InputStream.Read(new byte[1], 0, 1));
      // Disposed as a Socket, the accepted socket closes its native connection too.
      ((Socket) accepted).Dispose();
      // A second close, after Dispose, raises TLSSocketException rather than succeeding quietly.
      Assert.Throws<TLSSocketException>(() => accepted.Close());
      server.Close();
      Assert.Throws<TLSSocketException>(() => client.Close());
    }

    // Refusals, with the exceptions and reasons TLSSocket/TLSServerSocket map.
    [Theory]
    [InlineData("other", NativeTLS.TLSErrCertCnNoMatch)]
    [InlineData("selfsigned", NativeTLS.TLSErrAuthSelfsigCertNotAllowed)]
    public async Task ClientRefusesServerCertificate(string serverCert, int reason)
    {
      int port = FreePort();
      TLSServerSocket server = Server(serverCert, AuthENCR, Cipher, port, false);
      Task<TLSSocket> accepting = Task.Run(server.Accept);
      var e = Assert.Throws<TLSAuthException>(() => Client("client", AuthENCR, Cipher, port, false));
      Assert.Equal(reason, e.Reason);
      (await accepting.WaitAsync(TimeSpan.FromSeconds(10))).Close();
      server.Close();
    }

    [Fact]
    public async Task ServerRefusesSelfSignedClient()
    {
      int port = FreePort();
      TLSServerSocket server = Server("localhost", AuthENCR, Cipher, port, false);
      Task<TLSSocket> accepting = Task.Run(server.Accept);
      // The client constructor returns normally even though the server refuses its certificate.
      TLSSocket client = Client("selfsigned", AuthENCR, Cipher, port, false);
      var e = await Assert.ThrowsAsync<TLSAuthException>(() => accepting.WaitAsync(TimeSpan.FromSeconds(10)));
      Assert.Equal(NativeTLS.TLSErrAuthSelfsigCertNotAllowed, e.Reason);
      // The server-side exception carries "localhost" as its PeerCertName.
      Assert.Equal("localhost", e.PeerCertName);
      client.Close();
      server.Close();
    }

    [Fact]
    public void ClosedPortIsRefused()
    {
      // Nothing listens on a fresh FreePort port, so connecting fails with the connection-refused
      // reason.
      var e = Assert.Throws<TLSSocketException>(() => Client("client", AuthENCR, Cipher, FreePort(), false));
      Assert.Equal(NativeTLS.TLSSocketConRefused, e.Reason);

      // A second server on a port that is listened on already is refused too.
      int port = FreePort();
      TLSServerSocket server = Server("localhost", AuthENCR, Cipher, port, false);
      e = Assert.Throws<TLSSocketException>(() => Server("localhost", AuthENCR, Cipher, port, false));
      Assert.Equal(NativeTLS.TLSSocketAddressInUse, e.Reason);
      server.Close();
    }
  }
}
