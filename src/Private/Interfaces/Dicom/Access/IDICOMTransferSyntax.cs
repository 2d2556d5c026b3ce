using System;

namespace Zentevik.EvvaVex.Private.Interfaces.Dicom.Access
{
    /// <summary>
    /// The facts of one DICOM transfer syntax.
    /// </summary>
    public interface IDICOMTransferSyntax
    {
        /// <summary>Sets this to the transfer syntax with the given UID.</summary>
        void InitFromUID(string transferSyntaxUID);

        /// <summary>The UID.</summary>
        string TransferSyntaxUID { get; }

        /// <summary>True for an encapsulated (compressed) syntax.</summary>
        bool IsCompressed { get; }
    }
}
