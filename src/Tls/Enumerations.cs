namespace Zentevik.EvvaVex.Private.Base.Tls;

/// <summary>
/// Media Repository certificate store configuration options
/// </summary>
public enum CertStoreConfig
{
    /// <summary>
    /// User store default = 0;
    /// </summary>
    StoreUser = 0,

    /// <summary>
    /// Machine store = 1;
    /// </summary>
    StoreMachine = 1,

    /// <summary>
    /// LDAP store = 2;
    /// </summary>
    StoreLDAP = 2
}

/// <summary>
/// Media Repository socket modes
/// </summary>
public enum SocketModeConfig
{
    /// <summary>
    /// Authentication + encryption default = 0;
    /// </summary>
    ModeAuthENCR = 0,

    /// <summary>
    /// Authentication only = 1 
    /// </summary>
    ModeAuthOnly = 1,

    /// <summary>
    /// Encryption only = 2;
    /// </summary>
    ModeENCROnly = 2,

    /// <summary>
    /// Normal = 3;
    /// </summary>
    ModeNormal = 3
}

/// <summary>
/// Media Repository encryption algorithm
/// </summary>
public enum EncryptionAlgorithm
{
    /// <summary>
    /// TLS_RSA_EXPORT_WITH_RC2_CBC_40_MD5
    /// </summary>
    RSA_RC2_MD5 = 0,

    /// <summary>
    /// TLS_RSA_EXPORT_WITH_RC4_40_MD5
    /// </summary>
    RSA_RC4_MD5 = 1,

    /// <summary>
    /// TLS_RSA_EXPORT_WITH_RC4_40_SHA_LOW
    /// </summary>
    RSA_RC4_SHA = 2,

    /// <summary>
    /// TLS_RSA_EXPORT1024_WITH_DESC_CBC_SHA
    /// </summary>
    RSA_DES_SHA = 3,

    /// <summary>
    /// TLS_RSA_WITH_3DES_EDE_CBC_SHA
    /// </summary>
    RSA_3DES_SHA = 4,

    /// <summary>
    /// TLS_RSA_WITH_NULL_SHA
    /// </summary>
    RSA_NULL_SHA = 5
}
