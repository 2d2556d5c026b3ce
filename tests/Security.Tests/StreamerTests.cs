/*
 * Round-trips data objects and trees through the binary and XML streamers and checks the text
 * streamer's output. `Tree` builds a sample hierarchy from `DataObjectTests.Sample()`.
 * `AssertSameTree` compares a tree read back against it recursively, and `Bytes` reads the first
 * bulk value, so each test shows that attributes, structure and bulk data survive the trip. The
 * remaining tests cover a changed version byte, an XML persistent object without a ROID, and
 * naming the bulk side file when the usual names are taken.
 */
using System.IO;
using Xunit;
using Zentevik.EvvaVex.Private.Base.DataAccess.Streamer;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Tests
{
  public class StreamerTests
  {
    // A root with the sample attributes and two children, one with a child of its own.
    private static IHierarchicalDataObjectModify Tree()
    {
      IHierarchicalDataObjectModify root = Node(null);
      ((IDataObject) root).InitFrom(DataObjectTests.Sample());
      IHierarchicalDataObjectModify series = Node("SERIES"), image = Node("IMAGE");
      series.SetString(0x0020000E, VR.String, -1, new[] { "1.2.3" });
      image.SetInt32(0x00111004, VR.Int32, -1, new[] { 7 });
      series.AddChild(image);
      root.AddChild(series);
      root.AddChild(Node("SERIES"));
      return root;
    }

    private static IHierarchicalDataObjectModify Node(string type)
    {
      IHierarchicalDataObjectModify node = (IHierarchicalDataObjectModify) Broker.GetBroker("DEFAULT").CreateInstance("IHierarchicalDataObjectModify");
      // A null type skips `Init`, leaving the type to be set by `InitFrom`.
      if (type != null) node.Init(type);
      return node;
    }

    /// <summary>
    /// Compares type, attributes and child count, then recurses through the children paired by
    /// index.
    /// </summary>
    private static void AssertSameTree(IHierarchicalDataObject expected, IHierarchicalDataObject actual)
    {
      Assert.Equal(expected.Type, actual.Type);
      Assert.Equal(CompareResult.Equal, DataObjectTests.Compare(expected, actual));
      Assert.Equal(expected.NumberOfChildren, actual.NumberOfChildren);
      for (int i = 0; i < expected.NumberOfChildren; i++)
      {
        AssertSameTree((IHierarchicalDataObject) expected.Children[i], (IHierarchicalDataObject) actual.Children[i]);
      }
    }

    [Fact]
    public void BinaryStreamersRoundTripATree()
    {
      IHierarchicalDataObjectModify tree = Tree();
      MemoryStream stream = new MemoryStream();
      new DataObjectToBinaryStreamer().WriteHierarchicalDataObject(stream, tree);
      stream.Position = 0;
      IHierarchicalDataObject back = new BinaryToDataObjectStreamer().ReadHierarchicalDataObject(stream);
      AssertSameTree(tree, back);
      // The bulk value the sample carries comes back byte for byte.
      Assert.Equal(new byte[] { 1, 2, 3, 4 }, Bytes(back));

      // The tree read back holds persistent objects without ROIDs; written as persistent, it reads back the same.
      stream = new MemoryStream();
      new DataObjectToBinaryStreamer().WritePersistentDataObject(stream, (IPersistentDataObject) back);
      stream.Position = 0;
      AssertSameTree(tree, (IHierarchicalDataObject) new BinaryToDataObjectStreamer().ReadPersistentDataObject(stream));
    }

    [Fact]
    public void BinaryStreamersSkipANullChildAndWriteAHierarchicalChildOfAPersistentTree()
    {
      // A null child first: the children after it, with nested objects at absolute offsets, still read back.
      IHierarchicalDataObjectModify tree = Tree();
      IHierarchicalDataObjectModify sample = Node(null);
      ((IDataObject) sample).InitFrom(DataObjectTests.Sample());
      tree.AddChild(sample);
      // The null is inserted only for the write and removed afterwards, so the expected tree
      // matches what is read back.
      tree.Children.Insert(0, null);
      MemoryStream stream = new MemoryStream();
      new DataObjectToBinaryStreamer().WriteHierarchicalDataObject(stream, tree);
      tree.Children.RemoveAt(0);
      stream.Position = 0;
      IHierarchicalDataObjectModify back = (IHierarchicalDataObjectModify) new BinaryToDataObjectStreamer().ReadHierarchicalDataObject(stream);
      AssertSameTree(tree, back);

      // A persistent tree with a hierarchical, not persistent, child.
      back.AddChild(Node("SERIES"));
      tree.AddChild(Node("SERIES"));
      stream = new MemoryStream();
      // The tree read back is persistent, so it can be written by the persistent writer even with
      // a plain hierarchical child added.
      new DataObjectToBinaryStreamer().WritePersistentDataObject(stream, (IPersistentDataObject) back);
      stream.Position = 0;
      AssertSameTree(tree, (IHierarchicalDataObject) new BinaryToDataObjectStreamer().ReadPersistentDataObject(stream));
    }

    [Fact]
    public void XmlStreamersRoundTripOneByte()
    {
      IDataObject obj = DataObjectTests.Sample();
      obj.SetByte(0x00111005, VR.Byte, -1, new byte[] { 42 });
      StringWriter writer = new StringWriter();
      new DataObjectToXMLStreamer().WriteDataObject(writer, obj);
      Assert.Equal(new byte[] { 42 }, new XMLToDataObjectStreamer().ReadDataObject(new StringReader(writer.ToString())).GetByte(0x00111005));
    }

    [Fact]
    public void BinaryReaderRejectsAnotherVersion()
    {
      MemoryStream stream = new MemoryStream();
      new DataObjectToBinaryStreamer().WriteDataObject(stream, DataObjectTests.Sample());
      byte[] bytes = stream.ToArray();
      // The first byte is overwritten with a different value, and the reader must throw
      // `FailException`.
      bytes[0] = 2;
      Assert.Throws<FailException>(() => new BinaryToDataObjectStreamer().ReadDataObject(new MemoryStream(bytes)));
    }

    [Fact]
    public void XmlStreamersRoundTripATree()
    {
      IHierarchicalDataObjectModify tree = Tree();
      StringWriter writer = new StringWriter();
      DataObjectToXMLStreamer xml = new DataObjectToXMLStreamer();
      // With bulk values turned on, the bulk data goes out with the tree's XML.
      xml.WriteBulkValues(true);
      xml.WriteHierarchicalDataObject(writer, tree);
      // A second write reads the bulk from its start again.
      StringWriter again = new StringWriter();
      xml.WriteHierarchicalDataObject(again, tree);
      // Two writes from the same streamer give identical text.
      Assert.Equal(writer.ToString(), again.ToString());
      IHierarchicalDataObject back = new XMLToDataObjectStreamer().ReadHierarchicalDataObject(new StringReader(writer.ToString()));
      AssertSameTree(tree, back);
      Assert.Equal(new byte[] { 1, 2, 3, 4 }, Bytes(back));
    }

    [Fact]
    public void XmlBulkSideFileTakesAFreeNameWhenAllMillisecondNamesExist()
    {
      string dir = Directory.CreateTempSubdirectory().FullName;
      try
      {
        string prefix = Path.Combine(dir, "out");
        // Fills the names ending .0 through .999, so every millisecond-based name is already
        // taken.
        for (int ms = 0; ms < 1000; ms++) File.Create(prefix + ".bulk." + ms).Dispose();
        DataObjectToXMLStreamer xml = new DataObjectToXMLStreamer { BulkDataPrefix = prefix };
        xml.WriteBulkValues(true);
        // Run on a task with a 10 s limit, so a name search that never ends fails the test instead
        // of hanging it.
        Assert.True(System.Threading.Tasks.Task.Run(() => xml.WriteHierarchicalDataObject(new StringWriter(), Tree())).Wait(10000));
        // The bulk goes to the first free name, ending in .1000.
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, File.ReadAllBytes(prefix + ".bulk.1000"));
      }
      finally
      {
        Directory.Delete(dir, true);
      }
    }

    [Fact]
    public void XmlPersistentObjectNeedsRoid()
    {
      string xml = "<PersistentDataObject ObjectType=\"STUDY\"></PersistentDataObject>";
      Assert.Throws<FailException>(() => new XMLToDataObjectStreamer().ReadPersistentDataObject(new StringReader(xml)));
      // The same element with a ROID attribute added reads back with that ROID.
      IPersistentDataObject study = new XMLToDataObjectStreamer().ReadPersistentDataObject(new StringReader(xml.Replace("STUDY\"", "STUDY\" ROID=\"r1\"")));
      Assert.Equal("r1", study.ROID);
    }

    [Fact]
    public void TextStreamerWritesEachAttribute()
    {
      StringWriter writer = new StringWriter();
      new DataObjectToTextStreamer().WriteHierarchicalDataObject(writer, Tree());
      string text = writer.ToString();
      Assert.StartsWith("PATIENT HierarchicalDataObject {", text);
      // Fragments the output must hold: quoted strings, numbers, a nested object, the bulk data's
      // size and the nested IMAGE node.
      foreach (string expected in new[] { "0x00100010  {\"Doe^John\"}", "0x00111001  { 512 }", "-2.25", "\"MR\"",
        "0x00081115  {", "CODE DataObject {", "0x00080100  {\"T-04000\"}", "(size 4 bytes)", "IMAGE HierarchicalDataObject {" })
      {
        Assert.Contains(expected, text);
      }
    }

    private static byte[] Bytes(IDataObject obj)
    {
      // The first bulk value at this tag; `Size` sets the buffer's length before `GetBulk` fills
      // it.
      IBulkDataAccess bulk = (IBulkDataAccess) obj.GetBulkData(0x7FE00010)[0];
      byte[] bytes = new byte[bulk.Size];
      bulk.GetBulk(bytes.Length, ref bytes);
      return bytes;
    }
  }
}
