/*
 * An IOException for TLS failures with an optional NativeTLS result code; the message-only
 * constructor sets Reason to -1.
 */
using System.IO;

namespace Zentevik.EvvaVex.Private.Base.Tls
{
	public class TLSException : System.IO.IOException 
	{
        private int reason = -1;

		public TLSException(string s) : base(s)
		{
            reason = -1;
			
		}
        
		public TLSException(string s, int failureReason): base(s)
		{
			reason = failureReason;
		}
        
		virtual public int Reason
		{
			get
			{
				return reason;
			}
		}
	}//class TLSException
}//namespace Tls
