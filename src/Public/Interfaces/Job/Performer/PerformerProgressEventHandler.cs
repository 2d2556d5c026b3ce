using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Public.Interfaces.Job.Performer
{
    /// <summary>
    /// A performer made progress: steps done, steps in all, and its out parameters.
    /// </summary>
    public delegate void PerformerProgressEventHandler(IPerformer performer, int progress, int completion, IDataObject outParameters);
}
