using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Public.Interfaces.Job
{
    /// <summary>
    /// Work that takes input while it runs: pairs of control data and values, then a done signal.
    /// </summary>
    public interface IInteractive
    {
        /// <summary>Hands one input pair to the work.</summary>
        void SetData(IDataObject controlData, IDataObject val);

        /// <summary>The data the work holds for the control data, or null.</summary>
        IDataObject GetData(IDataObject controlData);

        /// <summary>Tells the work that no more input will come.</summary>
        void SetInteractiveDone();

        /// <summary>True while the work is parked waiting for input.</summary>
        bool IsWaitingForInput { get; }
    }
}
