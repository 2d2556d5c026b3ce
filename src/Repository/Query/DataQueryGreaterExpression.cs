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
	/// Class representing the .GT. query expression on the dataset.
	/// </summary>
	public class DataQueryGreaterExpression : MarshalByRefObject, IPkgDataQueryExpression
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
			builder.Append(" > ");
			builder.Append(attValue);
		
			return builder.ToString();
		}
		

		/// <summary>
		/// Creates a new DataQueryGreaterExpression object.
		/// </summary>
		/// <param name="theTag">The attribute tag</param>
		/// <param name="theValue">The value of the attribute used to match against.</param>
		/// <param name="dataDictionary">The dictionary.</param>
		public DataQueryGreaterExpression(uint theTag, IDataAttributeValue theValue, IDataDictionary dataDictionary, short[] caseInsensitiveVRList)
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
				// A tag not found above the lowest level lets the record pass so deeper levels can
				// decide; at the lowest level the test fails.
				return !lowestLevel;
			}
			IDataAttributeValue attValue2 = DAIUtil.GetAttributeValue(dataObject, tag);
			if (attValue2 == null)
			{
				// A missing stored value matches only when the query value is also null.
				return (attValue == null);
			}
			
			if (attValue == null)
			{
				// A stored value never compares greater than a null query value.
				return false;
			}
			
			CompareResult compareResult;
			if (caseInSensitiveMatch)
				compareResult = CompareUtil.CompareStringsIgnoreCase(attValue2, attValue);
			else	
				compareResult = attValue2.Compare(attValue);			
			
			// The stored value is the left operand, so this is true only when stored > query;
			// EQUAL gives false.
			return compareResult == CompareResult.GREATER;
		}

		/// <summary>
		/// Convert the query specification into a different query specification
		/// contained in factory.
		/// </summary>
		/// <param name="factory">The factory</param>
		/// <returns>The new query specification</returns>
		public IDataQueryExpression Convert(IDataQueryExpressionFactory factory)
		{
			if (factory == null)
			{
				return this;
			}

			return factory.Greater(tag, attValue);
		}
	}
}
