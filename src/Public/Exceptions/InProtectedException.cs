using System;

namespace Zentevik.EvvaVex.Public.Exceptions
{
  /// <summary>
  /// The object is protected against the operation (e.g. a root that may not be deleted).
  /// </summary>
  public class InProtectedException : Exception
  {
    public InProtectedException(string message) : base(message)
    {
    }

    public InProtectedException(string message, Exception innerException) : base(message, innerException)
    {
    }
  }
}
