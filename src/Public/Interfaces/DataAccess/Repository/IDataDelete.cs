using System.Collections;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository
{
    /// <summary>Deletes stored objects together with their children.</summary>
    public interface IDataDelete
    {
        /// <summary>Deletes the object and its children.</summary>
        void DeleteObject(IPersistentDataObject dataObject);

        /// <summary>Deletes the objects of the list and gives those actually deleted.</summary>
        void DeleteObjects(IList dataObjectCltn, out IList deletedObjectCltn);
    }
}
