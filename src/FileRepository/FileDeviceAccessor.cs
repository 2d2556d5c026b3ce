using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;

using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

namespace Zentevik.EvvaVex.Private.Base.FileRepository
{
    /// <summary>Provides removable device access-related methods (load, eject, etc).</summary>
    public class FileDeviceAccessor
    {
        #region P/Invoke
        [DllImport("Zentevik.EvvaVex.Private.Connectivity.Native.FileDeviceAccessorImpl.dll")]
        private static extern bool AutoEjectDevice(IntPtr handle);
        [DllImport("Zentevik.EvvaVex.Private.Connectivity.Native.FileDeviceAccessorImpl.dll")]
        private static extern bool AutoLoadDevice(IntPtr handle);
        [DllImport("Zentevik.EvvaVex.Private.Connectivity.Native.FileDeviceAccessorImpl.dll")]
        private static extern bool CloseDevice(IntPtr handle);
        [DllImport("Zentevik.EvvaVex.Private.Connectivity.Native.FileDeviceAccessorImpl.dll", CharSet = CharSet.Auto)]
        private static extern long DiskCapacity([MarshalAs(UnmanagedType.LPStr)] string drive);
        [DllImport("Zentevik.EvvaVex.Private.Connectivity.Native.FileDeviceAccessorImpl.dll", CharSet = CharSet.Auto)]
        private static extern long DiskFree([MarshalAs(UnmanagedType.LPStr)] string drive);
        [DllImport("Zentevik.EvvaVex.Private.Connectivity.Native.FileDeviceAccessorImpl.dll")]
        private static extern bool DismountDevice(IntPtr handle);
        [DllImport("Zentevik.EvvaVex.Private.Connectivity.Native.FileDeviceAccessorImpl.dll", CharSet = CharSet.Auto)]
        private static extern bool DriveToPhysicalDiskString([MarshalAs(UnmanagedType.LPStr)] string drive, [MarshalAs(UnmanagedType.LPStr)] StringBuilder physicalDiskStr, long physicalDiskStrLen);
        [DllImport("Zentevik.EvvaVex.Private.Connectivity.Native.FileDeviceAccessorImpl.dll", CharSet = CharSet.Auto)]
        private static extern int FormatDeviceNative([MarshalAs(UnmanagedType.LPStr)] string driveRoot, [MarshalAs(UnmanagedType.LPStr)] string label, int FS, bool quickFormat, long clusterSize);
        [DllImport("Zentevik.EvvaVex.Private.Connectivity.Native.FileDeviceAccessorImpl.dll")]
        private static extern bool GetDeviceLabelNative([MarshalAs(UnmanagedType.LPStr)] string deviceName, [MarshalAs(UnmanagedType.LPStr)] StringBuilder label, int labelLength);
        [DllImport("Zentevik.EvvaVex.Private.Connectivity.Native.FileDeviceAccessorImpl.dll")]
        private static extern int GetDeviceType([MarshalAs(UnmanagedType.LPStr)] string drive);
        [DllImport("Zentevik.EvvaVex.Private.Connectivity.Native.FileDeviceAccessorImpl.dll")]
        private static extern bool IsDeviceEjectableNative([MarshalAs(UnmanagedType.LPStr)] string deviceName);
        [DllImport("Zentevik.EvvaVex.Private.Connectivity.Native.FileDeviceAccessorImpl.dll")]
        private static extern bool LockDevice(IntPtr handle);
        [DllImport("Zentevik.EvvaVex.Private.Connectivity.Native.FileDeviceAccessorImpl.dll")]
        private static extern IntPtr OpenDeviceAsFile([MarshalAs(UnmanagedType.LPStr)] string drive);
        [DllImport("Zentevik.EvvaVex.Private.Connectivity.Native.FileDeviceAccessorImpl.dll")]
        private static extern int PartitionDeviceNative([MarshalAs(UnmanagedType.LPStr)] string deviceName, int partition, byte partitionType, bool bootIndicator, long size, bool lastPartition);
        [DllImport("Zentevik.EvvaVex.Private.Connectivity.Native.FileDeviceAccessorImpl.dll")]
        private static extern bool PreventRemovalOfDevice(IntPtr handle, bool preventRemoval);

