using System;
using System.Text;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Query;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Query;

using CompareResult=Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.CompareResult;

namespace Zentevik.EvvaVex.Private.Base.Repository.Query
{
	/// <summary>
	/// An implementation for IPkgDataQueryExpression that
	/// represents an equals conditional.
	/// </summary>
	public class DataQueryEqualsExpression: MarshalByRefObject, IPkgDataQueryExpression
	{
		private uint							tag;
		private IDataAttributeValue				attValue;
		private IDataDictionary					dictionary;
		private bool							caseInsensitiveMatch;

		//override
		public override string ToString()
		{
			StringBuilder result = new StringBuilder();
			result.Append(DAIDictionaryUtil.GetTagName(this.tag, this.dictionary));
			result.Append(" == ");
			result.Append(this.attValue);
			return result.ToString();
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="DataQueryEqualsExpression"/> class.
        /// </summary>
        /// <param name="theTag">The tag.</param>
        /// <param name="theValue">The value.</param>
        /// <param name="dataDictionary">The data dictionary.</param>
        /// <param name="caseInsensitiveVRList">The case insensitive VR list.</param>
		public DataQueryEqualsExpression(uint theTag,
            IDataAttributeValue theValue, IDataDictionary dataDictionary, short[] caseInsensitiveVRList)
		{
			this.tag=theTag;
			this.attValue=theValue;
			this.dictionary=dataDictionary;
			// Case-insensitive matching is decided once, here, from the attribute's
			// representation; without a dictionary or a definition for the tag, matching stays
			// exact.
			if(this.dictionary != null)
			{
				IDataAttributeDefinition attDef=this.dictionary.get_AttributeDefinition(this.tag);
				if(attDef != null && DataQueryUtil.IsCaseInsensitiveMatching(attDef.DICOMRepresentation, caseInsensitiveVRList)) {
					this.caseInsensitiveMatch=true;
				}
			}
		}

        /// <summary>
        /// Evaluates the specified data object.
        /// </summary>
        /// <param name="dataObject">The data object.</param>
        /// <param name="lowestLevel">if set to <c>true</c> [lowest level].</param>
        /// <returns></returns>
        public bool Evaluate(IDataObject dataObject, bool lowestLevel)
		{
			dataObject = DAIUtil.FindTag(dataObject, tag, lowestLevel);
			if(dataObject == null)
			{
				// Same rule as the other expressions: an object without the tag only passes when
				// not searching at the lowest level.
				return !lowestLevel;
			}
			IDataAttributeValue theValue = DAIUtil.GetAttributeValue(dataObject, this.tag);
			if(theValue == null)
			{
				// An absent value matches only a null query value, and a null query value matches
				// nothing else.
				return (this.attValue == null);
			}
			if(this.attValue == null)
			{
				return false;
			}
			if(this.caseInsensitiveMatch)
			{
				// Comparison direction is query value against stored value.
				return CompareUtil.CompareStringsIgnoreCase(this.attValue, theValue) == CompareResult.EQUAL;
			}
			return this.attValue.Compare(theValue) == CompareResult.EQUAL;
		}

        /// <summary>
        /// Converts the specified factory.
        /// </summary>
        /// <param name="factory">The factory.</param>
        /// <returns></returns>
        public IDataQueryExpression Convert(IDataQueryExpressionFactory factory)
		{
			if(factory == null)
			{
				return this;
			}
			return factory.Equals(this.tag, this.attValue);
		}
	}
}
