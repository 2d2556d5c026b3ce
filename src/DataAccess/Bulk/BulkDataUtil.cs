/*
 * Copies bulk data between objects that expose different sets of access and put interfaces,
 * choosing one transfer path from the interfaces each side implements. BulkDataCopyTo can first
 * swap both sides for native-format views. It then picks a target path in a fixed priority order
 * and hands the work to a BulkDataCopyToMemory overload (array or raw-pointer target) or to a
 * stream copy, each of which picks its own source path. Every copy ends in a CopyHelper overload
 * built on Buffer.BlockCopy, Marshal.Copy or RtlMoveMemory. Static mask fields read once at type
 * initialization can switch single paths off, and every failure is logged and raised as
 * FailException through Failure.
 */
using System.Text;

using Zentevik.EvvaVex.Private.Base.Utilities.BootStrapping;
using Zentevik.EvvaVex.Private.Base.Utilities.Collections;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using System;
using System.Runtime.InteropServices;
using System.Security;
using Logging = Zentevik.EvvaVex.Private.Base.Utilities.Logging;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.Bulk
{
    /// <summary>
    /// Copy and access utilities for bulk data
    /// </summary>
    public static partial class BulkDataUtil
    {
        /// <summary>
        /// Handle passed to the Wall.GetInt and Wall.GetBoolean calls below; as static field
        /// initializers they run once, when the class is first initialized.
        /// </summary>
        private readonly static Wall myWall = Wall.RootGetWall("BulkDataUtil");
        /// <summary>
        /// Size in bytes of the scratch buffer used for chunked copies into a pointer target; with
        /// 32768, a 70000-byte random-access source is fetched as 32768 + 32768 + 4464 bytes.
        /// </summary>
        private static int bulkDataChunkSize = Wall.GetInt(myWall, "bulkDataChunkSize", 32768);
        /// <summary>
        /// Bit set over SelectSourceMask: a source path is tried only when its bit is set here.
        /// With 0x7FFFFFFF every bit the enum uses is set, so all paths are open; clearing 0x1
        /// makes IBulkDataMemory sources fall through to the next interface they implement.
        /// </summary>
        private static int selectSourceBulkMask = Wall.GetInt(myWall, "selectSourceBulkMask", 0x7FFFFFFF);
        /// <summary>
        /// Same idea as the source mask, tested against SelectTargetMask in BulkDataCopyTo; a
        /// cleared bit skips that target path in favour of the later branches.
        /// </summary>
        private static int selectTargetBulkMask = Wall.GetInt(myWall, "selectTargetBulkMask", 0x7FFFFFFF);
        /// <summary>
        /// Global switch for format negotiation: when false, a caller's request to negotiate in
        /// BulkDataCopyTo is ignored.
        /// </summary>
        private static bool allowBulkFormatNegotiate = Wall.GetBoolean(myWall, "allowBulkFormatNegotiate", true);

        /// <summary>
        /// enum Bitmask to disable selecting different bulk copy methods
        /// </summary>
        private enum SelectSourceMask
        {
            /// <summary>
            /// Each member is a single bit tested against selectSourceBulkMask; the names match the
            /// gated interfaces only loosely, e.g. BulkDataReferenceMemoryUnsafe gates
            /// IBulkDataRandomAccessUnsafe and BulkDataReferenceShared gates
            /// IBulkDataProcessSharedAccess. A zero value would make every test fail.
            /// </summary>
            unknown = 0,
            BulkDataReferenceMemory = 0x1,
            BulkDataReferenceShared = 0x2,
            BulkDataReferenceRandomAccess = 0x4,
            BulkDataReferenceAccess = 0x8,
            BulkDataStreamAccess = 0x10,
            BulkDataReferenceSharedUnsafe = 0x20,
            BulkDataReferenceProcessSharedUnsafe = 0x40,
            BulkDataReferenceMemoryUnsafe = 0x80,
            BulkDataReferenceAccessUnsafe = 0x100,
            BulkDataStreamAccessBufferAccessUnsafe = 0x200
        };

        /// <summary>
        /// Bitmask to disable selecting different bulk copy methods
        /// </summary>
        private enum SelectTargetMask
        {
            /// <summary>
            /// Bits tested against selectTargetBulkMask in BulkDataCopyTo; BulkDataReferenceShared
            /// gates IBulkDataProcessSharedPut and BulkDataReferenceSharedUnsafe gates
            /// IBulkDataSystemSharedPutUnsafe.
            /// </summary>
            unknown = 0,
            BulkDataReferenceMemory = 0x1,
            BulkDataReferenceShared = 0x2,
            BulkDataReferenceSharedUnsafe = 0x4,
            BulkDataReferenceProcessSharedUnsafe = 0x8,
            BulkDataStreamShared = 0x10,
            BulkDataStreamSharedUnsafe = 0x40
        };

        /// <summary>
        /// Low level memory move (usually defined external "for speed", but .net 1.1 has Buffer.BlockCopy and for .net 2 probably
        /// More effective implementations exists)
        /// </summary>
        [SuppressUnmanagedCodeSecurityAttribute()]
        [DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory", CharSet = CharSet.Ansi)]
        private static extern unsafe void MoveMemory(
             void* target,
             void* source,
             int nrBytesToCopy);

        /// <summary>
        /// Logs the message as a non-recoverable error and then throws FailException, so it never
        /// returns normally; callers that assign cnt = -1 after it do so only to satisfy definite
        /// assignment.
        /// </summary>
        private static void Failure(string why)
        {
            string msg = "BulkDataUtil: " + why;
            // Log.LogFault has own filter flags, do not use Log.LogFault here
            Logging.Log.LogNonRecoverableError(LogEvent.unknown, msg);
            throw new FailException(msg);
        }

        /// <summary>
        /// Copy bulk from a bulkDataIn to bulkdataOut
        /// The simple first alternative to copy just gets the target to supply the source with a buffer to copy to.
        /// </summary>
        public static IBulkData BulkDataCopyTo(IBulkData source, IBulkData target, bool tryNegotiateForSourceNativeFormat)
        {
            // Set when both sides were replaced by native-format views; the plain memory-target
            // branch is then skipped even if the new target implements IBulkDataMemory.
            bool negotiated = false;
            if (tryNegotiateForSourceNativeFormat && allowBulkFormatNegotiate)
            {
                // Both parameters may be replaced here, so every later check, including the sizes
                // read next, applies to the negotiated objects rather than to the caller's.
                negotiated = NegotiateBulkFormats(ref source, ref target);
            }

            long sourceLength = source.Size;
            long targetLength = target.Size;
            // Direct-buffer targets need a known source size that fits: 100 bytes into a 4096-byte
            // target passes, while a source of 0 or a negative size, or 5000 bytes into 4096,
            // leaves only the stream targets.
            bool lengthsKnown = sourceLength > 0 && targetLength > 0 && sourceLength <= targetLength;

            // -1 survives only when a branch fails before assigning, and every such branch throws,
            // so the final comparison always sees a real count.
            long copiedBytes = -1; // All these method will either copy all the source bytes or throw an exception.
            // WhatInterfaces runs sixteen type checks, so the message is built only when the event
            // is enabled.
            if (LogEvent.bulkDataCopy.isOn)
            {
                Logging.Log.LogInfo(LogEvent.bulkDataCopy, "Start BulkData copy: [" + sourceLength + "] " +
                    WhatInterfaces(source) + " --> [" + targetLength + "] " + WhatInterfaces(target));
            }
            // Target paths are tried in a fixed order: plain memory, process-shared put,
            // system-shared unsafe put, process-shared unsafe put, stream put, unsafe stream put.
            // The first one whose mask bit is set and whose interface matches wins, even if later
            // ones match too.
            if (lengthsKnown && !negotiated && (selectTargetBulkMask & (int)SelectTargetMask.BulkDataReferenceMemory) != 0 &&
                target is IBulkDataMemory)
            {
                // The source bytes are written straight into the target's own array, so no fix,
                // release or abort call follows on this path.
                byte[] targetByRef = ((IBulkDataMemory)target).BulkDataByReference;
                copiedBytes = BulkDataCopyToMemory(source, targetByRef);
            }
            else if (lengthsKnown && (selectTargetBulkMask & (int)SelectTargetMask.BulkDataReferenceShared) != 0 &&
                target is IBulkDataProcessSharedPut)
            {
                IBulkDataProcessSharedPut sharedTarget = (IBulkDataProcessSharedPut)target;
                // Stays false until Fix has succeeded, so the finally block aborts the shared put
                // on a short copy and on any exception from the copy or from Fix itself.
                bool succesfullCopied = false;
                try
                {
                    byte[] targetByRef = sharedTarget.ProcessSharedBulkPutRef;
                    copiedBytes = BulkDataCopyToMemory(source, targetByRef);
                    // A copy shorter than the source size leaves the flag false and the put
                    // aborted; the mismatch is then reported by Failure at the end of the method.
                    if (copiedBytes == sourceLength)
                    {
                        // This is needed for BulkDataWindow to expand (ActualSizeProcessShared)
                        if (copiedBytes < targetLength)
                        {
                            // Example: a 100-byte source in a 4096-byte put buffer records an
                            // actual size of 100 before the put is fixed; equal sizes leave the
                            // target's size unchanged.
                            sharedTarget.ActualSizeProcessShared = copiedBytes;
                        }
                        // Fix commits the put before the reference is released; the flag is set
                        // only after it, so a throwing Fix still triggers the abort.
                        sharedTarget.FixProcessShared();
                        succesfullCopied = true;
                        // Release runs only for targets that also implement the access interface,
                        // and only after success.
                        if (sharedTarget is IBulkDataProcessSharedAccess)
                        {
                            ((IBulkDataProcessSharedAccess)sharedTarget).ReleaseProcessSharedBulkRef();
                        }
                    }
                    // Else let the finally handle aborting the bulkpart.
                }
                finally
                {
                    if (!succesfullCopied)
                    {
                        sharedTarget.AbortProcessShared();
                    }
                }
            }
            else if (lengthsKnown && (selectTargetBulkMask & (int)SelectTargetMask.BulkDataReferenceSharedUnsafe) != 0 &&
                  target is IBulkDataSystemSharedPutUnsafe)
            {
                // Same commit-or-abort pattern as the process-shared branch, but the target hands
                // out an unmanaged pointer; lengthsKnown is the only size guarantee for what is
                // written through it.
                IBulkDataSystemSharedPutUnsafe unsafeTarget = (IBulkDataSystemSharedPutUnsafe)target;
                bool succesfullCopied = false;
                try
                {
                    IntPtr targetByRef = unsafeTarget.SystemSharedUnsafeBulkPutRef;
                    copiedBytes = BulkDataCopyToMemory(source, targetByRef);
                    if (copiedBytes == sourceLength)
                    {
                        // This is needed for BulkDataWindow to expand (ActualSizeSystemSharedUnsafe)
                        if (copiedBytes < targetLength)
                        {
                            unsafeTarget.ActualSizeSystemSharedUnsafe = copiedBytes;
                        }
                        unsafeTarget.FixSystemSharedUnsafe();
                        succesfullCopied = true;
                        if (unsafeTarget is IBulkDataSystemSharedAccessUnsafe)
                        {
                            ((IBulkDataSystemSharedAccessUnsafe)unsafeTarget).ReleaseSystemSharedUnsafeBulkRef();
                        }
                    }
                }
                finally
                {
                    if (!succesfullCopied)
                    {
                        unsafeTarget.AbortSystemSharedUnsafe();
                    }
                }
            }
            else if (lengthsKnown && (selectTargetBulkMask & (int)SelectTargetMask.BulkDataReferenceProcessSharedUnsafe) != 0 &&
                 target is IBulkDataProcessSharedPutUnsafe)
            {
                // Process-shared unsafe variant of the same pattern: fetch the pointer, copy,
                // record a shorter actual size, fix, release, or abort in finally.
                IBulkDataProcessSharedPutUnsafe unsafeTarget = (IBulkDataProcessSharedPutUnsafe)target;
                bool succesfullCopied = false;
                try
                {
                    IntPtr targetByRef = unsafeTarget.ProcessSharedUnsafeBulkPutRef;
                    copiedBytes = BulkDataCopyToMemory(source, targetByRef);
                    if (copiedBytes == sourceLength)
                    {
                        // This is needed for BulkDataWindow to expand (ActualSizeProcessSharedUnsafe )
                        if (copiedBytes < targetLength)
                        {
                            unsafeTarget.ActualSizeProcessSharedUnsafe = copiedBytes;
                        }
                        unsafeTarget.FixProcessSharedUnsafe();
                        succesfullCopied = true;
                        if (unsafeTarget is IBulkDataProcessSharedAccessUnsafe)
                        {
                            ((IBulkDataProcessSharedAccessUnsafe)unsafeTarget).ReleaseProcessSharedUnsafeBulkRef();
                        }
                    }
                }
                finally
                {
                    if (!succesfullCopied)
                    {
                        unsafeTarget.AbortProcessSharedUnsafe();
                    }
                }
            }
            else if ((selectTargetBulkMask & (int)SelectTargetMask.BulkDataStreamShared) != 0 &&
                target is IBulkDataStreamPut)
            {
                // Stream targets do not need lengthsKnown, so they accept sources of unknown or
                // larger size; the only size check left is the final comparison, which is skipped
                // when the source size is negative.
                IBulkDataStreamPut streamTarget = (IBulkDataStreamPut)target;
                try
                {
                    // BulkDataCopyToStream gets the target in its safe slot and null in the unsafe
                    // one; the unsafe branch below does the reverse.
                    copiedBytes = BulkDataCopyToStream(source, streamTarget, null);
                }
                catch (NotEnoughResourcesException e)
                {
                    // A resource shortage aborts the stream and is raised again as FailException
                    // with the original message appended, so callers see one exception type.
                    streamTarget.AbortStream();
                    Failure("BulkStreamPut (newstyle) fail: " + e.Message);
                }
                catch (FailException)
                {
                    // FailException, including one raised inside the copy through Failure, also
                    // aborts the stream before it propagates.
                    streamTarget.AbortStream();
                    throw;
                }
                // Reached only when the copy returned without an exception.
                streamTarget.FixStream();
            }
            else if ((selectTargetBulkMask & (int)SelectTargetMask.BulkDataStreamSharedUnsafe) != 0 &&
                target is IBulkDataStreamPutUnsafe)
            {
                IBulkDataStreamPutUnsafe streamTarget = (IBulkDataStreamPutUnsafe)target;
                try
                {
                    copiedBytes = BulkDataCopyToStream(source, null, streamTarget);
                }
                catch (NotEnoughResourcesException e)
                {
                    streamTarget.AbortStream();
                    Failure("BulkStreamPut (unsafe) fail: " + e.Message);
                }
                catch (FailException)
                {
                    streamTarget.AbortStream();
                    throw;
                }
                streamTarget.FixStream();
            }
            else
            {
                // Separates a size problem from a missing interface: a direct-buffer target that
                // reaches here with lengthsKnown true had its mask bit cleared and gets the second
                // message.
                if (!lengthsKnown &&
                    (target is IBulkDataMemory || target is IBulkDataProcessSharedPut ||
                        target is IBulkDataProcessSharedPutUnsafe || target is IBulkDataSystemSharedPutUnsafe))
                {
                    // Direct access to memory, but buffer of target (which is too small). If you want to do this, you should
                    // explicitly use the methods, so it is clear the buffer must be large enough.
                    Failure("Source bulk length unknown and target has no StreamPut");
                }
                else
                {
                    // Should never happen. All targets should at least implement IBulkDataStreamPut
                    // But better to support currently used targets too.
                    Failure("BulkData has no put interface");
                }
            }
            // A negative source size means unknown, so no count is compared for it; a 100-byte
            // source with 80 bytes copied fails, and the message shows both numbers.
            if (copiedBytes != sourceLength && sourceLength >= 0)
            {
                Failure("Source bulkData didn't supply bytes according length, sourceLength = " +
                    sourceLength + ", actual = " + copiedBytes);
            }
            // Returned because negotiation may have replaced the target with the object from
            // WriteBulkInFormat; callers should carry on with this value.
            return target;
        }

        public static void BulkDataCopyTo(IBulkData source, IBulkData target)
        {
            // Convenience overload without negotiation, so the returned target is always the one
            // passed in and can be dropped.
            BulkDataCopyTo(source, target, false);
        }



        /// <summary>
        /// Allow 3 types of targets, of which only one should be given (others are null). Source is any type.
        /// </summary>
        public static long BulkDataCopyToMemory(IBulkData source, byte[] targetArray, IntPtr targetPtr)
        {
            // The array wins when both are given; a null array sends the pointer on unchanged,
            // even IntPtr.Zero.
            if (targetArray != null)
            {
                return BulkDataCopyToMemory(source, targetArray);
            }
            else
            {
                return BulkDataCopyToMemory(source, targetPtr);
            }
        }

        public unsafe static long BulkDataCopyToMemory(IBulkData source, byte[] targetArray)
        {
            long cnt;
            // Read once and used for the checks and as the byte count for every path below.
            long sourceLength = source.Size;
            // Enough space in the target array?
            if (targetArray != null && sourceLength > targetArray.Length)
            {
                // Example: a 5000-byte source into a 4096-byte array fails before any read; a null
                // array skips this check.
                Failure("Target array too small");
            }
            // Zero and negative sizes are rejected, so this overload never handles a source of
            // unknown length; BulkDataCopyTo calls it only when lengthsKnown holds.
            if (sourceLength <= 0)
            {
                Failure("Source has unknown nr or no bytes");
            }

            // Because the target is a managed array, the source paths begin with the managed
            // interfaces, then shared references, then unmanaged-pointer interfaces; the pointer
            // overload below uses a different order.
            if ((selectSourceBulkMask & (int)SelectSourceMask.BulkDataReferenceMemory) != 0 &&
                source is IBulkDataMemory)
            {
                byte[] sourceSegmentByRef = ((IBulkDataMemory)source).BulkDataByReference;
                // Copies exactly sourceLength bytes from offset 0 of the source's own array;
                // Buffer.BlockCopy throws if that array is shorter.
                CopyHelper(sourceSegmentByRef, targetArray, sourceLength);
                cnt = sourceLength;
            }
            else if ((selectSourceBulkMask & (int)SelectSourceMask.BulkDataReferenceRandomAccess) != 0 &&
                source is IBulkDataRandomAccess)
            {
                IBulkDataRandomAccess randomSource = (IBulkDataRandomAccess)source;
                // Interface-based reads return their own count, which may be less than
                // sourceLength; it is passed back unchecked, and the caller compares it.
                cnt = randomSource.GetBulkSegment(0, sourceLength, ref targetArray, 0);
            }
            else if ((selectSourceBulkMask & (int)SelectSourceMask.BulkDataReferenceAccess) != 0 &&
                source is IBulkDataAccess)
            {
                IBulkDataAccess nsource = (IBulkDataAccess)source;
                cnt = nsource.GetBulk(sourceLength, ref targetArray);
            }
            else if ((selectSourceBulkMask & (int)SelectSourceMask.BulkDataStreamAccess) != 0 &&
                source is IBulkDataStreamAccess)
            {
                IBulkDataStreamAccess streamSource = (IBulkDataStreamAccess)source;
                bool sourceEmpty;
                // Stream sources are read in one call, with sourceLength passed as both count
                // arguments and offset 0; the empty flag is not used.
                cnt = streamSource.ReadNext(sourceLength, sourceLength, ref targetArray, 0, out sourceEmpty);
            }
            else if ((selectSourceBulkMask & (int)SelectSourceMask.BulkDataReferenceShared) != 0 &&
                source is IBulkDataProcessSharedAccess)
            {
                IBulkDataProcessSharedAccess sharedSource =
                       (IBulkDataProcessSharedAccess)source;
                byte[] sourceSegmentByRef = sharedSource.ProcessSharedBulkRef;
                CopyHelper(sourceSegmentByRef, targetArray, sourceLength);
                // Each shared reference is released right after its copy, before the count is set.
                sharedSource.ReleaseProcessSharedBulkRef();
                cnt = sourceLength;
            }
            else if ((selectSourceBulkMask & (int)SelectSourceMask.BulkDataReferenceSharedUnsafe) != 0 &&
              source is IBulkDataSystemSharedAccessUnsafe)
            {
                IBulkDataSystemSharedAccessUnsafe unsafeSource = (IBulkDataSystemSharedAccessUnsafe)source;
                IntPtr sourceSegmentByRef = unsafeSource.SystemSharedUnsafeBulkRef;
                CopyHelper(sourceSegmentByRef, targetArray, sourceLength);
                unsafeSource.ReleaseSystemSharedUnsafeBulkRef();
                cnt = sourceLength;
            }
            else if ((selectSourceBulkMask & (int)SelectSourceMask.BulkDataReferenceProcessSharedUnsafe) != 0 &&
               source is IBulkDataProcessSharedAccessUnsafe)
            {
                IBulkDataProcessSharedAccessUnsafe unsafeSource = (IBulkDataProcessSharedAccessUnsafe)source;
                IntPtr sourceSegmentByRef = unsafeSource.ProcessSharedUnsafeBulkRef;
                CopyHelper(sourceSegmentByRef, targetArray, sourceLength);
                unsafeSource.ReleaseProcessSharedUnsafeBulkRef();
                cnt = sourceLength;
            }
            else if ((selectSourceBulkMask & (int)SelectSourceMask.BulkDataReferenceMemoryUnsafe) != 0 &&
                    source is IBulkDataRandomAccessUnsafe)
            {
                IBulkDataRandomAccessUnsafe randomSourceUnsafe = (IBulkDataRandomAccessUnsafe)source;
                // fixed pins the array so the pointer given to the unsafe interface stays valid
                // even if the garbage collector runs; the pin ends when the block exits.
                fixed (byte* targetp = targetArray)
                {
                    cnt = randomSourceUnsafe.GetBulkSegmentUnsafe(0, sourceLength, (IntPtr)targetp, 0);
                }
            }
            else if ((selectSourceBulkMask & (int)SelectSourceMask.BulkDataReferenceAccessUnsafe) != 0 &&
                    source is IBulkDataAccessUnsafe)
            {
                IBulkDataAccessUnsafe nsourceUnsafe =
                       (IBulkDataAccessUnsafe)source;
                fixed (byte* targetp = targetArray)
                {
                    cnt = nsourceUnsafe.GetBulkUnsafe(sourceLength, (IntPtr)targetp);
                }
            }
            else if ((selectSourceBulkMask & (int)SelectSourceMask.BulkDataStreamAccessBufferAccessUnsafe) != 0 &&
                source is IBulkDataStreamAccessUnsafe)
            {
                IBulkDataStreamAccessUnsafe streamSourceUnsafe =
                       (IBulkDataStreamAccessUnsafe)source;
                bool sourceEmptyUnsafe;
                fixed (byte* targetp = targetArray)
                {
                    cnt = streamSourceUnsafe.ReadNextUnsafe(sourceLength, sourceLength, (IntPtr)targetp, 0, out sourceEmptyUnsafe);
                }
            }
            else
            {
                Failure("Source bulkData has no access interface");
                cnt = -1;
            }
            return cnt;
        }

        public static long BulkDataCopyToMemory(IBulkData source, IntPtr targetPtr)
        {
            long cnt;
            // Unlike the array overload there is no capacity check here: the caller must provide
            // at least sourceLength writable bytes at targetPtr.
            long sourceLength = source.Size;
            if (sourceLength <= 0)
            {
                Failure("Source has unknown nr or no bytes");
            }

            // This order favours paths that can write straight to the pointer; the managed-only
            // interfaces come last because they need a scratch buffer and a second copy.
            if ((selectSourceBulkMask & (int)SelectSourceMask.BulkDataReferenceMemory) != 0 &&
                source is IBulkDataMemory)
            {
                byte[] sourceSegmentByRef = ((IBulkDataMemory)source).BulkDataByReference;
                CopyHelper(sourceSegmentByRef, targetPtr, sourceLength);
                cnt = sourceLength;
            }
            else if ((selectSourceBulkMask &
                  (int)SelectSourceMask.BulkDataReferenceMemoryUnsafe) != 0 &&
                  source is IBulkDataRandomAccessUnsafe)
            {
                IBulkDataRandomAccessUnsafe randomSourceUnsafe = (IBulkDataRandomAccessUnsafe)source;
                cnt = randomSourceUnsafe.GetBulkSegmentUnsafe(0, sourceLength, targetPtr, 0);
            }
            else if ((selectSourceBulkMask &
                (int)SelectSourceMask.BulkDataReferenceAccessUnsafe) != 0 &&
                source is IBulkDataAccessUnsafe)
            {
                IBulkDataAccessUnsafe nsourceUnsafe =
                       (IBulkDataAccessUnsafe)source;
                cnt = nsourceUnsafe.GetBulkUnsafe(sourceLength, targetPtr);
            }
            else if ((selectSourceBulkMask &
                (int)SelectSourceMask.BulkDataStreamAccessBufferAccessUnsafe) != 0 &&
                source is IBulkDataStreamAccessUnsafe)
            {
                IBulkDataStreamAccessUnsafe streamSourceUnsafe =
                       (IBulkDataStreamAccessUnsafe)source;
                bool sourceEmptyUnsafe;
                cnt = streamSourceUnsafe.ReadNextUnsafe(sourceLength, sourceLength, targetPtr, 0, out sourceEmptyUnsafe);
            }
            else if ((selectSourceBulkMask & (int)SelectSourceMask.BulkDataReferenceShared) != 0 &&
                source is IBulkDataProcessSharedAccess)
            {
                IBulkDataProcessSharedAccess sharedSource =
                       (IBulkDataProcessSharedAccess)source;
                byte[] sourceSegmentByRef = sharedSource.ProcessSharedBulkRef;
                CopyHelper(sourceSegmentByRef, targetPtr, sourceLength);
                sharedSource.ReleaseProcessSharedBulkRef();
                cnt = sourceLength;
            }
            else if ((selectSourceBulkMask & (int)SelectSourceMask.BulkDataReferenceSharedUnsafe) != 0 &&
              source is IBulkDataSystemSharedAccessUnsafe)
            {
                IBulkDataSystemSharedAccessUnsafe unsafeSource = (IBulkDataSystemSharedAccessUnsafe)source;
                IntPtr sourceSegmentByRef = unsafeSource.SystemSharedUnsafeBulkRef;
                CopyHelper(sourceSegmentByRef, targetPtr, sourceLength);
                unsafeSource.ReleaseSystemSharedUnsafeBulkRef();
                cnt = sourceLength;
            }
            else if ((selectSourceBulkMask & (int)SelectSourceMask.BulkDataReferenceProcessSharedUnsafe) != 0 &&
               source is IBulkDataProcessSharedAccessUnsafe)
            {
                IBulkDataProcessSharedAccessUnsafe unsafeSource = (IBulkDataProcessSharedAccessUnsafe)source;
                IntPtr sourceSegmentByRef = unsafeSource.ProcessSharedUnsafeBulkRef;
                CopyHelper(sourceSegmentByRef, targetPtr, sourceLength);
                unsafeSource.ReleaseProcessSharedUnsafeBulkRef();
                cnt = sourceLength;
            }
            else if ((selectSourceBulkMask & (int)SelectSourceMask.BulkDataReferenceRandomAccess) != 0 &&
                source is IBulkDataRandomAccess)
            {
                IBulkDataRandomAccess randomSource = (IBulkDataRandomAccess)source;
                // Chunk-sized scratch buffer from the shared cache, handed back by FreeBuffer
                // after the loop.
                byte[] buf = GetChunkBuffer();
                long segmentLength;
                bool empty = false;
                cnt = 0;
                // Reading stops when the source yields zero bytes; cnt then stays below
                // sourceLength, and the caller's length check reports it.
                while (cnt < sourceLength && !empty)
                {
                    // The request is at most one chunk and never more than the bytes left, so
                    // nothing is written past sourceLength at targetPtr.
                    segmentLength = randomSource.GetBulkSegment(cnt, Math.Min((long)bulkDataChunkSize, sourceLength - cnt), ref buf, 0);
                    if (segmentLength > 0)
                    {
                        // Each chunk lands at byte offset cnt of the target, so the chunks are
                        // laid end to end.
                        CopyHelper(buf, 0, targetPtr, cnt, segmentLength);
                        cnt = cnt + segmentLength;
                    }
                    else
                    {
                        empty = true;
                    }
                }
                FreeBuffer(ref buf);
            }
            else if ((selectSourceBulkMask & (int)SelectSourceMask.BulkDataReferenceAccess) != 0 &&
                source is IBulkDataAccess)
            {
                IBulkDataAccess nsource = (IBulkDataAccess)source;
                // A whole-source buffer rather than a chunk, because GetBulk is asked for all
                // sourceLength bytes in one call; the size must fit in an int.
                byte[] buf = GetBuffer(sourceLength);
                cnt = nsource.GetBulk(sourceLength, ref buf);
                // Only the count actually returned is copied out, so a short read leaves the rest
                // of the target untouched.
                if (cnt > 0)
                {
                    CopyHelper(buf, targetPtr, cnt);
                }
                FreeBuffer(ref buf);
            }
            else if ((selectSourceBulkMask & (int)SelectSourceMask.BulkDataStreamAccess) != 0 &&
                source is IBulkDataStreamAccess)
            {
                IBulkDataStreamAccess streamSource = (IBulkDataStreamAccess)source;
                byte[] buf = GetChunkBuffer();
                long segmentLength;
                bool empty = false;
                cnt = 0;
                while (cnt < sourceLength && !empty)
                {
                    // Asks for between 1 and one chunk of bytes per call; an empty flag set by the
                    // source ends the loop only after that same call's bytes have been copied.
                    segmentLength = streamSource.ReadNext(1, bulkDataChunkSize, ref buf, 0, out empty);
                    if (segmentLength > 0)
                    {
                        CopyHelper(buf, 0, targetPtr, cnt, segmentLength);
                        cnt = cnt + segmentLength;
                    }
                    else
                    {
                        // A zero-length read also ends the loop, even when the source has not
                        // reported empty.
                        empty = true;
                    }
                }
                FreeBuffer(ref buf);
            }
            else
            {
                Failure("Source bulkData has no access interface");
                cnt = -1;
            }
            return cnt;
        }

        /// <summary>
        /// Copy memory from one to another. All in the same type (no automatic pointer <--> array conversion)
        /// </summary>
        public static void CopyHelper(byte[] from, byte[] to, long length)
        {
            // checked makes a length above int.MaxValue, e.g. 3,000,000,000, throw
            // OverflowException instead of wrapping to a negative count.
            Buffer.BlockCopy(from, 0, to, 0, checked((int)length));
        }

        /// <summary>
        /// Copy memory from one to another. All in the same type (no automatic pointer <--> array conversion)
        /// </summary>
        public static void CopyHelper(byte[] from, long fromOffset, byte[] to, long toOffset, long length)
        {
            // The checked block covers all three casts, so an offset or length beyond int.MaxValue
            // throws rather than addressing the wrong bytes.
            checked
            {
                Buffer.BlockCopy(from, (int)fromOffset, to, (int)toOffset, (int)length);
            }
        }

        /// <summary>
        /// Copy memory from one to another. All in the same type (no automatic pointer <--> array conversion)
        /// </summary>
        public static void CopyHelper(IntPtr from, IntPtr to, long length)
        {
            // Pointer-to-pointer copy with no offsets, routed through the offset overload.
            CopyHelper(from, 0, to, 0, length);
        }

        /// <summary>
        /// Copy memory from one to another. All in the same type (no automatic pointer <--> array conversion)
        /// </summary>
        public unsafe static void CopyHelper(IntPtr from, long fromOffset, IntPtr to, long toOffset, long length)
        {
            // Offsets are added to byte pointers, so they count bytes; RtlMoveMemory handles
            // overlapping ranges, so source and target may share memory.
            MoveMemory((void*)(((byte*)to) + checked((int)toOffset)),
                    (void*)(((byte*)from) + checked((int)fromOffset)),
                    checked((int)length));
        }

        /// <summary>
        /// Copy memory from one to another. All in the same type (no automatic pointer <--> array conversion)
        /// </summary>
        public static void CopyHelper(byte[] from, IntPtr to, long length)
        {
            // Marshal.Copy checks the array bounds but cannot check the unmanaged destination.
            Marshal.Copy(from, 0, to, checked((int)length));
        }

        /// <summary>
        /// Copy memory from one to another. All in the same type (no automatic pointer <--> array conversion)
        /// </summary>
        public unsafe static void CopyHelper(byte[] from, long fromOffset, IntPtr to, long toOffset, long length)
        {
            // A zero offset passes the pointer unchanged; otherwise it is moved on by toOffset
            // bytes, so toOffset 32768 writes the second chunk right after the first.
            if (toOffset == 0)
            {
                Marshal.Copy(from, checked((int)fromOffset), to, checked((int)length));
            }
            else
            {
                Marshal.Copy(from, checked((int)fromOffset), (IntPtr)(((byte*)to) + checked((int)toOffset)), checked((int)length));
            }
        }

        /// <summary>
        /// Copy memory from one to another. All in the same type (no automatic pointer <--> array conversion)
        /// </summary>
        public static void CopyHelper(IntPtr from, byte[] to, long length)
        {
            // Reverse direction: fills the array from offset 0, and Marshal.Copy throws if length
            // exceeds the array.
            Marshal.Copy(from, to, 0, checked((int)length));
        }

        /// <summary>
        /// Copy memory from one to another. All in the same type (no automatic pointer <--> array conversion)
        /// </summary>
        public unsafe static void CopyHelper(IntPtr from, long fromOffset, byte[] to, long toOffset, long length)
        {
            // Mirror of the array-to-pointer overload; the source pointer is moved only when
            // fromOffset is nonzero.
            if (fromOffset == 0)
            {
                Marshal.Copy(from, to, checked((int)toOffset), checked((int)length));
            }
            else
            {
                Marshal.Copy((IntPtr)(((byte*)from) + checked((int)fromOffset)), to, checked((int)toOffset), checked((int)length));
            }
        }

        /// <summary>
        /// Copy memory from one to another. All in the same type (no automatic pointer <--> array conversion)
        /// CAUTION: a type other then byte[] probably does not comply to any BulkData contract
        /// This variant of copy is introduced for easyer copying from a DataStreamWriter which has a byte[] now, but it may
        /// change type. The purpose is that that informationType only has to support this call type.
        /// </summary>
        public static void CopyHelper(System.Array from, long fromByteOffset, IntPtr to, long toOffset, long length)
        {
            // A byte[] goes to Marshal.Copy directly; any other array is pinned and copied as raw
            // bytes.
            if (from is byte[])
            {
                CopyHelper((byte[])from, fromByteOffset, to, toOffset, length);
            }
            else
            {
                // Pinned so the garbage collector cannot move the array during the copy;
                // fromByteOffset counts bytes, so 8 in an int[] starts at the third element.
                GCHandle hFrom = GCHandle.Alloc(from, GCHandleType.Pinned);
                try
                {
                    CopyHelper(hFrom.AddrOfPinnedObject(), fromByteOffset, to, toOffset, length);
                }
                finally
                {
                    // Freed in finally so the pin is released even when the copy throws.
                    if (hFrom.IsAllocated)
                        hFrom.Free();
                }
            }
        }

        private static byte[] GetBuffer(long minimalSize)
        {
            // checked turns a size above int.MaxValue into OverflowException before the cache is
            // asked.
            return ByteArrayCacheLargeEnough.Cache.Alloc(checked((int)minimalSize));
        }

        private static byte[] GetChunkBuffer()
        {
            // Every chunk buffer is requested with the same configured size.
            return ByteArrayCacheLargeEnough.Cache.Alloc(bulkDataChunkSize);
        }

        private static void FreeBuffer(ref byte[] noLongerInUse)
        {
            // Hands the buffer back to the cache; the ref parameter lets the cache change the
            // caller's variable.
            ByteArrayCacheLargeEnough.Cache.Free(ref noLongerInUse);
        }

        /// <summary>
        /// Info about BulkData interfaces: prefer access via IBulkDataIdent def. base interface 
        /// </summary>
        public static string WhatInterfaces(IBulkData b)
        {
            // Builds log text such as "Interfaces : +IBulkDataMemory no-IBulkDataAccess ...
            // :'ident' (Class: Name) ".
            StringBuilder info = new StringBuilder("Interfaces : ");
            // The order of these calls sets the order of names in the output; a new interface
            // needs its own line here to appear.
            HasInfo(b, info, typeof(IBulkDataMemory), "IBulkDataMemory");
            HasInfo(b, info, typeof(IBulkDataAccess), "IBulkDataAccess");
            HasInfo(b, info, typeof(IBulkDataAccessUnsafe), "IBulkDataAccessUnsafe");
            HasInfo(b, info, typeof(IBulkDataStreamAccess), "IBulkDataStreamAccess");
            HasInfo(b, info, typeof(IBulkDataStreamAccessUnsafe), "IBulkDataStreamAccessUnsafe");
            HasInfo(b, info, typeof(IBulkDataProcessSharedAccess), "IBulkDataProcessSharedAccess");
            HasInfo(b, info, typeof(IBulkDataProcessSharedAccessUnsafe), "IBulkDataProcessSharedAccessUnsafe");
            HasInfo(b, info, typeof(IBulkDataSystemSharedAccessUnsafe), "IBulkDataSystemSharedAccessUnsafe");
            HasInfo(b, info, typeof(IBulkDataRandomAccess), "IBulkDataRandomAccess");
            HasInfo(b, info, typeof(IBulkDataRandomAccessUnsafe), "IBulkDataRandomAccessUnsafe");
            HasInfo(b, info, typeof(IBulkDataStreamPut), "IBulkDataStreamPut");
            HasInfo(b, info, typeof(IBulkDataStreamPutUnsafe), "IBulkDataStreamPutUnsafe");
            HasInfo(b, info, typeof(IBulkDataProcessSharedPut), "IBulkDataProcessSharedPut");
            HasInfo(b, info, typeof(IBulkDataProcessSharedPutUnsafe), "IBulkDataProcessSharedPutUnsafe");
            HasInfo(b, info, typeof(IBulkDataSystemSharedPutUnsafe), "IBulkDataSystemSharedPutUnsafe");
            HasInfo(b, info, typeof(IBulkDataIdent), "IBulkDataIdent");
            // Ident text is added only for IBulkDataIdent objects, and a null Ident is shown as
            // <null>.
            if (b is IBulkDataIdent)
            {
                string bulk = ((IBulkDataIdent)b).Ident;
                if (bulk != null)
                {
                    info.Append(":'").Append(bulk).Append("'");
                }
                else
                {
                    info.Append(":<null>");
                }
            }
            info.Append(" (Class: ");
            info.Append(b.GetType().FullName);
            info.Append(") ");
            return info.ToString();
        }

        private static void HasInfo(IBulkData b, StringBuilder info, Type interfaceCls, string interfaceName)
        {
            // IsInstanceOfType gives the same answer as an is test against the interface.
            bool implementsInterface = interfaceCls.IsInstanceOfType(b);
            info.Append(implementsInterface ? "+" : "no-");
            info.Append(interfaceName);
            info.Append(" ");
        }

        private static bool NegotiateBulkFormats(ref IBulkData source, ref IBulkData target)
        {
            bool negotiated = false;
            // Needs a native format on the source and negotiation support on both sides; otherwise
            // nothing changes and false is returned.
            if (source is INativeBulkData && source is IBulkDataFormatNegotiate && target is IBulkDataFormatNegotiate)
            {
                string formatToUse = ((INativeBulkData)source).NativeBulkFormat;
                // Nonzero means supported; the target's write support is checked first, and the
                // source's read support is asked only if that passes.
                if (((IBulkDataFormatNegotiate)target).IsBulkDataFormatSupportedForWrite(formatToUse) != 0 &&
                    ((IBulkDataFormatNegotiate)source).IsBulkDataFormatSupportedForRead(formatToUse) != 0)
                {
                    // Both sides are swapped for format-specific views, and BulkDataCopyTo works
                    // only with these from then on.
                    source = ((IBulkDataFormatNegotiate)source).GiveBulkInFormat(formatToUse);
                    target = ((IBulkDataFormatNegotiate)target).WriteBulkInFormat(formatToUse);
                    negotiated = true;
                }
            }
            return negotiated;
        }

        public static string ConstructIdentFromFile(string contextName, string fileName, long offsetInFile)
        {
            if (fileName != null)
            {
                // Context "ctx", file "C:\data\a.bin" and offset 512 give "ctx/C:/data/a.bin/512";
                // backslashes become slashes, so either separator yields the same ident.
                return contextName + "/" + fileName.Replace('\\', '/') + "/" + offsetInFile;
            }
            else
            {
                // With no file name a new GUID is used, so each such call gives a distinct ident.
                return contextName + "/" + System.Guid.NewGuid();
            }
        }

        public static string ConstructIdentForWindow(string contextName, IBulkDataIdent baseIdentProvider, long offset)
        {
            if (baseIdentProvider != null)
            {
                // The base ident is embedded whole: base "ctx/a.bin/0", context "win" and offset
                // 100 give "win/ctx/a.bin/0/100"; a null Ident concatenates as empty text.
                return contextName + "/" + baseIdentProvider.Ident + "/" + offset;
            }
            else
            {
                return contextName + "/" + System.Guid.NewGuid();
            }
        }

        public static string ConstructIdentFromLabel(string contextName, string uniqueLabel)
        {
            if (uniqueLabel != null)
            {
                // ("ctx", "a\b") gives "ctx/a/b"; a null label falls back to a GUID as in the
                // other ident builders.
                return contextName + "/" + uniqueLabel.Replace('\\', '/');
            }
            else
            {
                return contextName + "/" + System.Guid.NewGuid();
            }
        }
    }
}
