using System;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Interfaces.Utilities.IO;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Bulk
{
    /// <summary>
    /// A bulk in a file region (possibly compressed) read at random, lazily, from a random-access
    /// stream or from memory.
    /// </summary>
    public interface IBulkDataRandom : IPkgDataAttributeValue, IBulkDataAccessUnsafe, IBulkDataStreamAccessUnsafe,
        IBulkDataRandomAccessUnsafe, IBulkDataIdent
    {
        /// <summary>The bulk is theLength bytes of theStream from theOffset.</summary>
        void Init(long theOffset, long theLength, IRandomAccessByteInputStream theStream);
    }
}
