namespace Zentevik.EvvaVex.Public.Exceptions
{
  /// <summary>
  /// Marks an object whose failure has already been logged, so that callers do not log it again.
  /// </summary>
  public interface IAlreadyLogged
  {
    bool AlreadyLogged { get; set; }
  }
}
