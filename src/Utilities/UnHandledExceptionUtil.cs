using System;
using Zentevik.EvvaVex.Private.Base.Utilities.Config;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

namespace Zentevik.EvvaVex.Private.Base.Utilities
{
    /// <summary>Reports exceptions that were caught so they do not end the program.</summary>
    public static class UnHandledExceptionUtil
    {
        /// <summary>In test mode (SystemConstants.TestMode) the exception is written to standard error as an error.</summary>
        public static void ShowExceptionInTestMode(string message, Exception e)
        {
            if (SystemConstants.TestMode)
            {
                Log.LogNonRecoverableError(null, message, e);
            }
        }
    }
}
