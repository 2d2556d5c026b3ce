namespace Zentevik.EvvaVex.Private.Base.Job.Queue
{
    /// <summary>
    /// The tags of a saved job (PIM dictionary type "Job", InformationModels/Pim/PIM.dad).
    /// </summary>
    public enum JobDataItemTags : uint
    {
        Id = 0x30074001,
        Name = 0x30074002,
        Type = 0x30074003,
        OutParameters = 0x30074004,
        Status = 0x30074005,
        Disabled = 0x30074006,
        CancelFlag = 0x30074007,
        AbortFlag = 0x30074008,
        Hanging = 0x30074009,
        Progress = 0x30074010,
        Completion = 0x30074011,
        Priority = 0x30074012,
        Submitter = 0x30074013,
        EarliestStartTime = 0x30074014,
        LatestStartTime = 0x30074015,
        RetryCount = 0x30074016,
        RetainTime = 0x30074017,
        SubmitTime = 0x30074018,
        StartTime = 0x30074019,
        StopTime = 0x30074020,
        DeleteTime = 0x30074021,
        Unlocked = 0x30074022,

        /// <summary>Present only in an interactive job's file (its interactive-done flag).</summary>
        InteractiveParameters = 0x30074023
    }
}
