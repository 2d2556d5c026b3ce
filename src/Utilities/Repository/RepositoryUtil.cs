using System;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Repository
{
    /// <summary>Comparers shared by the repositories for their keys.</summary>
    public static class RepositoryUtil
    {
        /// <summary>Compares ROIDs ordinally, ignoring case ("Root" and "ROOT" are one key).</summary>
        public static readonly StringComparer RoidComparer = StringComparer.OrdinalIgnoreCase;

        /// <summary>Compares object type names ordinally, ignoring case ("Patient" and "PATIENT").</summary>
        public static readonly StringComparer ObjectTypeComparer = StringComparer.OrdinalIgnoreCase;
    }
}
