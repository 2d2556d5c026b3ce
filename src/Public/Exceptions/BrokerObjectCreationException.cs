using System;

namespace Zentevik.EvvaVex.Public.Exceptions
{
  /// <summary>
  /// The Broker could not create the object asked for.
  /// </summary>
  public class BrokerObjectCreationException : Exception
  {
    public BrokerObjectCreationException(string message) : base(message)
    {
    }

    public BrokerObjectCreationException(string message, Exception innerException) : base(message, innerException)
    {
    }
  }
}
