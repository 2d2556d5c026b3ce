using System.Threading;
using Zentevik.EvvaVex.Private.Interfaces.Utilities.Threading;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Threading
{
    /// <summary>
    /// The readers-writer lock of the Broker name "ISynchronizeReadWrite", over a
    /// ReaderWriterLockSlim that allows a thread to enter its regions again.
    /// </summary>
    public class SynchronizeReadWrite : ISynchronizeReadWrite
    {
        private readonly ReaderWriterLockSlim readerWriterLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        public void BeginRead()
        {
            readerWriterLock.EnterReadLock();
        }

        public void EndRead()
        {
            readerWriterLock.ExitReadLock();
        }

        public void BeginWrite()
        {
            readerWriterLock.EnterWriteLock();
        }

        public void EndWrite()
        {
            readerWriterLock.ExitWriteLock();
        }
    }
}
