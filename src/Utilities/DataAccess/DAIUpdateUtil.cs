using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Base.Utilities.DataAccess
{
    /// <summary>Changes to the attributes of data objects.</summary>
    public static class DAIUpdateUtil
    {
        /// <summary>
        /// Moves the attribute at fromTag of source to toTag of target (same representations and
        /// value) and removes it from source. A missing attribute is skipped, or throws
        /// FailException when mandatory.
        /// </summary>
        public static void MoveDataAttribute(uint fromTag, IDataObject source, uint toTag, IDataObject target, bool mandatory)
        {
            IDataAttribute attribute = source.GetAttribute(fromTag);
            if (attribute == null)
            {
                if (mandatory)
                {
                    throw new FailException("DAIUpdateUtil: attribute 0x" + fromTag.ToString("X8") + " to move is missing");
                }
                return;
            }
            if (attribute.Value == null)
            {
                target.SetAttributeNoValue(toTag, attribute.DORLELIORepresentation, attribute.DICOMRepresentation);
            }
            else
            {
                target.SetAttributeValue(toTag, attribute.DORLELIORepresentation, attribute.DICOMRepresentation, attribute.Value);
            }
            source.RemoveAttribute(attribute);
        }
    }
}
