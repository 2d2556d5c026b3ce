using System;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Bulk
{
    /// <summary>
    /// A bulk that knows the native (e.g. compressed transfer syntax) format of its bytes.
    /// </summary>
    public interface INativeBulkData
    {
        /// <summary>The native format (a transfer syntax UID), or null for plain bytes.</summary>
        string NativeBulkFormat { get; }

        /// <summary>The size of the bulk in its native format.</summary>
        long NativeBulkSize { get; }
    }
}
