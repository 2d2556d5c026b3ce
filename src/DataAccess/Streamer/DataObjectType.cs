/*
 * Data object kinds stored as short: dataObject is 0, the next two are 1 and 2.
 */
namespace Zentevik.EvvaVex.Private.Base.DataAccess.Streamer;

public enum DataObjectType : short
{
    dataObject = 0,
    persistentDataObject,
    hierarchicalDataObject,
}
