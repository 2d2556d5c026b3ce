namespace Zentevik.EvvaVex.Private.Interfaces.Dicom.Piim
{
    /// <summary>
    /// A data object that can be viewed with full access (every attribute loaded, also below an
    /// instance) or with the cheap summary view.
    /// </summary>
    public interface IViewMode
    {
        bool ModeFullAccess { get; set; }
    }
}
