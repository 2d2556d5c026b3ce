namespace Zentevik.EvvaVex.Private.Base.DataAccess.Query
{
    /// <summary>
    /// Entity kinds a query expression factory is built for; All covers every kind.
    /// </summary>
    public enum EntityIdToken : short
    {
        /// <summary>Every entity kind.</summary>
        All = 0,
    }
}
