using System;
using System.IO;

namespace Zentevik.EvvaVex.Private.Base.Utilities.NativeUtilities
{
    /// <summary>
    /// Facts about the installation: where the library and its shipped data files live.
    /// </summary>
    public static class NativeConfiguration
    {
        private static readonly string installDir = FindInstallDir();

        /// <summary>
        /// The install directory: the folder of this assembly, without a trailing separator.
        /// Shipped data files are found relative to it.
        /// </summary>
        public static string InstallDir
        {
            get
            {
                return installDir;
            }
        }

        private static string FindInstallDir()
        {
            string location = typeof(NativeConfiguration).Assembly.Location;
            string dir = String.IsNullOrEmpty(location) ? null : Path.GetDirectoryName(location);
            if (String.IsNullOrEmpty(dir))
            {
                // Single-file hosts give no assembly location; their files sit beside the app.
                dir = AppContext.BaseDirectory;
            }
            return Path.TrimEndingDirectorySeparator(Path.GetFullPath(dir));
        }
    }
}
