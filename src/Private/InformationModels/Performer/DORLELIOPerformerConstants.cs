namespace Zentevik.EvvaVex.Private.InformationModels.Performer
{
    /// <summary>
    /// A performer's status numbers (PerformerStatus numbers them the same way), their names, the
    /// names of the run modes, and the technical error code of a failure without its own code.
    /// </summary>
    public static class DORLELIOPerformerConstants
    {
        /// <summary>Not started; as an error code: no code given.</summary>
        public const int PERFORMER_UNDEFINED = 0;

        /// <summary>Running its steps.</summary>
        public const int PERFORMER_RUNNING = 1;

        /// <summary>Parked between two steps.</summary>
        public const int PERFORMER_WAIT_STEP = 2;

        /// <summary>All steps done.</summary>
        public const int PERFORMER_FINISHED = 3;

        /// <summary>Failed.</summary>
        public const int PERFORMER_FAILED = 4;

        /// <summary>
        /// The technical error code of a failure that brings no code of its own. Like 0 (no
        /// error), it is overwritten by a later, more specific code.
        /// </summary>
        public const int PERFORMER_TECHNICAL_ERROR = 1;

        /// <summary>The names of the status numbers 0 to 4.</summary>
        public static readonly string[] performerStatusStrings = { "UNDEFINED", "RUNNING", "WAIT_STEP", "FINISHED", "FAILED" };

        /// <summary>The names of the PerformerRunMode numbers 0 and 1.</summary>
        public static readonly string[] performerRunModeStrings = { "NORMAL", "WAIT_AFTER_STEP" };
    }
}
