namespace Zentevik.EvvaVex.Private.Base.Utilities.Stream
{
    /// <summary>
    /// A resource location that is a directory of the file system; an empty directory stands for
    /// a file found by its absolute name.
    /// </summary>
    public class ResourceBaseDir : ResourceBaseLocation
    {
        private readonly string path;

        /// <summary>Creates the location for a directory.</summary>
        public ResourceBaseDir(string path)
        {
            this.path = path ?? "";
        }

        /// <summary>The directory.</summary>
        public override string Path
        {
            get
            {
                return path;
            }
        }

        /// <summary>Opens the file relative to the directory, or returns null when it does not exist.</summary>
        public override System.IO.Stream GetResourceAsStream(string fileName)
        {
            if (fileName == null)
            {
                return null;
            }
            return ResourceUtil.OpenFile(System.IO.Path.Combine(path, ResourceUtil.NormalizePath(fileName)));
        }

        public override string ToString()
        {
            return "ResourceBaseDir " + path;
        }
    }
}
