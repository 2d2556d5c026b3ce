namespace Zentevik.EvvaVex.Private.Interfaces.Utilities.Threading
{
    /// <summary>
    /// A readers-writer lock: many readers at once, or one writer. The thread that holds a region
    /// may enter it again, and a writer may also read.
    /// </summary>
    public interface ISynchronizeReadWrite
    {
        /// <summary>Enters a read region; waits while another thread writes.</summary>
        void BeginRead();

        /// <summary>Leaves the read region entered last by this thread.</summary>
        void EndRead();

        /// <summary>Enters the write region; waits until no other thread reads or writes.</summary>
        void BeginWrite();

        /// <summary>Leaves the write region entered last by this thread.</summary>
        void EndWrite();
    }
}
