namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// Adds or removes whole attributes of a data object.
    /// </summary>
    public interface IDataObjectModify
    {
        void AddAttribute(IDataAttribute attribute);

        void RemoveAttribute(IDataAttribute attribute);
    }
}
