namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Query
{
    /// <summary>A native query evaluator that can be told to cancel its running evaluation.</summary>
    public interface ICancelDataQueryEvaluate
    {
        /// <summary>Cancels the running evaluation.</summary>
        void CancelDataQueryEvaluate();
    }
}
