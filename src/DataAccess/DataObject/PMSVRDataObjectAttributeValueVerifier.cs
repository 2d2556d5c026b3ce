using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.DataObject
{
	/// <summary>
	/// Verifier for PMSVR data objects.
	/// This verifier doesn't recurse deeply into the dataobject, it only checks whether it implements
	/// the right interface and nothing beyond that.
	/// </summary>
	public sealed class PMSVRDataObjectAttributeValueVerifier : IDataAttributeVerifier
	{
		#region constants
		private const string NOT_A_DATAOBJECT_MSG = "DataObject attribute value not of type 'IDataObject'";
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

			// A null value passes; a non-null value only needs to implement IDataObject.
			if (attributeValue == null)
			{
				allOk = true;
			}
			else
			{
				allOk = ( attributeValue is IDataObject );
				if (!allOk)
				{
					this.lastErrorMessage = NOT_A_DATAOBJECT_MSG;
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
