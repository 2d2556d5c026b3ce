using System;

namespace Zentevik.EvvaVex.Public.Exceptions
{
  /// <summary>
  /// A value or call is outside the constraints that apply to it.
  /// </summary>
  public class InConstraintException : Exception
  {
    public InConstraintException(string message) : base(message)
    {
    }

    public InConstraintException(string message, Exception innerException) : base(message, innerException)
    {
    }
  }
}
