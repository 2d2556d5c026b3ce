using System;
using System.IO;

namespace Zentevik.EvvaVex.Private.Base.Tls
{
  /// <summary>
  /// The read side of a TLSSocket: reads the native connection's decrypted bytes. Closing the
  /// stream leaves the connection open; TLSSocket.Close ends it.
  /// </summary>
  public class TLSInputStream : Stream
  {
    private readonly nuint handle;

    public TLSInputStream(nuint handle)
    {
      this.handle = handle;
    }

    /// <summary>
    /// Blocks until at least one byte arrives (or SoTimeout passes); 0 when the peer has closed.
    /// </summary>
    public override int Read(byte[] buffer, int offset, int count)
    {
      ValidateBufferArguments(buffer, offset, count);
      int n = NativeTLS.tls_native_recv(handle, buffer, offset, count);
      if (n == NativeTLS.TLSInvalidSocket)
        throw new TLSSocketException("Invalid socket", n);
      if (n < 0)
        throw new TLSException("Receive error", n);
      return n;
    }

    public override bool CanRead => true;
    public override bool CanSeek => false;
    public override bool CanWrite => false;
    public override long Length => throw new NotSupportedException();
    public override long Position
    {
      get => throw new NotSupportedException();
      set => throw new NotSupportedException();
    }
    public override void Flush() { }
    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
    public override void SetLength(long value) => throw new NotSupportedException();
    public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
  }
}
