namespace Zentevik.EvvaVex.Private.InformationModels.Piim
{
    /// <summary>The attributes that identify an object at each PIIM level (DICOM unique keys).</summary>
    public static class PIIMKeyAttributes
    {
        /// <summary>Patient ID (0010,0020).</summary>
        public static readonly uint[] PatientKeyAttributeTags = { 0x00100020 };
        /// <summary>Study Instance UID (0020,000D).</summary>
        public static readonly uint[] StudyKeyAttributeTags = { 0x0020000D };
        /// <summary>Examination UID (2001,116C).</summary>
        public static readonly uint[] ExaminationKeyAttributeTags = { 0x2001116C };
        /// <summary>Series Instance UID (0020,000E).</summary>
        public static readonly uint[] SeriesKeyAttributeTags = { 0x0020000E };
        /// <summary>SOP Instance UID (0008,0018).</summary>
        public static readonly uint[] ImageKeyAttributeTags = { 0x00080018 };
    }
}
