using Zentevik.EvvaVex.Private.Base.Utilities.Collections;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Query;

namespace Zentevik.EvvaVex.Private.Base.Repository.Client
{
	/// <summary>
	/// Contains information that defines a query on this universe.
	/// This consists of three sets:
	/// <li>Domain - Defines the domain that the query would be executed on.</li>
	/// <li>ObjectTypes - The numeric ids(inegers) of the object types that would be searched for in the query.
	/// This must be a subset of types in the <code>Domain.</code></li>
	/// FilterExpression - The expression that would be used to filter the objects for a query on this universe.
	///  Any field referenced in this expression must belong to a UDM belonging to the Domain.
	/// </summary>
	public class QueryDefinition
	{
		private Set domain;
		private Set objectTypes;
		private IPkgDataQueryExpression expression;


		/// <summary>
		/// The three sets are stored as given, with no copy and no check that the object types or
		/// filter fields fit the domain; callers must keep that rule themselves.
		/// </summary>
		public QueryDefinition(Set theDomain, Set theObjectTypes, IPkgDataQueryExpression theExpression)
		{
			this.domain = theDomain;
			this.objectTypes = theObjectTypes;
			this.expression = theExpression;
		}



		public virtual Set GetDomain()
		{
			return this.domain;
		}

		/// <summary>
		/// Replacing the domain does not revisit the object types or expression, so they may stop
		/// being a subset of the new domain.
		/// </summary>
		public virtual void SetDomain(Set value)
		{
			this.domain = value;
		}


		public virtual Set GetObjectTypes()
		{
			return this.objectTypes;
		}

		public virtual void SetObjectTypes(Set value)
		{
			this.objectTypes = value;
		}

		public virtual IPkgDataQueryExpression GetExpression()
		{
			return this.expression;
		}

		public virtual void SetExpression(IPkgDataQueryExpression value)
		{
			this.expression = value;
		}
	}
}
