namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels
{
    /// <summary>
    /// Control of a dictionary factory: which index file its dictionary is read from.
    /// </summary>
    public interface IDataDictionaryFactoryCtl
    {
    }
}
