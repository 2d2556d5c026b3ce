/*
 * Holds the parts of a query as settable properties: object type, filter expression and sort
 * attributes. When Expression is set, the expression's dictionary is also captured if the
 * expression provides one. ToString uses that dictionary to render the query.
 */
using System;
using System.Collections;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Query;
using Zentevik.EvvaVex.Public.Exceptions;

namespace Zentevik.EvvaVex.Private.Base.Repository.Query
{
	public class DataQuery : MarshalByRefObject, IDataQuery
	{
		string                objectType;
		IDataQueryExpression  expression;
		IList                 sortAttributes;
		IDataDictionary		  dictionary;

		#region IDataQuery Members

		public string ObjectType
		{
			set
			{
				this.objectType = value;

			}
			get
			{
				return this.objectType;
			}

		}

		public IDataQueryExpression Expression
		{
			set
			{
				this.expression = value;
				// Cleared first, so an expression without a dictionary does not keep the
				// dictionary of a previous expression.
				this.dictionary = null;
				if(this.expression is IGetDataDictionary)
				{
					this.dictionary = ((IGetDataDictionary) expression).Dictionary;
				}
			}
			get
			{
				return this.expression;
			}
		}

		public IList SortAttributes
		{
			set
			{
				this.sortAttributes = value;
			}
			get
			{
				return this.sortAttributes;
			}
		}

		#endregion

		//override
		public override string ToString()
		{
			// The dictionary may be null here if no expression supplied one.
			return DAIToString.ComposeDataQueryToString(this, (dictionary));
		}

	}
}
