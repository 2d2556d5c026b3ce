namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// Update scope: change events raised between BeginUpdate and EndUpdate are collected and sent
    /// together at EndUpdate.
    /// </summary>
    public interface IUpdateTransaction
    {
        /// <summary>Begins an update.</summary>
        void BeginUpdate();

        /// <summary>Ends an update and sends the collected events.</summary>
        void EndUpdate();
    }
}
