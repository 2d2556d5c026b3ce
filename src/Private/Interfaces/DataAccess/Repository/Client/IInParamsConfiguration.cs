/*
 * Lets a component receive, and hand back, a job's input parameters as one data object.
 */
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository.Client
{
    /// <summary>Takes the job's input parameters.</summary>
    public interface IInParamsConfiguration
    {
        IDataObject InParamsData { get; set; }
    }
}
