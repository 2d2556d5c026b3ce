using System;

namespace Zentevik.EvvaVex.Public.Exceptions
{
  /// <summary>
  /// The object, definition or entry asked for is not present.
  /// </summary>
  public class NotPresentException : Exception
  {
    public NotPresentException(string message) : base(message)
    {
    }

    public NotPresentException(string message, Exception innerException) : base(message, innerException)
    {
    }
  }
}
