namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository
{
    /// <summary>Marks a connection objects can be pushed to.</summary>
    public interface IDataSinkConnection
    {
    }
}
