using System;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Query;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Query;
using SysEnv = System.Environment;

namespace Zentevik.EvvaVex.Private.Base.Repository.Query
{		
	/// <summary>
	/// Class to create query expressions. This is the only way by which
	/// a client can create query expressions.
	/// </summary>
	public class DataQueryExpressionFactory : MarshalByRefObject, IDataQueryExpressionFactory
	{
		
		/// <summary>
		/// Used by Contains, Exists and the comparison expressions to look up attribute
		/// definitions; it stays null when the parameterless constructor is used.
		/// </summary>
		private IDataDictionary dictionary;
		/// <summary>
		/// When null or empty, the comparison and match expressions built here compare with case,
		/// as each only ignores case if its attribute's DICOM representation is in this list.
		/// </summary>
		private short[] caseInsensitiveVRList;

		/// <summary>
		/// Creates a new DataQueryExpression factory
		/// </summary>
		public DataQueryExpressionFactory()
		{
		}
	

		/// <summary>
		/// Creates a new DataQueryExpression factory.
		/// </summary>
		/// <param name="dataDictionary">The data dictionary used for evaluating matching expressions (like, != etc.).</param>
		public DataQueryExpressionFactory(IDataDictionary dataDictionary)
		{
			dictionary = dataDictionary;
		}

		/// <summary>
		/// Creates a factory whose comparison and match expressions ignore case for attributes
		/// whose DICOM representation appears in theCaseInsensitiveVRList.
		/// </summary>
		public DataQueryExpressionFactory(IDataDictionary dataDictionary, short[] theCaseInsensitiveVRList)
		{
			dictionary = dataDictionary;
			caseInsensitiveVRList = theCaseInsensitiveVRList;
		}

		/// <summary>
		/// Returns a query expression which is always true.
		/// </summary>
		/// <returns>The query expression</returns>
		public virtual IDataQueryExpression AlwaysTrue()
		{			
			return new DataQueryTrueExpression();
		}
		
		/// <summary>
		/// Converts 2 query expression into 1 AND query expression.
		/// </summary>
		/// <param name="firstExpression">First query expression</param>
		/// <param name="secondExpression">Second query expression</param>
		/// <returns>The AND combination of the 2 expressions.</returns>
		public virtual IDataQueryExpression And(IDataQueryExpression firstExpression, IDataQueryExpression secondExpression)
		{			
			// The casts throw InvalidCastException for expressions that do not implement
			// IPkgDataQueryExpression, so only expressions built by a factory of this kind can be
			// combined.
			return new DataQueryAndExpression((IPkgDataQueryExpression) firstExpression, (IPkgDataQueryExpression) secondExpression);
		}
		
		/// <summary>
		/// Converts 2 query expression into 1 OR query expression.
		/// </summary>
		/// <param name="firstExpression">First query expression</param>
		/// <param name="secondExpression">Second query expression</param>
		/// <returns>The OR combination of the 2 expressions.</returns>
		public virtual IDataQueryExpression Or(IDataQueryExpression firstExpression, IDataQueryExpression secondExpression)
		{
			// Both operands must implement IPkgDataQueryExpression, otherwise the cast throws.
			return new DataQueryOrExpression((IPkgDataQueryExpression) firstExpression, (IPkgDataQueryExpression) secondExpression);
		}
		
		/// <summary>
		/// Creates the negation of expression
		/// </summary>
		/// <param name="expression">The specified expression</param>
		/// <returns>The negation.</returns>
		public virtual IDataQueryExpression Not(IDataQueryExpression expression)
		{			
			// The operand must implement IPkgDataQueryExpression, otherwise the cast throws.
			return new DataQueryNotExpression((IPkgDataQueryExpression) expression);
		}

