namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels
{
    /// <summary>
    /// The information model a data object verifier checks against; the verifier's mode starts at
    /// 0, the platform's own (EvvaVex) model.
    /// </summary>
    public static class InformationModelMode
    {
        /// <summary>The platform's own information model, with its representation verifiers.</summary>
        public const int EvvaVex = 0;
    }
}
