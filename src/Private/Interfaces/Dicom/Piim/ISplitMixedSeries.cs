using System.Collections;

namespace Zentevik.EvvaVex.Private.Interfaces.Dicom.Piim
{
    /// <summary>A series that may hold images of several kinds, which can be split into one series per kind.</summary>
    public interface ISplitMixedSeries
    {
        bool IsMixedSeries { get; }
        bool SplitMixedSeries { get; }
        /// <summary>The series it splits into, as data objects.</summary>
        IList LoadMixedSeries();
    }
}
