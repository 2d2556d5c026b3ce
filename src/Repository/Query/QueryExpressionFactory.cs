using System;
using System.Collections;
using System.Text;

using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Query;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Query;
using Zentevik.EvvaVex.Private.Interfaces.Utilities;
using Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess;

namespace Zentevik.EvvaVex.Private.Base.Repository.Query
{
  /// <summary>
  /// Factory that creates Data Query Expressions.
  /// </summary>
  public class QueryExpressionFactory : IDataQueryExpressionFactory
  {
    /// <summary>
    /// QueryExpressionFactory.
    /// </summary>
    public QueryExpressionFactory()
    {
      if (LogEvent.query.isOn)
      {
        LogInfo("QueryExpressionFactory()");
      }

      // The parameterless form uses one local factory for both halves, so the local and store
      // forms of every expression are built the same way and the worklist flag stays false.
      dataQueryExpressionFactory = new DataQueryExpressionFactory();
      queryExpressionFactory = dataQueryExpressionFactory;
    }

    /// <summary>
    /// QueryExpressionFactory.
    /// </summary>
    /// <param name="connection">Connection</param>
    /// <param name="theCaseInsensitiveVrList">VRs that need to be case insensitive</param>
    /// <param name="preventRecursion">Prevent Recursion</param>
    public QueryExpressionFactory(IDataRepositoryConnection connection, short[] theCaseInsensitiveVrList, bool preventRecursion)
    {
      if (LogEvent.query.isOn)
      {
        LogInfo("QueryExpressionFactory(" + connection + ", " +
                preventRecursion + ")");
      }

      // Without IGetDataDictionary the dictionary stays null and the local factory is built
      // without one.
      if (connection is IGetDataDictionary)
      {
        dictionary = ((IGetDataDictionary) connection).Dictionary;
      }

      // Only a connection whose broker context is exactly "DICOM_RIS_SCU" turns failures into
      // exceptions; every other context falls back to a weaker expression.
      if (connection is IBrokerContext)
      {
        if (((IBrokerContext) connection).BrokerContext == "DICOM_RIS_SCU")
        {
          isWorklistQuery = true;
        }
      }

      if (theCaseInsensitiveVrList != null)
      {
        dataQueryExpressionFactory = new DataQueryExpressionFactory(dictionary, theCaseInsensitiveVrList);
      }
      else
      {
        dataQueryExpressionFactory = new DataQueryExpressionFactory(dictionary);
      }

      // With recursion allowed, the store half comes from the connection's own factory;
      // preventRecursion forces the local one, so a connection that builds its factory from this
      // class does not end up calling back into itself.
      if (!preventRecursion && connection is IGetDataQueryExpressionFactory)
      {
        queryExpressionFactory = ((IGetDataQueryExpressionFactory) connection).DataQueryExpressionFactory;
      }
      else
      {
        queryExpressionFactory = dataQueryExpressionFactory;
      }
    }


    /// <summary>
    /// QueryExpressionFactory.
    /// </summary>
    /// <param name="connection">Connection</param>
    /// <param name="preventRecursion">Prevent Recursion</param>
    public QueryExpressionFactory(IDataRepositoryConnection connection, bool preventRecursion) : this(connection, (short[]) null, preventRecursion)
    { }

    /// <summary>
    /// QueryExpressionFactory.
    /// </summary>
    public QueryExpressionFactory(IDataDictionary theDataDictionary, IDataQueryExpressionFactory theQueryExpressionFactory)
      : this(theDataDictionary, theQueryExpressionFactory, true)
    {
    }

