using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Config
{
  /// <summary>
  /// Transfer settings per object type and SOP class, read from a post-processing configuration
  /// object: each nested object (or item of a nested object array) of it that carries the object
  /// type (0x30011035) and, optionally, the SOP Class UID (0x30011034) holds the settings for them.
  /// </summary>
  public class TransferSettings
  {
    private const uint ObjectTypeTag = 0x30011035;
    private const uint SopClassUidTag = 0x30011034;

    private readonly IDataObject settings;

    public TransferSettings(IDataObject settings)
    {
      this.settings = settings;
    }

    /// <summary>
    /// The string at tag of the first entry for the object type whose SOP Class UID is absent or
    /// equal to sopClassUID; null when there is none.
    /// </summary>
    public string GetStringValue(string objectType, string sopClassUID, uint tag)
    {
      foreach (uint entryTag in settings.AttributeTags)
      {
        IDataAttributeValue value = settings.GetAttributeValue(entryTag);
        IDataObjectArray array = value as IDataObjectArray;
        int count = array != null ? array.NrOfElements : (value is IDataObject ? 1 : 0);
        for (int i = 0; i < count; i++)
        {
          IDataObject entry = array != null ? array[i] : (IDataObject) value;
          string entrySop = ConfigUtil.GetConfigStringValue(entry, SopClassUidTag, false);
          if (entry != null && ConfigUtil.GetConfigStringValue(entry, ObjectTypeTag, false) == objectType
              && (entrySop == null || entrySop == sopClassUID))
          {
            string setting = ConfigUtil.GetConfigStringValue(entry, tag, false);
            if (setting != null)
            {
              return setting;
            }
          }
        }
      }
      return null;
    }
  }
}
