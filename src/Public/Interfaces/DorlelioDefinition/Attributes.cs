namespace Zentevik.EvvaVex.Public.Interfaces.DorlelioDefinition
{
    /// <summary>
    /// Attribute definitions by module, for code that names an attribute at compile time.
    /// </summary>
    public static class Attributes
    {
        /// <summary>The SOP Common module.</summary>
        public static class Sop
        {
            /// <summary>SOP Class UID (0008,0016).</summary>
            public static class SopClassUid
            {
                public const uint Tag = 0x00080016;
            }
        }
    }
}
