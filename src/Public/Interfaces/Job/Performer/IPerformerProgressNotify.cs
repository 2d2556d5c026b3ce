using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Public.Interfaces.Job.Performer
{
    /// <summary>
    /// Receives a performer's progress (a PerformerProgressEventHandler target).
    /// </summary>
    public interface IPerformerProgressNotify
    {
        /// <summary>Called with the performer's progress and out parameters.</summary>
        void PerformerProgressChangedEvent(IPerformer performer, int theProgress, int theCompletion, IDataObject theOutParameters);
    }
}
