using System;
using System.Text;
using Zentevik.EvvaVex.Private.Base.Utilities.Config;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Query;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Query;

namespace Zentevik.EvvaVex.Private.Base.Repository.Query
{
    /// <summary>
    /// An implementation for <see cref="IPkgDataQueryExpression"/> that represents
    ///  a contains conditional.
    /// </summary>
    public class DataQueryContainsExpression :MarshalByRefObject, IPkgDataQueryExpression
    {
        private uint tag;
        private IPkgDataQueryExpression subExpression;
        private IDataDictionary dictionary;

        //override
        public override String ToString()
        {
            StringBuilder result = new StringBuilder();

            result.Append(EOL)
                .Append(DAIDictionaryUtil.GetTagName(this.tag, this.dictionary))
                .Append(" CONTAINS (")
                .Append(EOL)
                .Append(this.subExpression)
                .Append(EOL)
                .Append(")");

            return result.ToString();
        }

        private static string EOL = SystemConstants.eol;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataQueryContainsExpression"/> class.
        /// </summary>
        /// <param name="theTag">The tag.</param>
        /// <param name="theContainsExpression">The contains expression.</param>
        /// <param name="dataDictionary">The data dictionary.</param>
        public DataQueryContainsExpression(uint theTag,
            IPkgDataQueryExpression theContainsExpression, IDataDictionary dataDictionary)
        {
            this.tag = theTag;
            this.subExpression = theContainsExpression;
            this.dictionary = dataDictionary;
        }

        /// <summary>
        /// Evaluates the specified data object.
        /// </summary>
        /// <param name="dataObject">The data object.</param>
        /// <param name="mustSearchInParent">if set to <c>true</c> [must search in parent].</param>
        /// <returns></returns>
        public bool Evaluate(IDataObject dataObject, bool mustSearchInParent)
        {
            // A hierarchical search is only possible on a hierarchical object; otherwise only the
            // object itself is searched.
            bool mustSearchHierarchical = mustSearchInParent;

            if (mustSearchInParent && !(dataObject is IHierarchicalDataObject))
            {
                mustSearchHierarchical = false;
            }
            
            dataObject = DAIUtil.FindTag(dataObject, this.tag, mustSearchHierarchical);
            // Missing tag: true at top level, so an absent tag does not exclude the object, but
            // false when the tag must be found in a parent.
            if (dataObject == null)
            {
                // Specify the tag is found in parent, hence return TRUE if not found from top element
                return !mustSearchInParent;
            }

            IDataAttributeValue attributeValue = DAIUtil.GetAttributeValue(dataObject, this.tag);
            if (attributeValue == null)
            {
                //the tag could not be retrieved from a dataobject which is one given by the series level
                return false;
            }

            bool match = false;

            if (attributeValue is IDataObjectArray)
            {
                // Stops at the first element that matches the subexpression; an empty array gives
                // no match.
                for (int i = attributeValue.NrOfElements, j = 0; j < i && match == false; j++)
                {
                    IDataObject dataObjectElement = ((IDataObjectArray) attributeValue).get_Element(j);
                    if (LogEvent.queryResult.isOn)
                    {
                        Log.LogInfo(LogEvent.queryResult, "Evaluating contains expression (" + Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess.Tag.ToString(this.tag) + ")" + EOL + subExpression + EOL + "on" + EOL + dataObjectElement);
                    }
                    // Elements are always evaluated with hierarchical search turned on.
                    match = subExpression.Evaluate(dataObjectElement, true);
                }
            }
            else if (attributeValue is IDataObject)
            {
                IDataObject element = attributeValue as IDataObject;
                if (LogEvent.queryResult.isOn)
                {
                    Log.LogInfo(LogEvent.queryResult, "Evaluating contains expression (" + Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess.Tag.ToString(this.tag) + ")" + EOL + subExpression + EOL + "on" + EOL + element);
                }
                match = subExpression.Evaluate(element, true);
            }

            if (LogEvent.queryResult.isOn)
            {
                Log.LogInfo(LogEvent.queryResult, " Match = " + match);
            }
            return match;

        }

        /// <summary>
        /// Converts the specified factory.
        /// </summary>
        /// <param name="factory">The factory.</param>
        /// <returns></returns>
        public IDataQueryExpression Convert(IDataQueryExpressionFactory factory)
        {
            if (factory == null)
            {
                return this;
            }
            // The subexpression is converted first and then wrapped by the factory.
            return factory.Contains(this.tag, this.subExpression.Convert(factory));
        }

	}
}
