namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository.Client
{
    /// <summary>The number of leaves (and progress units) a pull will give.</summary>
    public interface IGetNrOfLeaves
    {
    }
}
