namespace Zentevik.EvvaVex.Public.Interfaces.Job.Performer
{
    /// <summary>
    /// How a performer runs its steps. The performer and the scheduler name the two modes in their
    /// own words; the names of one mode share its number.
    /// </summary>
    public enum PerformerRunMode
    {
        /// <summary>All steps one after another.</summary>
        NORMAL = 0,
        /// <summary>The scheduler's name for NORMAL.</summary>
        Auto = NORMAL,

        /// <summary>Parks after each step until resumed.</summary>
        WAIT_AFTER_STEP = 1,
        /// <summary>The scheduler's name for WAIT_AFTER_STEP.</summary>
        SingleStep = WAIT_AFTER_STEP
    }
}
