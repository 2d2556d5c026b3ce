namespace Zentevik.EvvaVex.Public.Interfaces.Job.Performer
{
    /// <summary>
    /// The state of a performer, numbered as DORLELIOPerformerConstants numbers it.
    /// </summary>
    public enum PerformerStatus
    {
        /// <summary>Not started (PERFORMER_UNDEFINED).</summary>
        UNKNOWN = 0,
        /// <summary>Running its steps (PERFORMER_RUNNING).</summary>
        RUNNING = 1,
        /// <summary>Parked between two steps until resumed (PERFORMER_WAIT_STEP).</summary>
        IDLE = 2,
        /// <summary>All steps done (PERFORMER_FINISHED).</summary>
        FINISHED = 3,
        /// <summary>Failed, cancelled or aborted (PERFORMER_FAILED).</summary>
        REJECTED = 4
    }
}
