using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Query;
using System;
using System.Text;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess;

using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Query;

namespace Zentevik.EvvaVex.Private.Base.Repository.Query
{
	/// <summary>
	/// An implementation for <see cref="IPkgDataQueryExpression"/>
	/// that represents an exists conditional.
	/// </summary>
	public class DataQueryExistsExpression: MarshalByRefObject, IPkgDataQueryExpression
	{
		private uint						tag;
		private IDataDictionary				dictionary;

		//override
		public override string ToString()
		{
			StringBuilder result = new StringBuilder();
			result.Append("EXISTS ");
			result.Append(DAIDictionaryUtil.GetTagName(this.tag, this.dictionary));
			return result.ToString();
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="DataQueryExistsExpression"/> class.
        /// </summary>
        /// <param name="theTag">The tag.</param>
        /// <param name="dataDictionary">The data dictionary.</param>
		public DataQueryExistsExpression(uint theTag, IDataDictionary dataDictionary)
		{
			this.tag=theTag;
			this.dictionary=dataDictionary;
		}


        /// <summary>
        /// Evaluates the specified data object.
        /// </summary>
        /// <param name="dataObject">The data object.</param>
        /// <param name="lowestLevel">if set to <c>true</c> [lowest level].</param>
        /// <returns></returns>
        public bool Evaluate(IDataObject dataObject, bool lowestLevel)
		{
			dataObject = DAIUtil.FindTag(dataObject, this.tag, lowestLevel);

			// Outside the lowest level this is always true, so EXISTS only filters when searching
			// at the lowest level.
			return (dataObject != null || !lowestLevel);
		}

        /// <summary>
        /// Converts the specified factory.
        /// </summary>
        /// <param name="factory">The factory.</param>
        /// <returns></returns>
        public IDataQueryExpression Convert(IDataQueryExpressionFactory factory)
		{
			if(factory == null)
			{
				return this;
			}
			// Only the tag is passed on; the dictionary is kept for ToString alone.
			return factory.Exists(this.tag);
		}
	}
}
