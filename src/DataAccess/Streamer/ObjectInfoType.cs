namespace Zentevik.EvvaVex.Private.Base.DataAccess.Streamer
{
    /// <summary>
    /// Kind of object in the binary stream header (the int16 type field); the numbers match
    /// DataObjectType and the checks of BinaryToDataObjectStreamer.
    /// </summary>
    public enum ObjectInfoType : short
    {
        /// <summary>A plain data object (0).</summary>
        IndependentDataObject = 0,
        /// <summary>A persistent data object, with ROID and children (1).</summary>
        PersistentDataObject = 1,
        /// <summary>A hierarchical data object, with children (2).</summary>
        HierarchicalDataObject = 2,
    }
}
