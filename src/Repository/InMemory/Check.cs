/*
 * Reports whether single flags of a Checks value are set, by masking its 16-bit form.
 */
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Base.Repository.InMemory
{
	static class Check
	{
		internal static bool Bulk( Checks check )
		{
			return IsSet( check, Checks.Bulk );
		}

		internal static bool DataObject( Checks check )
		{
			return IsSet( check, Checks.DataObject );
		}

		static bool IsSet( Checks check, Checks oneBitOnly )
		{
			// True only when every bit of the mask is present in check.
			return ( ( (ushort) check ) & (ushort) oneBitOnly ) == (ushort) oneBitOnly;
		}
	}
}
