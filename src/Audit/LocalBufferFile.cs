/*
 * Performs buffer-file I/O behind SafeFileHandle values. OpenLocalBufferFile opens a FileStream
 * and stores it in a static dictionary keyed by its handle, and the read, write, flush and close
 * methods look the stream up again from that handle. Every method locks on the type, so calls from
 * the writer and reader threads are serialized. New file names come from the Win32 GetTempFileName
 * call, and its errors become IOException.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using System.Collections.Generic;
using Microsoft.Win32.SafeHandles;
using System.Runtime.ConstrainedExecution;

namespace Zentevik.EvvaVex.Private.Base.Audit
{
    public class LocalBufferFile
    {
        /// <summary>
        /// Win32 import with ANSI strings. With uniqueFlag 0 it creates an empty file with a unique
        /// name and returns 0 on failure.
        /// </summary>
        [DllImport("Kernel32",
         CharSet = CharSet.Ansi,
         EntryPoint = "GetTempFileName")]
        public static extern int GetTempFileName(
           [MarshalAs(UnmanagedType.LPStr)]
      string path,
           [MarshalAs(UnmanagedType.LPStr)]
      string prefix,
           [MarshalAs(UnmanagedType.U4)]
      int uniqueFlag,
           [MarshalAs(UnmanagedType.LPStr)]
      System.Text.StringBuilder newFileName);

        [DllImport("Kernel32", EntryPoint = "GetLastError")]
        private static extern int GetLastError();

        /// <summary>
        /// Native helper whose returned text becomes the IOException message when GetTempFileName
        /// fails.
        /// </summary>
        [DllImport("fileDeviceAccessorImpl",
            CharSet = CharSet.Ansi,
            EntryPoint = "FormErrorMessage")]
        [return: MarshalAs(UnmanagedType.LPStr)]
        private static extern string FormErrorMessage(long errorCode);
        /// <summary>
        /// Keeps each FileStream reachable while only its handle is passed around. Entries are
        /// added on open and removed on close.
        /// </summary>
        private static Dictionary<SafeHandle, FileStream> filePreserver;

        static LocalBufferFile()
        {
            try
            {
                filePreserver = new Dictionary<SafeHandle, FileStream>();
            }
            catch (Exception x)
            {
                Console.WriteLine(x.StackTrace);
            }
        }

        public static SafeFileHandle OpenLocalBufferFile(string filePath)
        {
            lock (typeof(LocalBufferFile))
            {
                // FileShare.None stops any second open of the same path while this one is held.
                // OpenOrCreate turns a missing path into a new empty file.
                FileStream stream = File.Open(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                SafeFileHandle hand = stream.SafeFileHandle;
                filePreserver[hand] = stream;
                return hand;
            }

        }

        /// <summary>
        /// Reads one byte at a time until '\n' or the end of the stream, dropping every '\r'. The
        /// stream position advances, so successive calls return successive lines. Returns null when
        /// no bytes were collected, which covers both the end of the file and an empty line. Stream
        /// exceptions are rethrown as IOException.
        /// </summary>
        public static byte[] ReadLine(SafeHandle fileHandle)
        {
            lock (typeof(LocalBufferFile))
            {
                FileStream presever = null;
                filePreserver.TryGetValue(fileHandle, out presever);
                int pointer = 1024;
                int count = 0;
                byte[] buf = new byte[1];
                byte[] linebuf = new byte[pointer];
                while (true)
                {
                    // The buffer grows by doubling when full: 1024 bytes become 2048 and then
                    // 4096, and the collected bytes are copied across each time.
                    if (count == pointer)
                    {
                        pointer *= 2;
                        byte[] exbuf = linebuf;
                        linebuf = new byte[pointer];
                        Array.Copy(exbuf, 0, linebuf, 0, count);
                    }
                    int readLength = -1;
                    try
                    {
                        readLength = presever.Read(buf, 0, 1);
                    }
                    catch (Exception e)
                    {
                        throw new IOException(e.Message, e);
                    }
                    if (readLength == 0 || buf[0] == '\n') break;
                    if (buf[0] != '\r')
                    {
                        linebuf[count++] = buf[0];
                    }
                }
                byte[] retBuf = null;
                if (count > 0)
                {
                    retBuf = new byte[count];
                    Array.Copy(linebuf, 0, retBuf, 0, count);
                }
                return retBuf;
            }
        }

        /// <summary>
        /// Encodes the text as UTF-8 and writes it without flushing. The caller supplies the line
        /// terminator.
        /// </summary>
        public static void WriteLine(SafeHandle inFileHandle, string text)
        {
            lock (typeof(LocalBufferFile))
            {
                FileStream presever = null;
                filePreserver.TryGetValue(inFileHandle, out presever);
                System.Text.UTF8Encoding encodingScheme = new System.Text.UTF8Encoding();
                byte[] lineStream = encodingScheme.GetBytes(text);
                int length = lineStream.Length;
                try
                {
                    presever.Write(lineStream, 0, length);
                }
                catch (Exception e)
                {
                    throw new IOException(e.Message, e);
                }
                lineStream = null;
            }
        }

        /// <summary>
        /// A handle with no dictionary entry is ignored.
        /// </summary>
        public static void FlushLocalBufferFile(SafeHandle fileHandle)
        {
            lock (typeof(LocalBufferFile))
            {
                FileStream presever = null;
                filePreserver.TryGetValue(fileHandle, out presever);
                try
                {
                    if (presever != null)
                    {
                        presever.Flush();
                    }
                }
                catch (Exception e)
                {
                    throw new IOException(e.Message, e);
                }
            }
        }

        /// <summary>
        /// Removes the dictionary entry first, then flushes and closes the stream and closes the
        /// handle, so callers' IsClosed checks see true. A handle with no entry is only removed
        /// from the map; nothing is closed.
        /// </summary>
        public static void CloseLocalBufferFile(SafeHandle fileHandle)
        {
            lock (typeof(LocalBufferFile))
            {
                FileStream presever = null;
                filePreserver.TryGetValue(fileHandle, out presever);
                filePreserver.Remove(fileHandle);
                try
                {
                    if (presever != null)
                    {
                        presever.Flush();
                        presever.Close();
                        fileHandle.Close();
                        fileHandle.SetHandleAsInvalid();
                    }
                }
                catch (Exception e)
                {
                    throw new IOException(e.Message, e);
                }
            }
        }

        /// <summary>
        /// Returns the full path of a new empty file in dirPath with the prefix "LB_". The system
        /// reserves the name, so two callers never get the same file. The builder capacity is
        /// dirPath's length plus 14.
        /// </summary>
        public static string GetLocalBufferFileName(string dirPath)
        {
            lock (typeof(LocalBufferFile))
            {

                int fileNameLength = dirPath.Length;
                fileNameLength += 14;
                System.Text.StringBuilder fileName = new System.Text.StringBuilder(fileNameLength);
                int uniqueFlag = 0;
                int result = GetTempFileName(dirPath, "LB_", uniqueFlag, fileName);
                if (result == 0)
                {
                    long errorCode = GetLastError();
                    throw new IOException(FormErrorMessage(errorCode));
                }
                return fileName.ToString();
            }
        }

    }
}
