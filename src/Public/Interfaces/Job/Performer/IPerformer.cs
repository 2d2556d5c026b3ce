using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Public.Interfaces.Job.Performer
{
    /// <summary>
    /// Does the work of one job on its own thread, step by step.
    /// </summary>
    public interface IPerformer : ICancel
    {
        /// <summary>Hands the performer its configuration; once only.</summary>
        void Init(IDataObject configurationData);

        /// <summary>Sets the in parameters, the progress to start from and the run mode.</summary>
        void SetStartValues(IDataObject theInParameters, int theProgress, PerformerRunMode theRunMode);

        /// <summary>Starts the performer's thread and returns once it runs.</summary>
        void Start();

        /// <summary>Continues a performer parked between two steps.</summary>
        void Resume();

        /// <summary>Releases the performer; a running performer cannot be destroyed.</summary>
        void Destroy();

        /// <summary>Makes the performer park at the next step boundary.</summary>
        void DisabledMode();

        /// <summary>Lets a disabled performer go on.</summary>
        void EnabledMode();

        /// <summary>The performer's state.</summary>
        PerformerStatus Status { get; }

        /// <summary>True while disabled.</summary>
        bool IsDisabled { get; }

        /// <summary>True while the performer hangs.</summary>
        bool IsHanging { get; }

        /// <summary>The run mode.</summary>
        PerformerRunMode RunMode { get; set; }

        /// <summary>The results so far.</summary>
        IDataObject OutParameters { get; }
    }
}
