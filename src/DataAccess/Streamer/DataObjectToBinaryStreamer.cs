/*
 * Serializes a data object, optionally with its children and identifier, into a binary stream of
 * length-prefixed records. Each public write resets streamOffset. WriteIDataObject then asks
 * BuildObjectInformation to gather every attribute's values and add up the record size, allocates
 * one byte array of that size and fills it through WriteObjectToByteStream before writing it to
 * the stream. Only the first record of a call carries the 4-byte version number. Children of
 * hierarchical and persistent objects follow their parent as separate records, depth first, while
 * data objects held in attributes are nested inside the parent's record after its other values.
 * The sizes summed in the build step must match byte for byte what the write step emits.
 */
#region

using System;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Streamer;
using Zentevik.EvvaVex.Public.Interfaces.Miscellaneous;

using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using System.IO;
using Zentevik.EvvaVex.Private.Base.Utilities.Collections;
using System.Text;

#endregion

namespace Zentevik.EvvaVex.Private.Base.DataAccess.Streamer
{
    public class DataObjectToBinaryStreamer : IDataObjectOutputStream, IStreamSettings
    {
        #region Fields

    	/// <summary>
    	/// Shared by all instances. A new UnicodeEncoding produces UTF-16 little-endian, two bytes
    	/// per char, and GetBytes adds no byte order mark, which is why every string size in this
    	/// class is Length*2.
    	/// </summary>
    	private static readonly UnicodeEncoding encoding = new UnicodeEncoding();
    	/// <summary>
    	/// Static and shared by every instance; it is written as the 4-byte prefix of the first
    	/// record of each public write call.
    	/// </summary>
    	private static int versionNumber = 1;

		/// <summary>
		/// Bytes already written to the stream during the current public write call. Zero marks the
		/// next record as the first, so it carries the version; the pointers to nested data objects
		/// add this value to their buffer position.
		/// </summary>
		private long streamOffset;
		/// <summary>
		/// When false, attributes holding bulk data are left out of the record completely: they get
		/// no table entry and no value, and they are not counted in the tag count.
		/// </summary>
		private bool isStreamingBulkData = true;

        #endregion


        /// <summary>
        /// Writes one record with no children and no identifier; data objects held in attributes
        /// are still nested inside it.
        /// </summary>
        public void WriteDataObject(Stream stream, IDataObject dataObject)
        {
			streamOffset = 0;
			WriteIDataObject(stream, dataObject, false, false);
        }

        /// <summary>
        /// Writes the object's record followed by the records of its children, recursively, without
        /// identifiers.
        /// </summary>
        public void WriteHierarchicalDataObject(Stream stream, IHierarchicalDataObject dataObject)
        {
            streamOffset = 0;
            WriteIDataObject(stream, dataObject, false, true);
        }

        /// <summary>
        /// Like the hierarchical write, but persistent objects also carry their identifier in the
        /// record header.
        /// </summary>
        public void WritePersistentDataObject(Stream stream, IPersistentDataObject dataObject)
        {
            streamOffset = 0;
            WriteIDataObject(stream, dataObject, true, true);
        }
	    /// <summary>
	    /// BuildObjectInformation reads this during a write, so set it before calling a public
	    /// write method.
	    /// </summary>
	    public bool IsStreamingIBulkData
	    {
		    get{ return isStreamingBulkData;}
		    set { isStreamingBulkData = value;}
	    }
		/// <summary>
		/// Not used by this streamer: reading logs a warning and returns an empty string, and
		/// writing logs a warning and stores nothing.
		/// </summary>
		public string LowestObjectType 
		{
			get
			{
				Utilities.Logging.Log.LogWarning(LogEvent.stream, "Property - LowestObjectType not supported in binary streamer");
				return "";
			}
			set
			{
				Utilities.Logging.Log.LogWarning(LogEvent.stream, "Property - LowestObjectType not supported in binary streamer");
			}
		}

