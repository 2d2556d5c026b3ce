using System;
using System.IO;
using System.Collections;
using Zentevik.EvvaVex.Public.Interfaces.Miscellaneous;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Base.Utilities;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels

	{
	/// <summary>
	/// A process-wide cache keyed by directory plus index file name. Entries are never removed.
	/// </summary>
	public class DataDictionaryCache

		{

		/* table for caching dictionary objects */
		private static Hashtable cachedDictionaries = Hashtable.Synchronized(new Hashtable());

		/* provide public interface to access synchronized dictionary object */
		public static System.Object GetLockObject()

			{
            // Callers lock on this to make check-then-create atomic with the cache's own
            // synchronization. The monitor is reentrant, so nested locks by the same thread are
            // fine.
            return (cachedDictionaries.SyncRoot);
			}


        //
		// private methods to access table of cached dictionaries
		//

		// return the dictionary from cache or null if not present.
		// call in synchronized block!
		private static  IDataDictionary GetCachedDictionary(String key)

			{
			return((IDataDictionary)cachedDictionaries[key]);
			}


		// put the dictionary into cache
		// call in synchronized block!
		private static  void PutCachedDictionary(String key, IDataDictionary dictionary)

			{
			cachedDictionaries[key] = dictionary;
			}

		//********************************public methods**************************************

		// externally register a data dictionary;
		// using this function allows to control the life time of registered dictionaries;
		// in addition testing with different data dictionaries is possible without interferring with other tests running on the same machine;
		// the registered dictionary persists till the application terminates.
		//
		// the value of the parameter 'indexFileName' cannot be NULL.
		public static IDataDictionary GetDataDictionary(String searchDir, String indexFileName)

			{
			if (indexFileName == null)
				throw new FailException("No index file name specified.");

			String key;
			if (searchDir == null)
				key = "NULL" + indexFileName;
			else
				key = Path.Combine(searchDir,indexFileName);

            IDataDictionary result;

			lock (GetLockObject())

				{
				result = GetCachedDictionary(key);
				} // lock

			return result;
			}


		// get the registered dictionary named by the attributes given in the initObject.
		//
		// the attributes are of data type string but not of DCS strings. they are of the respective c-sharp type;
		// they are claimed immutable.
		//
		// in testing, this allows to use objects created with ioit1/fileInput to initialize the dictionary.
		// thereby not having to trick either fileInput to access nonroot attributes, or any other code to access IOITStrings;
		// initOject may be the 'topObject' of a CommEco route; thus the dictionary may be initialized via the routeTag bearing
		// initOject.
		public static IDataDictionary GetDataDictionary(IDataObject initObject)

			{
			// Either value may be null, and a null index file name makes the overload below throw
			// FailException.
			String searchDir = DAIUtil.GetStringValue(initObject,0x30011024u);
			String indexFileName = DAIUtil.GetStringValue(initObject,0x30015004u);

			IDataDictionary dict;

			lock (GetLockObject())

				{
				dict = GetDataDictionary(searchDir, indexFileName);
				} // lock

			return dict;
			}


		// externally register a data dictionary;
		// other applications in the same process will get the dictionary, when
		// they create a dictionary with the same arguments for creation
		public static IDataDictionary PutDataDictionary(String searchDir, String indexFileName, IDataDictionary dictionary)

			{
			if (indexFileName == null)
				throw new FailException("No index file name specified.");

			if (dictionary == null)
				throw new FailException("Given dictionary is null.");

			String key;
			if (searchDir == null)
				key = "NULL" + indexFileName;
			else
				key = Path.Combine(searchDir,indexFileName);

			IDataDictionary cached;
			IDataDictionary result;

			lock (GetLockObject())

				{
				// The first registered dictionary wins. A later caller gets the cached instance
				// back instead of its own argument.
				cached = GetCachedDictionary(key);

				if (cached == null)
					PutCachedDictionary(key,dictionary);
				else
					dictionary = cached;

				result = dictionary;
				} // lock

			return result;
			}


		// nobody should ever need an instance
		public DataDictionaryCache()

			{
			}
		}

	}
