/*
 * Extends HierarchicalDataObject with a ROID string and persistence calls that store nothing:
 * Load, ForceLoad and Save only write a debug line when the dataObject log event is on. Both Init
 * overloads run the base Init before recording the ROID, and ParentROID reads the ROID of the
 * parent object.
 */
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.DataObject
{
   /// <summary>
   /// A data object in the DataAccess interplay.
   /// This default implementation just sets names and values without doing persistence at all.
   /// </summary>
   public class PersistentDataObject: HierarchicalDataObject
      , IPersistentDataObject, IPersistentDataObjectInit
   {
      #region Attributes

      /// <summary>
      /// Null until an Init overload or the ROID setter assigns it.
      /// </summary>
      private string dataRoid;

      #endregion Attributes

      #region IPersistentDataObjectInit members
      public virtual void Init(string dataObjectType, string roid)
      {
         // Base initialization runs first; the ROID is stored afterwards.
         Init(dataObjectType);
         dataRoid = roid;
      }

      public virtual void Init(string dataObjectType, IDataDictionary dataDictionary, string roid)
      {
         Init(dataObjectType, dataDictionary);
         dataRoid = roid;
      }

      #endregion IPersistentDataObjectInit members

      #region IPersistentDataObject members

      public virtual string ROID
      {
         get
         {
            return dataRoid;
         }
         set
         {
            dataRoid = value;
         }
      }
      public virtual void Load()
      {
         // The IsOn check skips the log call entirely when the event is off.
         if (LogEvent.dataObject.IsOn)
         {
            Log.LogDebug(LogEvent.dataObject, "Load() is a no-operation.");
         }
      }

      public virtual void ForceLoad()
      {
         if (LogEvent.dataObject.IsOn)
         {
            Log.LogDebug(LogEvent.dataObject, "ForceLoad() is a no-operation.");
         }
      }

      public virtual void Save()
      {
         if (LogEvent.dataObject.IsOn)
         {
            Log.LogDebug(LogEvent.dataObject, "Save() is a no-operation.");
         }
      }

      public virtual string ParentROID
      {
         get
         {
            // The parent must implement IPersistentDataObject or the cast throws; with no parent,
            // the result is null.
            if (parent != null)
            {
               return ((IPersistentDataObject)parent).ROID;
            }
            return null;
         }
      }


      #endregion IPersistentDataObject members
   }
}
