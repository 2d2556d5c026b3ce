/*
 * Reports a failed TLS authentication as an IOException that keeps the peer certificate name and
 * the NativeTLS code behind the failure, passed as reason by TLSServerSocket.Accept.
 */
using System.IO;

namespace Zentevik.EvvaVex.Private.Base.Tls
{
	public class TLSAuthException : System.IO.IOException	
	{
        private string peerName = null;
        private int    reason   = 0;

		public TLSAuthException( string s, int areason, string peer ) : base(s)
		{
			peerName = peer;
            reason = areason;

		}


		virtual public string	PeerCertName
		{
			get
			{
				return peerName;
			}
		}

        virtual public int Reason
        {
            get
            {
                return reason;
            }
        }
	}//class TLSAuthException


}//namespace Tls
