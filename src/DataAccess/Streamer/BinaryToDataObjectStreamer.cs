/*
 * Reads one binary-serialized data object from a Stream and rebuilds it as an IDataObject; for
 * persistent or hierarchical reads it also reads the child objects that follow it. Each Read
 * method loads one length-prefixed record into a byte array. BuildMetaInfo then parses the
 * record's header and per-tag headers into a BinaryObjectInformation, and
 * BuildDataObjectWriteAccess creates the object and fills each tag by decoding its value with
 * GetValue according to the value-representation code. Sequence tags (codes 19 and 20) hold nested
 * objects inside the same buffer and are parsed recursively, while hierarchy children are separate
 * records after the parent and are read by ReadChildren. The streamOffset field records where the
 * current buffer starts in the stream, so stream-relative sequence offsets can be mapped to buffer
 * indexes; each Read call resets it, so calls on one instance must not overlap.
 */
using System;
using System.IO;
using System.Collections;
using System.Text;

using Zentevik.EvvaVex.Public.Utilities;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Streamer;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Public.InformationModels;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Private.Base.DataAccess.Bulk;
using Zentevik.EvvaVex.Private.Base.Utilities.Caching;
using Zentevik.EvvaVex.Private.Base.Utilities.Collections;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.Streamer
{
	#region TagInformation Class
	/// <summary>
	/// Defines the header for a Tag. A Tag can have 0, 1 or multiple values depending on 
	/// its multiplicity.
	/// </summary>
	[Serializable]
	public class TagInformation	
	{
		/// <summary>
		/// Tag number; BuildDataObjectWriteAccess passes it as the field id to every setter and
		/// prints it in hex when the representation code is unknown.
		/// </summary>
		internal uint tag;
		/// <summary>
		/// Code that selects how GetValue decodes the value and which setter receives it; stays -1
		/// until BuildMetaInfo reads it from the buffer.
		/// </summary>
		internal int dorlelioVR = -1;
		/// <summary>
		/// Second representation code, read from the buffer and handed to each setter unchanged;
		/// decoding never depends on it.
		/// </summary>
		internal int dicomVR = -1;
		/// <summary>
		/// BuildMetaInfo fills this only for codes 19 and 20, with one BinaryObjectInformation per
		/// nested item, and leaves it null when multiplicity is -1.
		/// </summary>
		internal Array values;
		/// <summary>
		/// Number of values; -1 marks a null value, for which GetValue returns null and sequence
		/// tags get no item array.
		/// </summary>
		internal int multiplicity = 0;
		/// <summary>
		/// Position of the value. Scalar values are read at the owning object's startOffset plus
		/// this, while sequence items are read at this minus the streamer's streamOffset.
		/// </summary>
		internal long offset;
		internal long valueSize;
        ///<summary>
        /// Getter for property Tag
        /// </summary>
		public uint Tag
		{
			get { return tag; }
		}

        ///<summary>
        /// Setter/Getter for property ValueSize
        /// </summary>
		public long ValueSize
		{
			get { return valueSize; }
			set { valueSize = value; }
		}

        ///<summary>
        /// Getter for property DorlelioValueRepresentation
        /// </summary>
		public int DorlelioValueRepresentation
		{
			get {return dorlelioVR;}
		}

        ///<summary>
        /// Getter for property DicomValueRepresentation
        /// </summary>
		public int DicomValueRepresentation
		{
			get {return dicomVR;}
		}

        ///<summary>
        /// Getter for property Multiplicity
        /// </summary>
		public int Multiplicity
		{
			get {return multiplicity;}
		}

        ///<summary>
        /// Getter for property StreamOffset
        /// </summary>
		public long StreamOffset 
        {
                get {return offset;}
        }

        ///<summary>
        /// Setter/Getter for property Values
        /// </summary>
		public Array Values
		{
			get {return values;}
			set 
            {
                values = value;
            }
		}
	}
	#endregion
	#region StreamerConstants Class
	/// <summary>
	/// Convenient class to hold the length of different datatype. It will be used by Heap Streamer
	/// </summary>
	public class StreamerConstants
	{
        ///<summary>
        /// Integer 16-bit constant
        /// </summary>
		public const int int16Size = 2;

        ///<summary>
        /// Integer 32-bit constant
        /// </summary>
		public const int int32Size = 4;

        ///<summary>
        /// Integer 64-bit constant
        /// </summary>
		public const int int64Size = 8; 

        ///<summary>
        /// Double constant
        /// </summary>
		public const int doubleSize = 8; 

        ///<summary>
        /// Float constant
        /// </summary>
		public const int floatSize = 4;	
	}
	#endregion

	#region BinaryToDataObjectStreamer Class
	/// <summary>
	/// BinaryToDataObjectStream class define the functionality to read the DataObject from the 
    /// input stream.
    /// Version 1.0 NOT adding the versioning to save space. 
    /// Version 1.1 Adding the versioning to 
    /// 1.Object - adding int value for version number
    /// 2.DataObject - adding Future Object definition
    /// Note with additional levels the version should be added at cloosest level
    /// possible organiztion such that the buffer has other information atleast for
    /// backward compatibility...
	/// </summary>
	public class BinaryToDataObjectStreamer : IDataObjectInputStream, IDataObjectInputStreamCtl
	{
		/// <summary>
		/// Passed to Init or CreateDataObject only when no factory is set.
		/// </summary>
		private IDataDictionary dictionary;
		/// <summary>
		/// When non-null, every object, including nested sequence items and hierarchy children, is
		/// created by this factory from its type name and the dictionary is not consulted.
		/// </summary>
		private IDataObjectFactory factory;
		/// <summary>
		/// Stream position, counted from where the current Read call began, at which the buffer
		/// being parsed starts; each Read method resets it to 0 and ReadChildren advances it as
		/// records are consumed.
		/// </summary>
		private long streamOffset;

        ///<summary>
        /// Option to set data dictionary information
        /// </summary>
		public IDataDictionary Dictionary
		{
			get { return dictionary; }
			set {dictionary = value;} 
		}
        ///<summary>
        /// Option to set data object factory information
        /// </summary>
		public IDataObjectFactory DataObjectFactory
		{
			get { return factory; }
			set { factory = value; }
		}

        ///<summary>
        ///Default Ctor
        /// </summary>
		public BinaryToDataObjectStreamer()
		{
		}
        /// <summary>
        /// method to check if the serializer supports the version of buffer
        /// it is asked to deserialize. This just adds to a robust system
        /// </summary>
		/// <param name="verNumber"></param>
		protected virtual void CheckVersion(int verNumber)
		{
			// Called from LoadOneCompleteRawObjectFromStream for top-level records only; with
			// versionNumber at 1, any other stored value throws.
			if (verNumber != versionNumber)
				throw new FailException("Version number mismatch. Version number retrieved from buffer is : "
					+ verNumber + " Version number expected is : " + versionNumber);

		}

        /// <summary>
        /// This method reads information from buffer about the object. This information
        /// is used to then instantiate the object. This should be overridden if
        /// a class chooses to change the format or parts of the byte buffer.
		/// Added the versioning changes in this a version is written first into the
		/// stream and while reconstructing it is validated with the version supported
		/// by the class
        /// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="hasVersionInfo"></param>
		/// <returns></returns>
		protected BinaryObjectInformation BuildMetaInfo(byte[] buffer, long offset,
			bool hasVersionInfo)
		{
			// localOffSet is the parse cursor, while offset is kept unchanged as the object's
			// start so tag value offsets can later be added to it.
			long localOffSet = offset;
			BinaryObjectInformation spareObject = new BinaryObjectInformation();
			if (hasVersionInfo)
			{
				// Skips the four-byte version word; the returned value is not checked here,
				// because LoadOneCompleteRawObjectFromStream already checked it for top-level
				// records.
				GetVersion(buffer, ref localOffSet);
			}
            // The size covers the record from this eight-byte field onward, so a null item
            // occupies exactly these eight zero bytes.
            spareObject.objectSize = GetInt64Value(buffer, ref localOffSet); // objectSize

            // A zero size marks a null object: the other fields keep their defaults, and callers
            // test objectSize to produce null.
            if (spareObject.objectSize == 0)
			{
                return spareObject;
			}

            // The type name is stored as a byte count followed by that many UTF-16 bytes, decoded
            // by GetStringValue.
            int objectTypeLen = GetIntValue(buffer, ref localOffSet);
            spareObject.objectType = GetStringValue(buffer, ref localOffSet, objectTypeLen);

			//get tags info
            spareObject.nrOfTags = GetIntValue(buffer, ref localOffSet);
			//get type/roid info
            spareObject.type = GetInt16Value(buffer, ref localOffSet);
            // Each tag header is 24 bytes (uint tag, three ints, one long), so this rejects a tag
            // count that cannot fit in the bytes left after the type field; for example 100
            // remaining bytes allow at most 4 tags.
            CheckCount(buffer, localOffSet, spareObject.nrOfTags,
                4 * StreamerConstants.int32Size + StreamerConstants.int64Size);
            spareObject.tagInfoList = new System.Collections.ArrayList(spareObject.nrOfTags);

            // Type 2 stores a child count followed by an eight-byte slot that is skipped without
            // being read; type 0 objects have neither field.
            if (spareObject.type == 2) //hierarchical object, get children info
			{
                spareObject.numberOfChildren = GetInt64Value(buffer, ref localOffSet); //number of children
				//roid skip
				localOffSet += StreamerConstants.int64Size;       // placeholder for roid
			}
            else if (spareObject.type == 1) //persistent object, get ROID
			{
				//children count
                spareObject.numberOfChildren = GetInt64Value(buffer, ref localOffSet); //number of children
                //get the roid
                int roidOffset = GetIntValue(buffer, ref localOffSet);
                //need to handle possible null roid, length = -1
                if (roidOffset == -1)
                    spareObject.roid = null;
                else if (roidOffset == 0)
                    spareObject.roid = "";
                else
                {
                    // Reached only for a positive length, which is a byte count of UTF-16 data; -1
                    // and 0 were mapped above without consuming any bytes.
                    spareObject.roid = GetStringValue(buffer, ref localOffSet, roidOffset);
                }
                // As with type 2, an eight-byte slot follows the roid and is skipped.
                localOffSet += StreamerConstants.int64Size;       // placeholder for roid
			}

            // Kept so BuildDataObjectWriteAccess can turn each relative scalar tag offset into a
            // buffer index; for top-level records it is 0, a position that includes the version
            // word.
            spareObject.startOffset = offset;
            // Tag headers follow the type-specific fields back to back, 24 bytes each, and are
            // appended to tagInfoList in stored order.
            for (int i = 0; i < spareObject.nrOfTags; i++)
			{
                // tagInfo is scratch space on the info object; after the loop it refers to the
                // last tag parsed.
                spareObject.tagInfo = new TagInformation();

                spareObject.tagInfo.tag                = GetUIntValue(buffer, ref localOffSet);
                spareObject.tagInfo.dorlelioVR              = GetIntValue(buffer, ref localOffSet);
                spareObject.tagInfo.dicomVR            = GetIntValue(buffer, ref localOffSet);
                spareObject.tagInfo.multiplicity       = GetIntValue(buffer, ref localOffSet);   
                spareObject.tagInfo.offset             = GetInt64Value(buffer, ref localOffSet);         
                // Sequence tags are parsed in full here, so BuildDataObjectWriteAccess never reads
                // the buffer for their items.
                if (spareObject.tagInfo.dorlelioVR == 19 || 
                    spareObject.tagInfo.dorlelioVR == 20)
				{
                    int multiplicity = spareObject.tagInfo.multiplicity;
					if (multiplicity == -1)
					{
						//null item
                        spareObject.tagInfo.values = null;
					}
					else
					{
						// Each item needs at least its eight-byte size field, so multiplicity is
						// checked against the bytes available from the first item's start.
						CheckCount(buffer, spareObject.tagInfo.offset - streamOffset, multiplicity, StreamerConstants.int64Size);
						BinaryObjectInformation[] infoArray = new BinaryObjectInformation[multiplicity];
                        spareObject.tagInfo.values = infoArray;
                        // The stored offset counts from where the Read call began in the stream;
                        // subtracting streamOffset turns it into an index into this buffer, which
                        // starts at that stream position.
                        long valOffset = spareObject.tagInfo.offset - streamOffset;

						for (int j = 0; j < multiplicity; j++)
						{
							//read hieredata from here itself => optimised as dont use streamer for reading complex object
                            infoArray[j] = BuildMetaInfo(buffer, valOffset, false);
                            long sizeOfObject = infoArray[j].objectSize;
							// Items sit back to back: a null item is eight zero bytes, a non-null
							// one spans its objectSize, which includes its own size field.
							// Example: items of size 40, null and 56 starting at 200 begin at 200,
							// 240 and 248.
							if (sizeOfObject == 0) //2.11 change
							{
                                valOffset += StreamerConstants.int64Size; //2.11 change
							}
							else
							{
								valOffset += sizeOfObject;
							}
						}
					}
				}

                // BuildDataObjectWriteAccess indexes this list with its tag counter, so the list
                // order must match nrOfTags and header order.
                spareObject.tagInfoList.Add(spareObject.tagInfo);
			}
            return spareObject;
		}		

        /// <summary>
		/// This method retrieves value from the buffer given information
		/// about the buffer and its representation. Used to extract individual
		/// attribute from a single buffer
        /// </summary>
		/// <param name="byteStream"></param>
		/// <param name="offset"></param>
		/// <param name="multiplicity"></param>
		/// <param name="valueRepresentation"></param>
		/// <returns></returns>
		public virtual object GetValue(byte[] byteStream, long offset,
      int multiplicity, int valueRepresentation)
		{
			// offset is a by-value copy that is advanced as values are read, so the caller's
			// offset is unaffected; a negative multiplicity yields null for every known code.
			object retVal = null;

			switch (valueRepresentation)
			{
			case 21:
					if (multiplicity >= 0)
					{
						// Each bulk item is an eight-byte length (-1 for null) followed by that
						// many raw bytes; this check covers only the length fields, and each
						// item's bytes are checked again before copying.
						CheckCount(byteStream, offset, multiplicity, StreamerConstants.int64Size);
						IBulkData[] values = new IBulkData[multiplicity];

                        for (int i = 0; i < multiplicity; i++)
                        {
                            long size = GetInt64Value(byteStream, ref offset);
                            if (size == -1)
                            {
                                values[i] = null;
                            }
                            else
                            {

                                CheckCount(byteStream, offset, size, 1);
                                byte[] bulkBytes = new byte[size];
                                for (long j = 0; j < size; j++)
                                {
                                    bulkBytes[j] = byteStream[offset];
                                    offset++;
                                }
                                // Each item is wrapped in a new BulkData initialised with the
                                // freshly copied byte array.
                                IBulkData bulk = new BulkData();
                                ((IBulkDataMemory)bulk).Init(bulkBytes);
                                values[i] = bulk;
                            }
                        }
						retVal = values;
					}
					break;

                // Codes 0 and 22 hold a single byte array with an eight-byte stored length,
                // whatever the multiplicity, as long as the multiplicity is not negative.
                case 0:
                case 22:
					if (multiplicity >= 0)
					{
						long length = GetInt64Value(byteStream, ref offset);
						// A negative stored length also throws here, before any allocation.
						CheckCount(byteStream, offset, length, 1);
						byte[] val = new byte[length];
                        for (long j = 0; j < length; j++)
                        {
                            val[j] = byteStream[offset];
                            offset++;
                        }
						retVal = val;
					}
					break;
                // The fixed-width numeric cases read multiplicity consecutive values of one width
                // after checking they all fit; for example 3 doubles need 24 bytes from offset.
                case 13:
                case 14:
					if (multiplicity >= 0)
					{
						CheckCount(byteStream, offset, multiplicity, StreamerConstants.doubleSize);
						double[] val = new double[multiplicity];
						for (int i=0; i<multiplicity; i++)
						{
							val[i] = GetDoubleValue(byteStream, ref offset);
						}
						retVal = val;
					}
					break;

                case 1:
                case 2:
					if (multiplicity >= 0)
					{
						CheckCount(byteStream, offset, multiplicity, StreamerConstants.int16Size);
						short[] val = new short[multiplicity];
						for (int i=0; i<multiplicity; i++)
						{
							val[i] = GetInt16Value(byteStream, ref offset);
						}
						retVal = val;
					}
					break;
                case 5:
                case 6:
					if (multiplicity >= 0)
					{
						CheckCount(byteStream, offset, multiplicity, StreamerConstants.int32Size);
						int[] val = new int[multiplicity];
						for (int i=0;i<multiplicity;i++)
						{
							val[i] = GetIntValue(byteStream,ref offset);
						}
						retVal = val;
					}
					break;
                case 9:
                case 10:
					if (multiplicity >= 0)
					{
						CheckCount(byteStream, offset, multiplicity, StreamerConstants.int64Size);
						long[] val = new long[multiplicity];
						for (int i=0;i<multiplicity;i++)
						{
							val[i] = GetInt64Value(byteStream,ref offset);
						}
						retVal = val;
					}
					break;
                case 11:
                case 12:
					if (multiplicity >= 0)
					{
						CheckCount(byteStream, offset, multiplicity, StreamerConstants.floatSize);
						float[] val = new float[multiplicity];	
						for (int i=0;i<multiplicity;i++)
						{
							val[i] = GetFloatValue(byteStream,ref offset);
						}
						retVal = val;
					}
					break;
                // Codes 15 to 18 are string lists: each entry is an eight-byte byte count, with -1
                // for null and 0 for empty, followed by UTF-16 bytes. The check covers only the
                // length fields.
                case 15:
                case 16:
                case 17:
                case 18:
					if (multiplicity >= 0)
					{
						CheckCount(byteStream, offset, multiplicity, StreamerConstants.int64Size);
						string[] val = new string[multiplicity];
						for (int i=0;i<multiplicity;i++)
						{
							long length = GetInt64Value(byteStream, ref offset);
							if (length == -1)
							{
								val[i] = null;
							}
							else if (length == 0)
							{
								val[i] = "";
							}
							else
							{
								val[i] = GetStringValue(byteStream, ref offset, length);								
							}
						}
						retVal = val;
					}
					break;
                // Codes 1001 and 1002 are decoded exactly like 3 and 4, as unsigned 16-bit values.
                case 3:
                case 4:
                case 1001:
                case 1002:
					if (multiplicity >= 0)
					{
						CheckCount(byteStream, offset, multiplicity, StreamerConstants.int16Size);
						ushort[] val = new ushort[multiplicity];
						for (int i=0;i<multiplicity;i++)
						{
							val[i] = GetUint16Value(byteStream,ref offset);
						}
						retVal = val;
					}
					break;
                case 7:
                case 8:
					if (multiplicity >= 0)
					{
						CheckCount(byteStream, offset, multiplicity, StreamerConstants.int32Size);
						uint[] val = new uint[multiplicity];
						for (int i=0;i<multiplicity;i++)
						{
							val[i] = GetUIntValue(byteStream,ref offset);
						}
						retVal = val;
					}
					break;
				// Codes 19 and 20 also land here; they are handled only in
				// BuildDataObjectWriteAccess, which takes the items from TagInformation.values.
				default :
					throw new FailException("Error: VR not known for attribute of type " + 
						valueRepresentation);
			}
			return retVal;
		}

        /// <summary>
        /// This method builds the DataObject from its meta info representation
        /// Uses input buffer to extract information about individual attribute
        /// </summary>
		/// <param name="objectInfo"></param>
		/// <param name="buffer"></param>
		/// <param name="factory"></param>
		/// <param name="setRoid"></param>
		/// <returns></returns>
		protected IDataObject BuildDataObjectWriteAccess(BinaryObjectInformation objectInfo,
			byte[] buffer,
			IDataObjectFactory factory, bool setRoid)
		{
            int noOfTags = objectInfo.nrOfTags;
            IDataObject dataObj;
			// The factory argument is passed down unchanged through the recursion, so every nested
			// object is built the same way.
			if (factory != null)
			{
                dataObj = factory.CreateDataObject(objectInfo.objectType);
			}
			else
			{
                // Without a factory, type 0 objects are created empty and then initialised by type
                // name, with the dictionary only when the object is an IPkgDataObject; other types
                // are created from type name and dictionary in one call.
                if (objectInfo.type == 0)   // local
				{
                    dataObj = DataItemsFactoryUtil.CreateIDataObject(null);
                    if (dataObj is IPkgDataObject)
                        ((IPkgDataObject)dataObj).Init(objectInfo.objectType, dictionary);
                    else
                        dataObj.Init(objectInfo.objectType);

				}
				else
				{
                    dataObj = DataItemsFactoryUtil.CreateDataObject(objectInfo.objectType,
						dictionary, null);
				}
			}

            // The ROID is set only when the caller asks for it, the object is type 1, and the
            // object accepts it; ReadPersistentDataObject passes true and the other Read methods
            // pass false.
            if(setRoid && objectInfo.type == 1)     // 1 represents persistent
			{				
                if (dataObj is IPersistentDataObjectInit)
                {                    
                    ((IPersistentDataObjectInit)dataObj).ROID = objectInfo.roid;
                }
			}
            // Scalar values are read at this start plus each tag's relative offset.
            long objectOffset = objectInfo.startOffset;

			for (int i = 0; i < noOfTags; i++)
			{
                TagInformation tempTagInfo = (TagInformation)objectInfo.tagInfoList[i];
				uint fid = tempTagInfo.tag;
                int dorlelioVR = tempTagInfo.dorlelioVR;
                int dcmVR = tempTagInfo.dicomVR;
				int multiplicity = tempTagInfo.multiplicity;
                long tagValueOffset = tempTagInfo.offset;

                // Each case decodes through GetValue with the same code and hands the typed array
                // to the matching setter; a null array from a negative multiplicity is passed
                // through as is.
                switch (dorlelioVR)
				{
                    case 21:
                        IBulkData[] bulk;
                        bulk = GetValue(buffer, objectOffset + tagValueOffset, multiplicity, dorlelioVR) as IBulkData[];
                        ((IDataObjectWriteAccess)dataObj).SetBulkData(fid, dorlelioVR, dcmVR, bulk);
						break;

                    case 0:
                    case 22:
                        {
                            byte[] val = GetValue(buffer, objectOffset + tagValueOffset, multiplicity, dorlelioVR) as byte[];

                            ((IDataObjectWriteAccess)dataObj).SetByte(fid, dorlelioVR, dcmVR, val);
						}
						break;

                    // Items were already parsed by BuildMetaInfo; each non-null item is built
                    // recursively from the same buffer, and a null item leaves its slot null. A
                    // multiplicity of -1 passes a null array to SetDataObject.
                    case 19:
                    case 20:
                        IDataObject[] childVal = null;
                        if (multiplicity >= 0)
                        {
                            childVal = new IDataObject[multiplicity];
                            for (int j = 0; j < multiplicity; j++)
                            {
                                //need to handle possible null values
                                BinaryObjectInformation childObjInfo = ((BinaryObjectInformation[])tempTagInfo.values)[j];
                                IDataObject childDataObj = null;
                                if (childObjInfo.objectSize != 0)
                                {
                                    childDataObj = BuildDataObjectWriteAccess(childObjInfo,
                                                                            buffer,
                                                                            factory, setRoid);
                                    childVal[j] = childDataObj;
                                }
                                else //its a null item
                                {
                                    childVal[j] = childDataObj;
                                }
                            }
                        }
                        ((IDataObjectWriteAccess)dataObj).SetDataObject(fid, tempTagInfo.dorlelioVR, tempTagInfo.dicomVR, childVal);
						break;

                    // Codes 17 and 18 decode as strings just like 15 and 16, but go to
                    // SetDataROID.
                    case 17:
                    case 18:
                        string[] strVal = GetValue(buffer, objectOffset + tagValueOffset, multiplicity, dorlelioVR) as string[];
                        ((IDataObjectWriteAccess)dataObj).SetDataROID(fid, dorlelioVR, dcmVR, strVal); 
						break;

                    case 13:
                    case 14:
                        double[] realVal = GetValue(buffer, objectOffset + tagValueOffset, multiplicity, dorlelioVR) as double[];
                        ((IDataObjectWriteAccess)dataObj).SetDouble(fid, dorlelioVR, dcmVR, realVal);
						break;

                    case 1:    
                    case 2:                                   
                        short[] shortVal = GetValue(buffer, objectOffset + tagValueOffset, multiplicity, dorlelioVR) as short[];
                        ((IDataObjectWriteAccess)dataObj).SetInt16(fid, dorlelioVR, dcmVR, shortVal);
						break;

                    case 5:
                    case 6:
                        int[] intVal = GetValue(buffer, objectOffset + tagValueOffset, multiplicity, dorlelioVR) as int[];
                        ((IDataObjectWriteAccess)dataObj).SetInt32(fid, dorlelioVR, dcmVR, intVal);
						break;

                    case 9:
                    case 10:
                        long[] longVal = GetValue(buffer, objectOffset + tagValueOffset, multiplicity, dorlelioVR) as long[];
                        ((IDataObjectWriteAccess)dataObj).SetInt64(fid, dorlelioVR, dcmVR, longVal);
						break;

                    case 11:
                    case 12:
                        float[] floatVal = GetValue(buffer, objectOffset + tagValueOffset, multiplicity, dorlelioVR) as float[];
                        ((IDataObjectWriteAccess)dataObj).SetSingle(fid, dorlelioVR, dcmVR, floatVal);
						break;

                    case 15:
                    case 16:
                         string[] strVal1 = GetValue(buffer, objectOffset + tagValueOffset, multiplicity, dorlelioVR) as string[];
                        ((IDataObjectWriteAccess)dataObj).SetString(fid, dorlelioVR, dcmVR, strVal1);
						break;

                    case 3:
                    case 4:
                        ushort[] uShortVal = GetValue(buffer, objectOffset + tagValueOffset, multiplicity, dorlelioVR) as ushort[];
                        ((IDataObjectWriteAccess)dataObj).SetUInt16(fid, dorlelioVR, dcmVR, uShortVal);
						break;
                    // Codes 1001 and 1002 also go to SetUInt16, with their own code passed along.
                    case 1001:
                    case 1002:
						ushort[] enumVal = GetValue(buffer, objectOffset + tagValueOffset, multiplicity, dorlelioVR) as ushort[];
						((IDataObjectWriteAccess)dataObj).SetUInt16(fid, dorlelioVR, dcmVR, enumVal);
						break;

                    case 7:
                    case 8:
                        uint[] uIntVal = GetValue(buffer, objectOffset + tagValueOffset, multiplicity, dorlelioVR) as uint[];
                        ((IDataObjectWriteAccess)dataObj).SetUInt32(fid, dorlelioVR, dcmVR, uIntVal);
						break;
					// An unknown code aborts the whole build; the Read methods rewrap this in a
					// new FailException.
					default :
                        throw new FailException("Error: VR not known for attribute " + fid.ToString("X") + ". VR = " + dorlelioVR);
				}
			}
			return dataObj;
		}		

		/// <summary>
		/// Reads numberOfChildren consecutive child records from the stream, depth first: a child's
		/// own children follow it directly, before its next sibling, so the recursive call must
		/// finish before the loop continues.
		/// </summary>
		private IList ReadChildren(IDataObjectFactory factory, BinaryObjectInformation objInfo,
			Stream stream, bool setRoid)
		{
			ArrayList childList = new ArrayList();

            for (int i = 0; i < objInfo.numberOfChildren; i++)
			{
				byte[] readBytes = null;
                // Child records carry no version word, so no version check is done.
                long objSize = LoadOneCompleteRawObjectFromStream(stream, out readBytes, false);

                //handle the possible null child object
                if (objSize != 0)
                {
                    // BuildMetaInfo runs before streamOffset moves past the child, so sequence
                    // offsets inside the child are mapped against the child's own start position.
                    BinaryObjectInformation childObjInfo = BuildMetaInfo(readBytes, 0, false);
                    IHierarchicalDataObject childObj = BuildDataObjectWriteAccess(childObjInfo,
                                                                           readBytes,
                                                                           factory, setRoid) as IHierarchicalDataObject;
                    // Moves streamOffset past this child so that grandchildren, read next, are
                    // measured from the correct start.
                    streamOffset += childObjInfo.objectSize;
                    if (childObjInfo.numberOfChildren > 0)
                    {
                        ((IHierarchicalDataObjectModify)childObj).AddChildren(ReadChildren(factory, childObjInfo, stream, setRoid));
                    }

                    childList.Add(childObj);
                }
                else
                {
                    // A null child was not consumed, because the stream was rewound to its size
                    // field, so its eight zero bytes are skipped here and counted in streamOffset.
                    stream.Position += StreamerConstants.int64Size;
                    streamOffset += StreamerConstants.int64Size;
                }
			}
			return childList;
		}

		#region Conversion Methods
        /// <summary>
        /// Converts a byte buffer to an int of 32 bit width
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
		protected int GetIntValue(byte[]buffer, ref long offset)
		{
			// Buffers are indexed by int, so offset must fit in one; BitConverter throws if fewer
			// than four bytes remain at that index.
			int retval =  BitConverter.ToInt32(buffer, (int)offset);
			offset += StreamerConstants.int32Size;
			return retval;
		}
 
        /// <summary>
        /// converts a byte buffer to a version stamp. This can be overriden
        /// </summary>
		/// <param name="buffer"></param>
		/// <returns></returns>
		protected virtual int GetVersion(byte[]buffer, ref long offset)
		{
			// The default reads a four-byte int and advances offset by four, which BuildMetaInfo
			// relies on to reach the size field.
			return GetIntValue(buffer, ref offset);
		}

        private uint GetUIntValue(byte[]buffer, ref long offset)
		{
			uint retval =  BitConverter.ToUInt32(buffer, (int)offset);
			offset += StreamerConstants.int32Size;
			return retval;
		}

        private long GetInt64Value(byte[]buffer, ref long offset)
		{
			long retval =  BitConverter.ToInt64(buffer, (int)offset);
			offset += StreamerConstants.int64Size;
			return retval;
		}


        private string GetStringValue(byte[] buffer, ref long offSet, long length)
        {
            // length is a byte count, not a character count: UTF-16 uses two bytes per code unit,
            // so 10 bytes give 5 characters.
            string retVal = encoding.GetString(buffer, (int)offSet, (int)length);
            // Callers receive whatever instance StringCache.Cache returns for the decoded string.
            retVal = StringCache.Cache(retVal);
            offSet += length;
            return retVal;
        }

        private short GetInt16Value(byte[] buffer, ref long offset)
        {
            short retval = BitConverter.ToInt16(buffer, (int) offset);
            offset += StreamerConstants.int16Size;
            return retval; 
        }

        private ushort GetUint16Value(byte[] buffer, ref long offset)
        {
            ushort retval = BitConverter.ToUInt16(buffer, (int)offset);
            offset += StreamerConstants.int16Size;
            return retval;
        }

        private double GetDoubleValue(byte[] buffer, ref long offset)
        {
            double retVal = BitConverter.ToDouble(buffer, (int) offset);
            offset += StreamerConstants.doubleSize;
            return retVal;
        }

        private float GetFloatValue(byte[] buffer, ref long offset)
        {
            float retVal = BitConverter.ToSingle(buffer, (int)offset);
            offset += StreamerConstants.floatSize;
            return retVal;
        }

        private static void CheckCount(byte[] buffer, long offset, long count, int unitSize)
        {
            // Throws for a negative count, or for a positive count whose units do not fit between
            // offset and the buffer end. Dividing the remaining bytes avoids overflow from
            // multiplying: with 100 bytes, offset 60 and unit 8, at most 5 units pass. A count of
            // 0 passes whatever the offset.
            if (count < 0 || (count > 0 && (offset < 0 || offset > buffer.Length
                || count > (buffer.Length - offset) / unitSize)))
                throw new FailException("Count " + count + " at offset " + offset +
                    " exceeds the buffer length " + buffer.Length);
        }
		#endregion
        /// <summary>
        /// Reads one whole record into readBytes and returns its stored size. For a non-null record
        /// the stream is left at the record's end; for a null one (size 0) it is left at the size
        /// field. readBytes starts with the version word when checkVersion is true.
        /// </summary>
        private long LoadOneCompleteRawObjectFromStream(Stream inStrem, out byte[] readBytes, bool checkVersion)
        {
            long objectLength = 0;
			int versionBytes = 0;
            // read the version information if available
            // used as is for backward compatibility
            long retVal = 0;
			if (checkVersion)
			{
				// The pooled four-byte buffer is returned in finally, even when CheckVersion
				// throws.
				byte[] iByteArray = ByteArrayCacheExactSize.Cache.Alloc(StreamerConstants.int32Size);
				try
				{
					versionBytes = StreamerConstants.int32Size;
					retVal = StreamerConstants.int32Size;
					// read the version
					inStrem.Read(iByteArray, 0, StreamerConstants.int32Size);
					int version = BitConverter.ToInt32(iByteArray, 0);
					// check for the version
					CheckVersion(version);
				}
				finally
				{
					ByteArrayCacheExactSize.Cache.Free(ref iByteArray);
				}
			}

            byte[] intByteArray = ByteArrayCacheExactSize.Cache.Alloc(StreamerConstants.int64Size);
            try
            {
                versionBytes += StreamerConstants.int64Size;

                inStrem.Read(intByteArray, 0, StreamerConstants.int64Size);
                objectLength = BitConverter.ToInt32(intByteArray, 0);
                retVal += objectLength;
            }
            finally
            {
                ByteArrayCacheExactSize.Cache.Free(ref intByteArray);
            }

            // Rewinds to the start of the record, version word included, so BuildMetaInfo can
            // parse the version and size again from readBytes.
            inStrem.Position -= (versionBytes);

            // Rejects a negative size or a record longer than what remains; for example, with a
            // version word, a size of 50 needs 54 bytes from the rewound position.
            if (objectLength < 0 || retVal > inStrem.Length - inStrem.Position)
                throw new FailException("Object length " + objectLength +
                    " exceeds the remaining stream length " + (inStrem.Length - inStrem.Position));

            readBytes = new byte[retVal];

            inStrem.Read(readBytes, 0, readBytes.Length);

            return objectLength;
        }
          

		#region File I/O Methods
		///<summary>
		///Reads the DataObject from the stream
		///NOTE: causes a recursion.
		///</summary>
		///<param name="stream"></param>
		///<returns></returns>
        public IDataObject ReadDataObject(Stream stream)
        {
            IDataObject dataObject;
            byte[] readBytes = null;
            // Reset so that sequence offsets inside this top-level record map directly to buffer
            // indexes.
            streamOffset = 0;
            try
            {
                long objectSize = LoadOneCompleteRawObjectFromStream(stream, out readBytes, true);
                // A stored size of 0 means the serialized object was null.
                if (objectSize == 0)
                    return null;
                BinaryObjectInformation dataObject2 = BuildMetaInfo(readBytes, 0, true);
                // Only this record is read: no ROIDs are set and no following child records are
                // consumed.
                dataObject = BuildDataObjectWriteAccess(dataObject2, readBytes, factory, false);
            }
            catch (Exception e)
            {
                dataObject = null;
                readBytes = null;
                // Any failure, including a FailException from parsing, is rewrapped with the same
                // message and the original as inner exception; the stream position is not
                // restored.
                throw new FailException(e.Message, e);
            }
            return dataObject;
        }

        /// <summary>
        /// Reads the PersistentDataObject from the stream
        /// NOTE: causes a recursion.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public IPersistentDataObject ReadPersistentDataObject(Stream stream)
        {
            IPersistentDataObject persistentDataObject;
            byte[] readBytes = null;
            streamOffset = 0;
            try
            {
                long objectSize = LoadOneCompleteRawObjectFromStream(stream, out readBytes, true);
                if (objectSize == 0)
                    return null;
                BinaryObjectInformation mainObjInfo = BuildMetaInfo(readBytes, 0, true);
                // setRoid is true here, so this object and every nested type 1 object that accepts
                // a ROID receive it.
                persistentDataObject = BuildDataObjectWriteAccess(mainObjInfo, readBytes, factory, true) as IPersistentDataObject;
                if (mainObjInfo.numberOfChildren > 0)
                {
                    // Children start after the four-byte version word and the parent's objectSize
                    // bytes, so streamOffset becomes their position relative to where this call
                    // began; for example, a 120-byte parent puts the first child at 124.
                    streamOffset += StreamerConstants.int32Size + mainObjInfo.objectSize;
                    ((IHierarchicalDataObjectModify)persistentDataObject).AddChildren(ReadChildren(factory, mainObjInfo, stream, true));
                }
            }
            catch (Exception e)
            {
                persistentDataObject = null;
                readBytes = null;
                throw new FailException(e.Message, e);
            }
            return persistentDataObject;
        }

        /// <summary>
        /// Reads the HierarchicalDataObject from the stream
        /// NOTE: causes a recursion.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public IHierarchicalDataObject ReadHierarchicalDataObject(Stream stream)
        {
            IHierarchicalDataObject hierachicalDataObject;
            byte[] readBytes = null;
            streamOffset = 0;
            try
            {
                long objectSize = LoadOneCompleteRawObjectFromStream(stream, out readBytes, true);
                if (objectSize == 0)
                    return null;
                BinaryObjectInformation mainObjInfo = BuildMetaInfo(readBytes, 0, true);
                // Same flow as ReadPersistentDataObject, but no ROIDs are set, whether on this
                // object, its sequence items or its children.
                hierachicalDataObject = BuildDataObjectWriteAccess(mainObjInfo, readBytes, factory, false) as IHierarchicalDataObject;
                if (mainObjInfo.numberOfChildren > 0)
                {
                    streamOffset += StreamerConstants.int32Size + mainObjInfo.objectSize;
                    ((IHierarchicalDataObjectModify)hierachicalDataObject).AddChildren(ReadChildren(factory, mainObjInfo, stream, false));
                }
            }
            catch (Exception e)
            {
                hierachicalDataObject = null;
                readBytes = null;
                throw new FailException(e.Message, e);
            }
            return hierachicalDataObject;
        }
		#endregion

		/// <summary>
		/// CheckVersion compares the version word of each top-level record against this; because it
		/// is protected static, a change affects every instance and subclass.
		/// </summary>
		protected static int versionNumber = 1;
		/// <summary>
		/// The default UnicodeEncoding is little-endian UTF-16, and every stored string, type name
		/// and roid is decoded with it.
		/// </summary>
		private static readonly UnicodeEncoding encoding = new UnicodeEncoding();
	}

	#endregion
    
}
