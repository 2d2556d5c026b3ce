namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// The old-style names of the DORLELIO value representations, still accepted when reading
    /// dictionaries: index i names code i, list index i names code 1000 + i.
    /// </summary>
    public static class OldStyleDataAccessConstants
    {
        /// <summary>Old-style names of the codes 0 (byte) to 22 (code).</summary>
        public static readonly string[] PMSVR_INTERFACE_STRINGS = new string[]
        {
            "PMSVR_BYTE", "PMSVR_INT16", "PMSVR_INT16A", "PMSVR_UINT16", "PMSVR_UINT16A",
            "PMSVR_INT32", "PMSVR_INT32A", "PMSVR_UINT32", "PMSVR_UINT32A", "PMSVR_INT64",
            "PMSVR_INT64A", "PMSVR_SINGLE", "PMSVR_SINGLEA", "PMSVR_DOUBLE", "PMSVR_DOUBLEA",
            "PMSVR_STRING", "PMSVR_STRINGA", "PMSVR_DATAROID", "PMSVR_DATAROIDA", "PMSVR_DATAOBJECT",
            "PMSVR_DATAOBJECTA", "PMSVR_BULKDATA", "PMSVR_CODE"
        };

        /// <summary>
        /// Old-style names of the list codes 1000 (byte or int16 array), 1001 (single int16 or
        /// uint16), 1002 (int16 or uint16 array) and 1003 (any).
        /// </summary>
        public static readonly string[] PMSVR_LIST_STRINGS = new string[]
        {
            "PMSVR_WILDCARD", "PMSVR_SWILDCARD", "PMSVR_AWILDCARD", "PMSVR_NWILDCARD"
        };
    }
}
