/*
 * Turns a selection of repository objects into a reduced pull tree and hands its objects out one
 * at a time with running sequence numbers. A selection arrives through SetSelectedROIDs or
 * SelectedKeys, both of which call MakeTree. MakeTree drops entries that have a selected ancestor,
 * then either groups leaf data objects per series or records leaf keys, and relinks what remains
 * under the cache root. PullObject then walks that tree, merging consecutive duplicate MR series
 * or examinations. Size, progress and presentation-state lookups read the same fields, so a
 * selection must be made before pulling or sizing.
 */
using Zentevik.EvvaVex.Private.Base.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Base.DataAccess.Repository.Transfer.ObjectProcess;
using Zentevik.EvvaVex.Private.Base.Utilities;
using Zentevik.EvvaVex.Private.Base.Utilities.BootStrapping;
using Zentevik.EvvaVex.Private.Base.Utilities.Collections;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Base.Utilities.StorableObject;
using Zentevik.EvvaVex.Private.Interfaces.Config.Setting;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository.Client;
using Zentevik.EvvaVex.Private.Interfaces.Database.Repository;
using Zentevik.EvvaVex.Private.Interfaces.Dicom.Piim;
using Zentevik.EvvaVex.Private.Interfaces.Utilities;
using Zentevik.EvvaVex.Private.Interfaces.Utilities.Collections.Generic;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;

namespace Zentevik.EvvaVex.Private.Base.Repository.Client
{
    /// <summary>
    /// One instance holds the state of one transfer: the tree, the running sequence number, the
    /// last series and exam pulled, and the selection maps. No locks are taken; the only field
    /// written for other threads is the volatile throttling flag.
    /// </summary>
    public class PullTree : IPullFromLeafClient, IGetHierarchySize, IDataSourceConnection, IThrottleConnection
    {
        /// <summary>
        /// Bytes added per leaf by GetEstimatedLeavesSize, and the whole per-leaf estimate when a
        /// multi-frame leaf reports no frames.
        /// </summary>
        private const int estimatedHeaderSize = 4096;

        // attribute tags
        private const uint seriesInstanceUidTag = 0x0020000E;
        /// <summary>
        /// Read by RemoveDuplicateExamination; values are compared ignoring case with the invariant
        /// culture.
        /// </summary>
        private const uint examinationUidTag = 0x2001116C;
        /// <summary>
        /// The SOP class UID is paired with the SOP instance UID as { class, instance } in every
        /// image-info entry built here.
        /// </summary>
        private const uint sopClassUidTag = 0x00080016;
        private const uint sopInstanceUidTag = 0x00080018;
        /// <summary>
        /// The window and rescale tags are the five attributes FillImageLutInfo copies into each
        /// LUT object.
        /// </summary>
        private const uint windowCenterTag = 0x00281050;
        private const uint windowWidthTag = 0x00281051;
        private const uint rescaleInterceptTag = 0x00281052;
        private const uint rescaleSlopeTag = 0x00281053;
        private const uint rescaleTypeTag = 0x00281054;
        /// <summary>
        /// A type whose definition declares this attribute counts as MR multi-frame in
        /// IsMrMultiFrame. The element count of its value sets how many sequence numbers
        /// PullStorableObject reserves.
        /// </summary>
        private const uint perFrameFunctionalGroupsTag = 0x10011011;
        /// <summary>
        /// For a VolumeSet leaf that has this attribute, ProgressUnitCount uses its value in place
        /// of any frame or voxel count.
        /// </summary>
        private const uint numberOfVolumesInSetTag = 0x200170AB;

        // transfer control values
        private const int firstItem = 0;
        /// <summary>
        /// PullStorableObject reports firstItem when the sequence number was 1 before the pull,
        /// nextItem for later pulls, and lastItem when there is no tree or nothing is left.
        /// </summary>
        private const int nextItem = 1;
        private const int lastItem = 2;

        /// <summary>
        /// Both the client and the cache are released and set to null by CloseSourceConnection,
        /// after which no further pull or lookup can reach them.
        /// </summary>
        private IRepositoryClient client;
        private IRepositoryCache cache;
        private IStorableObjectKey rootKey;
        /// <summary>
        /// Filled only on the key path of MakeTree, when images need not be processed. Keys from
        /// every selection accumulate here, and NrOfLeaves, ProgressUnitCount and
        /// RemoveLeavesFromCache all read them.
        /// </summary>
        private IList leafKeys;
        /// <summary>
        /// A list of groups, where each group is an IList of leaf data objects of one series and
        /// object type. Groups accumulate over selections, while addedSeriesChildrenList is rebuilt
        /// for each selection and holds only the latest groups.
        /// </summary>
        private IList seriesChildrenList;
        private IList addedSeriesChildrenList;
        /// <summary>
        /// The group being built during the recursive walk. It is flushed into both group lists
        /// when the parent or type changes, at a series boundary, or at the last element.
        /// </summary>
        private IList selectedLeafObjects;
        /// <summary>
        /// A cache for GetTotalSize. Zero means not yet computed, so a real total of zero is
        /// computed again on every call.
        /// </summary>
        private long totalSize;

        /// <summary>
        /// These keep the leaf between PullObjectFromLeaf calls. While the same leaf instance is
        /// passed, the wrapped storable object is reused and walked downward one level per call.
        /// </summary>
        private IStorableObject pullLeafObject;
        private IDataObject originalLeafObject;
        /// <summary>
        /// selectedROIDs collects the ROIDs of every SetSelectedROIDs call for the selection maps;
        /// addedROIDs holds only the ROIDs passed to the latest call.
        /// </summary>
        private ArrayList selectedROIDs;
        private ArrayList addedROIDs;
        /// <summary>
        /// Set by AddKeysAtLeafLevel and never cleared here. They make NrOfLeaves and
        /// ProgressUnitCount scan every key instead of using the plain key count.
        /// </summary>
        private bool mfImageKeyAdded;
        private bool frameKeyAdded;
        /// <summary>
        /// Merging only compares against the directly preceding MR series or examination.
        /// PullObject clears the series fields when it pulls a higher level object.
        /// </summary>
        private IStorableObject lastSeriesPulled;
        private string lastSeriesPulledUID;
        private IStorableObject lastExamPulled;
        private string lastExamUID;
        /// <summary>
        /// The next number to give a pulled object. It starts at 1, is reset by ResetPull, and is
        /// lowered again when a duplicate series or exam is merged away.
        /// </summary>
        private int pullSequenceNumber = 1;
        private ITransferSettings transferSettings;
        /// <summary>
        /// Before the first selection MakeTree empties the root's child list. Later selections only
        /// add parent links to the tree built so far.
        /// </summary>
        private bool initialized;

        // added for selection processing.
        private IStorableObjectKey parentKey;
        private string selectedObjectType;
        /// <summary>
        /// Keyed by series UID. A null value means the whole series is selected and its image list
        /// is filled lazily by PopulateImageInfo; a list means only those images were selected.
        /// </summary>
        private IDictionary<string, IList<string[]>> seriesToSelectedImages;
        /// <summary>
        /// Keyed by series UID: one LUT data object per listed image, built on demand and kept
        /// until the instance is discarded.
        /// </summary>
        private IDictionary<string, IList<IDataObject>> seriesToImageLuts;
        /// <summary>
        /// Series UID to the ROIDs of the series objects carrying it. imageUIDToROID maps a SOP
        /// instance UID to the ROID of the first image seen with it.
        /// </summary>
        private IDictionary<string, IList<string>> seriesUIDToROID;
        private IDictionary<string, string> imageUIDToROID;
        /// <summary>
        /// Checked again on each read while false; once true it stays true.
        /// </summary>
        private bool validConnectionForSizeEstimation = false;

        /// <summary>
        /// The sleep length, in milliseconds, for each throttling pause, read once per process with
        /// a default of 1000.
        /// </summary>
        private static int sleepTimeDuringThrottling = Wall.RootGetInt("SuspendResumeFramework", "sleepTimeDuringThrottlingInPullTree", 1000);
        /// <summary>
        /// Set and cleared by Throttle and Unthrottle, possibly from another thread. The long loops
        /// read it before each item.
        /// </summary>
        private volatile bool throttlingEnabled = false;

        /// <summary>
        /// The client and cache are used unchanged. No tree exists until a selection is set, so
        /// pulls before that report lastItem.
        /// </summary>
        protected internal PullTree(IRepositoryClient theRepositoryClient, IRepositoryCache theRepositoryCache)
        {
            this.client = theRepositoryClient;
            this.cache = theRepositoryCache;
        }

        /// <summary>
        /// Resets the pull state held by the root object and the sequence counter. The
        /// duplicate-tracking fields, the cached total size and the remembered original leaf are
        /// left as they are.
        /// </summary>
        public virtual void ResetPull()
        {
            if (rootKey != null)
            {
                IStorableObject rootObject = rootKey.StorableObject;
                rootObject.ResetPull();
            }
            this.pullSequenceNumber = 1;
            this.pullLeafObject = null;
        }

        /// <summary>
        /// isOriginalObject is always set true. When a pulled MR series or examination turns out to
        /// duplicate the previous one, its children are merged into the earlier object and the call
        /// recurses, so the caller gets the next real object. For example, pulling MR series S1
        /// with UID 1, its images, then S2 with UID 1 moves S2's children under S1 and returns what
        /// follows S2. Each run of duplicates adds one level of recursion.
        /// </summary>
        public virtual IDataObject PullObject(ref int parentSequenceNumber, ref int transferControl, ref bool isOriginalObject)
        {
            isOriginalObject = true;
            IStorableObject pulledStorableObject = PullStorableObject(ref parentSequenceNumber, ref transferControl);
            if (pulledStorableObject != null)
            {
                if (pulledStorableObject.IsKindOfObjectType("MRSeries"))
                {
                    if (RemoveDuplicateSeries(pulledStorableObject))
                    {
                        return PullObject(ref parentSequenceNumber, ref transferControl, ref isOriginalObject);
                    }
                }
                else if (pulledStorableObject.IsKindOfObjectType("Examination"))
                {
                    if (RemoveDuplicateExamination(pulledStorableObject))
                    {
                        return PullObject(ref parentSequenceNumber, ref transferControl, ref isOriginalObject);
                    }
                }
                else  if (!(pulledStorableObject.IsLeaf || pulledStorableObject.IsKindOfObjectType("Frame") || pulledStorableObject.IsKindOfObjectType("Voxel") ||
                            pulledStorableObject.IsKindOfObjectType("Series")))
                {
                    // Pulling any object that is not a leaf, Frame, Voxel, Series, MR series or
                    // Examination ends the run of possible duplicates. Such objects are higher
                    // levels such as a study, and after this a series or exam with an equal UID is
                    // kept as new. lastExamUID is left set, but a null lastExamPulled makes the
                    // next exam start a fresh comparison.
                    this.lastSeriesPulled = null;
                    this.lastSeriesPulledUID = null;
                    this.lastExamPulled = null;
                }
                // Pulled leaves are taken out of the cache before ForceCopyNow is called on the
                // object handed back.
                RemoveLeafFromCache(pulledStorableObject);
                pulledStorableObject.ForceCopyNow();
            }
            return pulledStorableObject;
        }