    /// <summary>
    /// QueryExpressionFactory.
    /// </summary>
    public QueryExpressionFactory(IDataDictionary theDataDictionary, IDataQueryExpressionFactory theQueryExpressionFactory, bool supportsExaminationTags)
    {
      if (LogEvent.query.isOn)
      {
        LogInfo("QueryExpressionFactory(IDataDictionary, IDataQueryExpressionFactory)");
      }

      dictionary = theDataDictionary;
      dataQueryExpressionFactory = new DataQueryExpressionFactory(dictionary);

      // A null store factory means both halves use the same local factory.
      queryExpressionFactory = theQueryExpressionFactory;
      if (queryExpressionFactory == null)
      {
        queryExpressionFactory = dataQueryExpressionFactory;
      }

      // Here the worklist flag is read from the store factory, not from a connection.
      if (queryExpressionFactory is IBrokerContext)
      {
        if (((IBrokerContext) queryExpressionFactory).BrokerContext == "DICOM_RIS_SCU")
        {
          isWorklistQuery = true;
        }
      }

      // Tags are converted only when the store does not support examination tags.
      convertExaminationTags = !supportsExaminationTags;
    }


    ///<summary>
    /// constructor
    ///</summary>
    ///<param name="theDataDictionary"></param>
    ///<param name="theQueryExpressionFactory"></param>
    ///<param name="supportsExaminationTags"></param>
    ///<param name="connection"></param>
    public QueryExpressionFactory(IDataDictionary theDataDictionary, IDataQueryExpressionFactory theQueryExpressionFactory, bool supportsExaminationTags, IDataRepositoryConnection connection)
        : this(theDataDictionary, theQueryExpressionFactory, supportsExaminationTags)
    {

      // Without IConfiguration the list stays null, and the local factory is rebuilt with a null
      // list.
      if (connection is IConfiguration)
      {
          IDataObject configData = ((IConfiguration)connection).ConfigurationData;
          caseInsensitiveVRList = GetConfiguredVRs(configData);
          
      }

      // This replaces the local factory made by the chained constructor, so the configured
      // case-insensitive VRs apply only to the local half; the store half is left as it was.
      dataQueryExpressionFactory = new DataQueryExpressionFactory(dictionary, caseInsensitiveVRList);
         
    }

    /// <summary>
    /// Create an anonymous query expression that will always match.
    /// </summary>
    /// <returns>An anonymous query expression that will always match</returns>
    public IDataQueryExpression AlwaysTrue()
    {
      if (LogEvent.query.isOn)
      {
        LogInfo("AlwaysTrue()");
      }
      // Every Expression pairs a local half with a store half; AlwaysTrue asks for no tags, so it
      // passes null.
      return new Expression((IPkgDataQueryExpression) dataQueryExpressionFactory.AlwaysTrue(), queryExpressionFactory.AlwaysTrue(), null, dictionary);
    }


    /// <summary>
    /// Create a query expression that is the ANDing of the two supplied query
    /// expressions by the downstream data repositories.
    /// </summary>
    /// <param name="firstExpression">First data query expression</param>
    /// <param name="secondExpression">Second data query expression</param>
    /// <returns>Data Query Expression that is the ANDing of the first and second
    /// supplied data query expressions</returns>
    /// 
    public IDataQueryExpression And(IDataQueryExpression firstExpression, IDataQueryExpression secondExpression)
    {
      if (LogEvent.query.isOn)
      {
        LogInfo("And()");
      }

      // Both operands are checked before any cast, so a missing one fails for every broker
      // context, worklist or not.
      if (firstExpression == null || secondExpression == null)
      {
        throw new FailException("One of the expression operands for AND Expression is missing");
      }

      IDataQueryExpression queryExpression;
      try
      {
        queryExpression = queryExpressionFactory.And(
        ((IQueryExpression) firstExpression).QueryExpression,
        ((IQueryExpression) secondExpression).QueryExpression);
      }
      catch (Exception e)
      {
        // Worklist queries must fail rather than run with a wider condition than asked for.
        if (isWorklistQuery)
        {
          if (LogEvent.query.isOn)
          {
            LogInfo(e.Message);
          }

          throw new FailException("Invalid AND Query Expression: " + e.Message, e);
        }

        // When the store cannot AND the two, it gets only the first operand. That still narrows
        // the result, and the local half then applies the full AND.
        queryExpression = ((IQueryExpression) firstExpression).QueryExpression;
      }

      // Requested tags are the first operand's tags followed by the second's; duplicates are kept.
      ArrayList requestedTagsList = new ArrayList();
      requestedTagsList.AddRange(((Expression) firstExpression).RequestedTags);
      requestedTagsList.AddRange(((Expression) secondExpression).RequestedTags);

      return
      new Expression((IPkgDataQueryExpression) dataQueryExpressionFactory.And(
      ((Expression) firstExpression).DataQueryExpression,
      ((Expression) secondExpression).DataQueryExpression),
      queryExpression,
      requestedTagsList,
      dictionary);
    }


