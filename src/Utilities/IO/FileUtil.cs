using System;
using System.IO;

namespace Zentevik.EvvaVex.Private.Base.Utilities.IO
{
  /// <summary>
  /// File helpers for writers of side files.
  /// </summary>
  public static class FileUtil
  {
    /// <summary>
    /// A new or emptied file opened for writing, which other readers and writers may share
    /// (and delete); its folder is created when missing. Null when the file cannot be opened.
    /// </summary>
    public static FileStream GetFullAccessStreamForWrite(string fileName)
    {
      try
      {
        string folder = Path.GetDirectoryName(Path.GetFullPath(fileName));
        if (!string.IsNullOrEmpty(folder))
        {
          Directory.CreateDirectory(folder);
        }
        return new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
      }
      catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
      {
        return null;
      }
    }
  }
}
