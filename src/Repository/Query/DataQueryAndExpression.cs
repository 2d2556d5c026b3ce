using System;
using System.Text;
using Zentevik.EvvaVex.Private.Base.Utilities.Config;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Query;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Query;

namespace Zentevik.EvvaVex.Private.Base.Repository.Query
{
	/// <summary>
	/// An implementation for <see cref="IPkgDataQueryExpression"/> that
	/// represents an and conditional.
	/// </summary>
	public class DataQueryAndExpression: MarshalByRefObject, IPkgDataQueryExpression
	{
		/// <summary>
		/// Operands are stored as given; Evaluate and Convert call into them without null checks.
		/// </summary>
		private IPkgDataQueryExpression	leftExpression;
		private IPkgDataQueryExpression	rightExpression;

		//override
		public override string ToString()
		{
			StringBuilder result = new StringBuilder();
			result.Append("(");
			result.Append(leftExpression);
			result.Append(")");
			result.Append(SystemConstants.eol);
			result.Append("AND (");
			result.Append(rightExpression);
			result.Append(")");
			return result.ToString();
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="DataQueryAndExpression"/> class.
        /// </summary>
        /// <param name="leftExpression">The left expression.</param>
        /// <param name="rightExpression">The right expression.</param>
		public DataQueryAndExpression(IPkgDataQueryExpression leftExpression,
		IPkgDataQueryExpression rightExpression)
		{
			this.leftExpression	= leftExpression;
			this.rightExpression	= rightExpression;
		}

        /// <summary>
        /// Evaluates the specified data object.
        /// </summary>
        /// <param name="dataObject">The data object.</param>
        /// <param name="lowestLevel">if set to <c>true</c> [lowest level].</param>
        /// <returns></returns>
        public bool Evaluate(IDataObject dataObject, bool lowestLevel)
		{
			// Short-circuits, so the right side is not evaluated once the left side is false.
			return leftExpression.Evaluate(dataObject, lowestLevel) && rightExpression.Evaluate(dataObject, lowestLevel);
		}

        /// <summary>
        /// Converts the specified factory.
        /// </summary>
        /// <param name="factory">The factory.</param>
        /// <returns></returns>
        public IDataQueryExpression Convert(IDataQueryExpressionFactory factory)
		{
			// A null factory returns this expression unchanged; otherwise both operands are
			// converted first and then combined by the factory.
			if(factory == null)
			{
				return this;
			}
			return factory.And(leftExpression.Convert(factory), rightExpression.Convert(factory));
		}
	}
}