        /// <summary>
        /// The first MR series pulled, or one whose UID differs from the previous one, is only
        /// recorded and false is returned. A series with an equal UID has its children moved onto
        /// the recorded series and its own key removed from the recorded series' parent. The
        /// parent's CurrentPullChild is pointed at the recorded series and the sequence number it
        /// consumed is given back; the method then returns true.
        /// </summary>
        private bool RemoveDuplicateSeries(IStorableObject pulledSeries)
        {
            string seriesUID = DAIUtil.GetStringValue(pulledSeries, seriesInstanceUidTag);
            if (this.lastSeriesPulled == null)
            {
                this.lastSeriesPulled = pulledSeries;
                this.lastSeriesPulledUID = seriesUID;
                return false;
            }

            // This UID comparison is exact and case-sensitive, unlike the examination comparison
            // in SameAsLastExam.
            if (seriesUID.Equals(this.lastSeriesPulledUID))
            {
                // The child list is detached first and replaced by an empty one, so the duplicate
                // keeps no children while they are added to the kept series.
                IList children = pulledSeries.ChildKeys;
                pulledSeries.ChildKeys = new ArrayList();
                IEnumerator childEnum = children.GetEnumerator();
                while (childEnum.MoveNext())
                {
                    IStorableObjectKey child = (IStorableObjectKey)childEnum.Current;
                    lastSeriesPulled.AddChildKey(child);
                }
                IStorableObject parentObject = lastSeriesPulled.ParentKey.StorableObject;
                parentObject.RemoveChildKey(pulledSeries.Key);
                parentObject.CurrentPullChild = lastSeriesPulled.Key;

                // PullStorableObject advanced the counter for the dropped series. Decrementing it
                // makes the next pulled object take that number, so the numbering stays gap free.
                pullSequenceNumber--;
                return true;
            }
            else
            {
                this.lastSeriesPulled = pulledSeries;
                this.lastSeriesPulledUID = seriesUID;
                return false;
            }
        }

        /// <summary>
        /// Works like RemoveDuplicateSeries for examinations, except that the UIDs are compared
        /// through SameAsLastExam, which ignores case and treats a missing value as empty.
        /// </summary>
        private bool RemoveDuplicateExamination(IStorableObject pulledExam)
        {
            string examinationId = DAIUtil.GetStringValue(pulledExam, examinationUidTag);
            if (this.lastExamPulled == null)
            {
                this.lastExamPulled = pulledExam;
                this.lastExamUID = examinationId;
                return false;
            }

            if (SameAsLastExam(examinationId))
            {
                IList children = pulledExam.ChildKeys;
                pulledExam.ChildKeys = new ArrayList();
                IEnumerator childEnum = children.GetEnumerator();
                while (childEnum.MoveNext())
                {
                    IStorableObjectKey child = (IStorableObjectKey)childEnum.Current;
                    lastExamPulled.AddChildKey(child);
                }
                IStorableObject parentObject = lastExamPulled.ParentKey.StorableObject;
                parentObject.RemoveChildKey(pulledExam.Key);
                parentObject.CurrentPullChild = lastExamPulled.Key;

                pullSequenceNumber--;
                return true;
            }
            else
            {
                this.lastExamPulled = pulledExam;
                this.lastExamUID = examinationId;
                return false;
            }
        }

        /// <summary>
        /// Both values are normalised to an empty string before comparing, and the normalised value
        /// is written back to lastExamUID. Two consecutive exams that both lack the tag therefore
        /// compare equal and get merged. For example, "1.2.ab" and "1.2.AB" also match.
        /// </summary>
        private bool SameAsLastExam(string curExamId)
        {
            this.lastExamUID = this.lastExamUID ?? "";
            curExamId = curExamId ?? "";
            return string.Compare(this.lastExamUID, curExamId, true, CultureInfo.InvariantCulture) == 0;
        }

        /// <summary>
        /// A null level or an absent tree returns at once and leaves both sets untouched. Otherwise
        /// the root object fills them for the given level.
        /// </summary>
        public virtual void GetPulledStatus(string objectTypeLevel, ISet pulledObjects, ISet notPulledObjects)
        {
            if (objectTypeLevel == null)
            {
                return;
            }

            IStorableObject rootObject = null;
            if (rootKey != null)
            {
                rootObject = rootKey.StorableObject;
            }
            if (rootObject == null)
            {
                return;
            }

            rootObject.GetPulledStatus(objectTypeLevel, pulledObjects, notPulledObjects);
        }

        /// <summary>
        /// An alternative way in that takes keys instead of ROIDs; a null value is ignored.
        /// MakeTree reads transferSettings, which only SetSelectedROIDs assigns, so that method
        /// must have run first, even if with a null array.
        /// </summary>
        public IList SelectedKeys
        {
            set
            {
                if (value == null)
                {
                    return;
                }

                IList storableObjectsList = cache.AccessStorableObjects(value);
                MakeTree(storableObjectsList);
                this.initialized = true;
            }
        }

        /// <summary>
        /// Returns the accumulated groups of leaf data objects. This is null until a selection has
        /// gone through the image-processing path of MakeTree.
        /// </summary>
        public IList Leaves
        {
            get
            {
                return seriesChildrenList;
            }
        }

        public IList AdditionalLeaves
        {
            get
            {
                return addedSeriesChildrenList;
            }
        }

        /// <summary>
        /// Removes every collected leaf key from the cache. The list itself is kept, so NrOfLeaves
        /// and ProgressUnitCount still count those keys afterwards.
        /// </summary>
        public virtual void RemoveLeavesFromCache()
        {
            if (leafKeys != null)
            {
                IEnumerator leafKeyEnum = leafKeys.GetEnumerator();
                while (leafKeyEnum.MoveNext())
                {
                    IStorableObjectKey key = (IStorableObjectKey)leafKeyEnum.Current;
                    cache.RemoveStorableObject(key, true);
                }
            }
        }

        /// <summary>
        /// Has no effect before a selection has built a tree.
        /// </summary>
        public virtual void ReleaseDataObjects()
        {
            if (rootKey == null)
            {
                return;
            }
            IStorableObject rootObject = rootKey.StorableObject;
            rootObject.ReleaseDataObjectTree();
        }

        /// <summary>
        /// Every read rebuilds the image and ROID maps from selectedROIDs, discarding image lists
        /// filled earlier, while the LUT cache is kept. It returns presentation-state SOP instance
        /// UID mapped to the series and image UIDs it applies to, or null when no ROIDs were ever
        /// selected.
        /// </summary>
        public IDictionary<string, IList<string>> SelectionProcessingMap
        {
            get
            {
                IDictionary<string, IList<string>> retData = CreateSelectionProcessingMap();
                return retData;
            }
        }

        /// <summary>
        /// Builds the maps on first use. PopulateImageInfo is asked for LUTs only when none are
        /// cached for this series yet, so the first call fills both image list and LUTs. The result
        /// is null for a series UID that is not in the selection.
        /// </summary>
        public IList<string[]> GetImagesInfo(string seriesUID)
        {
            if (seriesToSelectedImages == null)
            {
                CreateSelectionProcessingMap();
            }

            if (seriesToImageLuts == null)
            {
                seriesToImageLuts = new Dictionary<string, IList<IDataObject>>();
            }

            // For a whole-series entry this first call replaces the null value with the full image
            // list, so later calls fall into the explicit-image branch and do not append the
            // images again.
            PopulateImageInfo(seriesUID, !seriesToImageLuts.ContainsKey(seriesUID));

            IList<string[]> imageInfo;
            seriesToSelectedImages.TryGetValue(seriesUID, out imageInfo);
            return imageInfo;
        }

        /// <summary>
        /// Returns cached LUT objects for the series when present; otherwise it builds them through
        /// PopulateImageInfo.
        /// </summary>
        public IList<IDataObject> GetPSInfoFromImages(string seriesUID)
        {
            if (seriesToSelectedImages == null)
            {
                CreateSelectionProcessingMap();
            }

            if (seriesToImageLuts == null)
            {
                seriesToImageLuts = new Dictionary<string, IList<IDataObject>>();
            }

            IList<IDataObject> psInfo;
            if (!seriesToImageLuts.TryGetValue(seriesUID, out psInfo))
            {
                psInfo = this.GetPSInfoFromSelection(seriesUID);
            }
            return psInfo;
        }

        private IList<IDataObject> GetPSInfoFromSelection(string seriesUID)
        {
            PopulateImageInfo(seriesUID, true);
            IList<IDataObject> psInfo;
            seriesToImageLuts.TryGetValue(seriesUID, out psInfo);
            return psInfo;
        }