		/// <summary>
		/// Writes one record and then, if there are children to stream, their records. Each record
		/// is built fully in memory first, so bulk data is held both in the object info and in the
		/// output buffer.
		/// </summary>
		private void WriteIDataObject(Stream stream, IDataObject dataObject, bool streamRoid, bool streamChildren)
        {
            bool streamChildrenInternal = false;
    		long bufSize;
			string roid;
			System.Collections.IList children = null;
			int childrenSize = 0;

			// objSize receives the same value as objectInfo.objectSize except for a null object,
			// where it is 8; this method uses only the field.
			BinaryObjectInformation objectInfo = BuildObjectInformation(dataObject, out long objSize,
    			streamRoid, streamChildren);

    		// A null object has size 0 and only the 12-byte prefix: a 4-byte version and an 8-byte
    		// zero size. The version is written only while streamOffset is 0, so later null
    		// children take only the 8-byte zero size.
    		if (objectInfo.objectSize == 0)
    		{
				bufSize = streamOffset == 0 ? 12 : 8;
				byte[] nullBuffer = new byte[bufSize];
				long nullOffset = 0;

				WriteObjectToByteStream(objectInfo, nullBuffer, nullOffset);
                stream.Write(nullBuffer, 0, nullBuffer.Length);
				streamOffset += nullBuffer.Length;

				return;
    		}
			 
			// For a persistent object the header gains the child count (8 bytes), the identifier
			// byte length (4), the identifier's UTF-16 bytes and a second copy of the record size
			// (8). For example, the identifier "ab" adds 20 + 4 = 24 bytes.
			if (streamRoid && dataObject is IPersistentDataObject )
            {
                streamChildrenInternal = true;
    			roid = ((IPersistentDataObject) dataObject).ROID;
                children = ((IHierarchicalDataObject)dataObject).Children;
                if (children != null)
                {
                    childrenSize = children.Count;
                }
                objectInfo.roid = roid;
                objectInfo.numberOfChildren = childrenSize;
	    		if (roid == null || roid == "")
	    		{
					// A null or empty identifier is written as its length only (-1 or 0), so it
					// adds just the 20 fixed bytes.
					objectInfo.objectSize += 20;
	    		}
	    		else
	    		{
					objectInfo.objectSize += 20 + roid.Length*2;  
				}
    		}
			else 
            if(streamChildren && dataObject is IHierarchicalDataObject)
			{
                streamChildrenInternal = true;
				children = ((IHierarchicalDataObject) dataObject).Children;
	    		if (children != null)
	    		{
	    			childrenSize = children.Count;
	    		}
				objectInfo.numberOfChildren = childrenSize; 
				// The child count plus the repeated record size, 8 bytes each.
				objectInfo.objectSize += 16;
    		} 
            bufSize = objectInfo.objectSize;

			// The version prefix is not part of objectSize, so the first record of a call needs 4
			// more bytes in its buffer.
			if(streamOffset == 0)
			{
				bufSize += 4;
			}
			byte[] buffer = new byte[bufSize];
			long offset = 0;

			WriteObjectToByteStream(objectInfo, buffer, offset);
			stream.Write(buffer, 0, buffer.Length);
			streamOffset += buffer.Length;

            // Children are written after the parent's bytes reach the stream, so streamOffset is
            // already past the parent and they get no version prefix. Each child's own children
            // follow it before its next sibling.
            if (streamChildrenInternal)
            {
                WriteChildren(children, stream, (IHierarchicalDataObject)dataObject, streamRoid, streamChildren);
            }
        }

        /// <summary>
        /// Each child is written with the same flags as its parent; a null child yields the 8-byte
        /// zero-size record.
        /// </summary>
        private void WriteChildren(System.Collections.IList children, Stream stream,
			IHierarchicalDataObject dataObject, bool streamRoid, bool streamChildren)
        {
			if (children != null
				&& children.Count > 0)
			{
				for (int i = 0; i < children.Count; i++)
				{
					WriteIDataObject(stream, (IDataObject) children[i], streamRoid, streamChildren);
				}
			}
        }

