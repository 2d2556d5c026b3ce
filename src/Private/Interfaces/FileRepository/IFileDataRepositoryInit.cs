namespace Zentevik.EvvaVex.Private.Interfaces.FileRepository
{
    /// <summary>Initializes a file repository from a file name instead of a configuration record.</summary>
    public interface IFileDataRepositoryInit
    {
    }
}
