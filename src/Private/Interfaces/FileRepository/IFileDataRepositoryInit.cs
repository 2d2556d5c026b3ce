namespace Zentevik.EvvaVex.Private.Interfaces.FileRepository
{
    /// <summary>Initializes a file repository from a file name instead of a configuration record.</summary>
    public interface IFileDataRepositoryInit
    {
        /// <summary>
        /// Opens the repository file with the dictionary of the index file; with restoreOnFailure,
        /// a file that is not well-formed XML is replaced by its backup.
        /// </summary>
        void Init(string file, string indexFile, bool restoreOnFailure);
    }
}
