namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels
{
    /// <summary>
    /// An object whose data dictionary can be set (the counterpart of IGetDataDictionary).
    /// </summary>
    public interface ISetDictionary
    {
        /// <summary>Sets the dictionary.</summary>
        IDataDictionary Dictionary { set; }
    }
}
