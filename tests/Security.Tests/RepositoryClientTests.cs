/*
 * Exercises the repository client against the configured in-memory repository and, once, a file
 * repository in a temporary directory. `Open` and `Store` build Patient, Study, Series and Image
 * trees, and the assertions follow the stored objects through the client's cache: keys, levels,
 * clears, deletes, queries, pulls, size estimates and status-tag annotation. Several private
 * classes stand in for a repository, connections and data objects. They let the tests drive
 * object-type and child events by hand, and they check that the client hooks and unhooks those
 * events. Most tests open their own client and close it at their end.
 */
using System.Collections;
using Xunit;
using Zentevik.EvvaVex.Private.Base.Repository.Client;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository;
using Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Tests
{
  public class RepositoryClientTests
  {
    /// <summary>
    /// Looks up the "InMemory" definition through the factory and casts to the concrete
    /// `RepositoryClient`, so tests can reach `RepositoryCache`, `PullClient` and the other
    /// members; a failed open stops the test here rather than at a later, less clear assertion.
    /// </summary>
    private static RepositoryClient Open()
    {
      RepositoryClient client = (RepositoryClient) new RepositoryClientFactory().GetRepositoryClient("InMemory");
      Assert.True(client.Open());
      return client;
    }

    /// <summary>
    /// Creates an object of the given type with one string attribute at `tag` and stores it under
    /// `parent`; the `stored` it returns is the client's cached object, so callers may cast it to
    /// `IStorableObject`.
    /// </summary>
    private static IPersistentDataObject Store(RepositoryClient client, string type, IPersistentDataObject parent, uint tag, string value)
    {
      IDataObject dataObject = client.CreateDataObject(type);
      // The connection takes its own objects as parents: a cached object gives its original.
      if (parent is IStorableObject) parent = (IPersistentDataObject) ((IStorableObject) parent).OriginalDataObject;
      ((IHierarchicalDataObjectModify) dataObject).SetString(tag, VR.String, -1, new[] { value });
      IPersistentDataObject stored;
      client.StoreObject(dataObject, parent, out stored);
      return stored;
    }

    [Fact]
    public void OpensTheConfiguredInMemoryRepositoryAndNavigatesThroughTheCache()
    {
      RepositoryClient client = Open();
      // `client.Root` is not an `IStorableObject`, so `Store` passes it on unchanged as the
      // parent.
      IPersistentDataObject patient = Store(client, "Patient", (IPersistentDataObject) client.Root, 0x00100020, "P1");
      IPersistentDataObject study = Store(client, "Study", patient, 0x0020000D, "1.2");
      IPersistentDataObject series = Store(client, "Series", study, 0x0020000E, "1.2.1");

      IStorableObject root = client.RepositoryCache.RootObject;
      IStorableObject cachedPatient = client.AccessStorableObjectForROID(patient.ROID);
      // The cache keeps one object per stored object: lookup by ROID and lookup by key give the
      // same instance.
      Assert.Same(cachedPatient, client.AccessStorableObject(cachedPatient.Key));
      Assert.Equal("P1", DAI(cachedPatient, 0x00100020));
      // `ChildKeys` is a non-generic `IList`; the `Cast` extension at the end of this file turns
      // it into `IEnumerable<object>` for `Assert.Contains`.
      Assert.Contains(cachedPatient.Key, root.ChildKeys.Cast());
      // The patient has exactly one study, so its first child key is that study's.
      IStorableObjectKey studyKey = (IStorableObjectKey) cachedPatient.ChildKeys[0];
      Assert.Equal("Study", studyKey.ObjectType);
      // Keys link both ways: the study's parent key resolves to the same cached patient instance.
      Assert.Same(cachedPatient, studyKey.StorableObject.ParentKey.StorableObject);
      // A synchronize against the repository leaves one child key, so it does not add a second key
      // for the study already known.
      client.Synchronize(cachedPatient);
      Assert.Equal(1, cachedPatient.NumberOfChildKeys);

      // Each cached object's level comes from its type; a clear keeps the levels down to the one given.
      Assert.Equal(ObjectTypeLevel.Patient, cachedPatient.ObjectTypeLevel);
      // This cast works only because `Store` hands back the cache's object and not the
      // connection's.
      Assert.Equal(ObjectTypeLevel.Study, ((IStorableObject) study).ObjectTypeLevel);
      Assert.Equal(ObjectTypeLevel.Series, ((IStorableObject) series).ObjectTypeLevel);
      // With Patient as the level, the patient stays cached and the study below it is dropped, as
      // the next two lines check.
      client.RepositoryCache.Clear(null, ObjectTypeLevel.Patient);
      Assert.Same(cachedPatient, client.RepositoryCache.GetCachedStorableObject(patient.ROID));
      Assert.Null(client.RepositoryCache.GetCachedStorableObject(study.ROID));
      client.Close();
    }

    [Fact]
    public void OpensTheConfiguredFileRepositoryByIdInATemporaryDirectory()
    {
      // A fresh subdirectory for each run, deleted in the outer `finally` even if the test fails.
      string dir = System.IO.Directory.CreateTempSubdirectory("RepositoryClientTests").FullName;
      try
      {
        // The home laid out as the README says: the shipped root-only repository file.
        System.IO.File.Copy(System.IO.Path.Combine(System.AppContext.BaseDirectory, "data.apf"), System.IO.Path.Combine(dir, "data.apf"));
        // Declared outside the lock because the client is used after the definition has been
        // restored.
        RepositoryClient client;
        // The shipped "File" definition, pointed at the temporary directory while the client opens.
        lock (typeof(FileRepositoryTests))
        {
          // The definition object is changed in place, so the lock keeps out any other code that
          // takes the same lock, and the `finally` below puts the home back.
          IDataObject definition = Private.Base.Utilities.Brokering.Factory.ConfigurationAccessLayer.GetRepositoryDefinition("File");
          // Keeps the configured home value so it can be restored once the client has opened.
          string[] home = definition.GetString(0x30011024);
          try
          {
            definition.SetString(0x30011024, VR.String, VR.NONE, new[] { dir });
            client = (RepositoryClient) new RepositoryClientFactory().GetRepositoryClient("File");
            System.Exception error;
            // The exception from a failed open becomes the assertion's message.
            Assert.True(client.Open(out error), error?.ToString());
          }
          finally
          {
            // Restored whether or not the open succeeded, so later lookups of "File" see the
            // shipped home again.
            definition.SetString(0x30011024, VR.String, VR.NONE, home);
          }
        }
        IDataObject patient = client.CreateDataObject("Patient");
        IHierarchicalDataObjectModify modify = (IHierarchicalDataObjectModify) patient;
        modify.SetString(0x00100010, VR.String, -1, new[] { "Doe^John" });
        modify.SetString(0x00100020, VR.String, -1, new[] { "F1" });
        modify.SetString(0x00100030, VR.String, -1, new[] { "19700101" });
        modify.SetString(0x00100040, VR.String, -1, new[] { "M" });
        IPersistentDataObject stored;
        // As in `Store`, the parent is the connection's own root, which is the cache root's
        // `OriginalDataObject`.
        client.StoreObject(patient, (IPersistentDataObject) client.RepositoryCache.RootObject.OriginalDataObject, out stored);

        IStorableObject cached = client.AccessStorableObjectForROID(stored.ROID);
        // The object `StoreObject` gives back is the very instance the cache holds for that ROID.
        Assert.Same(stored, cached);
        // The new patient shows among the root's child keys only after the root is synchronized.
        client.Synchronize(client.RepositoryCache.RootObject);
        Assert.Contains(cached.Key, client.RepositoryCache.RootObject.ChildKeys.Cast());
        client.Close();
      }
      finally
      {
        System.IO.Directory.Delete(dir, true);
      }
    }

    [Fact]
    public void StoresAndDeletesThroughTheClientWithTheCacheInStep()
    {
      RepositoryClient client = Open();
      IPersistentDataObject patient = Store(client, "Patient", (IPersistentDataObject) client.Root, 0x00100020, "P2");
      IStorableObject root = client.RepositoryCache.RootObject;
      // The count is taken after the store, so the delete must bring it down by exactly one.
      int before = root.NumberOfChildKeys;
      Assert.IsAssignableFrom<IStorableObject>(patient);

      // The delete takes the connection's object, so the cached patient is unwrapped to its
      // original first.
      client.DeleteObject((IPersistentDataObject) ((IStorableObject) patient).OriginalDataObject);
      // The cache drops the deleted object as well as the root's key to it.
      Assert.Null(client.RepositoryCache.GetCachedStorableObject(patient.ROID));
      Assert.Equal(before - 1, root.NumberOfChildKeys);
      client.Close();
    }

    [Fact]
    public void StoreCreateBuildsATreeInMemoryAndStoresIt()
    {
      RepositoryClient client = Open();
      // `CreateAndStore` builds objects in memory and links them before they are stored.
      IRepositoryStoreCreate create = client.CreateAndStore;
      IDataObject patient = create.CreateDataObject("Patient");
      ((IHierarchicalDataObjectModify) patient).SetString(0x00100020, VR.String, -1, new[] { "P3" });
      Assert.True(create.LinkChildToParent(client.Root, patient));
      IPersistentDataObject storedPatient;
      // `storedPatient` then serves as the parent of the study; it is passed as returned, without
      // unwrapping.
      create.StoreObject(patient, (IPersistentDataObject) client.Root, out storedPatient);

      IDataObject study = create.CreateDataObject("Study");
      ((IHierarchicalDataObjectModify) study).SetString(0x0020000D, VR.String, -1, new[] { "3.1" });
      Assert.True(create.LinkChildToParent(storedPatient, study));
      Assert.Same(storedPatient, ((IHierarchicalDataObject) study).Parent);
      IPersistentDataObject storedStudy;
      create.StoreObject(study, storedPatient, out storedStudy);

      IStorableObject cached = client.AccessStorableObjectForROID(storedPatient.ROID);
      Assert.Equal("P3", DAI(cached, 0x00100020));
      // The cached patient's first child key resolves to the study stored through `create`, the
      // same instance the ROID lookup gives.
      IStorableObject cachedStudy = ((IStorableObjectKey) cached.ChildKeys[0]).StorableObject;
      Assert.Same(client.AccessStorableObjectForROID(storedStudy.ROID), cachedStudy);
      Assert.Equal("3.1", DAI(cachedStudy, 0x0020000D));
      client.Close();
    }

    [Fact]
    public void EstimatesAnImageByItsPixelsAndOtherObjectsByTheHeader()
    {
      RepositoryClient client = Open();
      IPersistentDataObject patient = Store(client, "Patient", (IPersistentDataObject) client.Root, 0x00100020, "SIZE");
      // Study and series are stored in one expression, the study as the series' parent.
      IPersistentDataObject series = Store(client, "Series", Store(client, "Study", patient, 0x0020000D, "7.1"), 0x0020000E, "7.1.1");
      // Rows 4, columns 3: 24 bytes of pixels besides the 4096-byte header.
      IPersistentDataObject stored = StoreImage(client, series, 4, 3);

      // Worked through: 4 rows x 3 columns x 2 bytes (16 bits) = 24, plus 4096 for the header =
      // 4120.
      Assert.Equal(4096 + 24, client.AccessStorableObjectForROID(stored.ROID).EstimatedSize);
      // An object with no pixel attributes is estimated at the header size alone.
      Assert.Equal(4096, ((IStorableObject) patient).EstimatedSize);

      // A pull of two images of 30000 x 30000 pixels, 1.8 GB each, adds up past 2 GB.
      IPersistentDataObject big = Store(client, "Series", (IPersistentDataObject) ((IStorableObject) series).Parent, 0x0020000E, "7.1.2");
      // `SizeEstimationEnabled` is only on the concrete `PullClient`, so the interface is cast.
      PullClient pull = (PullClient) client.PullClient;
      pull.SizeEstimationEnabled = true;
      // Each image is 30000 x 30000 x 2 = 1,800,000,000 bytes; two of them with headers come to
      // 3,600,008,192, past the range of an `int`.
      pull.InitializePull(new[] { StoreImage(client, big, 30000, 30000).ROID, StoreImage(client, big, 30000, 30000).ROID }, false, new PassOnSettings { ProcessImages = true });
      // The `L` suffix makes the product `long`, so the expected value itself does not overflow.
      Assert.Equal(2 * (1800000000L + 4096), pull.EstimatedTotalPullSize);
      pull.Close();
      client.Close();
    }

    // An image of rows x columns pixels, 16 bits allocated, 1 sample.
    private static IPersistentDataObject StoreImage(RepositoryClient client, IPersistentDataObject series, ushort rows, ushort columns)
    {
      IDataObject image = client.CreateDataObject("Image");
      // `tags` and `values` are paired by index, so the two arrays must stay the same length and
      // in the same order.
      uint[] tags = { 0x00280010, 0x00280011, 0x00280100, 0x00280002 };
      ushort[] values = { rows, columns, 16, 1 };
      for (int i = 0; i < tags.Length; i++) image.SetUInt16(tags[i], VR.UInt16, VR.NONE, new[] { values[i] });
      IPersistentDataObject stored;
      // `series` must be a cached object (an `IStorableObject`); the image is stored under its
      // original.
      client.StoreObject(image, (IPersistentDataObject) ((IStorableObject) series).OriginalDataObject, out stored);
      return stored;
    }

    [Fact]
    public void DescendantTypesAreTheChildTypesDownToTheLeaves()
    {
      RepositoryClient client = Open();
      var dictionary = (RepositoryDictionary) client.RepositoryDictionary;
      // The dictionary returns a non-generic collection; it is turned into a `List<string>` for
      // the count and the `Contains` checks.
      var study = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<string>(dictionary.GetDescendantObjectTypes("Study")));
      // Series, the kinds of object under a series (Image, MFImage, VolumeSet, ...) and theirs (Frame, VolumeDefinition).
      Assert.Equal(12, study.Count);
      Assert.Contains("Series", study);
      Assert.Contains("Frame", study);
      Assert.Contains("VolumeDefinition", study);
      client.Close();
    }

    /// <summary>A query for the patient with the given id, built through the client that will evaluate it.</summary>
    private static Public.Interfaces.DataAccess.Query.IDataQuery PatientQuery(RepositoryClient evaluating, RepositoryClient values, string patientId)
    {
      // The value object comes from `values` and the query from `evaluating`, which lets a test
      // mix a value made by one client with a query run by another.
      IString id = (IString) values.CreateDataAttributeValue(VR.String, 0x00100020, "Patient");
      id.Value = patientId;
      Public.Interfaces.DataAccess.Query.IDataQuery query = evaluating.CreateDataQuery();
      query.ObjectType = "Patient";
      // The expression matches patients whose attribute at the same tag equals `id`.
      query.Expression = evaluating.GetDataQueryExpressionFactory().Equals(0x00100020, id);
      return query;
    }

    [Fact]
    public void QueriesThroughTheClientGiveCachedObjects()
    {
      RepositoryClient client = Open();
      IPersistentDataObject patient = Store(client, "Patient", (IPersistentDataObject) client.Root, 0x00100020, "Q-1");
      // A second patient, so the single result proves the query filters.
      Store(client, "Patient", (IPersistentDataObject) client.Root, 0x00100020, "Q-2");

      IList result = client.Evaluate(PatientQuery(client, client, "Q-1"));
      // The synchronous result holds the cached object for the ROID, not the connection's object.
      Assert.Same(client.AccessStorableObjectForROID(patient.ROID), Assert.Single(result.Cast()));

      // The in-memory connection evaluates asynchronous queries itself and the client hands its
      // objects on as they are; over a connection that evaluates no queries, the client's own query
      // controller evaluates them on the client's cached objects.
      RepositoryClient accessOnly = (RepositoryClient) new RepositoryClientFactory().GetRepositoryClient(new EventingConnection(client.RepositoryConnection));
      // The query is built by `accessOnly`, while its value comes from `client`.
      accessOnly.StartEvaluate(PatientQuery(accessOnly, client, "Q-1"));
      IList partial;
      var found = new System.Collections.Generic.List<object>();
      // Each call waits up to 1000 ms and returns true once the query is done; any partial results
      // that came in the meantime are gathered.
      while (!accessOnly.GetTimedOutQueryResult(1000, out partial))
      {
        if (partial != null) found.AddRange(partial.Cast());
      }
      // The call that returns true can still carry a last batch, which is added here.
      if (partial != null) found.AddRange(partial.Cast());
      // The single result is `accessOnly`'s own cached object for the patient, not `client`'s.
      Assert.Same(accessOnly.AccessStorableObjectForROID(patient.ROID), Assert.Single(found));
      accessOnly.Close();
      client.Close();
    }

    [Fact]
    public void CloseUnhooksTheListenersFromTheRepositorysEvents()
    {
      // The repository gives out the connection of a freshly opened in-memory client.
      UpdatingRepository repository = new UpdatingRepository(Open().RepositoryConnection);
      // This client takes its repository from the test class instead of from a definition.
      RepositoryClient client = new OwnRepositoryClient(repository);
      Assert.True(client.Open());
      // Subscribing to the client's event is what hooks the client onto the repository's event.
      client.RepositoryUpdated += sender => { };
      Assert.True(repository.Hooked);
      client.Close();
      // Once closed, the repository has no subscribers left.
      Assert.False(repository.Hooked);
    }

    /// <summary>
    /// A repository whose `Hooked` tells whether anything has subscribed to its update event; it
    /// hands out the connection it was given and ignores initialization data.
    /// </summary>
    private sealed class UpdatingRepository : Public.Interfaces.DataAccess.Repository.IDataRepository, Private.Interfaces.DataAccess.Repository.Client.IRepositoryUpdatedEvent
    {
      private readonly Public.Interfaces.DataAccess.Repository.IDataRepositoryConnection connection;
      public UpdatingRepository(Public.Interfaces.DataAccess.Repository.IDataRepositoryConnection connection) { this.connection = connection; }
      public event Private.Interfaces.DataAccess.Repository.Client.RepositoryUpdatedEventHandler RepositoryUpdated;
      public bool Hooked { get { return RepositoryUpdated != null; } }
      public void Init(IDataObject initializationData) { }
      public Public.Interfaces.DataAccess.Repository.IDataRepositoryConnection ConnectToRepository() { return connection; }
    }

    private sealed class OwnRepositoryClient : RepositoryClient
    {
      private readonly Public.Interfaces.DataAccess.Repository.IDataRepository repository;
      /// <summary>
      /// The base gets a null definition; the override below supplies the repository.
      /// </summary>
      public OwnRepositoryClient(Public.Interfaces.DataAccess.Repository.IDataRepository repository) : base((IRepositoryDefinition) null) { this.repository = repository; }
      public override Public.Interfaces.DataAccess.Repository.IDataRepository DataRepository { get { return repository; } }
    }

    /// <summary>
    /// Transfer settings in which only `ProcessImages` varies; conversion, the processing task and
    /// ROID-order sensitivity are fixed off.
    /// </summary>
    private sealed class PassOnSettings : Private.Interfaces.Config.Setting.ITransferSettings
    {
      public bool ProcessImages;
      public bool MustProcessImages() { return ProcessImages; }
      public bool GetConvertToProcessedImage() { return false; }
      public Private.Interfaces.Config.Setting.ProcessingTask ProcessingTask { get { return Private.Interfaces.Config.Setting.ProcessingTask.None; } }
      public bool ROIDOrderSensitiveProcessing { get { return false; } }
      public bool SF2MFConversionRequired { get; set; }
    }

    [Fact]
    public void PullGivesTheSelectedLeavesWithTheirParentsInTreeOrder()
    {
      RepositoryClient client = Open();
      IPersistentDataObject patient = Store(client, "Patient", (IPersistentDataObject) client.Root, 0x00100020, "PULL");
      IPersistentDataObject study = Store(client, "Study", patient, 0x0020000D, "5.1");
      IPersistentDataObject series = Store(client, "Series", study, 0x0020000E, "5.1.1");
      // Three images in the first series, of which only two are selected below; the third must not
      // be pulled.
      IPersistentDataObject image1 = Store(client, "Image", series, 0x00080018, "5.1.1.1");
      IPersistentDataObject image2 = Store(client, "Image", series, 0x00080018, "5.1.1.2");
      Store(client, "Image", series, 0x00080018, "5.1.1.3");
      IPersistentDataObject image3 = Store(client, "Image", Store(client, "Series", study, 0x0020000E, "5.1.2"), 0x00080018, "5.1.2.1");

      Private.Interfaces.DataAccess.Repository.Client.IPullClient pull = client.PullClient;
      // Pulls image1 and image2; their ancestors come with them.
      pull.InitializePull(new[] { image1.ROID, image2.ROID }, false, new PassOnSettings());
      int parent = 0, control = 0;
      bool original = false;
      // A local function, so the `ref` arguments go through the captured `parent`, `control` and
      // `original`, and the asserts after it can read their final values.
      System.Collections.Generic.List<string> PullAll()
      {
        var pulled = new System.Collections.Generic.List<string>();
        IDataObject next;
        while ((next = pull.PullObject(ref parent, ref control, ref original)) != null)
        {
          pulled.Add(next.Type + ":" + parent + ":" + control);
          // Every pulled object comes back marked as original.
          Assert.True(original);
        }
        return pulled;
      }
      // Each object with the sequence number of its parent (the first pulled is 1) and its
      // transfer control (0 first, 1 next); the end gives null with parent -1 and control 2 (last).
      Assert.Equal(new[] { "Patient:0:0", "Study:1:1", "Series:2:1", "Image:3:1", "Image:3:1" }, PullAll());
      Assert.Equal(-1, parent);
      Assert.Equal(2, control);

      // On the image path the objects come through the processor, which counts the tree's
      // per-series leaves: 3 images of 2 series selected.
      pull = client.PullClient;
      pull.InitializePull(new[] { image1.ROID, image2.ROID, image3.ROID }, false, new PassOnSettings { ProcessImages = true });
      // Pulled objects are numbered Patient 1, Study 2, Series 3, Image 4, Image 5, Series 6,
      // Image 7, so image3's parent is 6 and the second series goes back to parent 2.
      Assert.Equal(new[] { "Patient:0:0", "Study:1:1", "Series:2:1", "Image:3:1", "Image:3:1", "Series:2:1", "Image:6:1" }, PullAll());
      // `NrOfLeaves` and `ProgressUnitCount` are on the concrete `PullClient`, so the interface is
      // cast.
      Assert.Equal(3, ((PullClient) pull).NrOfLeaves);
      Assert.Equal(3, ((PullClient) pull).ProgressUnitCount);
      pull.Close();
    }

    [Fact]
    public void StatusTagAnnotationFindsTheLevelAndWritesTheTag()
    {
      RepositoryClient client = Open();
      IPersistentDataObject patient = Store(client, "Patient", (IPersistentDataObject) client.Root, 0x00100020, "ANN");
      IPersistentDataObject study = Store(client, "Study", patient, 0x0020000D, "6.1");
      IPersistentDataObject series1 = Store(client, "Series", study, 0x0020000E, "6.1.1");
      IPersistentDataObject series2 = Store(client, "Series", study, 0x0020000E, "6.1.2");

      // The default search starts at Series and goes up: a series tag is found at Series, a
      // patient tag at Patient, an image tag not at all.
      Assert.Equal("Series", Private.Base.Repository.Performer.StatusTagAnnotater.GetAnnotationLevel(0x0020000E, client.RepositoryConnection, "InMemory"));
      Assert.Equal("Patient", Private.Base.Repository.Performer.StatusTagAnnotater.GetAnnotationLevel(0x00100020, client.RepositoryConnection, "InMemory"));
      Assert.Null(Private.Base.Repository.Performer.StatusTagAnnotater.GetAnnotationLevel(0x00080018, client.RepositoryConnection, "InMemory"));

      // The set mixes a cached object (`series1` as `Store` returned it) with a connection object;
      // the annotation accepts both.
      Private.Base.Utilities.Collections.Set set = new Private.Base.Utilities.Collections.Set();
      set.Add(series1);
      set.Add(((IStorableObject) series2).OriginalDataObject);
      Assert.True(Private.Base.Repository.Performer.StatusTagAnnotater.AnnotateSet(set, 0x00080060, "SENT"));
      // The tag is checked on the originals, which shows the value was written to the stored
      // objects.
      Assert.Equal("SENT", DAI(client.AccessStorableObjectForROID(series1.ROID).OriginalDataObject, 0x00080060));
      Assert.Equal("SENT", DAI(client.AccessStorableObjectForROID(series2.ROID).OriginalDataObject, 0x00080060));
      // An item that is no data object stops the annotation.
      set.Add("not a data object");
      Assert.False(Private.Base.Repository.Performer.StatusTagAnnotater.AnnotateSet(set, 0x00080060, "DONE"));
      client.Close();
    }

    /// <summary>A connection that gives another connection's objects, and object-type events raised by the test; it evaluates no queries.</summary>
    private sealed class EventingConnection : Public.Interfaces.DataAccess.Repository.IDataRepositoryConnection, Public.Interfaces.DataAccess.Repository.IDataAccess, Public.Interfaces.DataAccess.Repository.IDataRepositoryObjectTypeEvents
    {
      private readonly Public.Interfaces.DataAccess.Repository.IDataRepositoryConnection inner;
      /// <summary>
      /// Created handlers per object type, combined with delegate `+` and `-`.
      /// </summary>
      private readonly System.Collections.Generic.Dictionary<string, Public.Interfaces.DataAccess.Repository.DataRepositoryObjectTypeEventHandler> created = new System.Collections.Generic.Dictionary<string, Public.Interfaces.DataAccess.Repository.DataRepositoryObjectTypeEventHandler>();

      public EventingConnection(Public.Interfaces.DataAccess.Repository.IDataRepositoryConnection inner) { this.inner = inner; }
      public IHierarchicalDataObject Root { get { return inner.Root; } }
      public void CloseRepositoryConnection() { inner.CloseRepositoryConnection(); }
      public IPersistentDataObject AccessObject(string roid) { return ((Public.Interfaces.DataAccess.Repository.IDataAccess) inner).AccessObject(roid); }
      public IList AccessObjects(IList roids) { return ((Public.Interfaces.DataAccess.Repository.IDataAccess) inner).AccessObjects(roids); }
      /// <summary>
      /// `TryGetValue` leaves `h` null for an unknown type, and null plus a handler gives the
      /// handler alone.
      /// </summary>
      public void AddDataObjectTypeCreatedEventHandler(string type, Public.Interfaces.DataAccess.Repository.DataRepositoryObjectTypeEventHandler handler) { created.TryGetValue(type, out var h); created[type] = h + handler; }
      /// <summary>
      /// Removing the last handler stores null under that type; `RaiseCreated` then invokes
      /// nothing.
      /// </summary>
      public void RemoveDataObjectTypeCreatedEventHandler(string type, Public.Interfaces.DataAccess.Repository.DataRepositoryObjectTypeEventHandler handler) { created.TryGetValue(type, out var h); created[type] = h - handler; }
      public void AddDataObjectTypeUpdatedEventHandler(string type, Public.Interfaces.DataAccess.Repository.DataRepositoryObjectTypeEventHandler handler) { }
      public void RemoveDataObjectTypeUpdatedEventHandler(string type, Public.Interfaces.DataAccess.Repository.DataRepositoryObjectTypeEventHandler handler) { }
      public void AddDataObjectTypeDeletedEventHandler(string type, Public.Interfaces.DataAccess.Repository.DataRepositoryObjectTypeEventHandler handler) { }
      public void RemoveDataObjectTypeDeletedEventHandler(string type, Public.Interfaces.DataAccess.Repository.DataRepositoryObjectTypeEventHandler handler) { }
      /// <summary>
      /// Only the handlers added for `type` are called; other types' handlers are not.
      /// </summary>
      public void RaiseCreated(string type, string[] roids) { created.TryGetValue(type, out var h); h?.Invoke(type, roids); }
    }

    [Fact]
    public void SynchronizedClientForwardsObjectTypeEventsToTheHandlersOfThatType()
    {
      RepositoryClient plain = Open();
      var connection = new EventingConnection(plain.RepositoryConnection);
      ISynchronizedRepositoryClient client = new RepositoryClientFactory().GetSynchronizedRepositoryClient(connection);
      // True here because the connection implements the object-type events interface.
      Assert.True(client.EventingSupported);
      var seen = new System.Collections.Concurrent.BlockingCollection<string>();
      // Records whether the sender is the synchronized client, then the type and the ROIDs.
      RepositoryClientObjectTypeEventHandler handler = (sender, type, roids) => seen.Add((sender == client) + ":" + type + ":" + string.Join(",", roids));
      client.AddDataObjectTypeCreatedEventHandler("Patient", handler);

      // A Study event with only a Patient handler registered must not produce an entry, so the
      // first entry taken is the Patient one.
      connection.RaiseCreated("Study", new[] { "STUDY_1" });
      connection.RaiseCreated("Patient", new[] { "PATIENT_9" });
      string first;
      // Taken with a timeout, so the test waits up to 5 s for the event to come through.
      Assert.True(seen.TryTake(out first, 5000));
      Assert.Equal("True:Patient:PATIENT_9", first);

      client.RemoveDataObjectTypeCreatedEventHandler("Patient", handler);
      connection.RaiseCreated("Patient", new[] { "PATIENT_10" });
      // After the handler is removed, nothing arrives within 200 ms.
      Assert.False(seen.TryTake(out first, 200));
      plain.Close();
    }

    /// <summary>A stored object that tells when children are created or deleted under it, as a database's objects do.</summary>
    private sealed class ChildEventsObject : Private.Base.DataAccess.DataObject.PersistentDataObject, IDataChildrenEvents
    {
      public ChildEventsObject(string type, string roid, ChildEventsObject parent)
      {
        // The root is built with no parent and returns right after `Init`.
        Init(type, Private.Base.Utilities.DataAccess.DAIDictionaryUtil.PIIMDictionary, roid);
        if (parent == null) return;
        Parent = parent;
        // Adding the child to the parent's children lets `TreeConnection.Find` walk down to it.
        parent.AddChild(this);
      }
      public event DataChildrenEventHandler DataChildrenCreated;
      public event DataChildrenEventHandler DataChildrenDeleted;
      /// <summary>
      /// Updated subscriptions are ignored.
      /// </summary>
      public event DataChildrenEventHandler DataChildrenUpdated { add { } remove { } }
      /// <summary>
      /// The sender passed to handlers is this object's own ROID, and the single child ROID goes in
      /// the array.
      /// </summary>
      public void RaiseCreated(string childRoid) { DataChildrenCreated(ROID, new[] { childRoid }); }
      public void RaiseDeleted(string childRoid) { DataChildrenDeleted(ROID, new[] { childRoid }); }
    }

    /// <summary>A connection over a tree of such objects.</summary>
    private sealed class TreeConnection : Public.Interfaces.DataAccess.Repository.IDataRepositoryConnection, Public.Interfaces.DataAccess.Repository.IDataAccess
    {
      private readonly ChildEventsObject root;
      public TreeConnection(ChildEventsObject root) { this.root = root; }
      public IHierarchicalDataObject Root { get { return root; } }
      public void CloseRepositoryConnection() { }
      public IPersistentDataObject AccessObject(string roid) { return Find(root, roid); }
      /// <summary>
      /// Results are in the order of `roids`, with null for any ROID not in the tree.
      /// </summary>
      public IList AccessObjects(IList roids) { var found = new ArrayList(); foreach (string roid in roids) found.Add(Find(root, roid)); return found; }
      /// <summary>
      /// A depth-first search from `o`; it returns null when no object in the subtree has the ROID.
      /// </summary>
      private static IPersistentDataObject Find(IPersistentDataObject o, string roid)
      {
        if (o.ROID == roid) return o;
        foreach (IPersistentDataObject child in ((IHierarchicalDataObject) o).Children)
        {
          IPersistentDataObject found = Find(child, roid);
          if (found != null) return found;
        }
        return null;
      }
    }

    [Fact]
    public void SynchronizedObjectsRaiseHierarchyEventsWhenTheirStoredObjectsTellOfChildren()
    {
      var root = new ChildEventsObject("Root", "ROOT", null);
      var patient = new ChildEventsObject("Patient", "PATIENT_1", root);
      new ChildEventsObject("Study", "STUDY_1", patient);
      ISynchronizedRepositoryClient client = new RepositoryClientFactory().GetSynchronizedRepositoryClient(new EventingConnection(new TreeConnection(root)));
      var cachedRoot = (ISynchronizedStorableObject) client.RepositoryCache.RootObject;
      var cachedPatient = (ISynchronizedStorableObject) client.RepositoryCache.AccessStorableObjectForROID("PATIENT_1");
      // STUDY_1 is the patient's only child, so its key is the first.
      var cachedStudy = (ISynchronizedStorableObject) ((IStorableObjectKey) cachedPatient.ChildKeys[0]).StorableObject;
      var seen = new System.Collections.Concurrent.BlockingCollection<string>();
      // Each entry holds the event name, the sender's ROID, the parent's ROID and the child ROIDs.
      System.Func<string, StorableObjectHierarchyEventHandler> note = name => (sender, parent, roids) => seen.Add(name + ":" + sender.ROID + ":" + parent.ROID + ":" + string.Join(",", roids));
      foreach (ISynchronizedStorableObject o in new[] { cachedRoot, cachedPatient, cachedStudy })
      {
        o.HierarchyCreated += note("Created");
        o.HierarchyDeleted += note("Deleted");
      }

      // A child created under the patient: the patient, then each cached ancestor, with the patient as the parent.
      patient.RaiseCreated("STUDY_2");
      // The cached study deleted: the patient and its ancestors, then the study itself, which leaves the cache.
      patient.RaiseDeleted("STUDY_1");
      var order = new System.Collections.Generic.List<string>();
      string next;
      while (order.Count < 5 && seen.TryTake(out next, 5000)) order.Add(next);
      Assert.Equal(new[] { "Created:PATIENT_1:PATIENT_1:STUDY_2", "Created:ROOT:PATIENT_1:STUDY_2", "Deleted:PATIENT_1:PATIENT_1:STUDY_1", "Deleted:ROOT:PATIENT_1:STUDY_1", "Deleted:STUDY_1:PATIENT_1:STUDY_1" }, order);
      // The deleted study's cached object is gone after its own event.
      Assert.Null(client.RepositoryCache.GetCachedStorableObject("STUDY_1"));
      client.Close();
    }

    /// <summary>
    /// Reads the string value of `tag` on `o` through `DAIUtil`.
    /// </summary>
    private static string DAI(IDataObject o, uint tag)
    {
      return Zentevik.EvvaVex.Private.Base.Utilities.DataAccess.DAIUtil.GetStringValue(o, tag);
    }
  }

  /// <summary>
  /// The file does not import `System.Linq`, so `list.Cast()` on a non-generic `IList` resolves to
  /// this extension.
  /// </summary>
  internal static class ListExtensions
  {
    public static System.Collections.Generic.IEnumerable<object> Cast(this IList list)
    {
      foreach (object o in list) yield return o;
    }
  }
}
