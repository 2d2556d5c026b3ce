using System;
using System.Text;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Query;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Query;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using SysEnv = System.Environment;

namespace Zentevik.EvvaVex.Private.Base.Repository.Query
{	
	/// <summary>
	/// Class to evaluate the .GE. on the dataset.
	/// </summary>
	public class DataQueryGreaterEqualExpression : MarshalByRefObject, IPkgDataQueryExpression
	{
		private uint tag;
		private IDataAttributeValue attValue;
		private IDataDictionary dictionary;
		private bool caseInSensitiveMatch = false;

		/// <summary>
		/// Get the query expression as a string.
		/// </summary>
		/// <returns>The string</returns>
		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append(DAIDictionaryUtil.GetTagName(tag, dictionary));
			builder.Append(" >= "); 
			builder.Append(attValue);

			return builder.ToString();
		}

		/// <summary>
		/// Creates a new Greater Equal expression.
		/// </summary>
		/// <param name="theTag">The attribute tag</param>
		/// <param name="theValue">The value of the attrbute used match against</param>
		/// <param name="dataDictionary">The dictionary.</param>
		public DataQueryGreaterEqualExpression(uint theTag, IDataAttributeValue theValue, IDataDictionary dataDictionary, short[] caseInsensitiveVRList)
		{
			tag = theTag;
			attValue = theValue;
			dictionary = dataDictionary;
			if (dictionary != null)
			{
				// Case handling is decided once, here, from the attribute's DICOM representation;
				// with no dictionary or no definition for the tag the comparison is
				// case-sensitive.
				IDataAttributeDefinition attributeDefinition = dictionary.get_AttributeDefinition(tag);
				if (attributeDefinition != null)
				{
					if ((DataQueryUtil.IsCaseInsensitiveMatching(attributeDefinition.DICOMRepresentation, caseInsensitiveVRList)))
					{
						caseInSensitiveMatch = true;
					}
				}
			}
		}


		/// <summary>
		/// Evaluate the query expression on the specified data object.
		/// </summary>
		/// <param name="dataObject">The data object</param>
		/// <param name="lowestLevel">Signifies if the expression is evaluated at the lowest level.</param>
		/// <returns>True if the expression is matched, false otherwise.</returns>
		public bool Evaluate(IDataObject dataObject, bool lowestLevel)
		{			
			dataObject = DAIUtil.FindTag(dataObject, tag, lowestLevel);
			if (dataObject == null)
			{
				// When the tag is not found above the lowest level the record is kept, so it can
				// still match further down; at the lowest level a missing tag fails the test.
				return !lowestLevel;
			}
			IDataAttributeValue attValue2 = DAIUtil.GetAttributeValue(dataObject, tag);
			if (attValue2 == null)
			{
				// A missing stored value matches only a null query value, so with a null query
				// value, >= selects records lacking the attribute.
				return (attValue == null);
			}
			
			if (attValue == null)
			{
				// A present stored value never satisfies a comparison with a null query value.
				return false;
			}

			CompareResult compareResult;
			if (caseInSensitiveMatch)
				compareResult = CompareUtil.CompareStringsIgnoreCase(attValue2, attValue);
			else	
				compareResult = attValue2.Compare(attValue);			
			
			// The stored value is the left operand, so GREATER means stored > query.
			return compareResult == CompareResult.EQUAL || compareResult == CompareResult.GREATER;
		}

		/// <summary>
		/// Convert the query specification into a different query specification
		/// contained in factory.
		/// </summary>
		/// <param name="factory">The factory</param>
		/// <returns>The new query specification</returns>
		///<remarks>
		/// This method can be used to convert an abstract query into a SQL query etc.
		///</remarks>
		public IDataQueryExpression Convert(IDataQueryExpressionFactory factory)
		{
			if (factory == null)
			{
				return this;
			}

			// Rebuilds this comparison in the target factory, which applies its own
			// case-insensitive list.
			return factory.GreaterEqual(tag, attValue);
		}
	}
}
