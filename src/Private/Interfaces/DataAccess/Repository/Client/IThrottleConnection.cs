namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository.Client
{
    /// <summary>A connection whose pull can be slowed down and sped up again.</summary>
    public interface IThrottleConnection
    {
        void Throttle(ThrottleType throttleType, int rateInKbps);
        void Unthrottle();
    }
}
