/*
 * Saves and loads data objects to files or streams, choosing XML or binary once from the
 * Job/XMLSerialization boot setting, which defaults to binary. ReadFromFile, ReadFromStream and
 * WriteToFile dispatch on that flag to format-specific helpers. The file helpers open and close
 * their own FileStream, turn read or write failures into FailException through ThrowFailException,
 * and only log close errors. When the streamerUtil log event is on, each write is checked by
 * reading the file back and comparing. Small helpers also store strings and date-times as
 * attributes, writing a no-value attribute for null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Base.DataAccess.Streamer;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Base.Utilities;


namespace Zentevik.EvvaVex.Private.Base.Job.Queue
{

    public class StreamerUtil
    {
		/// <summary>
		/// Read once when the class is first used, so later changes to the setting do not switch
		/// formats, and reading back goes through the same flag as writing.
		/// </summary>
		static bool useXml = Zentevik.EvvaVex.Private.Base.Utilities.BootStrapping.Wall.RootGetBoolean("Job", "XMLSerialization", false);
	

		///<summary>
		///read a dataObject from fileName
		///</summary>
		public static IDataObject ReadFromFile(string fileName)
        {
			if ( useXml )	return ReadFromXmlFile(fileName);
			else			return ReadFromBinaryFile(fileName);
        }
        public static IDataObject ReadFromStream(Stream stream)
        {
            if (useXml) return ReadFromXmlStream(stream);
            else return ReadFromBinaryStream(stream);
        }
        public static void WriteToFile(IDataObject dataObject,  string fileName)
        {
            if ( useXml ) WriteToXmlFile(dataObject, fileName);
			else          WriteToBinaryFile(dataObject,  fileName);

			// Round-trip check: rereads the file just written with the same format and throws
			// JobException on any difference, which adds a full read to every write while enabled.
			if (LogEvent.streamerUtil.isOn)
			{
                IDataObject d2 = ReadFromFile( fileName );

				if ( CompareUtil.Compare(dataObject, d2) != CompareResult.Equal)
				{
					throw new JobException("Not Equal: " + dataObject +" <-> "+d2);
				}
			}
        }
		public static IDataObject ReadFromXmlFile(string xmlFileName)
		{
			IDataObject dataObject = null;
			FileStream stream = null;

			try 
			{
				stream = new FileStream(xmlFileName, FileMode.Open, FileAccess.Read);
				var reader =  new XMLToDataObjectStreamer();

				dataObject = reader.ReadDataObject(stream);
			}
			catch (Exception e) 
			{
				// Always throws, so the return below is reached only when the read succeeded.
				ThrowFailException("Could not load dataObject from: " + xmlFileName, e);
			}
			finally 
			{
				if ( stream != null )
				{
			
					// A close failure is only logged, so an object that was already read is still
					// returned.
					try{ stream.Close(); }
					catch(Exception t) { LogWarning("reader close error: " + xmlFileName, t); }
				}
			}

			return dataObject;

		}

        public static IDataObject ReadFromXmlStream(Stream stream)
        {
        
                // Unlike the file variant, exceptions propagate unwrapped and the stream stays
                // owned by the caller; it is not closed here.
                var reader = new XMLToDataObjectStreamer();
                return reader.ReadDataObject(stream);
            
        }
		public static IDataObject ReadFromBinaryFile(string fileName)
		{
			IDataObject dataObject = null;
			FileStream stream = null;

			try 
			{
				stream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
				var reader =  new BinaryToDataObjectStreamer();
 
				dataObject = reader.ReadDataObject(stream);
			}
			catch (Exception e) 
			{
				ThrowFailException("Could not load dataObject from: " + fileName, e);
			}
			finally 
			{
				if ( stream != null )
				{
			
					try{ stream.Close(); }
					catch(Exception t) { LogWarning("reader close error: " + fileName, t); }
				}
			}

			return dataObject;

		}

        public static IDataObject ReadFromBinaryStream(Stream stream)
        {
         
            var reader = new BinaryToDataObjectStreamer();
            return reader.ReadDataObject(stream);
        }

		static void WriteToXmlFile(IDataObject dataObject, string xmlFile)
		{
			// Opened outside the try, so a failure to open escapes as the raw IO exception rather
			// than a FailException; Create truncates an existing file, and FileShare.Read lets
			// readers open it meanwhile.
			Stream stream = new FileStream(xmlFile, FileMode.Create, FileAccess.Write, FileShare.Read, 4096, FileOptions.WriteThrough);
			try
			{
				var writer = new DataObjectToXMLStreamer();

				writer.IsUsingHexForBulk			= true;
				writer.IsWritingAttributeNames		= true;
				writer.IsWritingDICOMRepresentation	= true;
				writer.IsWritingTagNumber			= true;
				writer.IsWritingRepresentation		= true;
				writer.WriteBulkValues(true);
				writer.BulkDataPrefix = xmlFile;

				writer.WriteDataObject(stream, dataObject);

			}
			catch(Exception e)
			{
				ThrowFailException("WriteToXmlFile Could not save dataObject to: " + xmlFile, e);
			}
			finally
			{
                if (stream != null)
                {
                    try { stream.Close(); }
                    catch (Exception t) { LogWarning("WriteToXmlFile close error: " + xmlFile, t); }
                }
			}
		}

		static void WriteToBinaryFile(IDataObject dataObject, string fileName)
		{
			// Same opening rules as the XML writer: open errors are not wrapped, and an existing
			// file is truncated.
			Stream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.Read, 4096, FileOptions.WriteThrough);
			try
			{
				var writer = new DataObjectToBinaryStreamer();

				writer.WriteDataObject(stream, dataObject);
			}
			catch(Exception e)
			{
				ThrowFailException("WriteToBinaryFile Could not save dataObject to: " + fileName, e);
			}
			finally
			{
                if (stream != null)
                {
                    try { stream.Close(); }
                    catch (Exception t) { LogWarning("WriteToBinaryFile close error: " + fileName, t); }
                }
			}
		}

		protected internal static void SetString(IDataObject dataObject, uint tag, string str)
		{
			// Null is stored as an attribute with no value rather than left out, so the tag is
			// still present in the object.
			if ( str != null )
				DataItemsFactoryUtil.SetIString(dataObject, tag, str);
			else
				dataObject.SetAttributeNoValue(tag, 15, -1);
		}

		protected internal static void SetDT(IDataObject dataObject, uint tag, DateTimeUtil dt)
		{
			// Null takes the no-value path through SetString; otherwise the value is stored as its
			// string form.
			if ( dt != null )
				SetString(dataObject, tag, dt.ToString());
			else
				SetString(dataObject, tag, null);
		}

		protected internal static  DateTimeUtil GetDT(string dt)
		{
			// Null passes through as null, so a missing string gives a missing date-time.
			if ( dt != null )
				return new DateTimeUtil(dt);
			return null;
		}

		public static void ThrowFailException(string str, Exception e)
		{
			LogWarning(str, e);
			// Concatenating e appends the exception's ToString text, so its type, message and
			// stack trace become part of the new message.
			throw new FailException(str + e);

		}

		public static void LogWarning(string str, Exception t )
		{

			StringBuilder sb = new StringBuilder();
			sb.Append("StreamerUtil: ");
			sb.Append(str);

			// Logged under the job event rather than streamerUtil, with the StreamerUtil prefix
			// marking the source.
			Log.LogWarning(LogEvent.job, sb.ToString(), t);
		}

    }



}