    	/// <summary>
    	/// Gathers the object's type name, its record type and, for each attribute, a
    	/// TagInformation holding the values and their byte size, while summing the record size
    	/// (version and child/identifier header excluded). It is called recursively with false
    	/// flags for data objects held in attributes. A null object returns size 0 but reports 8
    	/// through the out parameter, the bytes of its zero-size marker.
    	/// </summary>
    	private BinaryObjectInformation BuildObjectInformation(IDataObject dataObject, out long objectSize,
			bool streamRoid, bool streamChildren)
    	{
    		BinaryObjectInformation objectInfo = new BinaryObjectInformation();

    		if (dataObject == null)
    		{
    			objectInfo.objectSize = 0;
    			objectSize = 8;
    			return objectInfo;
    		}

    		int attrCount = 0;
    		int bulkDataCount = 0;
    		uint[] tagArray = dataObject.AttributeTags;

    		if (tagArray != null)
    		{
    			attrCount = tagArray.Length;

				int j = 0;

				// Move dataObject tags to the front, because they need to be added at
				// the end.
	    		for (int i = 0; i < tagArray.Length; i++)
	    		{
	    			int dorlelioVr;

	    			IDataObjectDictionaryAccess dictDataObject = dataObject as IDataObjectDictionaryAccess;
	    			if (dictDataObject != null)
	    			{
	    				dorlelioVr = dictDataObject.GetDORLELIORepresentation(tagArray[i]);
	    			}
	    			else
	    			{
	    				dorlelioVr = dataObject.GetAttribute(tagArray[i]).DORLELIORepresentation;
	    			}
    				
		    		// Partitions the tag array in place: each data-object-array tag is swapped to
		    		// position j, so all of them end up before every other tag.
		    		// WriteObjectToByteStream depends on this, because its second pass stops at
		    		// the first tag that is not a data-object array.
		    		if (dorlelioVr == (int) PMSVR.FillerIDataObjectArray || dorlelioVr == (int) PMSVR.IDataObjectArray)
		    		{
						uint tempTag = tagArray[j];
						tagArray[j] = tagArray[i];
						tagArray[i] = tempTag;
						j++;
					}

					// Counted only so nrOfTags can exclude these tags, since their values are
					// never read when bulk streaming is off.
					if (!isStreamingBulkData && dorlelioVr == (int) PMSVR.IBulkDataArray)
					{
						bulkDataCount++;
					}
				}
			}

    		objectInfo.tagInfoList = new System.Collections.ArrayList();
			if (isStreamingBulkData)
			{
				objectInfo.nrOfTags = attrCount;
			}
			else
			{
				objectInfo.nrOfTags = attrCount - bulkDataCount;
				
			}
    		
			// The fixed header summed below is 18 bytes plus the type name: an 8-byte size, a
			// 4-byte name length, a 4-byte tag count and a 2-byte record type. Each table entry is
			// 24 bytes: tag, two VRs and multiplicity at 4 bytes each, plus an 8-byte value
			// pointer.
			objectInfo.objectType = dataObject.Type;

    		// The record type matches the header extras WriteIDataObject adds. It is persistent
    		// only when both flags are set and the object is persistent, hierarchical when
    		// children are streamed, and independent otherwise, which is also what nested objects
    		// always get.
    		if (streamChildren && dataObject is IHierarchicalDataObject)
    		{
				if (streamRoid && dataObject is IPersistentDataObject)
				{
					objectInfo.type = (int)ObjectInfoType.PersistentDataObject;
				}
				else
				{
					objectInfo.type = (int)ObjectInfoType.HierarchicalDataObject;
				}
			}
    		else
    		{
				objectInfo.type = (int)ObjectInfoType.IndependentDataObject;
			}

    		// objectSize+(ObjectType) 8 + len/2 + (NrOfTags) 8
    		// + Number of tags * TagInformation 24
    		// + Roid and children are added seperately
    		objectInfo.objectSize += 8 + objectInfo.objectType.Length*2 +
    		                         8 + objectInfo.nrOfTags*24 +
									 2;

			// Pointer to VR
    		int vrPointer = 0;
    		Array selectedArray = null;

			if (tagArray != null)
			{
				// This second pass runs in the reordered tag order, so tagInfoList lists
				// data-object tags first. Numeric arrays only pick their values and element width
				// here and are recorded by WriteTagValues after the switch; the other cases record
				// themselves and set isHandled.
				for (int i = 0; i < tagArray.Length; i++)
				{
					uint attr = tagArray[i];

					int dorlelioVr;
					int dicomVr;

					IDataObjectDictionaryAccess dictDataObject = dataObject as IDataObjectDictionaryAccess;
					if (dictDataObject != null)
					{
						dorlelioVr = dictDataObject.GetDORLELIORepresentation(attr);
						dicomVr = dictDataObject.GetDICOMRepresentation(attr);
					}
					else
					{
						dorlelioVr = dataObject.GetAttribute(attr).DORLELIORepresentation;
						dicomVr = dataObject.GetAttribute(attr).DICOMRepresentation;
					}

					bool isHandled = false;

					switch (dorlelioVr)
					{
						case (int) PMSVR.DoubleArray:
						case (int) PMSVR.FillerDoubleArray:
							selectedArray = dataObject.GetDouble(tagArray[i]);
							vrPointer = 8;
							break;

						case (int) PMSVR.Int16Array:
						case (int) PMSVR.FillerInt16Array:
							selectedArray = dataObject.GetInt16(tagArray[i]);
							vrPointer = 2;
							break;

						case (int) PMSVR.Int32Array:
						case (int) PMSVR.FillerInt32Array:
							selectedArray = dataObject.GetInt32(tagArray[i]);
							vrPointer = 4;
							break;

						case (int) PMSVR.Int64Array:
						case (int) PMSVR.FillerInt64Array:
							selectedArray = dataObject.GetInt64(tagArray[i]);
							vrPointer = 8;
							break;

						case (int) PMSVR.SingleArray:
						case (int) PMSVR.FillerSingleArray:
							selectedArray = dataObject.GetSingle(tagArray[i]);
							vrPointer = 4;
							break;

						case (int) PMSVR.UInt16Array:
						case (int) PMSVR.FillerUInt16Array:
							selectedArray = dataObject.GetUInt16(tagArray[i]);
							vrPointer = 2;
							break;

						case (int) PMSVR.UInt32Array:
						case (int) PMSVR.FillerUInt32Array:
							selectedArray = dataObject.GetUInt32(tagArray[i]);
							vrPointer = 4;
							break;

						case (int) PMSVR.IBulkDataArray:

							// With bulk streaming off the tag is skipped entirely, matching the
							// reduced nrOfTags.
							if (isStreamingBulkData)
							{
								IBulkData[] bulkData = dataObject.GetBulkData(attr);
								WriteBulkData(objectInfo, bulkData, dorlelioVr, dicomVr, attr);
							}
							isHandled = true;
							break;

						// A byte array is stored as a single value (multiplicity 1) with an 8-byte
						// length prefix.
						case (int) PMSVR.ByteArray:
						case (int) PMSVR.FillerByteArray:
							byte[] byteArray = dataObject.GetByte(attr);
							WriteByteArray(objectInfo, byteArray, dorlelioVr, dicomVr, attr);
							isHandled = true;
							break;


						case (int) PMSVR.DataROIDArray:
						case (int) PMSVR.FillerDataROIDArray:
							string[] dataRoids = dataObject.GetDataROID(attr);
							WriteStringData(objectInfo, dataRoids, dorlelioVr, dicomVr, attr);
							isHandled = true;
							break;

						case (int) PMSVR.StringArray:
						case (int) PMSVR.FillerStringArray:
							string[] strings = dataObject.GetString(attr);
							WriteStringData(objectInfo, strings, dorlelioVr, dicomVr, attr);
							isHandled = true;
							break;

						case (int) PMSVR.IDataObjectArray:
						case (int) PMSVR.FillerIDataObjectArray:
							IDataObject[] dataObjs = dataObject.GetDataObject(attr);

							objectInfo.tagInfo = new TagInformation();
							if (dataObjs == null)
							{
								WriteNullValues(objectInfo.tagInfo, dorlelioVr, dicomVr, attr);
							}
							else
							{
								int length = dataObjs.Length;

								WriteTagInformation(objectInfo.tagInfo, length, dorlelioVr, dicomVr, attr);
								objectInfo.tagInfo.values = new BinaryObjectInformation[length];

								long tempDataObjectSize;

								// Each held object becomes a nested BinaryObjectInformation. Its
								// full size, or 8 for a null entry, is added both to the tag's
								// value size and to this record's size.
								for (int j = 0; j < length; j++)
								{
									((BinaryObjectInformation[]) objectInfo.tagInfo.values)[j] =
										BuildObjectInformation(dataObjs[j], out tempDataObjectSize, false, false);

									objectInfo.tagInfo.valueSize += tempDataObjectSize;
									objectInfo.objectSize += tempDataObjectSize;

								}
							}
							objectInfo.tagInfoList.Add(objectInfo.tagInfo);
							isHandled = true;
							break;

						// Any other VR stops the write with FailException before any byte of this
						// record reaches the stream.
						default:
							throw new FailException("Error: VR not known for attribute " + attr.ToString("X") + ". VR = " +
							                        dorlelioVr);
					}
					if (!isHandled)
					{
						// Getting value type
						WriteTagValues(objectInfo, selectedArray, dorlelioVr, dicomVr, attr, vrPointer);
					}
				}
			}

    		objectSize = objectInfo.objectSize;

    		return objectInfo;
    	}

