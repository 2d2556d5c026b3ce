using System;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository;
using Zentevik.EvvaVex.Private.Interfaces.Dicom.Piim;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Repository
{
    /// <summary>Comparers shared by the repositories for their keys.</summary>
    public static class RepositoryUtil
    {
        /// <summary>Compares ROIDs ordinally, ignoring case ("Root" and "ROOT" are one key).</summary>
        public static readonly StringComparer RoidComparer = StringComparer.OrdinalIgnoreCase;

        /// <summary>Compares object type names ordinally, ignoring case ("Patient" and "PATIENT").</summary>
        public static readonly StringComparer ObjectTypeComparer = StringComparer.OrdinalIgnoreCase;

        /// <summary>The hierarchy level of the stored object's type.</summary>
        public static ObjectTypeLevel GetObjectTypeLevel(IPersistentDataObject dataObject)
        {
            return IsKindOfCache.DetermineObjectTypeLevel(dataObject);
        }

        /// <summary>
        /// The kind of store a repository definition names, from its object type (e.g.
        /// "LocalDICOMNetworkRepository" is a DICOM network repository); Unknown for others and null.
        /// </summary>
        public static RepositoryType GetRepositoryType(IRepositoryDefinition definition)
        {
            string type = definition != null ? definition.RepositoryType : null;
            if (type == null)
            {
                return RepositoryType.Unknown;
            }
            if (type.IndexOf("Tera", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return RepositoryType.Tera;
            }
            if (type.IndexOf("QueryRetrieve", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return RepositoryType.QueryRetrieveServiceClass;
            }
            if (type.IndexOf("CmrCamera", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return RepositoryType.CmrCamera;
            }
            if (type.IndexOf("DICOMNetwork", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return RepositoryType.NetworkDicom;
            }
            return RepositoryType.Unknown;
        }

        /// <summary>
        /// True when an object below an instance can only be read after switching its stored
        /// original to full access (a DICOM store object with view modes).
        /// </summary>
        public static bool DicomBelowInstanceSpecialNeeded(IStorableObject storableObject)
        {
            return storableObject != null && storableObject.OriginalDataObject is IViewMode;
        }
    }
}
