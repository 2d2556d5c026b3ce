using System;
using System.Text;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Query;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Query;
using SysEnv = System.Environment;

namespace Zentevik.EvvaVex.Private.Base.Repository.Query
{	
	/// <summary>
	/// Class to implement the .NOT. query expression
	/// </summary>
	public class DataQueryNotExpression : MarshalByRefObject, IPkgDataQueryExpression
	{
		private IPkgDataQueryExpression expression;

		/// <summary>
		/// Get the query expression as a string.
		/// </summary>
		/// <returns>The string</returns>
		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append("NOT (");
			builder.Append(expression);
			builder.Append(")");
		
			return builder.ToString();
		}
		
		/// <summary>
		/// Create a new DataQueryNoteExpression.
		/// </summary>
		/// <param name="theExpression">The query expression</param>
		public DataQueryNotExpression(IPkgDataQueryExpression theExpression)
		{
			expression = theExpression;
		}


		/// <summary>
		/// Evaluate the query expression on the specified data object.
		/// </summary>
		/// <param name="dataObject">The data object</param>
		/// <param name="lowestLevel">Signifies if the expression is evaluated at the lowest level.</param>
		/// <returns>True if the expression is matched, false otherwise.</returns>
		public bool Evaluate(IDataObject dataObject, bool lowestLevel)
		{
			// Above the lowest level every record passes, since a negation cannot be decided
			// before the lowest level is reached.
			if (!lowestLevel)
			{
				return true;
			}
			return !expression.Evaluate(dataObject, lowestLevel);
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

			// The operand is converted first so the negation is built entirely from the target
			// factory's expressions.
			return factory.Not(expression.Convert(factory));
		}
	}
}
