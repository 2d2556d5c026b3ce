using System;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.Streamer
{
  /// <summary>
  /// The BinaryObjectInformation holds the objecttype information of a specific data object
  /// and the column definition (a List of TagInformation).
  /// </summary>
  [Serializable]
  public class BinaryObjectInformation
  {
    //! Number of available tags
    internal int nrOfTags;

    //! Bulk type
    internal short type;

    //! A list of TagInformation objects
    internal System.Collections.IList tagInfoList;

    //! The TagInformation object
    internal TagInformation tagInfo;

    //! The type of the object
    internal string objectType;

    //! The size of the object
    internal long objectSize;

    //! The offset indicating the beginning of the object
    internal long startOffset;

    // roid
    internal string roid;

    /// <summary>
    /// Has no setter; it is set only through internal access.
    /// </summary>
    internal long numberOfChildren;

    //! Set/Get The TagInformation object
    public TagInformation TagInfo
    {
      set { tagInfo = value; }
      get { return tagInfo; }
    }

    //! Set/Get The List of TagInformation objects
    public System.Collections.IList TagInfoList
    {
      set { tagInfoList = value; }
      get { return tagInfoList; }
    }

    //! Get the number of tags
    public int NumberofTags
    {
      get { return nrOfTags; }
    }

    //! Get the startoffset of the object
    public long StartOffset
    {
      get { return startOffset; }
    }

    //! Set/Get the size of the object
    public long ObjectSize
    {
      set { objectSize = value; }
      get { return objectSize; }
    }

    //! Get the bulk type
    public short Type
    {
      get { return type; }
    }

    /// <summary>
    /// Read-only; the value is assigned through the internal field.
    /// </summary>
    public string Roid
    {
      get { return roid; }
    }

    public long NumberOfChildren
    {
      get { return numberOfChildren; }
    }
  }
}
