namespace Zentevik.EvvaVex.Private.Interfaces.Config.Setting
{
    /// <summary>How a transfer is done: whether images are processed on the way and how.</summary>
    public interface ITransferSettings
    {
        /// <summary>True when objects are rebuilt (PIIM to DICOM processing); false when they are passed on as they are.</summary>
        bool MustProcessImages();
        bool GetConvertToProcessedImage();
        ProcessingTask ProcessingTask { get; }
        bool ROIDOrderSensitiveProcessing { get; }
        bool SF2MFConversionRequired { get; set; }
    }
}
