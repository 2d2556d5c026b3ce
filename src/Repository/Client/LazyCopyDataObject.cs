using System;
using System.Reflection;
using Zentevik.EvvaVex.Private.Base.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Base.Utilities.Threading;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Base.Utilities.Collections;

namespace Zentevik.EvvaVex.Private.Base.Repository.Client
{
    /// <summary>
    /// Wraps a costly data object and copies attributes into the local table only when they are
    /// first read. After a full copy (copiedAll), reads use only the local table.
    /// </summary>
    internal sealed class LazyCopyDataObject : PersistentDataObject, IDataObjectLazyBulk
    {
        private IDataObject expensiveData;
        private IDataObjectReadAccess expensiveReadAccess;
        private IHierarchicalDataObject expensiveHierarchical;
        private IPersistentDataObject expensivePersistent;
        private bool copiedAll;
        private bool fromCopyTag;

        /// <summary>
        /// Remembers tags that the costly object lacks, so repeated misses skip the remote call.
        /// AddAttribute and ResetCache clear entries from it.
        /// </summary>
        private UIntKeyArrayDictionary<bool> expensiveTagNotPresentCache = new UIntKeyArrayDictionary<bool>();

        internal LazyCopyDataObject(IDataObject expensive, IDataDictionary dictionary, string type, string roid)
        {
            ((IPersistentDataObjectInit)this).Init(type, dictionary, roid);
            this.expensiveData = expensive;
            this.expensiveHierarchical = expensive as IHierarchicalDataObject;
            this.expensivePersistent = expensive as IPersistentDataObject;
            this.expensiveReadAccess = expensive as IDataObjectReadAccess;
            this.copiedAll = false;
            Type = type;
        }

        /// <summary>
        /// Static, so all instances share a single lock around costly-object access and cache
        /// changes.
        /// </summary>
        static private readonly object padLock = new object();
        /// <summary>
        /// Used after Load or ForceLoad. It drops all copied state, so later reads copy again from
        /// freshly loaded data.
        /// </summary>
        private void ResetCache()
        {
            copiedAll = false;
            GetAttributeTable().Clear();
            var newType = expensiveData.Type;
            Type = newType; //this is to clear out the hierarchial nature of the type
            expensiveTagNotPresentCache.Clear();
        }

