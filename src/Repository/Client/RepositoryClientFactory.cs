using System;
using System.Collections;
using System.Collections.Generic;

using Zentevik.EvvaVex.Private.Interfaces.Utilities;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository;
using Zentevik.EvvaVex.Private.Interfaces.Config.Setting;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;

using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository;

namespace Zentevik.EvvaVex.Private.Base.Repository.Client
{
    /// <summary>
    /// This RepositoryFactory handles the retrieval of RepositoryDefinitions and creation of RepositoryClient-instances.<br/>
    /// RepositoryDefinitions are fetched through the use of an IConfigurationAccessLayer through its RepositoryDefinitions funcionality.<br/>
    ///     This returned IList should contain IDataObjects conforming to the IRepositoryDefinitionDataObject attribute dictionary.<br/>
    /// <b>Internal Use Only</b>
    /// </summary>
    public class RepositoryClientFactory : IRepositoryClientFactory
    {
        /// <summary>RepositoryDefinition objects which is consumed by GetRepositoryClient.</summary>
        private static ArrayList repositoryDefinitions;
        /// <summary>Dictionary with RepositoryID to definition mapping.</summary>
        private Dictionary<string, IRepositoryDefinition> definitionsDictionary;

        public virtual IList RepositoryDefinitions()
        {
            // The outer null check avoids taking the lock once the list is built; the second check
            // inside the lock stops two threads that both saw null from loading the definitions
            // twice.
            if (repositoryDefinitions == null)
            {
                // The lock is taken on the type object because repositoryDefinitions is static and
                // shared by every factory instance.
                lock (typeof(RepositoryClientFactory))
                {
                    if (repositoryDefinitions == null)
                    {
                        ArrayList tempList;
                        // Without a configuration access layer, both the list and the lookup
                        // dictionary are left empty, so every lookup by ID later returns null.
                        IConfigurationAccessLayer configHandler = Factory.ConfigurationAccessLayer;
                        if (configHandler != null)
                        {
                            // Each entry is cast to IDataObject below, so any other kind of
                            // element in the configured list throws InvalidCastException.
                            IList config = configHandler.RepositoryDefinitions;

                            int listCount = config.Count;
                            tempList = new ArrayList(listCount);
                            //- > Ordinal since its the most efficient way. If culture-dependant mathing is needed at some time it might be it's needed to use CurrentCultureIgnoreCase
                            definitionsDictionary = new Dictionary<string, IRepositoryDefinition>(listCount, StringComparer.Ordinal);

                            IDataObject definitionObject;
                            IRepositoryDefinition definition;
                            for (int i = 0; i < listCount; i++)
                            {
                                definitionObject = (IDataObject)config[i];
                                definition = new RepositoryDefinition(definitionObject);
                                tempList.Add(definition);
                                // The indexer is used instead of Add, so a duplicate repository ID
                                // never throws: the later definition wins in the dictionary, while
                                // both stay in the list.
                                definitionsDictionary[definition.RepositoryID] = definition;
                            }

                        }
                        else
                        {
                            tempList = new ArrayList(1);
                            definitionsDictionary = new Dictionary<string, IRepositoryDefinition>(1, StringComparer.Ordinal);
                        }
                        // The static field is assigned only after the dictionary and list are
                        // complete, so a thread passing the unlocked check never sees a
                        // half-filled list.
                        repositoryDefinitions = tempList;
                    }
                }
            }
            // The shared list itself is returned, so a caller that changes it changes what every
            // factory instance sees.
            return repositoryDefinitions;
        }


        /// <summary>
        /// For a given repository, create a repository client connected to that repository.
        /// </summary>
        public virtual IRepositoryClient GetRepositoryClient(IRepositoryDefinition repositoryDefinition)
        {
            // A null definition gives a null client rather than an exception, so an unknown
            // repository ID reaches callers as null.
            if (repositoryDefinition == null)
            {
                return null;
            }

            IRepositoryClient result = new RepositoryClient(repositoryDefinition);

            return result;
        }

        public virtual ISynchronizedRepositoryClient GetSynchronizedRepositoryClient(IRepositoryDefinition repositoryDefinition)
        {
            if (repositoryDefinition == null)
            {
                return null;
            }

            ISynchronizedRepositoryClient result = new SynchronizedRepositoryClient(repositoryDefinition);

            return result;
        }


        /// <summary>
        /// For a given repository ID, create a repository client connected to that repository which implements the well-defined CORE interface. 
        /// </summary>
        /// <param name="repositoryID">The repository id</param>
        /// <returns>A repository client</returns>
        public virtual IRepositoryClient GetRepositoryClient(string repositoryID)
        {
            // Null or empty IDs and IDs with no definition all produce null here.
            return GetRepositoryClient(GetRepositoryDefinition(repositoryID));
        }




        public virtual ISynchronizedRepositoryClient GetSynchronizedRepositoryClient(string repositoryID)
        {
            return GetSynchronizedRepositoryClient(GetRepositoryDefinition(repositoryID));
        }

        public virtual IRepositoryClient GetRepositoryClient(IDataRepositoryConnection connection)
        {
            // A repository client passed as the connection is unwrapped to its inner connection,
            // so the new client never wraps another client.
            IRepositoryClient asRepositoryClient = connection as IRepositoryClient;
            if (asRepositoryClient != null)
            {
                connection = asRepositoryClient.RepositoryConnection;
            }
            return new RepositoryClient(connection);
        }

        public virtual ISynchronizedRepositoryClient GetSynchronizedRepositoryClient(IDataRepositoryConnection connection)
        {
            IRepositoryClient asRepositoryClient = connection as IRepositoryClient;
            if (asRepositoryClient != null)
            {
                connection = asRepositoryClient.RepositoryConnection;
            }
            return new SynchronizedRepositoryClient(connection);
        }

        /// <summary>
        /// Returns the definition whose RepositoryID equals the given ID exactly (ordinal,
        /// case-sensitive), or null when there is none.
        /// </summary>
        private IRepositoryDefinition GetRepositoryDefinition(string repositoryID)
        {
            if (string.IsNullOrEmpty(repositoryID))
            {
                return null;
            }

            // Called for its side effect: it loads the definitions and fills definitionsDictionary
            // on first use.
            RepositoryDefinitions();
            if (repositoryDefinitions == null)
            {
                return null;
            }

            IRepositoryDefinition tmpRepDef;
            // definitionsDictionary is per instance while the list is static; an instance created
            // after the list was loaded has no dictionary and falls through to the linear scan
            // below.
            if (definitionsDictionary != null && definitionsDictionary.TryGetValue(repositoryID, out tmpRepDef))
            {
                return tmpRepDef;
            }

            //This is for backwards compatibility
            for (int i = 0; i < repositoryDefinitions.Count; i++)
            {
                IRepositoryDefinition def = (IRepositoryDefinition)repositoryDefinitions[i];
                string repId = def.RepositoryID;
                // Equals on strings is an ordinal comparison, so the scan matches the same IDs as
                // the dictionary lookup.
                if (!string.IsNullOrEmpty(repId) && repId.Equals(repositoryID))
                {
                    return def;
                }
            }
            return null;
        }
    }
}
