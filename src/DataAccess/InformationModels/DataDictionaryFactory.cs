using System;


using Zentevik.EvvaVex.Public.Interfaces.Miscellaneous;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Private.Base.Utilities;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

using System.Reflection;


namespace Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels

	{
	/// <summary>
	/// Internal. Factory for data dictionary materials;
	/// This type should not be used directly, but either via the public broker "DataDictionary.(Pkg)DataDictionaryFactory.ServicePoint" or the static methods.
	/// This class implements the IDataDictionaryFactory interface.
	/// </summary>

	public class DataDictionaryFactory : MarshalByRefObject, IDataDictionaryFactory, IPkgDataDictionaryFactory

		{

		////////////////////////////////////////////////////////////////////
		// creator part
		////////////////////////////////////////////////////////////////////


		// create a dictionary from the definition files given under directory
		// and specified  by the indexFileName;
		// system fallback is used if fallback not null and specified information model is not found
		// uses the data dictionary cache
		//
		// to be used by internal code
		public static IDataDictionary CreateDataDictionary(String brokerContext, String directory, String fileName, Assembly fallback)

			{
			/* create dictionary if necessary and add to cache */
			IDataDictionary dictionary = GetCachedDataDictionary(brokerContext, directory, fileName, fallback);

			return (dictionary);
			}

		// to be used by internal code
		public static IDataDictionary CreateDataDictionary(String searchDir, String indexFileName, Assembly fallback)

			{
			return (CreateDataDictionary(null,searchDir,indexFileName,fallback));
			}

		// to be used by internal code; in particular by test code outside of this package
		public static IDataDictionary CreateDataDictionary(String directory, String fileName)

			{
			return (CreateDataDictionary(directory,fileName,null));
			}


		// for internal use
		// get the data dictionary from the cache or create and let it also be stored in the cache
		public static IDataDictionary GetCachedDataDictionary(String searchDir, String indexFileName, Assembly assembly)

			{
			return (GetCachedDataDictionary("DEFAULT",searchDir,indexFileName,assembly));
			}

		// for internal use
		public static IDataDictionary GetCachedDataDictionary(IDataObject initObject, Assembly fallback)

			{
			// Uses the same two attributes as DataDictionaryCache, so both resolve to the same
			// cache key.
			var searchDir = DAIUtil.GetStringValue(initObject,0x30011024u);
			var indexFileName = DAIUtil.GetStringValue(initObject,0x30015004u);

			return (GetCachedDataDictionary(searchDir,indexFileName,fallback));
			}

		// modify broker context
		// for internal use
		// get the data dictionary from the cache or create and let it also be stored in the cache
		public static IDataDictionary GetCachedDataDictionary(String brokerContext, String searchDir, String indexFileName, Assembly fallback)

			{
			/* get dictionary from cache */
			IDataDictionary dictionary = DataDictionaryCache.GetDataDictionary(searchDir,indexFileName);

 			// Double-checked lookup: the unlocked read avoids locking when the dictionary is
 			// cached. The second read under the lock stops two threads from both building the
 			// dictionary.
 			if (dictionary == null)

				{
				lock(DataDictionaryCache.GetLockObject())

					{
					dictionary = DataDictionaryCache.GetDataDictionary(searchDir,indexFileName);

					if (dictionary == null)

						{
						// A null context falls back to the same default the three-argument
						// overload passes.
						if (brokerContext == null)
							brokerContext = "DEFAULT";

						try

							{
							// Init runs while the cache lock is held, so other callers wait for
							// the first build of any dictionary.
							dictionary = (IDataDictionary) Broker.CreateInstance("DataDictionary",brokerContext);
							((IDataDictionaryModify) (object) dictionary).Init(searchDir,indexFileName,fallback,true);

							/* put dictionary to cache */
							dictionary = DataDictionaryCache.PutDataDictionary(searchDir,indexFileName,dictionary);
							}

						catch (Exception e)

							{
							// wrap into FailException and set logged to true,
							// so the error is not logged a second time
							FailException res = new FailException(indexFileName,e);
							Log.LogUserRecoverableError(LogEvent.dataDictionary,LogFormat.Exception(e),e);

							// Marked as logged, so callers that log FailException do not report it
							// twice.
							res.AlreadyLogged = true;
							throw res;
							}
						} // if (dictionary == null)
					} // lock
				} // if (dictionary == null)

			return dictionary;
			}

		//////////////////////////

		// Create an extended dictionary based on another dictionary. The base dictionary can be obtained by calling CreateDataDictionary(). 
		// For example, for a product specific dictionary, which depends on the generic dictionary, you will use this method. The 
		// dictionaries are stored in different files. If no second file is given, the one provided for the base dictionary will be used.
		// <returns> Dictionary that consists of base dictionary, extended with contents read from the given file(s). </returns>
		// <param name="BaseDictionary">The dictionary that contains basic entries and that will be extended with new entries.</param>
		// <param name="directoryName">The directory where the improved dictionary file is located. Null if current directory.</param>
		// <param name="fileName">The file with the improved new dictionary.</param>
		public static IDataDictionary CreateExtendedDataDictionary(IDataDictionary baseDictionary, String directoryName, String fileName)

			{
			// Extended dictionaries bypass the cache; each call builds a new instance.
			DataDictionary extendedDictionary = new DataDictionary();

			extendedDictionary.Init(baseDictionary,directoryName,fileName,null,true);
			return (IDataDictionary) extendedDictionary;
			}

		IDataDictionary IDataDictionaryFactory.CreateDataDictionary(String directory, String fileName)
			{
			return (CreateDataDictionary(directory,fileName));
			}

		IDataDictionary IDataDictionaryFactory.CreateExtendedDataDictionary(IDataDictionary baseDictionary, String directoryName, String fileName)
			{
			return (CreateExtendedDataDictionary(baseDictionary,directoryName,fileName));
			}

		IDataDictionary IPkgDataDictionaryFactory.CreateDataDictionary(string searchDir,string indexFileName, Assembly fallback)
			{
			// Passes a null broker context, so the default context is used.
			return (CreateDataDictionary(null,searchDir,indexFileName,fallback));
			}

		//	end of creator part
		////////////////////////////////////////////////////////////////////

		}
	}
