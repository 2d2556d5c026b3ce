namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository.Client
{
    /// <summary>Marks a client that forwards media notifications of its repository.</summary>
    public interface IMediaNotify
    {
    }
}
