namespace Zentevik.EvvaVex.Private.Base.FileRepository
{
    /// <summary>
    /// Device types as the file device accessor's GetDeviceType gives them (the Win32 drive type
    /// numbers for removable and fixed drives; floppy drives have a number of their own).
    /// </summary>
    public enum Device
    {
        REMOVABLE = 2,
        FIXED = 3,
        FLOPPY = 7
    }
}
