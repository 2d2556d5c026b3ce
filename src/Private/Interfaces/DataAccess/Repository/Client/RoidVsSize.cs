namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository.Client
{
    /// <summary>The estimated pull size of the object with a ROID.</summary>
    public struct RoidVsSize
    {
        public string Roid;
        public long Size;
    }
}
