namespace Zentevik.EvvaVex.Private.Base.Utilities.Config
{
  /// <summary>
  /// Named small numbers, used as array sizes and indexes.
  /// </summary>
  public static class Constants
  {
    /// <summary>0.</summary>
    public const int CONST_ZERO = 0;

    /// <summary>1.</summary>
    public const int CONST_ONE = 1;

    /// <summary>2.</summary>
    public const int CONST_TWO = 2;
  }
}
