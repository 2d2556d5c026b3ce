/*
 * Pulls a selection of repository objects (ROIDs) by building a PullTree over the repository
 * client and cache, then handing each pull to one of two processors that the transfer settings
 * choose. InitializePull stores the settings, rebuilds the tree through SetSelection, and creates
 * a PIIM-to-DICOM processor when MustProcessImages is true, otherwise a DICOM-to-PIIM processor.
 * Processors are created on first use and reused until ResetPull, InitializePull or Close clears
 * them. The size, leaf and throttle members forward to the current tree when one exists. Close
 * releases the tree, clears the cache and closes the client.
 */
using System;
using System.Collections;
using System.Text;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using Zentevik.EvvaVex.Private.Base.Utilities.Config;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Interfaces.Config.Setting;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository.Client;
using Zentevik.EvvaVex.Private.Interfaces.Dicom.Piim;
using Zentevik.EvvaVex.Private.Interfaces.Process;
using Zentevik.EvvaVex.Private.Interfaces.Utilities;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository;

namespace Zentevik.EvvaVex.Private.Base.Repository.Client
{
public class PullClient: IPullClient, ISetUsageContext, ISetSelection, IGetNrOfLeaves, IDataSourceConnection, IInParamsConfiguration, IGetHierarchySize , IThrottleConnection
{
	private IRepositoryClient client;
	private IRepositoryCache cache;
	/// <summary>
	/// Replaced on every SetSelection. It is null before the first selection and after Close, which
	/// is why most members check it first.
	/// </summary>
	private PullTree pullTree;
	private bool sizeEstimationEnabled;
	private ITransferSettings transferSettings;
	private IDICOM2PIIMProcessor dicom2PIIMProcessor;
	private IPIIM2DICOMProcessor piim2DICOMProcessor;
	private IDataDictionary exportTargetDictionary;
	/// <summary>
	/// Set by Throttle and cleared by Unthrottle and Close. SetSelection reads it so that a newly
	/// built tree is throttled again.
	/// </summary>
	private bool throttlingEnabled;

	public PullClient(IRepositoryClient theRepositoryClient, IRepositoryCache theRepositoryCache)
	{
		client = theRepositoryClient;
		cache  = theRepositoryCache;
	}
  
	/// <summary>
	/// The processors are nulled before SetSelection so the Initialize methods cannot return early.
	/// They then build new processors bound to the new tree instead of keeping ones tied to the old
	/// tree.
	/// </summary>
	public virtual void InitializePull(string[] selectedROIDs, bool allowFrameSelection, ITransferSettings theTransferSettings)
	{
	    transferSettings = theTransferSettings;
	    piim2DICOMProcessor = null;
	    dicom2PIIMProcessor = null;

	    SetSelection(selectedROIDs, allowFrameSelection);
	    if(transferSettings.MustProcessImages())
	    {
		InitializePIIM2DICOMProcessor();
	    }
	    else
	    {
		InitializeDICOM2PIIMProcessor();
	    }
	}

	/// <summary>
	/// Only the processors are dropped. The tree and its selection stay, so the next PullObject
	/// builds a fresh processor over the same tree.
	/// </summary>
	public virtual void ResetPull()
	{
	    piim2DICOMProcessor = null;
	    dicom2PIIMProcessor = null;
        if (pullTree == null)
        {
            return;
        }
        pullTree.ResetPull();
	}
  
	/// <summary>
	/// The path is re-read from transferSettings on each call, so InitializePull must have stored
	/// settings first.
	/// </summary>
	public virtual IDataObject PullObject(ref int parentSequenceNumber,ref int transferControl, ref bool isOriginalObject)
	{
	    if (transferSettings.MustProcessImages())
	    {
		InitializePIIM2DICOMProcessor();
		return piim2DICOMProcessor.PullObject(ref parentSequenceNumber, ref transferControl, ref isOriginalObject);
	    }
	    InitializeDICOM2PIIMProcessor();
	    return dicom2PIIMProcessor.PullObject(ref parentSequenceNumber, ref transferControl, ref isOriginalObject);
	}

