using System.Reflection;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Threading
{
    /// <summary>
    /// Runs calls that must happen in the multi-threaded apartment. .NET on Linux has no COM
    /// apartments (GetApartmentState gives Unknown, SetApartmentState throws), so every thread
    /// counts as one and a call is made directly on the calling thread.
    /// </summary>
    public static class MtaThreadUtil
    {
        /// <summary>True: without apartments every thread may make the call.</summary>
        public static bool InMTAThread()
        {
            return true;
        }

        /// <summary>Calls method on target with the arguments, on the calling thread.</summary>
        public static object PerformCall(object target, MethodInfo method, params object[] arguments)
        {
            try
            {
                return method.Invoke(target, arguments);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}
