using System;

namespace Zentevik.EvvaVex.Public.Exceptions
{
  /// <summary>
  /// The object or definition to add is already present.
  /// </summary>
  public class OutAlreadyPresentException : Exception
  {
    public OutAlreadyPresentException(string message) : base(message)
    {
    }

    public OutAlreadyPresentException(string message, Exception innerException) : base(message, innerException)
    {
    }
  }
}
