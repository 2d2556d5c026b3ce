using System;

namespace Zentevik.EvvaVex.Public.Exceptions
{
  /// <summary>
  /// Not enough resources (memory, storage, a busy engine) to carry out the request.
  /// </summary>
  public class NotEnoughResourcesException : Exception
  {
    public NotEnoughResourcesException(string message) : base(message)
    {
    }

    public NotEnoughResourcesException(string message, Exception innerException) : base(message, innerException)
    {
    }
  }
}
