using Zentevik.EvvaVex.Private.Base.Utilities.Stream;
using Zentevik.EvvaVex.Public.Exceptions;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels
{
    /// <summary>
    /// A dictionary file as found: its name and the location it was found at, so that an
    /// extending dictionary can read the same file again.
    /// </summary>
    public class ResourceLocation
    {
        private readonly ResourceBaseLocation baseLocation;
        private readonly string fileName;

        /// <summary>Records a file name and where it was found.</summary>
        public ResourceLocation(ResourceBaseLocation baseLocation, string fileName)
        {
            this.baseLocation = baseLocation;
            this.fileName = fileName;
        }

        /// <summary>The file name as it was asked for.</summary>
        public string FileName
        {
            get
            {
                return fileName;
            }
        }

        /// <summary>The directory the file was found in ("" for an absolute name), or null.</summary>
        public string SearchPath
        {
            get
            {
                return baseLocation == null ? null : baseLocation.Path;
            }
        }

        /// <summary>Opens the file again at its location; throws InitializationException when it is gone.</summary>
        public System.IO.Stream ResourceAsStream
        {
            get
            {
                System.IO.Stream stream = baseLocation != null
                    ? baseLocation.GetResourceAsStream(fileName)
                    : ResourceUtil.GetResourceAsStream(fileName);
                if (stream == null)
                {
                    throw new InitializationException("Resource " + fileName + " not found at " + baseLocation);
                }
                return stream;
            }
        }

        public override string ToString()
        {
            return fileName + " (" + baseLocation + ")";
        }
    }
}