    /// <summary>
    /// Create a query expression that is the ORing of the two supplied query
    /// expressions by the downstream data repositories.
    /// </summary>
    /// <param name="firstExpression">First data query expression</param>
    /// <param name="secondExpression">Second data query expression</param>
    /// <returns>Data Query Expression that is the ORing of the first and second
    /// supplied data query expressions</returns>

    public IDataQueryExpression Or(IDataQueryExpression firstExpression, IDataQueryExpression secondExpression)
    {
      if (LogEvent.query.isOn)
      {
        LogInfo("Or()");
      }
      if (firstExpression == null || secondExpression == null)
      {
        throw new FailException("One of the expression operands for OR Expression is missing");
      }

      IDataQueryExpression queryExpression = null;
      try
      {
        queryExpression = queryExpressionFactory.Or(
        ((IQueryExpression) firstExpression).QueryExpression,
        ((IQueryExpression) secondExpression).QueryExpression);
      }
      catch (Exception e)
      {
        if (isWorklistQuery)
        {
          if (LogEvent.query.isOn)
          {
            LogInfo(e.Message);
          }

          throw new FailException("Invalid OR Query Expression: " + e.Message, e);
        }

        // An OR that fails in the store becomes AlwaysTrue. Falling back to one operand would drop
        // rows, so the store returns everything and the local half does the filtering.
        queryExpression = queryExpressionFactory.AlwaysTrue();
      }

      ArrayList requestedTagsList = new ArrayList();
      requestedTagsList.AddRange(((Expression) firstExpression).RequestedTags);
      requestedTagsList.AddRange(((Expression) secondExpression).RequestedTags);

      IList requestedTags = requestedTagsList;

      return
      new Expression((IPkgDataQueryExpression) dataQueryExpressionFactory.Or(
      ((Expression) firstExpression).DataQueryExpression,
      ((Expression) secondExpression).DataQueryExpression),
      queryExpression,
      requestedTags,
      dictionary);
    }

    /// <summary>
    /// Create a query expression that is the NOTing of the supplied query
    /// expression.
    /// </summary>
    /// <param name="firstExpression">First data query expression</param>
    /// <returns>Data Query Expression that is the NOTing of the first and second
    /// supplied data query expressions</returns>
    public IDataQueryExpression Not(IDataQueryExpression firstExpression)
    {
      if (LogEvent.query.isOn)
      {
        LogInfo("not()");
      }
      IDataQueryExpression queryExpression;

      try
      {
        queryExpression = queryExpressionFactory.Not(((IQueryExpression) firstExpression).QueryExpression);
      }
      catch (Exception e)
      {
        if (isWorklistQuery)
        {
          if (LogEvent.query.isOn)
          {
            LogInfo(e.Message);
          }

          throw new FailException("Invalid NOT Query Expression: " + e.Message, e);
        }
        // The store cannot be given a weaker NOT, so it matches everything instead.
        queryExpression = queryExpressionFactory.AlwaysTrue();
      }

      // NOT adds no tags; it reuses the operand's list.
      return
      new Expression((IPkgDataQueryExpression) dataQueryExpressionFactory.Not(
      ((Expression) firstExpression).DataQueryExpression),
      queryExpression,
      ((Expression) firstExpression).RequestedTags,
      dictionary);
    }


