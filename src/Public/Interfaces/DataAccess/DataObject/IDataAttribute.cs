namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// A data attribute: tag, DORLELIO and DICOM representations, and value.
    /// </summary>
    public interface IDataAttribute : IDataAttributeReadAccess
    {
        /// <summary>The tag.</summary>
        uint Tag { get; }

        /// <summary>The DORLELIO representation.</summary>
        int DORLELIORepresentation { get; }

        /// <summary>The DICOM representation.</summary>
        int DICOMRepresentation { get; }

        /// <summary>The value, or null.</summary>
        IDataAttributeValue Value { get; }

        /// <summary>The size of the value in bytes.</summary>
        int Size { get; }
    }
}