        //handling P/Invoke Errors
        [DllImport("Kernel32.dll")]
        private static extern long GetLastError();
        /// <summary>
        /// Form error message for code
        /// </summary>
        /// <param name="errorCode">error code</param>
        /// <returns>error message </returns>
        [DllImport("Zentevik.EvvaVex.Private.Connectivity.Native.FileDeviceAccessorImpl.dll"
        , CharSet = CharSet.Ansi) ]
        [return: MarshalAs(UnmanagedType.LPStr)]        
        private static extern string FormErrorMessage(long errorCode);
        #endregion

        #region Public Methods
        /// <summary>
        /// Indicates whether the media in the specified drive is removable.
        /// <param name="deviceName">the device name of the drive to hold the media being loaded</param>        
        /// </summary>        
        public static bool IsDeviceEjectable(string deviceName)
        {
            CheckDeviceName(deviceName);
            return IsDeviceEjectableNative(deviceName);
        }
        
        /// <summary>
        /// Ejects the media in the specified drive.
        /// Media must be removable.
        /// <param name="deviceName">The device name of the drive whose media is being ejected</param>        
        /// </summary>        
        public static void EjectDevice(string deviceName)
        {
            CheckDeviceName(deviceName);
            DeviceEjectUneject( deviceName, true);
        }
        
        /// <summary>
        /// Closes the specified drive door, allowing the operating system to
        /// sense and mount media that has been inserted.
        /// <param name="deviceName">The device name of the drive where the media is being loaded.</param>        
        /// </summary>        
        public static void MediaLoad(string deviceName)
        {
            CheckDeviceName(deviceName);
            DeviceEjectUneject( deviceName, false);
        }
        

        #endregion
        
        #region Public API
        
        /// <summary>Indicates free space on device</summary>
        public static long GetFreeDeviceSpace(string deviceName)
        {
            CheckDeviceName(deviceName);

            long retVal = DiskFree(deviceName);
            // The native call reports failure as -1, and the cause is then read through
            // GetLastError before any other call can overwrite it.
            if(retVal == - 1)
            {   
                long errorCode = GetLastError();
                string errorMessage = "Could not get free space on Device <" + deviceName + "> Additional error:"
                                      + FormErrorMessage(errorCode);
                Log.LogNonRecoverableError(LogEvent.mediaAccess, errorMessage);
                throw new IOException(errorMessage);
            }
            Log.LogDebug(LogEvent.mediaAccess, "Total Device Space:" + retVal.ToString());
            return retVal;
        }
        
        /// <summary>Indicates total space on device</summary>
        public static long GetTotalDeviceSpace(string deviceName)
        {
            CheckDeviceName(deviceName);

            long retVal = DiskCapacity(deviceName);
            // The same -1 failure convention as DiskFree applies; the failure message names free
            // space even though this reads total capacity.
            if(retVal == - 1)
            {   
                long errorCode = GetLastError();
                string errorMessage = "Could not get free space on Device <" + deviceName + "> Additional error:"
                                      + FormErrorMessage(errorCode);
                Log.LogNonRecoverableError(LogEvent.mediaAccess, errorMessage);
                throw new IOException(errorMessage);
            }

            // The log text says "Total Device Space" in both space methods.
            Log.LogDebug(LogEvent.mediaAccess, "Total Device Space:" + retVal.ToString());
            return retVal;
        }
        
        /// <summary>
        /// Recreates the partition table of the given physical drive including disk signature and 
        /// known partitions that may be on the drive. On most systems, the first partition is created at the 
        /// sector that begins 32,256 bytes from the beginning of the physical drive. This function figures out 
        /// the proper geometry and forces the Win32 partitioning manager (FDisk) to use those.
        /// <param name="deviceName">the name of the device to partition</param>        
        /// </summary>        