    /// <summary>
    /// Create a query expression that matches if the specified tag exists in
    /// a data-object. The downstream data repositories implement the matching
    /// semantics.
    /// </summary>
    /// <param name="tag">Data-attribute tag</param>
    /// <returns>Data query expression</returns>
    public IDataQueryExpression Exists(UInt32 tag)
    {
      if (LogEvent.query.isOn)
      {
        LogInfo("exists(" + Name(tag) + ")");
      }

      // The tag is converted before both halves and the requested-tag list, so all three use the
      // same tag.
      tag = ConvertExaminationTag(tag);

      IDataQueryExpression queryExpression;

      try
      {
        queryExpression = queryExpressionFactory.Exists(tag);
      }
      catch (Exception e)
      {
        if (isWorklistQuery)
        {
          if (LogEvent.query.isOn)
          {
            LogInfo(e.Message);
          }

          throw new FailException("Invalid EXISTS Query Expression: " + e.Message, e);
        }
        queryExpression = queryExpressionFactory.AlwaysTrue();
      }

      // Exists passes null requested tags, unlike the comparison methods.
      return
      new Expression((IPkgDataQueryExpression) dataQueryExpressionFactory.Exists(tag),
      queryExpression,
      null,
      dictionary);
    }


    /// <summary>
    /// Create a query expression that matches if the specified tag exists and
    /// "contains" a value that matches the supplied subexpression. This is
    /// only applicable if the tag identifies multiple data-attribute values.
    /// This operation is only applicable to a subset of simple data-attribute
    /// values (no structured values or binary values). The downstream data
    /// repositories implement the matching semantics.
    /// </summary>
    /// <param name="tag">Data-attribute tag</param>
    /// <param name="subexpression">Data query expression</param>
    /// <returns>Data query expression</returns>
    public IDataQueryExpression Contains(UInt32 tag, IDataQueryExpression subexpression)
    {
      if (LogEvent.query.isOn)
      {
        LogInfo("contains(" + Name(tag) + ")");
      }

      tag = ConvertExaminationTag(tag);

      IDataQueryExpression queryExpression;
      try
      {
        queryExpression = queryExpressionFactory.Contains(
        tag,
        ((IQueryExpression) subexpression).QueryExpression);
      }
      catch (Exception e)
      {
        if (isWorklistQuery)
        {
          if (LogEvent.query.isOn)
          {
            LogInfo(e.Message);
          }

          throw new FailException("Invalid CONTAINS Query Expression: " + e.Message, e);
        }

        queryExpression = queryExpressionFactory.AlwaysTrue();
      }

      // Only the container tag is requested; the subexpression's tags are not merged in.
      IList requestedTags = new ArrayList(1);
      requestedTags.Add(tag);

      return
      new Expression((IPkgDataQueryExpression) dataQueryExpressionFactory.Contains(tag,
      ((Expression) subexpression).DataQueryExpression),
      queryExpression,
      requestedTags,
      dictionary);
    }


    /// <summary>
    /// Create a query expression that matches when the specified tag is
    /// equal to the supplied data-attribute value.
    /// The downstream data repositories implement the matching semantics.
    /// </summary>
    /// <param name="tag">Key to a data-attribute</param>
    /// <param name="val">data-attribute value</param>
    /// <returns>Data query expression</returns>

