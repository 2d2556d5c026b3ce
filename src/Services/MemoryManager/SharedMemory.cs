using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.Services.MemoryManager;

namespace Zentevik.EvvaVex.Private.Base.Services.MemoryManager
{
    /// <summary>
    /// A block of system shared memory under a system-wide label: a named memory map on Windows, a
    /// file of that name in /dev/shm (the POSIX shared memory folder) elsewhere, mapped for the life
    /// of the block and removed by Destroy, or when the process exits (its finalizers do not run then).
    /// </summary>
    internal sealed class SharedMemory : MemoryBlock, ISharedMemory
    {
        /// <summary>Folder of POSIX shared memory objects.</summary>
        private const string PosixSharedMemoryFolder = "/dev/shm";

        /// <summary>Files in the shared memory folder of blocks not yet freed, removed at process exit.</summary>
        private static readonly HashSet<string> liveFiles = CreateLiveFiles();

        private readonly object lockObject = new object();
        private readonly string label;
        private string filePath;
        private readonly long size;
        private MemoryMappedFile map;
        private MemoryMappedViewAccessor view;
        private IntPtr address;
        private int useCount;
        private MemoryStatus memoryStatus = MemoryStatus.New;

        /// <summary>Creates and maps the block; its size is already charged to budget.</summary>
        internal SharedMemory(MemoryBudget budget, string label, long size)
            : base(budget, size)
        {
            this.label = label;
            this.size = size;
            // A map cannot be empty, so an empty block still maps one byte.
            long capacity = Math.Max(1, size);
            try
            {
                if (OperatingSystem.IsWindows())
                {
                    map = MemoryMappedFile.CreateNew(label, capacity, MemoryMappedFileAccess.ReadWrite);
                }
                else
                {
                    string folder = Directory.Exists(PosixSharedMemoryFolder) ? PosixSharedMemoryFolder : Path.GetTempPath();
                    // The file disappears when the map closes, so other processes see the label only
                    // while the block lives.
                    filePath = Path.Combine(folder, label);
                    FileStream file = new FileStream(filePath, FileMode.CreateNew, FileAccess.ReadWrite,
                                                     FileShare.ReadWrite, 4096, FileOptions.DeleteOnClose);
                    lock (liveFiles)
                    {
                        liveFiles.Add(filePath);
                    }
                    try
                    {
                        file.SetLength(capacity);
                        map = MemoryMappedFile.CreateFromFile(file, null, capacity, MemoryMappedFileAccess.ReadWrite,
                                                              HandleInheritability.None, false);
                    }
                    catch
                    {
                        file.Dispose();
                        throw;
                    }
                }
                view = map.CreateViewAccessor(0, capacity, MemoryMappedFileAccess.ReadWrite);
                unsafe
                {
                    byte* pointer = null;
                    view.SafeMemoryMappedViewHandle.AcquirePointer(ref pointer);
                    address = (IntPtr)(pointer + view.PointerOffset);
                }
            }
            catch (Exception e)
            {
                Free();
                ReturnToBudget();
                throw new FailException("Cannot create shared memory '" + label + "' of " + size + " bytes", e);
            }
        }

        /// <summary>The block's address; each call must be matched by ReleaseAddress.</summary>
        public IntPtr ObtainAddress()
        {
            lock (lockObject)
            {
                if (map == null)
                {
                    throw new FailException("Shared memory '" + label + "' is destroyed");
                }
                useCount++;
                return address;
            }
        }

        /// <summary>Ends one use of the address; extra releases are ignored.</summary>
        public void ReleaseAddress()
        {
            lock (lockObject)
            {
                if (useCount > 0)
                {
                    useCount--;
                }
            }
        }

        /// <summary>Unmaps the block, removes its label and gives its bytes back to the budget.</summary>
        public void Destroy()
        {
            lock (lockObject)
            {
                Free();
                useCount = 0;
            }
            ReturnToBudget();
        }

        /// <summary>The system-wide name of the block.</summary>
        public string Label
        {
            get { return label; }
        }

        /// <summary>Size of the block in bytes.</summary>
        public long Size
        {
            get { return size; }
        }

        /// <summary>The block's status, as its owner sets it.</summary>
        public MemoryStatus MemoryStatus
        {
            get
            {
                lock (lockObject)
                {
                    return memoryStatus;
                }
            }
            set
            {
                lock (lockObject)
                {
                    memoryStatus = value;
                }
            }
        }

        /// <summary>Unmaps a block that was never destroyed.</summary>
        protected override void FreeWhenCollected()
        {
            Free();
        }

        private void Free()
        {
            try
            {
                if (view != null)
                {
                    if (address != IntPtr.Zero)
                    {
                        view.SafeMemoryMappedViewHandle.ReleasePointer();
                    }
                    view.Dispose();
                }
                if (map != null)
                {
                    map.Dispose();
                }
            }
            catch (ObjectDisposedException)
            {
                // Already freed by the finalizer of the handle.
            }
            finally
            {
                view = null;
                map = null;
                address = IntPtr.Zero;
                if (filePath != null)
                {
                    lock (liveFiles)
                    {
                        liveFiles.Remove(filePath);
                    }
                }
            }
        }

        private static HashSet<string> CreateLiveFiles()
        {
            HashSet<string> files = new HashSet<string>(StringComparer.Ordinal);
            AppDomain.CurrentDomain.ProcessExit += (sender, args) =>
            {
                lock (files)
                {
                    foreach (string path in files)
                    {
                        try
                        {
                            File.Delete(path);
                        }
                        catch (IOException)
                        {
                        }
                        catch (UnauthorizedAccessException)
                        {
                        }
                    }
                    files.Clear();
                }
            };
            return files;
        }
    }
}
