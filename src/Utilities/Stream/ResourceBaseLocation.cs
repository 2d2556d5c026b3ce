namespace Zentevik.EvvaVex.Private.Base.Utilities.Stream
{
    /// <summary>
    /// Where a resource was found, so that it can be opened again later by its file name.
    /// </summary>
    public abstract class ResourceBaseLocation
    {
        /// <summary>The base directory the file name is relative to ("" for an absolute name).</summary>
        public abstract string Path { get; }

        /// <summary>Opens the named resource at this location, or returns null when it is not there.</summary>
        public abstract System.IO.Stream GetResourceAsStream(string fileName);
    }
}