    public IDataQueryExpression Equals(UInt32 tag, IDataAttributeValue val)
    {
      if (LogEvent.query.isOn)
      {
        LogInfo("equals(" + Name(tag) + ")");
      }

      tag = ConvertExaminationTag(tag);

      IList requestedTags = new ArrayList(1);
      requestedTags.Add(tag);

      IDataQueryExpression queryExpression;
      try
      {
        queryExpression = queryExpressionFactory.Equals(tag, val);
      }
      catch (Exception e)
      {
        if (isWorklistQuery)
        {
          if (LogEvent.query.isOn)
          {
            LogInfo(e.Message);
          }

          throw new FailException("Invalid EQUALS Query Expression: " + e.Message, e);
        }

        queryExpression = queryExpressionFactory.AlwaysTrue();
      }

      return
      new Expression((IPkgDataQueryExpression) dataQueryExpressionFactory.Equals(tag, val),
      queryExpression,
      requestedTags,
      dictionary);
    }


    /// <summary>
    /// Create a query expression that matches when the specified tag is
    /// less than the supplied data-attribute value.
    /// The downstream data repositories implement the matching semantics.
    /// </summary>
    /// <param name="tag">Key to a data-attribute</param>
    /// <param name="val">data-attribute value</param>
    /// <returns>Data query expression</returns>

    public IDataQueryExpression Less(UInt32 tag, IDataAttributeValue val)
    {
      if (LogEvent.query.isOn)
      {
        LogInfo("less(" + Name(tag) + ")");
      }

      tag = ConvertExaminationTag(tag);

      IList requestedTags = new ArrayList(1);
      requestedTags.Add(tag);

      IDataQueryExpression queryExpression;
      try
      {
        queryExpression = queryExpressionFactory.Less(tag, val);
      }
      catch (Exception e)
      {
        if (isWorklistQuery)
        {
          if (LogEvent.query.isOn)
          {
            LogInfo(e.Message);
          }

          throw new FailException("Invalid LESS Query Expression: " + e.Message, e);
        }

        queryExpression = queryExpressionFactory.AlwaysTrue();
      }

      return
      new Expression((IPkgDataQueryExpression) dataQueryExpressionFactory.Less(tag, val),
      queryExpression,
      requestedTags,
      dictionary);
    }


    /// <summary>
    /// Create a query expression that matches when the specified tag is
    /// less than or equal the supplied data-attribute value.
    /// The downstream data repositories implement the matching semantics.
    /// </summary>
    /// <param name="tag">Key to a data-attribute</param>
    /// <param name="val">data-attribute value</param>
    /// <returns>Data query expression</returns>
    public IDataQueryExpression LessEqual(UInt32 tag, IDataAttributeValue val)
    {
      if (LogEvent.query.isOn)
      {
        LogInfo("lessEqual(" + Name(tag) + ")");
      }

      tag = ConvertExaminationTag(tag);

      IList requestedTags = new ArrayList(1);
      requestedTags.Add(tag);

      IDataQueryExpression queryExpression;
      try
      {
        queryExpression = queryExpressionFactory.LessEqual(tag, val);
      }
      catch (Exception e)
      {
        if (isWorklistQuery)
        {
          if (LogEvent.query.isOn)
          {
            LogInfo(e.Message);
          }

          throw new FailException("Invalid LESSEQUAL Query Expression: " + e.Message, e);
        }

        queryExpression = queryExpressionFactory.AlwaysTrue();
      }

      return
      new Expression((IPkgDataQueryExpression) dataQueryExpressionFactory.LessEqual(tag, val),
      queryExpression,
      requestedTags,
      dictionary);
    }


