/*
 * Stand-in for the product's file device accessor library
 * (Zentevik.EvvaVex.Private.Connectivity.Native.FileDeviceAccessorImpl.dll, also named
 * fileDeviceAccessorImpl), for Linux. Disk capacity and free space come from the real file
 * system (statvfs); a device is opened as a plain file descriptor; device types follow the
 * Device enum (3 = fixed); nothing on this machine is ejectable, so eject, load, dismount,
 * partitioning and formatting are refused. The build copies it under the file names the
 * DllImports use. Win32 BOOL results are ints.
 */
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <sys/stat.h>
#include <sys/statvfs.h>
#include <unistd.h>

#define DEVICE_UNKNOWN 0
#define DEVICE_FIXED 3

/* Total bytes of the file system holding the path; -1 when it cannot be read. */
int64_t DiskCapacity(const char *drive)
{
    struct statvfs fs;
    if (statvfs(drive, &fs) != 0) {
        return -1;
    }
    return (int64_t) fs.f_blocks * (int64_t) fs.f_frsize;
}

/* Bytes available to the process on the file system holding the path; -1 when it cannot be read. */
int64_t DiskFree(const char *drive)
{
    struct statvfs fs;
    if (statvfs(drive, &fs) != 0) {
        return -1;
    }
    return (int64_t) fs.f_bavail * (int64_t) fs.f_frsize;
}

/* The text of an error code (an errno value), malloc'ed; the caller's marshaller frees it. */
char *FormErrorMessage(int64_t errorCode)
{
    return strdup(strerror((int) errorCode));
}

/* Fixed for a path that exists, unknown otherwise. */
int GetDeviceType(const char *drive)
{
    struct stat st;
    return stat(drive, &st) == 0 ? DEVICE_FIXED : DEVICE_UNKNOWN;
}

int IsDeviceEjectableNative(const char *deviceName)
{
    return 0;
}

/* An empty label for a path that exists. */
int GetDeviceLabelNative(const char *deviceName, char *label, int labelLength)
{
    struct stat st;
    if (stat(deviceName, &st) != 0 || labelLength < 1) {
        return 0;
    }
    label[0] = '\0';
    return 1;
}

/* A read-only file descriptor as the handle, -1 when the path cannot be opened. */
intptr_t OpenDeviceAsFile(const char *drive)
{
    return open(drive, O_RDONLY);
}

int CloseDevice(intptr_t handle)
{
    return close((int) handle) == 0;
}

/* An exclusive lock on the open descriptor. */
int LockDevice(intptr_t handle)
{
    return flock((int) handle, LOCK_EX | LOCK_NB) == 0;
}

int DismountDevice(intptr_t handle)
{
    return 0;
}

int PreventRemovalOfDevice(intptr_t handle, int preventRemoval)
{
    return 0;
}

int AutoEjectDevice(intptr_t handle)
{
    return 0;
}

int AutoLoadDevice(intptr_t handle)
{
    return 0;
}

int DriveToPhysicalDiskString(const char *drive, char *physicalDiskStr, int64_t physicalDiskStrLen)
{
    physicalDiskStr[0] = '\0';
    return 0;
}

int PartitionDeviceNative(const char *deviceName, int partition, unsigned char partitionType,
                          int bootIndicator, int64_t size, int lastPartition)
{
    return -1;
}

int FormatDeviceNative(const char *driveRoot, const char *label, int fileSystem, int quickFormat,
                       int64_t clusterSize)
{
    return -1;
}