		/// <summary>
		/// Fills the fixed part of a table entry; length becomes the multiplicity field, where -1
		/// means a null value.
		/// </summary>
		protected void WriteTagInformation(TagInformation tagInfo, int length, int dorlelioValueRep, int dicomValueRep, uint tag)
		{
			tagInfo.multiplicity = length;
			tagInfo.dorlelioVR = dorlelioValueRep;
			tagInfo.dicomVR = dicomValueRep;
			tagInfo.tag = tag;
		}

		/// <summary>
		/// Marks a missing value with multiplicity -1 and zero value bytes, so no data sits at the
		/// entry's pointer.
		/// </summary>
		protected void WriteNullValues(TagInformation tagInfo, int dorlelioValueRep, int dicomValueRep, uint tag)
		{
			WriteTagInformation(tagInfo, -1, dorlelioValueRep, dicomValueRep, tag);
			tagInfo.values = null;
			tagInfo.valueSize = 0;
		}

		/// <summary>
		/// Records a numeric array whose byte size is count times element width; for example, 3
		/// Int32 values give 12 bytes. The array reference itself is kept and read again in
		/// WriteValue.
		/// </summary>
		private void WriteTagValues(BinaryObjectInformation objectInfo, Array valueArray,
			int dorlelioValueRep, int dicomValueRep, uint tag, int sizeOfType)
		{
			objectInfo.tagInfo = new TagInformation();
			if (valueArray == null)
			{
				WriteNullValues(objectInfo.tagInfo, dorlelioValueRep, dicomValueRep, tag);
			}
			else
			{
				int length = valueArray.Length;

				WriteTagInformation(objectInfo.tagInfo, length, dorlelioValueRep, dicomValueRep, tag);
				objectInfo.tagInfo.valueSize = length * sizeOfType;
				objectInfo.objectSize += length * sizeOfType;
				objectInfo.tagInfo.values = valueArray;
			}

			objectInfo.tagInfoList.Add(objectInfo.tagInfo);
		}

