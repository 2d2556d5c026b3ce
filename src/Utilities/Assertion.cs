using Zentevik.EvvaVex.Public.Exceptions;

namespace Zentevik.EvvaVex.Private.Base.Utilities
{
  /// <summary>
  /// Checks of conditions the code relies on.
  /// </summary>
  public static class Assertion
  {
    /// <summary>Throws when the condition does not hold.</summary>
    /// <exception cref="FailException">the condition is false; the message says which</exception>
    public static void Assert(bool condition, string message)
    {
      if (!condition)
      {
        throw new FailException("Assertion failed: " + message);
      }
    }
  }
}