        /// <summary>
        /// For a whole-series selection (null entry) it reads the children of each series object
        /// stored for the UID and appends a { SOP class, SOP instance } pair per child. When
        /// psInfoRequired is true it also appends one LUT object per child. For an explicit image
        /// list it only rebuilds the LUT list, looking each image's ROID up by SOP instance UID. A
        /// series UID absent from the map does nothing.
        /// </summary>
        private void PopulateImageInfo(string seriesUID, bool psInfoRequired)
        {
            IList<string[]> imageInfo;
            IList<IDataObject> psInfo = null;

            if (seriesToSelectedImages.TryGetValue(seriesUID, out imageInfo))
            {
                if (imageInfo == null)
                {
                    // Every null entry is created together with a seriesUIDToROID entry in
                    // AddPSselections, so this lookup finds the UID. A series UID shared by
                    // several series objects yields one ROID per object, and their images are
                    // appended to one list.
                    IList<string> roids = this.seriesUIDToROID[seriesUID];
                    for (int index = 0; index < roids.Count; index++)
                    {
                        IStorableObject storableObj = cache.AccessStorableObjectForROID(roids[index]); ;
                        // The storable object's own children are used first; when they are null or
                        // empty, the children of its data object are taken instead.
                        IList children = ((IHierarchicalDataObject)storableObj).Children;
                        if (children == null || children.Count == 0)
                        {
                            children = (storableObj.DataObject as IHierarchicalDataObject).Children;
                        }
                        // The list is read back from the map on each ROID, so the second and later
                        // series objects append to the list stored by the first.
                        imageInfo = this.seriesToSelectedImages[seriesUID];
                        if (imageInfo == null)
                        {
                            imageInfo = new List<string[]>();
                        }

                        // The LUT list likewise continues from the one stored for an earlier ROID
                        // of the same series. A new list is made only when none is cached yet.
                        if (psInfoRequired && !this.seriesToImageLuts.TryGetValue(seriesUID, out psInfo))
                        {
                            psInfo = new List<IDataObject>();
                        }

                        for (int childIndex = 0; children != null && childIndex < children.Count; childIndex++)
                        {
                            string imageType = DAIUtil.GetStringValue((IDataObject)children[childIndex], sopClassUidTag);
                            string sopUID = DAIUtil.GetStringValue((IDataObject)children[childIndex], sopInstanceUidTag);
                            imageInfo.Add(new string[] { imageType, sopUID });
                            if (psInfoRequired)
                            {
                                IDataObject psInfoObj = new DataObject();
                                psInfoObj.Init(null);
                                FillImageLutInfo((IDataObject)children[childIndex], psInfoObj);
                                psInfo.Add(psInfoObj);
                            }
                        }
                        this.seriesToSelectedImages[seriesUID] = imageInfo;
                        if (psInfoRequired)
                        {
                            this.seriesToImageLuts[seriesUID] = psInfo;
                        }
                    }
                }
                else if (psInfoRequired)
                {
                    psInfo = new List<IDataObject>();
                    for (int psInfoIndex = 0; psInfoIndex < imageInfo.Count; psInfoIndex++)
                    {
                        string[] imageSelection = imageInfo[psInfoIndex];
                        string roid;
                        // Only images recorded in imageUIDToROID get a LUT, so the LUT list can be
                        // shorter than the image list when an image UID was not registered.
                        if (this.imageUIDToROID.TryGetValue(imageSelection[1], out roid))
                        {
                            IStorableObject selectedImage = cache.AccessStorableObjectForROID(roid);
                            IDataObject psInfoObj = new DataObject();
                            psInfoObj.Init(null);
                            FillImageLutInfo(selectedImage.OriginalDataObject, psInfoObj);
                            psInfo.Add(psInfoObj);
                        }
                    }
                    this.seriesToImageLuts[seriesUID] = psInfo;
                }
            }
        }

        /// <summary>
        /// Copies the SOP instance and class UIDs, then moves the rescale type, slope and intercept
        /// and the window center and width under the same tags. The LUT object carries only what is
        /// needed to identify an image and display it.
        /// </summary>
        private void FillImageLutInfo(IDataObject fromObject, IDataObject toObject)
        {
            DAIUtil.SetStringValue(toObject, sopInstanceUidTag, DAIUtil.GetStringValue(fromObject, sopInstanceUidTag));
            DAIUtil.SetStringValue(toObject, sopClassUidTag, DAIUtil.GetStringValue(fromObject, sopClassUidTag));
            DAIUpdateUtil.MoveDataAttribute(rescaleTypeTag, fromObject, rescaleTypeTag, toObject, false);
            DAIUpdateUtil.MoveDataAttribute(rescaleSlopeTag, fromObject, rescaleSlopeTag, toObject, false);
            DAIUpdateUtil.MoveDataAttribute(rescaleInterceptTag, fromObject, rescaleInterceptTag, toObject, false);
            DAIUpdateUtil.MoveDataAttribute(windowCenterTag, fromObject, windowCenterTag, toObject, false);
            DAIUpdateUtil.MoveDataAttribute(windowWidthTag, fromObject, windowWidthTag, toObject, false);
        }

        /// <summary>
        /// parentSequenceNumber is 0 when the parent ROID is not in the cache; the result is then
        /// null. It is -1 when nothing is left to pull below that parent. Repeated calls with the
        /// same leaf return the first unpulled object on the path, then the next one down, until
        /// the leaf itself has been returned.
        /// </summary>
        public virtual IDataObject PullObjectFromLeaf(IDataObject leafObject, string parentROID, ref int parentSequenceNumber)
        {
            parentSequenceNumber = 0;
            IStorableObject parentObject = cache.AccessStorableObjectForROID(parentROID);
            // we could not find it...
            if (parentObject == null)
            {
                return null;
            }

            IStorableObject pulledObject = PullStorableObjectFromLeaf(leafObject, parentObject, ref parentSequenceNumber);
            if (pulledObject != null)
            {
                // As in PullObject, pulled leaves leave the cache before ForceCopyNow is called on
                // the returned object.
                RemoveLeafFromCache(pulledObject);
                pulledObject.ForceCopyNow();
            }
            return pulledObject;
        }

        public string SubTreePulled
        {
            set
            {
                // Calls SetSubTreePulled(false) on the cached object for the ROID.
                IStorableObject storableObject = cache.AccessStorableObjectForROID(value);
                storableObject.SetSubTreePulled(false);
            }
        }

        public void SetImagesPulled(string roid, IList images)
        {
            // Stores the given image list on the cached object for the ROID as its ImagesPulled
            // value.
            IStorableObject storableObject = cache.AccessStorableObjectForROID(roid);
            storableObject.ImagesPulled = images;
        }

        public virtual IRepositoryClient RepositoryClient
        {
            get { return this.client; }
        }

        /// <summary>
        /// Same flow as the ref overload: duplicate MR series and examinations are merged and
        /// skipped by recursion. Both out values are set to 0 first and then overwritten by
        /// PullStorableObject, or by the recursive call.
        /// </summary>
        public virtual IDataObject PullObject(out int parentSequenceNumber, out int transferControl)
        {

            parentSequenceNumber = 0;
            transferControl = 0;
            IStorableObject pulledStorableObject = PullStorableObject(ref parentSequenceNumber, ref transferControl);
            if (pulledStorableObject != null)
            {
                if (pulledStorableObject.IsKindOfObjectType("MRSeries"))
                {
                    if (RemoveDuplicateSeries(pulledStorableObject))
                    {
                        return PullObject(out parentSequenceNumber, out transferControl);
                    }
                }
                else if (pulledStorableObject.IsKindOfObjectType("Examination"))
                {
                    if (RemoveDuplicateExamination(pulledStorableObject))
                    {
                        return PullObject(out parentSequenceNumber, out transferControl);
                    }
                }
                else if (!(pulledStorableObject.IsLeaf || pulledStorableObject.IsKindOfObjectType("Frame") || pulledStorableObject.IsKindOfObjectType("Voxel") ||
                            pulledStorableObject.IsKindOfObjectType("Series")))
                {
                    this.lastSeriesPulled = null;
                    this.lastSeriesPulledUID = null;
                    this.lastExamPulled = null;
                }
                RemoveLeafFromCache(pulledStorableObject);
                pulledStorableObject.ForceCopyNow();
            }
            return pulledStorableObject;

        }

        /// <summary>
        /// Pulls the next object and returns it in a list. The list is empty when nothing is left
        /// to pull.
        /// </summary>
        public virtual IList PullObjects(out int parentSequenceNumber, out int transferControl)
        {
            // The list holds the single pulled object, or nothing when PullObject returns null.
            // The transfer control value is then lastItem.
            int pulledParentSequenceNumber;
            int pulledTransferControl;
            IDataObject pulledObject = PullObject(out pulledParentSequenceNumber, out pulledTransferControl);
            IList pulledObjects = new ArrayList();
            if (pulledObject != null)
            {
                pulledObjects.Add(pulledObject);
            }
            parentSequenceNumber = pulledParentSequenceNumber;
            transferControl = pulledTransferControl;
            return pulledObjects;
        }

        /// <summary>
        /// Clears the cache and closes the client, then drops the tree fields. Later pulls see a
        /// null root key and report lastItem. The selection maps, the transfer settings and the
        /// cached total size are not reset.
        /// </summary>
        public virtual void CloseSourceConnection()
        {
            if (cache != null)
            {
                cache.Clear(null, 0);
                cache = null;
            }
            if (client != null)
            {
                client.Close();
                client = null;
            }
            rootKey = null;
            leafKeys = null;
            this.seriesChildrenList = null;
            this.addedSeriesChildrenList = null;
            this.pullLeafObject = null;
            selectedROIDs = null;
            addedROIDs = null;
        }

