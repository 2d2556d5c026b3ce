using System;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Query;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Query;

namespace Zentevik.EvvaVex.Private.Base.Repository.Query
{	
	/// <summary>
	/// Class representing the truth query expression.
	/// </summary>
	public class DataQueryTrueExpression : MarshalByRefObject, IPkgDataQueryExpression
	{
		
		/// <summary>
		/// Get the query expression as a string.
		/// </summary>
		/// <returns>The string</returns>
		public override string ToString()
		{
			// This text form is fixed and does not depend on any record.
			return ".TRUE.";
		}
		
		/// <summary>
		/// Creates a new DataQueryTrueExpression
		/// </summary>
		public DataQueryTrueExpression()
		{
		}


		/// <summary>
		/// Evaluate the query expression on the specified data object.
		/// </summary>
		/// <param name="dataObject">The data object</param>
		/// <param name="lowestLevel">Signifies if the expression is evaluated at the lowest level.</param>
		/// <returns>True if the expression is matched, false otherwise.</returns>
		public bool Evaluate(IDataObject dataObject, bool lowestLevel)
		{
			// Matches every record at every level, whatever the value of lowestLevel.
			return true;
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

			// Converts to the target factory's own always-true expression.
			return factory.AlwaysTrue();
		}
	}
}
