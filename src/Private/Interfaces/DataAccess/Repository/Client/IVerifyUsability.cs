namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository.Client
{
    /// <summary>A connection that can check it is usable, with a status code and text.</summary>
    public interface IVerifyUsability
    {
        bool VerifyUsability(out uint statusCode, out string statusText);
    }
}