        /// <summary>
        /// The settings are stored even when the ROID array is null, which is what SelectedKeys and
        /// MakeTree rely on. Each ROID is resolved in the cache, and ROIDs not found are skipped.
        /// Selected examinations may be replaced by their parent, and unsplit mixed series are
        /// expanded. The resulting storable objects are handed to MakeTree, while the raw ROIDs are
        /// appended to selectedROIDs for the selection maps.
        /// </summary>
        public virtual void SetSelectedROIDs(string[] theSelectedROIDs, bool allowFrameSelection, ITransferSettings theTransferSettings)
        {
            this.transferSettings = theTransferSettings;

            if (theSelectedROIDs == null)
            {
                return;
            }
            if (selectedROIDs == null)
            {
                selectedROIDs = new ArrayList();
            }

            // we have to keep track of the ROIDs we added to REST set selection.
            this.addedROIDs = new ArrayList();

            // addedROIDs gets a copy of exactly the passed ROIDs. Objects added later for mixed
            // series parts never enter it.
            int numROIDs = theSelectedROIDs.Length;
            for (int i = 0; i < numROIDs; i++)
            {
                this.addedROIDs.Add(theSelectedROIDs[i]);
            }

            IList localROIDs = new ArrayList();
            for (int index = 0; index < numROIDs; index++)
            {
                // With throttling on, each ROID that is found costs two pauses, one before the
                // lookup and one before the copy. At the default 1000 ms that is two seconds per
                // ROID.
                if (throttlingEnabled)
                {
                    DelayExceutionOnThrotlling();
                }
                IStorableObject selectedStorableObject = cache.AccessStorableObjectForROID((string)addedROIDs[index]);
                if (selectedStorableObject != null)
                {
                    if (throttlingEnabled)
                    {
                        DelayExceutionOnThrotlling();
                    }
                    selectedStorableObject.ForceCopyLazy();
                    // Because && binds tighter than ||, allowFrameSelection only permits Frame
                    // objects. SpectroscopyFrame, Voxel and VolumeDefinition objects always throw,
                    // whatever the flag.
                    if (!allowFrameSelection && selectedStorableObject.IsKindOfObjectType("Frame") || (selectedStorableObject.IsKindOfObjectType("SpectroscopyFrame") ||
                                                 selectedStorableObject.IsKindOfObjectType("Voxel") || selectedStorableObject.IsKindOfObjectType("VolumeDefinition")))
                    {
                        throw new FailException(((IDataObject)selectedStorableObject).Type + " level selection is not allowed");
                    }

                    if (selectedStorableObject.IsKindOfObjectType("Examination"))
                    {
                        // For series-to-series or image-to-image processing, a selected
                        // examination is replaced by its parent object, so the whole parent goes
                        // into the tree.
                        if (transferSettings.ProcessingTask == ProcessingTask.SeriesToSeries || transferSettings.ProcessingTask == ProcessingTask.ImageToImage)
                        {
                            localROIDs.Add(selectedStorableObject.ParentKey.StorableObject);
                            continue;
                        }
                    }

                    // A series that is mixed and not split is kept itself, and each part returned
                    // by LoadMixedSeries is added to the cache and to the selection. When
                    // LoadMixedSeries returns null, only the series itself is selected.
                    if (selectedStorableObject.IsKindOfObjectType("Series") && selectedStorableObject.OriginalDataObject is ISplitMixedSeries)
                    {
                        if (!((ISplitMixedSeries)selectedStorableObject.OriginalDataObject).SplitMixedSeries && ((ISplitMixedSeries)selectedStorableObject.OriginalDataObject).IsMixedSeries)
                        {
                            localROIDs.Add(selectedStorableObject);
                            IList loadedMixedSeries = ((ISplitMixedSeries)selectedStorableObject.OriginalDataObject).LoadMixedSeries();
                            if (loadedMixedSeries != null)
                            {
                                for (int i = 0; i < loadedMixedSeries.Count; i++)
                                {
                                    if (throttlingEnabled)
                                    {
                                        DelayExceutionOnThrotlling();
                                    }
                                    IStorableObject storedObject = cache.AddStorableObject((IDataObject)loadedMixedSeries[i]);
                                    localROIDs.Add(storedObject);
                                }
                            }
                            continue;
                        }
                    }
                    localROIDs.Add(selectedStorableObject);
                }
            }

            // track the additional selection if any from hints..
            IEnumerator enumerator = this.addedROIDs.GetEnumerator();
            while (enumerator.MoveNext())
            {
                selectedROIDs.Add(enumerator.Current);
            }

            if (this.transferSettings != null)
            {
                // MakeTree runs after this line, so selectedObjectType still holds the value left
                // by the previous collection run. On the first selection it is null and the flag
                // keeps its value; after an earlier image-processing selection it is usually set,
                // and the conversion flag is cleared.
                this.transferSettings.SF2MFConversionRequired = this.transferSettings.SF2MFConversionRequired && this.selectedObjectType == null; // the condition is for single SF convert to MF // Multiple SF convert to MF generated cases into cross roid processing - same as hints.
            }

            MakeTree(localROIDs);
            this.initialized = true;
        }



        // all pulls done, ready for transfer... get the number of leaves.
        public virtual int NrOfLeaves
        {
            get
            {
                if (leafKeys == null)
                {
                    return 0;
                }

                // With frame keys present, all frames sharing one parent count as a single leaf.
                // For example, the keys [F1 of M, F2 of M, image I] give 2. Parents are told apart
                // by the key objects used as hashtable keys.
                int nrOfLeaves = 0;
                if (frameKeyAdded)
                {
                    /* the actual number of leaves can differ from the key list
                     * if the keylist contains different frames with the same
                     * parent. This should result in one leaf... as the frame set is transferred
                     * all at once... So only count one leaf for every different
                     * frame parent. This won't increase the performance, but will
                     * report the correct number of leaves.....
                     * 
                     * Optmizations: alsways add the key. Frames will get a parent
                     * key because of the PACS CFind. When the other request is made, those
                     * frames are overriden.
                     */
                    Hashtable parents = null;
                    IEnumerator leavesEnum = leafKeys.GetEnumerator();
                    while (leavesEnum.MoveNext())
                    {
                        IStorableObjectKey storableObjectKey = (IStorableObjectKey)leavesEnum.Current;
                        if (storableObjectKey.IsKindOfObjectType("Frame"))
                        {
                            if (parents == null)
                            {
                                parents = new Hashtable();
                            }
                            IStorableObjectKey parent = storableObjectKey.ParentKey;
                            if (parents[parent] == null)
                            {
                                nrOfLeaves++;
                                parents[parent] = (object)true;
                            }
                        }
                        else
                        {
                            nrOfLeaves++;
                        }
                    }
                }
                else
                {
                    nrOfLeaves = leafKeys.Count;
                }
                return nrOfLeaves;
            }
        }

        /// <summary>
        /// Each multi-frame, enhanced spectroscopy or volume set leaf counts as its frames, voxels
        /// or volumes instead of 1. For example, 3 keys with one 20-frame image give 3 + 20 - 1 =
        /// 22. The scan only runs when mfImageKeyAdded is set; otherwise the result is the key
        /// count.
        /// </summary>
        public int ProgressUnitCount
        {
            get
            {

                if (leafKeys == null)
                {
                    return 0;
                }

                /* Optimisation: we could create a parentObjectKey hastable that has
                 * the number of frames as a value. We then don't have to retrieve the objects again...*/
                int nrOfLeaves = leafKeys.Count;
                if (mfImageKeyAdded)
                {
                    IEnumerator leavesEnum = leafKeys.GetEnumerator();
                    while (leavesEnum.MoveNext())
                    {
                        IStorableObject leafObject = ((IStorableObjectKey)leavesEnum.Current).StorableObject;
                        int nrOfMFImageFrames = 0;
                        try
                        {
                            IDataObject dataObject = leafObject.DataObject;
                            if (IsMrMultiFrame(dataObject) || MultiFrameUtils.IsMultiFrameImage(dataObject))
                            {
                                nrOfMFImageFrames = MultiFrameUtils.GetNrOfFrames(dataObject, true);
                            }
                            else if (MultiFrameUtils.IsEnhancedSpectroscopy(dataObject))
                            {
                                nrOfMFImageFrames = MultiFrameUtils.GetNrOfVoxels(dataObject);
                            }
                            // This test runs after the frame and voxel checks, so a VolumeSet with
                            // the volumes tag uses that value even if a count was found above.
                            if (dataObject.IsKindOfType("VolumeSet") && dataObject.HasAttribute(numberOfVolumesInSetTag))
                            {
                                nrOfMFImageFrames = DAIUtil.GetIntegerValue(dataObject, DAIDictionaryUtil.PIIMDICOMDictionary, numberOfVolumesInSetTag);
                            }
                        }
                        catch (AbsorbedException)
                        {
                        }
                        // A leaf whose count could not be read, because the lookup threw
                        // AbsorbedException or returned 0, stays counted as one unit.
                        if (nrOfMFImageFrames != 0)
                        {
                            nrOfLeaves = nrOfLeaves + nrOfMFImageFrames - 1;
                        }
                    }
                }
                return nrOfLeaves;
            }
        }

        /// <summary>
        /// Computed once and cached in totalSize, and MustProcessImages decides how. With image
        /// processing it is the sum of GetEstimatedLeavesSize over every group, or 0 before any
        /// group exists. Otherwise the root object estimates the tree at "Series" level, or 0
        /// without a tree. transferSettings must already be set.
        /// </summary>
        public virtual long GetTotalSize()
        {
            if (totalSize != 0)
            {
                return totalSize;
            }

            if (transferSettings.MustProcessImages())
            {
                if (seriesChildrenList == null)
                {
                    return 0;
                }
                IEnumerator leafEnum = seriesChildrenList.GetEnumerator();
                while (leafEnum.MoveNext())
                {
                    IList leafList = (IList)leafEnum.Current;
                    totalSize = totalSize + GetEstimatedLeavesSize(leafList);
                }
            }
            else
            {
                if (rootKey == null)
                {
                    return 0;
                }
                IStorableObject tree = rootKey.StorableObject;
                totalSize = tree.GetEstimatedTreeSize("Series");
            }
            return totalSize;
        }

