namespace Zentevik.EvvaVex.Private.Base.Job.Performer
{
    /// <summary>
    /// The PIM data dictionary.
    /// </summary>
    /// <seealso cref="Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels.DataDictionary" />
    public class PIMDataDictionary : Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels.DataDictionary
    {
    }
}