    /// <summary>
    /// Create a query expression that matches when the specified tag is
    /// greater than the supplied data-attribute value.
    /// The downstream data repositories implement the matching semantics.
    /// </summary>
    /// <param name="tag">Key to a data-attribute</param>
    /// <param name="val">data-attribute value</param>
    /// <returns>Data query expression</returns>
    public IDataQueryExpression Greater(UInt32 tag, IDataAttributeValue val)
    {
      if (LogEvent.query.isOn)
      {
        LogInfo("greater(" + Name(tag) + ")");
      }

      tag = ConvertExaminationTag(tag);

      IList requestedTags = new ArrayList(1);
      requestedTags.Add(tag);
      IDataQueryExpression queryExpression;
      try
      {
        queryExpression = queryExpressionFactory.Greater(tag, val);
      }
      catch (Exception e)
      {
        if (isWorklistQuery)
        {
          if (LogEvent.query.isOn)
          {
            LogInfo(e.Message);
          }

          throw new FailException("Invalid GREATER Query Expression: " + e.Message, e);
        }

        queryExpression = queryExpressionFactory.AlwaysTrue();
      }
      return
      new Expression((IPkgDataQueryExpression) dataQueryExpressionFactory.Greater(tag, val),
      queryExpression,
      requestedTags,
      dictionary);
    }


    /// <summary>
    /// Create a query expression that matches when the specified tag is
    /// greater than or equal the supplied data-attribute value.
    /// The downstream data repositories implement the matching semantics.
    /// </summary>
    /// <param name="tag">Key to a data-attribute</param>
    /// <param name="val">data-attribute value</param>
    /// <returns>Data query expression</returns>
    public IDataQueryExpression GreaterEqual(UInt32 tag, IDataAttributeValue val)
    {
      if (LogEvent.query.isOn)
      {
        LogInfo("greaterEqual(" + Name(tag) + ")");
      }

      tag = ConvertExaminationTag(tag);

      IList requestedTags = new ArrayList(1);
      requestedTags.Add(tag);

      IDataQueryExpression queryExpression;
      try
      {
        queryExpression = queryExpressionFactory.GreaterEqual(tag, val);
      }
      catch (Exception e)
      {
        if (isWorklistQuery)
        {
          if (LogEvent.query.isOn)
          {
            LogInfo(e.Message);
          }

          throw new FailException("Invalid GREATEREQUAL Query Expression: " + e.Message, e);
        }

        queryExpression = queryExpressionFactory.AlwaysTrue();
      }

      return
      new Expression((IPkgDataQueryExpression) dataQueryExpressionFactory.GreaterEqual(tag, val),
      queryExpression,
      requestedTags,
      dictionary);
    }


    /// <summary>
    /// Create a query expression that matches when the specified tag matches
    /// the wild card string.
    /// Pattern matching rules are same as DICOM pattern matching rules for
    /// Short string and Long string VR type attributes.
    /// If the tag value is a LO or a SH, use the PM_UC_ROW_COL.
    /// The downstream data repositories implement the matching semantics.

    /// Note: This is available only for the REPO_RIS and DICOM_RIS_DATAACCESS_SCU
    /// data access system.
    /// </summary>
    /// <param name="tag">Key to a data-attribute</param>
    /// <param name="wildcardString">data-attribute value with wild cards</param>
    /// <returns>Data query expression</returns>
    public IDataQueryExpression Matches(UInt32 tag, String wildcardString)
    {
      if (LogEvent.query.isOn)
      {
        LogInfo("matches(" + Name(tag) + ")");
      }

      tag = ConvertExaminationTag(tag);

      IList requestedTags = new ArrayList(1);
      requestedTags.Add(tag);
      IDataQueryExpression queryExpression;

      try
      {
        // Only a SystemException is logged and rethrown for worklists. Any other exception becomes
        // AlwaysTrue, even for worklist queries.
        queryExpression = queryExpressionFactory.Matches(tag, wildcardString);
      }
      catch (SystemException p)
      {
        if (isWorklistQuery)
        {
          LogInfo(p.Message);

          throw new FailException("Invalid MATCHES Query Expression: " + p.Message, p);
        }

        queryExpression = queryExpressionFactory.AlwaysTrue();
      }
      catch (Exception)
      {
        queryExpression = queryExpressionFactory.AlwaysTrue();
      }

      return
      new Expression((IPkgDataQueryExpression) dataQueryExpressionFactory.Matches(tag, wildcardString),
      queryExpression,
      requestedTags,
      dictionary);
    }