        /// <summary>
        /// Assumes that every leaf in the group has the same type and size as the first one. Each
        /// leaf also gets estimatedHeaderSize bytes on top. For example, 10 images of 512x512 at 2
        /// bytes each is 10*524288 + 10*4096 = 5283840. The arithmetic is done in long, so groups
        /// over 2 GB add up too.
        /// </summary>
        private long GetEstimatedLeavesSize(IList leafList)
        {
            // An empty group adds nothing. The local totalSize shadows the field, which only
            // GetTotalSize updates.
            if (leafList.Count == 0)
            {
                return 0;
            }
            long totalSize = 0;
            try
            {
                long nrOfLeaves = leafList.Count;
                IDataObject firstLeaf = (IDataObject)leafList[0];
                // For enhanced spectroscopy the frame count only guards against a count below 1;
                // the data size is voxels times voxel size. Other multi-frame images use frames
                // times frame size.
                if (MultiFrameUtils.IsMultiFrameImage(firstLeaf) || MultiFrameUtils.IsEnhancedSpectroscopy(firstLeaf))
                {
                    int numberOfFrames = MultiFrameUtils.GetNrOfFrames(firstLeaf, true);
                    if (numberOfFrames < 1)
                    {
                        return nrOfLeaves * PullTree.estimatedHeaderSize;
                    }
                    if (MultiFrameUtils.IsEnhancedSpectroscopy(firstLeaf))
                    {
                        totalSize = nrOfLeaves * MultiFrameUtils.GetNrOfVoxels(firstLeaf) * MultiFrameUtils.GetVoxelSize(firstLeaf);
                    }
                    else
                    {
                        totalSize = nrOfLeaves * numberOfFrames * MultiFrameUtils.GetFrameSize(firstLeaf);
                    }
                }
                else if (IsMrMultiFrame(firstLeaf))
                {
                    // For an MR multi-frame leaf, the frame count comes from the number of
                    // per-frame group items and the frame size from the first item. A missing or
                    // empty sequence leaves only the header estimate.
                    IDataObject[] frames = DAIUtil.GetDataObjectArrayValue(firstLeaf, perFrameFunctionalGroupsTag);
                    if (frames == null)
                    {
                        return nrOfLeaves * PullTree.estimatedHeaderSize;
                    }
                    int numberOfFrames = frames.Length;
                    if (numberOfFrames < 1)
                    {
                        return nrOfLeaves * PullTree.estimatedHeaderSize;
                    }
                    IDataObject oneFrame = frames[0];
                    totalSize = nrOfLeaves * numberOfFrames * MultiFrameUtils.GetFrameSize(oneFrame);
                }
                else if (firstLeaf.IsKindOfType("Frame"))
                {
                    // A frame leaf is sized as one frame of its parent image.
                    IHierarchicalDataObject mfImage = ((IHierarchicalDataObject)firstLeaf).Parent;
                    totalSize = nrOfLeaves * MultiFrameUtils.GetFrameSize(mfImage);
                }
                else if (firstLeaf.IsKindOfType("VolumeSet"))
                {
                    // Volume sets and volume definitions are the cases that size every leaf on its
                    // own instead of copying the first leaf's size.
                    for (int i = 0; i < nrOfLeaves; i++)
                    {
                        totalSize = totalSize + MultiFrameUtils.GetVolumeSetSize(leafList[i] as IHierarchicalDataObject, true);
                    }
                }
                else if (firstLeaf.IsKindOfType("VolumeDefinition"))
                {
                    for (int i = 0; i < nrOfLeaves; i++)
                    {
                        totalSize = totalSize + MultiFrameUtils.GetVolumeDefinitionSize(leafList[i] as IDataObject, true);
                    }
                }
                else if (firstLeaf.IsKindOfType("Image"))
                {
                    totalSize = nrOfLeaves * MultiFrameUtils.GetFrameSize(firstLeaf);
                }
                // A leaf type that matches no branch still gets the header estimate, so the group
                // is never 0 unless an exception occurs.
                totalSize = totalSize + (nrOfLeaves * PullTree.estimatedHeaderSize);

            }
            catch (VerificationException)
            {
                // A VerificationException or AbsorbedException anywhere makes the whole group
                // count as 0, headers included.
                totalSize = 0;
            }
            catch (AbsorbedException)
            {
                totalSize = 0;
            }
            return totalSize;
        }

        // According to roids verified to be selectable
        // make a tree specific for the storable objects we want to pull.
        private void MakeTree(IList storableObjectsList)
        {
            // The list passed in is changed in place: entries with a selected ancestor are removed
            // from it.
            if (storableObjectsList == null)
            {
                return;
            }
            // When the root itself is among the selected objects, no parent links are rebuilt
            // below.
            bool modelRoot = false;
            rootKey = cache.RootKey;
            IStorableObject rootObject = rootKey.StorableObject;

            for (int index = 0; index < storableObjectsList.Count; index++)
            {
                IStorableObject current = (IStorableObject)storableObjectsList[index];
                if (rootObject == current)
                {
                    modelRoot = true;
                }
                IStorableObjectKey parentObject = current.ParentKey;
                // Climbs parent keys up to the root. If any ancestor is also in the list, this
                // entry is redundant because the ancestor's pull covers it. For example, [Study S,
                // Series X under S] leaves [S]. Contains is a linear scan, so the cost grows with
                // list size times depth.
                while (parentObject != null && rootKey != parentObject)
                {
                    IStorableObject parentStorableObj = parentObject.StorableObject;
                    if (storableObjectsList.Contains(parentStorableObj))
                    {
                        // Stepping the index back after RemoveAt keeps the element that shifts
                        // into this slot from being skipped.
                        storableObjectsList.RemoveAt(index);
                        index--;
                        break;
                    }
                    parentObject = parentStorableObj.ParentKey;
                }
            }


            // The image-processing path collects groups of leaf data objects; the other path
            // collects leaf keys for counting and removal.
            if (transferSettings.MustProcessImages())
            {
                CollectChildrenAtLeafLevel(storableObjectsList);
            }
            else
            {
                AddKeysAtLeafLevel(storableObjectsList);
            }

            if (!modelRoot)
            {
                if (!initialized)
                {
                    // make sure we don't transfer stuff twice
                    // remove old parent connections... then we can do checks...
                    rootObject.ChildKeys = new ArrayList();
                }
                // add the new parent keys..
                IEnumerator enumerator = storableObjectsList.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    IStorableObject storableObject = (IStorableObject)enumerator.Current;
                    AddParentKeys(storableObject);
                }
            }
        }

        /// <summary>
        /// seriesChildrenList is created once and keeps growing, while addedSeriesChildrenList and
        /// the grouping state are reset for each selection. The child keys of each selected object
        /// are set to null before the recursion reads them again to tell leaves from parents. The
        /// isLast flag lets the final group be flushed.
        /// </summary>
        private void CollectChildrenAtLeafLevel(IList storableObjectsList)
        {
            // create a list of seperate series and a list of storable object 
            if (seriesChildrenList == null)
            {
                seriesChildrenList = new ArrayList();
            }
            addedSeriesChildrenList = new ArrayList();
            this.parentKey = null;
            this.selectedObjectType = null;
            int numberOfStorableObjects = storableObjectsList.Count;
            for (int index = 0; index < numberOfStorableObjects; index++)
            {
                if (throttlingEnabled)
                {
                    DelayExceutionOnThrotlling();
                }
                IStorableObject storable = (IStorableObject)storableObjectsList[index];
                storable.ChildKeys = null;
                CollectChildrenAtLeafLevel(storable, (index == numberOfStorableObjects - 1));

            }
        }
        /// <summary>
        /// A series flushes any pending group and has its children grouped by CollectChildren. Any
        /// other object is either a leaf, added to the current group, or a parent whose children
        /// are visited in reverse order. MFImage, EnhancedSpectroscopy and VolumeSet objects are
        /// treated as leaves whatever children they hold.
        /// </summary>
        private void CollectChildrenAtLeafLevel(IStorableObject storableObject, bool isLastElement)
        {
            if (storableObject.IsKindOfObjectType("Series"))
            {
                if (this.selectedLeafObjects != null && selectedLeafObjects.Count > 0)
                {
                    this.seriesChildrenList.Add(this.selectedLeafObjects);
                    this.addedSeriesChildrenList.Add(this.selectedLeafObjects);
                    // Resetting parentKey forces the next leaf to open a new group, so images of
                    // two different series never share one.
                    this.parentKey = null; // don't group images from two different series in the same MF
                    this.selectedLeafObjects = null;
                }
                CollectChildren(storableObject);
            }
            else
            {
                IList childKeys = null;
                if (!(storableObject.IsKindOfObjectType("MFImage") || storableObject.IsKindOfObjectType("EnhancedSpectroscopy") || storableObject.IsKindOfObjectType("VolumeSet")))
                {
                    childKeys = storableObject.ChildKeys;
                }
                // no childkeys, so is a leaf.. it would hurt if we called CollectChildrenAtLeafLevel
                if (childKeys == null || childKeys.Count == 0)
                {
                    // Consecutive leaves join one group while the parent key reference and object
                    // type stay the same. For example, images A1 and A2 under series P, then B1
                    // under Q, give the groups [A1, A2] and [B1].
                    if (storableObject.ParentKey != this.parentKey || storableObject.ObjectType != this.selectedObjectType) // compared object references for parent key
                    {
                        if (this.selectedLeafObjects != null)
                        {
                            this.seriesChildrenList.Add(this.selectedLeafObjects);
                            this.addedSeriesChildrenList.Add(this.selectedLeafObjects);
                        }
                        this.parentKey = storableObject.ParentKey;
                        this.selectedObjectType = storableObject.ObjectType;
                        this.selectedLeafObjects = new ArrayList();
                    }
                    // Childless objects that are not leaves or multi-frame kinds can open a group
                    // but add nothing to it.
                    if (storableObject.IsLeaf || ((IDataObject)storableObject).IsKindOfType("MFImage") || storableObject.IsKindOfObjectType("EnhancedSpectroscopy") || storableObject.IsKindOfObjectType("VolumeSet"))
                    {
                        selectedLeafObjects.Add(storableObject.OriginalDataObject);
                    }
                    // if last element in storable objects list, add this element to separate series list
                    if (isLastElement && selectedLeafObjects.Count > 0)
                    {
                        seriesChildrenList.Add(selectedLeafObjects);
                        addedSeriesChildrenList.Add(this.selectedLeafObjects);
                        selectedLeafObjects = null;
                    }
                    // Each collected leaf leaves the cache right away, since its data object now
                    // lives in the group lists.
                    cache.RemoveStorableObject(storableObject.Key, true);
                }
                else
                {
                    int nrOfChildKeys = childKeys.Count;
                    for (int index = nrOfChildKeys - 1; index >= 0; index--)
                    {
                        IStorableObjectKey child = (IStorableObjectKey)childKeys[index];
                        IStorableObject childStorableObject = child.StorableObject;
                        CollectChildrenAtLeafLevel(childStorableObject, (index == 0));
                    }
                }
            }
        }

