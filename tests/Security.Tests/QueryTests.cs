/*
 * Tests the QueryController on a small repository built through the RepositoryTests helpers: two
 * patients, each with a study and a series, and four images told apart by their Rows value. Each
 * query names an object type, an expression from the controller's DataQueryExpressionFactory and
 * one sort attribute. Queries run synchronously with Evaluate, or asynchronously with
 * StartEvaluate followed by polled GetTimedOutQueryResult and StopEvaluate. xUnit creates a new
 * instance for each test, so every test gets its own connection, tree and controller.
 */
using System.Collections;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using Zentevik.EvvaVex.Private.Base.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Base.Repository.Query;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Query;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository;
using static Zentevik.EvvaVex.Tests.RepositoryTests;

namespace Zentevik.EvvaVex.Tests
{
  public class QueryTests
  {
    /// <summary>
    /// Tag of the sequence that holds coded items; CodeMeaning is the string tag read inside each
    /// item.
    /// </summary>
    private const uint CodeSequence = 0x10011011;
    private const uint CodeMeaning = 0x00080104;

    private readonly IDataRepositoryConnection connection = Connect();
    private readonly QueryController controller = new QueryController();
    private readonly IDataQueryExpressionFactory f;

    /// <summary>Doe^John with images of 256, 512 and 1024 rows (the 512 one with a coded item); Roe^Jane with 128.</summary>
    public QueryTests()
    {
      IPersistentDataObject root = (IPersistentDataObject)connection.Root;
      IPersistentDataObject doe = Store(connection, root, "Patient", PatientName, "Doe^John");
      IPersistentDataObject roe = Store(connection, root, "Patient", PatientName, "Roe^Jane");
      IPersistentDataObject doeSeries = Store(connection, Store(connection, doe, "Study"), "Series");
      IPersistentDataObject roeSeries = Store(connection, Store(connection, roe, "Study"), "Series");
      Store(connection, doeSeries, "Image", Rows, 1024);
      // Kept so a one-item code sequence can be attached to this image alone.
      IPersistentDataObject coded = Store(connection, doeSeries, "Image", Rows, 512);
      Store(connection, doeSeries, "Image", Rows, 256);
      Store(connection, roeSeries, "Image", Rows, 128);
      // The connection also works as a data object factory; the item is a standalone "Code" object
      // placed in the sequence.
      IDataObject code = ((IDataObjectFactory)connection).CreateDataObject("Code");
      code.SetString(CodeMeaning, VR.String, VR.NONE, new[] { "Pixel" });
      coded.SetDataObject(CodeSequence, VR.DataObjectArray, VR.NONE, new IDataObject[] { code });
      controller.Init(connection, false);
      f = controller.DataQueryExpressionFactory;
    }

    private static IDataAttributeValue Value(int rows)
    {
      // Rows is stored and read back as UInt16, so comparison values have the same type.
      return new UInt16AttributeValue { Value = (ushort)rows };
    }

    /// <summary>
    /// A sort order of 0 gives ascending results and 1 descending, as the first two assertions
    /// show.
    /// </summary>
    private IDataQuery Query(string type, IDataQueryExpression expression, uint sortTag, int sortOrder)
    {
      IDataQuery query = controller.CreateDataQuery();
      query.ObjectType = type;
      query.Expression = expression;
      IDataSortAttribute sort = controller.CreateDataSortAttribute();
      sort.Tag = sortTag;
      sort.SortOrder = sortOrder;
      query.SortAttributes = new ArrayList { sort };
      return query;
    }

    private int[] ImageRows(IDataQueryExpression expression, int sortOrder = 0)
    {
      IList result = controller.Evaluate(Query("Image", expression, Rows, sortOrder));
      // A null result becomes an empty array, so "no match" can be checked with Assert.Empty.
      return result == null ? new int[0] : result.Cast<IDataObject>().Select(o => (int)o.GetUInt16(Rows)[0]).ToArray();
    }

