/*
 * Covers the broker-made data object: typed values, nested objects and bulk data, copying and
 * comparing, errors for a wrong representation, and change events. Make creates an instance by
 * interface name from the DEFAULT broker, and its string overload also calls Init with an object
 * type. Sample builds one object holding seven attributes, and two tests read it back. Compare
 * casts both sides to IDataAttributeValue and returns their CompareResult. No state is shared
 * between tests; each builds its own objects.
 */
using System.Collections.Generic;
using Xunit;
using Zentevik.EvvaVex.Private.Base.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Tests
{
  public class DataObjectTests
  {
    /// <summary>
    /// The cast applies to whatever the broker returns for the name, so a mismatched T fails here
    /// with an InvalidCastException.
    /// </summary>
    private static T Make<T>(string name)
    {
      return (T) Broker.GetBroker("DEFAULT").CreateInstance(name);
    }

    private static IDataObject Make(string type)
    {
      IDataObject obj = Make<IDataObject>("IDataObject");
      obj.Init(type);
      return obj;
    }

    // An object with one attribute of each kind.
    internal static IDataObject Sample()
    {
      IDataObject obj = Make("PATIENT");
      obj.SetInt32(0x00111001, VR.Int32, -1, new[] { 512 });
      obj.SetDouble(0x00111002, VR.DoubleArray, -1, new[] { 1.5, -2.25 });
      obj.SetString(0x00100010, VR.String, -1, new[] { "Doe^John" });
      obj.SetString(0x00111003, VR.StringArray, -1, new[] { "CT", "MR" });
      IDataObject nested = Make("CODE");
      nested.SetString(0x00080100, VR.String, -1, new[] { "T-04000" });
      obj.SetDataObject(0x00400260, VR.DataObject, -1, new[] { nested });
      IDataObject item1 = Make("ITEM"), item2 = Make("ITEM");
      item1.SetInt16(0x00111004, VR.Int16, -1, new short[] { 1 });
      item2.SetInt16(0x00111004, VR.Int16, -1, new short[] { 2 });
      obj.SetDataObject(0x00081115, VR.DataObjectArray, -1, new[] { item1, item2 });
      IBulkData bulk = Make<IBulkData>("IBulkData");
      ((Zentevik.EvvaVex.Private.Base.DataAccess.Bulk.BulkData) bulk).Init(new byte[] { 1, 2, 3, 4 });
      obj.SetBulkData(0x7FE00010, VR.BulkData, -1, new[] { bulk });
      return obj;
    }

    internal static CompareResult Compare(IDataObject a, IDataObject b)
    {
      // Both objects are compared as attribute values, so nested objects and arrays take part in
      // the result.
      return ((IDataAttributeValue) a).Compare((IDataAttributeValue) b);
    }

    [Fact]
    public void DataObjectHoldsReadsBackCopiesAndCompares()
    {
      IDataObject obj = Sample();
      // One attribute per Set call in Sample; setting a second kind on an existing tag would not
      // raise this count.
      Assert.Equal(7, obj.NumberOfAttributes);
      Assert.Equal(new[] { 512 }, obj.GetInt32(0x00111001));
      Assert.Equal(new[] { 1.5, -2.25 }, obj.GetDouble(0x00111002));
      Assert.Equal(new[] { "Doe^John" }, obj.GetString(0x00100010));
      Assert.Equal(new[] { "CT", "MR" }, obj.GetString(0x00111003));
      Assert.Equal("T-04000", obj.GetDataObject(0x00400260)[0].GetString(0x00080100)[0]);
      IDataObject[] items = obj.GetDataObject(0x00081115);
      Assert.Equal(new short[] { 2 }, items[1].GetInt16(0x00111004));
      Assert.Equal(4L, obj.GetBulkData(0x7FE00010)[0].Size);
      Assert.Equal(VR.StringArray, obj.GetAttribute(0x00111003).DORLELIORepresentation);

      IDataObject copy = Make<IDataObject>("IDataObject");
      copy.InitFrom(obj);
      Assert.Equal(CompareResult.Equal, Compare(obj, copy));
      Assert.Equal(CompareResult.Equal, Compare((IDataObject) ((Zentevik.EvvaVex.Private.Base.DataAccess.DataObject.DataObject) obj).Copy(), obj));
      copy.SetInt32(0x00111001, VR.Int32, -1, new[] { 256 });
      Assert.NotEqual(CompareResult.Equal, Compare(obj, copy));
      Assert.Equal(new[] { 512 }, obj.GetInt32(0x00111001));
    }

    [Fact]
    public void ArrayValuesWithSpareCapacityCopyWholeAndCompareEqual()
    {
      IDoubleArray doubles = new DoubleArrayAttributeValue();
      // Capacity 3 but only indexes 0 and 1 are filled below, so index 2 keeps its default.
      doubles.Init(3);
      doubles.SetElementsRange(0, 1, new[] { 1.5, -2.25 });
      IStringArray strings = new StringArrayAttributeValue();
      strings.Init(2);
      strings[0] = "CT";
      IUInt16Array ushorts = new UInt16ArrayAttributeValue();
      ushorts.Init(2);
      ushorts[0] = 7;
      IUInt32Array uints = new UInt32ArrayAttributeValue();
      uints.Init(2);
      uints[0] = 7;
      IInt64Array longs = new Int64ArrayAttributeValue();
      // Nothing is written to this array, and it must still compare Greater than null like the
      // others.
      longs.Init(2);
      IDataObject obj = Make("PATIENT");
      obj.SetAttributeValue(0x00111002, VR.DoubleArray, -1, doubles);
      obj.SetAttributeValue(0x00111003, VR.StringArray, -1, strings);
      obj.SetAttributeValue(0x00111005, VR.UInt16Array, -1, ushorts);
      obj.SetAttributeValue(0x00111006, VR.UInt32Array, -1, uints);
      obj.SetAttributeValue(0x00111007, VR.Int64Array, -1, longs);
      foreach (uint tag in obj.AttributeTags)
      {
        // Each of the five values compares Greater than a null value.
        Assert.Equal(CompareResult.Greater, obj.GetAttributeValue(tag).Compare(null));
      }
      IDataObject copy = Make<IDataObject>("IDataObject");
      copy.InitFrom(obj);
      Assert.Equal(CompareResult.Equal, Compare(obj, copy));
      ((IDoubleArray) copy.GetAttributeValue(0x00111002))[2] = 4.0;
      // Writing only the spare slot at index 2 changes the result, so the copy must carry the
      // whole capacity and the comparison must look past the filled elements.
      Assert.Equal(CompareResult.Less, Compare(obj, copy));

      // Initialized from null, an array value has no room, and its copy neither.
      SingleArrayAttributeValue noSingles = new SingleArrayAttributeValue();
      DoubleArrayAttributeValue noDoubles = new DoubleArrayAttributeValue();
      UInt32ArrayAttributeValue noUInts = new UInt32ArrayAttributeValue();
      // InitFrom(null) leaves each array with no storage; the asserts below check that Copy then
      // reports Capacity 0.
      noSingles.InitFrom(null);
      noDoubles.InitFrom(null);
      noUInts.InitFrom(null);
      Assert.Equal(0, ((ISingleArray) noSingles.Copy()).Capacity);
      Assert.Equal(0, ((IDoubleArray) noDoubles.Copy()).Capacity);
      Assert.Equal(0, ((IUInt32Array) noUInts.Copy()).Capacity);
    }

    [Fact]
    public void WrongRepresentationThrowsAndMissingTagGivesNull()
    {
      IDataObject obj = Sample();
      // The tag holds a string, so reading it as Int32 throws instead of converting.
      Assert.Throws<FailException>(() => obj.GetInt32(0x00100010));
      // The VR given does not match the byte values, and the setter throws.
      Assert.Throws<FailException>(() => obj.SetByte(0x00100010, VR.String, -1, new byte[] { 1 }));
      // A tag that is not present gives null, not an exception.
      Assert.Null(obj.GetString(0x00991000));
      Assert.Throws<FailException>(() => Make<IDataObject>("IDataObject").GetInt32(0x00100010));
    }

    [Fact]
    public void ChangeEventsCarryTagsAndValuesAndTransactionsGatherThem()
    {
      IDataObject obj = Make("PATIENT");
      List<string> seen = new List<string>();
      // Each handler records the kind of event, the tags joined by commas, and the first value's
      // string.
      obj.DataAttributeAdded += (o, tags, values) => seen.Add("added " + string.Join(",", tags) + " " + ((IString) values[0]).Value);
      obj.DataAttributeChanged += (o, tags, values) => seen.Add("changed " + string.Join(",", tags) + " " + ((IString) values[0]).Value);
      obj.DataAttributeRemoved += (o, tags, values) => seen.Add("removed " + string.Join(",", tags) + " " + ((IString) values[0]).Value);
      obj.SetString(1, VR.String, -1, new[] { "a" });
      obj.SetString(1, VR.String, -1, new[] { "b" });
      obj.RemoveTag(1);
      Assert.Equal(new[] { "added 1 a", "changed 1 b", "removed 1 b" }, seen);

      seen.Clear();
      IUpdateTransaction transaction = (IUpdateTransaction) obj;
      // Update blocks nest. Events are held until the outermost EndUpdate, and the two adds are
      // then raised as one Added event carrying tags 2 and 3 with "x" as the first value.
      transaction.BeginUpdate();
      obj.SetString(2, VR.String, -1, new[] { "x" });
      transaction.BeginUpdate();
      obj.SetString(3, VR.String, -1, new[] { "y" });
      transaction.EndUpdate();
      Assert.Empty(seen);
      transaction.EndUpdate();
      Assert.Single(seen);
      Assert.StartsWith("added 2,3 x", seen[0]);
    }

    [Fact]
    public void NestedChangeReachesParentsNestedEvents()
    {
      IDataObject parent = Make("PATIENT");
      IDataObject child = Make("CODE");
      parent.SetDataObject(0x00400260, VR.DataObject, -1, new[] { child });
      // The instance the parent hands back is the one whose change must reach the parent's
      // NestedDataObjectChanged.
      IDataObject nested = parent.GetDataObject(0x00400260)[0];
      uint[] gotTags = null;
      IDataObject[][] gotObjects = null;
      parent.NestedDataObjectChanged += (o, tags, inner) => { gotTags = tags; gotObjects = inner; };
      nested.SetString(0x00080100, VR.String, -1, new[] { "T-04000" });
      Assert.Equal(new uint[] { 0x00400260 }, gotTags);
      // The event gives the parent's tag and, for that tag, the nested objects, with the changed
      // instance first.
      Assert.Same(nested, gotObjects[0][0]);
    }
  }
}