    /// <summary>
    /// Tags pass through unchanged unless the store lacks examination-tag support.
    /// </summary>
    private UInt32 ConvertExaminationTag(UInt32 tag)
    {
      if (convertExaminationTags == false)
      {
        return tag;
      }
      return DataQueryUtil.ConvertExaminationTag(tag);
    }

    private static string Name(UInt32 tag)
    {
      // A null dictionary is passed, so names come only from what the utility resolves on its own.
      return DAIDictionaryUtil.GetTagName(tag, (IDataDictionary) null);
    }

    private static void LogInfo(string str)
    {
      if (LogEvent.query.isOn)
      {
        StringBuilder logOut = new StringBuilder("QueryExpressionFactory");
        logOut.Append(":");
        logOut.Append(str);
        Log.LogInfo(LogEvent.query, logOut.ToString());
      }
    }

    /// <summary>
    /// Returns null when nothing is configured. Unsupported VRs are skipped with a warning, but the
    /// array keeps its full length, so skipped slots stay 0 at the end. For example, config {PN,
    /// XX, SH} gives {PN, SH, 0}.
    /// </summary>
    private short[] GetConfiguredVRs(IDataObject config)
    {
      ushort[] caseInsensitiveVRServerFromConfig = GetUnsignedShortArrayValue(config, CaseInsensitiveVrListTag);
      if (caseInsensitiveVRServerFromConfig == null || caseInsensitiveVRServerFromConfig.Length == 0)
      {
        return null;
      }

      short[] caseInsensitiveVRServerFromConfiguration = new short[caseInsensitiveVRServerFromConfig.Length];
      int count = 0, index = 0;

      for (; count < caseInsensitiveVRServerFromConfig.Length; count++)
      {
        switch (caseInsensitiveVRServerFromConfig[count])
        {
          case (ushort) DicomValueRepresentation.AE: //accept only sh, ae, cs, lo, pn, st, lt, ut vr types
          case (ushort) DicomValueRepresentation.CS:
          case (ushort) DicomValueRepresentation.LO:
          case (ushort) DicomValueRepresentation.LT:
          case (ushort) DicomValueRepresentation.PN:
          case (ushort) DicomValueRepresentation.SH:
          case (ushort) DicomValueRepresentation.ST:
          case (ushort) DicomValueRepresentation.UT:
            caseInsensitiveVRServerFromConfiguration[index++] = (short) caseInsensitiveVRServerFromConfig[count];
            break;
          default:
            Log.LogWarning(LogEvent.queryRequest,
                           "The case based for comparsion is not supported for VR: " +
                           DicomValueRepresentationStrings.dicomVRStrings[caseInsensitiveVRServerFromConfig[count]]);
            break;
        }
      }

      return caseInsensitiveVRServerFromConfiguration;
    }

    private ushort[] GetUnsignedShortArrayValue(IDataObject dataObject, uint tag)
    {
      ushort[] retval = null;
      IDataAttributeValue value = DAIUtil.GetAttributeValue(dataObject, tag);
      if (value != null)
      {
        int count = value.NrOfElements;
        retval = new ushort[count];
        // GetElementsRange takes an inclusive end index, so count - 1 covers all elements.
        retval = ((IUInt16Array) value).GetElementsRange(0, count - 1);
      }

      return retval;
    }

    //  end methods 


    //  begin attributes 

    private const uint CaseInsensitiveVrListTag = 0x300110FF;

    private IDataQueryExpressionFactory dataQueryExpressionFactory;
    private IDataQueryExpressionFactory queryExpressionFactory;
    private IDataDictionary dictionary;
    private bool isWorklistQuery = false;
    private bool convertExaminationTags = false;
    private short[] caseInsensitiveVRList = null;

    //  end attributes 


    //  end class QueryExpressionFactory 
  }
}
