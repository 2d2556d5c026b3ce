using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Public.Interfaces.Job.Queue
{
    /// <summary>
    /// The state changes a scheduler makes to a job.
    /// </summary>
    public interface IJobUpdate
    {
        /// <summary>Scheduled to Started.</summary>
        void Start();

        /// <summary>Started to Suspended.</summary>
        void Suspend();

        /// <summary>Suspended to Started.</summary>
        void Resume();

        /// <summary>Started or Suspended back to Scheduled, one more retry.</summary>
        void Retry();

        /// <summary>Started to Complete.</summary>
        void Complete();

        /// <summary>Started or Suspended to Fail.</summary>
        void Fail();

        /// <summary>Scheduled, Started or Suspended to Stop.</summary>
        void Stop();

        /// <summary>Sets whether the job's performer is hanging.</summary>
        bool IsHanging { set; }

        /// <summary>Sets the job's out parameters (a copy is kept).</summary>
        IDataObject OutParameters { set; }
    }
}
