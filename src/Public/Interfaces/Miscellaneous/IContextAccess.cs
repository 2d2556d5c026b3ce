namespace Zentevik.EvvaVex.Public.Interfaces.Miscellaneous
{
    /// <summary>
    /// Context objects kept beside an object's data, stored and looked up by tag.
    /// </summary>
    public interface IContextAccess
    {
        /// <summary>
        /// Gets or sets the context object stored under the tag (null when there is none).
        /// </summary>
        object this[uint tag] { get; set; }

        /// <summary>Removes the context object stored under the tag.</summary>
        void Remove(uint tag);

        /// <summary>Removes all context objects.</summary>
        void Clear();
    }
}
