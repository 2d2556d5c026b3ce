namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository.Client
{
    /// <summary>A medium was inserted or ejected (eventType 1: inserted).</summary>
    public delegate void MediaEventHandler(object sender, int eventType);
}
