namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// EventActionCode values: Create, Read, Update, Delete, Execute.
    /// </summary>
    public enum EventIdentificationTypeEventActionCode
    {
        C,
        R,
        U,
        D,
        E,
    }
}