    	/// <summary>
    	/// Reads every bulk item completely into memory now, because the record size depends on the
    	/// byte counts. Each item costs its length plus an 8-byte length prefix; a null item costs
    	/// only the prefix, which is later written as -1.
    	/// </summary>
    	protected virtual void WriteBulkData(BinaryObjectInformation objectInfo, IBulkData[] bulkData,
    	                                     int dorlelioValueRep, int dicomValueRep, uint tag)
    	{
    		objectInfo.tagInfo = new TagInformation();
    		if (bulkData == null)
    		{
    			WriteNullValues(objectInfo.tagInfo, dorlelioValueRep, dicomValueRep, tag);
    		}
    		else
    		{
    			int length = bulkData.Length;

    			WriteTagInformation(objectInfo.tagInfo, length, dorlelioValueRep, dicomValueRep, tag);
    			objectInfo.tagInfo.values = new byte[length][];

    			for (int i = 0; i < length; i++)
    			{
    				if (bulkData[i] == null)
    				{
    					((byte[][]) objectInfo.tagInfo.values)[i] = null;
    					objectInfo.tagInfo.valueSize += 8;
    					objectInfo.objectSize += 8;
    				}
    				else
    				{
    					// The buffer length, taken from Size, is what gets counted here and copied
    					// by WriteValue.
    					byte[] tempBuffer = new byte[bulkData[i].Size];
    					bool isEof = false;
    					long bytesRead;

						// A random-access item is read in one segment from position 0. Otherwise
						// the item is read as a stream, either through the item itself when it
						// supports stream access or through a window over the whole item created
						// by the default broker.
						IBulkDataRandomAccess rd = bulkData[i] as IBulkDataRandomAccess;
						if (rd != null)
						{
							bytesRead = rd.GetBulkSegment(0, bulkData[i].Size, ref tempBuffer, 0);
						}
						else
						{
							IBulkDataStreamAccess stream;

							if (bulkData[i] is IBulkDataStreamAccess)
							{
								stream = (IBulkDataStreamAccess) bulkData[i];
							}
							else
							{
								IBroker broker = Utilities.Brokering.Broker.GetBroker("DEFAULT");
								stream = (IBulkDataStreamAccess)broker.CreateInstance("IBulkDataWindow");
								((IBulkDataWindow) stream).Init(0, bulkData[i].Size, bulkData[i]);
							}

							bytesRead = stream.ReadNext(1, bulkData[i].Size, ref tempBuffer, 0, out isEof);
						}

    					// A read that returns nothing without reaching the end aborts the write.
    					if (bytesRead <= 0 && !isEof)
    						throw new FailException("Could not read " + i + " bytes while not at end of bulk");


    					((byte[][]) objectInfo.tagInfo.values)[i] = tempBuffer;
    					objectInfo.tagInfo.valueSize += tempBuffer.LongLength + 8;
    					objectInfo.objectSize += tempBuffer.LongLength + 8;
    				}
    			}
    		}

    		objectInfo.tagInfoList.Add(objectInfo.tagInfo);
    	}

    	/// <summary>
    	/// Stores the caller's byte array as it is; valueSize includes the 8-byte length prefix, so
    	/// 10 bytes cost 18.
    	/// </summary>
    	private void WriteByteArray(BinaryObjectInformation objectInfo, byte[] byteArray,
			int dorlelioValueRep, int dicomValueRep, uint tag)
    	{
    		objectInfo.tagInfo = new TagInformation();
    		if (byteArray == null)
    		{
    			WriteNullValues(objectInfo.tagInfo, dorlelioValueRep, dicomValueRep, tag);
    		}
    		else
    		{
				long length = byteArray.LongLength;

				WriteTagInformation(objectInfo.tagInfo, 1, dorlelioValueRep, dicomValueRep, tag);
    			objectInfo.tagInfo.values = new byte[length];
    			objectInfo.tagInfo.values = byteArray;
				objectInfo.tagInfo.valueSize = length + 8;
				objectInfo.objectSize += length + 8;
			}
    		objectInfo.tagInfoList.Add(objectInfo.tagInfo);
    	}

    	/// <summary>
    	/// Each string costs an 8-byte length prefix plus 2 bytes per char. Null and empty strings
    	/// cost only the prefix and are told apart later by writing -1 or 0. For example, {"ab",
    	/// null} costs 12 + 8 = 20 bytes.
    	/// </summary>
    	private void WriteStringData(BinaryObjectInformation objectInfo, string[] stringArray,
    		int dorlelioValueRep, int dicomValueRep, uint tag)
    	{
    		objectInfo.tagInfo = new TagInformation();
    		if (stringArray == null)
    		{
				WriteNullValues(objectInfo.tagInfo, dorlelioValueRep, dicomValueRep, tag);
    		}
    		else
    		{
    			int length = stringArray.Length;

    			WriteTagInformation(objectInfo.tagInfo, length, dorlelioValueRep, dicomValueRep, tag);
    			objectInfo.tagInfo.values = new string[length];

    			for (int i = 0; i < length; i++)
    			{
    				if (stringArray[i] == null)
    				{
						objectInfo.tagInfo.valueSize += 8;
						objectInfo.objectSize += 8;
						((string[]) objectInfo.tagInfo.values)[i] = null;
    				}
    				else if (stringArray[i] == "")
    				{
						objectInfo.tagInfo.valueSize += 8;
						objectInfo.objectSize += 8;
						((string[]) objectInfo.tagInfo.values)[i] = "";
    				}
    				else
    				{
    					((string[]) objectInfo.tagInfo.values)[i] = stringArray[i];
						objectInfo.tagInfo.valueSize += (2*stringArray[i].Length + 8);
						objectInfo.objectSize += (2*stringArray[i].Length + 8);
    				}
    			}
    		}

			objectInfo.tagInfoList.Add(objectInfo.tagInfo);
    	}

