/*
 * Each test works on an in-memory repository. Connect builds one from a fresh definition and opens
 * a connection. Store creates an object of a given type, sets tag values on it and files it under
 * a parent. The main test builds a Patient, Study, Series and two Images, then checks the
 * generated ROIDs, lookup by ROID, children lists and cascading delete. It also checks the errors
 * for a missing object, a second store of the same object, deleting the root and use after close.
 * ConfiguredRepositoryById goes through the repository factory by id instead.
 */
using System;
using System.Collections;
using Xunit;
using Zentevik.EvvaVex.Private.Base.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Base.Repository.InMemory;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository;

namespace Zentevik.EvvaVex.Tests
{
  public class RepositoryTests
  {
    internal const uint PatientName = 0x00100010;
    internal const uint Rows = 0x00280010;

    /// <summary>A connection to an in-memory repository of its own (a store no other test shares).</summary>
    internal static IDataRepositoryConnection Connect()
    {
      DataObject definition = new DataObject();
      definition.Init("RepositoryDefinition");
      // A fresh GUID in the definition's only value makes each call's repository distinct, as the
      // summary above requires.
      definition.SetString(0x30011059, VR.String, VR.NONE, new[] { "test-" + Guid.NewGuid().ToString("N") });
      IDataRepository repository = new InMemoryDataRepository();
      repository.Init(definition);
      return repository.ConnectToRepository();
    }

    internal static IPersistentDataObject Store(IDataRepositoryConnection connection, IPersistentDataObject parent, string type, params object[] tagValues)
    {
      IDataObject dataObject = ((IDataObjectFactory)connection).CreateDataObject(type);
      // tagValues alternates tag and value, so an odd count fails with IndexOutOfRangeException at
      // tagValues[i + 1]; each tag must be a boxed uint, as PatientName is.
      for (int i = 0; i < tagValues.Length; i += 2)
      {
        if (tagValues[i + 1] is string)
        {
          dataObject.SetString((uint)tagValues[i], VR.String, VR.NONE, new[] { (string)tagValues[i + 1] });
        }
        else
        {
          // Non-string values must be boxed ints: unboxing a boxed ushort as int throws
          // InvalidCastException, and the narrowing keeps the low 16 bits, so 70000 is stored as
          // 4464.
          dataObject.SetUInt16((uint)tagValues[i], VR.UInt16, VR.NONE, new[] { (ushort)(int)tagValues[i + 1] });
        }
      }
      IPersistentDataObject stored;
      ((IDataStore)connection).StoreObject(dataObject, parent, out stored);
      return stored;
    }

    [Fact]
    public void ConfiguredRepositoryById()
    {
      IDataRepository repository = Factory.DataRepositoryFactory.CreateDataRepository("InMemory");
      Assert.IsType<InMemoryDataRepository>(repository);
      IDataRepositoryConnection connection = repository.ConnectToRepository();
      Assert.Equal("Root", connection.Root.Type);
      connection.CloseRepositoryConnection();

      // An id the factory does not know is refused with a FailException whose message says
      // "non-configured".
      FailException e = Assert.Throws<FailException>(() => Factory.DataRepositoryFactory.CreateDataRepository("NoSuchRepository"));
      Assert.Contains("non-configured", e.Message);
    }

    [Fact]
    public void InMemoryTreeStoreAccessDelete()
    {
      IDataRepositoryConnection connection = Connect();
      IPersistentDataObject root = (IPersistentDataObject)connection.Root;
      IPersistentDataObject patient = Store(connection, root, "Patient", PatientName, "Doe^John");
      IPersistentDataObject study = Store(connection, patient, "Study");
      IPersistentDataObject series = Store(connection, study, "Series");
      IDataObject image1 = ((IDataObjectFactory)connection).CreateDataObject("Image");
      IDataObject image2 = ((IDataObjectFactory)connection).CreateDataObject("Image");
      IList images;
      ((IDataStore)connection).StoreObjects(new[] { image1, image2 }, series, out images);

      // ROIDs are expected as the upper-case type plus a five-digit count from 1 per type, so the
      // two images stored together get 00001 and 00002 in array order.
      Assert.Equal("PATIENT_00001", patient.ROID);
      Assert.Equal(new[] { "IMAGE_00001", "IMAGE_00002" }, new[] { ((IPersistentDataObject)images[0]).ROID, ((IPersistentDataObject)images[1]).ROID });
      IDataAccess access = (IDataAccess)connection;
      Assert.Same(patient, access.AccessObject("PATIENT_00001"));
      Assert.Equal("Doe^John", DAIUtil.GetStringValue(access.AccessObject("PATIENT_00001"), PatientName));
      Assert.Equal(2, series.Children.Count);
      // An unknown ROID such as NOPE_00001 is passed over rather than thrown on, so three ROIDs
      // yield two objects.
      Assert.Equal(2, access.AccessObjects(new[] { "SERIES_00001", "NOPE_00001", "IMAGE_00002" }).Count);
      Assert.Throws<NotPresentException>(() => access.AccessObject("PATIENT_00002"));
      // Storing an object that is already persistent is refused; StoreAgain wraps the
      // out-parameter call so it can run inside the lambda.
      Assert.Throws<ArgumentException>(() => StoreAgain(connection, patient, root));

      ((IDataDelete)connection).DeleteObject(study);
      // Deleting the study empties the patient's children and also removes the images below it, so
      // a second delete finds nothing and the protected root cannot be deleted.
      Assert.Empty(patient.Children);
      Assert.Throws<NotPresentException>(() => access.AccessObject("IMAGE_00002"));
      Assert.Throws<NotPresentException>(() => ((IDataDelete)connection).DeleteObject(study));
      Assert.Throws<InProtectedException>(() => ((IDataDelete)connection).DeleteObject(root));

      connection.CloseRepositoryConnection();
      // After close, even reading Root throws NoConnectionException.
      Assert.Throws<NoConnectionException>(() => connection.Root);
    }

    private static string StoreAgain(IDataRepositoryConnection connection, IPersistentDataObject stored, IPersistentDataObject parent)
    {
      IPersistentDataObject again;
      ((IDataStore)connection).StoreObject(stored, parent, out again);
      return again.ROID;
    }
  }
}
