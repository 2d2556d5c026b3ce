using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Public.Interfaces.Job
{
    /// <summary>
    /// Resuming work that stopped to ask what to do next.
    /// </summary>
    public interface IResume
    {
        /// <summary>Resumes the work with the action to take.</summary>
        void Resume(IDataObject actionToTake);
    }
}
