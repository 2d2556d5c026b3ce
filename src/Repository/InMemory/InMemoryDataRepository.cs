/*
 * Configures an in-memory repository from initialization data and hands out connections to a store
 * shared by every repository with the same id. Init must run first. It sets the repository id and
 * the enabled checks, and takes a dictionary from a process-wide cache keyed by index file.
 * ConnectToRepository then looks up the id in a static table of weak references. It reuses a live
 * store, or creates a new one with this repository's dictionary and checks.
 */
#region using

using System;
using System.Collections.Generic;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository;

#endregion

namespace Zentevik.EvvaVex.Private.Base.Repository.InMemory
{
    public class InMemoryDataRepository : IDataRepository, IGetDataDictionary
    {
        #region Private Members

        /// <summary>
        /// Loaded dictionaries per index file path, with paths compared ignoring case. Entries are
        /// kept for the life of the process and shared by all repositories.
        /// </summary>
        private static readonly Dictionary<string, DataDictionary> CachedDictionaries = new Dictionary<string, DataDictionary>((5), StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// Stores per repository id, with ids compared ordinally. The stores are held weakly, so
        /// once nothing else references a store it can be collected, and the next connect starts an
        /// empty one.
        /// </summary>
        private static readonly Dictionary<string, WeakReference> DataStores = new Dictionary<string, WeakReference>((5), StringComparer.Ordinal);
        private const string DefaultDataDictionaryIndexFile = "InformationModels/Piim/PIIMDataDictionaryIndex.apf";
        private const uint RepositoryIdTag = 0x30011059;
        private const uint DataDictionaryIndexFileTag = 0x30015004;
        private const uint DisableVerifyTag = 0x3007100A;

        private string repositoryId;
        private string dataDictionaryIndexFile;
        private DataDictionary dictionary;
        private Checks check;

        #endregion

        #region IDataRepository Members

        void IDataRepository.Init(IDataObject initializationData)
        {
            // The default id carries the local time to the second. Two repositories initialized
            // without an id in the same second therefore get the same id, and so the same store.
            var repositoryIdDefault = "InMemoryRepository " + DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss");
            repositoryId = DAIUtil.GetStringValue(initializationData, RepositoryIdTag, repositoryIdDefault);
            dataDictionaryIndexFile = DAIUtil.GetStringValue(initializationData, DataDictionaryIndexFileTag, DefaultDataDictionaryIndexFile);
            // All checks start enabled. The DisableVerify value lists Checks names separated by
            // semicolons, and each name clears its bits.
            check = Checks.All;
            string checks = DAIUtil.GetStringValue(initializationData, DisableVerifyTag, string.Empty);
            string[] splitted = checks.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var s in splitted)
            {
                try
                {
                    if (!string.IsNullOrEmpty(s))
                    {
                        // Parsing ignores case. An unknown name throws; the catch below logs it
                        // and skips it, and the other names still take effect.
                        Checks value = (Checks)Enum.Parse(typeof(Checks), s, true);
                        // Inverting the 16-bit value and ANDing it in clears exactly the named
                        // flags. For example, a name whose value is 0x0002 gives the mask 0xFFFD,
                        // so All loses only that bit.
                        value = (Checks)(~((ushort)value)); //invert checks
                        check = (Checks)(((ushort)check) & ((ushort)value));
                    }
                }
                catch (Exception ignore)
                {
                    Log.LogInfoAlways(LogEvent.Repository, "RepositoryId: " + repositoryId + " Invalid DisableVerify option: " + s, ignore);
                }
            }

            lock (CachedDictionaries)
            {
                if (string.IsNullOrEmpty(dataDictionaryIndexFile))
                {
                    dataDictionaryIndexFile = DefaultDataDictionaryIndexFile;
                }
                // Lookup and load happen under one lock, so each index file is loaded once even
                // when repositories initialize at the same time.
                if (!CachedDictionaries.TryGetValue(dataDictionaryIndexFile, out dictionary))
                {
                    var dataDictionaryFactory =
                        (IDataDictionaryFactory)
                        Broker.CreateInstance("IDataDictionaryFactory", "DEFAULT");
                    var dataDictionary = dataDictionaryFactory.CreateDataDictionary(null, dataDictionaryIndexFile);
                    // A failed load throws and caches nothing, so the next Init with the same file
                    // tries to load it again.
                    if (dataDictionary == null)
                    {
                        throw new ArgumentOutOfRangeException("ConfigConstants.DataDictionaryIndexFile=" + dataDictionaryIndexFile);
                    }
                    dictionary = new DataDictionary(dataDictionary);
                    CachedDictionaries[dataDictionaryIndexFile] = dictionary;
                }
            }
        }

        IDataRepositoryConnection IDataRepository.ConnectToRepository()
        {
            InMemoryDataStore dataStore;
            WeakReference weakReference;
            // An existing live store is reused as is. A repository's dictionary and checks
            // therefore take effect only when that repository is the one that creates the store.
            lock (typeof(InMemoryDataRepository))
            {
                if (DataStores.TryGetValue(repositoryId, out weakReference))
                {
                    try
                    {
                        dataStore = (InMemoryDataStore)weakReference.Target;
                    }
                    catch (InvalidOperationException)
                    {
                        // If reading Target throws InvalidOperationException, the store is treated
                        // as collected.
                        dataStore = null;
                    }
                }
                else
                {
                    dataStore = null;
                }
                if (dataStore == null)
                {
                    dataStore = new InMemoryDataStore(repositoryId, dictionary, check);
                    DataStores[repositoryId] = new WeakReference(dataStore);
                }
                return new InMemoryDataRepositoryConnection(dataStore);
            }
        }

        #endregion

        #region IGetDataDictionary Members

        /// <summary>
        /// Returns the IdIssuer of this Dictionary.
        /// </summary>
        string IGetDataDictionary.DataDictionaryIdIssuer
        {
            get { return dictionary.DataDictionaryIdIssuer; }
        }

        /// <summary>
        /// Returns the modality of this Dictionary.
        /// </summary>
        string IGetDataDictionary.DataDictionaryIdModality
        {
            get { return dictionary.DataDictionaryIdModality; }
        }

        /// <summary>
        /// Returns the version of this Dictionary.
        /// </summary>
        string IGetDataDictionary.DataDictionaryIdVersion
        {
            get { return dictionary.DataDictionaryIdVersion; }
        }

        /// <summary>
        /// Returns the dictionary that is set or fetched from the container.
        /// </summary>
        public IDataDictionary Dictionary
        {
            get { return dictionary; }
        }

        #endregion
    }
}
