namespace Zentevik.EvvaVex.Private.Interfaces.Utilities.Wrapper
{
    /// <summary>Marks a .NET wrapper around a foreign object, whose attribute access is expensive.</summary>
    public interface IDotnetWrapper
    {
    }
}