        public static void DiskPartition(string deviceName)
        {
            Log.LogDebug(LogEvent.mediaAccess, "Partitioning device <" + deviceName + ">");

            CheckDeviceName(deviceName);

            // Only the first character is used as the drive, so "E:\" and "E" both resolve to
            // drive E; the name is never checked to be a letter.
            string drive = deviceName.Substring(0,1);
            int deviceType = GetDeviceType(drive);
            // Only removable and fixed drives may be partitioned; floppy drives, which formatting
            // accepts, are refused here.
            if((deviceType != (int)Device.REMOVABLE) && (deviceType != (int)Device.FIXED))
            {
                string errorMessage = "The drive <" + drive + "> can not be partitioned.";
                Log.LogNonRecoverableError(LogEvent.mediaAccess, errorMessage);
                throw new IOException(errorMessage);
            }
            
            int driveLength = 260;
            StringBuilder driveString = new StringBuilder(driveLength);
            // The StringBuilder allocated above is filled in place, and one character is held
            // back from the 260 passed, leaving room for the terminator.
            bool result = DriveToPhysicalDiskString(drive, driveString, driveLength-1);
            if (result != true)
            {
                long errorCode = GetLastError();
                string errorMessage = "Cannot get physical device number for specified device <" + drive + ">, can not be partitioned."
                                      + " Additional error:"
                                      + FormErrorMessage(errorCode);
                Log.LogNonRecoverableError(LogEvent.mediaAccess, errorMessage);
                throw new IOException(errorMessage);
            }

            // The partition is requested as number 0, type byte 6, not bootable, 2147483648 bytes
            // (2 GiB) long and marked as the last partition; any nonzero return is treated as
            // failure.
            if(PartitionDeviceNative(driveString.ToString(), 0, 6, false, 2147483648L, true) != 0)
            {
                string errorMessage = "Could not Partition the drive <" + drive + ">";
                Log.LogNonRecoverableError(LogEvent.mediaAccess, errorMessage);
                throw new IOException(errorMessage);
            }
        }

        /// <summary>Formats a drive with FDD, FAT12, FAT16/32 or NTFS file system.</summary>
        /// <param name="deviceName">Name of the device to be formatted.</param>
        /// <param name="label">Volume label of the formatted volume, default value is NewVolume</param>        
        public static void DiskFormat(string deviceName, string label)
        {
            string volLabel = null;

            CheckDeviceName(deviceName);

            // A null label becomes "NewVolume", but an empty string is passed through unchanged.
            if(label == null)
            {
                volLabel = "NewVolume";
            }
            else
            {
                volLabel = label;
            }

            string driveRoot = deviceName.Substring(0,1);
            int deviceType = GetDeviceType(driveRoot);
            // Removable, floppy and fixed drives are formatted; any other type returned by
            // GetDeviceType is refused before any native format call.
            switch(deviceType)
            {
                case (int)Device.REMOVABLE:
                case (int)Device.FLOPPY:
                    Log.LogDebug(LogEvent.mediaAccess, "Formatting removable drive <" + deviceName + ">");
                    break;
                case (int)Device.FIXED:
                    Log.LogDebug(LogEvent.mediaAccess, "Formatting fixed drive <" + deviceName + ">");
                    break;
                default:
                    string errorMessage = "Specified type drive <" + deviceName + "> cannot be formatted.";
                    Log.LogNonRecoverableError(LogEvent.mediaAccess, errorMessage);
                    throw new IOException(errorMessage);
            }
            
            // Zero is passed as the file system code, and cluster size 0 is passed below, leaving
            // both choices to the native formatter; quick format is always off.
            int FS = 0;

            if(FormatDeviceNative(driveRoot, volLabel, FS, false, 0) != 0)
            {
                long errorCode = GetLastError();
                string errorMessage = "Could not format Drive <" + deviceName + ">" + FormErrorMessage(errorCode);
                Log.LogNonRecoverableError(LogEvent.mediaAccess, errorMessage);
                throw new IOException(errorMessage);
            }
        }

