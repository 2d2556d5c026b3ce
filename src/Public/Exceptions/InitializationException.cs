using System;

namespace Zentevik.EvvaVex.Public.Exceptions
{
  /// <summary>
  /// An object, a dictionary or a service could not be initialised.
  /// </summary>
  public class InitializationException : Exception
  {
    public InitializationException(string message) : base(message)
    {
    }

    public InitializationException(string message, Exception innerException) : base(message, innerException)
    {
    }
  }
}
