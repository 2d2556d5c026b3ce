using System;
using System.IO;
using System.Reflection;
using Zentevik.EvvaVex.Private.Base.Utilities.NativeUtilities;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Stream
{
    /// <summary>
    /// Opens the files the library ships (dictionaries, configuration): by absolute name, else
    /// relative to the install directory, else relative to the folder of a fallback assembly.
    /// </summary>
    public static class ResourceUtil
    {
        /// <summary>Whether the name is an absolute path.</summary>
        public static bool IsAbsolute(string fileName)
        {
            return !String.IsNullOrEmpty(fileName) && Path.IsPathRooted(NormalizePath(fileName));
        }

        /// <summary>Opens the file by absolute name or relative to the install directory; null when not found.</summary>
        public static System.IO.Stream GetResourceAsStream(string fileName)
        {
            ResourceBaseLocation found = null;
            return GetResourceAsStream(fileName, null, ref found);
        }

        /// <summary>As GetResourceAsStream(fileName), then relative to the fallback assembly's folder.</summary>
        public static System.IO.Stream GetResourceAsStream(string fileName, Assembly fallback)
        {
            ResourceBaseLocation found = null;
            return GetResourceAsStream(fileName, fallback, ref found);
        }

        /// <summary>
        /// Opens the file by absolute name, else relative to the install directory, else relative
        /// to the fallback assembly's folder (when given), and sets foundLocation to the directory
        /// it was found under. Returns null, leaving foundLocation unchanged, when not found.
        /// </summary>
        public static System.IO.Stream GetResourceAsStream(string fileName, Assembly fallback, ref ResourceBaseLocation foundLocation)
        {
            if (String.IsNullOrEmpty(fileName))
            {
                return null;
            }
            string name = NormalizePath(fileName);
            System.IO.Stream result;
            if (Path.IsPathRooted(name))
            {
                result = OpenFile(name);
                if (result != null)
                {
                    foundLocation = new ResourceBaseDir("");
                }
                return result;
            }

            string installDir = NativeConfiguration.InstallDir;
            result = OpenFile(Path.Combine(installDir, name));
            if (result != null)
            {
                foundLocation = new ResourceBaseDir(installDir);
                return result;
            }

            string fallbackDir = AssemblyDir(fallback);
            if (fallbackDir != null && !String.Equals(fallbackDir, installDir, StringComparison.Ordinal))
            {
                result = OpenFile(Path.Combine(fallbackDir, name));
                if (result != null)
                {
                    foundLocation = new ResourceBaseDir(fallbackDir);
                    return result;
                }
            }
            return null;
        }

        /// <summary>Opens an existing file for reading (others may still write it), or returns null.</summary>
        internal static System.IO.Stream OpenFile(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }
            try
            {
                return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            }
            catch (FileNotFoundException)
            {
                return null;
            }
            catch (DirectoryNotFoundException)
            {
                return null;
            }
        }

        /// <summary>Turns Windows separators in a relative or absolute name into the platform's.</summary>
        internal static string NormalizePath(string fileName)
        {
            if (Path.DirectorySeparatorChar != '\\')
            {
                return fileName.Replace('\\', Path.DirectorySeparatorChar);
            }
            return fileName;
        }

        private static string AssemblyDir(Assembly assembly)
        {
            if (assembly == null || assembly.IsDynamic || String.IsNullOrEmpty(assembly.Location))
            {
                return null;
            }
            string dir = Path.GetDirectoryName(assembly.Location);
            return String.IsNullOrEmpty(dir) ? null : Path.TrimEndingDirectorySeparator(dir);
        }
    }
}
