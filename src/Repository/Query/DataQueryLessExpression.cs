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
	/// Class representing the .LT. query expression.
	/// </summary>
	public class DataQueryLessExpression : MarshalByRefObject, IPkgDataQueryExpression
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
			builder.Append(" < ");
			builder.Append(attValue);
		
			return builder.ToString();
		}
		
		/// <summary>
		/// Create a new Less expression.
		/// </summary>
		/// <param name="theTag">The attribute tag</param>
		/// <param name="theValue">The value of the attribute </param>
		/// <param name="dataDictionary">The dictionary.</param>
		public DataQueryLessExpression(uint theTag, IDataAttributeValue theValue, IDataDictionary dataDictionary, short[] caseInsensitiveVRList)
		{
			tag = theTag;
			attValue = theValue;
			dictionary = dataDictionary;
			
			if (dictionary != null)
			{
				// Case handling is fixed here from the attribute's DICOM representation; without a
				// dictionary or definition the comparison keeps case.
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
				// A tag not found above the lowest level lets the record pass; at the lowest level
				// it fails.
				return !lowestLevel;
			}
			IDataAttributeValue attValue2 = DAIUtil.GetAttributeValue(dataObject, tag);
			if (attValue2 == null)
			{
				// A missing stored value matches only a null query value.
				return (attValue == null);
			}
			
			if (attValue == null)
			{
				// A stored value is never less than a null query value.
				return false;
			}

			CompareResult compareResult;
			if (caseInSensitiveMatch)
				compareResult = CompareUtil.CompareStringsIgnoreCase(attValue2, attValue);
			else	
				compareResult = attValue2.Compare(attValue);			
			
			// The stored value is the left operand, so this is true only when stored < query.
			return compareResult == CompareResult.LESS;
		}

		/// <summary>
		/// Convert the query specification into a different query specification
		/// contained in factory.
		/// </summary>
		/// <param name="factory">The factory</param>
		/// <returns>The new query specification</returns>
		/// <remarks>
		/// This method can be used to convert an abstract query into a SQL query etc.
		/// </remarks>
		public IDataQueryExpression Convert(IDataQueryExpressionFactory factory)
		{
			if (factory == null)
			{
				return this;
			}

			return factory.Less(tag, attValue);
		}
	}
}