	public virtual void GetPulledStatus(string objectTypeLevel, ISet pulledObjects, ISet notPulledObjects)
	{
	    if(pullTree == null)
	    {
		return;
	    }
	    pullTree.GetPulledStatus(objectTypeLevel, pulledObjects, notPulledObjects);
	}
        
	/// <summary>
	/// Relies on the PIIM-to-DICOM processor already existing, which means a pull on the
	/// image-processing path.
	/// </summary>
	public virtual IDataObject GetAssociatedObject(IDataObject dataObject)
	{
	    return piim2DICOMProcessor.GetAssociatedPresentationState(dataObject);
	}

	public virtual void ToStringBuilder(StringBuilder buffer)
	{
        buffer.Append("PullClient's cache:");
        buffer.Append(SystemConstants.eol);
		if (cache == null ) {	            
            buffer.Append("  cache = null");
            buffer.Append(SystemConstants.eol);
	    return;
	}        
	    cache.ToStringBuffer(buffer);
	}

	/// <summary>
	/// Additional ROIDs extend the existing tree and processor. When a DICOM-to-PIIM processor
	/// exists, the call logs and throws instead.
	/// </summary>
	public virtual void AddAdditionalRoids(string[] additionalROIDs, bool allowFrameSelection)
	{
	    lock(this)
	    {
		if(dicom2PIIMProcessor!=null)
		{
		   Log.LogInfoAlways(LogEvent.repositoryClientException,  LogFormat.ClassName(this) + "Interactive Import not yet supported");
		   throw(new FailException("Interactive Import not yet supported"));
	    }
		pullTree.SetSelectedROIDs(additionalROIDs, allowFrameSelection, transferSettings);
		piim2DICOMProcessor.AddAdditionalTasks();
	    }
	}
        
	/// <summary>
	/// Nulls every reference after release, so the cache is cleared and the client closed only
	/// once.
	/// </summary>
	public virtual void Close()
	{
		throttlingEnabled = false;
        if(pullTree!=null)
		{
			pullTree.ReleaseDataObjects();
			pullTree = null;
		}
		if(cache!=null)
		{
			cache.Clear(null, ObjectTypeLevel.Null);
			cache = null;
		}
		if(client!=null)
		{
			client.Close();
			client = null;
		}
		piim2DICOMProcessor = null;
		dicom2PIIMProcessor	= null;
		transferSettings    = null;
		exportTargetDictionary = null;
	}  

	/// <summary>
	/// Each call discards the previous tree and its selection.
	/// </summary>
	public virtual void SetSelection(string[] theSelectedROIDS,bool allowFrameSelection)
	{
	    pullTree = new PullTree(client,cache);
		
		// Only ReverseThrottle with a rate of 0 is reapplied. The type and rate last passed to
		// Throttle are not stored.
		if (throttlingEnabled)
		{
			((IThrottleConnection)pullTree)?.Throttle(ThrottleType.ReverseThrottle, 0);
		}
		
	    pullTree.SetSelectedROIDs(theSelectedROIDS, allowFrameSelection, transferSettings);
	}
        
	/// <summary>
	/// Wraps the ref overload under the instance lock, starting both outputs at 0. The
	/// isOriginalObject result is discarded.
	/// </summary>
	public virtual IDataObject PullObject(out int parentSequenceNumber,out int transferControl)
	{
	    lock(this)
	    {
		bool isOriginalObject = false;
		parentSequenceNumber = 0;
		transferControl = 0;
		return PullObject(ref	  parentSequenceNumber,
				  ref transferControl,
				  ref isOriginalObject);
	    }
	}
        
	/// <summary>
	/// Always throws, whatever state the client is in.
	/// </summary>
	public virtual IList PullObjects(out int parentSequenceNumber, out int transferControl)
	{
	    lock(this)
	    {
		throw(new SystemException("Function not supported"));
	    }
	}

	public virtual void CloseSourceConnection()
	{
	    Close();
	}

	public virtual void SetACPImportContext(IDataDictionary targetDataDictionary, IDataObject targetConfigData)
	{
	    exportTargetDictionary = targetDataDictionary;
	}

