namespace Zentevik.EvvaVex.Public.Exceptions
{
    /// <summary>
    /// An exception that brings the error code (and sub-code) a failed performer reports.
    /// </summary>
    public interface IErrorReport
    {
        /// <summary>The error code; 0 when none was given.</summary>
        int ErrorCode { get; }

        /// <summary>The sub error code; 0 when none was given.</summary>
        int SubErrorCode { get; }
    }
}