        /// <summary>
        /// General series and series-to-series or converted image-to-image processing take the
        /// children directly: as one group for a presentation-state series, otherwise one group per
        /// distinct type. In all other cases the child types come from the type definition, and one
        /// group is fetched per child type that has no ancestor type among its siblings.
        /// </summary>
        private void CollectChildren(IStorableObject storableObject)
        {
            IDataObject dataObject = storableObject.OriginalDataObject;
            IHierarchicalDataObject hierarchicalObject = null;
            if (dataObject is IHierarchicalDataObject)
            {
                hierarchicalObject = (IHierarchicalDataObject)dataObject;
            }
            else
            {
                // The grouping below needs Children and GetChildrenOfType, so a data object
                // without the hierarchical interface stops the whole selection.
                throw new FailException("original encapsulated IDataObject does not support IHierarchicalDataObject interface");
            }
            if (IsGeneralSeriesObject(storableObject) || transferSettings.ProcessingTask == ProcessingTask.SeriesToSeries ||
                (transferSettings.ProcessingTask == ProcessingTask.ImageToImage && transferSettings.GetConvertToProcessedImage()))
            {
                if (PresentationStateUtilities.IsPresentationStateSeriesObject(storableObject))
                {
                    IList children = hierarchicalObject.Children;
                    if (children != null && children.Count != 0)
                    {
                        seriesChildrenList.Add(children);
                        addedSeriesChildrenList.Add(children);
                    }
                }
                else
                {
                    SplitIntoHomogenousSets(hierarchicalObject);
                }
            }
            else
            {
                // The dictionary lookup runs with UsePrimary switched off and the previous value
                // restored afterwards. A type the dictionary does not know, as a constructed type
                // is, throws NotPresentException. The storable object's own type definition is
                // then used.
                IDataDictionary dictionary = client.RepositoryDictionary.DataDictionary;
                bool usePrimary = true;
                if (dictionary is IMultiDataDictionary)
                {
                    usePrimary = ((IMultiDataDictionary)dictionary).UsePrimary;
                    ((IMultiDataDictionary)dictionary).UsePrimary = false;
                }
                IDataObjectTypeDefinition objectTypeDef = null;
                try
                {
                    objectTypeDef = dictionary.GetObjectTypeDefinition(storableObject.ObjectType);
                }
                catch (NotPresentException) // if type is a constructed type it should fail
                {
                }
                if (dictionary is IMultiDataDictionary)
                {
                    ((IMultiDataDictionary)dictionary).UsePrimary = usePrimary;
                }
                if (objectTypeDef == null)
                {
                    objectTypeDef = storableObject.ObjectTypeDefinition;
                }
                IList children1 = new ArrayList(objectTypeDef.Children);
                string[] names = new string[children1.Count];
                int numChildren = 0;
                int i;
                for (i = 0; i < children1.Count; i++)
                {
                    names[i] = ((IDataObjectTypeDefinition)children1[i]).Name;
                }
                // Keeps only child types with no ancestor among the other child names. For
                // example, with children [Image, MRImage] where MRImage's super is Image, only
                // Image is queried.
                string[] goodNames = new string[children1.Count];
                for (int index = 0; index < children1.Count; index++)
                {
                    IDataObjectTypeDefinition child = (IDataObjectTypeDefinition)children1[index];
                    if (!HasSuperDefinition(child, names, index))
                    {
                        goodNames[numChildren] = child.Name;
                        numChildren++;
                    }
                }

                for (i = 0; i < numChildren; i++)
                {
                    IList childList = hierarchicalObject.GetChildrenOfType(goodNames[i]);
                    if (childList != null && childList.Count != 0)
                    {
                        seriesChildrenList.Add(childList);
                        addedSeriesChildrenList.Add(childList);
                    }
                }
            }
        }

        /// <summary>
        /// Checks the type itself and each type up its Super chain against every other name. The
        /// own position is skipped, so a type does not match itself. It stops at the first match or
        /// at the top of the chain.
        /// </summary>
        private bool HasSuperDefinition(IDataObjectTypeDefinition objectTypeDef, string[] allChildren, int excludeMyselfIndex)
        {
            bool foundDuplicate = false;
            while (!foundDuplicate && objectTypeDef != null)
            {
                for (int i = 0; i < allChildren.Length; i++)
                {
                    if (i != excludeMyselfIndex)
                    {
                        if (objectTypeDef.Name.Equals(allChildren[i]))
                        {
                            foundDuplicate = true;
                            break;
                        }
                    }
                }
                objectTypeDef = objectTypeDef.Super;
            }
            return foundDuplicate;
        }

        /// <summary>
        /// Groups the series' images by type in first-seen order. For example, types A, B, A give
        /// one group for A and one for B. An empty or null child list adds no group.
        /// </summary>
        private void SplitIntoHomogenousSets(IHierarchicalDataObject seriesObject)
        {
            IList images = seriesObject.Children;
            if (images == null || images.Count == 0)
            {
                return;
            }
            IList uniqueTypes = new ArrayList();
            IEnumerator imageEnum = images.GetEnumerator();
            while (imageEnum.MoveNext())
            {
                IDataObject image = (IDataObject)imageEnum.Current;
                string type = image.Type;
                if (!uniqueTypes.Contains(type))
                {
                    uniqueTypes.Add(type);
                }
            }

            IEnumerator typesEnum = uniqueTypes.GetEnumerator();
            while (typesEnum.MoveNext())
            {
                IList childList = seriesObject.GetChildrenOfType((string)typesEnum.Current);
                seriesChildrenList.Add(childList);
                addedSeriesChildrenList.Add(childList);
            }
        }
        // add all the storable objects one by one....
        private void AddKeysAtLeafLevel(IList storableObjectsList)
        {
            // leafKeys is created once and keeps the keys of every selection.
            if (leafKeys == null)
            {
                leafKeys = new ArrayList();
            }
            IStorableObject rootObject = rootKey.StorableObject;
            IEnumerator enumerator = storableObjectsList.GetEnumerator();
            while (enumerator.MoveNext())
            {
                if (throttlingEnabled)
                {
                    DelayExceutionOnThrotlling();
                }
                IStorableObject selectedObject = (IStorableObject)enumerator.Current;
                // Child keys are set to null before the recursion reads them again to decide
                // whether the object is a leaf.
                selectedObject.ChildKeys = null; // ensure that they are leaves. _ Done at a higher level
                AddKeysAtLeafLevel(selectedObject);
            }
        }

        private void AddKeysAtLeafLevel(IStorableObject storableObject)
        {
            IList childKeys = storableObject.ChildKeys;

            // no childkeys, so is a leaf.. it would hurt if we called AddKeysAtLeafLevel again...
            if (childKeys == null || childKeys.Count == 0)
            {
                // Multi-frame, enhanced spectroscopy, VolumeSet and EMRImage leaves turn on the
                // per-frame progress count, and frame leaves turn on the per-parent leaf count.
                if (MultiFrameUtils.IsMultiFrameImage(storableObject) || MultiFrameUtils.IsEnhancedSpectroscopy(storableObject) || storableObject.IsKindOfType("VolumeSet") || storableObject.IsKindOfType("EMRImage"))
                {
                    this.mfImageKeyAdded = true;
                }
                else if (storableObject.IsKindOfType("Frame"))
                {
                    this.frameKeyAdded = true;
                }
                leafKeys.Add(storableObject.Key);
                return;
            }

            IEnumerator childrenEnum = childKeys.GetEnumerator();
            while (childrenEnum.MoveNext())
            {
                IStorableObjectKey child = (IStorableObjectKey)childrenEnum.Current;
                IStorableObject childStorableObject = child.StorableObject;
                AddKeysAtLeafLevel(childStorableObject);
            }
        }

        private Boolean IsGeneralSeriesObject(IStorableObject storedObject)
        {
            // The comparison ignores case and uses the current culture.
            return (String.Compare(storedObject.ObjectType, "GeneralSeries", true) == 0);
        }

        // can not take Path because the ROIDs are not directory names

        private void AddParentKeys(IStorableObject storableObject)
        {
            // Walks from a selected object up to the root, adding each object's key to its
            // parent's child keys so the pull walk can reach it from the root. An object without a
            // parent is hung directly under the root and given the root as its parent. For
            // example, Series X under Study S under Patient P adds X to S, S to P and P to the
            // root.
            IStorableObjectKey key = storableObject.Key;
            IStorableObjectKey parentKey = storableObject.ParentKey;		// exists, otherwise we would have been a root
            if (parentKey == null || parentKey == rootKey)
            {
                IStorableObject rootObject = rootKey.StorableObject;
                rootObject.AddChildKey(key);
                if (parentKey == null)
                {
                    storableObject.ParentKey = rootKey;
                }
                return;
            }

            IStorableObject parentObject = parentKey.StorableObject;
            IDataObject dataObject = storableObject.DataObject;
            if (dataObject is IHierarchicalDataObjectModify)
            {
                IHierarchicalDataObject parentHierarchicalObject = (IHierarchicalDataObject)parentObject.DataObject;
                IHierarchicalDataObject m_parent = ((IHierarchicalDataObject)dataObject).Parent;

                // && binds tighter than ||. The data object's parent is set when it has none, or
                // when it points to a different object of the same runtime type as the cached
                // parent's data object.
                if (parentHierarchicalObject != null && m_parent == null || (parentHierarchicalObject != null && m_parent != parentHierarchicalObject && parentHierarchicalObject.GetType() == m_parent.GetType()))
                {
                    ((IHierarchicalDataObjectModify)dataObject).Parent = parentHierarchicalObject;
                }
            }
            parentObject.AddChildKey(key);
            if (throttlingEnabled)
            {
                DelayExceutionOnThrotlling();
            }
            AddParentKeys(parentObject);
        }

