using System;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Bulk
{
    /// <summary>
    /// Lets a copy between two bulks agree on a native format, so compressed bytes pass through without
    /// decompressing.
    /// </summary>
    public interface IBulkDataFormatNegotiate
    {
        /// <summary>A BulkDataInteroperabilityLevel value for reading in formatString.</summary>
        int IsBulkDataFormatSupportedForRead(string formatString);

        /// <summary>A BulkDataInteroperabilityLevel value for writing in formatString.</summary>
        int IsBulkDataFormatSupportedForWrite(string formatString);

        /// <summary>A bulk giving this bulk's bytes in formatString.</summary>
        IBulkData GiveBulkInFormat(string formatString);

        /// <summary>A bulk to write this bulk's bytes in formatString.</summary>
        IBulkData WriteBulkInFormat(string formatString);

        /// <summary>The format the bytes are given in now.</summary>
        string CurrentBulkFormat { get; }

        /// <summary>The byte used to pad the bulk.</summary>
        byte ByteFiller { get; }
    }
}
