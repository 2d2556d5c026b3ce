namespace Zentevik.EvvaVex.Private.Interfaces.Utilities
{
    /// <summary>
    /// An object that creates its parts through a broker of a named context ("DEFAULT", "FILE", ...).
    /// </summary>
    public interface IBrokerContext
    {
        /// <summary>Gets or sets the broker context name.</summary>
        string BrokerContext { get; set; }
    }
}
