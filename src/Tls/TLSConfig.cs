/*
 * Holds the certificate store selector and store path that NativeTLS.TlsInit hands to the native
 * init call.
 */
namespace Zentevik.EvvaVex.Private.Base.Tls
{
	public class TLSConfig
	{
		private int    certificateStore;
    private string certificateStorePath;
		public int CertificateStore
		{
		    get {return certificateStore;}
		    set {certificateStore = value;}
		}

    public string CertificateStorePath {
            get {return certificateStorePath; }
            set {certificateStorePath = value; }
    }


    public TLSConfig() {}
	}
}
