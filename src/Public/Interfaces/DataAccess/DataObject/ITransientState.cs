namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// Transient scope: changes made between Enter and Leave are reported as transient events.
    /// </summary>
    public interface ITransientState
    {
        /// <summary>Enters the transient scope.</summary>
        void Enter();

        /// <summary>Leaves the transient scope.</summary>
        void Leave();
    }
}
