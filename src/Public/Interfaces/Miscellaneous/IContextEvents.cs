namespace Zentevik.EvvaVex.Public.Interfaces.Miscellaneous
{
    /// <summary>Marks an object whose context values (IContextAccess) can change.</summary>
    public interface IContextEvents
    {
    }
}