		/// <summary>
		/// Writes one record into buffer at startOffset and returns the buffer position just past
		/// it. The layout is: optional version, 8-byte size, name length and name, tag count,
		/// 2-byte record type, header extras (only for a buffer's top record), the 24-byte tag
		/// table, the values of non-object tags in table order, and finally the nested records of
		/// data-object tags. Three counters track positions: offset (bytes written so far from
		/// startOffset), tagInfoSize (table bytes still to come) and tagValueSize (value bytes
		/// already placed).
		/// </summary>
		private long WriteObjectToByteStream(BinaryObjectInformation objectInfo, byte[] buffer, long startOffset)
    	{
			long size = objectInfo.objectSize;

			long offset = 0;

			// Only the top record of a call's first buffer gets the version, because nested
			// records have startOffset greater than 0.
			if (streamOffset == 0 && startOffset == 0)
			{
				offset += WriteVersion(versionNumber, buffer, startOffset + offset);
			}

			offset += WriteInt64Value(size, buffer, startOffset + offset);
			// A null object consists of its zero size only.
			if (size == 0)
			{
				return startOffset + offset;
			}

			int nrOfAttributes = objectInfo.nrOfTags;

			string objectType = objectInfo.objectType;
			offset += WriteIntValue(objectType.Length*2, buffer, startOffset + offset);
			offset += WriteStringValue(objectType, buffer, startOffset + offset);

			offset += WriteIntValue(nrOfAttributes, buffer, startOffset + offset);

			offset += WriteInt16Value(objectInfo.type, buffer, startOffset + offset);

			// Nested records never get the child count, identifier or repeated size, matching the
			// sizes counted for them.
			if (startOffset == 0)
			{
				switch (objectInfo.type)
				{
					case (int) ObjectInfoType.HierarchicalDataObject:
						offset += WriteInt64Value(objectInfo.numberOfChildren, buffer, startOffset + offset);
						offset += WriteInt64Value(size, buffer, startOffset + offset);
						break;
					case (int) ObjectInfoType.PersistentDataObject:
						offset += WriteInt64Value(objectInfo.numberOfChildren, buffer, startOffset + offset);
						string roid = objectInfo.roid;
						if (roid == null)
						{
							// -1 marks a null identifier and 0 an empty one; no characters follow
							// either.
							int emptyString = -1;
							offset += WriteIntValue(emptyString, buffer, startOffset + offset);
						}
						else if (roid == "")
						{
							int emptyString = 0;
							offset += WriteIntValue(emptyString, buffer, startOffset + offset);
						}
						else
						{
							offset += WriteIntValue(objectInfo.roid.Length*2, buffer, startOffset + offset);
							offset += WriteStringValue(roid, buffer, startOffset + offset);
						}

						offset += WriteInt64Value(size, buffer, startOffset + offset);
						break;
				}
			}

			var tagInfoList = objectInfo.tagInfoList;

			// Table bytes not yet written, at 24 bytes per entry.
			long tagInfoSize = nrOfAttributes*24;
			long tagValueSize = 0;
	
			UIntKeyDictionary<long> dataObjectHashTable =
				new UIntKeyDictionary<long>(tagInfoList.Count);

			for (int i = 0; i < tagInfoList.Count; i++)
			{
				TagInformation tagInfo = (TagInformation) tagInfoList[i];

				uint attr = tagInfo.tag;

				offset += WriteUIntValue(attr, buffer, startOffset + offset);
				offset += WriteIntValue(tagInfo.dorlelioVR, buffer, startOffset + offset);
				offset += WriteIntValue(tagInfo.dicomVR, buffer, startOffset + offset);
				offset += WriteIntValue(tagInfo.multiplicity, buffer, startOffset + offset);

				// This now covers this entry's 8-byte pointer plus all later entries, so offset +
				// tagInfoSize is the end of the table.
				tagInfoSize -= 16;

				if (tagInfo.dorlelioVR != (int) PMSVR.FillerIDataObjectArray && tagInfo.dorlelioVR != (int) PMSVR.IDataObjectArray)
				{
					// The value pointer is measured from startOffset and includes the version
					// bytes for a call's first record. For a first record with type name "AB" and
					// one Int32 tag of 3 values, the pointer field sits at 42, tagInfoSize is 8
					// and tagValueSize is 0, so the values start at 50 and the buffer is 62 bytes.
					long valueOffset = offset + tagInfoSize + tagValueSize;

					offset += WriteInt64Value(valueOffset, buffer, startOffset + offset);
				}
				else
				{
					// A data-object pointer is not known until the earlier values are placed, so
					// the slot's buffer position is saved and filled in the second pass.
					dataObjectHashTable.Add(attr, startOffset + offset);
					offset += 8;
				}

				// Now only the later entries remain.
				tagInfoSize -= 8;

				if (tagInfo.dorlelioVR != (int) PMSVR.FillerIDataObjectArray && tagInfo.dorlelioVR != (int) PMSVR.IDataObjectArray)
				{
					// This is the same position as the pointer above, made absolute within the
					// buffer. Each value is written before the rest of the table, and the two
					// regions do not overlap.
					long valueOffset = startOffset + offset + tagInfoSize + tagValueSize;
					WriteValue(tagInfo, buffer, valueOffset);
				}


				if (tagInfo.dorlelioVR == (int) PMSVR.FillerIDataObjectArray
					|| tagInfo.dorlelioVR == (int) PMSVR.IDataObjectArray)
				{
					// Attributes with data objects, array of objects or
					// collections need to be added at the end.
					tagValueSize += 0;
				}
				else
				{
					// Data-object tags add nothing here, so their nested records are placed after
					// all the other values.
					tagValueSize += tagInfo.valueSize;

				}
			}

			// Every tagInfoList entry has been consumed, so tagInfoSize is 0 and this is the end
			// of the plain values, where the nested records start.
			long dataObjectOffset = startOffset + offset + tagInfoSize + tagValueSize;
			long localOffset = dataObjectOffset;

			// Relies on data-object tags coming first in tagInfoList: the loop stops at the first
			// other tag.
			for (int i = 0; i < objectInfo.nrOfTags; i ++)
			{
				TagInformation tagInfo = (TagInformation) objectInfo.tagInfoList[i];

				if (tagInfo.dorlelioVR != (int) PMSVR.FillerIDataObjectArray && tagInfo.dorlelioVR != (int) PMSVR.IDataObjectArray)
				{
					break;
				}

				long writeOffset = dataObjectHashTable[tagInfo.tag];
				// Unlike the value pointers, this pointer adds streamOffset, the bytes already
				// written in this call, to the buffer position.
				WriteInt64Value(streamOffset + localOffset, buffer, writeOffset);
				
				for (int j = 0; j < tagInfo.multiplicity; j++)
				{
					BinaryObjectInformation subObjectInfo = ((BinaryObjectInformation[]) tagInfo.values)[j];
					// Each nested record returns its end, which becomes the start of the next one.
					// A null entry takes 8 bytes, and a null array (multiplicity -1) writes no
					// records.
					long valueSize = WriteObjectToByteStream(subObjectInfo, buffer, localOffset);
					localOffset = valueSize;
				}

				tagValueSize += tagInfo.valueSize;
			}

			// The end of this record: where the last nested record ended, or the end of the plain
			// values if there were none.
			return startOffset + offset + tagInfoSize + tagValueSize;
    	}

