using System;
using System.Runtime.InteropServices;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.Bulk
{
    /// <summary>
    /// Copy of bulk data into a stream-put target (second part of BulkDataUtil).
    /// </summary>
    public static partial class BulkDataUtil
    {
        /// <summary>
        /// Copies all of source into a stream-put target, of which exactly one is given (the other is
        /// null): streamTarget is filled from managed buffers, unsafeTarget from pointers where the
        /// source has them. Fixing or aborting the target is left to the caller. A source of unknown
        /// (negative) size is read as a stream until its end. Returns the number of bytes put.
        /// </summary>
        public static long BulkDataCopyToStream(IBulkData source, IBulkDataStreamPut streamTarget, IBulkDataStreamPutUnsafe unsafeTarget)
        {
            if (source == null)
            {
                Failure("No source bulk to copy");
            }
            if (streamTarget == null && unsafeTarget == null)
            {
                Failure("No stream target to copy to");
            }
            long sourceLength = source.Size;
            if (sourceLength == 0)
            {
                return 0;
            }
            bool lengthKnown = sourceLength > 0;
            long cnt;

            // Sources are tried in the same order and under the same mask as BulkDataCopyToMemory;
            // reference routes put the whole bulk in one step, the others go in chunks.
            if (lengthKnown && (selectSourceBulkMask & (int)SelectSourceMask.BulkDataReferenceMemory) != 0 &&
                source is IBulkDataMemory)
            {
                byte[] sourceByRef = ((IBulkDataMemory)source).BulkDataByReference;
                PutFromArray(streamTarget, unsafeTarget, sourceByRef, sourceLength);
                cnt = sourceLength;
            }
            else if (lengthKnown && (selectSourceBulkMask & (int)SelectSourceMask.BulkDataReferenceShared) != 0 &&
                source is IBulkDataProcessSharedAccess)
            {
                IBulkDataProcessSharedAccess sharedSource = (IBulkDataProcessSharedAccess)source;
                byte[] sourceByRef = sharedSource.ProcessSharedBulkRef;
                try
                {
                    PutFromArray(streamTarget, unsafeTarget, sourceByRef, sourceLength);
                }
                finally
                {
                    sharedSource.ReleaseProcessSharedBulkRef();
                }
                cnt = sourceLength;
            }
            else if (lengthKnown && (selectSourceBulkMask & (int)SelectSourceMask.BulkDataReferenceSharedUnsafe) != 0 &&
                source is IBulkDataSystemSharedAccessUnsafe)
            {
                IBulkDataSystemSharedAccessUnsafe unsafeSource = (IBulkDataSystemSharedAccessUnsafe)source;
                IntPtr sourceByRef = unsafeSource.SystemSharedUnsafeBulkRef;
                try
                {
                    PutFromPointer(streamTarget, unsafeTarget, sourceByRef, sourceLength);
                }
                finally
                {
                    unsafeSource.ReleaseSystemSharedUnsafeBulkRef();
                }
                cnt = sourceLength;
            }
            else if (lengthKnown && (selectSourceBulkMask & (int)SelectSourceMask.BulkDataReferenceProcessSharedUnsafe) != 0 &&
                source is IBulkDataProcessSharedAccessUnsafe)
            {
                IBulkDataProcessSharedAccessUnsafe unsafeSource = (IBulkDataProcessSharedAccessUnsafe)source;
                IntPtr sourceByRef = unsafeSource.ProcessSharedUnsafeBulkRef;
                try
                {
                    PutFromPointer(streamTarget, unsafeTarget, sourceByRef, sourceLength);
                }
                finally
                {
                    unsafeSource.ReleaseProcessSharedUnsafeBulkRef();
                }
                cnt = sourceLength;
            }
            else if (lengthKnown && (selectSourceBulkMask & (int)SelectSourceMask.BulkDataReferenceRandomAccess) != 0 &&
                source is IBulkDataRandomAccess)
            {
                IBulkDataRandomAccess randomSource = (IBulkDataRandomAccess)source;
                byte[] buf = GetChunkBuffer();
                try
                {
                    cnt = 0;
                    while (cnt < sourceLength)
                    {
                        long segmentLength = randomSource.GetBulkSegment(cnt, Math.Min(bulkDataChunkSize, sourceLength - cnt), ref buf, 0);
                        if (segmentLength <= 0)
                        {
                            // A short source is reported by the caller's length check.
                            break;
                        }
                        PutFromArray(streamTarget, unsafeTarget, buf, segmentLength);
                        cnt += segmentLength;
                    }
                }
                finally
                {
                    FreeBuffer(ref buf);
                }
            }
            else if ((selectSourceBulkMask & (int)SelectSourceMask.BulkDataStreamAccess) != 0 &&
                source is IBulkDataStreamAccess)
            {
                IBulkDataStreamAccess streamSource = (IBulkDataStreamAccess)source;
                byte[] buf = GetChunkBuffer();
                try
                {
                    cnt = 0;
                    bool atEnd = false;
                    // With an unknown size the source's end mark alone stops the copy.
                    while (!atEnd && (!lengthKnown || cnt < sourceLength))
                    {
                        long max = lengthKnown ? Math.Min(bulkDataChunkSize, sourceLength - cnt) : bulkDataChunkSize;
                        long segmentLength = streamSource.ReadNext(1, max, ref buf, 0, out atEnd);
                        if (segmentLength <= 0)
                        {
                            break;
                        }
                        PutFromArray(streamTarget, unsafeTarget, buf, segmentLength);
                        cnt += segmentLength;
                    }
                }
                finally
                {
                    FreeBuffer(ref buf);
                }
            }
            else if (lengthKnown && (selectSourceBulkMask & (int)SelectSourceMask.BulkDataReferenceAccess) != 0 &&
                source is IBulkDataAccess)
            {
                // The whole bulk is fetched in one buffer, so its size must fit in an int.
                IBulkDataAccess accessSource = (IBulkDataAccess)source;
                byte[] buf = GetBuffer(sourceLength);
                try
                {
                    cnt = accessSource.GetBulk(sourceLength, ref buf);
                    if (cnt > 0)
                    {
                        PutFromArray(streamTarget, unsafeTarget, buf, cnt);
                    }
                }
                finally
                {
                    FreeBuffer(ref buf);
                }
            }
            else
            {
                if (!lengthKnown)
                {
                    Failure("Source bulk length unknown and source has no stream access");
                }
                Failure("Source bulkData has no access interface");
                cnt = -1;
            }
            return cnt;
        }

        /// <summary>
        /// Puts the first length bytes of buffer into the target that is given.
        /// </summary>
        private static unsafe void PutFromArray(IBulkDataStreamPut streamTarget, IBulkDataStreamPutUnsafe unsafeTarget, byte[] buffer, long length)
        {
            if (length > buffer.Length)
            {
                Failure("Source supplied more bytes than its buffer holds");
            }
            if (streamTarget != null)
            {
                streamTarget.PutBulk(length, buffer);
            }
            else
            {
                fixed (byte* p = buffer)
                {
                    unsafeTarget.PutBulkUnsafe(length, (IntPtr)p);
                }
            }
        }

        /// <summary>
        /// Puts length bytes at source into the target that is given; a managed target gets them
        /// through a chunk buffer.
        /// </summary>
        private static void PutFromPointer(IBulkDataStreamPut streamTarget, IBulkDataStreamPutUnsafe unsafeTarget, IntPtr source, long length)
        {
            if (unsafeTarget != null)
            {
                unsafeTarget.PutBulkUnsafe(length, source);
                return;
            }
            byte[] buf = GetChunkBuffer();
            try
            {
                long done = 0;
                while (done < length)
                {
                    int chunk = (int)Math.Min(bulkDataChunkSize, length - done);
                    CopyHelper(source, done, buf, 0, chunk);
                    streamTarget.PutBulk(chunk, buf);
                    done += chunk;
                }
            }
            finally
            {
                FreeBuffer(ref buf);
            }
        }
    }
}
