using System;

namespace Zentevik.EvvaVex.Public.Exceptions
{
  /// <summary>
  /// A job could not be queued, run or handled.
  /// </summary>
  public class JobException : Exception
  {
    public JobException(string message) : base(message)
    {
    }

    public JobException(string message, Exception innerException) : base(message, innerException)
    {
    }
  }
}
