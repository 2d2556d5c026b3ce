namespace Zentevik.EvvaVex.Public.Interfaces.Services.MemoryManager
{
    /// <summary>
    /// Life-cycle state of a memory manager block (primitive array or shared memory). The code
    /// spells the sealed state several ways (ACCESS_NEW_EXT_USE, InMemory, Limited): one value.
    /// </summary>
    public enum MemoryStatus
    {
        /// <summary>Just allocated; being filled by its owner.</summary>
        New = 0,

        /// <summary>Sealed and released for access by other users; no longer written.</summary>
        ACCESS_NEW_EXT_USE = 1,

        InMemory = ACCESS_NEW_EXT_USE,

        Limited = ACCESS_NEW_EXT_USE
    }
}
