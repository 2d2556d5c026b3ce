namespace Zentevik.EvvaVex.Public.Interfaces.Log
{
  /// <summary>The kind of an event written to the service log.</summary>
  public enum EventType
  {
    Warning
  }
}