		/// <summary>
		/// Writes one tag's values at offset in the layout counted by BuildObjectInformation, with
		/// numbers in the machine's byte order via BitConverter. An override must write exactly
		/// valueSize bytes, or later value pointers will not match the data.
		/// </summary>
		protected virtual void WriteValue(TagInformation attrInfo, byte[] buffer, long offset)
		{
			int attrVR = attrInfo.dorlelioVR;

			int length = attrInfo.multiplicity;

			switch (attrVR)
			{
				case (int) PMSVR.IBulkDataArray:
					for (int i = 0; i < length; i++)
					{
						// Values were filled in previously
						byte[] tempBuffer = ((byte[][]) attrInfo.values)[i];

						// A length of -1 marks a null item, and no bytes follow it.
						if (tempBuffer == null)
						{
							long nullSize = -1;
							offset += WriteInt64Value(nullSize, buffer, offset);
						}
						else
						{
							long size = tempBuffer.LongLength;
							offset += WriteInt64Value(size, buffer, offset);
							offset += CopyBuffer(tempBuffer, buffer, offset);
						}
					}
					break;

				case (int) PMSVR.ByteArray:
				case (int) PMSVR.FillerByteArray:

					// A null byte array has multiplicity -1 and writes nothing.
					if (attrInfo.values == null) break;

					byte[] tempBuffer2 = (byte[]) attrInfo.values;

					offset += WriteInt64Value(tempBuffer2.LongLength, buffer, offset);
					CopyBuffer(tempBuffer2, buffer, offset);
					break;

				case (int) PMSVR.StringArray:
				case (int) PMSVR.FillerStringArray:
				case (int) PMSVR.DataROIDArray:
				case (int) PMSVR.FillerDataROIDArray:
					for (int i = 0; i < length; i++)
					{
						string temp = ((string[]) attrInfo.values)[i];
						if (temp == null)
						{
							long nullSize = -1;

							offset += WriteInt64Value(nullSize, buffer, offset);
						}
						else if (temp == "")
						{
							long emptySize = 0;
							offset += WriteInt64Value(emptySize, buffer, offset);
						}
						else
						{
							// The byte length is twice the char count.
							long valueSize = temp.Length*2;
							offset += WriteInt64Value(valueSize, buffer, offset);
							offset += WriteStringValue(temp, buffer, offset);
						}
					}
					break;

				case (int) PMSVR.DoubleArray:
				case (int) PMSVR.FillerDoubleArray:
					for (int i = 0; i < length; i++)
					{
						double temp = ((double[]) attrInfo.values)[i];
						offset += WriteDoubleValue(temp, buffer, offset);
					}
					break;

				case (int) PMSVR.Int16Array:
				case (int) PMSVR.FillerInt16Array:
					for (int i = 0; i < length; i++)
					{
						Int16 temp = ((Int16[]) attrInfo.values)[i];
						offset += WriteInt16Value(temp, buffer, offset);
					}
					break;

				case (int) PMSVR.Int32Array:
				case (int) PMSVR.FillerInt32Array:
					for (int i = 0; i < length; i++)
					{
						Int32 tempInt = ((Int32[]) attrInfo.values)[i];
						offset += WriteIntValue(tempInt, buffer, offset);
					}
					break;

				case (int) PMSVR.Int64Array:
				case (int) PMSVR.FillerInt64Array:
					for (int i = 0; i < length; i++)
					{
						Int64 temp = ((Int64[]) attrInfo.values)[i];
						offset += WriteInt64Value(temp, buffer, offset);
					}
					break;

				case (int) PMSVR.SingleArray:
				case (int) PMSVR.FillerSingleArray:
					for (int i = 0; i < length; i++)
					{
						float temp = ((float[]) attrInfo.values)[i];
						offset += WriteFloatValue(temp, buffer, offset);
					}
					break;
				case (int) PMSVR.UInt16Array:
				case (int) PMSVR.FillerUInt16Array:
					for (int i = 0; i < length; i++)
					{
						UInt16 temp = ((UInt16[]) attrInfo.values)[i];
						offset += WriteUint16Value(temp, buffer, offset);
					}
					break;

				case (int) PMSVR.UInt32Array:
				case (int) PMSVR.FillerUInt32Array:
					for (int i = 0; i < length; i++)
					{
						UInt32 temp = ((UInt32[]) attrInfo.values)[i];
						offset += WriteUIntValue(temp, buffer, offset);
					}
					break;
				default:
					throw new FailException("Error: VR not known for attribute "
						+ attrInfo.Tag.ToString("X") + ". VR = " + attrVR);
			}
		}

