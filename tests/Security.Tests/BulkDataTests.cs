using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;
using Zentevik.EvvaVex.Private.Base.DataAccess.Bulk;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using Zentevik.EvvaVex.Private.Base.Utilities.IO;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;

namespace Security.Tests
{
    public class BulkDataTests
    {
        private static byte[] Bytes(int n, int seed = 1)
        {
            byte[] b = new byte[n];
            for (int i = 0; i < n; i++) b[i] = (byte)(i * 7 + seed);
            return b;
        }

        private static byte[] Sub(byte[] b, int off, int len)
        {
            byte[] r = new byte[len];
            Array.Copy(b, off, r, 0, len);
            return r;
        }

        /// <summary>Every read form of a sealed bulk gives its bytes.</summary>
        private static void AssertReads(IBulkData bulk, byte[] expected)
        {
            Assert.True(bulk.IsFixed);
            Assert.Equal(expected.Length, bulk.Size);
            byte[] all = new byte[expected.Length];
            Assert.Equal(expected.Length, ((IBulkDataAccess)bulk).GetBulk(all.Length, ref all));
            Assert.Equal(expected, all);

            IBulkDataStreamAccess stream = (IBulkDataStreamAccess)bulk;
            byte[] part = new byte[8];
            bool atEnd;
            Assert.Equal(3, stream.SkipNext(3, out atEnd));
            Assert.Equal(8, stream.ReadNext(8, 8, ref part, 0, out atEnd));
            Assert.Equal(Sub(expected, 3, 8), part);
            Assert.Equal(11, stream.NrOfBytesRead);

            byte[] seg = new byte[10];
            Assert.Equal(6, ((IBulkDataRandomAccess)bulk).GetBulkSegment(expected.Length - 6, 10, ref seg, 4));
            Assert.Equal(Sub(expected, expected.Length - 6, 6), Sub(seg, 4, 6));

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
                Assert.Equal(4, ((IBulkDataStreamAccessUnsafe)bulk).ReadNextUnsafe(4, 4, native, 0, out atEnd));
                Marshal.Copy(native, back, 0, 4);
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
            IBulkDataWindow window = (IBulkDataWindow)Broker.CreateInstance("IBulkDataWindow", "DEFAULT");
            window.Init(10, 30, whole);
            AssertReads(window, Sub(data, 10, 30));

            BulkData a = new BulkData();
            a.Init(Sub(data, 0, 25));
            BulkData b = new BulkData();
            b.Init(Sub(data, 25, 35));
            BulkDataVector vector = new BulkDataVector();
            vector.Init(new ArrayList { a, b });
            AssertReads(vector, data);

            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(file, data);
                using (RandomAccessFileByteInputStream input = new RandomAccessFileByteInputStream(file))
                {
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
                    Assert.Equal(15, chain.ReadNext(15, 15, ref read, 0, out atEnd));
                    Assert.Equal(5, chain.SkipNext(5, out atEnd));
                    Assert.Equal(40, chain.ReadNext(1, 60, ref read, 20, out atEnd));
                    Assert.True(atEnd);
                    Assert.Equal(Sub(data, 0, 15), Sub(read, 0, 15));
                    Assert.Equal(Sub(data, 20, 40), Sub(read, 20, 40));
                }
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
