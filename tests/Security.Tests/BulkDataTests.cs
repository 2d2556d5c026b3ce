/*
 * Tests bulk data across plain, managed and shared memory, windows over another bulk, vectors,
 * file streams, file regions, RLE frames decoded on demand, copies between kinds, and the use each
 * kind refuses. Bytes and Sub build the expected bytes, and RleFrame and Encapsulated build
 * compressed input. AssertReads checks one sealed bulk through every read interface it implements,
 * and each test hands it whatever it has built. Files go to temporary paths that each test deletes
 * in its finally block, and the cluster test stores objects through a repository connection it
 * closes at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;
using Zentevik.EvvaVex.Private.Base.DataAccess.Bulk;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using Zentevik.EvvaVex.Private.Base.Utilities.IO;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository;
using Zentevik.EvvaVex.Tests;
using Zentevik.EvvaVex.Public.Interfaces.Services.MemoryManager;

namespace Security.Tests
{
    public class BulkDataTests
    {
        /// <summary>
        /// Reference bytes with b[i] = (i*7+1) mod 256, e.g. 1, 8, 15, …; because 7 is coprime with
        /// 256, any 256 consecutive bytes are all different, so a read from a wrong offset inside a
        /// small buffer shows as a mismatch.
        /// </summary>
        private static byte[] Bytes(int n)
        {
            byte[] b = new byte[n];
            for (int i = 0; i < n; i++) b[i] = (byte)(i * 7 + 1);
            return b;
        }

        /// <summary>
        /// Copies len bytes from off; Array.Copy throws if the range runs past b.
        /// </summary>
        private static byte[] Sub(byte[] b, int off, int len)
        {
            byte[] r = new byte[len];
            Array.Copy(b, off, r, 0, len);
            return r;
        }

        /// <summary>Every read form of a sealed bulk gives its bytes.</summary>
        private static void AssertReads(IBulkData bulk, byte[] expected)
        {
            // A bulk is expected to be sealed before it is read, which is why the stream-filled
            // bulk is given FixStream before it gets here.
            Assert.True(bulk.IsFixed);
            Assert.Equal(expected.Length, bulk.Size);
            byte[] all = new byte[expected.Length];
            Assert.Equal(expected.Length, ((IBulkDataAccess)bulk).GetBulk(all.Length, ref all));
            Assert.Equal(expected, all);

            // The stream position is checked to include skipped bytes: after skipping 3 and
            // reading 8, NrOfBytesRead is 11, and the later unsafe stream read continues from byte
            // 11.
            IBulkDataStreamAccess stream = (IBulkDataStreamAccess)bulk;
            byte[] part = new byte[8];
            bool atEnd;
            Assert.Equal(3, stream.SkipNext(3, out atEnd));
            Assert.Equal(8, stream.ReadNext(8, 8, ref part, 0, out atEnd));
            Assert.Equal(Sub(expected, 3, 8), part);
            Assert.Equal(11, stream.NrOfBytesRead);

            byte[] seg = new byte[10];
            // Asking for 10 bytes at Length-6 returns only the 6 left, written from index 4 of
            // seg; for a 40-byte bulk that is bytes 34..39.
            Assert.Equal(6, ((IBulkDataRandomAccess)bulk).GetBulkSegment(expected.Length - 6, 10, ref seg, 4));
            Assert.Equal(Sub(expected, expected.Length - 6, 6), Sub(seg, 4, 6));

            // The native buffer holds the whole bulk; the whole read, the segment read at offset 0
            // and the stream read at offset 3 reuse it in turn.
            IntPtr native = Marshal.AllocHGlobal(expected.Length);
            try
            {
                byte[] back = new byte[expected.Length];
                Assert.Equal(expected.Length, ((IBulkDataAccessUnsafe)bulk).GetBulkUnsafe(expected.Length, native));
                Marshal.Copy(native, back, 0, back.Length);
                Assert.Equal(expected, back);
                Assert.Equal(5, ((IBulkDataRandomAccessUnsafe)bulk).GetBulkSegmentUnsafe(2, 5, native, 0));
                Marshal.Copy(native, back, 0, 5);
                Assert.Equal(Sub(expected, 2, 5), Sub(back, 0, 5));
                // Continues the stream left at 11 by the managed reads above, so the expected
                // bytes are 11..14; callers therefore pass at least 15 bytes, and the smallest
                // they pass is 30.
                Assert.Equal(4, ((IBulkDataStreamAccessUnsafe)bulk).ReadNextUnsafe(4, 4, native, 3, out atEnd));
                Marshal.Copy(native + 3, back, 0, 4);
                Assert.Equal(Sub(expected, 11, 4), Sub(back, 0, 4));
            }
            finally
            {
                Marshal.FreeHGlobal(native);
            }
        }

        [Fact]
        public void PlainManagedAndSharedBulkAreFilledSealedAndReadBack()
        {
            byte[] data = Bytes(40);
            // The broker's default IBulkData is a BulkData; after Init(40) its array is filled in
            // place by reference and is already expected to count as fixed.
            BulkData plain = (BulkData)Broker.CreateInstance("IBulkData", "DEFAULT");
            plain.Init(40);
            Array.Copy(data, plain.BulkDataByReference, 40);
            AssertReads(plain, data);

            IBulkData managed = new BulkDataFactoryManagedMemory().AllocBulkWith(data);
            Assert.IsType<BulkDataManagedMemory>(managed);
            AssertReads(managed, data);

            IBulkData shared = new BulkDataFactorySharedMemory().AllocBulkWith(data);
            Assert.IsType<BulkDataSharedMemory>(shared);
            AssertReads(shared, data);

            // Filled by stream puts, then sealed.
            BulkDataManagedMemory put = (BulkDataManagedMemory)new BulkDataFactoryManagedMemory().CreateBulkData(40);
            Assert.False(put.IsFixed);
            put.PutBulk(15, Sub(data, 0, 15));
            put.PutBulk(25, Sub(data, 15, 25));
            put.FixStream();
            AssertReads(put, data);
            ((IDisposable)managed).Dispose();
            ((IDisposable)shared).Dispose();
        }

        [Fact]
        public void WindowsVectorsAndStreamsReadTheRightBytes()
        {
            byte[] data = Bytes(60);
            IBulkData whole = new BulkDataFactoryManagedMemory().AllocBulkWith(data);
            // Window at offset 10 of length 30 expects bytes 10..39 of the base.
            IBulkDataWindow window = (IBulkDataWindow)Broker.CreateInstance("IBulkDataWindow", "DEFAULT");
            window.Init(10, 30, whole);
            AssertReads(window, Sub(data, 10, 30));

            BulkData a = new BulkData();
            a.Init(Sub(data, 0, 25));
            BulkData b = new BulkData();
            b.Init(Sub(data, 25, 35));
            // Two plain bulks of 25 and 35 bytes joined into one vector are expected to read as
            // the whole 60.
            BulkDataVector vector = new BulkDataVector();
            vector.Init(new ArrayList { a, b });
            AssertReads(vector, data);

            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(file, data);
                // One input stream is shared by both stream bulks, so the second starts where the
                // first stopped reading (file byte 20) rather than at 0; the stream is closed by
                // the test afterwards.
                RandomAccessFileByteInputStream input = new RandomAccessFileByteInputStream(file);
                // Two stream bulks over one file, read one after the other as one vector stream.
                BulkDataStream first = new BulkDataStream();
                first.Init(input, 20, false);
                BulkDataStream second = new BulkDataStream();
                second.Init(input, 40, false);
                BulkDataVectorStream chain = new BulkDataVectorStream();
                chain.Init(new ArrayList { first, second }, true);
                Assert.Equal(60, chain.Size);
                byte[] read = new byte[60];
                bool atEnd;
                // 15 read plus 5 skipped puts the chain at 20, the end of the first bulk; the next
                // read, asking for at least 1 and at most 60, returns the 40 bytes of the second
                // bulk and reports the end.
                Assert.Equal(15, chain.ReadNext(15, 15, ref read, 0, out atEnd));
                Assert.Equal(15, chain.NrOfBytesRead);
                Assert.Equal(5, chain.SkipNext(5, out atEnd));
                Assert.Equal(40, chain.ReadNext(1, 60, ref read, 20, out atEnd));
                Assert.True(atEnd);
                Assert.Equal(Sub(data, 0, 15), Sub(read, 0, 15));
                Assert.Equal(Sub(data, 20, 40), Sub(read, 20, 40));
                input.Close();

                // Disposed while in its first bulk, an explicitly closing vector closes the last bulk too.
                BulkDataStream head = new BulkDataStream();
                // Each of these bulks has its own file stream and is initialised with true, unlike
                // the shared stream above.
                head.Init(new RandomAccessFileByteInputStream(file), 20, true);
                BulkDataStream tail = new BulkDataStream();
                tail.Init(new RandomAccessFileByteInputStream(file), 40, true);
                BulkDataVectorStream partly = new BulkDataVectorStream();
                partly.Init(new ArrayList { head, tail }, true);
                Assert.Equal(5, partly.ReadNext(5, 5, ref read, 0, out atEnd));
                partly.Dispose();
                Assert.Equal(0, tail.ReadNext(0, 40, ref read, 0, out atEnd));

                // A stream bulk read into native memory at an offset.
                BulkDataStream third = new BulkDataStream();
                third.Init(new RandomAccessFileByteInputStream(file), 60, true);
                IntPtr native = Marshal.AllocHGlobal(20);
                byte[] back = new byte[10];
                // Ten bytes from the start of the file land at offset 10 of a 20-byte native
                // buffer, so they are copied back from native + 10.
                Assert.Equal(10, third.ReadNextUnsafe(10, 10, native, 10, out atEnd));
                Marshal.Copy(native + 10, back, 0, 10);
                Marshal.FreeHGlobal(native);
                Assert.Equal(Sub(data, 0, 10), back);
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// The transfer syntax UID that the test names Rle; it is the only compressed syntax these
        /// tests expect to be decoded.
        /// </summary>
        private const string Rle = "1.2.840.10008.1.2.5";

        /// <summary>One RLE Lossless frame of 8-bit grey pixels: header, one PackBits segment.</summary>
        private static byte[] RleFrame(byte[] pixels)
        {
            // A 64-byte RLE header of little-endian 32-bit fields: segment count 1 at byte 0 and
            // first segment offset 64 at byte 4; the list initializer sets those indices on 64
            // zero bytes.
            List<byte> o = new List<byte>(new byte[64]) { [0] = 1, [4] = 64 };
            for (int i = 0, n; i < pixels.Length; i += n)
            {
                // Counts a run of equal bytes from i, capped at 128 so the control byte 1-n stays
                // in the PackBits range -127..0.
                for (n = 1; i + n < pixels.Length && n < 128 && pixels[i + n] == pixels[i]; n++) { }
                // A run of n is written as control byte 1-n and the byte, which PackBits decodes
                // as that byte repeated n times; e.g. a run of 40 nines gives (byte)-39 = 217, 9.
                o.Add((byte)(1 - n));   // n == 1: a literal of one byte
                o.Add(pixels[i]);
            }
            return o.ToArray();
        }

        /// <summary>Encapsulated pixel data: Basic Offset Table item, one fragment per frame, delimiter.</summary>
        private static byte[] Encapsulated(params byte[][] frames)
        {
            // Values are written little-endian, so 0xE000FFFE becomes the item tag bytes FE FF 00
            // E0 followed by a 32-bit length.
            MemoryStream m = new MemoryStream();
            BinaryWriter w = new BinaryWriter(m);
            w.Write(0xE000FFFEu);
            w.Write(4 * frames.Length);
            int at = 0;
            // Offsets are relative to the first fragment, and each fragment takes 8 header bytes
            // plus its data; for fragments of 192 and 70 bytes the table is 0, 200.
            foreach (byte[] f in frames) { w.Write(at); at += 8 + f.Length; }
            foreach (byte[] f in frames) { w.Write(0xE000FFFEu); w.Write(f.Length); w.Write(f); }
            // Sequence delimiter item with length 0 ends the fragments.
            w.Write(0xE0DDFFFEu);
            w.Write(0);
            return m.ToArray();
        }

        [Fact]
        public void FileRegionsAndCompressedFramesAreReadOnDemand()
        {
            byte[] data = Bytes(200);
            // Bytes(64) has no two equal neighbours, so its RLE segment is 64 literal pairs (128
            // bytes) and the whole frame 192 bytes.
            byte[] frame1 = Bytes(64);
            byte[] frame2 = new byte[64];
            // 10 zeros, 40 nines, 14 zeros: three runs, so its segment is 6 bytes and its frame
            // 70.
            Array.Fill(frame2, (byte)9, 10, 40);
            byte[] rle1 = RleFrame(frame1);
            byte[] encapsulated = Encapsulated(rle1, RleFrame(frame2));
            string dir = Directory.CreateTempSubdirectory().FullName;
            try
            {
                string plain = Path.Combine(dir, "plain"), raw = Path.Combine(dir, "raw"), encap = Path.Combine(dir, "encap");
                // The raw frame starts at file byte 10, and the offset table item in encap starts
                // at byte 20; the inits below pass those offsets.
                File.WriteAllBytes(raw, data.Take(10).Concat(rle1).ToArray());
                File.WriteAllBytes(encap, data.Take(20).Concat(encapsulated).ToArray());

                // A region of a file, opened on first read (the file is written after Init).
                IBulkDataRandom region = (IBulkDataRandom)Broker.CreateInstance("IBulkDataRandom", "DEFAULT");
                ((BulkDataRandom)region).Init(100, 50, null, plain);
                File.WriteAllBytes(plain, data);
                // The first read, a segment smaller than the region, opens the whole region.
                byte[] first = new byte[10];
                // Segment offsets are relative to the region, so offset 30 of the region at 100 is
                // file byte 130.
                Assert.Equal(10, region.GetBulkSegment(30, 10, ref first, 0));
                Assert.Equal(Sub(data, 130, 10), first);
                AssertReads(region, Sub(data, 100, 50));
                // The same region loaded into managed memory in the background first.
                BulkDataRandom loaded = new BulkDataRandom();
                loaded.Init(100, 50, null, plain);
                // Expected to accept the fast load; after the reads the managed memory copy is
                // expected to be present.
                Assert.True(loaded.SetupFastLoad((IPrimitiveArrayFactory)Broker.CreateInstance("MemoryManager", "DEFAULT"), null,
                                                 new FastFileLoader(), null, null, false));
                AssertReads(loaded, Sub(data, 100, 50));
                Assert.NotNull(loaded.GetManagedMemoryBulk(out _, out _));

                // 16-bit words in memory, read as their bytes (pointer reads through kernel32 RtlMoveMemory).
                ushort[] words = new ushort[20];
                Buffer.BlockCopy(data, 0, words, 0, 40);
                BulkDataRandom memory = new BulkDataRandom();
                // Offset and length count bytes, not words: 4 and 36 cover bytes 4..39 of the 40
                // bytes copied into the 20 words.
                memory.Init(4, 36, words);
                AssertReads(memory, Sub(data, 4, 36));

                // One raw RLE frame in a file, decoded on first read.
                BulkDataRandom rawFrame = new BulkDataRandom();
                // The frame starts at offset 10, has rle1.Length (192) compressed bytes and
                // decodes to 64 bytes of 8-bit pixels.
                rawFrame.Init(10, new RandomAccessFileByteInputStream(raw), raw, Rle, 8, "MONOCHROME2", 0, rle1.Length, 64);
                AssertReads(rawFrame, frame1);

                // Encapsulated frames from the Basic Offset Table item on.
                BulkDataRandom frames = new BulkDataRandom();
                // 128 bytes is the two decoded 64-byte frames; the file offset 20 passed next
                // locates the pixel data.
                frames.Init(0, 128, null, encap);
                frames.FallbackFileDicomCompressed(encap, 20, Rle, 1, 8, "MONOCHROME2", 0, -1, false, null);
                AssertReads(frames, frame1.Concat(frame2).ToArray());

                // Random access over a stream-only bulk, in chunks of 16.
                BulkDataStream stream = new BulkDataStream();
                stream.Init(new RandomAccessFileByteInputStream(plain), 200, true);
                BulkDataRandomOnStream onStream = new BulkDataRandomOnStream();
                onStream.Init(stream, 16);
                byte[] seg = new byte[30];
                // Reads forward to 90..119 and then back to 5..34, which a stream alone cannot do;
                // chunks of 16 are kept for random access.
                Assert.Equal(30, onStream.GetBulkSegment(90, 30, ref seg, 0));
                Assert.Equal(Sub(data, 90, 30), seg);
                Assert.Equal(30, onStream.GetBulkSegment(5, 30, ref seg, 0));
                Assert.Equal(Sub(data, 5, 30), seg);
                AssertReads(onStream.MakeBulkDataWindow(150, 50), Sub(data, 150, 50));

                // Over a compressed stream the Basic Offset Table gives each frame its own reader.
                IBulkDataCompressedStream compressed = (IBulkDataCompressedStream)Broker.CreateInstance("IBulkDataCompressedStream", "DEFAULT");
                // Offset 20 puts the input at the offset table item, where Init expects the
                // encapsulated pixel data to begin.
                RandomAccessFileByteInputStream input = new RandomAccessFileByteInputStream(encap) { Offset = 20 };
                compressed.Init(input, Rle, 1, 1, 8, "MONOCHROME2", 0, 128, false);
                BulkDataRandomOnStream perFrame = new BulkDataRandomOnStream();
                // A chunk of 64 is one decoded frame, so each chunk is one frame of the offset
                // table.
                perFrame.Init(compressed, 64);
                perFrame.FallbackFileDicomCompressed(encap, Rle, 1, 8, "MONOCHROME2", 0);
                Assert.True(perFrame.RandomIsTrueRandom);
                // The window at 64 is the second frame, read before the first, so the per-frame
                // reader is expected to find it without decoding the first.
                AssertReads(perFrame.MakeBulkDataWindow(64, 64), frame2);
                AssertReads(perFrame, frame1.Concat(frame2).ToArray());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void CopiesTakeTheRouteEachPairOffers()
        {
            // 70000 bytes, so the copies below are expected to move the data in more than one
            // piece.
            byte[] data = Bytes(70000);
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(file, data);
                BulkDataFactoryManagedMemory managedFactory = new BulkDataFactoryManagedMemory();
                BulkDataFactorySharedMemory sharedFactory = new BulkDataFactorySharedMemory();

                // File region (random access) -> managed memory (process shared put), in chunks.
                BulkDataRandom region = new BulkDataRandom();
                region.Init(0, 70000, null, file);
                IBulkData managed = managedFactory.CreateBulkData(70000);
                BulkDataUtil.BulkDataCopyTo(region, managed);
                AssertReads(managed, data);

                // Managed memory -> plain memory (by reference).
                BulkData plain = new BulkData();
                plain.Init(70000);
                BulkDataUtil.BulkDataCopyTo(managed, plain);
                Assert.Equal(data, plain.BulkDataByReference);

                // Byte stream -> system shared memory (pointer put).
                BulkDataStream stream = new BulkDataStream();
                stream.Init(new RandomAccessFileByteInputStream(file), 70000, true);
                IBulkData shared = sharedFactory.CreateBulkData(70000);
                BulkDataUtil.BulkDataCopyTo(stream, shared);
                AssertReads(shared, data);

                // Vector of unknown size -> stream put, which seals the bulk at what was put.
                BulkData a = new BulkData();
                a.Init(Sub(data, 0, 30));
                BulkDataVectorStream unknown = new BulkDataVectorStream();
                // Initialised so that the size is unknown (Size -1), so the copy must go through a
                // stream put.
                unknown.Init(new ArrayList { a, sharedFactory.AllocBulkWith(Sub(data, 30, 20)) }, false, true);
                Assert.Equal(-1, unknown.Size);
                // Created for 100 bytes but given only 50, the bulk is expected to end up sealed
                // at 50.
                IBulkData streamed = managedFactory.CreateBulkData(100);
                BulkDataUtil.BulkDataCopyTo(unknown, streamed);
                AssertReads(streamed, Sub(data, 0, 50));

                // A factory copy of another bulk.
                AssertReads(sharedFactory.AllocBulkWith(plain), data);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void BulkRulesRefuseWrongUse()
        {
            byte[] data = Bytes(20);
            BulkData small = new BulkData();
            small.Init(10);
            BulkData source = new BulkData();
            source.Init(data);
            // A memory target has no room to grow, nor a stream put for a source of unknown size.
            Assert.Throws<FailException>(() => BulkDataUtil.BulkDataCopyTo(source, small));
            BulkDataVectorStream unknown = new BulkDataVectorStream();
            unknown.Init(new ArrayList { source }, false, true);
            Assert.Throws<FailException>(() => BulkDataUtil.BulkDataCopyTo(unknown, small));

            // A managed bulk is read only once sealed, and written only before.
            BulkDataManagedMemory managed = (BulkDataManagedMemory)new BulkDataFactoryManagedMemory().CreateBulkData(20);
            byte[] buffer = new byte[20];
            // Reads before FixStream, puts past the created size, puts after sealing and reads of
            // fewer bytes than the size all throw.
            Assert.Throws<FailException>(() => managed.GetBulk(20, ref buffer));
            Assert.Throws<FailException>(() => managed.PutBulk(21, new byte[21]));
            managed.PutBulk(20, data);
            managed.FixStream();
            Assert.Throws<FailException>(() => managed.PutBulk(1, data));
            Assert.Throws<FailException>(() => managed.GetBulk(19, ref buffer));

            // A window stays inside its base; a file region must be in the file.
            Assert.Throws<FailException>(() => new BulkDataWindow().Init(15, 10, source));
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(file, data);
                BulkDataRandom past = new BulkDataRandom();
                past.Init(10, 20, null, file);
                // The region 10..29 passes the 20-byte file's end; Init accepts it and only the
                // read fails.
                Assert.Throws<FailException>(() => past.GetBulk(20, ref buffer));
                // Compressed syntaxes other than RLE are refused; unknown UIDs too.
                BulkDataRandom jpeg = new BulkDataRandom();
                jpeg.Init(0, new RandomAccessFileByteInputStream(file), file, "1.2.840.10008.1.2.4.50", 8, "MONOCHROME2", 0, 20, 64);
                byte[] pixels = new byte[64];
                // A syntax other than Rle is accepted at Init and refused on the read, while an
                // unknown UID is refused at Init itself.
                Assert.Throws<FailException>(() => jpeg.GetBulk(64, ref pixels));
                Assert.Throws<FailException>(() => new BulkDataRandom().Init(0, null, file, "1.2.3", 8, "MONOCHROME2", 0, 20, 64));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ClusterBulkIsAllocatedInTheObjectOfTheClusterLevel()
        {
            IDataRepositoryConnection connection = RepositoryTests.Connect();
            // Stores Patient under the root, Study under it, then Series under the study, giving
            // the hierarchy the context lists below.
            IPersistentDataObject study = RepositoryTests.Store(connection, RepositoryTests.Store(connection, (IPersistentDataObject)connection.Root, "Patient"), "Study");
            IPersistentDataObject series = RepositoryTests.Store(connection, study, "Series");
            // Cluster level "Study" with no general cluster factory; the factory is expected to
            // ask for the context hierarchy.
            BulkDataFactoryFromCluster factory = new BulkDataFactoryFromCluster((IContextualBulkClusterFactory)connection, null, "Study");
            Assert.True(factory.NeedContextHierarchy());

            byte[] data = Bytes(40);
            // The context holds the series and its study, so the bulk is allocated at the study
            // level, and the returned type is named InMemoryBulkData.
            IBulkData pixels = factory.AllocBulkData(new ArrayList { series, study }, 0x7FE00010, 40);
            Assert.Equal("InMemoryBulkData", pixels.GetType().Name);
            BulkData source = new BulkData();
            source.Init(data);
            BulkDataUtil.BulkDataCopyTo(source, pixels);
            AssertReads(pixels, data);

            // Without the level in the context, and no general cluster factory: no bulk.
            Assert.Null(factory.AllocBulkData(new ArrayList { series }, 0x7FE00010, 40));
            // A contextual factory alone needs a cluster level.
            Assert.Throws<FailException>(() => new BulkDataFactoryFromCluster((IContextualBulkClusterFactory)connection, null, "ROOT"));
            // Truncate is called before the connection closes.
            factory.Truncate();
            connection.CloseRepositoryConnection();
        }
    }
}
