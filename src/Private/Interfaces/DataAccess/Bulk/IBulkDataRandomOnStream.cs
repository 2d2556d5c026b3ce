using System;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Interfaces.Utilities.IO;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Bulk
{
    /// <summary>
    /// Random access over a bulk that can only be read as a stream, by buffering it in chunks.
    /// </summary>
    public interface IBulkDataRandomOnStream : IPkgDataAttributeValue, IBulkDataAccessUnsafe, IBulkDataStreamAccessUnsafe,
        IBulkDataRandomAccessUnsafe, IBulkDataIdent, IIOControl, IDisposable
    {
        /// <summary>True when a random read does not have to read the stream up to the asked offset.</summary>
        bool RandomIsTrueRandom { get; }
    }
}
