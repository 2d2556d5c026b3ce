using System.Collections;

using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Query;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Query;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using System.Text;

namespace Zentevik.EvvaVex.Private.Base.Repository.Query {
   /// <summary>	An expression. </summary>
   /// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Query.IDataQueryExpression"/>
   /// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Query.IDataQueryExpressionMatch"/>
   /// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels.IGetDataDictionary"/>
   /// <seealso cref="Zentevik.EvvaVex.Private.Interfaces.DataAccess.Query.IQueryExpression"/>
   public class Expression : IDataQueryExpression, IDataQueryExpressionMatch, IGetDataDictionary, IQueryExpression {
      private IPkgDataQueryExpression dataQueryExpression;
      private IDataQueryExpression queryExpression;
      private IList requestedTags;
      private IDataDictionary dictionary;

      /// <summary>	Constructor. </summary>
      /// <param name="theDataQueryExpression">	The data query expression. </param>
      /// <param name="theQueryExpression">		The query expression. </param>
      /// <param name="theRequestedTags">			The requested tags. </param>
      /// <param name="dataDictionary">				The dictionary. </param>
      protected internal Expression(IPkgDataQueryExpression theDataQueryExpression, IDataQueryExpression theQueryExpression, IList theRequestedTags, IDataDictionary dataDictionary) {
         // Arguments are logged before they are stored, and only when query logging is on.
         if (LogEvent.query.isOn) {
            LogInfo("Expression(" + theDataQueryExpression + "," + theQueryExpression + "," + theRequestedTags + ")");
         }
         dataQueryExpression = theDataQueryExpression;
         queryExpression = theQueryExpression;
         requestedTags = theRequestedTags;
         dictionary = dataDictionary;
      }

      /// <summary>	Matches the given dataObject. </summary>
      /// <param name="dataObject">	The data object. </param>
      /// <returns>	true if it matches, false if it does not. </returns>
      public virtual bool Matches(IHierarchicalDataObject dataObject) {
         // Always evaluated as the lowest level, so this matches only against result objects.
         return dataQueryExpression.Evaluate(dataObject, true);
      }
      /// <summary>	Gets the data dictionary identifier version. </summary>
      /// <value>	The data dictionary identifier version. </value>
      public virtual string DataDictionaryIdVersion {
         get {
            // With no dictionary, every identifier is null.
            if (dictionary != null) {
               return dictionary.DataDictionaryIdVersion;
            }
            return null;
         }
      }
      /// <summary>	Gets the data dictionary identifier issuer. </summary>
      /// <value>	The data dictionary identifier issuer. </value>
      public virtual string DataDictionaryIdIssuer {
         get {
            if (dictionary != null) {
               return dictionary.DataDictionaryIdIssuer;
            }
            return null;
         }
      }
      /// <summary>	Gets the data dictionary identifier modality. </summary>
      /// <value>	The data dictionary identifier modality. </value>
      public virtual string DataDictionaryIdModality {
         get {
            if (dictionary != null) {
               return dictionary.DataDictionaryIdModality;
            }
            return null;
         }
      }

      /// <summary>	Gets the dictionary. </summary>
      /// <value>	The dictionary. </value>
      public virtual IDataDictionary Dictionary {
         get {
            return dictionary;
         }
      }

      /// <summary>	Gets the query expression. </summary>
      /// <value>	The query expression. </value>
      public virtual IDataQueryExpression QueryExpression {
         get {
            if (LogEvent.query.isOn) {
               LogInfo("QueryExpression{get;}");
            }
            return queryExpression;
         }
      }

      /// <summary>	Gets the requested tags. </summary>
      /// <value>	The requested tags. </value>
      public virtual IList RequestedTags {
         get {
            if (LogEvent.query.isOn) {
               LogInfo("RequestedTags{get;}");
            }
            // Callers get a fresh copy each time, so changing it never alters the stored tags;
            // null becomes an empty list.
            if (requestedTags == null) {
               return new ArrayList();
            }
            IList tmp = new ArrayList(requestedTags);
            return tmp;
         }
      }

      /// <summary>	Gets or sets the data query expression. </summary>
      /// <value>	The data query expression. </value>
      public virtual IPkgDataQueryExpression DataQueryExpression {
         get {
            if (LogEvent.query.isOn) {
               LogInfo("DataQueryExpression{get;}");
            }
            return dataQueryExpression;
         }
         // Replacing the expression changes what Matches and ToString use from then on.
         set {
            if (LogEvent.query.isOn) {
               LogInfo("DataQueryExpression{set(" + value + ")}");
            }
            dataQueryExpression = value;
         }
      }

      /// <summary>	Log info. </summary>
      /// <param name="m">	string. </param>
      private void LogInfo(string m) {
         // Entries carry an "Expression:" prefix so they can be told apart from other query log
         // lines.
         if (LogEvent.query.isOn) {
            StringBuilder procname = new StringBuilder("Expression");
            procname.Append(":");
            procname.Append(m);
            Log.LogInfo(LogEvent.query, procname.ToString());
         }
      }

      /// <summary>	Returns a fully qualified type name representing this instance, wrapped to string as the initial name. </summary>
      /// <returns>	A fully qualified type name representing this instance, wrapped to string as the initial name . </returns>
      public override string ToString() {
         StringBuilder sb = new StringBuilder();
         // Only the data query expression is printed; the other fields do not appear.
         sb.Append(dataQueryExpression);
         return sb.ToString();
      }
   }
}
