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
    private static RepositoryClient Open()
    {
      RepositoryClient client = (RepositoryClient) new RepositoryClientFactory().GetRepositoryClient("InMemory");
      Assert.True(client.Open());
      return client;
    }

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
      IPersistentDataObject patient = Store(client, "Patient", (IPersistentDataObject) client.Root, 0x00100020, "P1");
      Store(client, "Study", patient, 0x0020000D, "1.2");

      IStorableObject root = client.RepositoryCache.RootObject;
      IStorableObject cachedPatient = client.AccessStorableObjectForROID(patient.ROID);
      Assert.Same(cachedPatient, client.AccessStorableObject(cachedPatient.Key));
      Assert.Equal("P1", DAI(cachedPatient, 0x00100020));
      Assert.Contains(cachedPatient.Key, root.ChildKeys.Cast());
      IStorableObjectKey studyKey = (IStorableObjectKey) cachedPatient.ChildKeys[0];
      Assert.Equal("Study", studyKey.ObjectType);
      Assert.Same(cachedPatient, studyKey.StorableObject.ParentKey.StorableObject);
      client.Synchronize(cachedPatient);
      Assert.Equal(1, cachedPatient.NumberOfChildKeys);
      client.Close();
    }

    private static string DAI(IStorableObject o, uint tag)
    {
      return Zentevik.EvvaVex.Private.Base.Utilities.DataAccess.DAIUtil.GetStringValue(o, tag);
    }
  }

  internal static class ListExtensions
  {
    public static System.Collections.Generic.IEnumerable<object> Cast(this IList list)
    {
      foreach (object o in list) yield return o;
    }
  }
}
