namespace Zentevik.EvvaVex.Private.Base.DataAccess.DataObject
{

	/**
	 * DataAccess framework constants that can be used by Framework clients in the
	 * logging and trace calls.
	 */
	public class ErrorStringConstants
	{
		/**
		 * Common error text for multiplicity problems
		 */
		public const string MultiplicityError = "Multiplicity of the passed value != 1";

	}

}