		/// <summary>
		/// Each Write* helper copies the value's BitConverter bytes into buffer at offset and
		/// returns how many bytes it wrote, which callers add to their running offset.
		/// </summary>
		protected long WriteIntValue(Int32 val, byte[] buffer, long offset)
		{
			byte[] temp = BitConverter.GetBytes(val);
			Array.Copy(temp, 0, buffer, offset, temp.LongLength);
			return temp.Length;
		}

    	/// <summary>
    	/// Writes the static versionNumber as 4 bytes. WriteIDataObject reserves exactly 4 bytes
    	/// for it, so an override must keep that width.
    	/// </summary>
    	protected virtual long WriteVersion(int val, byte[] buffer, long offset)
    	{
    		return WriteIntValue(versionNumber, buffer, offset);
    	} 

    	private long WriteUIntValue(UInt32 val, byte[] buffer, long offset)
    	{
    		byte[] temp = BitConverter.GetBytes(val);
    		Array.Copy(temp, 0, buffer, offset, temp.LongLength);
    		return temp.Length;
    	}

		protected long WriteInt64Value(Int64 val, byte[] buffer, long offset)
		{
			byte[] temp = BitConverter.GetBytes(val);
			Array.Copy(temp, 0, buffer, offset, temp.LongLength);
			return temp.Length;
		}

		/// <summary>
		/// Writes the UTF-16 bytes with no length prefix, so callers write the length first. The
		/// offset is cast to int, so the position must fit in an int.
		/// </summary>
		protected long WriteStringValue(string val, byte[] buffer, long offset)
		{
			int writeBytes = encoding.GetBytes(val, 0, val.Length, buffer, (int) offset);
			return writeBytes;
		}

		private long WriteInt16Value(Int16 val, byte[] buffer, long offset)
		{
			byte[] temp = BitConverter.GetBytes(val);
			Array.Copy(temp, 0, buffer, offset, temp.LongLength);
			return temp.Length;
		}

		private long WriteUint16Value(UInt16 val, byte[] buffer, long offset)
		{
			byte[] temp = BitConverter.GetBytes(val);
			Array.Copy(temp, 0, buffer, offset, temp.LongLength);
			return temp.Length;
		}

		private long WriteDoubleValue(double val, byte[] buffer, long offset)
		{
			byte[] temp = BitConverter.GetBytes(val);
			Array.Copy(temp, 0, buffer, offset, temp.LongLength);
			return temp.Length;
		}

		private long WriteFloatValue(float val, byte[] buffer, long offset)
		{
			byte[] temp = BitConverter.GetBytes(val);
			Array.Copy(temp, 0, buffer, offset, temp.LongLength);
			return temp.Length;
		}

		/// <summary>
		/// Returns the number of bytes copied.
		/// </summary>
		protected long CopyBuffer(byte[] src, byte[] dest, long destOffset)
		{
			Array.Copy(src, 0, dest, destOffset, src.LongLength);
			return src.Length;
		}
	}
}