        /// <summary>
        /// Reflection handle used to marshal CopyTag onto an MTA thread for bulk attributes.
        /// </summary>
        static private MethodInfo copyTagInfo = typeof(LazyCopyDataObject).GetMethod("CopyTag", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
        private struct VR
        {
            internal short dorlelioVR;
            internal short dicomVR;

        }
        /// <summary>
        /// Process-wide cache of tag to representation pairs, shared by all instances. A value of
        /// -1 marks a lookup that failed.
        /// </summary>
        private static UIntKeyDictionary<VR> tagToVRCache = new UIntKeyDictionary<VR>(1023);
        private void CacheTag(uint tag)
        {
            bool isBulk = false;
            VR vr;
            // Double-checked lookup. The cache is read without the lock and checked again under
            // it, so only one thread adds a tag and Add never sees a duplicate.
            if (!tagToVRCache.TryGetValue(tag, out vr))
            {
                lock (tagToVRCache)
                {
                    if (!tagToVRCache.TryGetValue(tag, out vr))
                    {
                        try
                        {
                            // NOTE: we must lookup the attribute type in the database dictionary; not the data
                            // object's dictionary :-)
                            var dictionary = Dictionary;
                            var attribute = dictionary[tag];
                            if (attribute != null)
                            {
                                vr.dorlelioVR = (short)attribute.Representation;
                                vr.dicomVR = (short)attribute.DICOMRepresentation;
                            }
                            else
                            {
                                // NOTE: if the attribute is not present in the dictionary, we can simply retrieve the VR in a slow way from the data object
                                int tempDorlelioVR;
                                int tempDicomVR;
                                AttributeInfoUtil.GetStoredVRInformation(expensiveData, tag, out tempDorlelioVR, out tempDicomVR);
                                vr.dorlelioVR = (short)tempDorlelioVR;
                                vr.dicomVR = (short)tempDicomVR;
                            }
                        }
                        catch (Exception x)
                        {
                            if (LogEvent.unknown.IsOn)
                            {
                                Log.LogInfo(LogEvent.unknown, "No VR's found", x);
                            }

                            vr.dorlelioVR = -1;
                            vr.dicomVR = -1;
                        }

                        tagToVRCache.Add(tag, vr);
                    }
                }
            }

            int dorlelioVR = vr.dorlelioVR;
            int dicomVR = vr.dicomVR;
            // Only OB and OW are treated as bulk. These are copied as data objects, and from
            // outside an MTA thread.
            if (dorlelioVR == (int)DORLELIORepresentationT.OB || dorlelioVR == (int)DORLELIORepresentationT.OW)
            {
                isBulk = true;
            }

            if (isBulk && !MtaThreadUtil.InMTAThread())
            {
                MtaThreadUtil.PerformCall(this, copyTagInfo, true, tag, dorlelioVR, dicomVR);
            }
            else
            {
                CopyTag(isBulk, tag, dorlelioVR, dicomVR);
            }
        }

        private void CopyTag(bool copyObject, uint tag, int dorlelioVR, int dicomVR)
        {
            try
            {
                // The flag stops AddAttribute, which the copy helpers call back into this object,
                // from starting a full CopyTags while one tag is being copied. The finally block
                // resets it even when the copy throws.
                fromCopyTag = true;
                if (copyObject)
                {
                    DataItemsFactoryUtil.CopyDataObjectAttribute(expensiveReadAccess, tag, dorlelioVR, dicomVR, this, this, Dictionary, null);
                }
                else
                {
                    DataItemsFactoryUtil.CopyAttribute(expensiveReadAccess, tag, dorlelioVR, dicomVR, this, this);
                }
            }
            catch (Exception x)
            {
                Log.LogInfo(LogEvent.repositoryClient, "CopyTag Failed", x);
                // The error is logged and thrown again, so callers see the failure. The tag then
                // stays uncopied and can be tried again.
                throw;
            }
            finally
            {
                fromCopyTag = false;
            }
        }
        static private MethodInfo copyTagsInfo = typeof(LazyCopyDataObject).GetMethod("CopyTags", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);

        /// <summary>
        /// Copies every tag not already local, then sets copiedAll. If an exception happens
        /// partway, copiedAll stays false and the next call copies again.
        /// </summary>
        private void CopyTags()
        {
            if (copiedAll)
            {
                return;
            }
            //is really need but for compatibility
            if (!MtaThreadUtil.InMTAThread())
            {
                // Outside the MTA it calls itself on an MTA thread, which runs the else branch
                // there.
                MtaThreadUtil.PerformCall(this, copyTagsInfo, null);
            }
            else
            {
                try
                {
                    var numTags = expensiveData.NumberOfAttributes;
                    var tags = expensiveData.AttributeTags;
                    for (var i = 0; i < numTags; i++)
                    {
                        var tag = tags[i];
                        // The base check is used on purpose, since the override would ask the
                        // costly object for tags that are already copied.
                        if (!base.HasAttribute(tag))
                        {
                            CacheTag(tag);
                        }
                    }
                    copiedAll = true;
                }
                catch (Exception x)
                {
                    Log.LogInfo(LogEvent.repositoryClient, "CopyTags Failed", x);
                    throw;
                }
            }
        }

        /// <summary>
        /// Get the PersistentDataObject used by this LazyCopyDataObject
        /// </summary>
        public IPersistentDataObject PersistentDataObject
        {
            get { return expensivePersistent; }
        }

        /// <summary>
        /// Get the parent.
        /// </summary>
        public override IHierarchicalDataObject Parent
        {
            get
            {
                return expensiveHierarchical.Parent;
            }
        }

        /// <summary>
        /// Get the number of children
        /// </summary>
        public override int NumberOfChildren
        {
            get
            {
                return expensiveHierarchical.NumberOfChildren;
            }
        }

        /// <summary>
        /// Get the number of children of a specified datat object type.
        /// </summary>
        /// <param name="dataObjectType">The data object type.</param>
        /// <returns>The number of children of a specified datat object type.</returns>
        public override int GetNumberOfChildrenOfType(string dataObjectType)
        {
            return expensiveHierarchical.GetNumberOfChildrenOfType(dataObjectType);
        }

        /// <summary>
        /// Get the list of children.
        /// </summary>
        public override System.Collections.IList Children
        {
            get
            {
                return expensiveHierarchical.Children;
            }
        }

        /// <summary>
        /// Get the children of a specified data object type.
        /// </summary>
        /// <param name="dataObjectType">The data object type.</param>
        /// <returns>A list of the children of a specified data object type.</returns>
        public override System.Collections.IList GetChildrenOfType(string dataObjectType)
        {
            return expensiveHierarchical.GetChildrenOfType(dataObjectType);
        }

        /// <summary>
        /// Retrieve the Resource Object IDentifier (ROID) of the DataObject.
        /// </summary>
        public override string ROID
        {
            get
            {
                return base.ROID;
            }
        }

        /// <summary>
        /// Load the persistent object data
        /// </summary>
        public override void Load()
        {
            // Reload under the shared lock, so no reader sees new remote data mixed with stale
            // copied attributes.
            lock (padLock)
            {
                expensivePersistent.Load();
                ResetCache();
            }
        }

        /// <summary>
        /// Force the load of a data object.
        /// </summary>
        public override void ForceLoad()
        {
            lock (padLock)
            {
                expensivePersistent.ForceLoad();
                ResetCache();
            }
        }

        /// <summary>
        /// This method should not be called.
        /// </summary>
        public override void Save()
        {
        }

        /// <summary>
        /// Get the ROID of the parent data object.
        /// </summary>
        public override string ParentROID
        {
            get
            {
                return expensivePersistent.ParentROID;
            }
        }

        /// <summary>
        /// This method should not be called.
        /// </summary>
        /// <param name="dataObjectType"></param>
        public override void Init(string dataObjectType)
        {
            base.Init(dataObjectType);
        }

        /// <summary>
        /// This method should not be called.
        /// </summary>
        /// <param name="dataObject"></param>
        public override void InitFrom(IDataObject dataObject)
        {
            base.InitFrom(dataObject);
        }

        /// <summary>
        /// Check if object is t for a given type
        /// </summary>
        /// <param name="anObjectType">The type to check for</param>
        /// <returns>true if object is of type anObjectType</returns>
        public override bool IsKindOfType(string anObjectType)
        {
            return Utilities.Repository.IsKindOfCache.IsKindOf(anObjectType, this.expensiveData);
        }

        /// <summary>
        /// Get the number of attributes.
        /// </summary>
        public override int NumberOfAttributes
        {
            get
            {
                // Once everything is copied the local count is exact. Before that, the costly
                // object's count is the true total.
                if (copiedAll)
                {
                    return base.NumberOfAttributes;
                }

                int retval;
                lock (padLock)
                {
                    retval = expensiveData.NumberOfAttributes;
                }
                return retval;
            }
        }

        /// <summary>
        /// Get or set the type of this data object.
        /// </summary>
        public override string Type
        {
            get
            {
                return base.Type;
            }
            set
            {
                base.Type = value;
            }
        }

        /// <summary>
        /// Get the attributes as list of IDataAttribute objects.
        /// </summary>
        public override System.Collections.IList Attributes
        {
            get
            {
                // A full copy has to finish before the local list is complete. CopyTags sets
                // copiedAll.
                if (!copiedAll)
                {
                    lock (padLock)
                    {
                        //copy and thus copiedAll is updated
                        CopyTags();
                    }
                }

                return base.Attributes;
            }
        }

        /// <summary>
        /// Call only while holding padLock, because the miss cache is not thread-safe.
        /// </summary>
        private bool ExpensiveDataHasAttribute(uint tag)
        {
            if (expensiveTagNotPresentCache.ContainsKey(tag))
            {
                return false;
            }

            var result = expensiveData.HasAttribute(tag);
            if (!result)
            {
                expensiveTagNotPresentCache[tag] = true;
            }
            return result;
        }

        /// <summary>
        /// Check if data object contains a certain attribute.
        /// </summary>
        /// <param name="tag">The tag of the attribute.</param>
        /// <returns>true If the data object contains the attribute.</returns>
        public override bool HasAttribute(uint tag)
        {
            if (base.HasAttribute(tag))
            {
                return true;
            }
            // After a full copy, a tag missing locally is missing everywhere.
            if (copiedAll)
            {
                return false;
            }

            bool result;
            lock (padLock)
            {
                result = ExpensiveDataHasAttribute(tag);
            }
            return result;
        }

        /// <summary>
        /// Return the attribute tags of the data object.
        /// </summary>
        public override uint[] AttributeTags
        {
            get
            {
                if (!copiedAll)
                {
                    lock (padLock)
                    {
                        //copy and thus copiedAll is updated
                        CopyTags();
                    }
                }

                return base.AttributeTags;
            }
        }

        /// <summary>
        /// Get an attribute.
        /// </summary>
        /// <param name="tag">The tag of the attribute.</param>
        /// <returns>The attribute. null If tag is not present.</returns>
        public override IDataAttribute GetAttribute(uint tag)
        {
            if (!copiedAll && !base.HasAttribute(tag))
            {
                lock (padLock)
                {
                    // Checked again under the lock because another thread may have copied the tag
                    // or everything in the meantime. CacheTag is used instead of GetAttribute on
                    // the costly object to avoid recursion.
                    if (!copiedAll && !base.HasAttribute(tag) && ExpensiveDataHasAttribute(tag))
                    {
                        //cache Tag Explicitly otherwise call will recurse into (GetAttribute)
                        CacheTag(tag);
                    }
                }
            }
            return base.GetAttribute(tag);
        }

        /// <summary>
        /// Get the attribute value of an attribute.
        /// </summary>
        /// <param name="tag">The tag of the attribute.</param>
        /// <returns>The attribute value. null If tag is not present.</returns>
        public override IDataAttributeValue GetAttributeValue(uint tag)
        {
            if (!copiedAll && !base.HasAttribute(tag))
            {
                lock (padLock)
                {
                    if (!copiedAll && !base.HasAttribute(tag) && ExpensiveDataHasAttribute(tag))
                    {
                        //cache Tag Explicitly otherwise call will recurse into (GetAttribute)
                        CacheTag(tag);
                    }
                }
            }
            return base.GetAttributeValue(tag);
        }

        /// <summary>
        /// This method will translate a value in a certain element into an array of byte values.
        /// </summary>
        /// <param name="tag">Identifies the element containing the array</param>
        /// <returns>The array containing the byte values</returns>
        /// <exception cref="Exceptions.NoSuchElementException">The element is not contained in this Tuple.</exception>
        /// <exception cref="Exceptions.DataTransformationException">The element containing the value is of a wrong type to generate the byte array. The byte representation should be one of OB, OW, OF</exception>
        public override byte[] GetByte(uint tag)
        {
            // Unlike GetAttribute, this skips the copiedAll shortcut. After a full copy a missing
            // tag still costs one remote miss, which is then cached.
            if (!base.HasAttribute(tag))
            {
                lock (padLock)
                {
                    if (ExpensiveDataHasAttribute(tag))
                    {
                        //cache Tag Explicitly otherwise call will recurse into (GetAttribute)
                        CacheTag(tag);
                    }
                }
            }
            return base.GetByte(tag);
        }

        /// <summary>
        /// This method will translate a value in a certain element into an array of short values.
        /// </summary>
        /// <param name="tag">Identifies the element containing the array</param>
        /// <returns>The array containing the short values</returns>
        /// <exception cref="Exceptions.NoSuchElementException">The element is not contained in this Tuple.</exception>
        /// <exception cref="Exceptions.DataTransformationException">The element containing the value is of a wrong type to generate the short array. The short representation should be one of SS, OW</exception>
        public override short[] GetInt16(uint tag)
        {
            if (!base.HasAttribute(tag))
            {
                lock (padLock)
                {
                    if (ExpensiveDataHasAttribute(tag))
                    {
                        //cache Tag Explicitly otherwise call will recurse into (GetAttribute)
                        CacheTag(tag);
                    }
                }
            }
            return base.GetInt16(tag);
        }

        /// <summary>
        /// This method will translate a value in a certain element into an array of unsigned short values.
        /// </summary>
        /// <param name="tag">Identifies the element containing the array</param>
        /// <returns>The array containing the unsigned short values</returns>
        /// <exception cref="Exceptions.NoSuchElementException">The element is not contained in this Tuple.</exception>
        /// <exception cref="Exceptions.DataTransformationException">The element containing the value is of a wrong type to generate the unsigned short array. The unsigned short representation should be one of SS, OW</exception>
        public override ushort[] GetUInt16(uint tag)
        {
            if (!base.HasAttribute(tag))
            {
                lock (padLock)
                {
                    if (ExpensiveDataHasAttribute(tag))
                    {
                        //cache Tag Explicitly otherwise call will recurse into (GetAttribute)
                        CacheTag(tag);
                    }
                }
            }
            return base.GetUInt16(tag);
        }


        /// <summary>
        /// This method will translate a value in a certain element into an array of integer values.
        /// </summary>
        /// <param name="tag">Identifies the element containing the array</param>
        /// <returns>The array containing the integer values</returns>
        /// <exception cref="Exceptions.NoSuchElementException">The element is not contained in this Tuple.</exception>
        /// <exception cref="Exceptions.DataTransformationException">The element containing the value is of a wrong type to generate the integer array. 
        /// The Integer representation should be one of SS, SL</exception>
        public override int[] GetInt32(uint tag)
        {
            if (!base.HasAttribute(tag))
            {
                lock (padLock)
                {
                    if (ExpensiveDataHasAttribute(tag))
                    {
                        //cache Tag Explicitly otherwise call will recurse into (GetAttribute)
                        CacheTag(tag);
                    }
                }
            }
            return base.GetInt32(tag);
        }

        /// <summary>
        /// This method will translate a value in a certain element into an array of unsigned integer values.
        /// </summary>
        /// <param name="tag">Identifies the element containing the array</param>
        /// <returns>The array containing the unsigned integer values</returns>
        /// <exception cref="Exceptions.NoSuchElementException">The element is not contained in this Tuple.</exception>
        /// <exception cref="Exceptions.DataTransformationException">The element containing the value is of a wrong type to generate the unsigned integer array. 
        /// The Integer representation should be one of SS, SL</exception>
        public override uint[] GetUInt32(uint tag)
        {
            if (!base.HasAttribute(tag))
            {
                lock (padLock)
                {
                    if (ExpensiveDataHasAttribute(tag))
                    {
                        //cache Tag Explicitly otherwise call will recurse into (GetAttribute)
                        CacheTag(tag);
                    }
                }
            }
            return base.GetUInt32(tag);
        }

        /// <summary>
        /// This method will translate a value in a certain element into an array of Long values.
        /// </summary>
        /// <param name="tag">Identifies the element containing the array</param>
        /// <returns>The array containing the Long values</returns>
        /// <exception cref="Exceptions.NoSuchElementException">The element is not contained in this Tuple.</exception>
        /// <exception cref="Exceptions.DataTransformationException">The element containing the value is of a wrong type to generate the Long array The Long representation should be one of SS, SL</exception>
        public override long[] GetInt64(uint tag)
        {
            if (!base.HasAttribute(tag))
            {
                lock (padLock)
                {
                    if (ExpensiveDataHasAttribute(tag))
                    {
                        //cache Tag Explicitly otherwise call will recurse into (GetAttribute)
                        CacheTag(tag);
                    }
                }
            }
            return base.GetInt64(tag);
        }

        /// <summary>
        /// This method will translate a value in a certain element into an array of float values.
        /// </summary>
        /// <param name="tag">Identifies the element containing the array</param>
        /// <returns>The array containing the float values</returns>
        /// <exception cref="Exceptions.NoSuchElementException">The element is not contained in this Tuple.</exception>
        /// <exception cref="Exceptions.DataTransformationException">The element containing the value is of a wrong type to generate the float array. The float representation should be one of SS, SL, FD. </exception>
        public override float[] GetSingle(uint tag)
        {
            if (!base.HasAttribute(tag))
            {
                lock (padLock)
                {
                    if (ExpensiveDataHasAttribute(tag))
                    {
                        //cache Tag Explicitly otherwise call will recurse into (GetAttribute)
                        CacheTag(tag);
                    }
                }
            }
            return base.GetSingle(tag);
        }

        /// <summary>
        /// This method will translate a value in a certain element into an array of doubles.
        /// </summary>
        /// <param name="tag">Identifies the element containing the array</param>
        /// <returns>The array containing the doubles</returns>
        /// <exception cref="Exceptions.NoSuchElementException">The element is not contained in this Tuple.</exception>
        /// <exception cref="Exceptions.DataTransformationException">Translation of value of this element into doubles is not possible. Thea value 
        /// does not contain numeric information. The representation could be FD</exception>
        public override double[] GetDouble(uint tag)
        {
            if (!base.HasAttribute(tag))
            {
                lock (padLock)
                {
                    if (ExpensiveDataHasAttribute(tag))
                    {
                        //cache Tag Explicitly otherwise call will recurse into (GetAttribute)
                        CacheTag(tag);
                    }
                }
            }
            return base.GetDouble(tag);
        }

        /// <summary>
        /// This method will return a string representation of a value in a certain element.
        /// </summary>
        /// <param name="tag">Identifies the element containing the value.</param>
        /// <returns>An array of strings containing a string representation of the value(s) in the element.</returns>
        /// <exception cref="Exceptions.NoSuchElementException">The element is not contained in this Tuple.</exception>
        public override string[] GetString(uint tag)
        {
            if (!base.HasAttribute(tag))
            {
                lock (padLock)
                {
                    if (ExpensiveDataHasAttribute(tag))
                    {
                        //cache Tag Explicitly otherwise call will recurse into (GetAttribute)
                        CacheTag(tag);
                    }
                }
            }
            return base.GetString(tag);
        }

        /// <summary>
        /// This method will translate a value in a certain element into a string.
        /// </summary>
        /// <param name="tag">Identifies the element containing the array</param>
        /// <returns>The ROID of the data object</returns>
        /// <exception cref="Exceptions.NoSuchElementException">The element is not contained in this Tuple.</exception>
        /// <exception cref="Exceptions.DataTransformationException">The element containing the value is of a wrong type to generate the 
        /// strings. The representation should be Image Data Pointer(IDP) </exception>
        public override string[] GetDataROID(uint tag)
        {
            if (!base.HasAttribute(tag))
            {
                lock (padLock)
                {
                    if (ExpensiveDataHasAttribute(tag))
                    {
                        //cache Tag Explicitly otherwise call will recurse into (GetAttribute)
                        CacheTag(tag);
                    }
                }
            }
            return base.GetDataROID(tag);
        }

        /// <summary>
        /// This method will translate a IDP value in a certain element into an array of IDataObject values. The resulting 
        /// data object contents is an exact copy of the 'table' as it is stored in memory, the contents of the 
        /// 'pointed to table' is not copied (or interpreted). To get the actual data of 
        /// the 'pointed to data object' the method GetDataROID should be used to retrieve the ROID of the 
        /// 'pointed to data object' and a specific repository NamedObject can be used to get the GCs.
        /// </summary>
        /// <param name="tag">Identifies the element containing the array</param>
        /// <returns>The array containing the IDataObject values</returns>
        /// <exception cref="Exceptions.NoSuchElementException">The element is not contained in this Tuple.</exception>
        /// <exception cref="Exceptions.DataTransformationException">The element containing the value is of a wrong type to generate the IDataObject array. 
        /// The representation should IDP</exception>
        public override IDataObject[] GetDataObject(uint tag)
        {
            if (!base.HasAttribute(tag))
            {
                lock (padLock)
                {
                    if (ExpensiveDataHasAttribute(tag))
                    {
                        //cache Tag Explicitly otherwise call will recurse into (GetAttribute)
                        CacheTag(tag);
                    }
                }
            }
            return base.GetDataObject(tag);
        }

        /// <summary>
        /// This method will translate a value in a certain element into an IBulkData values
        /// </summary>
        /// <param name="tag">Identifies the element containing the array</param>
        /// <returns>The array containing the IBulkData values</returns>
        /// <exception cref="Exceptions.NoSuchElementException">The element is not contained in this Tuple.</exception>
        /// <exception cref="Exceptions.DataTransformationException">The element containing the value is of a wrong type to generate the IBulkData array. 
        /// The representation should be Bulk (Byte),OW (unsigned short), OF (Float)</exception>
        public override IBulkData[] GetBulkData(uint tag)
        {
            if (!base.HasAttribute(tag))
            {
                lock (padLock)
                {
                    if (ExpensiveDataHasAttribute(tag))
                    {
                        //cache Tag Explicitly otherwise call will recurse into (GetAttribute)
                        CacheTag(tag);
                    }
                }
            }
            return base.GetBulkData(tag);
        }

        /// <summary>
        /// Add an attribute.
        /// Use AddDataAttribute and add e.g. DAVE byte[], double[], short[], BulkData[], 
        /// string[], etc.. objects as attribute values! And use LightOAttribute when your 
        /// data is not by default wrapped by the '... (DAVE) class'(useful in case of  bulk data 
        /// ie double array 100M don't wrap it with double[] or DAVE object because that will cause  
        /// internal data copy by factory!)
        /// Use AddAttribute in other combination. 
        /// Note - light attributes are always overwritten when you use AddAttribute.
        /// </summary>
        /// <param name="attribute">The attribute.</param>
        public override void AddAttribute(IDataAttribute attribute)
        {
            //is really need but for compatibility
            if (!fromCopyTag && !copiedAll)
            {
                lock (padLock)
                {
                    CopyTags();
                }
            }
            base.AddAttribute(attribute);
            lock (padLock)
            {
                // The tag now exists locally, so its cached "not present remotely" entry is
                // removed.
                expensiveTagNotPresentCache.Remove(attribute.Tag);
            }
        }

        /// <summary>
        /// Remove an attribute.
        /// </summary>
        /// <param name="attribute">The attribute.</param>
        public override void RemoveAttribute(IDataAttribute attribute)
        {
            // The full copy comes first, otherwise a removed tag would come back from the costly
            // object the next time it is read.
            if (!copiedAll)
            {
                lock (padLock)
                {
                    //copy and thus copiedAll is updated
                    CopyTags();
                }
            }
            base.RemoveAttribute(attribute);
        }

        /// <summary>
        /// Remove an attribute by the tag.
        /// </summary>
        /// <param name="tag">The tag.</param>
        public override void RemoveTag(uint tag)
        {
            if (!copiedAll)
            {
                lock (padLock)
                {
                    //copy and thus copiedAll is updated
                    CopyTags();
                }
            }
            base.RemoveTag(tag);
        }

        /// <summary>
        /// Get the name of a specified attribute.
        /// </summary>
        /// <param name="tag">The tag of the attribute.</param>
        /// <returns>The name of the specified attribute. Returns null if attribute is noKeyValueData.</returns>
        public override string GetName(uint tag)
        {
            if (!base.HasAttribute(tag))
            {
                lock (padLock)
                {
                    if (ExpensiveDataHasAttribute(tag))
                    {
                        //cache Tag Explicitly otherwise call will recurse into (GetAttribute)
                        CacheTag(tag);
                    }
                }
            }
            return base.GetName(tag);
        }

        /// <summary>
        /// Get the DICOM representation of a specified attribute.
        /// </summary>
        /// <param name="tag">The tag of the attribute.</param>
        /// <returns>DICOM value representation of the specified attribute..</returns>
        public override int GetDICOMRepresentation(uint tag)
        {
            if (!base.HasAttribute(tag))
            {
                lock (padLock)
                {
                    if (ExpensiveDataHasAttribute(tag))
                    {
                        //cache Tag Explicitly otherwise call will recurse into (GetAttribute)
                        CacheTag(tag);
                    }
                }
            }
            return base.GetDICOMRepresentation(tag);
        }

        /// <summary>
        /// Get the DORLELIO value representation of a specified attribute.
        /// </summary>
        /// <param name="tag">The tag of the attribute.</param>
        /// <returns>DORLELIO value representation of the specified attribute.</returns>
        public override int GetDORLELIORepresentation(uint tag)
        {
            if (!base.HasAttribute(tag))
            {
                lock (padLock)
                {
                    if (ExpensiveDataHasAttribute(tag))
                    {
                        //cache Tag Explicitly otherwise call will recurse into (GetAttribute)
                        CacheTag(tag);
                    }
                }
            }
            return base.GetDORLELIORepresentation(tag);
        }

        /// <summary>
        ///This method will return an IDataAttributeDefinition interface representation of the type definition of this attribute. 
        ///DataDictionaryNamedObjectServant returns the CachingDataAttributeDefinition as an object which caches the respective 
        ///values of this attributes(commonly required) when avaiable else retrieves the values using expensiveData.
        /// </summary>
        /// <param name="tag">Identifies the element containing the array</param>
        /// <returns>IDataAttributeDefinition interface containing information about type of Attribute</returns>
        /// <exception cref="Exceptions.NoSuchElementException">The element is not contained in this Tuple.</exception>
        public override IDataAttributeDefinition GetAttributeDefinition(uint tag)
        {
            if (!base.HasAttribute(tag))
            {
                lock (padLock)
                {
                    if (ExpensiveDataHasAttribute(tag))
                    {
                        //cache Tag Explicitly otherwise call will recurse into (GetAttribute)
                        CacheTag(tag);
                    }
                }
            }
            return base.GetAttributeDefinition(tag);
        }
    }
}
