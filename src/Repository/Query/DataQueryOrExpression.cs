using System;
using System.Text;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Query;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Query;
using Zentevik.EvvaVex.Private.Base.Utilities.Config;
using SysEnv = System.Environment;

namespace Zentevik.EvvaVex.Private.Base.Repository.Query
{	
	/// <summary>
	/// DataQuery OR expression.
	/// </summary>
	public class DataQueryOrExpression : MarshalByRefObject, IPkgDataQueryExpression
	{
		private IPkgDataQueryExpression leftExpression;
		private IPkgDataQueryExpression rightExpression;
		/// <summary>
		/// Get the query expression as a string.
		/// </summary>
		/// <returns>The string</returns>
		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append("(");
			builder.Append(leftExpression);
			builder.Append(")");
			// The line break only affects the text form, not evaluation.
			builder.Append(SystemConstants.eol);  // for readability of output
			builder.Append("OR (");
			builder.Append(rightExpression); 
			builder.Append(")");
		
			return builder.ToString();
		}
		
		/// <summary>
		/// Create a new DataQueryOrExpression.
		/// </summary>
		/// <param name="leftExpression">The left expression.</param>
		/// <param name="rightExpression">The right expression.</param>
		public DataQueryOrExpression(IPkgDataQueryExpression leftExpression, IPkgDataQueryExpression rightExpression)
		{
			this.leftExpression = leftExpression;
			this.rightExpression = rightExpression;
		}


		/// <summary>
		/// Evaluate the query expression on the specified data object.
		/// </summary>
		/// <param name="dataObject">The data object</param>
		/// <param name="lowestLevel">Signifies if the expression is evaluated at the lowest level.</param>
		/// <returns>True if the expression is matched, false otherwise.</returns>
		public bool Evaluate(IDataObject dataObject, bool lowestLevel)
		{
			// Short-circuits, so the right side is not evaluated when the left one matches.
			return leftExpression.Evaluate(dataObject, lowestLevel) || rightExpression.Evaluate(dataObject, lowestLevel);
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

			// Both operands are converted into the target factory before they are combined.
			return factory.Or(leftExpression.Convert(factory), rightExpression.Convert(factory));
		}
	}
}
