namespace Zentevik.EvvaVex.Public.Interfaces.Miscellaneous
{
  /// <summary>
  /// Creates objects by name within one context.
  /// </summary>
  public interface IBroker
  {
    /// <summary>The context this broker creates in.</summary>
    string ContextName { get; }

    /// <summary>A new instance of the class the name maps to.</summary>
    object CreateInstance(string name);

    /// <summary>One instance per name and context, made on first use.</summary>
    object CreateInstanceFromCache(string name);
  }
}
