using System;
using System.Collections;
using System.Threading;

using Zentevik.EvvaVex.Public.InformationModels;
using Zentevik.EvvaVex.Public.InformationModels.Dicom;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Private.InformationModels;

namespace Zentevik.EvvaVex.Private.Base.InformationModels.Piim
{
	/// <summary>
	/// Build a PIIM information model using the dorlelio dicom dictionary.
	/// </summary>
	public class PMSDICOMDataDictionaryFactory : MarshalByRefObject, IGetDataDictionary, IDataDictionaryFactoryCtl
	{
		private const string dataDictionaryIndexFile = "InformationModels/Piim/PIIMDataDictionaryIndex.apf";

		private static readonly string context = "DORLELIO_DICOM";
		
		private static IDataDictionary defaultPiimDictionary = null;

		private static bool initialized = false;

        /// <summary>
        /// Double-checked lock: the first instance loads the shared default dictionary once; later
        /// instances skip the lock once initialized is true.
        /// </summary>
        public PMSDICOMDataDictionaryFactory()
		{
			if(! initialized)
			{
				Monitor.Enter(typeof(PMSDICOMDataDictionaryFactory));
				try
				{
					if(! initialized)
					{
						try
						{
							// If loading fails, initialized stays false, so the next constructor
							// call tries again; this instance then keeps a null dictionary.
							defaultPiimDictionary = (IDataDictionary)Broker.GetBroker(context).CreateInstance("DataDictionary");
							// Needed because the field initializer ran before this line and copied
							// the still-null default.
							piimDictionary = defaultPiimDictionary;
							((IDataDictionaryModify)this.piimDictionary).Init(null, PMSDICOMDataDictionaryFactory.dataDictionaryIndexFile, InfoModelResourceLocator.assembly, true);
							initialized = true;
						}
						catch(Exception ex)
						{
							Log.LogUserRecoverableError(LogEvent.dorlelioDictionaryFactory, "Could not read DICOM dictionary", ex);
						}
					}
				}
				finally
				{
					Monitor.Exit(typeof(PMSDICOMDataDictionaryFactory));
				}
			}
			piimDictionary = defaultPiimDictionary;
		}

		/// <summary>
		/// use another dictionary index file 
		/// </summary>
		/// <param name="indexFile"></param>
		public virtual void UseDataDictionaryIndexFile(string indexFile)
		{
			if(LogEvent.repository.isOn)
				Log.LogInfo(LogEvent.repository, "Using alternative PIIM: InformationModels/Piim/PIIMDataDictionaryIndex.apf");
			// Cleared so Dictionary rebuilds its wrapper around the new dictionary instead of
			// returning the old one.
			wrappedPiimDictionary = null;
			// Only this instance switches; the shared default and other instances keep the
			// standard index file.
			piimDictionary = (IDataDictionary)Broker.GetBroker(context).CreateInstance("DataDictionary");
			try
			{
				((IDataDictionaryModify)piimDictionary).Init(null, indexFile, InfoModelResourceLocator.assembly, true);
			}
			catch(InitializationException ex)
			{
				// An index file that fails to load surfaces as FailException with error code 4 and
				// the file name; piimDictionary still holds the failed instance.
				FailException pex = new FailException(indexFile, ex);
				pex.ErrorCode = 4;
				throw pex;
			}
		}
		
		/// <summary>
		/// Always returns the default index path, even after UseDataDictionaryIndexFile picked
		/// another file.
		/// </summary>
		public virtual string DataDictionaryIndexFile
		{
			get {return dataDictionaryIndexFile;}
		}
		
		/// <summary>
		/// the issuer that issued the data dictionary
		/// </summary>
		public string DataDictionaryIdIssuer
		{
			get {return piimDictionary.DataDictionaryIdIssuer;}
		}

		/// <summary>
		/// the implementation id
		/// </summary>
		public string DataDictionaryIdModality
		{
			get {return piimDictionary.DataDictionaryIdModality;}
		}

		/// <summary>
		/// the version of the data coding the dictionary applies to
		/// </summary>
		public string DataDictionaryIdVersion
		{
			get {return piimDictionary.DataDictionaryIdVersion;}
		}

        /// <summary>
        /// The constructor sets it again after the first load, so an instance created while that
        /// load ran does not keep the still-null default.
        /// </summary>
        IDataDictionary piimDictionary = defaultPiimDictionary; // this will be replaced if an alternative dictionary is to be used


        /// <summary>
		/// get the wrapped data dictionary
		/// </summary>
		public virtual IDataDictionary Dictionary
		{
			get
			{
				// Built lazily and cached per instance; the wrapper maps DICOM SOP classes to PIIM
				// objects through DICOMSOPConstants.
				if(this.wrappedPiimDictionary == null)
				{
					IMultiDataDictionary mDD = (IMultiDataDictionary)Broker.GetBroker(context).CreateInstance("IMultiDataDictionary");
					mDD.Init(this.piimDictionary);
					mDD.PrimaryPredefinedMappings = (IDictionary)DICOMSOPConstants.sopToPIIMObjectHash;
					wrappedPiimDictionary = (IDataDictionary)mDD;
				}
				return wrappedPiimDictionary;
			}
		}

		private IDataDictionary wrappedPiimDictionary;
	}
}