        #region Selection Processing
        /// <summary>
        /// Rebuilds the image and ROID maps and returns each presentation state's SOP instance UID
        /// mapped to the series and image UIDs it applies to. A selected ROID missing from the
        /// cache is logged and throws. Order-sensitive processing lets a presentation state apply
        /// only to what follows it; otherwise hierarchy selections stand alone and every other
        /// selection is pooled.
        /// </summary>
        private IDictionary<string, IList<string>> CreateSelectionProcessingMap()
        {
            if (selectedROIDs == null)
            {
                return null;
            }

            seriesToSelectedImages = new Dictionary<string, IList<string[]>>();
            seriesUIDToROID = new Dictionary<string, IList<string>>();
            imageUIDToROID = new Dictionary<string, string>();

            // collect stuff as select children can cause over writes
            IDictionary<string, IList<string>> psToSeriesORImageSelection = new Dictionary<string, IList<string>>();

            if (transferSettings.ROIDOrderSensitiveProcessing)
            {
                int numROIDs = selectedROIDs.Count;
                // SplitDescendants fills its second set with presentation states and its third
                // with series. Here selectedHierarchyObjects therefore holds presentation states
                // and selectiedPresentationStateObjs holds series, and AddPSselections takes them
                // in the same positions.
                Set selectedHierarchyObjects = new Set();
                Set selectiedPresentationStateObjs = new Set();
                Set localSelectedImgObjs = new Set();
                for (int i = 0; i < numROIDs; i++)
                {
                    IStorableObject selectedObject = cache.AccessStorableObjectForROID((string)selectedROIDs[i]);
                    if (selectedObject == null)
                    {
                        string msg = "Selected roid is not present in source repository";

                        if (LogEvent.repositoryClient.isOn)
                        {
                            Log.LogInfoAlways(LogEvent.repositoryClient, msg);
                        }
                        throw new FailException(msg);
                    }

                    localSelectedImgObjs.Clear();
                    // A patient, study or exam is handled by itself: the presentation states found
                    // beneath it are mapped to the series beneath it.
                    if (IsHierarchySelectionObject(selectedObject))
                    {
                        selectedHierarchyObjects.Clear();
                        SplitDescendants(selectedObject, selectedHierarchyObjects, selectiedPresentationStateObjs, localSelectedImgObjs);
                        // ensure to add currently observed selection
                        if (!selectedHierarchyObjects.Empty)
                        {
                            AddPSselections(selectedHierarchyObjects, selectiedPresentationStateObjs, localSelectedImgObjs, psToSeriesORImageSelection);
                        }
                        selectedHierarchyObjects.Clear();
                    }
                    else if (IsPresentationStateSelectionObject(selectedObject))
                    {
                        selectedHierarchyObjects.Clear();
                        SplitDescendants(selectedObject, selectedHierarchyObjects, selectiedPresentationStateObjs, localSelectedImgObjs);
                    }
                    else
                    {
                        // A series or image counts only while some presentation state is current.
                        // Images are cleared per ROID, but series keep accumulating, so with [PS1,
                        // series A, PS2, image b] PS2 maps to A and b.
                        if (!selectedHierarchyObjects.Empty)
                        {
                            SplitDescendants(selectedObject, selectedHierarchyObjects, selectiedPresentationStateObjs, localSelectedImgObjs);
                            AddPSselections(selectedHierarchyObjects, selectiedPresentationStateObjs, localSelectedImgObjs, psToSeriesORImageSelection);
                        }
                    }
                }
            }
            else
            {

                int numROIDs = selectedROIDs.Count;
                Set selectedHierarchyObjects = new Set();
                Set selectiedPresentationStateObjs = new Set();
                Set imageObjects = new Set();
                for (int i = 0; i < numROIDs; i++)
                {
                    IStorableObject selectedObject = cache.AccessStorableObjectForROID((string)selectedROIDs[i]);
                    if (selectedObject == null)
                    {
                        string msg = "Selected roid is not present in source repository";

                        if (LogEvent.repositoryClient.isOn)
                        {
                            Log.LogInfoAlways(LogEvent.repositoryClient, msg);
                        }
                        throw new FailException(msg);
                    }

                    // Each hierarchy selection gets fresh sets, so its presentation states apply
                    // only to series beneath it.
                    if (IsHierarchySelectionObject(selectedObject))
                    {
                        // ensure to add currently observed selection
                        Set localSeriesObjs = new Set();
                        Set localPresentationStateObjs = new Set();
                        Set localImageObjs = new Set();
                        SplitDescendants(selectedObject, localSeriesObjs, localPresentationStateObjs, localImageObjs);
                        if (!localSeriesObjs.Empty)
                        {
                            AddPSselections(localSeriesObjs, localPresentationStateObjs, localImageObjs, psToSeriesORImageSelection);
                        }
                    }
                    else
                    {
                        // All other selections are pooled. At the end every pooled presentation
                        // state maps to every pooled series and image; for example, [series A,
                        // PS1, image b] maps PS1 to A and b.
                        SplitDescendants(selectedObject, selectedHierarchyObjects, selectiedPresentationStateObjs, imageObjects);

                    }
                }
                if (!selectedHierarchyObjects.Empty)
                {
                    AddPSselections(selectedHierarchyObjects, selectiedPresentationStateObjs, imageObjects, psToSeriesORImageSelection);
                }
            }
            return psToSeriesORImageSelection;
        }

        private bool IsHierarchySelectionObject(IStorableObject storedObject)
        {
            return (storedObject.IsKindOfObjectType("Root") || storedObject.IsKindOfObjectType("Patient") ||
                   storedObject.IsKindOfObjectType("Study") || storedObject.IsKindOfObjectType("Examination"));
        }

        private bool IsPresentationStateSelectionObject(IStorableObject storedObject)
        {
            if (storedObject.IsKindOfObjectType("PresentationState"))
            {
                return true;
            }
            else if (storedObject.IsKindOfObjectType("Series"))
            {
                return PresentationStateUtilities.IsPresentationStateSeriesObject(storedObject);
            }
            return false;
        }

        /// <summary>
        /// The second set receives presentation states and the third receives series, whatever the
        /// parameter names suggest. A hierarchy object or series contributes its related series:
        /// children of presentation-state series go to the first set and other series to the
        /// second. A presentation state itself goes to the first set, images and frames to the
        /// last, and other kinds are ignored.
        /// </summary>
        private void SplitDescendants(IStorableObject selectedObject, Set psObjects, Set seriesObjects, Set imageObjects)
        {
            if (selectedObject == null)
            {
                return;
            }

            if (IsHierarchySelectionObject(selectedObject) || selectedObject.IsKindOfObjectType("Series"))
            {
                ISet localSeriesObjs = new Set();
                selectedObject.AddRelatedSeriesKeys(localSeriesObjs);

                IEnumerator localSeriesObjsEnumerator = localSeriesObjs.GetEnumerator();
                while (localSeriesObjsEnumerator.MoveNext())
                {
                    IStorableObjectKey localSeriesObjKey = (IStorableObjectKey)localSeriesObjsEnumerator.Current;
                    IStorableObject tseriesObj = localSeriesObjKey.StorableObject;

                    if (PresentationStateUtilities.IsPresentationStateSeriesObject(tseriesObj))
                    {
                        IList childImageKeys = tseriesObj.ChildKeys;
                        IEnumerator childKeyEnums = childImageKeys.GetEnumerator();
                        while (childKeyEnums.MoveNext())
                        {
                            IStorableObjectKey childImageObjKey = (IStorableObjectKey)childKeyEnums.Current;
                            IStorableObject childImgObj = childImageObjKey.StorableObject;
                            psObjects.Add(childImgObj);
                        }
                    }
                    else
                    {
                        seriesObjects.Add(tseriesObj);
                    }
                }
            }
            else if (IsPresentationStateSelectionObject(selectedObject))
            {
                psObjects.Add(selectedObject);
            }
            else if (selectedObject.IsKindOfObjectType("Image") || selectedObject.IsKindOfObjectType("Frame"))
            {
                imageObjects.Add(selectedObject);
            }
        }

        /// <summary>
        /// Registers each series as a whole-series selection and records its ROID, then registers
        /// each image under its series. Afterwards the collected UIDs are appended to every given
        /// presentation state's entry in the result map. The maps are updated even when the later
        /// return leaves the presentation states unmapped.
        /// </summary>
        private void AddPSselections(Set presentationStates, Set seriesSet, Set images, IDictionary<string, IList<string>> psToSeriesORImageSelection)
        {
            IList<string> selectedImageUIDs = new List<string>();
            // The series set holds storable series objects, so each can be read as a data object
            // and as a storable object.
            IEnumerator imageEnums = seriesSet.GetEnumerator();
            while (imageEnums.MoveNext())
            {
                IDataObject image = (IDataObject)imageEnums.Current;
                string seriesUID = DAIUtil.GetStringValue(image, seriesInstanceUidTag);

                if (seriesUID == null)
                {
                    throw new FailException("Series does not contain SeriesInstanceUID");
                }

                // The null entry marks the whole series selected and overwrites any explicit image
                // list stored for it before.
                selectedImageUIDs.Add(seriesUID);
                // mark that almost all image selection are applicable. Only selected images is applicable.
                this.seriesToSelectedImages[seriesUID] = null;

                IList<string> roids;
                if (!this.seriesUIDToROID.TryGetValue(seriesUID, out roids))
                {
                    roids = new List<string>();
                }
                roids.Add(((IStorableObject)image).Key.ROID);
                this.seriesUIDToROID[seriesUID] = roids;
            }

            imageEnums = images.GetEnumerator(); // reset image enumerator
            while (imageEnums.MoveNext())
            {
                IDataObject image = (IDataObject)imageEnums.Current;

                // handle frame object.. use parent roid because
                // we need to transfer all frames
                if (image.IsKindOfType("Frame"))
                {
                    // A frame is replaced by its parent image, so the whole multi-frame image is
                    // selected and recorded by its UID.
                    image = ((IHierarchicalDataObject)image).Parent;
                }

                var sopInstanceUID = DAIUtil.GetStringValue(image, sopInstanceUidTag);
                if (sopInstanceUID == null)
                {
                    throw new FailException("Image does not contain SOPInstanceUID");
                }

                selectedImageUIDs.Add(sopInstanceUID);
                // Only the first occurrence of a SOP instance UID is recorded, though the UID is
                // still appended to selectedImageUIDs.
                if (!this.imageUIDToROID.ContainsKey(sopInstanceUID))
                {
                    // this map will be used to populate Lut info..
                    this.imageUIDToROID.Add(sopInstanceUID, ((IStorableObject)image).Key.ROID);

                    // generate a sel obj to save
                    string seriesUIDForImage = DAIUtil.GetStringValue(((IHierarchicalDataObject)image).Parent, seriesInstanceUidTag);
                    string imageType = DAIUtil.GetStringValue(image, sopClassUidTag);
                    IList<string[]> selectedObjectsInfo;
                    if (!this.seriesToSelectedImages.TryGetValue(seriesUIDForImage, out selectedObjectsInfo))
                    {
                        selectedObjectsInfo = new List<string[]>();
                    }
                    // A null list here means the series was already marked whole, so the image is
                    // not listed separately.
                    if (selectedObjectsInfo != null)
                    {
                        selectedObjectsInfo.Add(new string[] { imageType, sopInstanceUID });
                        this.seriesToSelectedImages[seriesUIDForImage] = selectedObjectsInfo;
                    }
                }
            }

            if (selectedImageUIDs.Count <= 0)
            {
                return;
            }

            IEnumerator presentationStateEnum = presentationStates.GetEnumerator();
            while (presentationStateEnum.MoveNext())
            {
                IDataObject presentationState = (IDataObject)presentationStateEnum.Current;
                string sopInstanceUID = DAIUtil.GetStringValue(presentationState, sopInstanceUidTag);
                if (sopInstanceUID == null)
                {
                    throw new FailException("PresentationState does not contain SOPInstanceUID");
                }

                IList<string> selectedUIDs = null;
                if (!psToSeriesORImageSelection.TryGetValue(sopInstanceUID, out selectedUIDs))
                {
                    selectedUIDs = new List<string>();
                    psToSeriesORImageSelection.Add(sopInstanceUID, selectedUIDs);
                }

                IEnumerator<string> imgUIDs = selectedImageUIDs.GetEnumerator(); // reset image enumerator
                while (imgUIDs.MoveNext())
                {
                    selectedUIDs.Add(imgUIDs.Current);
                }
            }
        }
        #endregion

