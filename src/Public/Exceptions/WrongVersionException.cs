using System;

namespace Zentevik.EvvaVex.Public.Exceptions
{
  /// <summary>
  /// An object was changed by someone else: its version is not the one expected.
  /// </summary>
  public class WrongVersionException : Exception
  {
    public WrongVersionException(string message) : base(message)
    {
    }

    public WrongVersionException(string message, Exception innerException) : base(message, innerException)
    {
    }
  }
}
