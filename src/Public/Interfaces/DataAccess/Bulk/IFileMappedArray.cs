using System;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk
{
    /// <summary>
    /// An attribute value kept in a file region rather than in memory (a bulky sequence value).
    /// </summary>
    public interface IFileMappedArray
    {
        /// <summary>Number of bytes in the file region.</summary>
        long Length { get; }
    }
}