		/// <summary>
		/// Creates a Contains query expression for the specified tag.
		/// </summary>
		/// <param name="tag">The attribute tag for which the query has to be performed</param>
		/// <param name="subquery">The sub query on the attribute, specify null for any value.</param>
		/// <returns>The Contains query expression.</returns>
		public virtual IDataQueryExpression Contains(uint tag, IDataQueryExpression subquery)
		{
			// A null subquery is passed on as is, meaning any value of the attribute.
			return new DataQueryContainsExpression(tag, (IPkgDataQueryExpression) subquery, dictionary);
		}

		/// <summary>
		/// Creates a IsPresent query expression for the specified tag.s
		/// </summary>
		/// <param name="tag">The attribute tag for which the query has to be performed</param>
		/// <returns>The IsPresent query expression.</returns>
		public virtual IDataQueryExpression Exists(uint tag)
		{
			return new DataQueryExistsExpression(tag, dictionary);
		}

		/// <summary>
		/// Creates an equality expression, where the value of the specified
		/// attribute is equal to the specified value.
		/// </summary>
		/// <param name="tag">Then attribute.</param>
		/// <param name="attValue">The value of the attribute.</param>
		/// <returns>The equality query expression.</returns>
		public virtual IDataQueryExpression Equals(uint tag, IDataAttributeValue attValue)
		{
			// The case-insensitive list is resolved once, inside the expression's constructor, so
			// a change to it later does not affect expressions already built.
			return new DataQueryEqualsExpression(tag, attValue, dictionary, caseInsensitiveVRList);
		}

		/// <summary>
		/// Creates a query expression where the value of the specified attribute
		/// is less than to the specified value.
		/// </summary>
		/// <param name="tag">Then attribute.</param>
		/// <param name="attValue">The value of the attribute.</param>
		/// <returns>The less than query expression.</returns>
		public virtual IDataQueryExpression Less(uint tag, IDataAttributeValue attValue)
		{
			return new DataQueryLessExpression(tag, attValue, dictionary, caseInsensitiveVRList);
		}		

		/// <summary>
		/// Creates a query expression where the value of the specified attribute
		/// is less than or equal to the specified value.
		/// </summary>
		/// <param name="tag">Then attribute.</param>
		/// <param name="attValue">The value of the attribute.</param>
		/// <returns>The less than or equal to query expression.</returns>
		public virtual IDataQueryExpression LessEqual(uint tag, IDataAttributeValue attValue)
		{			
			return new DataQueryLessEqualExpression(tag, attValue, dictionary, caseInsensitiveVRList);
		}


		/// <summary>
		/// Creates a query expression where the value of the specified attribute
		/// is greater than the specified value.
		/// </summary>
		/// <param name="tag">Then attribute.</param>
		/// <param name="attValue">The value of the attribute.</param>
		/// <returns>The greater than query expression.</returns>
		public virtual IDataQueryExpression Greater(uint tag, IDataAttributeValue attValue)
		{
			return new DataQueryGreaterExpression(tag, attValue, dictionary, caseInsensitiveVRList);
		}

		/// <summary>
		/// Creates a query expression where the value of the specified attribute
		/// is greater than or equal to the specified value.
		/// </summary>
		/// <param name="tag">Then attribute.</param>
		/// <param name="attValue">The value of the attribute.</param>
		/// <returns>The greater than or equal to query expression.</returns>
		public virtual IDataQueryExpression GreaterEqual(uint tag, IDataAttributeValue attValue)
		{			
			return new DataQueryGreaterEqualExpression(tag, attValue, dictionary, caseInsensitiveVRList);
		}

		
		/// <summary>
		/// Creates a query to do wild card matches on a string attribute value. Specification of * and ? are allowed.
		/// </summary>
		/// <param name="tag">The attribute tag on which the match has to be performed.</param>
		/// <param name="wildcardString">The string wildcard string.</param>
		/// <returns>The query expression.</returns>
		public virtual IDataQueryExpression Matches(uint tag, string wildcardString)
		{			
			// Passing a null wildcardString is allowed, since the expression only lowercases it
			// when it is not null.
			return new DataQueryMatchesExpression(tag, wildcardString, dictionary, caseInsensitiveVRList);
		}
	}
}
