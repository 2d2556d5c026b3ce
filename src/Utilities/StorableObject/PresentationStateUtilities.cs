using System;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository;

namespace Zentevik.EvvaVex.Private.Base.Utilities.StorableObject
{
    /// <summary>Recognises presentation-state objects in a repository client's cache.</summary>
    public static class PresentationStateUtilities
    {
        private const uint ModalityTag = 0x00080060;

        /// <summary>True for a series whose Modality (0008,0060) is "PR" (presentation states).</summary>
        public static bool IsPresentationStateSeriesObject(IStorableObject storableObject)
        {
            if (storableObject == null || !storableObject.IsKindOfObjectType("Series"))
            {
                return false;
            }
            string modality = DAIUtil.GetStringValue(storableObject.DataObject, ModalityTag);
            return string.Equals(modality, "PR", StringComparison.OrdinalIgnoreCase);
        }
    }
}
