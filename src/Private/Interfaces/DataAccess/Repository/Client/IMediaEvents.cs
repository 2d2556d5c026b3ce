namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository.Client
{
    /// <summary>A repository on removable media that tells when the medium is inserted or ejected.</summary>
    public interface IMediaEvents
    {
        event MediaEventHandler Ejected;
        event MediaEventHandler Inserted;
    }
}