	/// <summary>
	/// Prefers the PIIM-to-DICOM processor's count, then the tree's count, and otherwise 0.
	/// </summary>
	public int NrOfLeaves
	{
	    get 
	    {
		if(piim2DICOMProcessor!=null)
		{
		    return piim2DICOMProcessor.NrOfLeaves;
		}
		if(pullTree==null)
		{
		    return 0;
		}

		return pullTree.NrOfLeaves;
	    }
	}

	public int ProgressUnitCount
	{
	    get 
	    {
		if(piim2DICOMProcessor!=null)
		{
		    return piim2DICOMProcessor.ProgressUnitCount;
		}
		if(pullTree==null)
		{
		    return 0;
		}

		return pullTree.ProgressUnitCount;
	    }
	}
        
	/// <summary>
	/// Returns 0 when estimation is disabled or no selection exists. Callers cannot tell either
	/// case from an empty selection.
	/// </summary>
	public long EstimatedTotalPullSize
	{
	    get
	    {
		if(!sizeEstimationEnabled)
		{
		    return 0;
		}
		if(pullTree==null)
		{
		    return 0;
		}
		return pullTree.GetTotalSize();
	    }
	}
        
	public bool SizeEstimationEnabled
	{
	    get
	    {
		return sizeEstimationEnabled;
	    }
	    set 
	    {
		sizeEstimationEnabled = value;
	    }
	}

	private IDataObject inParamsData;
	public IDataObject InParamsData 
	{
	    get
	    {
		return inParamsData;
	    }
	    set
	    {
		inParamsData = value;
	    }
	}

	/// <summary>
	/// Does nothing if the processor already exists. InParamsData reaches the processor only when
	/// it was set before this first creation.
	/// </summary>
	private void InitializePIIM2DICOMProcessor()
	{
	    if(piim2DICOMProcessor!=null)
	    {
		return;
	    }
	    piim2DICOMProcessor = Factory.CreateIPIIM2DICOMProcessor();
	    if(inParamsData!=null && piim2DICOMProcessor is IInParamsConfiguration)
	    {
		((IInParamsConfiguration)piim2DICOMProcessor).InParamsData = inParamsData;
	    }
	    piim2DICOMProcessor.Init((IPullFromLeafClient)pullTree, transferSettings);
	    
	}

	private void InitializeDICOM2PIIMProcessor()
	{
	    if(dicom2PIIMProcessor!=null)
	    {
		return;
	    }
	    dicom2PIIMProcessor = Factory.CreateIDICOM2PIIMProcessor();
	    // With no tree yet, the processor reads straight from the repository client.
	    dicom2PIIMProcessor.Init(pullTree == null ? (IDataSourceConnection) client : pullTree, transferSettings);
	    if(dicom2PIIMProcessor is ISetUsageContext)
	    {
		((ISetUsageContext)dicom2PIIMProcessor).SetACPImportContext(exportTargetDictionary, null);
	    }
	}

	/// <summary>
	/// Returns null when no tree exists.
	/// </summary>
	public RoidVsSize[] GetChildrenSizesOfRoid(string roid)
	{
	    if(pullTree != null)
	    {
		return pullTree.GetChildrenSizesOfRoid(roid);
	    }
	    return null;
	}

	/// <summary>
	/// Returns 0 when no tree exists.
	/// </summary>
	public long GetSizeOfRoid(string roid)
	{
	    if(pullTree != null)
	    {
		return pullTree.GetSizeOfRoid(roid);
	    }
	    return 0;
	}

	/// <summary>
	/// The flag is set even with no tree, so a tree built later by SetSelection is still throttled.
	/// </summary>
	public void Throttle(ThrottleType throttleType, int rateInKbps)
	{
		throttlingEnabled = true;
		((IThrottleConnection)pullTree)?.Throttle(throttleType, rateInKbps);
	}

	public void Unthrottle()
	{
		throttlingEnabled = false;
		((IThrottleConnection)pullTree)?.Unthrottle();
	}
}
}
