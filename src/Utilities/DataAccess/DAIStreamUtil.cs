using System;
using System.IO;
using Zentevik.EvvaVex.Private.Base.DataAccess.Streamer;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;

namespace Zentevik.EvvaVex.Private.Base.Utilities.DataAccess
{
  /// <summary>
  /// A data object as readable text (DataObjectToTextStreamer format), for ToString and logging.
  /// Never throws: a failure gives a one-line description instead.
  /// </summary>
  public static class DAIStreamUtil
  {
    /// <summary>The object alone, patient data filtered (see the three-argument form).</summary>
    public static string StreamDataObject(IDataObject dataObject)
    {
      return StreamDataObject(dataObject, false, true);
    }

    /// <summary>
    /// The object as text: with streamChildren a hierarchical object is written with its
    /// children and a persistent one also with ROIDs. With filterPatientData, and unless
    /// PatientAnonymization.LogPatientInfo is on, patient attributes (and attributes the
    /// dictionary cannot name) are written as "{Filtered}". Attribute names are written when the
    /// object has a dictionary.
    /// </summary>
    public static string StreamDataObject(IDataObject dataObject, bool streamChildren, bool filterPatientData)
    {
      if (dataObject == null)
      {
        return "null";
      }
      try
      {
        DataObjectToTextStreamer streamer = new DataObjectToTextStreamer();
        IDataDictionary dictionary = null;
        if (dataObject is IGetDataDictionary)
        {
          dictionary = ((IGetDataDictionary)dataObject).Dictionary;
        }
        if (dictionary != null)
        {
          streamer.Dictionary = dictionary;
          streamer.IsWritingAttributeNames = true;
        }
        streamer.Filtering = filterPatientData && !PatientAnonymization.LogPatientInfo;
        using (StringWriter writer = new StringWriter())
        {
          if (streamChildren && dataObject is IPersistentDataObject)
          {
            streamer.WritePersistentDataObject(writer, (IPersistentDataObject)dataObject);
          }
          else if (streamChildren && dataObject is IHierarchicalDataObject)
          {
            streamer.WriteHierarchicalDataObject(writer, (IHierarchicalDataObject)dataObject);
          }
          else
          {
            streamer.WriteDataObject(writer, dataObject);
          }
          return writer.ToString();
        }
      }
      catch (Exception e)
      {
        string type;
        try
        {
          type = dataObject.Type;
        }
        catch (Exception)
        {
          type = dataObject.GetType().Name;
        }
        return type + " DataObject (not streamable: " + e.GetType().Name + ": " + e.Message + ")";
      }
    }
  }
}
