/*
 * Runs the shipped "File" repository end to end in a temporary directory. Each test lays down a
 * root-only repository file in binary .apf or XML form. Open then points the shared "File"
 * definition at that directory and file, and the test stores patients and studies, saves, reopens
 * and queries. Further tests check admin figures taken from the file system and recovery from a
 * corrupt file through its backup. xUnit builds a new instance for each test, so each test gets
 * its own directory from the field initializer and Dispose deletes it. Store and PatientName come
 * from RepositoryTests through the using static directive.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using Zentevik.EvvaVex.Private.Base.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels;
using Zentevik.EvvaVex.Private.Base.FileRepository;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Query;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Streamer;
using static Zentevik.EvvaVex.Tests.RepositoryTests;

namespace Zentevik.EvvaVex.Tests
{
  public class FileRepositoryTests : IDisposable
  {
    /// <summary>
    /// Tags of settings in the repository definition; PatientId is one of the patient attributes
    /// that StorePatient must supply.
    /// </summary>
    private const uint HomeDirectory = 0x30011024;
    private const uint FileName = 0x30015006;
    private const uint RestoreOnFailure = 0x300114D6;
    private const uint PatientId = 0x00100020;

    private readonly string dir = Directory.CreateTempSubdirectory("FileRepositoryTests").FullName;

    public void Dispose()
    {
      // Recursive delete, because saves leave .bak and .corrupt files beside the repository file.
      Directory.Delete(dir, true);
    }

    /// <summary>
    /// Lays the home out with a repository file holding only the root: the shipped data.apf, or for
    /// the XML form one written through the XML streamer.
    /// </summary>
    private void WriteRootFile(string file)
    {
      // A name ending in .apf takes the shipped binary file; any other name gets XML written
      // through the XML_STREAMER broker.
      if (file.EndsWith(".apf"))
      {
        File.Copy(Path.Combine(AppContext.BaseDirectory, "data.apf"), Path.Combine(dir, file));
        return;
      }
      // The root is typed from the file data dictionary and given ROID "Root" before it is
      // streamed out.
      IDataObject root = DataItemsFactoryUtil.CreateDataObject("Root", DataDictionaryFactory.CreateDataDictionary(null, "FileDataDictionaryIndex.apf"), null);
      ((IPersistentDataObjectInit)root).ROID = "Root";
      using (FileStream output = File.Create(Path.Combine(dir, file)))
      {
        ((IDataObjectOutputStream)Broker.GetBroker("XML_STREAMER").CreateInstance("IDataObjectOutputStream")).WritePersistentDataObject(output, (IPersistentDataObject)root);
      }
    }

    /// <summary>
    /// The shipped "File" repository made by DataRepositoryFactory, with the definition pointed at
    /// this test's directory, the file and the restore setting (put back afterwards).
    /// </summary>
    private IDataRepositoryConnection Open(string file, ushort restore = 1)
    {
      // The definition is one shared object, so the edits and the connection are made under a lock
      // on the type, which keeps parallel opens apart.
      lock (typeof(FileRepositoryTests))
      {
        IDataObject definition = Factory.ConfigurationAccessLayer.GetRepositoryDefinition("File");
        // The old home is kept so that the finally block can put it back.
        string[] home = definition.GetString(HomeDirectory);
        try
        {
          definition.SetString(HomeDirectory, VR.String, VR.NONE, new[] { dir });
          definition.SetString(FileName, VR.String, VR.NONE, new[] { file });
          definition.SetUInt16(RestoreOnFailure, VR.UInt16, VR.NONE, new[] { restore });
          IDataRepository repository = Factory.DataRepositoryFactory.CreateDataRepository("File");
          Assert.IsType<FileDataRepository>(repository);
          // The connection is made before the finally block undoes the edits, so the repository
          // has to read the settings by this point.
          return repository.ConnectToRepository();
        }
        finally
        {
          definition.SetString(HomeDirectory, VR.String, VR.NONE, home);
          // FileName and RestoreOnFailure are removed rather than reset, so the definition holds
          // neither after an Open.
          definition.RemoveTag(FileName);
          definition.RemoveTag(RestoreOnFailure);
        }
      }
    }

    /// <summary>A patient with its mandatory attributes (the file repository verifies them).</summary>
    private static IPersistentDataObject StorePatient(IDataRepositoryConnection connection, string name, string id)
    {
      // The trailing arguments pair each tag with its value: name, ID, birth date and sex.
      return Store(connection, (IPersistentDataObject)connection.Root, "Patient", PatientName, name, PatientId, id, 0x00100030u, "19700101", 0x00100040u, "M");
    }

    [Theory]
    [InlineData("data.apf")]
    [InlineData("data.xml")]
    public void StoreSaveAndReadBack(string file)
    {
      WriteRootFile(file);
      IDataRepositoryConnection connection = Open(file);
      IPersistentDataObject doe = StorePatient(connection, "Doe^John", "1");
      StorePatient(connection, "Roe^Jane", "2");
      IPersistentDataObject study = Store(connection, doe, "Study", 0x0020000Du, "1.2.3", 0x00200010u, "S1", 0x00080020u, "20240101", 0x00080030u, "120000");
      ((ISaveCache)connection).SaveCache();

      // A save leaves the repository file plus a .bak beside it. The names are sorted so the
      // comparison does not depend on directory order.
      Assert.Equal(new[] { file, file + ".bak" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n));
      IDataRepositoryConnection reopened = Open(file);
      // Both patients come back under the root after a reload from disk.
      Assert.Equal(2, reopened.Root.Children.Count);
      IPersistentDataObject doeRead = ((IDataAccess)reopened).AccessObject(doe.ROID);
      Assert.Equal("Doe^John", doeRead.GetString(PatientName)[0]);
      Assert.Equal(study.ROID, ((IPersistentDataObject)doeRead.Children[0]).ROID);
      Assert.Equal("1.2.3", ((IDataObject)doeRead.Children[0]).GetString(0x0020000D)[0]);

      IDataQuery query = ((IDataQueryItemsFactory)reopened).CreateDataQuery();
      query.ObjectType = "Patient";
      // Only the first patient's name starts with "D", so exactly one ROID should match.
      query.Expression = ((IGetDataQueryExpressionFactory)reopened).DataQueryExpressionFactory.Matches(PatientName, "D*");
      IList matches = ((IDataQueryEvaluate)reopened).Evaluate(query);
      Assert.Equal(new[] { doe.ROID }, matches.Cast<IPersistentDataObject>().Select(p => p.ROID));
    }

    [Fact]
    public void AdjacentObjectsOfUnknownTypeAreDroppedOnLoad()
    {
      WriteRootFile("data.xml");
      IDataRepositoryConnection connection = Open("data.xml");
      StorePatient(connection, "Doe^John", "1");
      StorePatient(connection, "Roe^Jane", "2");
      StorePatient(connection, "Poe^Ann", "3");
      ((ISaveCache)connection).SaveCache();
      string file = Path.Combine(dir, "data.xml");
      // Regex.Replace with count 2 renames only the first two patient elements to an unknown type.
      // On reload those two are dropped and the third remains.
      File.WriteAllText(file, new Regex("ObjectType=\"Patient\"").Replace(File.ReadAllText(file), "ObjectType=\"Gadget\"", 2));

      IDataRepositoryConnection reopened = Open("data.xml");
      Assert.Equal("Poe^Ann", ((IDataObject)reopened.Root.Children.Cast<object>().Single()).GetString(PatientName)[0]);
    }

    [Fact]
    public void AdminFiguresFromTheFileSystem()
    {
      WriteRootFile("data.apf");
      IDataRepositoryAdmin admin = (IDataRepositoryAdmin)Open("data.apf");
      DriveInfo drive = new DriveInfo(dir);
      Assert.Equal(drive.TotalSize, admin.AdminCapacity);
      // AdminFree is a percentage of the drive's total size, checked within one point of the
      // drive's own figure.
      Assert.InRange(admin.AdminFree, 100F * drive.AvailableFreeSpace / drive.TotalSize - 1, 100F * drive.AvailableFreeSpace / drive.TotalSize + 1);
      // A file repository reports no bulk capacity.
      Assert.Equal(0L, admin.BulkCapacity);
      // The home's device cannot be dismounted, so ejecting it fails.
      Assert.Throws<IOException>(() => FileDeviceAccessor.EjectDevice(dir));
    }

    [Fact]
    public void CorruptFileRestoredFromBackupWhenAsked()
    {
      WriteRootFile("data.xml");
      IDataRepositoryConnection connection = Open("data.xml");
      StorePatient(connection, "Doe^John", "1");
      ((ISaveCache)connection).SaveCache();
      StorePatient(connection, "Roe^Jane", "2");
      ((ISaveCache)connection).SaveCache();
      // Overwrites the saved file with truncated XML that cannot be parsed.
      File.WriteAllText(Path.Combine(dir, "data.xml"), "<Array><HierarchicalDataObject");

      // With restore set to 0 the open fails, and the backup is left in place.
      Assert.Throws<FailException>(() => Open("data.xml", 0));
      Assert.True(File.Exists(Path.Combine(dir, "data.xml.bak")));
      // The backup is the file as the first save left it.
      IDataRepositoryConnection restored = Open("data.xml");
      Assert.Equal("Doe^John", ((IDataObject)restored.Root.Children.Cast<object>().Single()).GetString(PatientName)[0]);
      Assert.True(File.Exists(Path.Combine(dir, "data.xml.corrupt")));
    }
  }
}
