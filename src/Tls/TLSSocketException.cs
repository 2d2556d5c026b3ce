namespace Zentevik.EvvaVex.Private.Base.Tls;

using System;
using System.IO;

/// <summary>
/// TLSSocketExcepiton object
/// </summary>
public class TLSSocketException : IOException
{
    /// <summary>
    /// Failure reason
    /// </summary>
    private int reason = -1;

    /// <summary>
    /// Constructor for TLSSocketException 
    /// </summary>
    /// <param name="s"></param>
    public TLSSocketException(System.String s) : base(s)
    {
        // -1 marks an exception that carries no specific native reason code.
        reason = -1;
    }

    /// <summary>
    /// Constructor for TLSSocketException
    /// </summary>
    /// <param name="s"></param>
    /// <param name="failureReason"></param>
    public TLSSocketException(System.String s, int failureReason) : base(s)
    {
        // Holds the native or socket error code that caused the failure, as passed by the thrower.
        reason = failureReason;
    }

    /// <summary>
    /// Reason
    /// </summary>
    public virtual int Reason
    {
        get
        {
            return reason;
        }
    }
}
