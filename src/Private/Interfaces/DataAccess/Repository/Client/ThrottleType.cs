namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository.Client
{
    /// <summary>How a pull is slowed down.</summary>
    public enum ThrottleType
    {
        /// <summary>Pauses between objects while the consumer holds the pull back.</summary>
        ReverseThrottle
    }
}
