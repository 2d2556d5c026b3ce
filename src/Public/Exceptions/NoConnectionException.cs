using System;

namespace Zentevik.EvvaVex.Public.Exceptions
{
  /// <summary>
  /// No (open) connection exists to the repository or service addressed.
  /// </summary>
  public class NoConnectionException : Exception
  {
    public NoConnectionException(string message) : base(message)
    {
    }

    public NoConnectionException(string message, Exception innerException) : base(message, innerException)
    {
    }
  }
}