        /// <summary>
        ///	Given the root of a drive this will give you the label of the media it contains
        ///.
        /// </summary>
        /// <param name="deviceName">string containing the drive letter root, i.e: C out of c:\</param>
        /// <returns>string containing the volume label of the drive</returns>        
        public static string GetVolumeLabel(string deviceName)
        {
            CheckDeviceName(deviceName);

            // The label buffer holds 500 characters, and the same length is passed so the native
            // side knows the limit.
            StringBuilder label = new StringBuilder(500);
            if(GetDeviceLabelNative(deviceName, label, 500) == false)
            {
                long errorCode = GetLastError();
                string errorMessage = "Could get Volume name from Drive <" + deviceName + ">" + FormErrorMessage(errorCode);
                Log.LogNonRecoverableError(LogEvent.mediaAccess, errorMessage);
                throw new IOException(errorMessage);
            }

            Log.LogDebug(LogEvent.mediaAccess, label.ToString());
            return label.ToString();
        }
        
        #endregion
        
        #region Internal Methods
        /// <summary>
        /// Ejects or loads the media in the specified drive.
        /// Media must be removable to be ejected or loaded.
        /// <param name="deviceName">The device name of the drive whose media is being ejected.</param>        
        /// <param name="doEject">If true eject else Load the media</param>        
        /// </summary>        
        private static void DeviceEjectUneject(string deviceName, bool doEject)
        {
            // A handle of -1 means the device could not be opened, and no other native call is
            // attempted.
            IntPtr handle = OpenDeviceAsFile( deviceName);
            if(handle.ToInt64() == -1)
            {
                string errorMessage = "Could not open Device <" + deviceName + ">";
                Log.LogNonRecoverableError(LogEvent.mediaAccess, errorMessage);
                throw new IOException(errorMessage);
            }
            
            StringBuilder sbInformation = new StringBuilder();
            sbInformation.Append("Device <" + deviceName + "> ");
            // Eject runs in a fixed order: lock, dismount, allow removal, then eject. The physical
            // eject is tried only once the volume is dismounted, so a failed lock or dismount
            // leaves the media in place.
            bool ejectFailed = false;
            if(doEject == true)
            {
                if(LockDevice( handle) == true)
                {
                    if(DismountDevice( handle) == true)
                    {
                        bool result = PreventRemovalOfDevice( handle, false);
                        // If allowing removal fails, the eject is skipped through
                        // short-circuiting, but the volume stays dismounted, so the message still
                        // says the media can be removed.
                        result = result && AutoEjectDevice( handle);
                        sbInformation.Append(result ? "Successfully ejected" : "is dismounted, Media can be removed safely");
                    }
                    else
                    {
                        // A failed lock or dismount is thrown once the handle is closed; a failed
                        // load only feeds the debug message.
                        long errorCode = GetLastError();
                        sbInformation.Append("could not be Ejected. Additional Error:" + FormErrorMessage(errorCode));
                        ejectFailed = true;
                    }
                }
                else
                {
                    long errorCode = GetLastError();
                    sbInformation.Append("could not be Ejected. Additional Error:" + FormErrorMessage(errorCode));
                    ejectFailed = true;
                }
            }
            else // just load
            {
                sbInformation.Append(AutoLoadDevice( handle) ? "Auto load was successful..." : "Could not load the media");
            }
            Log.LogDebug(LogEvent.mediaAccess, sbInformation.ToString());

            // The handle is closed on every path that reaches this point, after the outcome is
            // logged; only a failed close throws.
            if(CloseDevice(handle) == false)
            {
                long errorCode = GetLastError();
                string errorMessage = "Could not Close the Device <" + deviceName + "> Additional error:"
                                      + FormErrorMessage(errorCode);
                Log.LogNonRecoverableError(LogEvent.mediaAccess, errorMessage);
                throw new IOException(errorMessage);
            }
            if(ejectFailed)
            {
                Log.LogNonRecoverableError(LogEvent.mediaAccess, sbInformation.ToString());
                throw new IOException(sbInformation.ToString());
            }
        }

        private static void CheckDeviceName(string deviceName)
        {
            // A null or empty name is the only thing checked; it is logged as user-recoverable and
            // thrown as IOException, unlike the native failures, which are logged as
            // non-recoverable.
            if ((deviceName == null) || (deviceName.Length <= 0))
            {
                string message = "Invalid Device Name: " + deviceName;
                Log.LogUserRecoverableError(LogEvent.mediaAccess, message);
                throw new IOException(message);
            }
        }
        #endregion

    }
}
