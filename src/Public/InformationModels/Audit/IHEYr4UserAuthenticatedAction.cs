namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// UserAuthenticated Action values.
    /// </summary>
    public enum IHEYr4UserAuthenticatedAction
    {
        Create,
        Delete,
        Query,
    }
}
