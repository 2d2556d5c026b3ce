using System;

namespace Zentevik.EvvaVex.Public.Exceptions
{
  /// <summary>
  /// An operation was absorbed: deliberately not carried out, with nothing further to do.
  /// </summary>
  public class AbsorbedException : Exception
  {
    public AbsorbedException(string message) : base(message)
    {
    }

    public AbsorbedException(string message, Exception innerException) : base(message, innerException)
    {
    }
  }
}
