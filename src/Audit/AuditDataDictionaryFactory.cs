/*
 * Loads the audit data dictionary from an index resource in the information-model assembly and
 * exposes it through IGetDataDictionary. Every instance shares one static dictionary, which the
 * first successful constructor call loads under a lock. If loading throws, a warning is logged and
 * later constructions try again.
 */
using System;
using Zentevik.EvvaVex.Private.InformationModels;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;


namespace Zentevik.EvvaVex.Private.Base.Audit
{
    /// <summary>
    /// This class acts as a factory for the Audit logs' dictionary.
    /// </summary>
    public class AuditDataDictionaryFactory : IGetDataDictionary
    {
        // The index resource work on the DORLELIOIntegrationResource model reference.
        private const string indexFile = "InformationModels/Audit/AuditDataDictionaryIndex.apf";

        /// <summary>
        /// Shared by every instance and assigned only inside the locked constructor block.
        /// </summary>
        private static IDataDictionary auditDictionary;
        private static bool initialized;

        public AuditDataDictionaryFactory()
        {
            // Double-checked locking: the outer test skips the lock once loaded, and the inner
            // test stops a thread that waited on the lock from loading again.
            if (!initialized)
            {
                lock (typeof(AuditDataDictionaryFactory))
                {
                    if (!initialized)
                    {
                        // create audit dictionary
                        // this is done here because orig HDC controller instance is used.
                        try
                        {
                            auditDictionary = DataDictionaryFactory.CreateDataDictionary(null, indexFile, InfoModelResourceLocator.assembly);
                            // Set only after creation succeeds, so a failed load is retried by the
                            // next constructor call.
                            initialized = true;
                        }
                        catch (Exception e)
                        {
                            Log.LogWarning(LogEvent.auditDictionary, e.Message, e);
                        }
                    }
                }
            }
        }

        public string DataDictionaryIdVersion
        {
            get { return auditDictionary.DataDictionaryIdVersion; }
        }

        public string DataDictionaryIdIssuer
        {
            get { return auditDictionary.DataDictionaryIdIssuer; }
        }

        public string DataDictionaryIdModality
        {
            get { return auditDictionary.DataDictionaryIdModality; }
        }

        public IDataDictionary Dictionary
        {
            get { return auditDictionary; }
        }
    }
}
