namespace Zentevik.EvvaVex.Public.Interfaces.Job
{
    /// <summary>
    /// Cancel and abort requests of a job or performer, and the flags they set.
    /// </summary>
    public interface ICancel
    {
        /// <summary>Asks to stop the work at the next step boundary.</summary>
        void CancelRequest();

        /// <summary>Asks to stop the work at once.</summary>
        void AbortRequest();

        /// <summary>True once a cancel has been requested.</summary>
        bool CancelFlag { get; }

        /// <summary>True once an abort has been requested.</summary>
        bool AbortFlag { get; }
    }
}
