namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository
{
    /// <summary>A store that marks objects as still under construction.</summary>
    public interface IDataAnnotateConstruction
    {
        /// <summary>Whether the object with this ROID is marked as under construction.</summary>
        bool IsUnderConstruction(string roid);
    }
}