        /* supplies the first object that must be pulled. It starts at the leaf and moves up.
         * If the element is already pulled, it stops and return the preceeding element..
         * 
         * Meaning that if this function find a parent that is pulled, it will return the parent
         * and not the child element. This is to make sure we always have a correct node to put
         * the children to.
         * 
         * We need to copy the property of the parent structure. This is because the lowest level 
         * object provided might not contain all the parent information needed. The incomplete information
         * will be decorated at the higher level objects. But these are pulded at a later time.
         * 
         * The "normal" property copying of the Storable Objects only occurs when the object
         *  becomes pulled... However if the connection will be closed directly after this call... the pull will not occur...
         *  We therefor force pull at a higher level all pulled object, meaning that every object in the cache will contain refences (wich are the same)
         *  to pulled objects..
         */
        private IStorableObject PullStorableObjectFromLeaf(IDataObject leafObject, IStorableObject parentObject, ref int parentSequenceNumber)
        {
            // A new leaf instance is wrapped and attached under the parent. The same instance
            // passed again reuses the wrapper, so each call descends one level. For example, a
            // leaf L under unpulled series S under pulled study T returns S first, then L, then
            // null with -1. The remembered leaf is then cleared.
            if (this.originalLeafObject != leafObject)
            {
                originalLeafObject = leafObject;
                pullLeafObject = GetPullLeafObject(leafObject, parentObject);
                if (pullLeafObject == null)
                {
                    parentSequenceNumber = -1;
                    originalLeafObject = null;
                    return null;
                }
            }

            IStorableObject pulledObject = PullFromLeaf(pullLeafObject);

            if (pulledObject == null)
            {
                parentSequenceNumber = -1;
                pullLeafObject = null;
                originalLeafObject = null;
                return null;
            }

            pulledObject.PullSequenceNumber = this.pullSequenceNumber;
            pulledObject.ForceCopyNow();
            parentSequenceNumber = pulledObject.ParentPullSequenceNumber;
            this.pullSequenceNumber++;
            return pulledObject;
        }

        // get a suited object for pullfrom leaf.....
        private IStorableObject GetPullLeafObject(IDataObject leafObject, IStorableObject parentObject)
        {
            IStorableObject pullObject;
            if (leafObject is IStorableObject)
            {
                pullObject = (IStorableObject)leafObject;
                // make shure its in the cache
                cache.Put(((IPersistentDataObject)pullObject).ROID, pullObject);
            }
            else
            {
                // remove any attempts to store this object... they are useless...
                if (leafObject is IPersistentDataObject)
                {
                    string roid = ((IPersistentDataObject)leafObject).ROID;
                    cache.RemoveStorableObjectForROID(roid, true);
                }
                pullObject = cache.AddStorableObject(leafObject);
            }
            pullObject.ParentKey = parentObject.Key;
            pullObject.ChildKeys = new ArrayList();
            parentObject.AddChildKey(pullObject.Key);
            return pullObject;
        }

        // get a suited object for pullfrom leaf....
        private IStorableObject PullFromLeaf(IStorableObject storableObject)
        {
            int pullSeqNr = storableObject.PullSequenceNumber;
            if (pullSeqNr > 0) // someone is pulling this object.. stop here
            {
                return null;
            }

            // get parent of this leaf....
            IStorableObjectKey parentObjectKey = storableObject.ParentKey;
            // top level...
            if (parentObjectKey == null || parentObjectKey == rootKey)
            {
                storableObject.IsPulled = true;
                return storableObject; // this object is the lowest level object to be pulled....
            }
            IStorableObject parentObject = parentObjectKey.StorableObject;

            // if sequence number is not set.... tell the lowest level object that it can be pulled later on...
            if (parentObject == null)
            {
                return null;
            }
            int parentPullSeqNr = parentObject.PullSequenceNumber;
            if (parentPullSeqNr > 0) // someone is pulling this object.. stop here
            {
                return storableObject; // return this as the new lowest level object to be pulled....
            }
            return PullFromLeaf(parentObject);
        }

        // get a suited object
        private IStorableObject PullStorableObject(ref int parentSequenceNumber, ref int transferControl)
        {
            if (rootKey == null)
            {
                parentSequenceNumber = -1;
                transferControl = lastItem;
                return null;
            }

            IStorableObject rootObject = rootKey.StorableObject;
            IStorableObject pullObject = rootObject.PullStorableObject(this.pullSequenceNumber);
            if (pullObject == null)
            {
                parentSequenceNumber = -1;
                transferControl = lastItem;
                return null;
            }
            // if we made a full pull... make sure that all children are pulled and are available in a single cache..
            // this can be used again in the future...
            pullObject.ForceCopyNow();
            parentSequenceNumber = pullObject.ParentPullSequenceNumber;
            if (pullSequenceNumber == 1)
            {
                transferControl = firstItem;
            }
            else
            {
                transferControl = nextItem;
            }
            // reserve a sequence number for every frame of a multi frame object
            int nrFrames = 0;
            // Reserving one number per frame keeps the numbers of later objects clear of those the
            // frames will use.
            if (pullObject.DataObject.HasAttribute(perFrameFunctionalGroupsTag))
            {
                IDataObjectArray dataObject = (IDataObjectArray)DAIUtil.GetAttributeValue(pullObject, perFrameFunctionalGroupsTag);
                if (dataObject != null)
                {
                    nrFrames = dataObject.NrOfElements;
                }
            }
            if (nrFrames > 0)
            {
                pullSequenceNumber = pullSequenceNumber + nrFrames;
            }
            else
            {
                pullSequenceNumber++;
            }
            return pullObject;
        }
        // remove keys from the cache..
        private void RemoveLeafFromCache(IStorableObject storableObject)
        {
            if (storableObject == null)
            {
                return;
            }
            // The parent key is read before the removal and written back afterwards, so the
            // returned leaf still knows its parent whatever the removal did to it.
            if (storableObject.IsLeaf)
            {
                IStorableObjectKey key = storableObject.ParentKey;
                cache.RemoveStorableObject(storableObject.Key, true);
                storableObject.ParentKey = key; // reattach parent key
            }
        }

        // not a nice funcion....
        private bool IsMrMultiFrame(IDataObject obj)
        {
            // True when the dictionary's type definition for the object's type declares the
            // per-frame group attribute, and false when the dictionary has no definition for it.
            bool ismf2 = false;
            IDataDictionary dictionary = client.RepositoryDictionary.DataDictionary;
            IDataObjectTypeDefinition typeDefinition = dictionary.GetObjectTypeDefinition(obj.Type);
            if (typeDefinition != null)
            {
                if (typeDefinition.HasAttributeDefinition(perFrameFunctionalGroupsTag))
                {
                    ismf2 = true;
                }
            }
            return ismf2;
        }

        /// <summary>
        /// Returns 0 when the connection cannot report hierarchy sizes or when the size query
        /// fails.
        /// </summary>
        public long GetSizeOfRoid(String roid)
        {
            long size = 0;
            if (ValidConnectionForSizeEstimation)
            {
                size = HierarchyCompressedSize(roid);
            }
            return size;
        }

        /// <summary>
        /// Returns null without a tree or without a size-capable connection. A null ROID lists the
        /// root's children; otherwise the children of the cached object for that ROID are listed.
        /// Each entry gets the child's ROID and its hierarchy size, 0 on failure.
        /// </summary>
        public RoidVsSize[] GetChildrenSizesOfRoid(String roid)
        {
            RoidVsSize[] childrenSizes = null;
            if ((rootKey != null) && ValidConnectionForSizeEstimation)
            {
                IList childKeys;
                if (roid != null)
                {
                    IStorableObject storableObj = cache.AccessStorableObjectForROID(roid);
                    childKeys = storableObj.ChildKeys;
                }
                else
                {
                    childKeys = rootKey.ChildKeys;
                }
                childrenSizes = new RoidVsSize[childKeys.Count];
                int index = 0;
                foreach (IStorableObjectKey key in childKeys)
                {
                    childrenSizes[index].Roid = key.ROID;
                    childrenSizes[index++].Size = HierarchyCompressedSize(key.ROID);
                }
            }
            return childrenSizes;
        }

        /// <summary>
        /// Only a non-null connection implementing IDbHierarchySize allows size estimation.
        /// </summary>
        private void IsConnectionValidForSizeEstimation()
        {
            IDataRepositoryConnection connection = this.RepositoryClient.RepositoryConnection;
            validConnectionForSizeEstimation = false;
            if ((connection != null) && (connection is IDbHierarchySize))
            {
                validConnectionForSizeEstimation = true;
            }
        }

        private bool ValidConnectionForSizeEstimation
        {
            get
            {
                if (!validConnectionForSizeEstimation)
                {
                    IsConnectionValidForSizeEstimation();
                }
                return validConnectionForSizeEstimation;
            }
        }

        /// <summary>
        /// Any exception from the size query is logged when the event is on and gives 0, so one
        /// failing ROID does not stop a size listing.
        /// </summary>
        private long HierarchyCompressedSize(string roid)
        {
            IDbHierarchySize dbHierarchySizeer = (IDbHierarchySize)this.RepositoryClient.RepositoryConnection;
            long size = 0;
            try
            {
                size = dbHierarchySizeer.GetHierarchySize(roid, false);
            }
            catch (Exception e)
            {
                if (LogEvent.repositoryClient.IsOn)
                {
                    string msg = "Hierarchy Size Error: Failed to get size " + e.Message;
                    Log.LogInfoAlways(LogEvent.repositoryClient, msg, e);
                }
            }
            return size;
        }

        /// <summary>
        /// Blocks the calling thread for the configured number of milliseconds. It is called once
        /// per loop item while throttling is on, so the cost grows with the number of items.
        /// </summary>
        private void DelayExceutionOnThrotlling()
        {
            Thread.Sleep(sleepTimeDuringThrottling);
        }

        /// <summary>
        /// Only turns the flag on; loops already running see it at their next item.
        /// </summary>
        public void Throttle(ThrottleType throttleType, int rateInKbps)
        {
            throttlingEnabled = true;
        }

        /// <summary>
        /// Loops see the cleared flag at their next item and stop pausing from then on.
        /// </summary>
        public void Unthrottle()
        {
            throttlingEnabled = false;
        }
    }
}
