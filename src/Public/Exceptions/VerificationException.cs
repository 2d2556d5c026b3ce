using System;

namespace Zentevik.EvvaVex.Public.Exceptions
{
  /// <summary>
  /// A data object failed verification against its dictionary.
  /// </summary>
  public class VerificationException : Exception
  {
    public VerificationException(string message) : base(message)
    {
    }

    public VerificationException(string message, Exception innerException) : base(message, innerException)
    {
    }
  }
}
