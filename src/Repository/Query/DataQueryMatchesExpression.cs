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
		/// DataQuery matches expression.
		/// </summary>
		public class DataQueryMatchesExpression : MarshalByRefObject, IPkgDataQueryExpression
		{
		private uint tag;
		private IDataDictionary dictionary;
		private Match matcher;
		private bool caseInsensitiveMatch = false;		
		/// <summary>
		/// Get the query expression as a string.
		/// </summary>
		/// <returns>The string</returns>
		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append(DAIDictionaryUtil.GetTagName(tag, dictionary));
			builder.Append(" LIKE ");
			builder.Append("\"");
			builder.Append(matcher.WildCardString);
			builder.Append("\"");
		
			return builder.ToString();
		}
		
		/// <summary>
		/// Create a new DataQueryMatchesExpression object.
		/// </summary>
		/// <param name="theTag">The attribute tag</param>
		/// <param name="wildCardString">The match string.</param>
		/// <param name="dataDictionary">The dicitionary.</param>
		public DataQueryMatchesExpression(uint theTag, string wildCardString, IDataDictionary dataDictionary, short[] caseInsensitiveVRList)
		{
			tag = theTag;
			dictionary = dataDictionary; 

			if (dictionary != null)
			{
				IDataAttributeDefinition attributeDefinition = dictionary.get_AttributeDefinition(tag);
				if (attributeDefinition != null)
				{
					if ((DataQueryUtil.IsCaseInsensitiveMatching(attributeDefinition.DICOMRepresentation, caseInsensitiveVRList)))
					{
						caseInsensitiveMatch = true;
						if (wildCardString != null)
						{
							// The pattern is lowercased once here and each stored value is
							// lowercased in Evaluate, so both sides compare in lowercase; e.g.
							// "Sm*" becomes "sm*" and matches "SMITH".
							wildCardString = wildCardString.ToLower();
						}
					}
				}
			}
			// Because the lowercased pattern is kept, ToString and Convert pass on the lowercased
			// form.
			matcher = new Match(wildCardString);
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
			string val = null;
			IDataAttributeValue attValue = DAIUtil.GetAttributeValue(dataObject, tag);
			if (attValue != null)
			{
				if (attValue is IStringArray)
				{
					// A multi-valued string matches if any element matches; with zero elements the
					// result is false.
					int nrOfMultiplicity = attValue.NrOfElements;
					int i = 0;
					bool matchFound = false;
					for (; !matchFound && i < nrOfMultiplicity; i++)
					{
						val = ((IStringArray) attValue).get_Element(i);
						if (caseInsensitiveMatch && val != null)
						{
							// Elements are lowercased one by one so the comparison matches the
							// lowercased pattern.
							val = val.ToLower();
						}
						matchFound = matcher.Matches(val);
					}
					return matchFound;
				}
				else if (attValue is IString)
				{
					val = ((IString) attValue).Value;
				}
				else
				{
					// Non-string values are matched against their string form.
					val = DAIUtil.GetStringRepresentationOfValue(attValue);
				} 
			}

			if (caseInsensitiveMatch && val != null)
			{
				val = val.ToLower();
			}

			// Reached with val null when the attribute has no value; the result then rests on how
			// Match treats a null.
			return matcher.Matches(val);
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

			return factory.Matches(tag, matcher.WildCardString);
		}
	}
}
