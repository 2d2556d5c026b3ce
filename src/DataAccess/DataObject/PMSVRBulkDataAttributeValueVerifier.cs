using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.DataObject
{
	/// <summary>
	/// Verifier for PMSVR bulk data.
	/// </summary>
	public sealed class PMSVRBulkDataAttributeValueVerifier : IDataAttributeVerifier
	{
		#region constants
		private const string NOT_BULKDATA_MSG = "Attribute value not of type 'IBulkData'";
		private const string ILLEGAL_BULKDATA_MSG = "Illegal bulk data, not in fixed mode";
		#endregion constants

		#region data
		private string lastErrorMessage = null;
		#endregion data

		#region IDataAttributeVerifier implementations
		/// <summary>
		/// Checks if the value is of the right type according to the data attribute definition and if the bulk data is in 
		/// fixed mode.
		/// </summary>
		/// <param name="attributeValue">the value to verify</param>
		/// <returns>true when allright, otherwise false; the errormessage is stored to be queried by 'LastErrorMessage'</returns>
		public bool VerifyValue(IDataAttributeValue attributeValue)
		{
			bool allOk = false;
			// Cleared on each call, so LastErrorMessage only describes the latest verification.
			this.lastErrorMessage = null;

			// A null value counts as valid and leaves no message.
			if (attributeValue == null)
			{
				allOk = true;
			}
			else
			{
				allOk = ( attributeValue is IBulkData );
				if (allOk)
				{
					// Bulk data of the right type still fails when it is not in fixed mode.
					allOk = ((IBulkData) attributeValue).IsFixed;
					if (!allOk)
					{
						this.lastErrorMessage = ILLEGAL_BULKDATA_MSG;
					}
				}
				else
				{
					this.lastErrorMessage = NOT_BULKDATA_MSG;
				}
			}
			return allOk;
		}
		#endregion IDataAttributeVerifier implementations

		#region properties
		/// <summary>
		/// Null after a passing VerifyValue, otherwise the message of the last failure.
		/// </summary>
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
