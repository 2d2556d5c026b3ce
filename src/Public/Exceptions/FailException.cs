using System;

namespace Zentevik.EvvaVex.Public.Exceptions
{
  /// <summary>
  /// An operation failed; ErrorCode tells the failure apart where a caller needs to.
  /// </summary>
  public class FailException : Exception, IAlreadyLogged
  {
    public FailException()
    {
    }

    public FailException(string message) : base(message)
    {
    }

    public FailException(string message, Exception innerException) : base(message, innerException)
    {
    }

    public int ErrorCode { get; set; }

    public bool AlreadyLogged { get; set; }
  }
}
