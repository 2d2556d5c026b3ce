/*
 * Loads a named property bundle once, when the class is first used, and exposes its default
 * locale; a failed load is logged and leaves the bundle null, which getDefaultLocale then reports
 * as null.
 */
using System;
using System.Data;
using System.Globalization;
using System.Resources;
using System.Runtime.Versioning;
using Zentevik.EvvaVex.Private.Base.Utilities.Collections;
using Zentevik.EvvaVex.Public.Exceptions;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels
{
    public class DataAttributeValueDefinition : MarshalByRefObject
    {
        /// <summary>
        /// Runs once, before the class is first accessed, so getDefaultLocale always sees the
        /// finished load attempt.
        /// </summary>
        static DataAttributeValueDefinition()
        {
            try
            {
                dataAttrValueDefBundle = 
                    PropertyBundle.GetBundle("Zentevik.EvvaVex.Private.Base.DataAccess.InformationModel.Properties.DataAttributeValueDefinitionBundle");
            }
            catch (InitializationException e)
            {
                // Only InitializationException is handled; any other exception escapes the static
                // constructor as a TypeInitializationException.
                Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogWarning(
                    LogEvent.unknown, 
                    "Could not load Zentevik.EvvaVex.Private.Base.DataAccess.InformationModel.Properties.DataAttributeValueDefinitionBundle", 
                    e);
            }
        }

        /// <summary>
        /// Returns the default locale from the bundle, or null if the bundle could not be loaded.
        /// </summary>
        /// <returns>The default locale.</returns>
        public static CultureInfo getDefaultLocale()
        {
            if (dataAttrValueDefBundle == null)
            {
                return null;
            }

            // The stored value must be a CultureInfo or null, or this cast throws
            // InvalidCastException.
            return (CultureInfo)dataAttrValueDefBundle.GetValue("DefaultLocale");
        }

        /// <summary>
        /// Written only by the static constructor.
        /// </summary>
        private static PropertyBundle dataAttrValueDefBundle;
    }
}
