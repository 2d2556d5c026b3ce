using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.DataObject
{
	/// <summary>
	/// Verifier for PMSVR data objects array's.
	/// This verifier doesn't recurse deeply into the dataobject's and dataobject array's, it only checks
	/// whether they implement the right interface and nothing beyond that.
	/// </summary>
	public sealed class PMSVRDataObjectArrayAttributeValueVerifier : IDataAttributeVerifier
	{
		#region constants
		private const string NOT_A_DATAOBJECTARRAY_MSG = "Attribute value not of type 'IDataObjectArray'";
		private const string NOT_A_DATAOBJECT_MSG = "DataObjectArray attribute value not of type 'IDataObject'";
		#endregion constants

		#region data
		private string lastErrorMessage = null;
		#endregion data

		#region IDataAttributeVerifier implementations
		/// <summary>
		/// Simply check if the value is of the right type according to the data attribute definition.
		/// </summary>
		/// <param name="attributeValue">the value to verify</param>
		/// <returns>true when allright, otherwise false; the errormessage is stored to be queried by 'LastErrorMessage'</returns>
		public bool VerifyValue(IDataAttributeValue attributeValue)
		{
			bool allOk = false;
			this.lastErrorMessage = null;

			// A null array counts as valid; only the interface of each element is checked, not its
			// content.
			if (attributeValue == null)
			{
				allOk = true;
			}
			else
			{
				allOk = ( attributeValue is IDataObjectArray );
				if (!allOk)
				{
					this.lastErrorMessage = NOT_A_DATAOBJECTARRAY_MSG;
				}
				else 
				{
					int nr = attributeValue.NrOfElements;
					int ix;

					IDataObjectArray doArray = ( attributeValue as IDataObjectArray );
					// Stops at the first element that is not an IDataObject. The loop counter has
					// already moved one past it, hence ix - 1 in the message, e.g. a bad element 2
					// leaves ix at 3.
					for(ix = 0; (ix < nr) && (allOk != false); ix++)
					{
						object element = doArray[ix];
						allOk = ( element is IDataObject );
					}
					if (!allOk)
					{
						this.lastErrorMessage = NOT_A_DATAOBJECT_MSG + " at index: " + (ix - 1);
					}
				}

			}
			return allOk;
		}
		#endregion IDataAttributeVerifier implementations

		#region properties
		public string LastErrorMessage
		{
			get
			{
				return this.lastErrorMessage;
			}
		}
		#endregion properties
	}
}