    [Fact]
    public void ComparisonsAndLogicSortedSynchronously()
    {
      Assert.Equal(new[] { 128, 256, 512, 1024 }, ImageRows(f.AlwaysTrue()));
      Assert.Equal(new[] { 1024, 512, 256, 128 }, ImageRows(f.Exists(Rows), 1));
      Assert.Equal(new[] { 512 }, ImageRows(f.Equals(Rows, Value(512))));
      Assert.Equal(new[] { 128, 256 }, ImageRows(f.Less(Rows, Value(512))));
      Assert.Equal(new[] { 128, 256, 512 }, ImageRows(f.LessEqual(Rows, Value(512))));
      Assert.Equal(new[] { 1024 }, ImageRows(f.Greater(Rows, Value(512))));
      Assert.Equal(new[] { 512, 1024 }, ImageRows(f.GreaterEqual(Rows, Value(512))));
      // The pattern is applied to a patient tag, and the test expects images to match through the
      // patient above them: the first patient's 256, 512 and 1024 images match, but 128 does not.
      Assert.Equal(new[] { 256, 512, 1024 }, ImageRows(f.Matches(PatientName, "D?e^*")));
      // Matches an image only when an item in its sequence matches the inner expression, so only
      // the coded 512 image matches.
      Assert.Equal(new[] { 512 }, ImageRows(f.Contains(CodeSequence, f.Matches(CodeMeaning, "Pix*"))));
      Assert.Equal(new[] { 256, 1024 }, ImageRows(f.And(f.Matches(PatientName, "Doe*"), f.Not(f.Equals(Rows, Value(512))))));
      // 128 is below 200 and 1024 is above 600; 256 and 512 fail both tests.
      Assert.Equal(new[] { 128, 1024 }, ImageRows(f.Or(f.Less(Rows, Value(200)), f.Greater(Rows, Value(600)))));
      // No object carries this tag, so nothing matches.
      Assert.Empty(ImageRows(f.Exists(0x00100040)));

      // Sorted by name in descending order, so "Roe^Jane" comes before "Doe^John".
      IList patients = controller.Evaluate(Query("Patient", f.Matches(PatientName, "*"), PatientName, 1));
      Assert.Equal(new[] { "Roe^Jane", "Doe^John" }, patients.Cast<IDataObject>().Select(p => DAIUtil.GetStringValue(p, PatientName)));
      // An unknown object type gives null, not an empty list.
      Assert.Null(controller.Evaluate(Query("NoSuchType", f.AlwaysTrue(), Rows, 0)));
    }

    [Fact]
    public void AsynchronousEvaluationAndStop()
    {
      controller.StartEvaluate(Query("Image", f.AlwaysTrue(), Rows, 0));
      // Stopping right after starting must leave the controller free for the next query.
      controller.StopEvaluate();

      controller.StartEvaluate(Query("Image", f.Greater(Rows, Value(200)), Rows, 0));
      ArrayList rows = new ArrayList();
      IList part;
      bool finished;
      do
      {
        // Waits up to 1000 ms and returns true once the query is finished. The part may be null
        // when nothing new arrived, and parts arrive in sort order.
        finished = controller.GetTimedOutQueryResult(1000, out part);
        if (part != null)
        {
          rows.AddRange(part.Cast<IDataObject>().Select(o => (int)o.GetUInt16(Rows)[0]).ToArray());
        }
      } while (!finished);
      Assert.Equal(new[] { 256, 512, 1024 }, rows.Cast<int>());
      // After an asynchronous query ends, synchronous evaluation works again.
      Assert.Equal(new[] { 128 }, ImageRows(f.Less(Rows, Value(200))));
    }

    [Fact]
    public void StopAfterAFailedAsynchronousQueryReturns()
    {
      // Doe's images match first; the one whose rows are text then fails the comparison.
      Store(connection, Store(connection, Store(connection, Store(connection, (IPersistentDataObject)connection.Root, "Patient", PatientName, "Poe^Ann"), "Study"), "Series"), "Image", Rows, "tall");
      IDataQuery query = Query("Image", f.Greater(Rows, Value(200)), Rows, 0);
      controller.StartEvaluate(query);
      // While the failed query is still pending, a synchronous Evaluate throws a FailException
      // whose message ends in QUERY_PENDING. SpinUntil keeps checking for up to 5 s.
      Assert.True(SpinWait.SpinUntil(() => Assert.Throws<FailException>(() => controller.Evaluate(query)).Message.EndsWith("QUERY_PENDING"), 5000));

      // Run on another thread, so a StopEvaluate that never returns fails after 5 s instead of
      // hanging the test.
      Assert.True(Task.Run(controller.StopEvaluate).Wait(5000));
      // The controller still evaluates new queries after the failed one is stopped.
      Assert.Single(controller.Evaluate(Query("Patient", f.Matches(PatientName, "Roe*"), PatientName, 0)));
    }

    [Fact]
    public void DataQueryExpressionFactoryEvaluatesLocally()
    {
      // A factory with no controller; its expressions are evaluated directly on one object.
      DataQueryExpressionFactory local = new DataQueryExpressionFactory();
      IDataObject image = ((IDataAccess)connection).AccessObject("IMAGE_00002");
      // The assertions expect this image to be under the first patient with at most 512 rows.
      Assert.True(((Zentevik.EvvaVex.Private.Interfaces.DataAccess.Query.IPkgDataQueryExpression)local.And(local.Matches(PatientName, "Doe^J*"), local.LessEqual(Rows, Value(512)))).Evaluate(image, true));
      Assert.False(((Zentevik.EvvaVex.Private.Interfaces.DataAccess.Query.IPkgDataQueryExpression)local.Matches(PatientName, "Roe*")).Evaluate(image, true));
      // A null operand is rejected when the expression is built.
      Assert.Throws<FailException>(() => f.And(f.AlwaysTrue(), null));
    }
  }
}
