using System;

namespace Zentevik.EvvaVex.Private.Interfaces.Utilities.IO
{
    /// <summary>
    /// Flush and close for objects that hold an open stream or file.
    /// </summary>
    public interface IIOControl
    {
        /// <summary>Writes buffered data.</summary>
        void Flush();

        /// <summary>Closes the underlying stream or file.</summary>
        void Close();
    }
}
